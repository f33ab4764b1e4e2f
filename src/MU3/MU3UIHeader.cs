/*
 * Builds and holds the shared header UI spread across several canvas layers: the timer, user data
 * panel, game-over button, print queue and logo. initialize must run before any other member is
 * used, since all of them read the fields it sets. The game-over button is enabled only when the
 * print queue reports all prints ended; this is rechecked on every queue state change or network
 * error. Clicking the button invokes the OnGameEnd callback, if one is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using CardMaker.Common;
using CardMaker.MU3;

namespace CardMaker.MU3
{
    public class MU3UIHeader
    {
        public static readonly Vector3 LogoPosition = new Vector3(0f, 490.6f, 0f);//10フレーム目
        public static readonly Vector3 LogoScale = new Vector3(0.6f, 0.6f, 1f);

        private GameObject logo_ = null;
        private MU3PrintQueue printQueue_ = null;
        private MU3UIUserData userData_ = null;
        private CommonTimer timer_ = null;
        private MU3UIButton buttonGameOver_ = null;

        private System.Action onGameEnd_ = null;

        private Image buttonImage0_ = null;
        private Image buttonImage1_ = null;

        public MU3PrintQueue PrintQueue { get { return printQueue_; } }
        public bool DispGameOver
        {
            get
            {
                return buttonImage0_.enabled;
            }
            set
            {
                buttonImage0_.enabled = value;
                buttonImage1_.enabled = value;
            }
        }

        public bool EnableGameOver
        {
            get
            {
                return buttonGameOver_.ForceEnable;
            }
            set
            {
                buttonGameOver_.ForceEnable = value;
            }
        }

        public System.Action OnGameEnd
        {
            set
            {
                onGameEnd_ = value;
            }
        }

        /// <summary>
        /// Plays the click only while the button object is active; DispGameOver does not change
        /// that.
        /// </summary>
        public void playGameEndClick()
        {
            if (buttonGameOver_.gameObject.activeSelf == true)
            {
                buttonGameOver_.playClick();
            }
        }

        public void initialize(GameObject prefabLogo, GameObject prefabUserData, GameObject prefabTimer, GameObject prefabGameOver, GameObject prefabPrinting)
        {
            //timer設定
            var canvasTimer = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Timer);
            Transform transformTimer = canvasTimer.transform;
            timer_ = Utility.Instantiate(prefabTimer, transformTimer).GetComponent<CommonTimer>();

            //System設定
            var canvasSystem = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.System);
            Transform systemTransform = canvasSystem.transform;
            userData_ = Utility.Instantiate(prefabUserData, systemTransform).GetComponent<MU3UIUserData>();

            buttonGameOver_ = Utility.Instantiate(prefabGameOver, systemTransform).GetComponent<MU3UIButton>();
            buttonGameOver_.OnClick = onClickGameOver;

            // The print queue shares the Timer canvas with the timer.
            printQueue_ = Utility.Instantiate(prefabPrinting, transformTimer).GetComponent<MU3PrintQueue>();

            var canvasLogo = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Logo);
            logo_ = Utility.Instantiate(prefabLogo, canvasLogo.transform);
            // The logo image is found by its child name and given the Ongeki logo.
            Utility.findChildRecursive<Image>(logo_.transform, "Logo").sprite = CommonResourceManager.loadLogo(CommonStatic.Game.Ongeki);

            var transform = logo_.transform;
            // Moving the logo to the last sibling draws it over the other children of the logo
            // canvas.
            transform.SetAsLastSibling();
            transform.localPosition = LogoPosition;
            transform.localScale = LogoScale;

            // Both events recompute the game-over button state, so a network error also re-enables
            // or disables it.
            printQueue_.addOnStateChanged(onStateChanged);
            printQueue_.addOnNetworkError(onStateChanged);

            // DispGameOver toggles only these two images, which are found by child name; the
            // button object itself stays active.
            buttonImage0_ = Utility.findChildRecursive<Image>(buttonGameOver_.transform, "Bt_01");
            buttonImage1_ = Utility.findChildRecursive<Image>(buttonGameOver_.transform, "Eff_Bt");

            DispGameOver = false;
        }

        public bool ShowUserData
        {
            set
            {
                userData_.Show = value;
            }
        }

        /// <summary>
        /// Each branch sets one trigger and resets the other two, so a stale trigger cannot fire a
        /// later transition. Out0 is the animated hide; hideLogoImmediate uses Out1 instead.
        /// </summary>
        public bool ShowLogo
        {
            set
            {
                var animator = logo_.GetComponent<Animator>();
                if (value)
                {
                    animator.SetTrigger(MU3Static.AnimID_In);
                    animator.ResetTrigger(MU3Static.AnimID_Out0);
                    animator.ResetTrigger(MU3Static.AnimID_Out1);
                }
                else
                {
                    animator.SetTrigger(MU3Static.AnimID_Out0);
                    animator.ResetTrigger(MU3Static.AnimID_In);
                    animator.ResetTrigger(MU3Static.AnimID_Out1);
                }
            }
        }

        public CommonTimer Timer { get { return timer_; } }

        public void hideLogoImmediate()
        {
            var animator = logo_.GetComponent<Animator>();
            animator.SetTrigger(MU3Static.AnimID_Out1);
            animator.ResetTrigger(MU3Static.AnimID_In);
            animator.ResetTrigger(MU3Static.AnimID_Out0);
        }

        private void onStateChanged()
        {
            // The game-over button becomes clickable only once every print has ended.
            var isEnable = printQueue_.IsPrintAllEnd;
            buttonGameOver_.ForceEnable = isEnable;
        }

        private void onClickGameOver(MU3UIButton button)
        {
            if (null != onGameEnd_)
                onGameEnd_();
        }
    }
}
