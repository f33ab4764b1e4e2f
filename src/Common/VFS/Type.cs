/*
 * Tells a File entry, 0, from a Directory entry, 1.
 */
namespace CardMaker.Common.VFS
{
    public enum Type
    {
        File,

        Directory
    }
}
