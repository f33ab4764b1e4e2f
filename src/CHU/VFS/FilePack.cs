/*
 * Represents one file inside a pack. It holds only the parent pack and an index, and asks the
 * parent for the file's size, name, data offset and stream on every call.
 */
using System;

using IO = System.IO;

namespace CardMaker.CHU.VFS;

public class FilePack : IFile, IDisposable
{
	private VirtualFileSystemPack parent_ = null;
	private int id = -1;

	public FilePack(VirtualFileSystemPack parent, int id) { parent_ = parent; this.id = id; }
	public int Size => parent_.getFileData(id).dataSize_;
	public string Name => parent_.getName(id);

	/// <summary>
	/// Reads up to size bytes, starting at the file's data offset plus offset, into the start of
	/// buffer and returns the count from Read. The stream comes from the parent, so each call moves
	/// its shared Position.
	/// </summary>
	public int read(long offset, int size, Byte[] buffer)
	{
		var fs = parent_.getFileStream();
		fs.Position = parent_.getFileData(id).dataOffset_ + offset;
		return fs.Read(buffer, 0, size);
	}

	public void close()
	{
		Dispose();
	}

	/// <summary>
	/// True only when vfs is this file's own pack object.
	/// </summary>
	public bool thisParent(IVirtualFileSystem vfs)
	{
		return vfs == parent_;
	}

	public void Dispose()
	{
	}
}
