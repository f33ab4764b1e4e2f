/*
 * Holds a long constant and the item kinds INVALID 0 to SYSTEMVOICE 9, with MAX at 10.
 */
namespace CardMaker.CHU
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

            NAMEPLATE,

            FRAME,

            TROPHY,

            SKILL,

            TICKET,

            PRESENT,

            MUSIC,

            MAPICON,

            SYSTEMVOICE,

            MAX
        }
    }
}
