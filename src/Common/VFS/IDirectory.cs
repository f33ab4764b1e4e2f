/*
 * Contract for one directory in a virtual file system, opening child files and directories by
 * index, by name, or by a span of a path string given as start and length.
 */
using System;

namespace CardMaker.Common.VFS
{
    public interface IDirectory : IDisposable
    {
        int NumDirectories { get; }

        int NumFiles { get; }

        string Name { get; }

        int findDirectory(string path, int start, int length);

        int findFile(string path, int start, int length);

        IFile openFile(int index);

        IFile openFile(string path, int start, int length);

        IFile openFile(string name);

        void close();

        IDirectory openDirectory(int index);

        IDirectory openDirectory(string path, int start, int length);

        IDirectory openDirectory(string name);

        bool thisParent(IVirtualFileSystem vfs);
    }
}
