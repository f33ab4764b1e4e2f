// Stands in for the Unity engine: asset bundles. A bundle here is a folder of pictures named by asset; a bundle file of the engine's own format cannot be read.
using System.IO;

namespace UnityEngine
{
	public sealed class AssetBundle : Object
	{
		readonly string path_;

		AssetBundle(string path) { path_ = path; name = Path.GetFileName(path); }

		/// <summary>Opens the bundle at the path; null when nothing is there.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path) && !Directory.Exists(path))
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

		/// <summary>A picture (png, jpg) of that name in the bundle folder, as a Texture2D; null when there is none.</summary>
		public Object LoadAsset(string name)
		{
			if (!Directory.Exists(path_)) return null;
			foreach (string ext in new[] { "", ".png", ".jpg", ".jpeg" })
			{
				string file = Path.Combine(path_, name + ext);
				if (!File.Exists(file)) continue;
				var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
				if (tex.LoadImage(File.ReadAllBytes(file))) return tex;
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
