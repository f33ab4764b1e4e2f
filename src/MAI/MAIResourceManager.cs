/*
 * Builds Unity sprites for card UI images stored in the Maimai asset bundle. Callers can start
 * from a card id, which is resolved to a card type and a displayed chara, or from a type and
 * chara, whose map id is then derived. Every path ends in createSprite. The asset name is formed
 * by filling the kind's file-name pattern with type, chara, map id and size suffix. A failed load
 * gets one retry with a substitute id, for some kinds only.
 */
using System;
using UnityEngine;
using CardMaker.MAI.MaiStudio;
using CardMaker.MAI.DB;
using CardMaker.Common;


namespace CardMaker.MAI
{
  /// <summary>
  /// MAIリソースマネージャ クラス
  /// </summary>
  public class MAIResourceManager
  {
    /// <summary>
    /// UIリソースサイズ enum
    /// </summary>
    public enum UIResourceSize
    {
      L = 0, // ~ L + M サイズ
      S = 1, // S サイズ
    }

    /// <summary>
    /// Indexed by (int)UIResourceSize, so the entry order must match the enum: L (0) adds nothing
    /// and S (1) adds "_S".
    /// </summary>
    public static readonly string[] UIResourceSizeSafix =
    {
      string.Empty,
      "_S",
    };

    public static Sprite createSprite(UiResourceKindID kind, CardTypeName.Table cardType, int charaId, int mapId, UIResourceSize size)
    {
      // UIリソースを生成
      Texture2D texture = null;

      // texture is still null here, so the load below always runs.
      if (null == texture)
      {
        texture = loadUICardResource(kind, cardType, charaId, mapId, size) as Texture2D;
      }

      Sprite sprite;
      if (null != texture)
      {
        texture.filterMode = FilterMode.Bilinear;
        // The sprite covers the whole texture with a centred pivot.
        sprite = Utility.createSprite(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
      }
      else
      {
        // This is reached when the kind is invalid or both the normal and fallback loads return
        // null.
        sprite = null;
      }
      return sprite;
    }

    public static Sprite createSpriteWithCardId(UiResourceKindID kind, int cardId, int charaId_arg, UIResourceSize size)
    {

      CardData card_data = MAIStudioHelper.getCardData(cardId);

      // 表示するキャラを決定
      int image_chara = MAIStudioHelper.normalizeChara(card_data, charaId_arg); 

      CardTypeName.Table card_type = MAIStudioHelper.getType(card_data);
      
      // The map id is not taken from the card; it is derived from the chosen chara in the next
      // method.
      return createSpriteWithCardTypeCharaId(kind, card_type, image_chara, size);
    }

    public static Sprite createSpriteWithCardTypeCharaId(UiResourceKindID kind, CardTypeName.Table cardType, int charaId, UIResourceSize size)
    {
      // テクスチャサイズ情報の生成
      int mapId = MAIStudioHelper.charaIdToMapId(charaId);

      return createSprite(kind, cardType, charaId, mapId, size);
    }


    private static UnityEngine.Object loadUICardResource(UiResourceKindID kind, CardTypeName.Table cardType, int charaId, int mapId, UIResourceSize size)
    {
      if (!UiResourceKindIDEnum.isValid(kind))
      {
        return null;
      }

      // カードテクスチャの、アセットバンドル上での名前を取得
      string assetfile_name = getCardAssetFileNameWithDetail(kind, cardType, charaId, mapId, size);

      // The same generated name is passed as both arguments of load.
      var asset = AssetBundleDB.getInstance(AssetBundleDB.Title.Maimai).load(assetfile_name, assetfile_name);
      if (null == asset)
      {
        asset = loadUICardResourceNotFoundSafe(kind, cardType, charaId, mapId, size);
      }
      return asset;
    }

    public static string getCardAssetFileNameWithDetail(UiResourceKindID kind, CardTypeName.Table cardType, int charaId, int mapId, UIResourceSize size)
    {
      var builder = MAIContext.StringBuilder;
      // Placeholders are {0}=card type as int, {1}=chara id, {2}=map id, {3}=size suffix, so size
      // S puts "_S" wherever the pattern has {3}.
      builder.AppendFormat(UiResourceKindIDEnum.getFileName(kind), (int)cardType, charaId, mapId, UIResourceSizeSafix[(int)size]);
      return builder.ToString();
    }

    private static UnityEngine.Object loadUICardResourceNotFoundSafe(UiResourceKindID kind, CardTypeName.Table cardType, int charaId, int mapId, UIResourceSize size)
    {
      // Only Begin, CardChara and CardMask get a second attempt; every other kind ends with null
      // after the first miss.
      switch (kind)
      {
        case UiResourceKindID.Begin:
          // Begin系だけは0~2しか無いので、簡易補正
          mapId = 3;
          break;

        case UiResourceKindID.CardChara:
        case UiResourceKindID.CardMask:
          // Chara と Mask に関しては、ほかに 差出人なし画像が用意されています. なしは 101
          charaId = 101;
          break;

        default:
          return null;
      }

      // カードテクスチャの、アセットバンドル上での名前を取得
      string assetfile_name = getCardAssetFileNameWithDetail(kind, cardType, charaId, mapId, size);

      return AssetBundleDB.getInstance(AssetBundleDB.Title.Maimai).load(assetfile_name, assetfile_name);
    }
  }
}
