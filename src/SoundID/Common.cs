/*
 * Integer cue numbers, counting from 0 to 39 in one sequence with no gaps or repeats. They are
 * plain ints, so they can be passed where SoundManager takes an int cue id, such as the id of
 * play.
 */
namespace SoundID
{
    public class Common
    {
        /// <summary>
        /// 0 is also the default cueId of SoundManager.playMusic.
        /// </summary>
        public const int BGM_TITLE = 0;
        public const int SE_ADV_GAME_START = 1;
        public const int SE_ADV_DORBETOR_CI = 2;
        public const int SE_RESULT_JEWEL_PLUS = 3;
        public const int SE_RESULT_MONEY_PLUS = 4;
        public const int SE_SYSTEM_AIME_ACCEPT = 5;
        public const int SE_SYSTEM_AIME_ERROR = 6;
        public const int SE_SYSTEM_CREDIT = 7;
        public const int SE_SYSTEM_COIN = 8;
        public const int SE_SYSTEM_CANCEL = 9;
        public const int SE_SYSTEM_CURSOR = 10;
        public const int SE_SYSTEM_DIALOG_DISPLAY = 11;
        public const int SE_SYSTEM_DIALOG_CLEAR = 12;
        public const int SE_SYSTEM_COUNTDOWN = 13;
        public const int SE_SYSTEM_ENTER = 14;
        public const int SE_SYSTEM_NOT_USE = 15;
        public const int SE_SYSTEM_NOTICE = 16;
        public const int SE_SYSTEM_E_MONEY_0001_02_00 = 17;
        public const int SE_SYSTEM_E_MONEY_0001_02_01 = 18;
        public const int SE_SYSTEM_E_MONEY_0001_02_02 = 19;
        public const int SE_SYSTEM_E_MONEY_0002_02_00 = 20;
        public const int SE_SYSTEM_E_MONEY_0002_02_01 = 21;
        public const int SE_SYSTEM_E_MONEY_0002_02_02 = 22;
        public const int SE_SYSTEM_E_MONEY_0005_02_00 = 23;
        public const int SE_SYSTEM_E_MONEY_0005_02_01 = 24;
        public const int SE_SYSTEM_E_MONEY_0005_02_03 = 25;
        public const int SE_SYSTEM_E_MONEY_0006_02_00 = 26;
        public const int SE_SYSTEM_E_MONEY_0006_02_01 = 27;
        public const int SE_SYSTEM_E_MONEY_0007_02_01 = 28;
        public const int SE_SYSTEM_E_MONEY_0008_02_00 = 29;
        public const int SE_SYSTEM_E_MONEY_0008_02_01 = 30;
        public const int SE_SYSTEM_E_MONEY_9999_02_01 = 31;
        public const int SE_SYSTEM_E_MONEY_9999_02_99 = 32;
        /// <summary>
        /// Voice entries sit inside the SE numbering rather than in a separate range.
        /// </summary>
        public const int VO_CARDMAKER_COIN = 33;
        public const int VO_CARDMAKER_CONFIRM = 34;
        public const int VO_CARDMAKER_RESERVATION = 35;
        /// <summary>
        /// These entries continue after 35, so they do not sit next to the other E_MONEY values in
        /// number order.
        /// </summary>
        public const int SE_SYSTEM_E_MONEY_0003_02_00 = 36;
        public const int SE_SYSTEM_E_MONEY_0003_02_01 = 37;
        public const int SE_SYSTEM_E_MONEY_0003_02_02 = 38;
        public const int SE_SYSTEM_E_MONEY_0003_02_03 = 39;
    }
}
