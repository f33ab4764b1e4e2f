/*
 * Numbers the item types from None at 0 through BookItem at 15, with Max at 16 counting them, so
 * new types belong before Max.
 */
using System;

namespace CardMaker.MU3.DataStudio
{
    [Serializable]
    public enum ItemType
    {
        None,

        Card,

        NamePlate,

        Trophy,

        LimitBreakItem,

        AlmightyJewel,

        Money,

        Music,

        ProfileVoice,

        Present,

        ChapterJewel,

        GachaTicket,

        KaikaItem,

        ExpUpItem,

        IntimateUpItem,

        BookItem,

        Max
    }
}
