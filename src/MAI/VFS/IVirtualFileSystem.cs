/*
 * Contract for a Pack or OS file system with a root path that opens the root, files and
 * directories by path and closes them again.
 */
using System;

namespace CardMaker.MAI.VFS
{
    public interface IVirtualFileSystem : IDisposable
    {
        VFSType FSType { get; }

        string rootPath { get; }

        IDirectory openRoot();

        IFile openFile(string path);

        void closeFile(IFile file);

        IDirectory openDirectory(string path);

        void closeDirectory(IDirectory directory);
    }
}
