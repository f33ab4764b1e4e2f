/*
 * Lays out one card on UI widgets from a DispInfo, which holds the card data looked up by id and a
 * serial string. set and copyFrom store a DispInfo, and reset pushes its names, label and
 * difficulty patterns, counters and character image into the child widgets. copyFrom reuses the
 * source view's loaded character sprites instead of loading them again. Character textures come
 * from CHUResourceManager and are wrapped in sprites; when none is found the image falls back to
 * the clear sprite. setForRender then switches the textures to point filtering and sets the mask
 * before a capture.
 */
using System;
using CardMaker.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.CHU
{
  public class UI_CCH_CardData_00 : MonoBehaviour
  {
    /// <summary>
    /// Being a struct, a DispInfo is copied on assignment, along with its card reference and
    /// serial.
    /// </summary>
    [Serializable]
    public struct DispInfo
    {
      private ChuniStudio.CardData data_;
      private string serialId_;

      public ChuniStudio.CardData Data
      {
        get { return data_; }
      }

      public string SerialId
      {
        get { return serialId_; }
        set { serialId_ = value; }
      }

      /// <summary>
      /// Each Hide flag returns false, so reset activates every widget.
      /// </summary>
      public bool HideParam
      {
        get { return false; }
      }

      public bool HideSerialId
      {
        get { return false; }
      }

      public bool HideBackGround
      {
        get { return false; }
      }

      public bool HideChara
      {
        get { return false; }
      }

      /// <summary>
      /// True when the data manager returns a card for the id. clear uses the same lookup, so an id
      /// that fails here leaves Data null, and reset then does nothing.
      /// </summary>
      public static bool canSet(int cardId)
      {
        return (null != ContextBase<CommonContext>.Instance.CHUDataManager.getCard(cardId));
      }

      public void clear(int cardId)
      {
        data_ = ContextBase<CommonContext>.Instance.CHUDataManager.getCard(cardId);
        serialId_ = string.Empty;
      }
    }

    [SerializeField]
    private UnityEngine.Sprite spriteClear_;

    [SerializeField]
    private UnityEngine.UI.Image imageCharacter_;

    [SerializeField]
    private MU3UIImageChanger imageBackgroung_;

    [SerializeField]
    private MU3UIImageChanger imageDifficulty_;

    [SerializeField]
    private MU3UIImageChanger imageLabel00_;

    [SerializeField]
    private MU3UIImageChanger imageLabel01_;

    [SerializeField]
    private MU3UIImageChanger imageLabel02_;

    [SerializeField]
    private MU3UIImageChanger imageLabelLogo_;

    [SerializeField]
    private MU3UICounter counterCombo_;

    [SerializeField]
    private MU3UICounter counterMiss_;

    [SerializeField]
    private MU3UICounter counterChain_;

    [SerializeField]
    private MU3Text textSkillName_;

    [SerializeField]
    private MU3Text textSkillDesc_;

    [SerializeField]
    private MU3Text textCharacterName_;

    [SerializeField]
    private MU3Text textSerial_;

    [SerializeField]
    private UnityEngine.UI.Image cardMaskImage_;

    [SerializeField]
    private UnityEngine.UI.Mask cardMask_;

    [SerializeField]
    private DispInfo cardData_ = new DispInfo();

    private UnityEngine.Sprite spriteChara_ = null;
    private UnityEngine.Sprite spriteSmallChara_ = null;

    /// <summary>
    /// Returns a copy of the struct, so changing it does not change this view.
    /// </summary>
    public DispInfo getCardData()
    {
      return cardData_;
    }

    public bool CardMask
    {
      set
      {
        cardMaskImage_.enabled = value;
        cardMask_.enabled = value;
      }
    }

    /// <summary>
    /// Only stores the serial; the text changes on the next reset.
    /// </summary>
    public string SerialID
    {
      set
      {
        cardData_.SerialId = value;
      }
    }

    public void set(DispInfo cardData)
    {
      cardData_ = cardData;
      reset();
    }

    public void set(DispInfo cardData, int rarity)
    {
      cardData_ = cardData;
      reset();
    }

    /// <summary>
    /// reset(false) skips loading a texture; the source's large sprite is then shown directly. Both
    /// views now share the same sprite objects.
    /// </summary>
    public void copyFrom(UI_CCH_CardData_00 src)
    {
      cardData_ = src.cardData_;
      reset(false);
      spriteSmallChara_ = src.spriteSmallChara_;
      spriteChara_ = src.spriteChara_;
      setSprite(imageCharacter_, spriteChara_);
    }

    public void setImage()
    {
      int id = cardData_.Data.GetID();
      updateCharacter(ref imageCharacter_, ref spriteChara_, id, CHUResourceManager.UIResourceSize.L);
    }

    public void setSmallImage()
    {
      // With no card data, the texture is requested with id -1.
      if (cardData_.Data == null)
      {
        updateCharacter(ref imageCharacter_, ref spriteSmallChara_, -1, CHUResourceManager.UIResourceSize.S);
      }
      else
      {
        int id = cardData_.Data.GetID();
        updateCharacter(ref imageCharacter_, ref spriteSmallChara_, id, CHUResourceManager.UIResourceSize.S);
      }
    }

    public void reset(bool updateTexture = true)
    {
      ChuniStudio.CardData card = cardData_.Data;
      // With no card, the method returns early and the widgets keep whatever they showed before.
      if (card == null)
      {
        return;
      }

      textCharacterName_.text = card.charaName;
      textSkillName_.text = card.skillName;
      textSkillDesc_.text = card.skillText;

      // An empty or null serial shows blank text instead of being converted.
      if (string.IsNullOrEmpty(cardData_.SerialId))
      {
        textSerial_.text = string.Empty;
      }
      else
      {
        textSerial_.text = CHUContext.convertToDisplayinSerial(cardData_.SerialId);
      }

      // The background, the three labels and the logo all take the same pattern index from the
      // card's label type.
      imageLabelLogo_.patternNumber =
      imageLabel02_.patternNumber =
      imageLabel01_.patternNumber =
      imageLabel00_.patternNumber =
      imageBackgroung_.patternNumber = (int)card.labelType;
      imageDifficulty_.patternNumber = (int)card.difType;

      counterCombo_.CounterAsInt = card.combo;
      counterMiss_.CounterAsInt = card.miss;
      counterChain_.CounterAsInt = card.chain;

      if (updateTexture)
      {
        setImage();
      }

      imageLabel00_.gameObject.SetActive(!cardData_.HideParam);
      imageLabel01_.gameObject.SetActive(!cardData_.HideParam);
      imageLabel02_.gameObject.SetActive(!cardData_.HideParam);
      imageLabelLogo_.gameObject.SetActive(!cardData_.HideParam);
      imageDifficulty_.gameObject.SetActive(!cardData_.HideParam);

      counterCombo_.gameObject.SetActive(!cardData_.HideParam);
      counterMiss_.gameObject.SetActive(!cardData_.HideParam);
      counterChain_.gameObject.SetActive(!cardData_.HideParam);

      textCharacterName_.gameObject.SetActive(!cardData_.HideParam);
      textSkillDesc_.gameObject.SetActive(!cardData_.HideParam);
      textSkillName_.gameObject.SetActive(!cardData_.HideParam);

      // The serial is shown only when neither the serial nor the parameters are hidden.
      textSerial_.gameObject.SetActive(!cardData_.HideSerialId && !cardData_.HideParam);

      imageBackgroung_.gameObject.SetActive(!cardData_.HideBackGround);
      imageCharacter_.gameObject.SetActive(!cardData_.HideChara);
    }

    /// <summary>
    /// Changing filterMode changes the sprite's shared texture, so every other user of that texture
    /// sees point filtering too.
    /// </summary>
    private void setFilterPoint(UnityEngine.Sprite sprite)
    {
      if (null != sprite)
      {
        sprite.texture.filterMode = FilterMode.Point;
      }
    }

    private void setFilterPoint(UnityEngine.UI.Image image)
    {
      if (null != image.sprite)
      {
        image.sprite.texture.filterMode = FilterMode.Point;
      }
    }

    public void setForRender(bool cardMask = false)
    {
      CardMask = cardMask;
      setFilterPoint(imageBackgroung_.image.sprite);
      setFilterPoint(imageLabel00_.image.sprite);
      setFilterPoint(imageLabel01_.image.sprite);
      setFilterPoint(imageLabel02_.image.sprite);
      setFilterPoint(imageLabelLogo_.image.sprite);
      setFilterPoint(imageDifficulty_.image.sprite);
      setFilterPoint(spriteChara_);
      setFilterPoint(spriteSmallChara_);
    }

    /// <summary>
    /// Sets the alpha of every pixel one at a time and then uploads the texture with Apply. A
    /// 768x1052 texture takes 807,936 GetPixel and SetPixel calls, and the texture must be
    /// readable.
    /// </summary>
    public static void fillAlpha(Texture2D texture, float alpha)
    {
      for (int y = 0; y < texture.height; ++y)
      {
        for (int x = 0; x < texture.width; ++x)
        {
          var color = texture.GetPixel(x, y);
          color.a = alpha;
          texture.SetPixel(x, y, color);
        }
      }
      texture.Apply(false, false);
    }

    private void setSprite(UnityEngine.UI.Image image, UnityEngine.Sprite sprite)
    {
      // A null sprite falls back to the clear sprite so the image never shows a missing sprite.
      image.sprite = ((null != sprite) ? sprite : spriteClear_);
    }

    private void updateCharacter(ref UnityEngine.UI.Image image, ref UnityEngine.Sprite sprite, int id, CHUResourceManager.UIResourceSize size)
    {
      if (null != sprite)
      {
        sprite = null;
        image.sprite = spriteClear_;
      }
      update(ref image, ref sprite, id, size);
    }

    /// <summary>
    /// Loads the texture and makes a sprite covering the whole texture with a centred pivot.
    /// Bilinear filtering set here is replaced by point filtering in setForRender before a capture.
    /// If no texture is found, the clear sprite is shown and the sprite reference stays null.
    /// </summary>
    private void update(ref UnityEngine.UI.Image image, ref UnityEngine.Sprite sprite, int id, CHUResourceManager.UIResourceSize size)
    {
      if (null != sprite)
      {
        sprite = null;
        image.sprite = spriteClear_;
      }

      Texture2D texture = null;

      if (null == texture)
      {
        texture = CHUResourceManager.loadCharaCardTexture(id, size);
      }

      if (null != texture)
      {
        texture.filterMode = FilterMode.Bilinear;
        var rect = new Rect(0.0f, 0.0f, texture.width, texture.height);
        var pivot = new Vector2(0.5f, 0.5f);
        sprite = Utility.createSprite(texture, rect, pivot);
        image.sprite = sprite;
      }
      else
      {
        image.sprite = spriteClear_;
      }
    }
  }

}
