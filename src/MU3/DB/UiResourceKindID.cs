/*
 * Numbers the UI resource kinds from Card at 0 through GachaTicket at 14, with End at 15; the
 * order differs from ResourcePathID, so the values do not line up.
 */
namespace CardMaker.MU3.DB
{
    public enum UiResourceKindID
    {
        Card,

        Card_BG,

        Card_Deco,

        Card_Grade,

        Chara,

        Chara_Mask,

        Holo,

        Banner,

        Card_Rights,

        Chara_P,

        Card_Sign,

        Card_Sign_Mask,

        LoginInfo,

        Comic,

        GachaTicket,

        End,

        Begin = Card,

        Invalid = -1
    }
}
