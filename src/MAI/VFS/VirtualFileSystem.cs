namespace CardMaker.MAI.VFS
{
    using CardMaker.Common.VFS;

    // The shared file system (VirtualFileSystemCore.cs) bound to this namespace's interfaces.

    /// <summary>
    /// The shared pack reader, under the name FileSystem calls here.
    /// </summary>
    public class VFSPack : CardMaker.Common.VFS.VFSPack
    {
    }

    /// <summary>
    /// Binds the shared OS file system to this namespace's interfaces; FSType tells callers which
    /// backing store they have.
    /// </summary>
    public class VirtualFileSystemOS : VirtualFileSystem<IVirtualFileSystem, IDirectory, IFile>, IVirtualFileSystem
    {
        /// <summary>
        /// The node tree is built from the OS directory at path, and path itself is passed to the
        /// base as well.
        /// </summary>
        public VirtualFileSystemOS(string path) : base(VFSNode.createOS(path), path) { }
        public VFSType FSType { get { return VFSType.VFSType_OS; } }
        /// <summary>
        /// Both file systems hand out DirectoryVFS, so directories behave alike whatever the
        /// backing store.
        /// </summary>
        public override IDirectory createDirectory(VFSNode node) { return new DirectoryVFS(this, node); }
        public override IFile createFile(VFSNode node) { return new FileVFS(this, node); }
    }

    public class VirtualFileSystemPack : VirtualFileSystemPack<IVirtualFileSystem, IDirectory, IFile>, IVirtualFileSystem
    {
        public VirtualFileSystemPack(VFSPack.Pack pack) : base(pack) { }
        public VFSType FSType { get { return VFSType.VFSType_Pack; } }
        public override IDirectory createDirectory(VFSNode node) { return new DirectoryVFS(this, node); }
        /// <summary>
        /// Pack files are made from the node's id_ alone, while OS files keep the whole node.
        /// </summary>
        public override IFile createFile(VFSNode node) { return new FilePack(this, node.id_); }
    }

    public class DirectoryVFS : VFSDirectory<IVirtualFileSystem, IDirectory, IFile>, IDirectory
    {
        public DirectoryVFS(VirtualFileSystem<IVirtualFileSystem, IDirectory, IFile> parent, VFSNode node) : base(parent, node) { }
    }

    public class FileVFS : VFSFile<IVirtualFileSystem>, IFile
    {
        public FileVFS(IVirtualFileSystem parent, VFSNode node) : base(parent, node) { }
    }
}
