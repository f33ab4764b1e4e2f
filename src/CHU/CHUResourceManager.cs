/*
 * Loads card and gacha images from files whose paths come from the CHU data manager. It turns them
 * into Texture2D and Sprite objects and caches both in two static dictionaries keyed by a packed
 * int. A sprite request first gets its texture through the texture loader, so it fills both
 * caches. Keys pack type, size and id, which lets destroyAllCard and destroyAllGacha pick out one
 * type's entries, destroy them and then unload unused assets. Failed loads are not cached, so a
 * later call tries the file again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CardMaker.Common;
using CardMaker.CHU.ChuniStudio;

namespace CardMaker.CHU
{
	/// <summary>
	/// ファイル経由のリソース読み込みクラス.
	/// </summary>
	public static class CHUResourceManager
	{
		public enum UIResourceSize
		{
			/// <summary>
			/// Large.
			/// </summary>
			L,

			/// <summary>
			/// Small.
			/// </summary>
			S,

			/// <summary>
			/// Medium.
			/// </summary>
			M
		}

		/// <summary>
		/// Values are stored in the top four bits of a pool key, so they must stay within 0 to 15.
		/// </summary>
		enum ResType
		{
			Card	= 0,
			Gacha	= 1,
		}

		/// <summary>
		/// キャッシュ管理キー.
		/// </summary>
		struct ResPoolKey
		{
			/// <summary>
			/// 値
			/// 31_28		: 	ResType
			/// 27_24		:	Resource Size
			///	23_00		:	Id
			/// </summary>
			private int		value_;

			public ResPoolKey(int key)
			{
				value_ = key;
			}

			public ResPoolKey(ResType type, int id, UIResourceSize size)
			{
				// For example Gacha, id 5, size S gives (1 << 28) | (1 << 24) | 5 = 0x11000005;
				// the same id at size M gives 0x12000005, a separate cache entry.
				value_ = ((int)type << 28) | ((int)size << 24) | id;
			}

			public int Value
			{
				get { return value_; }
			}

			public ResType ResType
			{
				// Recovers the type from the top four bits; 0x11000005 >> 28 is 1, which is Gacha.
				get { return (ResType)((value_ >> 28) & 0xF); }
			}
		}
		/// <summary>
		/// Textures and sprites are cached separately under the same key value; entries stay until
		/// destroyAllCard or destroyAllGacha removes them.
		/// </summary>
		private static Dictionary<int, Texture2D> loadTexturePool_ = new Dictionary<int, Texture2D>();
		private static Dictionary<int, UnityEngine.Sprite> loadSpritePool_ = new Dictionary<int, UnityEngine.Sprite>();

		/// <summary>
		/// キャラクターカードのUnity Spriteを読み込みます.
		/// 読み込み済みの場合はStreamingAssetsから読み直さず、キャッシュから取得します.
		/// </summary>
		/// <returns>The character card image.</returns>
		/// <param name="cardId">Card identifier.</param>
		/// <param name="size">Size.</param>
		public static UnityEngine.Sprite loadCharaCardImage(int cardId, UIResourceSize size = UIResourceSize.L)
		{
			return loadSpriteStreamingAsset(ResType.Card, cardId, size);
		}

		/// <summary>
		/// キャラクターカードのTexture2Dを読み込みます.
		/// 読み込み済みの場合はStreamingAssetsから読み直さず、キャッシュから取得します.
		/// </summary>
		/// <returns>The character card texture.</returns>
		/// <param name="cardId">Card identifier.</param>
		/// <param name="size">Size.</param>
		public static Texture2D loadCharaCardTexture(int cardId, UIResourceSize size = UIResourceSize.L)
		{
			return loadTextureStreamingAsset(ResType.Card, cardId, size);
		}

		/// <summary>
		/// ガチャのUnity Spriteを読み込みます.
		/// </summary>
		/// <returns>The gacha banner image.</returns>
		/// <param name="gachaId">Gacha identifier.</param>
		/// <param name="size">Size.</param>
		public static UnityEngine.Sprite loadGachaBannerImage(int gachaId, UIResourceSize size = UIResourceSize.L)
		{
			return loadSpriteStreamingAsset(ResType.Gacha, gachaId, size);
		}

		public static void destroyAllCard()
		{
			destroyAllResource_sub( ResType.Card);
		}

		public static void destroyAllGacha()
		{
			destroyAllResource_sub( ResType.Gacha);
		}

		static void destroyAllResource_sub( ResType type)
		{
			List<int>	destroyKeys;
			// Keys are copied into a list first because removing entries while enumerating the
			// dictionary itself would throw.
			destroyKeys = loadTexturePool_.Select( item => item.Key).Where( key => ToResType( key) == type).ToList();
			foreach( int key in destroyKeys)
			{
				UnityEngine.Object.Destroy( loadTexturePool_[key]);
				loadTexturePool_.Remove( key);
			}

			destroyKeys = loadSpritePool_.Select( item => item.Key).Where( key => ToResType( key) == type).ToList();
			foreach( int key in destroyKeys)
			{
				UnityEngine.Object.Destroy( loadSpritePool_[key]);
				loadSpritePool_.Remove( key);
			}

			// Runs after both pools are cleared, so assets that only the removed entries
			// referenced can be unloaded.
			Utility.unloadUnusedAssets();
		}

		#region Private

		static string getResourceFilePath(ResType type, int id, UIResourceSize size)
		{
			switch( type)
			{
				case ResType.Card:		return getCharaCardFilePath( id, size);
				case ResType.Gacha:		return getGachaFilePath( id, size);
			}
			// Any type without a case gives null, which loadTextureStreamingAsset treats as a
			// missing file.
			return null;
		}

		/// <summary>
		/// キャラカードファイルへの絶対パスを取得.
		/// </summary>
		/// <returns>The chara card file path.</returns>
		/// <param name="cardId">Card identifier.</param>
		/// <param name="size">Size.</param>
		static string getCharaCardFilePath(int cardId, UIResourceSize size)
		{
			CardData	card = ContextBase<CommonContext>.Instance.CHUDataManager.getCard( cardId);
			if( null == card)
			{
				return null;
			}

			// Only L selects the large image; both S and M read imageSmall, though they are cached
			// under different keys.
			return ( UIResourceSize.L == size) ? card.image.path : card.imageSmall.path;
		}

		/// <summary>
		/// ガチャバナーファイルへの絶対パスを取得.
		/// </summary>
		/// <returns>The gacha file path.</returns>
		/// <param name="gachaId">Gacha identifier.</param>
		/// <param name="size">Size.</param>
		static string getGachaFilePath(int gachaId, UIResourceSize size)
		{
			GachaData	gacha = ContextBase<CommonContext>.Instance.CHUDataManager.getGacha( gachaId);
			if( null == gacha)
			{
				return null;
			}

			return ( UIResourceSize.L == size) ? gacha.image.path : gacha.imageSmall.path;
		}

		/// <summary>
		/// StreamingAssets上の画像をSprite化.
		/// </summary>
		/// <returns>The sprite.</returns>
		/// <param name="type">Type.</param>
		/// <param name="id">Identifier.</param>
		/// <param name="size">Size.</param>
		static UnityEngine.Sprite loadSpriteStreamingAsset(ResType type, int id, UIResourceSize size)
		{
			ResPoolKey			resKey = ToResPoolKey( type, id, size);

			UnityEngine.Sprite	sp = null;
			if( loadSpritePool_.TryGetValue( resKey.Value, out sp))
			{
				return sp;
			}

			// Going through the texture loader reuses a cached texture, so an image requested both
			// as texture and as sprite reads its file only once.
			Texture2D	texture = loadTextureStreamingAsset( type, id, size);
			if( null == texture)
			{
				return null;
			}

			// The sprite covers the whole texture with its pivot at the centre.
			Rect	rect = new Rect( 0, 0, texture.width, texture.height);
			Vector2	pivot = new Vector2( 0.5f, 0.5f);
			sp = Utility.createSprite( texture, rect, pivot);

			loadSpritePool_.Add( resKey.Value, sp);
			return sp;
		}

		/// <summary>
		/// StreamingAssets上の画像をTexture化.
		/// </summary>
		/// <returns>The texture.</returns>
		/// <param name="type">Type.</param>
		/// <param name="id">Identifier.</param>
		/// <param name="size">Size.</param>
		static Texture2D loadTextureStreamingAsset(ResType type, int id, UIResourceSize size)
		{
			ResPoolKey	resKey = ToResPoolKey( type, id, size);

			Texture2D	texture = null;
			if( loadTexturePool_.TryGetValue( resKey.Value, out texture))
			{
				return texture;
			}

			// ファイルへのパスを取得.
			string		file = getResourceFilePath( type, id, size);
			// Unknown ids, empty paths and absent files all return null without touching the
			// cache.
			if( string.IsNullOrEmpty( file) || !File.Exists( file))
			{
				return null;
			}

			// ファイルからバイナリ取得
			byte[]	bytes = null;
			try
			{
				bytes = File.ReadAllBytes( file);
			}
			catch
			{
				// Any read error is swallowed and reported as null.
				return null;
			}

			// png形式のファイルが存在する
			texture = new Texture2D( 0, 0);
			// LoadImage resizes the 0x0 texture to the decoded image; the true argument marks it
			// non-readable, dropping its CPU-side copy after upload.
			if( !texture.LoadImage( bytes, true))
			{
				return null;
			}
			// Clamp keeps edge samples from wrapping to the opposite side of the image.
			texture.wrapMode = TextureWrapMode.Clamp;

			// ロード済みのキャラクターカードリストに登録
			loadTexturePool_.Add( resKey.Value, texture);

			return texture;
		}

		static ResPoolKey ToResPoolKey(ResType type, int id, UIResourceSize size)
		{
			return new ResPoolKey( type, id, size);
		}

		static ResType ToResType(int key)
		{
			return (new ResPoolKey( key)).ResType;
		}

		#endregion
	}
}
