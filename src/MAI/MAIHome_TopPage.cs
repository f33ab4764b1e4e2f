/*
 * Runs the home scene's top page. It has one button that, when pressed, posts a PushSelectPassMode
 * event to the scene, and a warning that is shown when no pass is available. The scene must hand
 * over its event manager through setPlayEventMng, then drives the page with inReq, outReq and
 * canProc. The In, Proc and Out handlers are reached only through mode_. The button's enabled
 * state comes from two flags: setExistPass and setBtnSelectPass each store one flag and then
 * recompute the button.
 */
using UnityEngine;
using CardMaker.Common;

namespace CardMaker.MAI {
	// Scene_MAIHome のサブページ(TOPページ)部分担当クラス
	public class MAIHome_TopPage : MonoBehaviour {

		// ボタンのプレハブ
		[SerializeField] private GameObject prefabButtonPrint_;

		// ボタンのトランスフォーム
		[SerializeField] private Transform transButtonPathSelect_;

		// 購入できるパスが無い場合の警告
		[SerializeField] private GameObject emptyGachaWarning_;

		// このスクリプトをアタッチしているオブジェクトのアニメーター
		[SerializeField] private Animator animatorTopPage_;

		/// <summary>
		/// Page state machine built in Start with this component; Update advances it every frame,
		/// and inReq/outReq switch it to In or Out.
		/// </summary>
		private Mode<MAIHome_TopPage,State> mode_;

		// この参照を通じて シーンへイベント通知を出す
		private MAIPlayEventMng< Scene_MAIHome.Event > playEventMng_;

		// 生成したこのモードのボタン
		private MU3UIButton btnSelectPass_;

		// このフラグが立っている場合はパスが存在し 通常のTOPページとして機能する
		private bool isExistsSomePass_;

		// このフラグが立っている場合は ボタンが押せる
		private bool isEnableBtnSelectPass_;

		// Functions
		public void setPlayEventMng( MAIPlayEventMng<Scene_MAIHome.Event> playEventMng ) { 
			playEventMng_ = playEventMng; 
		}

		private void Start() {
			mode_ = new Mode<MAIHome_TopPage,State>(this);

			isExistsSomePass_ = false;
			isEnableBtnSelectPass_ = false;

			// ボタンの生成
			Utility.disableImageComponent( transButtonPathSelect_ );
			// The button is instantiated under the placeholder transform whose own image was just
			// disabled, so only the prefab's visuals show.
			btnSelectPass_ = Utility.Instantiate(prefabButtonPrint_,transButtonPathSelect_,null).GetComponent<MU3UIButton>();
			btnSelectPass_.OnClick = onClickSelectPass;

			// Start leaves the page in the no-pass, disabled state; the scene's In_Init later
			// supplies the real pass flag and enables the button.
			setExistPass( false );	// パスなし
			setBtnSelectPass( false ); // ボタン無効
		}

		// パスが存在するかどうか
		public void setExistPass( bool isExistPass ) {
			isExistsSomePass_ = isExistPass;

			if( isExistPass ) {
				emptyGachaWarning_.SetActive( false );
				// Pattern 0 is the image used when a pass exists and pattern 1 when none does,
				// alongside the warning object's visibility.
				btnSelectPass_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = 0;
			} else {
				emptyGachaWarning_.SetActive( true );
				btnSelectPass_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = 1;
			}

			updateBtnSelectPass();
		}

		// ダイアログなどを強制的に閉じる
		public void endDialog() {}

		private void Update() { mode_.update(); }

		// TopPageを開く
		public void inReq() { mode_.set(State.In); }

		// TopPageを閉じる
		public void outReq() { endDialog(); mode_.set(State.Out); }

		// 処理が可能かどうか
		public bool canProc() { return (State)mode_.get() == State.Proc; }

		// イベントの処理
		public void execEvent() {
			switch( (State)mode_.get() ) {
			case State.Idle: case State.In: case State.Proc: case State.Out: default: break;
			}
		}

		// ボタンを押した
		private void onClickSelectPass( MU3UIButton button ) {
			// The scene's execEvent acts on this event only while it is in SubModeTop and canProc
			// returns true; otherwise the press has no effect.
			playEventMng_.eventReq( Scene_MAIHome.Event.PushSelectPassMode );
		}

		private void In_Init() {
			animatorTopPage_.SetTrigger( MAIStatic.AnimID_In );
		}
		/// <summary>
		/// Waits until animator layer 0 reaches the loop state; only after the switch to Proc does
		/// canProc return true.
		/// </summary>
		private void In_Proc() {
			// アニメがループに入ったら終了
			if( animatorTopPage_.GetCurrentAnimatorStateInfo(0).shortNameHash ==
				MAIStatic.AnimID_Loop ) mode_.set(State.Proc);
		}

		/// <summary>
		/// Entering Proc shows the header's game-over display and enables the button; Proc_Term
		/// reverses both, so outReq leaves the button disabled.
		/// </summary>
		private void Proc_Init() {
			MAIContext.Instance.UIHeader.DispGameOver = true;
			setBtnSelectPass( true );
		}
		private void Proc_Term() {
			MAIContext.Instance.UIHeader.DispGameOver = false;
			setBtnSelectPass( false );
		}

		private void Out_Init() {
			animatorTopPage_.SetTrigger( MAIStatic.AnimID_Out );
		}
		private void Out_Proc() {}

		private enum State { Idle=0, In, Proc, Out, }

		// ボタンの有効無効
		public void setBtnSelectPass(bool enable) {
			isEnableBtnSelectPass_ = enable;
			updateBtnSelectPass();
		}
		// ボタンの状態を更新する
		private void updateBtnSelectPass() {
			// The pass flag overrides the enable flag: with no pass, setBtnSelectPass(true) still
			// leaves the button disabled.
			if( isExistsSomePass_ ) {
				btnSelectPass_.Enable = isEnableBtnSelectPass_;
			} else {
				btnSelectPass_.Enable = false;
			}
		}
	};
}
