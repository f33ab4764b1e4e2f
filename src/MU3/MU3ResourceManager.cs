/*
 * Static loaders for MU3 images. Most build a path by formatting a UI resource kind's file-name
 * pattern with an id and a size suffix, load it from the MU3 asset bundle, and in some cases
 * unload it right after. Textures are wrapped into sprites by Common.Utility.createSprite.
 * loadTextureFromFile instead reads raw bytes through the MU3 data manager and decodes them.
 */
using UnityEngine;

namespace CardMaker.MU3
{
public class MU3ResourceManager 
{
	public enum UIResourceSize : int
	{
		L,
		S,
	}

	/// <summary>
	/// Indexed by (int)UIResourceSize, so L maps to no suffix and S maps to "_S"; the order must
	/// match the enum.
	/// </summary>
	public static readonly string[] UIResourceSizeSafix = {string.Empty, "_S"};

	public const string HoloPath = "/MU3/Holo/";
	public const string MU3Path = "/MU3/";

	public static Sprite loadCharaCardImage(int cardId, DB.UiResourceKindID kind, UIResourceSize size = UIResourceSize.L)
	{
		Texture2D tex = loadUIResource(kind, cardId, size) as Texture2D;
		return Common.Utility.createSprite(tex);
	}

	public static Texture2D loadCharaCardTexture(int cardId, DB.UiResourceKindID kind, UIResourceSize size = UIResourceSize.L)
	{
		return loadUIResource(kind, cardId, size) as Texture2D;
	}

	public static Sprite loadGachaBannerImage(int gachaId, UIResourceSize size = UIResourceSize.L)
	{
		return loadCharaCardImage(gachaId, DB.UiResourceKindID.Banner, size);
	}

	public static Sprite loadComicImage(int comicId)
	{
		Texture2D tex = loadUIResource(DB.UiResourceKindID.Comic, comicId, true, UIResourceSize.L) as Texture2D;
		return Common.Utility.createSprite(tex);
	}

	public static Sprite loadGachaTicketImage(int ticketId)
	{
		Texture2D tex = loadUIResource(DB.UiResourceKindID.GachaTicket, ticketId) as Texture2D;
		return Common.Utility.createSprite(tex);
	}

	/// <summary>
	/// An invalid kind gives null. The pattern receives index as argument 0 and the suffix as
	/// argument 1; the path is passed to load as both of its arguments.
	/// </summary>
	public static Object loadUIResource(DB.UiResourceKindID kind, int index, UIResourceSize size = UIResourceSize.L)
	{
		if (DB.UiResourceKindIDEnum.isValid(kind) == false) {
			return null;
		}
		System.Text.StringBuilder sb = MU3Context.StringBuilder;
		string path = sb.AppendFormat(DB.UiResourceKindIDEnum.getFileName(kind), index, UIResourceSizeSafix[(int)size]).ToString();
		return Common.AssetBundleDB.getInstance(Common.AssetBundleDB.Title.MU3).load(path, path);
	}

	/// <summary>
	/// Same lookup as above; with destroy set, unload is called right after a successful load, and
	/// the loaded object is still returned.
	/// </summary>
	public static Object loadUIResource(DB.UiResourceKindID kind, int index, bool destroy, UIResourceSize size = UIResourceSize.L)
	{
		if (DB.UiResourceKindIDEnum.isValid(kind) == false) {
			return null;
		}
		System.Text.StringBuilder sb = MU3Context.StringBuilder;
		string path = sb.AppendFormat(DB.UiResourceKindIDEnum.getFileName(kind), index, UIResourceSizeSafix[(int)size]).ToString();
		Common.AssetBundleDB assetBundleDB = Common.AssetBundleDB.getInstance(Common.AssetBundleDB.Title.MU3);
		Object obj = assetBundleDB.load(path, path);
		if (destroy && null != obj) {
			assetBundleDB.unload(path, true, false);
		}
		return obj;
	}

	/// <summary>
	/// The LoginInfo pattern gets gachaId and number, with no size suffix. The entry is always
	/// unloaded once loaded, and the result is null when the asset is missing or is not a texture.
	/// </summary>
	public static Sprite loadInformationTexture(int gachaId, int number)
	{
		System.Text.StringBuilder sb = MU3Context.StringBuilder;
		string path = sb.AppendFormat(DB.UiResourceKindIDEnum.getFileName(DB.UiResourceKindID.LoginInfo), gachaId, number).ToString();
		Common.AssetBundleDB assetBundleDB = Common.AssetBundleDB.getInstance(Common.AssetBundleDB.Title.MU3);
		Object obj = assetBundleDB.load(path, path);
		if (null != obj) {
			assetBundleDB.unload(path, true, false);
		}
		Texture2D tex = obj as Texture2D;
		return (null != tex) ? Common.Utility.createSprite(tex) : null;
	}


	/// <summary>
	/// Reads the whole file into memory; a missing file or a short read gives null. LoadImage
	/// resizes the empty texture to fit the image and, with true, marks it non-readable. Data it
	/// cannot decode gives null.
	/// </summary>
	public static Sprite loadTextureFromFile(string filepath)
	{
		MU3DataManager manager = Common.CommonContext.Instance.MU3DataManager;
		Common.VFS.IFile file = null;
		byte[] dat = null;
		try {
			file = manager.openFile(filepath);
			if (file == null) {
				return null;
			}
			int size = file.Size;
			dat = new byte[size];
			if (file.read(0, size, dat) < size) {
				file.close();
				return null;
			}
			file.close();
		}
		catch {
			if (file != null) {
				file.close();
			}
		}

		Texture2D tex = new Texture2D(0,0);
		if (tex.LoadImage(dat, true) == false) {
			return null;
		}
		return Common.Utility.createSprite(tex);
	}

}
}
