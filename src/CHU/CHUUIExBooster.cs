/*
 * Shows a gacha's boost progress as a fill gauge, a max/current counter pair and an animator
 * switched between on and off triggers. setGachaData reads the count from user and gacha data, and
 * set shows given values at once. setGaugeAndIncreaseAnim runs a timed sequence through mode_: a
 * 0.5 s wait, a 1 s linear fill from the old count to the new one with a sound, and a 0.5 s wait.
 * It then calls the caller's callback and moves to State.Proc. Awake must run before any of these
 * calls, because all of them use mode_, and Update advances mode_ each frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common;

using CardMaker.Common.Sound;

using SoundManager = CardMaker.Common.Sound.SoundManager;

namespace CardMaker.CHU
{
    public class CHUUIExBooster :
        MonoBehaviour
    {
        /// <summary>
        /// The gauge animation steps through the Gage states in declaration order, then ends in
        /// Proc.
        /// </summary>
        private enum State
        {
            None,
            GageWaitBeforeAnim,
            GageAnim,
            GageWaitAfterAnim,
            Proc
        }

        #region Field
        [SerializeField]
        private Animator animator_;
        [SerializeField]
        private Image exBoosterGauge_;
        [SerializeField]
        private MU3UICounter exBoosterDeno_;
        [SerializeField]
        private MU3UICounter exBoosterNume_;
		[SerializeField]
		private Image maxTextImage;

        private int gachaID_;
        /// <summary>
        /// setGaugeAndIncreaseAnim leaves this flag unchanged, so isBoostNow reports the value from
        /// the last setGachaData or set call.
        /// </summary>
        private bool isBoost_;

        private Mode<CHUUIExBooster, State> mode_;

        private const float WaitTimeBeforeAnim = 0.5f;
        private const float WaitTimeAnim = 1.0f;
        private const float WaitTimeAfterAnim = 0.5f;

        /// <summary>
        /// The three timed states share this timer, and each one resets it in its _Init method.
        /// </summary>
        private float time_;

        private int boostMax_;
        private int prevVal_;
        /// <summary>
        /// This first holds a raw count (prevVal) and is later overwritten with a 0–1 fraction in
        /// GageAnim_Proc.
        /// </summary>
        private float gaugeVal_;
        private int afterVal_;
        #endregion
        private Action onEndGaugeAnim_;

        public void setGachaData(int gachaID)
        {
            gachaID_ = gachaID;

            CHUUserGacha ug = CHUContext.Instance.User.getUserGacha(gachaID_);
            if (ug == null)
            {
                isBoost_ = false;
            }
            else
            {
                isBoost_ = ug.IsBoostNow;
            }

            updateDisp();
        }

        public void setGaugeAndIncreaseAnim(int boostMax, int prevVal, int afterVal, Action onEndGaugeAnim)
        {
            exBoosterGauge_.fillAmount = ((float)prevVal / (float)boostMax);
            exBoosterDeno_.Counter = boostMax;
            exBoosterNume_.Counter = prevVal;
            // The on/off trigger reflects the starting value, so a gauge that is already full
            // shows the on state before the fill begins.
            updateBoostAnim(boostMax <= prevVal);
            prevVal_ = prevVal;
            afterVal_ = afterVal;
            boostMax_ = boostMax;
            gaugeVal_ = (float)prevVal;
            onEndGaugeAnim_ = onEndGaugeAnim;

            // Fields are stored before this call because GageWaitBeforeAnim_Init runs its Proc at
            // once, and later states read them.
            mode_.set(State.GageWaitBeforeAnim);
        }

        public void set(int boostMax, int Val, bool dispBoostMessage)
        {
            exBoosterGauge_.fillAmount = ((float)Val / (float)boostMax);
            exBoosterDeno_.Counter = boostMax;
            exBoosterNume_.Counter = Val;
            isBoost_ = boostMax <= Val;
            // Unlike the animated path, this method controls the max text directly;
            // GageWaitBeforeAnim_Init only hides it.
            maxTextImage.gameObject.SetActive(dispBoostMessage);
            updateBoostAnim(isBoost_);
            // State.None cancels any gauge animation in progress, so the pending callback is not
            // invoked.
            mode_.set(State.None);
        }

        public bool isBoostNow()
        {
            return isBoost_;
        }

        #region Unity methods

        void Awake()
        {
            mode_ = new Mode<CHUUIExBooster, State>(this);
            mode_.set(State.None);
        }

        void Update()
        {
            mode_.update();
        }

        #endregion

        #region Mode methods

        private void GageWaitBeforeAnim_Init()
        {
            maxTextImage.gameObject.SetActive(false);
            time_ = 0;
            // Calling Proc here lets the entering frame's deltaTime count toward the wait.
            GageWaitBeforeAnim_Proc();
        }
        private void GageWaitBeforeAnim_Proc()
        {
            time_ += Time.deltaTime;
            if (time_ >= WaitTimeBeforeAnim)
            {
                mode_.set(State.GageAnim);
            }
        }

        /// <summary>
        /// The handle is kept so the sound can be stopped once the fill ends, and is then reset to
        /// Invalid so it is stopped only once.
        /// </summary>
        private HandleInfo seGaugeUp_ = HandleInfo.Invalid;
        private void GageAnim_Init()
        {
            time_ = 0;
            gaugeVal_ = (float)prevVal_;
            seGaugeUp_ = Common.ContextBase<Common.CommonContext>.Instance.SoundManager.play(SoundManager.Project.CHU, 42, 1.0f, false, Priority.SE);
            GageAnim_Proc();
        }
        private void GageAnim_Proc()
        {
            time_ += Time.deltaTime;

            int valwide = (afterVal_ - prevVal_);
            float addprogvalwide = (float)valwide * (time_ / WaitTimeAnim);
            float gaugeprogval = (float)prevVal_ + addprogvalwide;

            // Example: prev 2, after 6, max 10, time_ 0.5 gives valwide 4, addprogvalwide 2,
            // gaugeprogval 4 and a fill of 0.4.
            gaugeVal_ = gaugeprogval / (float)boostMax_;

            // ゲージ増加
            if (time_ < WaitTimeAnim)
            {
                exBoosterGauge_.fillAmount = gaugeVal_;
                exBoosterNume_.Counter = gaugeprogval;
                updateBoostAnim(boostMax_ <= gaugeprogval);
            }
            else
            {
                // Time usually overshoots 1 s by part of a frame, so the final values are set
                // exactly from afterVal_ instead of the interpolation.
                exBoosterGauge_.fillAmount = ((float)afterVal_ / (float)boostMax_);
                exBoosterNume_.Counter = afterVal_;
                updateBoostAnim(boostMax_ <= afterVal_);
                if (seGaugeUp_.IsValid == true)
                {
                    Common.ContextBase<Common.CommonContext>.Instance.SoundManager.stop(seGaugeUp_);
                    seGaugeUp_ = HandleInfo.Invalid;
                }
                mode_.set(State.GageWaitAfterAnim);
                // ブーストに到達したときにSE再生するため
                if ((prevVal_ < boostMax_)
                 && (boostMax_ == afterVal_))
                {
                    // This plays only when the count crosses from below max to exactly max. For
                    // example, 8→10 with max 10 plays it, but 8→12 does not.
                    Common.ContextBase<Common.CommonContext>.Instance.SoundManager.play(SoundManager.Project.CHU, 43, 1.0f, false, Priority.SE);
                }
            }
        }

        private void GageWaitAfterAnim_Init()
        {
            time_ = 0;
            GageWaitAfterAnim_Proc();
        }
        private void GageWaitAfterAnim_Proc()
        {
            time_ += Time.deltaTime;
            if (time_ >= WaitTimeAfterAnim)
            {
                if (onEndGaugeAnim_ != null)
                {
                    // The callback runs once, on the frame the post-fill wait ends and just before
                    // the move to Proc.
                    onEndGaugeAnim_();
                }

                mode_.set(State.Proc);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// UIの表示を、設定されているgachaIDの情報で更新する
        /// </summary>
        private void updateDisp()
        {
            CHUGameGacha g = Common.ContextBase<Common.CommonContext>.Instance.CHUGachaContext.findGacha(gachaID_);
            CHUUserGacha ug = CHUContext.Instance.User.getUserGacha(gachaID_);

            int boostMax;
            if (g == null)
            {
                boostMax = 1;
            }
            else
            {
                boostMax = g.BoostNeedCnt;
            }

            // A missing gacha or a need count below 1 becomes 1, so the fill division never
            // divides by zero.
            if (boostMax < 1)
            {
                boostMax = 1;
            }

            // A user with no record for this gacha shows an empty gauge.
            int boost = (ug != null) ? ug.BoostCnt : 0;

            exBoosterGauge_.fillAmount = ((float)boost / (float)boostMax);
            exBoosterDeno_.Counter = boostMax;
            exBoosterNume_.Counter = boost;

            updateBoostAnim(isBoost_);

            mode_.set(State.Proc);
        }

        /// <summary>
        /// ブーストアニメを更新する
        /// </summary>
        /// <param name="isBoost"></param>
        private void updateBoostAnim(bool isBoost)
        {
            // The opposite trigger is reset first so that a trigger set earlier and not yet
            // consumed cannot flip the state back.
            if (isBoost)
            {
                animator_.ResetTrigger(CHUStatic.AnimID_Off);
                animator_.SetTrigger(CHUStatic.AnimID_On);
            }
            else
            {
                animator_.ResetTrigger(CHUStatic.AnimID_On);
                animator_.SetTrigger(CHUStatic.AnimID_Off);
            }
        }
        #endregion
    }
}
