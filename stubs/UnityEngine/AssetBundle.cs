// Stands in for the Unity engine: asset bundles. A bundle here is a zip archive of pictures named by asset; a bundle file of the engine's own format cannot be read.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly string path_;

		AssetBundle(string path) { path_ = path; name = Path.GetFileName(path); }

		/// <summary>Opens the bundle at the path; null when nothing is there.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			return new AssetBundle(path);
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			var request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
			request.Complete();
			return request;
		}

		/// <summary>The picture (png, jpg) in the archive whose name without extension is the asset name (in any case), as a Texture2D; null when there is none.</summary>
		public Object LoadAsset(string name)
		{
			using (ZipArchive zip = ZipFile.OpenRead(path_))
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					if (!string.Equals(Path.GetFileNameWithoutExtension(entry.FullName), name, StringComparison.OrdinalIgnoreCase)) continue;
					var data = new MemoryStream();
					using (Stream stream = entry.Open()) stream.CopyTo(data);
					var tex = new Texture2D(2, 2) { name = name };
					if (tex.LoadImage(data.ToArray())) return tex;
				}
			return null;
		}

		public void Unload(bool unloadAllLoadedObjects) { destroyed_ = true; }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}
}
