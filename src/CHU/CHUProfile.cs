using System;
using UnityEngine;

namespace CardMaker.CHU
{
    /// <summary>
    /// Confirmation dialog lifecycle: Init animates in and waits for all three animators to loop,
    /// Proc accepts input, End animates out, reports result_ and destroys itself.
    /// </summary>
    public class CHUProfile : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.GameObject prefabButton_;
        [SerializeField]
        private UnityEngine.GameObject prefabFooter_;
        [SerializeField]
        private UnityEngine.GameObject prefabMain_;
        [SerializeField]
        private UnityEngine.GameObject prefabLogo_;

        /// <summary>
        /// Receives 1 for OK and 0 for cancel or timeout, once, just before the object is
        /// destroyed.
        /// </summary>
        public System.Action<int> onFinish_;

        private enum State
        {
            Init = 0,
            Proc,
            End,
        };
        private CardMaker.Common.Mode<CHUProfile, State> mode_;
        private UnityEngine.Animator animLogo_;
        private UnityEngine.Animator animMain_;
        private UnityEngine.Animator animFooter_;

        /// <summary>
        /// Stays 0 unless OK is pressed, so any path to End other than OK reports a cancel.
        /// </summary>
        private int result_;
        private CardMaker.Common.CommonDialogButton buttonOK_;
        private CardMaker.Common.CommonDialogButton buttonCancel_;

        // Use this for initialization
        void Start()
        {
            CardMaker.Common.CommonContext commonContext = CardMaker.Common.CommonContext.Instance;

            // 自分をDialogCanvasの子供に設定する。
            UnityEngine.Canvas canvasDialog = commonContext.ContextUI.getCanvas(CardMaker.Common.CommonStatic.CanvasLayer.Dialog, true);

            UnityEngine.Transform transform = this.transform;
            // Passing false keeps the local layout of this object instead of preserving its world
            // position under the dialog canvas.
            transform.SetParent(canvasDialog.transform, false);
            this.animLogo_ = CardMaker.Common.Utility.Instantiate(this.prefabLogo_, transform, null).GetComponent<UnityEngine.Animator>();
            this.animMain_ = CardMaker.Common.Utility.Instantiate(this.prefabMain_, transform, null).GetComponent<UnityEngine.Animator>();
            UnityEngine.Transform objFooter = CardMaker.Common.Utility.Instantiate(this.prefabFooter_, transform, null).transform;
            this.animFooter_ = objFooter.GetComponent<UnityEngine.Animator>();
            

            UnityEngine.Transform buttonTransformYes = CardMaker.Common.Utility.findChildRecursive(objFooter, "SWH_ANM_CMN_Bt_Dialog_01");
            UnityEngine.Transform buttonTransformNo = CardMaker.Common.Utility.findChildRecursive(objFooter, "SWH_ANM_CMN_Bt_Dialog_02");
            // The footer button placeholders only anchor the real buttons; their own images are
            // hidden so the instantiated buttons draw alone.
            CardMaker.Common.Utility.disableImageComponent(buttonTransformYes);
            CardMaker.Common.Utility.disableImageComponent(buttonTransformNo);

            this.buttonOK_ = CardMaker.Common.Utility.Instantiate(prefabButton_, buttonTransformYes, null).GetComponent<CardMaker.Common.CommonDialogButton>();
            this.buttonOK_.ButtonType = CardMaker.Common.CommonDialogButton.Type.Yes;
            this.buttonOK_.OnClick = onClickOK;

            this.buttonCancel_ = CardMaker.Common.Utility.Instantiate(prefabButton_, buttonTransformNo, null).GetComponent<CardMaker.Common.CommonDialogButton>();
            this.buttonCancel_.ButtonType = CardMaker.Common.CommonDialogButton.Type.No;
            this.buttonCancel_.OnClick = onClickCancel;

            // The countdown is started here but stays paused until the in-animations reach their
            // loop state, so the player does not lose time while the dialog animates in.
            CHUContext.Instance.UIHeader.Timer.start(DB.TimerIDEnum.getValue(DB.TimerID.Profile), onTimeOutProfile, true, false, false);

            // Created last so no state handler runs before the animators and buttons exist.
            mode_ = new CardMaker.Common.Mode<CHUProfile, State>(this);
        }

        // Update is called once per frame
        void Update()
        {
            mode_.update();
        }

        void Init_Init()
        {
            this.animLogo_.SetTrigger(CHUStatic.AnimID_In);
            this.animMain_.SetTrigger(CHUStatic.AnimID_In);
            this.animFooter_.SetTrigger(CHUStatic.AnimID_In);
        }

        void Init_Proc()
        {
            // Input is enabled only when all three animators have reached the loop state; until
            // then this check repeats every frame.
            if (CHUStatic.AnimID_Loop == this.animLogo_.GetCurrentAnimatorStateInfo(0).shortNameHash)
            {
                if (CHUStatic.AnimID_Loop == this.animMain_.GetCurrentAnimatorStateInfo(0).shortNameHash)
                {
                    if (CHUStatic.AnimID_Loop == this.animFooter_.GetCurrentAnimatorStateInfo(0).shortNameHash)
                    {
                        CHUContext.Instance.UIHeader.Timer.Pause = false;
                        // Voice line 4 of the CHU sound set plays once the dialog is fully shown.
                        CardMaker.Common.CommonContext.Instance.SoundManager
                            .play(CardMaker.Common.Sound.SoundManager.Project.CHU, 4, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
                        this.mode_.set(State.Proc);
                    }
                }
            }
        }

        void End_Init()
        {
            // Pausing first keeps the timer from firing again while the dialog animates out.
            CHUContext.Instance.UIHeader.Timer.Pause = true;
            this.animLogo_.SetTrigger(CHUStatic.AnimID_Out0);
            this.animMain_.SetTrigger(CHUStatic.AnimID_Out);
            this.animFooter_.SetTrigger(CHUStatic.AnimID_Out);
        }

        void End_Proc()
        {
            // normalizedTime reaches 1.0 at the end of one pass of the out-animation; all three
            // must finish before reporting.
            if (!this.animLogo_.IsInTransition(0) && CHUStatic.AnimID_Loop != this.animLogo_.GetCurrentAnimatorStateInfo(0).shortNameHash && 1.0f <= this.animLogo_.GetCurrentAnimatorStateInfo(0).normalizedTime)
            {
                if (!this.animMain_.IsInTransition(0) && CHUStatic.AnimID_Loop != this.animMain_.GetCurrentAnimatorStateInfo(0).shortNameHash && 1.0f <= this.animMain_.GetCurrentAnimatorStateInfo(0).normalizedTime)
                {
                    if (!this.animFooter_.IsInTransition(0) && CHUStatic.AnimID_Loop != this.animFooter_.GetCurrentAnimatorStateInfo(0).shortNameHash && 1.0f <= this.animFooter_.GetCurrentAnimatorStateInfo(0).normalizedTime)
                    {
                        // onFinishが定義されていたら呼ばれる
                        if (null != onFinish_)
                        {
                            onFinish_(result_);
                        }
                        UnityEngine.GameObject.Destroy(gameObject);
                    }
                }
            }
        }

        void onClickCancel(CardMaker.Common.MU3UIButton button)
        {
            // Ignored outside Proc, so presses during animation or after a choice has been made do
            // nothing.
            if ((int)State.Proc == mode_.get())
            {
                disableUI();
                result_ = 0;
                // Null when reached from the timeout path.
                if (button)
                {
                    button.Enable = false;
                }
                mode_.set(State.End);
            }
        }

        void onClickOK(CardMaker.Common.MU3UIButton button)
        {
            if ((int)State.Proc == mode_.get())
            {
                disableUI();
                result_ = 1;
                mode_.set(State.End);
            }
        }

        void onTimeOutProfile(CardMaker.Common.CommonTimer timer)
        {
            // Clearing the handler makes a timeout trigger the cancel at most once.
            timer.OnTimeOut = null;
            this.onClickCancel(null);
        }

        void disableUI()
        {
            if (this.buttonOK_)
            {
                this.buttonOK_.Enable = false;
            }
            if (this.buttonCancel_)
            {
                this.buttonCancel_.Enable = false;
            }
        }

    }
}
