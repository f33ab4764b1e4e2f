using System;
using System.Collections.Generic;
using System.IO;

namespace CardMaker.Common.VFS
{
    /// <summary>
    /// A directory or file of a mounted tree: a folder on disk (listed when first opened) or an
    /// entry of a pack. Names match without regard to case, as on the cabinet's file system.
    /// </summary>
    public class VFSNode
    {
        public string name_;
        public int size_;
        public string path_;
        public VFSPack.Pack pack_;
        /// <summary>
        /// -1 for folders, disk files and directories. For a pack file, it indexes the pack's
        /// names_ and files_.
        /// </summary>
        public int id_ = -1;

        private List<VFSNode> directories_;
        private List<VFSNode> files_;

        /// <summary>
        /// A disk folder is listed on first access. Pack nodes are built with both lists already
        /// set, so they never touch the disk.
        /// </summary>
        public List<VFSNode> Directories { get { list(); return directories_; } }
        public List<VFSNode> Files { get { list(); return files_; } }

        public static VFSNode createOS(string path)
        {
            // Trailing separators are trimmed first, or GetFileName of "data/" would give an empty
            // name.
            return new VFSNode { name_ = Path.GetFileName(path.TrimEnd('/', '\\')), path_ = path };
        }

        public static VFSNode createPack(VFSPack.Pack pack)
        {
            VFSNode root = new VFSNode { name_ = Path.GetFileNameWithoutExtension(pack.path_), directories_ = new List<VFSNode>(), files_ = new List<VFSNode>() };
            for (int id = 0; id < pack.names_.Length; ++id)
            {
                // Empty segments are dropped, so "a//b" and "/a/b" land where "a/b" does. The last
                // segment is the file name.
                string[] names = pack.names_[id].Split(new[] { Static.Deliminator }, StringSplitOptions.RemoveEmptyEntries);
                VFSNode directory = root;
                for (int i = 0; i < names.Length - 1; ++i)
                {
                    // Directories are made per segment as needed. Names match without case, so
                    // "A/x" and "a/y" share one directory.
                    int index = find(directory.directories_, names[i], 0, names[i].Length);
                    if (index < 0)
                    {
                        directory.directories_.Add(new VFSNode { name_ = names[i], directories_ = new List<VFSNode>(), files_ = new List<VFSNode>() });
                        index = directory.directories_.Count - 1;
                    }
                    directory = directory.directories_[index];
                }
                // A repeated file path adds a second node. Lookups always return the first.
                directory.files_.Add(new VFSNode { name_ = names[names.Length - 1], size_ = pack.files_[id].dataSize_, pack_ = pack, id_ = id });
            }
            return root;
        }

        public int findDirectory(string path, int start, int length)
        {
            return find(Directories, path, start, length);
        }

        public int findFile(string path, int start, int length)
        {
            return find(Files, path, start, length);
        }

        /// <summary>
        /// Walks path ('/'-separated, from this node) to a directory or a file; null if it is not there.
        /// </summary>
        public VFSNode find(string path, bool directory)
        {
            VFSNode node = this;
            bool isFile = false;
            int start = 0;
            while (start < path.Length)
            {
                int end = path.IndexOf(Static.Deliminator, start);
                if (end < 0)
                {
                    end = path.Length;
                }
                if (start < end)
                {
                    // Only the last segment can be a file, and only when a file is asked for. A
                    // trailing '/' keeps it last: in "a/b/", b ends at 3, and 4 <= 4 holds.
                    isFile = (path.Length <= end + 1) && !directory;
                    List<VFSNode> nodes = isFile ? node.Files : node.Directories;
                    int index = find(nodes, path, start, end - start);
                    if (index < 0)
                    {
                        return null;
                    }
                    node = nodes[index];
                }
                start = end + 1;
            }
            // An empty path, or one made only of separators, gives this node when a directory is
            // asked for and null when a file is.
            return (directory != isFile) ? node : null;
        }

        public int read(long offset, int size, byte[] buffer)
        {
            if (pack_ != null)
            {
                FileStream stream = pack_.stream_;
                // Every read moves the one stream that the whole pack shares, so reads from one
                // pack must not run at the same time.
                stream.Position = pack_.files_[id_].dataOffset_ + offset;
                // With throwOnEndOfStream false, a read near the end returns fewer bytes than size
                // instead of throwing.
                return stream.ReadAtLeast(new Span<byte>(buffer, 0, size), size, false);
            }
            // Disk files are opened for each read and closed straight after.
            using (FileStream stream = new FileStream(path_, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                stream.Position = offset;
                return stream.ReadAtLeast(new Span<byte>(buffer, 0, size), size, false);
            }
        }

        private static int find(List<VFSNode> nodes, string path, int start, int length)
        {
            for (int i = 0; i < nodes.Count; ++i)
            {
                // The length check keeps a longer name that shares the prefix from matching.
                if (nodes[i].name_.Length == length && string.Compare(nodes[i].name_, 0, path, start, length, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private void list()
        {
            if (directories_ != null)
            {
                return;
            }
            directories_ = new List<VFSNode>();
            files_ = new List<VFSNode>();
            DirectoryInfo info = new DirectoryInfo(path_);
            foreach (DirectoryInfo directory in info.GetDirectories())
            {
                directories_.Add(new VFSNode { name_ = directory.Name, path_ = directory.FullName });
            }
            foreach (FileInfo file in info.GetFiles())
            {
                files_.Add(new VFSNode { name_ = file.Name, path_ = file.FullName, size_ = (int)file.Length });
            }
            // The order is ordinal and by case, while lookups ignore case. The order only fixes
            // the indices used by openFile(int) and openDirectory(int).
            directories_.Sort((x0, x1) => string.CompareOrdinal(x0.name_, x1.name_));
            files_.Sort((x0, x1) => string.CompareOrdinal(x0.name_, x1.name_));
        }
    }
}
