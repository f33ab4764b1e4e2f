/*
 * Contract for a Pack or OS file system that opens the root, files and directories by path and
 * closes them again.
 */
using System;

namespace CardMaker.Common.VFS
{
    public interface IVirtualFileSystem : IDisposable
    {
        VFSType FSType { get; }

        IDirectory openRoot();

        IFile openFile(string path);

        void closeFile(IFile file);

        IDirectory openDirectory(string path);

        void closeDirectory(IDirectory directory);
    }
}
