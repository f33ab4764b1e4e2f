/*
 * Tells a VFSType_Pack file system, 0, from a VFSType_OS one, 1.
 */
namespace CardMaker.Common.VFS
{
    public enum VFSType
    {
        VFSType_Pack,

        VFSType_OS
    }
}
