/*
 * Holds one file path converted from its serialized form and lets a parent folder be prefixed to
 * it.
 */
namespace CardMaker.CHU.ChuniStudio
{
	/// <summary>
	/// ファイル.
	/// </summary>
	public class FilePath : AccessorBase
	{
		/// <summary> パス. </summary>
		public string path { get; private set; }

		public FilePath()
		{
			path = string.Empty;
		}

		public void Init(CardMaker.CHU.ChuniStudio.Serialize.FilePath sz)
		{
			path = sz.path;
		}

		#region AccessorBase
		public override void AddPath(string parentPath)
		{
			// An empty path stays empty.
			if( !string.IsNullOrEmpty( path))
			{
				path = parentPath + path;
			}
		}
		#endregion
	}
}
