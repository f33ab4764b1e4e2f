/*
 * Serializable path record whose explicit cast builds a ChuniStudio.FilePath and copies the path
 * across through its Init.
 */
using System;

namespace CardMaker.CHU.ChuniStudio.Serialize
{
	[Serializable]
	public class FilePath
	{
		/// <summary> パス. </summary>
		public string path;

		public FilePath()
		{
			path = string.Empty;
		}

		public static explicit operator ChuniStudio.FilePath(CardMaker.CHU.ChuniStudio.Serialize.FilePath sz)
		{
			ChuniStudio.FilePath	ret = new ChuniStudio.FilePath();
			ret.Init( sz);
			return ret;
		}
	}
}
