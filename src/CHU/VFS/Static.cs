/*
 * Holds the '/' character as the VFS Deliminator constant.
 */
namespace CardMaker.CHU.VFS
{
    public static class Static
    {
        public const char Deliminator = '/';
    }
}
