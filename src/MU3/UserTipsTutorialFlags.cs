/*
 * Nests the tips and tutorial kinds, numbered from Chapter0 at 0 through TipsFreeTicket at 16.
 */
namespace CardMaker.MU3
{
    public static class UserTipsTutorialFlags
    {
        public enum TipsTutorialKind
        {
            Chapter0,

            PlayTutorial,

            TipsClearBoss,

            TipsOption,

            TipsSpendJewel,

            TipsMyMusicList,

            TipsPlayerBox,

            TipsPrintCard,

            TipsKaika,

            TipsChoKaika,

            TipsLimitBreak,

            TipsCardPowerUp,

            TipsCommunication,

            TipsDeckSelection,

            TipsCardSelection,

            TipsLogout,

            TipsFreeTicket,

            /// <summary>
            /// Max is pinned to 32 rather than following at 17, so values 17 to 31 stay free for
            /// new kinds without moving Max, and a loop up to Max passes through values that have
            /// no name.
            /// </summary>
            Max = 32
        }
    }
}
