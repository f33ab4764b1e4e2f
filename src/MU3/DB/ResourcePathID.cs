/*
 * Numbers the resource paths from Card_BG at 0 through Banner at 14, with End at 15; Card is 3
 * here but 0 in UiResourceKindID, so the two enums' values do not line up.
 */
namespace CardMaker.MU3.DB
{
    public enum ResourcePathID
    {
        Card_BG,

        Card_Grade,

        Card_Chara,

        Card,

        Card_Chara_Mask,

        Card_Deco,

        Card_Holo,

        Card_Rights,

        Card_Chara_P,

        Card_Holo_Sign,

        Card_Holo_Sign_Mask,

        LoginInfo,

        Comic,

        GachaTicket,

        Banner,

        End,

        Begin = Card_BG,

        Invalid = -1
    }
}
