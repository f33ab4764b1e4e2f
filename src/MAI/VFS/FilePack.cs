/*
 * Represents one entry inside a pack file owned by a VirtualFileSystemPack, identified by id_.
 * Size, Name and read look up the entry's record in the parent on every call. read positions the
 * parent's file stream at the entry's data offset plus the requested offset and reads from there
 * into the caller's buffer.
 */
using UnityEngine;
using System.IO;

namespace CardMaker.MAI.VFS
{
	/// <summary>
	/// ﾊﾟｯｸﾌｧｲﾙ内にあるﾌｧｲﾙｸﾗｽ.
	/// </summary>
	public class FilePack : IFile, System.IDisposable
	{
		//***********************************************************************************
		//********************************	非公開変数		***********************************
		//***********************************************************************************
		/// <summary>ﾊﾟﾗﾒｰﾀ.</summary>
		private		VirtualFileSystemPack				parent_				=	null;
		private		int									id_					=	-1;

		/// <summary>ﾌﾟﾛﾊﾟﾃｨ.</summary>
		public		int									Size{ get{ return parent_.getFileData( id_ ).dataSize_; } }
		/// <summary>ﾌﾟﾛﾊﾟﾃｨ.</summary>
		public		string								Name{ get{ return parent_.getName( id_ ); } }

		/// <summary>ｺﾝｽﾄﾗｸﾀ.</summary>
		public FilePack( VirtualFileSystemPack parent, int id )
		{
			parent_		=	parent;
			id_			=	id;
		}
		public int read( long offset, int size, byte[] buffer )
		{
			// The position is set on every call, so a read never depends on where an earlier read
			// left the stream.
			FileStream			stream			=	parent_.getFileStream();

			//	ﾎﾟｼﾞｼｮﾝを設定.
			stream.Position		=	parent_.getFileData( id_ ).dataOffset_ + offset;

			// Fills the buffer from index 0 and returns the count Stream.Read reports, which can
			// be less than size.
			return stream.Read( buffer, 0, size );
		}
		/// <summary>閉じる.</summary>
		public void close()
		{
			Dispose();
		}

		/// <summary>破棄.</summary>
		public void Dispose()
		{
		}


		public bool thisParent( IVirtualFileSystem vfs )
		{
			// A reference comparison that tells whether this entry belongs to the given file
			// system.
			return vfs == parent_;
		}
	}
}
