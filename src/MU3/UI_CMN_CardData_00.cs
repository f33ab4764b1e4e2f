/*
 * Draws one card face as a tree of Unity UI images and texts, driven by the CardData struct held
 * in cardData_. The set overloads and the Holo setter store that struct and call reset. reset
 * shows or hides the holo layers, fills in the names, skill, limit-break pips, serial and card
 * number, and picks the rarity- and attribute-based sprites. When asked to, reset also calls
 * setImage, which loads per-card textures through MU3ResourceManager. setForRender,
 * setForHoloMaskRender and setForHoloRender switch which roots are active for separate capture
 * passes, and setForCardGen builds a card face from master data and PNG files found relative to
 * the streaming assets folder. The static fillAlpha and clearRect helpers edit pixels of readable
 * Texture2D objects in place.
 */
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using CardMaker.MU3.DB;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Awaken = CardMaker.MU3.UI_CMN_CardData_00.Awaken;

namespace CardMaker.MU3
{
    public class UI_CMN_CardData_00 : MonoBehaviour
    {
        /// <summary>
        /// Fallback sprite put on any image that has nothing to show: setSprite, update, the rights
        /// branch and the SR/SR+/SSR background branches all assign it instead of leaving a loaded
        /// sprite in place.
        /// </summary>
        [SerializeField] private Sprite spriteClear_ = null;

        // BG.
        [SerializeField] private Image imageBG_ = null;
        /// <summary>
        /// These four background arrays are indexed by the attribute index, which reset clamps to
        /// 0..2, so each needs at least three entries; the Holo variants are chosen when holo_ is
        /// set.
        /// </summary>
        [SerializeField] private Sprite[] spriteBG_N_ = null;
        [SerializeField] private Sprite[] spriteBG_R_ = null;
        [SerializeField] private Sprite[] spriteBG_Holo_N_ = null;
        [SerializeField] private Sprite[] spriteBG_Holo_R_ = null;

        // Frame.
        [SerializeField] private Image imageFrameNR_ = null;
        [SerializeField] private Image imageFrameSSR_ = null;
        /// <summary>
        /// Frame arrays are indexed by the clamped attribute index; SR+ and holo SSR use the single
        /// sprites below instead of an array.
        /// </summary>
        [SerializeField] private Sprite[] spriteFrame_N_ = null;
        [SerializeField] private Sprite[] spriteFrame_R_ = null;
        [SerializeField] private Sprite[] spriteFrame_SR_ = null;
        [SerializeField] private Sprite spriteFrame_SRPlus_ = null;
        [SerializeField] private Sprite[] spriteFrame_Holo_SR_ = null;
        [SerializeField] private Sprite spriteFrame_Holo_SSR_ = null;

        // Character.
        [SerializeField] private Image imageCharacter_ = null;

        // Atribute.
        [SerializeField] private Image imageAttribute_ = null;
        /// <summary>
        /// Indexed by the attribute index clamped to 0..2 in reset and setForCardGen.
        /// </summary>
        [SerializeField] private Sprite[] spriteAttribute_ = null;

        // Rarity.
        [SerializeField] private Image imageRare_ = null;
        /// <summary>
        /// Indexed through MU3Static.RarityToIndex, not by the raw rarity value.
        /// </summary>
        [SerializeField] private Sprite[] spriteRare_ = null;

        // Grade.
        [SerializeField] private Image imageGrade_ = null;

        // Awaken.
        [SerializeField] private MU3UIImageChanger imageAwaken_ = null;

        // Skill.
        [SerializeField] private MU3Text textSkillName_ = null;
        [SerializeField] private MU3Text textSkillDesc_ = null;
        /// <summary>
        /// Its pattern number comes from the skill's category icon, capped at patternMax - 1 in
        /// reset.
        /// </summary>
        [SerializeField] private MU3UIImageChanger imageChangerSkill_ = null;

        // AttackLimit.
        [SerializeField] private GameObject rootAttackLimit_ = null;
        /// <summary>
        /// Shows the power that MU3UserCard.calcLevelPower returns for the card's maximum level.
        /// </summary>
        [SerializeField] private MU3UICounter counterMaxAttack_ = null;
        /// <summary>
        /// One pip per possible owned copy; reset writes up to the larger own-count cap, so the
        /// array must be at least that long.
        /// </summary>
        [SerializeField] private Image[] imageLimitBreak_ = null;
        /// <summary>
        /// reset uses entry 1 for owned-copy pips and entry 0 for the remaining pips up to the cap.
        /// </summary>
        [SerializeField] private Sprite[] spriteLimitBreak_ = null;

        // Username.
        [SerializeField] private MU3Text textUsername_ = null;

        // Nickname.
        [SerializeField] private TextMeshProUGUI textNickname_ = null;
        /// <summary>
        /// Each name is written to a text and its "1" twin together, and enableCharacterName
        /// toggles both members of each pair together.
        /// </summary>
        [SerializeField] private TextMeshProUGUI textNickname1_ = null;

        // CharacterName.
        [SerializeField] private TextMeshProUGUI textCharacterName_ = null;
        [SerializeField] private TextMeshProUGUI textCharacterName1_ = null;

        // SharedName.
        [SerializeField] private TextMeshProUGUI textSharedNickname_ = null;
        /// <summary>
        /// The shared set, including the IP texts, is shown only for common-model cards; the usual
        /// set is shown otherwise.
        /// </summary>
        [SerializeField] private TextMeshProUGUI textSharedNickname1_ = null;
        [SerializeField] private TextMeshProUGUI textSharedCharacterName_ = null;
        [SerializeField] private TextMeshProUGUI textSharedCharacterName1_ = null;
        [SerializeField] private TextMeshProUGUI textSharedIP_ = null;
        [SerializeField] private TextMeshProUGUI textSharedIP1_ = null;

        // Rights.
        [SerializeField] private Image imageRights_ = null;

        // CardNo.
        [SerializeField] private MU3Text textCardNo_ = null;

        // Serial.
        [SerializeField] private MU3Text textSerial_ = null;

        // QR.
        [SerializeField] private Image imageQR_ = null;

        /// <summary>
        /// The back and front roots are toggled by the render-mode methods, never by reset.
        /// </summary>
        [SerializeField] private GameObject rootBack_ = null;
        [SerializeField] private GameObject rootFront_ = null;

        /// <summary>
        /// Parent of the layered holo images; reset always leaves it inactive, and only
        /// setForHoloRender turns it on.
        /// </summary>
        [SerializeField] private GameObject rootHolo_ = null;

        // Holo.
        [SerializeField] private Image imageHoloBG_ = null;
        /// <summary>
        /// The holo background and frame-base arrays are indexed by rarity index; spriteHoloFrame_
        /// uses entry 0 for SR and SR+ and entry 1 for SSR.
        /// </summary>
        [SerializeField] private Sprite[] spriteHoloBG_ = null;
        [SerializeField] private Image imageHoloFrameBase_ = null;
        [SerializeField] private Sprite[] spriteHoloFrameBase_ = null;
        [SerializeField] private Image imageHoloCharaMask_ = null;
        [SerializeField] private Image imageHoloFrame_ = null;
        [SerializeField] private Sprite[] spriteHoloFrame_ = null;
        [SerializeField] private Image imageHolo_ = null;
        /// <summary>
        /// Instantiated lazily by setHoloMask, and only while the application is playing.
        /// </summary>
        [SerializeField] private GameObject prefabHoloPreview_ = null;

        /// <summary>
        /// Both are switched together by the CardMask property.
        /// </summary>
        [SerializeField] private Image cardMaskImage_ = null;
        [SerializeField] private Mask cardMask_ = null;

        // UITest.
        [SerializeField] private GameObject locationTest_ = null;
        /// <summary>
        /// Shown from degitalOnly_ in reset, or from the master data's IsDigital flag in
        /// setForCardGen.
        /// </summary>
        [SerializeField] private GameObject digitalMark_ = null;

        /// <summary>
        /// Used only when no CommonContext exists; set by initialize.
        /// </summary>
        private MU3DataManager dataManager_;
        /// <summary>
        /// The QR sprite that was on imageQR_ before setForRender replaced it, kept so
        /// resetQRToDummy can put it back.
        /// </summary>
        private Sprite spriteDummyQR_;
        /// <summary>
        /// These fields hold the sprites currently loaded for this card: copyFrom copies them
        /// across, and setLinear and the setFilterPoint calls change their texture filtering.
        /// </summary>
        private Sprite spriteBG_;
        private Sprite spriteChara_;
        private Sprite spriteDeco_;
        private Sprite spriteGrade_;
        private Sprite spriteHoloCharaMask_;
        private Sprite spriteRights_;
        /// <summary>
        /// Non-null only when setImage or copyFrom has a special holo image; in that case the four
        /// layered holo images are hidden.
        /// </summary>
        private Sprite spriteHolo_;
        /// <summary>
        /// Created by setHoloMask and destroyed by removeHoloPreview.
        /// </summary>
        private GameObject holoPreview_;

        /// <summary>
        /// Serialized, so values set in the inspector are what reset draws until set replaces them.
        /// </summary>
        [SerializeField] private CardData cardData_ = default(CardData);

        /// <summary>
        /// The numeric value is used directly as the awaken image pattern; any value above None
        /// counts as awakened for the max level, and only Level1 picks the awakened skill and
        /// power.
        /// </summary>
        public enum Awaken
        {
            None,
            Level0,
            Level1,
        }

        /// <summary>
        /// A value type: set copies it in and getCardData returns a copy, so edits to a returned
        /// copy show only after it is passed back to set.
        /// </summary>
        [System.Serializable]
        public struct CardData
        {
            /// <summary>
            /// When this is null, reset stops after the holo layers and leaves every text and
            /// sprite as it was.
            /// </summary>
            public CardMaker.MU3.DataStudio.CardData  data_;
            public CardMaker.MU3.DataStudio.CharaData charaData_;
            public bool holo_;

            public RarityType     rarity_;
            public AttributeType  attribute_;
            public bool           locationTest_;
            public Awaken         awaken_;
            public string         serialId_;
            public string         userName_;
            /// <summary>
            /// reset clamps this to the own-count cap for the rarity; it must not be negative,
            /// because the second pip loop would then start at a negative index.
            /// </summary>
            public int            ownCount_;
            public bool           degitalOnly_;
            public bool           isSign_;
            public bool           hideAttrRarity_;
            public bool           hideAttackLimit_;
            public bool           hideSkill_;
            public bool           hideGrade_;
            public bool           hideFrame_;
            public bool           hideName_;
            public bool           hideAwaken_;
            public bool           hideUserName_;
            public bool           hideQRCode_;
            public bool           hideCardNo_;

            /// <summary>
            /// Takes rarity and attribute from the master card data and resets every display flag
            /// to false, awaken to None and the serial to empty, so any earlier holo or hide
            /// settings are dropped.
            /// </summary>
            public void clear(CardMaker.MU3.DataStudio.CardData cardData, CharaData charaData, string userName, int ownCount)
            {
                data_           = cardData;
                charaData_      = charaData;
                holo_           = false;
                rarity_         = cardData.Rarity;
                attribute_      = cardData.Attribute;
                locationTest_   = false;
                awaken_         = Awaken.None;
                serialId_       = string.Empty;
                userName_       = userName;
                ownCount_       = ownCount;
                degitalOnly_    = false;
                isSign_         = false;
                hideAttrRarity_ = false;
                hideAttackLimit_= false;
                hideSkill_      = false;
                hideGrade_      = false;
                hideFrame_      = false;
                hideName_       = false;
                hideAwaken_     = false;
                hideUserName_   = false;
                hideQRCode_     = false;
                hideCardNo_     = false;
            }
            
            /// <summary>
            /// True only for SSR cards with all eight of these hide flags set; hideFrame_ and
            /// hideCardNo_ play no part, so an SSR with only hideQRCode_ left false returns false.
            /// </summary>
            public bool NeedsSign
            {
                get
                {
                    if (RarityType.SSR != rarity_) { return false; }

                    bool result = (hideAttrRarity_ && hideAttackLimit_ && hideSkill_
                        && hideGrade_  && hideName_ && hideAwaken_ && hideUserName_ && hideQRCode_);

                    return result;
                }
            }
        }

        /// <summary>
        /// Returns a copy of the struct, not a reference to it.
        /// </summary>
        public CardData getCardData() { return cardData_; }

        /// <summary>
        /// Write-only; it enables or disables the mask image and the Mask component together.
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
        /// Changes only the stored serial; the serial text is redrawn on the next reset.
        /// </summary>
        public string SerialID
        {
            set { cardData_.serialId_ = value; }
        }

        /// <summary>
        /// Stores the fallback data manager used when no CommonContext exists.
        /// </summary>
        public void initialize(MU3DataManager dataManager)
        {
            dataManager_ = dataManager;
        }

        /// <summary>
        /// Replaces the whole struct and redraws, reloading per-card textures.
        /// </summary>
        public void set(CardData cardData)
        {
            cardData_ = cardData;
            reset();
        }

        /// <summary>
        /// Same as set, but overrides the struct's holo_ flag with the argument.
        /// </summary>
        public void set(CardData cardData, bool holo)
        {
            cardData_      = cardData;
            cardData_.holo_ = holo;
            reset();
        }

        /// <summary>
        /// Clones another card's look without reloading textures. reset(false) first lays out text
        /// and rarity sprites without loading anything, then the source's loaded sprites overwrite
        /// them; in the other order, reset would put the clear or attribute sprites back over the
        /// copied ones.
        /// </summary>
        public void copyFrom(UI_CMN_CardData_00 src)
        {
            cardData_ = src.cardData_;
            spriteHolo_ = src.spriteHolo_;
            reset(false);

            spriteBG_ = src.spriteBG_;
            setSprite(imageBG_, spriteBG_);

            spriteChara_ = src.spriteChara_;
            setSprite(imageCharacter_, spriteChara_);

            spriteGrade_ = src.spriteGrade_;
            setSprite(imageGrade_, spriteGrade_);

            spriteHoloCharaMask_ = src.spriteHoloCharaMask_;
            setSprite(imageHoloCharaMask_, spriteHoloCharaMask_);

            spriteRights_ = src.spriteRights_;
            setSprite(imageRights_, spriteRights_);

            // The frame and holo background sprites are taken from the source's Image components,
            // because no field stores them.
            setSprite(imageFrameNR_,   src.imageFrameNR_.sprite);
            setSprite(imageFrameSSR_,  src.imageFrameSSR_.sprite);
            setSprite(imageHoloBG_,    src.imageHoloBG_.sprite);

            // Repeats setImage's special-holo choice: one full holo image replaces the four
            // layered ones, which reset has just re-enabled.
            if (null != spriteHolo_)
            {
                imageHoloBG_.gameObject.SetActive(false);
                imageHoloFrameBase_.gameObject.SetActive(false);
                imageHoloCharaMask_.gameObject.SetActive(false);
                imageHoloFrame_.gameObject.SetActive(false);
                setSprite(imageHolo_, spriteHolo_);
            }
            else
            {
                imageHolo_.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Loads the per-card textures keyed by the card ID: character art, grade (keyed by the
        /// Gakunen ID), character mask, rights, holo frame, an optional special holo image and, for
        /// SR and above, the background. update puts spriteClear_ on any image whose texture is
        /// missing.
        /// </summary>
        public void setImage(bool specialHolo)
        {
            var id = cardData_.data_.GetID();
            updateCharacter(ref imageCharacter_, ref spriteChara_, id);
            update(ref imageGrade_, ref spriteGrade_, cardData_.data_.Gakunen.GetID(), UiResourceKindID.Card_Grade);
            update(ref imageHoloCharaMask_, ref spriteHoloCharaMask_, id, UiResourceKindID.Chara_Mask);

            // A rights ID above zero shows the rights image; otherwise it is cleared and hidden,
            // and spriteRights_ is nulled so the filter calls skip it.
            if (0 < cardData_.data_.CardRightsName.id) {
                imageRights_.gameObject.SetActive(true);
                update(ref imageRights_, ref spriteRights_, cardData_.data_.CardRightsName.id, UiResourceKindID.Card_Rights);
            } else {
                imageRights_.sprite = spriteClear_;
                spriteRights_ = null;
                imageRights_.gameObject.SetActive(false);
            }


            // Loads the Holo kind into the frame layer, using spriteHolo_ only as the out slot;
            // nulling it afterward leaves spriteHolo_ non-null only if the special holo load below
            // succeeds.
            update(ref imageHoloFrame_, ref spriteHolo_, id, UiResourceKindID.Holo);
            spriteHolo_ = null;
            // updateHolo is attempted only when specialHolo is true; if it finds a texture, the
            // single holo image replaces the four layered holo images, otherwise the single image
            // is hidden.
            if (specialHolo && updateHolo(ref imageHolo_, ref spriteHolo_, id))
            {
                imageHoloBG_.gameObject.SetActive(false);
                imageHoloFrameBase_.gameObject.SetActive(false);
                imageHoloCharaMask_.gameObject.SetActive(false);
                imageHoloFrame_.gameObject.SetActive(false);
            }
            else
            {
                imageHolo_.gameObject.SetActive(false);
            }

            // N and R get their background from the attribute arrays in reset, so only SR, SR+ and
            // SSR load a per-card background texture here.
            switch (cardData_.rarity_)
            {
                case RarityType.N:
                    spriteDeco_ = spriteClear_;
                    break;

                case RarityType.R:
                    spriteDeco_ = spriteClear_;
                    break;

                case RarityType.SR:
                case RarityType.SRPlus:
                    update(ref imageBG_, ref spriteBG_, id, UiResourceKindID.Card_BG);
                    break;

                case RarityType.SSR:
                    update(ref imageBG_, ref spriteBG_, id, UiResourceKindID.Card_BG);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Switches every loaded card texture back to bilinear filtering, undoing the point
        /// filtering set by setForRender; filter mode belongs to the texture, so every sprite that
        /// shares it changes as well.
        /// </summary>
        public void setLinear()
        {
            setFilterLinear(spriteBG_);
            setFilterLinear(spriteChara_);
            setFilterLinear(spriteDeco_);
            setFilterLinear(spriteGrade_);
            setFilterLinear(spriteRights_);
            setFilterLinear(imageHoloBG_);
            setFilterLinear(imageFrameNR_);
            setFilterLinear(imageFrameSSR_);
            setFilterLinear(imageHoloCharaMask_);
            setFilterLinear(imageHolo_);
        }

        /// <summary>
        /// Creates the preview prefab once while playing, then sets the mask texture on three named
        /// child images and shows the preview only for holo cards. In edit mode with no preview,
        /// nothing happens. texture must be non-null whenever a preview exists or can be created.
        /// </summary>
        public void setHoloMask(Texture2D texture)
        {
            if (null == holoPreview_ && Application.isPlaying)
            {
                holoPreview_ = Utility.Instantiate(prefabHoloPreview_, transform, null);
            }

            if (null != holoPreview_)
            {
                texture.filterMode = FilterMode.Bilinear;

                Transform preview = holoPreview_.transform;
                // Children are found by name anywhere below the preview; any that are missing are
                // skipped.
                var imageX       = preview.findChildRecursive<Image>("Horoguramu_X");
                var imageY       = preview.findChildRecursive<Image>("Horoguramu_Y");
                var imagePattern = preview.findChildRecursive<Image>("Horoguramu_Pattern");
                if (imageX)       { imageX.material.SetTexture(MU3Static.ShaderPropertyID_MaskTexture, texture); }
                if (imageY)       { imageY.material.SetTexture(MU3Static.ShaderPropertyID_MaskTexture, texture); }
                if (imagePattern) { imagePattern.material.SetTexture(MU3Static.ShaderPropertyID_MaskTexture, texture); }

                holoPreview_.SetActive(cardData_.holo_);
            }
        }

        /// <summary>
        /// Only destroys while playing; in edit mode the reference is kept.
        /// </summary>
        public void removeHoloPreview()
        {
            if (null != holoPreview_ && Application.isPlaying)
            {
                Object.Destroy(holoPreview_);
                holoPreview_ = null;
            }
        }

        /// <summary>
        /// The setter redraws, including texture reloads, only when the value actually changes.
        /// </summary>
        public bool Holo
        {
            get { return cardData_.holo_; }
            set
            {
                if(value != cardData_.holo_)
                {
                    cardData_.holo_ = value;
                    reset(true);
                }
            }
        }

        /// <summary>
        /// Shows or hides the preview without changing holo_; does nothing while no preview exists.
        /// </summary>
        public bool HoloEffect
        {
            set
            {
                if (null != holoPreview_)
                {
                    holoPreview_.gameObject.SetActive(value);
                }
            }
        }

        /// <summary>
        /// Main redraw. It sets the holo layers from holo_, fills texts and pips, picks sprites by
        /// rarity and attribute, optionally reloads textures through setImage, and finally applies
        /// the hide flags. Pass false when the caller supplies the loaded sprites itself, as
        /// copyFrom does.
        /// </summary>
        public void reset(bool updateTexture = true)
        {
            if (cardData_.holo_)
            {
                rootHolo_.SetActive(true);
            }
            else
            {
                rootHolo_.SetActive(false);
            }

            if (null != holoPreview_)
            {
                if (cardData_.holo_)
                {
                    holoPreview_.SetActive(true);
                }
                else
                {
                    holoPreview_.SetActive(false);
                }
            }

            // Re-enables all five holo images so that a later setImage or copyFrom can again
            // choose which ones to hide.
            imageHoloBG_.gameObject.SetActive(true);
            imageHoloFrameBase_.gameObject.SetActive(true);
            imageHoloCharaMask_.gameObject.SetActive(true);
            imageHoloFrame_.gameObject.SetActive(true);
            imageHolo_.gameObject.SetActive(true);

            // Turns the holo root off whatever holo_ is; holo_ still controls the preview object
            // above.
            rootHolo_.SetActive(false);

            var data     = cardData_.data_;
            if (null == data) { return; }

            enableCharacterName(data.IsCommonModel);
            setNickName(data.IsCommonModel, data.NickName);

            var charaData = cardData_.charaData_;
            // Prefers the global CommonContext data manager and falls back to the one passed to
            // initialize; with neither, skill is null and the skill texts keep their old values.
            var dataManager = ContextBase<CommonContext>.Exists ? ContextBase<CommonContext>.Instance.MU3DataManager : dataManager_;
            // The second argument is true only for Awaken.Level1, not Level0.
            var skill     = (null != dataManager) ? dataManager.getSkill(data, Awaken.Level1 == cardData_.awaken_) : null;
            var charaName = (null != charaData) ?charaData.Name.str : string.Empty;

            setCharacterName(data.IsCommonModel, charaName, data.NameForCommonModel);
            setIPName(data.IsCommonModel, data.School.str);

            if (null != skill)
            {
                // The category is capped at the last pattern; for example, with patternMax 4 a
                // category of 6 shows pattern 3.
                imageChangerSkill_.patternNumber = Mathf.Min((int)skill.CategoryIcon, imageChangerSkill_.patternMax - 1);
                textSkillName_.text = skill.Name.str;
                textSkillDesc_.text = skill.Info.str;
            }

            textUsername_.text = cardData_.userName_;
            
            // Rarity values at or below zero use the normal own-count cap, and all others use the
            // rare cap.
            var limitBreak = (0 >= (int)cardData_.rarity_) ? MU3Static.CardOwnCountMaxNormal : MU3Static.CardOwnCountMaxRare;
            var ownCount   = Mathf.Min(cardData_.ownCount_, limitBreak);
            // The awakened flag here is true for both Level0 and Level1, while calcLevelPower
            // below is told true only for Level1.
            var maxLevel   = MU3UserCard.calcMaxLevel(cardData_.rarity_, ownCount, (0 < (int)cardData_.awaken_ ));
            counterMaxAttack_.CounterAsInt = MU3UserCard.calcLevelPower (cardData_.data_.LevelParam, maxLevel, cardData_.awaken_ == Awaken.Level1 );
            // With a cap of 5 and ownCount 2, slots 0-1 show the filled sprite, slots 2-4 show the
            // empty sprite, and every later slot is hidden by the third loop.
            for (var i = 0;     i < ownCount;      ++i) {
                imageLimitBreak_[i].gameObject.SetActive(true);
                imageLimitBreak_[i].sprite = spriteLimitBreak_[1];
            }

            for (var i = ownCount; i < limitBreak;    ++i) {
                imageLimitBreak_[i].gameObject.SetActive(true);
                imageLimitBreak_[i].sprite = spriteLimitBreak_[0];
            }

            for (var i = limitBreak; i < imageLimitBreak_.Length; ++i) {
                imageLimitBreak_[i].gameObject.SetActive(false);
            }

            // An empty or null serial shows nothing; any other value is formatted by
            // MU3Context.convertToDisplayinSerial.
            if (string.IsNullOrEmpty(cardData_.serialId_) )
            {
                textSerial_.text = string.Empty;
            }
            else
            {
                textSerial_.text = MU3Context.convertToDisplayinSerial(cardData_.serialId_);
            }

            // A null card number string becomes empty text.
            textCardNo_.text = string.IsNullOrEmpty(cardData_.data_.CardNumberString) ? string.Empty : cardData_.data_.CardNumberString;

            // Out-of-range attributes are clamped: 5 becomes 2 and -1 becomes 0.
            var indexAttr   = Mathf.Clamp((int)cardData_.attribute_, 0, 2);
            // The rarity value must be a valid index into RarityToIndex.
            var indexRarity = MU3Static.RarityToIndex[(int)cardData_.rarity_];

            // N and R take their background and frame from the attribute arrays, using the holo
            // variants when holo_ is set. SR, SR+ and SSR clear the background and use the SSR
            // frame image, and SSR shows that frame only when holo.
            switch (cardData_.rarity_)
            {
            case RarityType.N:
            {
                imageRare_.sprite           = spriteRare_[indexRarity];
                imageBG_.sprite             = spriteBG_ = ((cardData_.holo_) ? spriteBG_Holo_N_ : spriteBG_N_)[indexAttr];
                imageFrameNR_.gameObject.SetActive(true);
                imageFrameNR_.sprite        = spriteFrame_N_[indexAttr];
                imageFrameSSR_.gameObject.SetActive(false);

                imageHoloBG_.sprite         = spriteHoloBG_[indexRarity];
                imageHoloFrameBase_.sprite  = spriteHoloFrameBase_[indexRarity];
                // N and R cards have no holo frame overlay.
                imageHoloFrame_.sprite      = spriteClear_;
            } break;

            case RarityType.R:
            {
                imageRare_.sprite           = spriteRare_[indexRarity];
                imageBG_.sprite             = spriteBG_ = ((cardData_.holo_) ? spriteBG_Holo_R_ : spriteBG_R_)[indexAttr];
                imageFrameNR_.gameObject.SetActive(true);
                imageFrameNR_.sprite        = spriteFrame_R_[indexAttr];
                imageFrameSSR_.gameObject.SetActive(false);

                imageHoloBG_.sprite         = spriteHoloBG_[indexRarity];
                imageHoloFrameBase_.sprite  = spriteHoloFrameBase_[indexRarity];
                imageHoloFrame_.sprite      = spriteClear_;
            } break;

            case RarityType.SR:
            {
                imageRare_.sprite               = spriteRare_[indexRarity];
                // The background is left clear here; setImage loads the per-card one when
                // updateTexture is true, and otherwise copyFrom supplies it.
                imageBG_.sprite = spriteClear_;
                spriteBG_ = null;
                imageFrameNR_.gameObject.SetActive(false);
                imageFrameSSR_.gameObject.SetActive(true);
                imageFrameSSR_.sprite           = cardData_.holo_ ? spriteFrame_Holo_SR_[indexAttr] : spriteFrame_SR_[indexAttr];

                imageHoloBG_.sprite             = spriteHoloBG_[indexRarity];
                imageHoloFrameBase_.sprite      = spriteHoloFrameBase_[indexRarity];
                imageHoloFrame_.sprite          = spriteHoloFrame_[0];
            } break;

            case RarityType.SRPlus:
            {
                imageRare_.sprite               = spriteRare_[indexRarity];
                imageBG_.sprite = spriteClear_;
                spriteBG_ = null;
                imageFrameNR_.gameObject.SetActive(false);
                imageFrameSSR_.gameObject.SetActive(true);
                // A non-holo SR+ uses the single SR+ frame; a holo SR+ shares the SR holo frame
                // for its attribute.
                imageFrameSSR_.sprite           = cardData_.holo_ ? spriteFrame_Holo_SR_[indexAttr] : spriteFrame_SRPlus_;

                imageHoloBG_.sprite             = spriteHoloBG_[indexRarity];
                imageHoloFrameBase_.sprite      = spriteHoloFrameBase_[indexRarity];
                imageHoloFrame_.sprite          = spriteHoloFrame_[0];
            } break;

            case RarityType.SSR:
            {
                imageRare_.sprite               = spriteRare_[indexRarity];
                imageBG_.sprite = spriteClear_;
                spriteBG_ = null;
                imageFrameNR_.gameObject.SetActive(false);

                if (cardData_.holo_)
                {
                    imageFrameSSR_.gameObject.SetActive(true);
                    imageFrameSSR_.sprite       = spriteFrame_Holo_SSR_;
                }
                else
                {
                    imageFrameSSR_.gameObject.SetActive(false);
                }

                imageHoloBG_.sprite             = spriteHoloBG_[indexRarity];
                // SSR has no holo frame base and uses entry 1 of the holo frame array.
                imageHoloFrameBase_.sprite      = spriteClear_;
                imageHoloFrame_.sprite          = spriteHoloFrame_[1];
            } break;

            // Any other rarity leaves every sprite as it was.
            default: { } break;
            }

            // Runs after the rarity switch so that the loaded per-card background replaces the
            // clear sprite set above; hasSpecialHolo decides whether a special holo image is
            // attempted.
            if(updateTexture) {
                setImage(MU3Static.hasSpecialHolo(cardData_.rarity_));
            }

            imageAttribute_.sprite    = spriteAttribute_[indexAttr];
            // Awaken None, Level0 and Level1 select patterns 0, 1 and 2.
            imageAwaken_.patternNumber = (int)cardData_.awaken_;

            // Most hide flags hide the parent object of the element, so any siblings under the
            // same parent are hidden with it; hideFrame_ hides both the N/R frame parent and the
            // holo frame base.
            imageAttribute_.transform.parent.gameObject.SetActive (!cardData_.hideAttrRarity_);
            rootAttackLimit_.SetActive       (!cardData_.hideAttackLimit_);
            imageChangerSkill_.transform.parent.gameObject.SetActive(!cardData_.hideSkill_);
            imageGrade_.gameObject.SetActive (!cardData_.hideGrade_);
            imageFrameNR_.transform.parent.gameObject.SetActive    (!cardData_.hideFrame_);
            imageHoloFrameBase_.gameObject.SetActive (!cardData_.hideFrame_);
            imageAwaken_.gameObject.SetActive(!cardData_.hideAwaken_);
            textNickname_.transform.parent.gameObject.SetActive  (!cardData_.hideName_);
            textSharedNickname_.transform.parent.gameObject.SetActive  (!cardData_.hideName_);
            textUsername_.transform.parent.gameObject.SetActive  (!cardData_.hideUserName_);
            imageQR_.transform.parent.gameObject.SetActive       (!cardData_.hideQRCode_);
            digitalMark_.SetActive                                 (cardData_.degitalOnly_);

            // The card number alone follows hideCardNo_; the serial and the card number's parent
            // are always shown.
            textCardNo_.gameObject.SetActive(!cardData_.hideCardNo_);
            textSerial_.gameObject.SetActive   (true);
            textCardNo_.transform.parent.gameObject.SetActive  (true);

            // SR and SR+ frames are forced visible when holo and otherwise follow hideFrame_; SSR
            // is forced on only when holo and is otherwise left as it was; N and R are untouched.
            switch (cardData_.rarity_)
            {
                case RarityType.SR:
                case RarityType.SRPlus:
                    if (cardData_.holo_)
                    {
                        imageFrameSSR_.transform.parent.gameObject.SetActive       (true);
                    }
                    else
                    {
                        imageFrameSSR_.transform.parent.gameObject.SetActive       (!cardData_.hideFrame_);
                    }
                    break;
                case RarityType.SSR:
                    if (cardData_.holo_)
                    {
                        imageFrameSSR_.transform.parent.gameObject.SetActive       (true);
                    }
                    break;
            }

            // The location-test marker is always hidden, and the null check lets it be left
            // unassigned.
            if (null != locationTest_) { locationTest_.SetActive(false); }
        }

        /// <summary>
        /// Read-only equivalent of the Holo getter.
        /// </summary>
        public bool IsHolo { get { return cardData_.holo_; } }

        /// <summary>
        /// The sprite overloads skip null sprites; the Image overloads read the image's current
        /// sprite, so the Image itself must be assigned.
        /// </summary>
        void setFilterPoint(Sprite sprite)
        {
            if (null != sprite)
            {
                sprite.texture.filterMode = FilterMode.Point;
            }
        }

        void setFilterPoint(Image image)
        {
            if (null != image.sprite)
            {
                image.sprite.texture.filterMode = FilterMode.Point;
            }
        }

        void setFilterLinear(Sprite sprite)
        {
            if (null != sprite)
            {
                sprite.texture.filterMode = FilterMode.Bilinear;
            }
        }

        void setFilterLinear(Image image)
        {
            if (null != image.sprite)
            {
                image.sprite.texture.filterMode = FilterMode.Bilinear;
            }
        }

        /// <summary>
        /// Prepares the card for capture into a texture: both roots on, rarity icon on, holo layers
        /// and preview off, optional QR sprite built from the given texture, and point filtering on
        /// every loaded texture.
        /// </summary>
        public void setForRender(Texture2D qrCode, bool cardMask = false)
        {
            CardMask = cardMask;

            rootBack_.SetActive(true);
            rootFront_.SetActive(true);

            imageRare_.gameObject.SetActive(true);

            rootHolo_.SetActive(false);
            if (holoPreview_)
            {
                holoPreview_.SetActive(false);
            }

            if (null != qrCode)
            {
                // The previous QR sprite is saved only when a new QR code is supplied, so
                // resetQRToDummy can restore it.
                spriteDummyQR_          = imageQR_.sprite;
                // The sprite covers the whole texture with a centered pivot.
                var rect                = new Rect(0, 0, qrCode.width, qrCode.height);
                var p                   = new Vector2(0.5f, 0.5f);
                var s = Utility.createSprite(qrCode, rect, p);
                imageQR_.sprite         = s;
            }

            setFilterPoint(spriteBG_);
            setFilterPoint(spriteChara_);
            setFilterPoint(spriteDeco_);
            setFilterPoint(spriteGrade_);
            setFilterPoint(spriteRights_);
            setFilterPoint(imageHoloBG_);
            setFilterPoint(imageFrameNR_);
            setFilterPoint(imageFrameSSR_);
            setFilterPoint(imageHoloCharaMask_);
            setFilterPoint(imageHolo_);
        }

        /// <summary>
        /// Overwrites the alpha of every pixel and keeps RGB; the texture must be readable.
        /// Apply(false, false) uploads without recalculating mipmaps and leaves the texture
        /// readable.
        /// </summary>
        public static void fillAlpha(Texture2D texture, float alpha)
        {
            for (var y = 0; y < texture.height; ++y)
            {
                for (var x = 0; x < texture.width; ++x)
                {
                    var c = texture.GetPixel(x, y);
                    c.a = alpha;
                    texture.SetPixel(x, y, c);
                }
            }
            texture.Apply(false, false);
        }

        /// <summary>
        /// Integer pixel rectangle in Texture2D coordinates, where (0, 0) is the bottom-left pixel.
        /// </summary>
        public struct RectS32
        {
            public int x_;
            public int y_;
            public int w_;
            public int h_;

            public RectS32(int x, int y, int w, int h)
            { x_ = x; y_ = y; w_ = w; h_ = h; }
        }
        /// <summary>
        /// Covers columns x_ to x_ + w_ - 1 and rows y_ to y_ + h_ - 1, then uploads the result
        /// once.
        /// </summary>
        public static void fillAlpha(Texture2D texture, RectS32 rect, float alpha)
        {
            for (var y = rect.y_; y < rect.y_ + rect.h_; ++y)
            {
                for (var x = rect.x_; x < rect.x_ + rect.w_; ++x)
                {
                    var c = texture.GetPixel(x, y);
                    c.a = alpha;
                    texture.SetPixel(x, y, c);
                }
            }
            texture.Apply(false, false);
        }

        /// <summary>
        /// Integer pair that clearRect uses as a width and height.
        /// </summary>
        public struct Vector2S32
        {
            public int x_;
            public int y_;

            public Vector2S32(int x, int y)
            { x_ = x; y_ = y; }
        }

        /// <summary>
        /// Makes the border around a centered inner area transparent, where rect is the full size
        /// and mask is the inner size. For 100x140 with an 80x120 mask, left and bottom are 10, so
        /// 10-pixel bands are cleared on every side; integer division means a 21-pixel difference
        /// clears 10 on each side and keeps 81 columns.
        /// </summary>
        public static void clearRect(Texture2D texture, Vector2S32 rect, Vector2S32 mask)
        {
            var left   = (rect.x_ - mask.x_) / 2;
            var bottom = (rect.y_ - mask.y_) / 2;

            clearRect(texture, 0, 0, rect.x_, bottom);
            clearRect(texture, 0, rect.y_ - bottom, rect.x_, bottom);
            clearRect(texture, 0, 0, left, rect.y_);
            clearRect(texture, rect.x_ - left, 0, left, rect.y_);

            texture.Apply(false, false);
        }

        /// <summary>
        /// Writes transparent pixels without calling Apply; the public overload applies once after
        /// its four calls.
        /// </summary>
        static void clearRect(Texture2D texture, int x, int y, int w, int h)
        {
            for (var yy = y; yy < y + h; ++yy)
            {
                for (var xx = x; xx < w + x; ++xx)
                {
                    texture.SetPixel(xx, yy, Color.clear);
                }
            }
        }

        /// <summary>
        /// Builds a card face straight from master data, reading images from PNG files rather than
        /// through MU3ResourceManager. QR, awaken, skill, attack limit, user name and card number
        /// are hidden, and the loaded textures end with point filtering. charaData must be
        /// non-null, because its name is read directly.
        /// </summary>
        public void setForCardGen(CardMaker.MU3.DataStudio.CardData cardData, CardMaker.MU3.DataStudio.CharaData charaData)
        {
            CardMask = true;

            rootBack_.SetActive(true);
            rootFront_.SetActive(true);

            imageRare_.gameObject.SetActive(true);
            
            rootHolo_.SetActive(false);
            if (holoPreview_)
            {
                holoPreview_.SetActive(false);
            }

            imageQR_.transform.parent.gameObject.SetActive(false);

            imageAwaken_.gameObject.SetActive(false);

            textSkillName_.gameObject.SetActive(false);
            textSkillDesc_.gameObject.SetActive(false);
            imageChangerSkill_.gameObject.SetActive(false);
            rootAttackLimit_.SetActive(false);
            textUsername_.transform.parent.gameObject.SetActive(false);
            textCardNo_.transform.parent.gameObject.SetActive(false);
            rootHolo_.SetActive(false);

            enableCharacterName(cardData.IsCommonModel);
            setCharacterName(cardData.IsCommonModel, charaData.Name.str, cardData.NameForCommonModel);
            setNickName      (cardData.IsCommonModel, cardData.NickName);

            setIPName(cardData.IsCommonModel, cardData.School.str);

            // Same attribute clamp and rarity lookup as reset.
            var indexAttr   = Mathf.Clamp((int)cardData.Attribute, 0, 2);
            var indexRarity = MU3Static.RarityToIndex[(int)cardData.Rarity];

            switch (cardData.Rarity)
            {
                case RarityType.N:
                    {
                        imageRare_.sprite = spriteRare_[indexRarity];
                        imageBG_.sprite = spriteBG_ = spriteBG_N_[indexAttr];

                        imageFrameNR_.gameObject.SetActive(true);
                        imageFrameNR_.sprite = spriteFrame_N_[indexAttr];

                        imageFrameSSR_.gameObject.SetActive(false);
                    }
                    break;

                case RarityType.R:
                    {
                        imageRare_.sprite = spriteRare_[indexRarity];
                        imageBG_.sprite = spriteBG_ = spriteBG_R_[indexAttr];

                        imageFrameNR_.gameObject.SetActive(true);
                        imageFrameNR_.sprite = spriteFrame_R_[indexAttr];

                        imageFrameSSR_.gameObject.SetActive(false);
                    }
                    break;

                case RarityType.SR:
                    {
                        imageRare_.sprite = spriteRare_[indexRarity];
                        // The background is nulled before the file load; if no file exists,
                        // updateCardGen returns and the image keeps this null sprite.
                        imageBG_.sprite = spriteBG_ = null;
                        updateCardGen(ref imageBG_, ref spriteBG_, cardData.GetID(), UiResourceKindID.Card_BG);

                        imageFrameNR_.gameObject.SetActive(false);

                        imageFrameSSR_.gameObject.SetActive(true);
                        imageFrameSSR_.sprite = spriteFrame_SR_[indexAttr];
                    }
                    break;

                case RarityType.SRPlus:
                    {
                        imageRare_.sprite = spriteRare_[indexRarity];
                        imageBG_.sprite = spriteBG_ = null;
                        updateCardGen(ref imageBG_, ref spriteBG_, cardData.GetID(), UiResourceKindID.Card_BG);

                        imageFrameNR_.gameObject.SetActive(false);

                        imageFrameSSR_.gameObject.SetActive(true);
                        imageFrameSSR_.sprite = spriteFrame_SRPlus_;

                    }
                    break;

                case RarityType.SSR:
                    {
                        imageRare_.sprite = spriteRare_[indexRarity];
                        imageBG_.sprite = spriteBG_ = null;
                        updateCardGen(ref imageBG_, ref spriteBG_, cardData.GetID(), UiResourceKindID.Card_BG);

                        imageFrameNR_.gameObject.SetActive(false);
                        imageFrameSSR_.gameObject.SetActive(false);
                        // SSR shows no frame in card generation.
                        imageFrameSSR_.sprite = spriteClear_;
                    }
                    break;

                default:
                    break;
            }

            imageAttribute_.sprite = spriteAttribute_[indexAttr];
            
            // Tries the Chara_P file first and falls back to the Chara file.
            updateCharacterCardGen   (ref imageCharacter_,   ref spriteChara_,   cardData.GetID());
            updateCardGen(ref imageGrade_,    ref spriteGrade_,    cardData.Gakunen.GetID(), UiResourceKindID.Card_Grade);
            
            digitalMark_.SetActive(cardData.IsDigital);

            // No deco or rights sprites are loaded on this path, so only these five are switched
            // to point filtering.
            setFilterPoint(spriteBG_);
            setFilterPoint(spriteChara_);
            setFilterPoint(spriteGrade_);
            setFilterPoint(imageFrameNR_);
            setFilterPoint(imageFrameSSR_);
        }

        /// <summary>
        /// Puts back the sprite saved by setForRender; before any setForRender call that had a QR
        /// code, this assigns null.
        /// </summary>
        public void resetQRToDummy()
        {
            imageQR_.sprite = spriteDummyQR_;
        }

        /// <summary>
        /// Front root only, with no back, holo or card mask, for rendering the holo mask pass.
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

            imageRare_.gameObject.SetActive(true);

            rootHolo_.SetActive(false);
        }

        /// <summary>
        /// Holo root only, for rendering the holo layers on their own.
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
        /// Returns the large sign texture and its mask for the given ID through the two ref
        /// parameters.
        /// </summary>
        public void loadSign(ref Texture2D sign, ref Texture2D signMask, int id)
        {
            sign = MU3ResourceManager.loadCharaCardTexture(id, UiResourceKindID.Card_Sign, MU3ResourceManager.UIResourceSize.L);
            signMask = MU3ResourceManager.loadCharaCardTexture(id, UiResourceKindID.Card_Sign_Mask, MU3ResourceManager.UIResourceSize.L);
        }

        /// <summary>
        /// A null sprite becomes spriteClear_.
        /// </summary>
        private void setSprite(Image image, Sprite sprite)
        {
            image.sprite = (sprite != null) ? sprite : spriteClear_;
        }

        /// <summary>
        /// Shows either the usual name texts or the shared ones; the IP texts appear only in shared
        /// mode.
        /// </summary>
        private void enableCharacterName(bool shared)
        {
            var isUsual = !shared;

            textNickname_.gameObject.SetActive(isUsual);
            textNickname1_.gameObject.SetActive(isUsual);
            textCharacterName_.gameObject.SetActive(isUsual);
            textCharacterName1_.gameObject.SetActive(isUsual);

            textSharedNickname_.gameObject.SetActive(shared);
            textSharedNickname1_.gameObject.SetActive(shared);
            textSharedCharacterName_.gameObject.SetActive(shared);
            textSharedCharacterName1_.gameObject.SetActive(shared);

            textSharedIP_.gameObject.SetActive(shared);
            textSharedIP1_.gameObject.SetActive(shared);
        }

        /// <summary>
        /// Writes only the set that is active, so the other set keeps its old text.
        /// </summary>
        private void setCharacterName(bool shared, string name, string sharedName)
        {
            if (shared)
            {
                textSharedCharacterName_.text  = sharedName;
                textSharedCharacterName1_.text = sharedName;
            }
            else
            {
                textCharacterName_.text  = name;
                textCharacterName1_.text = name;
            }
        }

        private void setNickName(bool shared, string name)
        {
            if (shared)
            {
                textSharedNickname_.text  = name;
                textSharedNickname1_.text = name;
            }
            else
            {
                textNickname_.text  = name;
                textNickname1_.text = name;
            }
        }

        /// <summary>
        /// IP names exist only in shared mode; in usual mode nothing is written.
        /// </summary>
        private void setIPName(bool shared, string name)
        {
            if (shared)
            {
                textSharedIP_.text  = name;
                textSharedIP1_.text = name;
            }
        }

        /// <summary>
        /// Clears the previous sprite, then tries the large Chara_P texture; if it is missing,
        /// falls back to the Chara kind through update, which clears the image on a second miss.
        /// </summary>
        void updateCharacter(ref Image image, ref Sprite sprite, int id)
        {
            if (null != sprite)
            {
                sprite = null;
                image.sprite = spriteClear_;
            }

            Texture2D texture = null;
            {
                texture = MU3ResourceManager.loadCharaCardTexture(id, UiResourceKindID.Chara_P, MU3ResourceManager.UIResourceSize.L);
            }

            if (null != texture)
            {
                texture.filterMode = FilterMode.Bilinear;

                var r = new Rect(0, 0, texture.width, texture.height);
                var p = new Vector2(0.5f, 0.5f);
                sprite = Utility.createSprite(texture, r, p);
                image.sprite = sprite;
            }
            else
            {
                update(ref image, ref sprite, id, UiResourceKindID.Chara);
            }
        }

        /// <summary>
        /// Unlike update, it does not clear the previous sprite; on a miss it returns false and
        /// leaves the image and the sprite unchanged.
        /// </summary>
        bool updateHolo(ref Image image, ref Sprite sprite, int id)
        {
            Texture2D texture = null;
            {
                texture = MU3ResourceManager.loadCharaCardTexture(id, UiResourceKindID.Holo, MU3ResourceManager.UIResourceSize.L);
            }

            if (null != texture)
            {
                texture.filterMode = FilterMode.Bilinear;

                var r = new Rect(0, 0, texture.width, texture.height);
                var p = new Vector2(0.5f, 0.5f);
                sprite = Utility.createSprite(texture, r, p);
                image.sprite = sprite;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared loader: drops the old sprite, loads the large texture of the given kind, and
        /// wraps it in a full-size, center-pivot sprite; a missing texture leaves spriteClear_ on
        /// the image.
        /// </summary>
        void update(ref Image image, ref Sprite sprite, int id, UiResourceKindID type)
        {
            if (null != sprite)
            {
                sprite = null;
                image.sprite = spriteClear_;
            }

            Texture2D texture = null;
            {
                texture = MU3ResourceManager.loadCharaCardTexture(id, type, MU3ResourceManager.UIResourceSize.L);
            }

            if (null != texture)
            {
                texture.filterMode = FilterMode.Bilinear;

                var r = new Rect(0, 0, texture.width, texture.height);
                var p = new Vector2(0.5f, 0.5f);
                sprite = Utility.createSprite(texture, r, p);
                image.sprite = sprite;
            }
            else
            {
                image.sprite = spriteClear_;
            }
        }

        /// <summary>
        /// Builds a path three folders above the streaming assets folder, adds a subfolder chosen
        /// by kind (other kinds get none), then the kind's file-name format filled with the ID and
        /// an empty string, plus ".png".
        /// </summary>
        public static string getFilePath(int id, UiResourceKindID type)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(Application.streamingAssetsPath);
            sb.Append("/../../../");

            switch (type)
            {
                case UiResourceKindID.Card_BG:
                    sb.Append(ResourcePathIDEnum.getPath(ResourcePathID.Card_BG));
                    break;
                case UiResourceKindID.Card_Grade:
                    sb.Append(ResourcePathIDEnum.getPath(ResourcePathID.Card_Grade));
                    break;
                case UiResourceKindID.Chara:
                    sb.Append(ResourcePathIDEnum.getPath(ResourcePathID.Card_Chara));
                    break;
                case UiResourceKindID.Card:
                    sb.Append(ResourcePathIDEnum.getPath(ResourcePathID.Card));
                    break;
                default:
                    break;
            }

            return sb.AppendFormat(UiResourceKindIDEnum.getFileName(type), id, string.Empty).Append(".png").ToString();
        }

        /// <summary>
        /// Loads a PNG from the same path layout as getFilePath, without its Card case; a failed
        /// read or decode puts spriteClear_ on the image.
        /// </summary>
        void updateCardGen(ref Image image, ref Sprite sprite, int id, UiResourceKindID type)
        {
            if (null != sprite)
            {
                sprite = null;
                image.sprite = spriteClear_;
            }

            var sb = new System.Text.StringBuilder();
            sb.Append(Application.streamingAssetsPath);
            sb.Append("/../../../");

            switch (type)
            {
                case UiResourceKindID.Card_BG:
                    sb.Append(ResourcePathIDEnum.getPath(ResourcePathID.Card_BG));
                    break;
                case UiResourceKindID.Card_Grade:
                    sb.Append(ResourcePathIDEnum.getPath(ResourcePathID.Card_Grade));
                    break;
                case UiResourceKindID.Chara:
                    sb.Append(ResourcePathIDEnum.getPath(ResourcePathID.Card_Chara));
                    break;
                default:
                    break;
            }

            var filePath = sb.AppendFormat(UiResourceKindIDEnum.getFileName(type), id, string.Empty).Append(".png").ToString();
            // A missing file returns without touching the image again, so it keeps spriteClear_ if
            // a sprite was cleared above, or its previous sprite otherwise.
            if (false == System.IO.File.Exists(filePath))
            {
                return;
            }

            Texture2D texture2d = null;
            try
            {
                var bytes = System.IO.File.ReadAllBytes(filePath);

                // LoadImage resizes the 1x1 placeholder to the size of the decoded image.
                texture2d = new Texture2D(1, 1);
                texture2d.LoadImage(bytes, false);
                texture2d.Apply(false, false);
            }
            catch
            {
                image.sprite = spriteClear_;
                return;
            }

            texture2d.filterMode = FilterMode.Bilinear;

            var r = new Rect(0, 0, texture2d.width, texture2d.height);
            var p = new Vector2(0.5f, 0.5f);
            sprite = Utility.createSprite(texture2d, r, p);
            image.sprite = sprite;
        }

        /// <summary>
        /// Loads the Chara_P PNG, passing only the ID to the file-name format; a missing file or a
        /// read error falls back to updateCardGen with the Chara kind, which skips its own clear
        /// because sprite is already null.
        /// </summary>
        void updateCharacterCardGen(ref Image image, ref Sprite sprite, int id)
        {
            if (null != sprite)
            {
                sprite = null;
                image.sprite = spriteClear_;
            }

            var sb = new System.Text.StringBuilder();
            sb.Append(Application.streamingAssetsPath);
            sb.Append("/../../../");
            sb.Append(ResourcePathIDEnum.getPath(ResourcePathID.Card_Chara_P));

            var filePath = sb.AppendFormat(UiResourceKindIDEnum.getFileName(UiResourceKindID.Chara_P), id).Append(".png").ToString();
            if (false == System.IO.File.Exists(filePath))
            {
                updateCardGen(ref image, ref sprite, id, UiResourceKindID.Chara);
                return;
            }

            Texture2D texture2d = null;
            try
            {
                var bytes = System.IO.File.ReadAllBytes(filePath);

                texture2d = new Texture2D(1, 1);
                texture2d.LoadImage(bytes, false);
                texture2d.Apply(false, false);
            }
            catch
            {
                updateCardGen(ref image, ref sprite, id, UiResourceKindID.Chara);
                return;
            }

            texture2d.filterMode = FilterMode.Bilinear;

            var r = new Rect(0, 0, texture2d.width, texture2d.height);
            var p = new Vector2(0.5f, 0.5f);
            sprite = Utility.createSprite(texture2d, r, p);
            image.sprite = sprite;
        }
    }
}
