namespace SoundID
{
    /// <summary>
    /// Cue ids in the MU3 bank, passed with Project.MU3, for the cues the MU3 code names (the other
    /// MU3 calls pass plain numbers). Where a call with a plain number plays the same cue, the value
    /// is that number; a name that carries a number takes it; the ids no call shows are numbered
    /// after the highest plain number in use (973).
    /// </summary>
    public class MU3
    {
        // the same cues as the plain numbers of the neighbouring calls
        public const int COMMON_PAGE_SWITCH = 49;
        public const int COMMON_SE = 226;
        public const int SUB_SE = 227;
        public const int COMMON_CLOSE = 227;
        public const int BGM_2 = 233;
        public const int GAME_SE = 247;
        public const int JINGLE_SE = 293;
        public const int SE_CMN046 = 46;

        // numbered by name
        public const int MU3_009_M = 9;
        public const int SE_11_MU3_EXIT = 11;
        public const int MU3_0021_M = 21;
        public const int MU3_026_M = 26;
        public const int SE_CMN303 = 303;
        public const int VO_COM0389 = 389;

        // not shown by any call
        public const int SE_Card_Change_C = 974;
        public const int SE_MU_Sortfilter_motion = 975;
        public const int SE_Card_Print_Open = 976;
        public const int UI_OUT = 977;
        public const int TRAIN_RARITY01 = 978;
        public const int TRAIN_RARITY02 = 979;
        public const int TRAIN_RARITY03 = 980;
        public const int SE_SYS_CARDCOVER = 981;
        public const int ID_SE_CARD_CHARGE_CARD_STREAM = 982;
        public const int ID_SE_CARD_CHARGE_CARD_OUT = 983;
        public const int ID_SE_CARD_IN = 984;
    }
}
