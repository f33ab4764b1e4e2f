namespace CardMaker.MAI.VFS
{
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// Virtual File System. Not thread-safe.
    /// </summary>
    public class FileSystem
    {
        public FileSystem() { }

        /// <summary>
        /// Position in this list is mount order, and a higher index gives higher lookup priority.
        /// </summary>
        private List<IVirtualFileSystem> vfs_ = new List<IVirtualFileSystem>(8);

        public int Size
        {
            get { return vfs_.Count; }
        }

        /// <summary>
        /// Mount OS directory.
        /// </summary>
        /// <param name="path">Target Directory Path</param>
        public bool mountOS(string path)
        {
            if (!Directory.Exists(path))
            {
                return false;
            }

            vfs_.Add(new VirtualFileSystemOS(path));

            return true;
        }

        /// <summary>
        /// Mount VFS pack file.
        /// </summary>
        /// <param name="path">Pack file path</param>
        public bool mountPack(string path)
        {
            // If the pack cannot be read, nothing is added and the mount count stays the same.
            if (!VFSPack.readVFSPack(out VFSPack.Pack pv, path, false))
            {
                return false;
            }

            vfs_.Add(new VirtualFileSystemPack(pv));

            return true;
        }

        /// <summary>
        /// Unmount virtual file system.
        /// </summary>
        /// <param name="index">Index of virtual file system.</param>
        public void unmount(int index)
        {
            // An out-of-range index is ignored without any error.
            if ((index < 0) || (this.vfs_.Count <= index))
            {
                return;
            }

            if (this.vfs_[index] != null)
            {
                this.vfs_[index].Dispose();
            }

            // Removing an entry shifts every later mount's index down by one, so stored indexes go
            // stale after an unmount.
            this.vfs_.RemoveAt(index);
        }

        /// <summary>
        /// Unmount all virtual file systems.
        /// </summary>
        public void dispose()
        {
            // Disposes the newest mount first, which is the reverse of mount order. The list is
            // cleared afterwards, so Size becomes 0.
            for (int i = this.vfs_.Count - 1; 0 <= i; --i)
            {
                if (this.vfs_[i] != null)
                {
                    this.vfs_[i].Dispose();
                }
            }
            this.vfs_.Clear();
        }

        /// <summary>
        /// Open virtual file.
        /// </summary>
        /// <param name="path">Target File path.</param>
        /// <returns>Success : IFile, Failure : null</returns>
        public IFile openFile(string path)
        {
            IFile file = null;

            // Search runs from the last mount back to the first, so a newer mount hides the same
            // path in older ones. Null entries are skipped.
            for (int i = this.vfs_.Count - 1; 0 <= i; --i)
            {
                if (vfs_[i] != null)
                {
                    file = vfs_[i].openFile(path);

                    if (file != null)
                    {
                        break;
                    }
                }
            }

            return file;
        }

        /// <summary>
        /// The index is not range-checked here, so an index outside 0..Size-1 makes the List
        /// indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public IFile openFile(int index, string path)
        {
            return this.vfs_[index] == null ? null : this.vfs_[index].openFile(path);
        }

        /// <summary>
        /// Open virtual directory.
        /// </summary>
        /// <param name="path">Target Directory path.</param>
        /// <returns>Success : IDirectory, Failure : null</returns>
        public IDirectory openDirectory(string path)
        {
            IDirectory direcotry = null;

            for (int i = this.vfs_.Count - 1; 0 <= i; --i)
            {
                if (vfs_[i] != null)
                {
                    direcotry = vfs_[i].openDirectory(path);

                    if (direcotry != null)
                    {
                        break;
                    }
                }
            }

            return direcotry;
        }

        /// <summary>
        /// Open virtual directory.
        /// </summary>
        /// <param name="index">Mounted virtual file system id.</param>
        /// <param name="path">Target Directory path.</param>
        /// <returns>Success : IDirectory, Failure : null</returns>
        public IDirectory openDirectory(int index, string path)
        {
            return this.vfs_[index] == null ? null : this.vfs_[index].openDirectory(path);
        }

        public string getDirectoryPath(int index)
        {
            return this.vfs_[index] == null ? null : this.vfs_[index].rootPath;
        }
    }
}
