/*
 * Lays out one card face in Unity UI from a DispInfo record: the card type picks the frame and
 * pass-name patterns and the effect icons, and user data fills in the player name, rating counter
 * and plate, friend code, chara name, end date, serial text and version/chara id text. set stores
 * a clone of the record and calls reset, which rebuilds visibility and text and, when asked, loads
 * the card sprites through setImage. For capture, setForRender, setForHoloMaskRender and
 * setForHoloRender switch which of the back, front and holo roots are active. setForRender also
 * turns the card textures to point filtering, and setLinear turns them back to bilinear. A holo
 * preview object is created from a prefab only on demand and only while the application is
 * playing.
 */
using CardMaker.Common;
using CardMaker.MAI.DB;
using CardMaker.MAI.MaiStudio;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.MAI
{
    public class UI_CMA_CardData_00 : MonoBehaviour
    {
        /// <summary>
        /// Pattern numbers for ptnRatingBase_, one per rating color, looked up through
        /// RatingColorPtnDict.
        /// </summary>
        const int PtnRatingWhite = 0;
        const int PtnRatingBlue = 1;
        const int PtnRatingGreen = 2;
        const int PtnRatingYellow = 3;
        const int PtnRatingRed = 4;
        const int PtnRatingPurple = 5;
        const int PtnRatingCopper = 6;
        const int PtnRatingSilver = 7;
        const int PtnRatingGold = 8;
        const int PtnRatingPlatinum = 9;
        const int PtnRatingRainbow = 10;
        /// <summary>
        /// Maps a rating color id to a rating plate pattern. toRatingPlatePtn returns 0 for any
        /// color id not listed here, and StaticAssert checks that the table still has its 11
        /// entries.
        /// </summary>
        static readonly Dictionary<RateColorID, int> RatingColorPtnDict = new Dictionary<RateColorID, int>() {
            { RateColorID.White1, PtnRatingWhite },
            { RateColorID.Blue1, PtnRatingBlue },
            { RateColorID.Green1, PtnRatingGreen },
            { RateColorID.Yellow1, PtnRatingYellow },
            { RateColorID.Red1, PtnRatingRed },
            { RateColorID.Purple1, PtnRatingPurple },
            { RateColorID.Copper1, PtnRatingCopper },
            { RateColorID.Silver1, PtnRatingSilver },
            { RateColorID.Gold1, PtnRatingGold },
            { RateColorID.Platinum1, PtnRatingPlatinum },
            { RateColorID.Rainbow1, PtnRatingRainbow },
        };

        /// <summary>
        /// Current display data. set stores a clone here, but copyFrom stores the source's own
        /// instance, so the two cards then share one object.
        /// </summary>
        [SerializeField] DispInfo dispInfo_ = new DispInfo();
        [SerializeField] Image imageBase_;
        [SerializeField] Image imageChara_;
        /// <summary>
        /// Frame and pass-name changers always receive the same pattern number from
        /// toCardTypeFramePtn.
        /// </summary>
        [SerializeField] MU3UIImageChanger ptnFrame_;
        [SerializeField] MU3UIImageChanger ptnPassName_;
        [SerializeField] MU3Text textPlayerName_;
        /// <summary>
        /// Rating plate pattern, chosen from the color of the checked rating value.
        /// </summary>
        [SerializeField] MU3UIImageChanger ptnRatingBase_;
        [SerializeField] MU3UICounter counterRating_;
        /// <summary>
        /// Map bonus icon; its pattern comes from getBonusIconPtn and it is hidden when that
        /// returns a negative value.
        /// </summary>
        [SerializeField] MU3UIImageChanger ptnMapBonusIcon_;
        [SerializeField] GameObject goMasterRelease_;
        [SerializeField] GameObject charaNameAndPeriod; // GameObject with two texts, contained at UI_prefab_A5_BackMD10mm-Card_00 and UI_prefab_A5_Front-Card_00
        [SerializeField] MU3Text textCharaName_; // inside charaNameAndPeriod
        [SerializeField] MU3Text textEndDate_; // inside charaNameAndPeriod
        [SerializeField] GameObject goRatingMusic_;
        [SerializeField] MU3Text textSerialCode_;
        [SerializeField] MU3Text textVerCharaId_;
        [SerializeField] Image imageQR_;
        [SerializeField] Image cardMaskImage_;
        [SerializeField] Mask cardMask_;

        // friend code
        // replacement of serialCode display
        [SerializeField] GameObject rootFriendCode_;
        /// <summary>
        /// Shown with the friend code text when one exists; otherwise the hyphen object is shown in
        /// its place.
        /// </summary>
        [SerializeField] GameObject friendCodeText_;
        [SerializeField] GameObject friendCodeHyphen_;
        [SerializeField] Image friendCodeBase_;
        /// <summary>
        /// rootAll_ is the only root that reset turns off when the card type is not valid.
        /// </summary>
        [SerializeField] GameObject rootAll_;           // All
        [SerializeField] GameObject rootBack_;          // BackPlate
        [SerializeField] GameObject rootFront_;         // FrontPlate
        [SerializeField] GameObject rootHolo_;          // Holo

        // holo
        [SerializeField] Image imageHoloFrame_;          // UI_BG_Frame-Card-00
        [SerializeField] Image imageHoloCharaMask_;      // UI_CARDMASK
        [SerializeField] GameObject prefabHoloPreview_;  // UI_prefab_HoloMaskPreview_00

        // distinction mark
        [SerializeField] GameObject distinctionMark_;

        // dummy qr
        Sprite spriteDummyQR_;

        /// <summary>
        /// Sprites made by setImage are kept so that copyFrom can pass them on and the filter
        /// methods can reach their textures.
        /// </summary>
        Sprite spriteBase_;
        Sprite spriteChara_;
        Sprite spriteHoloCharaMask_;

        // for preview
        GameObject holoPreview_ = null;

        /// <summary>
        /// Fails a debug assertion if the rating color table does not hold exactly 11 entries, one
        /// for each pattern constant above.
        /// </summary>
        public static void StaticAssert()
        {
            if (RatingColorPtnDict.Count != 11)
            {
                Debug.Assert(false);
            }
        }

        /// <summary>
        /// Returns the live instance rather than a copy, so a caller's edits change this card's
        /// data and appear on the next reset.
        /// </summary>
        public UI_CMA_CardData_00.DispInfo getDispInfo()
        {
            return dispInfo_;
        }

        /// <summary>
        /// Write-only; the mask image and the Mask component are always switched together.
        /// </summary>
        public bool CardMask
        {
            set
            {
                cardMaskImage_.enabled = value;
                cardMask_.enabled = value;
            }
        }

        /// <summary>
        /// Writes into the current display data only; the serial text is not refreshed until reset
        /// runs.
        /// </summary>
        public string SerialID
        {
            set
            {
                dispInfo_.SerialId = value;
            }
        }

        /// <summary>
        /// Refreshes the stored end date from the user's card of this type; the shown text changes
        /// only on the next reset.
        /// </summary>
        public void updateEndDate()
        {
            dispInfo_.updateEndDate();
        }

        /// <summary>
        /// Cloning means later edits to the caller's DispInfo do not reach this card; reset(true)
        /// then loads fresh sprites for the new card.
        /// </summary>
        public void set(UI_CMA_CardData_00.DispInfo dispInfo)
        {
            dispInfo_ = dispInfo.Clone();

            reset(true);
        }

        /// <summary>
        /// Shares the source's DispInfo reference instead of cloning it, so SerialID or
        /// updateEndDate on either card changes both. reset(false) skips setImage because the
        /// sprites are taken from the source below.
        /// </summary>
        public void copyFrom(UI_CMA_CardData_00 src)
        {
            dispInfo_ = src.dispInfo_;
            reset(false);

            // copy image textures
            spriteBase_ = src.spriteBase_;
            // A null source sprite leaves the image with no sprite.
            setSprite(imageBase_, spriteBase_);

            spriteChara_ = src.spriteChara_;
            setSprite(imageChara_, spriteChara_);

            spriteHoloCharaMask_ = src.spriteHoloCharaMask_;
            setSprite(imageHoloCharaMask_, spriteHoloCharaMask_);

        }

        /// <summary>
        /// Builds the base and chara sprites from the card type, current chara id and map id at the
        /// large resource size. The holo mask sprite is built only for holo cards; for other cards
        /// spriteHoloCharaMask_ keeps whatever it held before.
        /// </summary>
        public void setImage()
        {
            var cardType = dispInfo_.getType();
            var charaId = dispInfo_.getCurCharaId();
            var mapId = dispInfo_.getCurMapId();

            spriteBase_ = MAIResourceManager.createSprite(UiResourceKindID.Begin, cardType, charaId, mapId, MAIResourceManager.UIResourceSize.L);
            imageBase_.sprite = spriteBase_;

            spriteChara_ = MAIResourceManager.createSprite(UiResourceKindID.CardChara, cardType, charaId, mapId, MAIResourceManager.UIResourceSize.L);
            imageChara_.sprite = spriteChara_;

            if (dispInfo_.Holo)
            {
                spriteHoloCharaMask_ = MAIResourceManager.createSprite(UiResourceKindID.CardMask, cardType, charaId, mapId, MAIResourceManager.UIResourceSize.L);
                imageHoloCharaMask_.sprite = spriteHoloCharaMask_;
            }
        }

        /// <summary>
        /// Switches every card texture back to bilinear filtering, undoing the point filtering that
        /// setForRender applies.
        /// </summary>
        public void setLinear()
        {
            setFilterLinear(spriteBase_);
            setFilterLinear(spriteChara_);
            setFilterLinear(spriteHoloCharaMask_);

            setFilterLinear(ptnFrame_);
            setFilterLinear(ptnPassName_);

            setFilterLinear(ptnRatingBase_);
            setFilterLinear(ptnMapBonusIcon_);
            setFilterLinear(goMasterRelease_);
            setFilterLinear(goRatingMusic_);

            setFilterLinear(friendCodeHyphen_);
            setFilterLinear(friendCodeBase_);

        }

        /// <summary>
        /// Creates the preview from prefabHoloPreview_ on first use, but only in play mode; outside
        /// play mode with no existing preview nothing happens. The given texture is set to bilinear
        /// filtering and bound as the mask texture on the three named child images. The two
        /// add-pattern children are switched off, and the preview is shown only when the card is
        /// holo.
        /// </summary>
        public void setHoloMask(Texture2D texture)
        {
            if (null == holoPreview_ && Application.isPlaying)
            {
                holoPreview_ = Utility.Instantiate(prefabHoloPreview_, this.transform);
            }

            if (null != holoPreview_)
            {
                texture.filterMode = FilterMode.Bilinear;

                var tr = holoPreview_.transform;
                var x = Utility.findChildRecursive<Image>(tr, "Horoguramu_X");
                var y = Utility.findChildRecursive<Image>(tr, "Horoguramu_Y");
                var pattern = Utility.findChildRecursive<Image>(tr, "Horoguramu_Pattern");
                // Each child is optional; one that is not found is skipped.
                if (x) { x.material.SetTexture(MAIStatic.ShaderPropertyID_MaskTexture, texture); }
                if (y) { y.material.SetTexture(MAIStatic.ShaderPropertyID_MaskTexture, texture); }
                if (pattern) { pattern.material.SetTexture(MAIStatic.ShaderPropertyID_MaskTexture, texture); }

                var pAll = Common.Utility.findChildRecursive(tr, "Add_Pattern_All");
                var pAE = Common.Utility.findChildRecursive(tr, "Add_Pattern_AE");
                if (null != pAll) { pAll.gameObject.SetActive(false); }
                if (null != pAE) { pAE.gameObject.SetActive(false); }

                holoPreview_.SetActive(dispInfo_.Holo);
            }
        }

        /// <summary>
        /// Destroys the preview only in play mode; afterwards setHoloMask creates a new one on its
        /// next call.
        /// </summary>
        public void removeHoloPreview()
        {
            if (null != holoPreview_ && Application.isPlaying)
            {
                GameObject.Destroy(holoPreview_);
                holoPreview_ = null;
            }
        }

        public bool Holo
        {
            get
            {
                return dispInfo_.Holo;
            }
        }

        /// <summary>
        /// Has no effect unless a preview exists and the card is holo, so a non-holo card's preview
        /// cannot be turned on here.
        /// </summary>
        public bool HoloEffect
        {
            set
            {
                if (null != holoPreview_ && Holo)
                {
                    holoPreview_.gameObject.SetActive(value);
                }
            }
        }

        /// <summary>
        /// Hides the whole card and stops if the card type is not valid. Otherwise it first shows
        /// the default parts and fills every text and pattern, then applies the Hide flags last so
        /// they override what was shown. updateTexture false skips setImage, as copyFrom needs.
        /// </summary>
        public void reset(bool updateTexture = true)
        {
            if (!dispInfo_.isValid())
            {
                rootAll_.SetActive(false);
                return;
            }

            rootAll_.SetActive(true);

            if (dispInfo_.Holo)
            {
                rootHolo_.SetActive(true);
            }
            else
            {
                rootHolo_.SetActive(false);
            }
            // The preview follows the Holo flag, the same as in setHoloMask.
            if (null != holoPreview_)
            {
                if (dispInfo_.Holo)
                {
                    holoPreview_.SetActive(true);
                }
                else
                {
                    holoPreview_.SetActive(false);
                }
            }

            // update frame
            imageHoloFrame_.gameObject.SetActive(true);
            imageHoloCharaMask_.gameObject.SetActive(true);

            // Whatever the Holo branch above chose, the holo root ends inactive after reset;
            // setForHoloRender is what turns it on.
            rootHolo_.SetActive(false);

            // Gold, Silver, Bronze and Freedom passes give patterns 0 to 3, and both changers get
            // the same number. For example, SilverPass gives 1, while any other type gives -1 and
            // hides both.
            var pattern = toCardTypeFramePtn(dispInfo_.getType());
            if (0 <= pattern)
            {
                ptnFrame_.patternNumber = pattern;
                ptnPassName_.patternNumber = pattern;

                ptnPassName_.gameObject.SetActive(true);
                ptnFrame_.gameObject.SetActive(true);
            }
            else
            {
                ptnPassName_.gameObject.SetActive(false);
                ptnFrame_.gameObject.SetActive(false);

            }

            // show parent which include serialCode
            textSerialCode_.transform.parent.gameObject.SetActive(true);

            // show parent which include QR code
            imageQR_.transform.parent.gameObject.SetActive(true);

            // player name
            textPlayerName_.text = dispInfo_.UserName;
            textPlayerName_.transform.parent.gameObject.SetActive(true);

            // rating value
            var rating = calAndCheckRating(dispInfo_.Rating);
            counterRating_.Counter = rating;

            // rating icon
            ptnRatingBase_.patternNumber = toRatingPlatePtn(rating);
            ptnRatingBase_.transform.parent.gameObject.SetActive(true);

            charaNameAndPeriod.SetActive(true);

            rootFriendCode_.SetActive(true);

            // friend code
            var textFc = friendCodeText_.GetComponentInChildren<MU3Text>();
            // With a friend code, the code text replaces the hyphen; without one, the hyphen is
            // shown and the text is cleared.
            if (dispInfo_.HasFriendCode)
            {
                friendCodeHyphen_.SetActive(false);
                friendCodeText_.SetActive(true);
                if (textFc != null)
                {
                    textFc.text = dispInfo_.FriendCode;
                }
            }
            else
            {
                friendCodeHyphen_.SetActive(true);
                friendCodeText_.SetActive(false);
                if (textFc != null)
                {
                    textFc.text = string.Empty;
                }
            }

            // chara name and end date are displayed at UI_prefab_A5_BackMD10mm-Card_00 and UI_prefab_A5_Front-Card_00

            CardCharaData cc;
            // A chara id of zero or less, or one with no chara data, falls back to the card's
            // chara at index 0. If that also has no data, the name is left blank.
            if (dispInfo_.getCurCharaId() <= 0)
            {
                var charaId = MAIStudioHelper.getCharaId(dispInfo_.getCardId(), 0);
                cc = MAIStudioHelper.getCharaData(charaId);
            }
            else
            {
                cc = MAIStudioHelper.getCharaData(dispInfo_.getCurCharaId());
                if (cc == null) {
                    var charaId = MAIStudioHelper.getCharaId(dispInfo_.getCardId(), 0);
                    cc = MAIStudioHelper.getCharaData(charaId);
                }
            }
            if (cc == null)
            {
                textCharaName_.text = string.Empty;
            }
            else
            {
                textCharaName_.text = cc.name.str;
            }
            // An empty end date gives a blank label; any other value is formatted by
            // MAIUserCard.toDispEndDate.
            if (string.IsNullOrEmpty(dispInfo_.EndDate))
            {
                textEndDate_.text = string.Empty;
            }
            else
            {
                textEndDate_.text = MAIUserCard.toDispEndDate(dispInfo_.EndDate);
            }

            // serial
            imageQR_.transform.parent.gameObject.SetActive(true);

            // An empty serial gives a blank label rather than passing an empty value to the
            // display converter.
            if (string.IsNullOrEmpty(dispInfo_.SerialId)) {
                textSerialCode_.text = string.Empty;
            }
            else {
                textSerialCode_.text = MAIContext.convertToDisplayinSerial(dispInfo_.SerialId);
            }

            textSerialCode_.gameObject.SetActive(true);

            // Built from the card id and the current chara id even when the chara id is 0.
            textVerCharaId_.text = MAIContext.convertToDisplayinVerCharaId(dispInfo_.getCardId(), dispInfo_.getCurCharaId());
            textVerCharaId_.gameObject.SetActive(true);

            // card icon (master release, rating music)
            updateCardEffIcon(dispInfo_, ptnMapBonusIcon_, goMasterRelease_, goRatingMusic_);

            // false only on the copyFrom path, where the sprites are copied from another card
            // instead of created.
            if (updateTexture)
            {
                setImage();
            }

            // hide
            if (dispInfo_.HideSerialAndQR)
            {
                textSerialCode_.transform.parent.gameObject.SetActive(false);
                imageQR_.transform.parent.gameObject.SetActive(false);
            }
            if (dispInfo_.HidePlayerName)
            {
                textPlayerName_.transform.parent.gameObject.SetActive(false);
            }
            if (dispInfo_.HideRating)
            {
                ptnRatingBase_.transform.parent.gameObject.SetActive(false);
            }
            if (dispInfo_.HideFrame)
            {
                ptnFrame_.gameObject.SetActive(false);
                ptnPassName_.gameObject.SetActive(false);
            }
            if (dispInfo_.HideCardIcon)
            {
                goMasterRelease_.gameObject.SetActive(false);
                goRatingMusic_.gameObject.SetActive(false);
                ptnMapBonusIcon_.gameObject.SetActive(false);
            }
            if (dispInfo_.HideCharaNameAndPeriod)
            {
                charaNameAndPeriod.SetActive(false);
            }
            if (dispInfo_.HideFriendCode)
            {
                rootFriendCode_.SetActive(false);
            }

            // The chara image follows HideChara directly instead of being shown first and hidden
            // later.
            imageChara_.gameObject.SetActive(!dispInfo_.HideChara);

            // The distinction mark is optional and reset always leaves it hidden.
            if (distinctionMark_ != null)
            {
                distinctionMark_.SetActive(false);
            }
            // some UIs are disable upper. and try to enable them.
            imageHoloFrame_.gameObject.SetActive(!dispInfo_.HideFrame);
        }

        /// <summary>
        /// Point filtering is set on the sprite's texture, so it affects every sprite that shares
        /// that texture; a null sprite is skipped.
        /// </summary>
        void setFilterPoint(Sprite sprite)
        {
            if (null != sprite)
            {
                sprite.texture.filterMode = FilterMode.Point;
            }
        }

        /// <summary>
        /// Uses the changer's overrideSprite, the sprite the changer is currently showing, rather
        /// than the image's base sprite.
        /// </summary>
        void setFilterPoint(MU3UIImageChanger imageChanger)
        {
            setFilterPoint(imageChanger.image.overrideSprite);
        }

        /// <summary>
        /// A null object is skipped; otherwise the object is expected to carry an Image component.
        /// </summary>
        void setFilterPoint(GameObject obj)
        {
            if (obj == null) { return; }
            var sprite = obj.GetComponent<Image>().sprite;
            setFilterPoint(sprite);
        }

        void setFilterPoint(Image image)
        {
            setFilterPoint(image.sprite);
        }

        /// <summary>
        /// Bilinear counterparts of the point overloads, used by setLinear; they also change the
        /// shared texture.
        /// </summary>
        void setFilterLinear(Sprite sprite)
        {
            if (null != sprite)
            {
                sprite.texture.filterMode = FilterMode.Bilinear;
            }
        }

        void setFilterLinear(GameObject obj)
        {
            if (obj == null) { return; }
            var sprite = obj.GetComponent<Image>().sprite;
            setFilterLinear(sprite);
        }
        void setFilterLinear(MU3UIImageChanger imageChanger)
        {
            setFilterLinear(imageChanger.image.overrideSprite);
        }

        void setFilterLinear(Image image) {
            if (null != image.sprite) {
                image.sprite.texture.filterMode = FilterMode.Bilinear;
            }
        }

        /// <summary>
        /// Prepares the card for capture: sets the card mask, shows the back and front, and hides
        /// the holo root and preview. When a QR texture is given, the current QR sprite is saved
        /// for resetQRToDummy and replaced by a sprite covering the whole texture with a centred
        /// pivot. All card textures are then switched to point filtering.
        /// </summary>
        public void setForRender(Texture2D qrCode, bool cardMask = false)
        {
            CardMask = cardMask;

            rootBack_.SetActive(true);
            rootFront_.SetActive(true);
            rootHolo_.SetActive(false);

            if (holoPreview_)
            {
                holoPreview_.SetActive(false);
            }

            if (null != qrCode)
            {
                spriteDummyQR_ = imageQR_.sprite;

                var rect = new Rect(0, 0, qrCode.width, qrCode.height);
                var pivot = new Vector2(0.5f, 0.5f);
                var sprite = Utility.createSprite(qrCode, rect, pivot);

                imageQR_.sprite = sprite;
            }

            setFilterPoint(spriteBase_);
            setFilterPoint(spriteChara_);
            setFilterPoint(spriteHoloCharaMask_);

            setFilterPoint(ptnFrame_);
            setFilterPoint(ptnPassName_);

            setFilterPoint(ptnRatingBase_);
            setFilterPoint(ptnMapBonusIcon_);
            setFilterPoint(goMasterRelease_);
            setFilterPoint(goRatingMusic_);

            setFilterPoint(friendCodeHyphen_);
            setFilterPoint(friendCodeBase_);
        }

        /// <summary>
        /// Restores the QR sprite saved by setForRender. If setForRender was never given a QR
        /// texture, the saved sprite is null and the QR image is left without a sprite.
        /// </summary>
        public void resetQRToDummy()
        {
            imageQR_.sprite = spriteDummyQR_;
        }

        /// <summary>
        /// Sets the alpha of every pixel to the given value and keeps its RGB. Apply(false, false)
        /// uploads the texture without rebuilding mipmaps and keeps it readable, so it can be
        /// called again. It reads and writes width times height pixels one by one.
        /// </summary>
        public static void fillAlpha(Texture2D texture, float alpha)
        {
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    var color = texture.GetPixel(x, y);
                    color.a = alpha;
                    texture.SetPixel(x, y, color);
                }
            }
            texture.Apply(false, false);
        }

        /// <summary>
        /// Capture setup for the holo mask pass: only the front root is active, and the card mask,
        /// back, holo root and preview are off.
        /// </summary>
        public void setForHoloMaskRender()
        {
            CardMask = false;

            rootBack_.SetActive(false);
            rootFront_.SetActive(true);

            if (holoPreview_)
            {
                holoPreview_.SetActive(false);
            }

            rootHolo_.SetActive(false);
        }

        /// <summary>
        /// Capture setup for the holo pass: only the holo root is active, and the card mask, back,
        /// front and preview are off.
        /// </summary>
        public void setForHoloRender()
        {
            CardMask = false;

            rootBack_.SetActive(false);
            rootFront_.SetActive(false);

            rootHolo_.SetActive(true);

            if (holoPreview_)
            {
                holoPreview_.SetActive(false);
            }
        }

        /// <summary>
        /// An id with no card in the data manager leaves all three icons unchanged.
        /// </summary>
        public static void updateCardEffIcon(
            int cardId,
            MU3UIImageChanger mapBonus,
            GameObject master,
            GameObject rating)
        {
            var card = MAIDataManager.GetInstance().getCard(cardId);
            if (card == null)
            {
                return;
            }
            updateCardEffIcon(MAIStudioHelper.getType(card), mapBonus, master, rating);
        }

        /// <summary>
        /// A null DispInfo leaves all three icons unchanged.
        /// </summary>
        public static void updateCardEffIcon(
            DispInfo dispInfo,
            MU3UIImageChanger mapBonus,
            GameObject master,
            GameObject rating)
        {
            if (dispInfo == null) { return; }
            updateCardEffIcon(dispInfo.getType(), mapBonus, master, rating);
        }

        /// <summary>
        /// The only kind listed is Pass; isValidCard checks membership only, so the value 1 is not
        /// read.
        /// </summary>
        static readonly Dictionary<CardKind, int> validTypesForPrefab = new Dictionary<CardKind, int>() {
            { CardKind.Pass, 1 },
        };

        /// <summary>
        /// Each target may be null and is then skipped. The master and rating-music icons follow
        /// the effect checks for the card type. A negative bonus pattern hides the map bonus icon
        /// and resets its pattern to 0.
        /// </summary>
        public static void updateCardEffIcon(
            CardTypeName.Table cardType,
            MU3UIImageChanger mapBonus,
            GameObject master,
            GameObject rating)
        {
            if (master != null)
            {
                master.gameObject.SetActive(MAIStudioHelper.isMasterEff(cardType));
            }

            if (rating != null)
            {
                rating.gameObject.SetActive(MAIStudioHelper.isRatingMusicEff(cardType));
            }

            if (mapBonus != null)
            {
                var pattern = getBonusIconPtn(cardType);
                if (0 <= pattern)
                {
                    mapBonus.patternNumber = pattern;
                    mapBonus.gameObject.SetActive(true);
                }
                else
                {
                    mapBonus.patternNumber = 0;
                    mapBonus.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Values out of range become 0 instead of being clamped: -5 gives 0, and
        /// MAIStatic.MaxRatingDigit + 1 also gives 0.
        /// </summary>
        public static int calAndCheckRating(int rating)
        {
            // 0 - 99999
            if (rating < 0 || MAIStatic.MaxRatingDigit < rating)
            {
                rating = 0;
            }

            return rating;
        }

        /// <summary>
        /// Returns -1 for every type that is not one of the four passes, and reset hides the frame
        /// for that value.
        /// </summary>
        static int toCardTypeFramePtn(CardTypeName.Table cardType)
        {
            switch (cardType)
            {
                case CardTypeName.Table.GoldPass:
                    return 0;
                case CardTypeName.Table.SilverPass:
                    return 1;
                case CardTypeName.Table.BronzePass:
                    return 2;
                case CardTypeName.Table.FreedomPass:
                    return 3;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Gold, Silver and Bronze map bonuses give 0 to 2. Otherwise a freedom effect gives 3, and
        /// anything else gives -1.
        /// </summary>
        static int toMapBonusIconPtn(CardTypeName.Table cardType)
        {
            switch (MAIStudioHelper.getMapBonusType(cardType))
            {
                case CardMapBonus.GoldBonus:
                    return 0;
                case CardMapBonus.SilverBonus:
                    return 1;
                case CardMapBonus.BronzeBonus:
                    return 2;
            }

            if (MAIStudioHelper.isFreedomEff(cardType))
            {
                return 3;
            }
            return -1;
        }

        /// <summary>
        /// A color id missing from RatingColorPtnDict gives pattern 0, the same as White1.
        /// </summary>
        static int toRatingPlatePtn(int rating)
        {
            var colorId = MAIUserData.getRatingColorID(rating);
            int pattern;
            if (!RatingColorPtnDict.TryGetValue(colorId, out pattern))
            {
                return 0;
            }
            return pattern;
        }

        /// <summary>
        /// True only for cards whose kind is Pass.
        /// </summary>
        static bool isValidCard(int cardId)
        {
            var kind = MAIStudioHelper.cardIdToKind(cardId);
            return validTypesForPrefab.ContainsKey(kind);
        }

        /// <summary>
        /// GoldPass gives 4 when it has a level bonus effect and 0 otherwise. Any other type with a
        /// freedom effect gives 3. Example: SilverPass without a freedom effect gives -1, so
        /// updateCardEffIcon hides the icon.
        /// </summary>
        static int getBonusIconPtn(CardTypeName.Table cardType)
        {
            if (cardType == CardTypeName.Table.GoldPass)
            {
                var levelBonus = MAIStudioHelper.isLevelBonusEff(cardType);
                return levelBonus ? 4 : 0;
            }

            if (MAIStudioHelper.isFreedomEff(cardType))
            {
                return 3;
            }
            return -1;
        }

        void setSprite(Image image, Sprite sprite)
        {
            image.sprite = (null != sprite) ? sprite : null;
        }

        /// <summary>
        /// Card identity plus the user fields shown on the card. Clone is a memberwise copy, and
        /// since every field is a value type or an immutable string, the copy is independent of the
        /// original.
        /// </summary>
        [Serializable]
        public class DispInfo
        {
            int cardId_;
            CardTypeName.Table cardType_;
            int curCharaId_;
            int curMapId_;
            string serialId_;
            string endDate_;
            string userName_;
            int rating_;
            string friendCode_;
            bool hasFriendCode_;

            /// <summary>
            /// Starts with card type None, so whether a fresh instance is valid depends on
            /// MAIStudioHelper.existCardType.
            /// </summary>
            public DispInfo()
            {
                cardId_ = 0;
                cardType_ = CardTypeName.Table.None;
                curCharaId_ = 0;
                curMapId_ = 0;
                serialId_ = string.Empty;
                endDate_ = string.Empty;

                userName_ = string.Empty;
                rating_ = 0;
                friendCode_ = string.Empty;
                hasFriendCode_ = false;
            }

            public DispInfo Clone()
            {
                var clone = (DispInfo)this.MemberwiseClone();

                return clone;
            }

            /// <summary>
            /// When this is false, reset hides rootAll_ and does nothing else.
            /// </summary>
            public bool isValid()
            {
                return MAIStudioHelper.existCardType(cardType_);
            }

            public string SerialId
            {
                get { return serialId_; }
                set { serialId_ = value; }
            }

            public string EndDate { get { return endDate_; } }

            public string UserName
            {
                get { return userName_; }
            }

            public int Rating
            {
                get { return rating_; }
            }

            public string FriendCode
            {
                get { return friendCode_; }
            }

            public bool HasFriendCode
            {
                get {
                    return hasFriendCode_;
                }
            }

            public bool Holo
            {
                get
                {
                    return isHolo();
                }
            }

            /// <summary>
            /// Every Hide property returns a constant false, so reset always shows these parts.
            /// </summary>
            public bool HidePlayerName
            {
                get { return false; }
            }

            public bool HideRating
            {
                get { return false; }
            }

            public bool HideFrame
            {
                get { return false; }
            }

            public bool HideSerialAndQR
            {
                get { return false; }
            }

            public bool HideChara
            {
                get { return false; }
            }

            public bool HideCardIcon
            {
                get { return false; }
            }

            public bool HideCharaNameAndPeriod
            {
                get { return false; }
            }

            public bool HideFriendCode
            {
                get { return false; }
            }

            /// <summary>
            /// True when the data manager knows the card id.
            /// </summary>
            public static bool canSetNoChara(int cardId)
            {
                return !(null == MAIDataManager.GetInstance().getCard(cardId));
            }
            /// <summary>
            /// Requires both a valid chara index for the card and a card known to the data manager.
            /// </summary>
            public static bool canSetWithCharaIndex(int cardId, int charaIndex)
            {
                if (!MAIStudioHelper.isValidCharaIndex(cardId, charaIndex))
                {
                    return false;
                }
                return canSetNoChara(cardId);
            }

            /// <summary>
            /// Uses chara id 0; reset then takes the chara name from the card's chara at index 0.
            /// </summary>
            public void setupNoChara(int cardId, MAIUserData userData)
            {
                setupWithCharaId(cardId, 0, userData);
            }

            /// <summary>
            /// Turns the index into a chara id through MAIStudioHelper before the common setup.
            /// </summary>
            public void setupWithCharaIndex(int cardId, int charaIndex, MAIUserData userData)
            {
                var charaId = MAIStudioHelper.getCharaId(cardId, charaIndex);

                setupWithCharaId(cardId, charaId, userData);
            }

            /// <summary>
            /// The card type comes from the card data and the map id is derived from the chara id.
            /// </summary>
            public void setupWithCharaId(int cardId, int curCharaId, MAIUserData userData)
            {
                var card = MAIStudioHelper.getCardData(cardId);
                var curMapId = MAIStudioHelper.charaIdToMapId(curCharaId);

                setup_sub(cardId, MAIStudioHelper.getType(card), curCharaId, curMapId, userData);
            }

            /// <summary>
            /// A null user card leaves the current data unchanged; the stored type id is cast
            /// straight to the card type table.
            /// </summary>
            public void setupWithUserCard(UserCard userCard, MAIUserData userData)
            {
                if (userCard == null)
                {
                    return;
                }

                setup_sub(userCard.cardId, (CardTypeName.Table)userCard.cardTypeId, userCard.charaId, userCard.mapId, userData);
            }

            /// <summary>
            /// Each setup clears the serial and end date, so SerialID and updateEndDate must be
            /// called after it. The user fields are copied from userData, which must not be null.
            /// </summary>
            void setup_sub(int cardId, CardTypeName.Table cardType, int curCharaId, int curMapId, MAIUserData userData)
            {
                cardId_ = cardId;
                cardType_ = cardType;
                curCharaId_ = curCharaId;
                curMapId_ = curMapId;
                serialId_ = string.Empty;
                endDate_ = string.Empty;

                userName_ = userData.UserName;
                rating_ = userData.Rating;
                friendCode_ = userData.FriendCode;
                hasFriendCode_ = userData.HasFriendCode;
            }

            /// <summary>
            /// Looks up the user's card by this card type; if there is none, the previous end date
            /// is kept.
            /// </summary>
            public void updateEndDate()
            {
                var card = MAIContext.Instance.User.getUserCard(getType());
                if (card != null)
                {
                    endDate_ = card.EndDate;
                }
            }

            /// <summary>
            /// Holo status depends only on the card type.
            /// </summary>
            public bool isHolo()
            {
                return MAIStudioHelper.isHolo(getType());
            }

            public int getCardId() { return cardId_; }

            public CardTypeName.Table getType() { return cardType_; }

            public int getCurCharaId() { return curCharaId_; }

            public int getCurMapId() { return curMapId_; }

        }
    }

}
