/*
 * Plays the reveal of one card after it is dispensed. initialize fills in the card art and, for SR
 * and SR+, picks the attribute frame and colour overlay. Update then steps through Wait, In, Loop,
 * Out and End by polling the shared animator. SR and SR+ finish when In ends, SSR continues
 * through Loop and a triggered Out, and other rarities end once the animator reaches Loop. skip
 * shortens the current phase, isEnd is what callers poll, and rarity_, set only by initialize,
 * selects every later branch.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.MU3
{
    // 排出後のアニメーション
    public class MU3UIOpenCardCut : MonoBehaviour
    {
        [SerializeField]
        private Animator animator_ = null;

        [SerializeField]
        private Common.MU3UIImageChanger frame0_ = null;
        [SerializeField]
        private Common.MU3UIImageChanger frame1_ = null;
        [SerializeField]
        private GameObject colorRed_ = null;
        [SerializeField]
        private GameObject colorBlue_ = null;
        [SerializeField]
        private GameObject colorGreen_ = null;

        [SerializeField]
        private Image image0_ = null;
        [SerializeField]
        private Image image1_ = null;
        [SerializeField]
        private Image image2_ = null;
        [SerializeField]
        private Image image3_ = null;
        [SerializeField]
        private Common.MU3UIMaskedImage maskedImage_ = null;

        /// <summary>
        /// Set only in initialize; skip and Update branch on it, so rarities other than SR, SR+ and
        /// SSR fall to their default paths.
        /// </summary>
        private DataStudio.RarityType rarity_;
        /// <summary>
        /// Seconds counted only while in Wait; it is never reset, so the 0.2 s delay runs once per
        /// instance.
        /// </summary>
        private float time_;
        /// <summary>
        /// Starts as Wait, the enum's first member, because nothing assigns it until Update or skip
        /// change it.
        /// </summary>
        private State state_;

        public MU3UIOpenCardCut()
        { }

        public void initialize(DataStudio.CardData cardData)
        {
            // The sprite is loaded for every rarity but assigned only for SR, SR+ and SSR; for any
            // other rarity the images keep what they already had.
            Sprite sprite = MU3ResourceManager.loadCharaCardImage(
                cardData.GetID(),
                DB.UiResourceKindID.Card,
                MU3ResourceManager.UIResourceSize.L);

            rarity_ = cardData.Rarity;
            // SR and SR+ share one layout. Both frames get the same pattern number (0 Fire, 1
            // Aqua, 2 Leaf), and the two colour objects that don't match the attribute are
            // switched off, leaving one of red, blue or green active.
            if (cardData.Rarity == DataStudio.RarityType.SR ||
            cardData.Rarity == DataStudio.RarityType.SRPlus)
            {
                switch (cardData.Attribute)
                {
                    case DataStudio.AttributeType.Fire:
                        frame0_.patternNumber = 0.0f;
                        frame1_.patternNumber = 0.0f;
                        colorBlue_.SetActive(false);
                        colorGreen_.SetActive(false);
                        break;
                    case DataStudio.AttributeType.Aqua:
                        frame0_.patternNumber = 1.0f;
                        frame1_.patternNumber = 1.0f;
                        colorRed_.SetActive(false);
                        colorGreen_.SetActive(false);
                        break;
                    // Any attribute not listed is drawn as Leaf.
                    case DataStudio.AttributeType.Leaf:
                    default:
                        frame0_.patternNumber = 2.0f;
                        frame1_.patternNumber = 2.0f;
                        colorRed_.SetActive(false);
                        colorBlue_.SetActive(false);
                        break;
                }
                image0_.sprite = sprite;
                image1_.sprite = sprite;
                image2_.sprite = sprite;
                image3_.sprite = sprite;
            }
            else if (cardData.Rarity == DataStudio.RarityType.SSR)
            {
                // SSR uses only image0_ and the masked image; image1_ to image3_, the frames and
                // the colour objects are left untouched.
                image0_.sprite = sprite;
                maskedImage_.sprite = sprite;
            }
        }

        public void skip()
        {
            // Skipping never sets End itself; it only moves the animator forward, and Update
            // notices the new animator state on a later frame.
            switch (rarity_)
            {
                case DataStudio.RarityType.SR:
                case DataStudio.RarityType.SRPlus:
                    if (state_ == State.In)
                    {
                        // Advances the animator via skipUntil with 0.7f while state_ stays In, so
                        // Update still decides when In has ended and moves to End.
                        Common.AnimatorState.skipUntil(animator_, 0.7f);
                    }
                    break;
                case DataStudio.RarityType.SSR:
                    if (state_ == State.In)
                    {
                        // Acts only while the animator is actually playing In; setting state_ to
                        // Loop here bypasses Update's In branch, which would otherwise wait to see
                        // the Loop state.
                        if (Common.AnimatorState.stateEquals(animator_, MU3Static.AnimID_In))
                        {
                            Common.AnimatorState.skipUntil(animator_, MU3Static.AnimID_Loop);
                            state_ = State.Loop;
                        }
                    }
                    else if (state_ == State.Loop)
                    {
                        // Once in Loop, a skip is accepted only after the Loop state's normalized
                        // time reaches 0.05; before that it is ignored.
                        if (0.05f <= animator_.GetCurrentAnimatorStateInfo(0).normalizedTime)
                        {
                            Common.AnimatorState.skip(animator_, MU3Static.AnimID_Loop);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Callers poll this; it becomes true only when Update reaches End, never directly from
        /// skip.
        /// </summary>
        public bool isEnd()
        {
            return (State.End == state_);
        }

        private void Update()
        {
            switch (state_)
            {
                case State.Wait:
                    // At 60 fps deltaTime is about 0.0167, so time_ reaches 0.2 and In is entered
                    // on roughly the 12th frame.
                    time_ += Time.deltaTime;
                    const float delayTime = 0.2f;
                    if (delayTime <= time_)
                    {
                        // Entering In only changes state_; no trigger is set here, and the In
                        // branch just watches the animator.
                        state_ = State.In;
                    }
                    break;
                case State.In:
                    switch (rarity_)
                    {
                        case DataStudio.RarityType.SR:
                        case DataStudio.RarityType.SRPlus:
                            const float endTimeForSR = 1.0f;
                            if (Common.AnimatorState.isEnd(animator_, MU3Static.AnimID_In, endTimeForSR))
                            {
                                state_ = State.End;
                            }
                            break;
                        // SSR and any rarity other than SR and SR+ wait until the animator has
                        // moved into its Loop state by itself.
                        default:
                            if (Common.AnimatorState.stateEquals(animator_, MU3Static.AnimID_Loop))
                            {
                                state_ = State.Loop;
                            }
                            break;
                    }
                    break;
                case State.Loop:
                    switch (rarity_)
                    {
                        case DataStudio.RarityType.SSR:
                            // Only SSR plays Out: when Loop completes, the Out trigger is set and
                            // state_ moves on in the same frame.
                            if (Common.AnimatorState.isEnd(animator_, MU3Static.AnimID_Loop, 1.0f))
                            {
                                animator_.SetTrigger(MU3Static.AnimID_Out);
                                state_ = State.Out;
                            }
                            break;
                        // SR and SR+ never reach Loop through Update, so this branch ends other
                        // non-SSR rarities at once, without an Out animation.
                        default:
                            state_ = State.End;
                            break;
                    }

                    break;
                case State.Out:
                    switch (rarity_)
                    {
                        case DataStudio.RarityType.SSR:
                            if (Common.AnimatorState.isEnd(animator_, MU3Static.AnimID_Out, 1.0f))
                            {
                                state_ = State.End;
                            }
                            break;
                        default:
                            state_ = State.End;
                            break;
                    }


                    break;
                default:
                    break;
            }
        }

        private enum State
        {
            Wait,
            In,
            Loop,
            Out,
            End,
        }
    }
}
