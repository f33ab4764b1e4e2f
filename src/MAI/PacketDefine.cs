/*
 * Holds a long constant and the item kinds INVALID 0 to MUSICSTR 8, with MAX at 9.
 */
namespace CardMaker.MAI
{
    public static class PacketDefine
    {
        /// <summary>
        /// Ten billion exceeds the int range, so the constant needs long.
        /// </summary>
        public const long COEF = 10000000000L;

        public enum ITEMKIND
        {
            INVALID,

            PLATE,

            TITLE,

            ICON,

            PRESENT,

            MUSIC,

            MUSICMAS,

            MUSICREM,

            MUSICSTR,

            MAX
        }
    }
}
