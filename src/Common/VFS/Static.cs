/*
 * Holds the '/' character as the VFS Deliminator constant.
 */
namespace CardMaker.Common.VFS
{
    public static class Static
    {
        public const char Deliminator = '/';
    }
}
