/*
 * Numeric sound ids for background music, voice lines and sound effects, held as const ints that
 * callers use as plain numbers.
 */
namespace SoundID
{
	/// <summary>
	/// Because the members are const, their values are copied into code that uses them at compile
	/// time, so renumbering needs that code rebuilt.
	/// </summary>
	public class CHU
	{
		/// <summary>
		/// Values run from 0 to 48 with no gaps or repeats, so every name has its own id.
		/// </summary>
		public const int BGM_ENTRY = 0;
		public const int BGM_DRAWING = 1;
		public const int BGM_RESULT = 2;
		public const int VO_CM_ENTRY_AIME = 3;
		public const int VO_CM_ENTRY_CONFIRM = 4;
		public const int VO_CM_PRINT_START = 5;
		public const int VO_CM_PRINT_END = 6;
		public const int VO_CM_SYSTEM_BOOSTER_INFO = 7;
		public const int VO_CM_GACHA_SELECT = 8;
		public const int VO_CM_GACHA_CREDIT = 9;
		public const int VO_CM_GACHA_START = 10;
		public const int VO_CM_GACHA_LOTTERY = 11;
		public const int VO_CM_GACHA_LOSE_2STEP = 12;
		public const int VO_CM_GACHA_LOSE_BANANA = 13;
		public const int VO_CM_GACHA_LOSE_STAR = 14;
		public const int VO_CM_GACHA_WIN_3STEP = 15;
		public const int VO_CM_GACHA_LOSE_GET = 16;
		public const int VO_CM_GACHA_WIN_GET = 17;
		public const int VO_CM_RESULT_GET = 18;
		public const int VO_CM_RESULT_BOOSTER = 19;
		public const int VO_CM_PRINT_SELECT = 20;
		public const int VO_CM_SYSTEM_TIMEOUT = 21;
		public const int VO_CM_SYSTEM_LOGOUT = 22;
		/// <summary>
		/// BGM_TITLE sits at 23, after the voice ids, rather than with the other BGM ids at 0 to 2.
		/// </summary>
		public const int BGM_TITLE = 23;

		// SE
		public const int SE_SYSTEM_CURSOR = 24;
		public const int SE_SYSTEM_CANCEL = 25;
		public const int SE_SYSTEM_ENTER = 26;
		public const int SE_SYSTEM_DIALOG = 27;
		public const int SE_SYSTEM_DIALOG_CLOSE = 28;
		public const int SE_SYSTEM_NOTICE = 29;
		public const int SE_SYSTEM_NOTICE_CLOSE = 30;
		public const int SE_SYSTEM_LOGOUT = 31;
		public const int SE_SYSTEM_TRANSITION = 32;
		public const int SE_PRINT_START = 33;
		public const int SE_PRINT_END = 34;
		public const int SE_GACHA_LOTTERY = 35;
		public const int SE_GACHA_WIN_3STEP = 36;
		public const int SE_GACHA_WIN_GET = 37;
		public const int SE_GACHA_LOSE_2STEP = 38;
		public const int SE_GACHA_LOSE_BANANA = 39;
		public const int SE_GACHA_LOSE_GET = 40;
		public const int SE_GACHA_LOSE_STAR = 41;
		public const int SE_RESULT_BOOSTER = 42;
		public const int SE_RESULT_BOOSTER_MAX = 43;
		public const int SE_RESULT_GET = 44;

		/// <summary>
		/// The four EX entries are appended at 45 to 48 after the sound effects, mixing effect and
		/// voice ids.
		/// </summary>
		public const int SE_GACHA_WIN_EX = 45;
		public const int SE_GACHA_WIN_GET_EX = 46;
		public const int VO_CM_GACHA_WIN_EX = 47;
		public const int VO_CM_GACHA_WIN_GET_EX = 48;
	}
}
