/*
 * Runs the profile confirmation dialog. Start places it on the dialog canvas, builds the logo,
 * main and footer animators, attaches Yes and No buttons inside the footer and starts the profile
 * timer. mode_ then moves through Init, Proc and End. Init plays the In animations and waits for
 * all three to loop. Proc accepts OK, Cancel or a timeout. End plays the Out animations, waits for
 * them to finish, passes result_ to onFinish_ and destroys the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common;
using CardMaker.Common.Sound;
using CardMaker.MU3;
using CardMaker.MU3.DB;
using Object = UnityEngine.Object;




namespace CardMaker.MU3 {

	public class MU3Profile : MonoBehaviour {
		//--------------------------------------------------------
		// enum
		
		enum State {
			Init = 0,
			Proc,
			End,
		}
		
		//--------------------------------------------------------
		// public variable

		public Action<int> onFinish_;
		
		//--------------------------------------------------------
		// variable

		[SerializeField]
		GameObject prefabButton_;
		[SerializeField]
		GameObject prefabFooter_;
		[SerializeField]
		GameObject prefabMain_;
		[SerializeField]
		GameObject prefabLogo_;
		
		Mode<MU3Profile, State> mode_;
		
		Animator animLogo_;
		Animator animMain_;
		Animator animFooter_;
		/// <summary>
		/// 1 after OK; 0 after Cancel or a timeout.
		/// </summary>
		int result_;
		CommonDialogButton buttonOK_;
		CommonDialogButton buttonCancel_;
		
		//--------------------------------------------------------
		// unity function
		
		void Start() {
			Canvas canvas = CommonContext.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog);
			Transform parent = this.transform;
			
			// false keeps the local layout instead of preserving the world position.
			parent.SetParent(canvas.transform, false);
			
			// logo
			this.animLogo_ = Utility.Instantiate(this.prefabLogo_, parent).GetComponent<Animator>();
			// main
			this.animMain_ = Utility.Instantiate(this.prefabMain_, parent).GetComponent<Animator>();
			
			// ロゴ画像を差し替える
			Utility.findChildRecursive<Image>(this.animLogo_.transform, @"Logo").sprite = CommonResourceManager.loadLogo(CommonStatic.Game.Ongeki);
			
			// footer
			Transform footer = Utility.Instantiate(this.prefabFooter_, parent).transform;
			
			this.animFooter_ = footer.GetComponent<Animator>();

			// The two buttons are created as children of these footer nodes.
			Transform tifOk = Utility.findChildRecursive(footer, "SWH_ANM_CMN_Bt_Dialog_01");
			Transform tifNg = Utility.findChildRecursive(footer, "SWH_ANM_CMN_Bt_Dialog_02");
			Utility.disableImageComponent(tifOk);
			Utility.disableImageComponent(tifNg);
			
			// Both buttons come from the same prefab; the ButtonType set below tells them apart.
			GameObject prefabButtonOk   = prefabButton_;
			GameObject prefabButtonCancel = prefabButton_;
			
			this.buttonOK_ = Utility.Instantiate(prefabButtonOk, tifOk).GetComponent<CommonDialogButton>();
			this.buttonOK_.ButtonType = CommonDialogButton.Type.Yes;
			this.buttonOK_.OnClick    = this.onClickOK;
			this.buttonCancel_ = Utility.Instantiate(prefabButtonCancel, tifNg).GetComponent<CommonDialogButton>();
			this.buttonCancel_.ButtonType = CommonDialogButton.Type.No;
			this.buttonCancel_.OnClick    = this.onClickCancel;
			
			MU3Context context = MU3Context.Instance;
			
			context.UIHeader.Timer.start(TimerIDEnum.getValue(TimerID.Profile), this.onTimeOutProfile, true, false, false);
			
			// Created after the animators and buttons exist, since the state handlers use them.
			this.mode_ = new Mode<MU3Profile, State>(this);
		}
		
		void Update() {
			this.mode_.update();
		}
		
		//--------------------------------------------------------
		// private function
		
		void Init_Init () {
			this.animLogo_.SetTrigger(MU3Static.AnimID_In);
			this.animMain_.SetTrigger(MU3Static.AnimID_In);
			this.animFooter_.SetTrigger(MU3Static.AnimID_In);
		}
		void Init_Proc () {
			// Returns every frame until all three animators sit in the loop state, so clicks are
			// ignored while the dialog is still coming in.
			if (MU3Static.AnimID_Loop != this.animLogo_.GetCurrentAnimatorStateInfo(0).shortNameHash)    return;
			if (MU3Static.AnimID_Loop != this.animMain_.GetCurrentAnimatorStateInfo(0).shortNameHash)    return;
			if (MU3Static.AnimID_Loop != this.animFooter_.GetCurrentAnimatorStateInfo(0).shortNameHash)  return;

			// The timer runs only while the dialog waits for an answer and is paused again in
			// End_Init.
			MU3Context.Instance.UIHeader.Timer.Pause = false;
			CommonContext.Instance.SoundManager.play(SoundManager.Project.MU3, 288, 1.0f, false, Priority.SE);

			this.mode_.set(State.Proc);
		}
		
		void End_Init () {
			MU3Context.Instance.UIHeader.Timer.Pause = true;
			this.animLogo_.SetTrigger(MU3Static.AnimID_Out0);
			this.animMain_.SetTrigger(MU3Static.AnimID_Out);
			this.animFooter_.SetTrigger(MU3Static.AnimID_Out);
		}
		void End_Proc () {
			// Each animator must be out of any transition, out of the loop state and at least once
			// through its current clip (normalizedTime 1.0 or more) before the dialog finishes.
			if (this.animLogo_.IsInTransition(0) || MU3Static.AnimID_Loop == this.animLogo_.GetCurrentAnimatorStateInfo(0).shortNameHash || 1.0f > this.animLogo_.GetCurrentAnimatorStateInfo(0).normalizedTime)        return;
			if (this.animMain_.IsInTransition(0) || MU3Static.AnimID_Loop == this.animMain_.GetCurrentAnimatorStateInfo(0).shortNameHash || 1.0f > this.animMain_.GetCurrentAnimatorStateInfo(0).normalizedTime)        return;
			if (this.animFooter_.IsInTransition(0) || MU3Static.AnimID_Loop == this.animFooter_.GetCurrentAnimatorStateInfo(0).shortNameHash || 1.0f > this.animFooter_.GetCurrentAnimatorStateInfo(0).normalizedTime)      return;
			
			if(this.onFinish_ != null) {
				this.onFinish_(this.result_);
			}
			
			// Destroyed only after onFinish_ has returned.
			Destroy(this.gameObject);
		}
		
		private void onClickCancel(MU3UIButton button) {
			// Ignores clicks outside Proc, so a second click, or a timeout during End, cannot
			// restart the closing.
			if (this.mode_.get() != (int)State.Proc)									return;
			
			this.disableUI();
			
			this.result_ = 0;
			// button is null when the timeout calls this method.
			if(button) {
				button.Enable = false;
			}
			
			this.mode_.set(State.End);
		}
		private void onClickOK(MU3UIButton button) {
			if (this.mode_.get() != (int)State.Proc)		return;
			
			this.disableUI();
			
			this.result_ = 1;
			
			this.mode_.set(State.End);
		}
		
		private void onTimeOutProfile(CommonTimer timer) {
			// Clears the handler so this timer cannot call back again.
			timer.OnTimeOut = null;
			onClickCancel(null);
		}
		
		private void disableUI() {
			if (this.buttonOK_) {
				this.buttonOK_.Enable = false;
			}
			if (this.buttonCancel_) {
				this.buttonCancel_.Enable = false;
			}
		}
	}
}
