/*
 * Shows a profile confirmation dialog with Yes and No buttons and reports the choice. Start
 * parents the object under the Dialog canvas, spawns the logo, main and footer prefabs, places
 * button instances in two named footer slots and starts the header timer. mode_ then drives the
 * states. The Init handlers play the In animations and move to Proc once all three animators loop.
 * Yes, No or a timeout set result_ and switch to End, whose handlers play the Out animations, call
 * onFinish_ with result_ and destroy this object.
 */
using System;
using UnityEngine;
using CardMaker.Common;
using CardMaker.MAI.DB;

namespace CardMaker.MAI {
    public class MAIProfile : MonoBehaviour {

        /// <summary>
        /// Receives result_: 1 after Yes, 0 after No or a timeout. It may be left null.
        /// </summary>
        public System.Action<int> onFinish_;

        //! 状態.
        private enum State {
            Init,
            Proc,
            End,
        }
        //! モード制御.
        private Mode<MAIProfile, State> mode_;

        //! プレハブ.
        [SerializeField]
        private GameObject prefabButton_;
        [SerializeField]
        private GameObject prefabFooter_;
        [SerializeField]
        private GameObject prefabMain_;
        [SerializeField]
        private GameObject prefabLogo_;

        private Animator animLogo_;
        private Animator animMain_;
        private Animator animFooter_;

        private int result_;

        private CommonDialogButton buttonOK_;
        private CommonDialogButton buttonCancel_;

        //! ダイアログ.
        private MAIDialog dialog_;



        //! 初期化
        private void Start() {
            var canvas = CommonContext.Instance.ContextUI.getCanvas( CommonStatic.CanvasLayer.Dialog, true );
            var trans = transform;
            trans.SetParent( canvas.transform, false );

            animLogo_ = Utility.Instantiate( prefabLogo_, trans ).GetComponent< Animator >();

            animMain_ = Utility.Instantiate( prefabMain_, trans ).GetComponent< Animator >();

            var footer = Utility.Instantiate( prefabFooter_, trans ).transform;
            animFooter_ = footer.GetComponent<Animator>();

            // Button instances are placed inside these named footer slots, whose own Image
            // components are switched off.
            var yes_trans = Utility.findChildRecursive( footer, "SWH_ANM_CMN_Bt_Dialog_01" );
            var no_trans = Utility.findChildRecursive( footer, "SWH_ANM_CMN_Bt_Dialog_02" );
            Utility.disableImageComponent( yes_trans );
            Utility.disableImageComponent( no_trans );

            // はい
            buttonOK_ = Utility.Instantiate( prefabButton_, yes_trans ).GetComponent<CommonDialogButton>();
            buttonOK_.ButtonType = CommonDialogButton.Type.Yes;
            buttonOK_.OnClick = onClickOK;

            // いいえ
            buttonCancel_ = Utility.Instantiate( prefabButton_, no_trans ).GetComponent<CommonDialogButton>();
            buttonCancel_.ButtonType = CommonDialogButton.Type.No;
            buttonCancel_.OnClick = onClickCancel;

            // The timer's Pause flag is cleared in Init_Proc and set in End_Init; onTimeOutProfile
            // handles expiry.
            MAIContext.Instance.UIHeader.Timer.start( TimerIDEnum.getValue( TimerID.Profile ), onTimeOutProfile, true );

            // Created last; Unity runs Start before the first Update, so mode_ is set when Update
            // uses it.
            mode_ = new Mode<MAIProfile, State>( this );
        }

        private void Update() {
            mode_.update();
        }

        #region 状態ごとの処理
        private void Init_Init() {
            animLogo_.SetTrigger( MAIStatic.AnimID_In );
            animMain_.SetTrigger( MAIStatic.AnimID_In );
            animFooter_.SetTrigger( MAIStatic.AnimID_In );
        }
        private void Init_Proc() {
            // Proc starts only when all three animators are in their Loop state in the same frame.
            if ( MAIStatic.AnimID_Loop == animLogo_.GetCurrentAnimatorStateInfo( 0 ).shortNameHash
                && MAIStatic.AnimID_Loop == animMain_.GetCurrentAnimatorStateInfo( 0 ).shortNameHash
                && MAIStatic.AnimID_Loop == animFooter_.GetCurrentAnimatorStateInfo( 0 ).shortNameHash ) {

                MAIContext.Instance.UIHeader.Timer.Pause = false;
                MAIContext.playSE( 1 );
                mode_.set( State.Proc );
            }
        }

        private void End_Init() {
            MAIContext.Instance.UIHeader.Timer.Pause = true;

            animLogo_.SetTrigger( MAIStatic.AnimID_Out0 );
            animMain_.SetTrigger( MAIStatic.AnimID_Out );
            animFooter_.SetTrigger( MAIStatic.AnimID_Out );
        }
        private void End_Proc() {
            // Each animator must be out of any transition, past its Loop state and at a
            // normalizedTime of at least 1. This ensures every Out animation has finished before
            // the callback and destruction.
            if ( !animLogo_.IsInTransition( 0 ) && MAIStatic.AnimID_Loop != animLogo_.GetCurrentAnimatorStateInfo( 0 ).shortNameHash && 1.0f <= animLogo_.GetCurrentAnimatorStateInfo( 0 ).normalizedTime
            && !animMain_.IsInTransition( 0 ) && MAIStatic.AnimID_Loop != animMain_.GetCurrentAnimatorStateInfo( 0 ).shortNameHash && 1.0f <= animMain_.GetCurrentAnimatorStateInfo( 0 ).normalizedTime
            && !animFooter_.IsInTransition( 0 ) && MAIStatic.AnimID_Loop != animFooter_.GetCurrentAnimatorStateInfo( 0 ).shortNameHash && 1.0f <= animFooter_.GetCurrentAnimatorStateInfo( 0 ).normalizedTime
            ) {
                if ( null != onFinish_ ) {
                    onFinish_( result_ );
                }
                if ( null != dialog_ ) {
                    Destroy( dialog_ );
                }
                Destroy( gameObject );
            }
        }
        #endregion // 状態ごとの処理

        #region コールバック
        private void onTimeOutProfile( CommonTimer timer ) {
            // Clearing OnTimeOut prevents a second callback. The null button is handled by the
            // check in onClickCancel.
            timer.OnTimeOut = null;
            onClickCancel( null );
        }

        private void onClickCancel( MU3UIButton button ) {
            // Acts only while mode_ reports 1, the value of State.Proc. Presses during the In or
            // Out animations, and a second press after End is set, are ignored.
            if ( 1 != mode_.get() ) {
                return;
            }
            
            disableUI();

            result_ = 0;

            if( button ) {
                button.Enable = false;
            }
            mode_.set( State.End );
        }
        private void onClickOK( MU3UIButton button ) {
            if ( 1 != mode_.get() ) {
                return;
            }

            disableUI();

            result_ = 1;
            mode_.set( State.End );
        }

        private void disableUI() {
            if (buttonOK_) {
                buttonOK_.Enable = false;
            }
            if ( buttonCancel_ ) {
                buttonCancel_.Enable = false;
            }
        }
        #endregion // コールバック

        #region ダイアログの表示
        private MAIDialog createIsExistSellingCardDialog() {
            var context = MAIContext.Instance;
            if ( context == null ) {
                return null;
            }
            var user = context.User;
            if ( user == null ) {
                return null;
            }
            var preview = user.Preview;
            if ( preview == null ) {
                return null;
            }

            MAIDialog dialog = null;
            return dialog;
        }
        #endregion
    }
}
