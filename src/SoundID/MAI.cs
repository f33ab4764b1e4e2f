/*
 * Integer sound IDs numbered consecutively from 0. BGM uses 0, voice uses 1 to 7, and sound
 * effects use 8 to 15, with no two constants sharing a value.
 */
namespace SoundID
{
    public class MAI
    {
        // BGM
        public const int BGM_ENTRY = 0;

        // VO
        public const int VO_000022 = 1;
        public const int VO_000233 = 2;
        public const int VO_000234 = 3;
        public const int VO_000235 = 4;
        public const int VO_000236 = 5;
        public const int VO_000237 = 6;
        public const int VO_000238 = 7;

        // SE
        public const int SE_SYSTEM_DIALOG_DISPLAY = 8;
        public const int SE_SYSTEM_DIALOG_CLEAR = 9;

        public const int SE_PRINT_START = 10;
        public const int SE_PRINT_END = 11;

        public const int SE_SYSTEM_LOGOUT = 12;

        public const int SE_SYSTEM_TRANSITION = 13;

        public const int SE_SYSTEM_MOVE = 14;
        public const int SE_SYSTEM_ENTER = 15;
    };
}
