/*
 * Numbers the map bonus levels from None at 0 through PlatinumBonus at 5.
 */
using System;

namespace CardMaker.MAI.MaiStudio
{
    [Serializable]
    public enum CardMapBonus
    {
        None,

        OutOfEffect,

        BronzeBonus,

        SilverBonus,

        GoldBonus,

        PlatinumBonus
    }
}
