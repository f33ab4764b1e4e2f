/*
 * Shows a one-card preview popup and closes it when dismissed. initialize fills in the card image,
 * the max attack value, the limit-break pips, the skill text and icon and the awakening badge,
 * then starts the In animation. Update watches the animator: it moves to State_Proc once the loop
 * clip plays. After onClick or end has triggered Out, it waits for that clip to finish, then calls
 * the stored callback and destroys the object. onClick and end share state_, so the close path
 * runs only once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
    public class MU3UICardPreview : MonoBehaviour
    {
        [SerializeField]
        private Animator animator_ = null;
        [SerializeField]
        private Image image_ = null;
        [SerializeField]
        private Common.MU3UICounter counterMaxAttack_ = null;
        [SerializeField]
        private Image[] imageLimitBreak_ = null;
        [SerializeField]
        private Sprite[] spriteLimitBreak_ = null; // [0]empty, [1]full
        [SerializeField]
        private Common.MU3Text textSkillName_ = null;
        [SerializeField]
        private Common.MU3Text textSkillDesc_ = null;
        [SerializeField]
        private Common.MU3UIImageChanger imageChangerSkill_ = null;
        [SerializeField]
        private Common.MU3UIImageChanger imageChangerAwake_ = null;
        [SerializeField]
        private Button button_ = null;
        
        /// <summary>
        /// Init lasts until the animator reaches the loop clip, Proc is idle, and End waits for the
        /// Out clip to finish; Update has no separate Proc case.
        /// </summary>
        private const int State_Init = 0;
        private const int State_Proc = 1;
        private const int State_End = 2;
        private Action onFinish_ = null;
        private int state_ = State_Init;
        
        /// <summary>
        /// ownCount sets how many pips show as full; isKaika raises the level cap; isChoKaika
        /// affects the power value, the skill lookup and the awakening badge.
        /// </summary>
        public void initialize(CardData cardData, int ownCount, bool isKaika, bool isChoKaika, Action onFinish)
        {
            image_.sprite = null;
            animator_.SetTrigger(MU3Static.AnimID_In);
            onFinish_ = onFinish;
            // Without a common context this returns after triggering In and storing the callback,
            // with the sprite cleared and no click listener, so only end() can close the preview.
            if (!Common.ContextBase<Common.CommonContext>.Exists)
            {
                return;
            }
            image_.sprite = MU3ResourceManager.loadCharaCardImage(cardData.GetID(), DB.UiResourceKindID.Card, MU3ResourceManager.UIResourceSize.L);

            // レベル表示
            var maxLv = MU3UserCard.calcMaxLevel(cardData.Rarity, ownCount, isKaika);
            // Rarity N or lower uses the normal pip count, anything higher uses the rare pip
            // count; this is how many pip slots are shown.
            var countNum = cardData.Rarity <= RarityType.N ? MU3Static.CardOwnCountMaxNormal : MU3Static.CardOwnCountMaxRare;
            counterMaxAttack_.CounterAsInt = MU3UserCard.calcLevelPower(cardData.LevelParam, maxLv, isChoKaika);
            // The three loops split the slots into full [0, ownCount), empty [ownCount, countNum)
            // and hidden [countNum, Length); with ownCount 2, countNum 4 and 5 images, slots 0-1
            // are full, 2-3 empty and 4 hidden.
            for (int i = 0; i < ownCount; i++)
            {
                imageLimitBreak_[i].gameObject.SetActive(true);                
                imageLimitBreak_[i].sprite = spriteLimitBreak_[1];
            }
            for (int i = ownCount; i < countNum; i++)
            {
                imageLimitBreak_[i].gameObject.SetActive(true);
                imageLimitBreak_[i].sprite = spriteLimitBreak_[0];
            }
            for (int i = countNum; i < imageLimitBreak_.Length; i++)
            {
                imageLimitBreak_[i].gameObject.SetActive(false);
            }

            // Clicking goes through onClick, which ignores every call after the first, so a
            // repeated click does nothing.
            button_.onClick.AddListener(onClick);

            // スキル表示
            {
                var skill = Common.ContextBase<Common.CommonContext>.Instance.MU3DataManager.getSkill(cardData, isChoKaika);
                if (null != skill)
                {
                    textSkillName_.text = skill.Name.str;
                    textSkillDesc_.text = skill.Info.str;
                    // The category icon is capped at the changer's last pattern; icon 7 with
                    // patternMax 5 gives pattern 4.
                    imageChangerSkill_.patternNumber = Mathf.Min((int)skill.CategoryIcon, imageChangerSkill_.patternMax - 1);
                }
                else
                {
                    // With no skill only the texts are cleared; the skill icon keeps whatever
                    // pattern it had.
                    textSkillName_.text = string.Empty;
                    textSkillDesc_.text = string.Empty;
                }
            }

            // 覚醒段数表示
            {
                // ChoKaika is checked first, so it wins when both flags are set.
                if (isChoKaika)
                {
                    imageChangerAwake_.patternNumber = (int)Common.MU3UIImageChanger.Patterns.Tancho;
                }
                else if (isKaika)
                {
                    imageChangerAwake_.patternNumber = (int)Common.MU3UIImageChanger.Patterns.Kaika;
                }
                else
                {
                    imageChangerAwake_.patternNumber = (int)Common.MU3UIImageChanger.Patterns.Non;
                }
            }
            // サウンド再生
            var common = Common.ContextBase<Common.CommonContext>.Instance;
            // The context is tested through Unity's object bool conversion, so a missing or
            // destroyed instance skips the sound.
            if (common)
            {
                common.SoundManager.play(Common.Sound.SoundManager.Project.MU3, 226, 1.0f, false, Common.Sound.Priority.SE);
            }
        }

        /// <summary>
        /// With clearCallback true the callback is dropped before closing, so the object is
        /// destroyed without notifying the caller; either way it uses the same path as a click.
        /// </summary>
        public void end(bool clearCallback = false)
        {
            if (clearCallback)
            {
                onFinish_ = null;
            }
            onClick();
        }

        void Update()
        {
            switch (state_)
            {
                case State_Init:
                    {
                        var state = animator_.GetCurrentAnimatorStateInfo(0);
                        if (MU3Static.AnimID_Loop == state.shortNameHash)
                        {
                            state_ = State_Proc;
                        }
                        break;
                    }
                case State_End:
                    {
                        var state = animator_.GetCurrentAnimatorStateInfo(0);
                        // normalizedTime reaching 1.0 means the Out clip has played through once,
                        // so the callback runs only after the close animation is complete.
                        if (MU3Static.AnimID_Out == state.shortNameHash && 1.0f <= state.normalizedTime)
                        {
                            if (null != onFinish_)
                            {
                                // The callback runs before Destroy, while this object and its
                                // fields are still valid.
                                onFinish_();
                            }
                            GameObject.Destroy(gameObject);
                            Common.Utility.unloadUnusedAssets();
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        private void onClick()
        {
            // Once closing has begun, a later click or end() call returns here without
            // retriggering Out or replaying the sound.
            if (State_End == state_)
            {
                return;
            }
            animator_.SetTrigger(MU3Static.AnimID_Out);
            state_ = State_End;
            // サウンド再生
            var common = Common.ContextBase<Common.CommonContext>.Instance;
            if (common)
            {
                Common.ContextBase<Common.CommonContext>.Instance.SoundManager.play(Common.Sound.SoundManager.Project.MU3, SoundID.MU3.COMMON_CLOSE, 1.0f, false, Common.Sound.Priority.SE);
            }
        }
    }
}
