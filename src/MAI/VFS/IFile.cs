/*
 * Contract for a readable file: read fills buffer from a long offset and returns an int.
 */
using System;

namespace CardMaker.MAI.VFS
{
    public interface IFile : IDisposable
    {
        int Size { get; }

        string Name { get; }

        int read(long offset, int size, byte[] buffer);

        bool thisParent(IVirtualFileSystem vfs);

        void close();
    }
}
