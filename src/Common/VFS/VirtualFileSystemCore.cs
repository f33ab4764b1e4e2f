using System;
using System.Collections.Generic;
using System.IO;

namespace CardMaker.Common.VFS
{
    // The file system written once for the VFS namespaces (Common, CHU, MAI): TVfs, TDir and TFile
    // are a namespace's own IVirtualFileSystem, IDirectory and IFile, which its small classes
    // deriving from these implement with the members below.

    /// <summary>
    /// Mounted file systems in mount order; a later mount hides the same path in earlier ones.
    /// Not thread-safe.
    /// </summary>
    public abstract class FileSystem<TVfs, TDir, TFile> where TVfs : class where TDir : class where TFile : class
    {
        /// <summary>
        /// The index is the mount order. Unmount shifts the index of every later mount down by one.
        /// </summary>
        private List<VirtualFileSystem<TVfs, TDir, TFile>> vfs_ = new List<VirtualFileSystem<TVfs, TDir, TFile>>(8);

        public int Size
        {
            get { return vfs_.Count; }
        }

        protected abstract VirtualFileSystem<TVfs, TDir, TFile> createOS(string path);

        protected abstract VirtualFileSystem<TVfs, TDir, TFile> createPack(VFSPack.Pack pack);

        public bool mountOS(string path)
        {
            if (!Directory.Exists(path))
            {
                return false;
            }
            // The folder is listed on first access, so only files present at that moment are seen.
            vfs_.Add(createOS(path));
            return true;
        }

        public bool mountPack(string path)
        {
            // verify is off, so entry ranges are not checked. A range past the end shows up as a
            // short read.
            if (!VFSPack.readVFSPack(out VFSPack.Pack pack, path, false))
            {
                return false;
            }
            vfs_.Add(createPack(pack));
            return true;
        }

        public void unmount(int index)
        {
            if ((index < 0) || (vfs_.Count <= index))
            {
                return;
            }
            // For a pack, this closes the shared stream. Files already opened from it cannot be
            // read afterwards.
            vfs_[index].Dispose();
            vfs_.RemoveAt(index);
        }

        public void dispose()
        {
            // Disposed newest first, the reverse of mount order.
            for (int i = vfs_.Count - 1; 0 <= i; --i)
            {
                vfs_[i].Dispose();
            }
            vfs_.Clear();
        }

        public TFile openFile(string path)
        {
            // The newest mount is searched first, so a later mount hides the same path in earlier
            // ones.
            for (int i = vfs_.Count - 1; 0 <= i; --i)
            {
                TFile file = vfs_[i].openFile(path);
                if (file != null)
                {
                    return file;
                }
            }
            return null;
        }

        public TFile openFile(int index, string path)
        {
            // An index out of range throws here, whereas unmount ignores it.
            return vfs_[index].openFile(path);
        }

        public TDir openDirectory(string path)
        {
            for (int i = vfs_.Count - 1; 0 <= i; --i)
            {
                TDir directory = vfs_[i].openDirectory(path);
                if (directory != null)
                {
                    return directory;
                }
            }
            return null;
        }

        public TDir openDirectory(int index, string path)
        {
            return vfs_[index].openDirectory(path);
        }

        public string getDirectoryPath(int index)
        {
            return vfs_[index].rootPath;
        }
    }

    /// <summary>
    /// One mounted tree. rootPath ends in '/': the folder for an OS mount, the pack's path without
    /// its extension for a pack.
    /// </summary>
    public abstract class VirtualFileSystem<TVfs, TDir, TFile> : IDisposable where TVfs : class where TDir : class where TFile : class
    {
        private VFSNode root_;
        private string rootPath_;

        protected VirtualFileSystem(VFSNode root, string rootPath)
        {
            root_ = root;
            // For example, "data" becomes "data/". A path ending in '\' also gets a '/' added.
            rootPath_ = rootPath.EndsWith("/") ? rootPath : rootPath + "/";
        }

        public string rootPath
        {
            get { return rootPath_; }
        }

        public abstract TDir createDirectory(VFSNode node);

        public abstract TFile createFile(VFSNode node);

        public TDir openRoot()
        {
            return createDirectory(root_);
        }

        public TFile openFile(string path)
        {
            VFSNode node = root_.find(path, false);
            return (node == null) ? null : createFile(node);
        }

        /// <summary>
        /// The cast throws if TFile is not IDisposable. A null file passes through.
        /// </summary>
        public void closeFile(TFile file)
        {
            ((IDisposable)file)?.Dispose();
        }

        public TDir openDirectory(string path)
        {
            VFSNode node = root_.find(path, true);
            return (node == null) ? null : createDirectory(node);
        }

        public void closeDirectory(TDir directory)
        {
            ((IDisposable)directory)?.Dispose();
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// A mounted pack: the entries' table and the stream their reads share.
    /// </summary>
    public abstract class VirtualFileSystemPack<TVfs, TDir, TFile> : VirtualFileSystem<TVfs, TDir, TFile> where TVfs : class where TDir : class where TFile : class
    {
        private VFSPack.Pack pack_;

        /// <summary>
        /// rootPath is the pack's path with the extension removed, e.g. "x/data.pack" gives
        /// "x/data/".
        /// </summary>
        protected VirtualFileSystemPack(VFSPack.Pack pack)
            : base(VFSNode.createPack(pack), Path.ChangeExtension(pack.path_, null))
        {
            pack_ = pack;
        }

        public VFSPack.FileData getFileData(int id)
        {
            return pack_.files_[id];
        }

        public string getName(int id)
        {
            string name = pack_.names_[id];
            // With no separator, LastIndexOf gives -1 and the whole name is returned.
            return name.Substring(name.LastIndexOf(Static.Deliminator) + 1);
        }

        public FileStream getFileStream()
        {
            // The stream is shared by every entry and is null after Dispose.
            return pack_.stream_;
        }

        public override void Dispose()
        {
            // Only pack mounts free anything. The base Dispose does nothing.
            pack_.Dispose();
        }
    }

    public class VFSDirectory<TVfs, TDir, TFile> : IDisposable where TVfs : class where TDir : class where TFile : class
    {
        private VirtualFileSystem<TVfs, TDir, TFile> parent_;
        private VFSNode node_;

        public VFSDirectory(VirtualFileSystem<TVfs, TDir, TFile> parent, VFSNode node)
        {
            parent_ = parent;
            node_ = node;
        }

        public int NumDirectories { get { return node_.Directories.Count; } }

        public int NumFiles { get { return node_.Files.Count; } }

        public string Name { get { return node_.name_; } }

        public int findDirectory(string path, int start, int length)
        {
            return node_.findDirectory(path, start, length);
        }

        public int findFile(string path, int start, int length)
        {
            return node_.findFile(path, start, length);
        }

        /// <summary>
        /// The index follows Files order: ordinal order for disk folders and table order for packs.
        /// </summary>
        public TFile openFile(int index)
        {
            return parent_.createFile(node_.Files[index]);
        }

        /// <summary>
        /// Matches a slice of path, so a caller can walk a longer path without making substrings.
        /// </summary>
        public TFile openFile(string path, int start, int length)
        {
            int index = findFile(path, start, length);
            return (index < 0) ? null : openFile(index);
        }

        public TFile openFile(string name)
        {
            return openFile(name, 0, name.Length);
        }

        public TDir openDirectory(int index)
        {
            return parent_.createDirectory(node_.Directories[index]);
        }

        public TDir openDirectory(string path, int start, int length)
        {
            int index = findDirectory(path, start, length);
            return (index < 0) ? null : openDirectory(index);
        }

        public TDir openDirectory(string name)
        {
            return openDirectory(name, 0, name.Length);
        }

        public bool thisParent(TVfs vfs)
        {
            // A reference comparison. The cast to object rules out any user-defined ==.
            return vfs == (object)parent_;
        }

        public void close()
        {
            Dispose();
        }

        /// <summary>
        /// The node is shared and holds no resource, so close and Dispose release nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A file of a mounted tree; read copies from offset into the start of buffer and returns the
    /// bytes read.
    /// </summary>
    public class VFSFile<TVfs> : IDisposable where TVfs : class
    {
        private object parent_;
        private VFSNode node_;

        public VFSFile(object parent, VFSNode node)
        {
            parent_ = parent;
            node_ = node;
        }

        public int Size { get { return node_.size_; } }

        public string Name { get { return node_.name_; } }

        public int read(long offset, int size, byte[] buffer)
        {
            return node_.read(offset, size, buffer);
        }

        public bool thisParent(TVfs vfs)
        {
            // A reference comparison, since parent_ is typed object.
            return vfs == parent_;
        }

        public void close()
        {
            Dispose();
        }

        public void Dispose()
        {
        }
    }
}
