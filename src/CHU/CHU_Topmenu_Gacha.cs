/*
 * Runs the gacha panel of the top menu as a small state machine: each State value has an
 * _Init/_Proc pair here, Update ticks mode_, and the outer menu drives it through In, Out,
 * initialize and enableUI. Start builds the 1-roll, 5-roll, EX boost and character-list buttons
 * under their anchor transforms, and updateDispByGachaInfo later enables or hides them from the
 * selected tab's gacha, the boost state and free print-queue slots. A confirmed normal roll or a
 * boost character pick enters RollGacha, which raises Result.Send and sends a roll packet, then an
 * upsert packet; both are polled each frame. Success consumes costCredit_ and raises
 * ToGachaPerform; any failure opens the network error dialog, whose button raises SendError.
 * dialog_, charaListDialog_, lastClickedButton_, costCredit_ and the purchased IDs carry the
 * choice across these callbacks and states.
 */
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;

namespace CardMaker.CHU {

	/// <summary>
	/// Scene component; its serialized prefabs and anchor transforms must all be assigned, since
	/// Start instantiates each prefab under its anchor without null checks.
	/// </summary>
	public class CHU_Topmenu_Gacha : MonoBehaviour {
		[SerializeField]
		private Animator animatorGacha_;
		[SerializeField]
		private GameObject prefabButtonGacha_ = null;
		[SerializeField]
		private GameObject prefabButtonGachaExBoost_ = null;
		[SerializeField]
		private GameObject prefabButtonGachaExBoostContents_ = null;
		[SerializeField]
		private GameObject prefabExBooster_ = null;
		[SerializeField]
		private GameObject prefabButtonCharaList_ = null;
		[SerializeField]
		private GameObject prefabCharaListDialog_ = null;
		[SerializeField]
		private Transform transGachaButton01_ = null;
		[SerializeField]
		private Transform transGachaButton05_ = null;
		[SerializeField]
		private Transform transGachaButtonExBoost_ = null;
		[SerializeField]
		private Transform transButtonCharaList_ = null;
		[SerializeField]
		private Transform transExBooster_ = null;
		[SerializeField]
		private Transform transBanner_ = null;
		[SerializeField]
		private Transform transTitleBar_ = null;
		[SerializeField]
		private CHUUIGachaTabButton tabButton_ = null;

		/// <summary>
		/// Child of the EX boost button under which the boost contents prefab is instantiated.
		/// </summary>
		private const string ExBoosterObjName = "SWH_EXBoosterMax_Contents";
		private const string BannerTitleObjName = "TXT_Title";
		private const string BannerTimeObjName = "TXT_Time";

		/// <summary>
		/// Written to each roll button's Animator state integer when the button is created.
		/// </summary>
		private const int ButtonAnimStateActive = 1;
		/// <summary>
		/// Child whose image pattern shows a button as usable (pattern 0) or greyed out (pattern
		/// 1); it is kept in step with the button's Enable flag.
		/// </summary>
		private const string ButtonActiveStateObjName = "PAT_NG_Cover";
		private const int ButtonPatternStateActive = 0;
		private const int ButtonPatternStateNoActive = 1;

		/// <summary>
		/// Receives Send when a roll starts, ToGachaPerform after the user data is saved, and
		/// SendError after the network error dialog; it must be set before a roll, because
		/// RollGacha_Init calls it without checking for null.
		/// </summary>
		public System.Action<Result> onEnd_;

		/// <summary>
		/// Indexed by GachaRollCount; createDefaultObj fills slots from 1 up and leaves slot 0
		/// null.
		/// </summary>
		private MU3UIButton[] buttonGachaPrint_ = new MU3UIButton[(int) CHUStatic.GachaRollCount.Num];
		private MU3UIButton buttonCharaList_ = null;
		private CHUUIExBooster exBooster_ = null;
		private CHU_Topmenu_Header topMenuHeader_ = null;
		private MU3UIButton buttonEXGachaPrintBase_ = null;
		private CHUDialog dialog_ = null;
		private CHUUIGachaCharaList charaListDialog_ = null;
		/// <summary>
		/// The roll button last pressed, so the confirm dialog can map it back to a roll count and
		/// the credit dialog can replay the click.
		/// </summary>
		private MU3UIButton lastClickedButton_ = null;
		/// <summary>
		/// -1 means no boost character; RollGacha_Init sends a normal roll while this is negative
		/// and a boost roll otherwise.
		/// </summary>
		private int purchasedCharaNameID_;
		private int purchasedGachaID_;
		/// <summary>
		/// Credits charged in toSendNext only after the upsert succeeds: the roll price for normal
		/// buttons, a fixed 1 for the boost button.
		/// </summary>
		private int costCredit_ = 0;
		/// <summary>
		/// Non-null while a roll request is pending; RollGacha_Proc polls it and clears it on Done
		/// or Error.
		/// </summary>
		private Packet packetGacha_ = null;
		private Packet packetUpsert_ = null;
		/// <summary>
		/// Set only when a normal roll is confirmed; IsPurchaseDone also reports purchases made
		/// through the character-list dialog.
		/// </summary>
		private bool isPurchaseDone_ = false;

		private Mode<CHU_Topmenu_Gacha, State> mode_;
		private enum State {
			Idle,
			In,
			Proc,
			CharaListDialog,
			BoostSelectDialog,
			RollGacha,
			UpsertUserData,
			Out,
			SendError,
		}

		/// <summary>
		/// ToTop is never raised by this class; the other three values are raised by the roll and
		/// error paths.
		/// </summary>
		public enum Result {
			ToGachaPerform,
			ToTop,
			Send,
			SendError,
		}

		public void In() {
			mode_.set( State.In );
		}

		public void Out() {
			mode_.set( State.Out );
		}

		/// <summary>
		/// Must be called before any button or dialog path runs, since those set
		/// topMenuHeader_.Enable directly.
		/// </summary>
		public void initialize( CHU_Topmenu_Header topMenuHeader ) {
			topMenuHeader_ = topMenuHeader;
		}

		public void endAllDialog() {
			endDialog();
			if( charaListDialog_ != null ) {
				charaListDialog_.closeDialog();
			}
		}

		/// <summary>
		/// Enabling here does not force every roll button on: enableGachaButtons still gates each
		/// one on print capacity and the boost state.
		/// </summary>
		public void setAllButtonEnable( bool enable ) {
			if( tabButton_ != null ) {
				tabButton_.setEnable( enable );
			}
			enableGachaButtons( enable );
			if( buttonCharaList_ != null ) {
				buttonCharaList_.Enable = enable;
			}
		}


		/// <summary>
		/// Enabling goes through updateDispByGachaInfo so buttons come back in their computed
		/// state; disabling also closes any open confirm dialog.
		/// </summary>
		public void enableUI( bool enable ) {
			if( enable ) {
				updateDispByGachaInfo();
			}
			else {
				setAllButtonEnable( enable );
				endDialog();
			}
		}

		public bool IsPurchaseDone() {
			return isPurchaseDone_ || (charaListDialog_ != null && charaListDialog_.IsPurchaseDone());
		}

		/// <summary>
		/// createDefaultObj must run first, because it creates exBooster_, which is used a few
		/// lines below.
		/// </summary>
		private void Start() {
			createDefaultObj();
			mode_ = new Mode<CHU_Topmenu_Gacha, State>( this );
			mode_.set( State.Idle );
			dialog_ = null;

			// ガチャ切り替えボタンの初期化
			int gachaID = -1;
			// With no selected gacha, -1 is passed to the booster display.
			CHUGameGacha gacha = tabButton_.getSelectGacha();
			if( gacha != null ) {
				gachaID = gacha.ID;
			}
			purchasedCharaNameID_ = -1;
			purchasedGachaID_ = -1;
			// ブースト情報テキスト及びパーセンテージ
			exBooster_.setGachaData( gachaID );
			// ガチャタブボタンのアクションの設定
			tabButton_.setTabAction( onClickTab );
		}

		private void Update() {
			mode_.update();
		}

		//------------------------------------------------------------
		// 登場アニメーション
		private void In_Init() {
			// アニメーションのセット
			animatorGacha_.SetTrigger( CHUStatic.AnimID_In );
			// Buttons start enabled as the entry animation begins; In_Proc corrects them from the
			// gacha data on the next tick.
			setAllButtonEnable( true );
		}

		private void In_Proc() {
			// 最初のガチャボタン以外はデフォルト無効なのでここで更新する
			updateDispByGachaInfo();
			// The state moves to Proc on the first tick without waiting for the entry animation to
			// finish.
			mode_.set( State.Proc );
		}

		//------------------------------------------------------------
		// ボタン押下状態待機中
		private void Proc_Init() {
		}

		private void Proc_Proc() {
		}

		/// <summary>
		/// The booster data is refreshed first because updateGachaButtonByGachaInfo reads
		/// exBooster_.isBoostNow to choose which buttons to show.
		/// </summary>
		private void updateAll() {
			// ブースト情報テキスト及びパーセンテージ
			CHUGameGacha gacha = tabButton_.getSelectGacha();
			if( gacha != null ) {
				exBooster_.setGachaData( gacha.ID );
			}
			// ボタン及びバナー等ガチャデータ依存のオブジェクトの更新
			updateDispByGachaInfo();
		}

		//------------------------------------------------------------
		// 排出キャラ一覧画面表示
		private void CharaListDialog_Init() {
			// The panel's buttons are disabled while the dialog is open and re-enabled in
			// onCloseCharaListDialog.
			setAllButtonEnable( false );
			endDialog();
			Canvas canvasDialog = CommonContext.Instance.ContextUI.getCanvas( CommonStatic.CanvasLayer.Dialog,true );
			charaListDialog_ = Utility.Instantiate( prefabCharaListDialog_,canvasDialog.transform ).GetComponentInChildren<CHUUIGachaCharaList>();
			CHUGameGacha gacha = tabButton_.getSelectGacha();
			int guiGachaID = -1;
			if( gacha != null ) {
				guiGachaID = gacha.ID;
			}
			// The visible tab offset is passed so the dialog's tab strip opens at the same scroll
			// position as the panel's.
			int leftTabIndex = tabButton_.getVisibleTabLeftIndex();
			charaListDialog_.initGachaCharaListDialog( guiGachaID,leftTabIndex, onCloseCharaListDialog, onClickTabButtonForCharaListDialog );
		}

		private void CharaListDialog_Proc() {
		}

		// 排出キャラ一覧画面は閉じました
		private void onCloseCharaListDialog() {
			endDialog();
			updateAll();
			setAllButtonEnable( true );
			topMenuHeader_.Enable = true;
			mode_.set( State.Proc );
		}

		// キャラリストダイアログのタブが押されました
		private void onClickTabButtonForCharaListDialog() {
			// Copies the dialog's tab selection back to the panel tabs so both show the same
			// gacha; a null selection leaves the panel tab unchanged.
			CHUGameGacha gacha = charaListDialog_.getSelectGacha();
			int leftTabIndex = charaListDialog_.getVisibleTabLeftIndex();
			if( gacha != null ) {
				// 選択させているガチャを更新
				tabButton_.setSelectGacha( gacha.ID, leftTabIndex );
			}
			updateAll();
		}

		//------------------------------------------------------------
		// ブースト&キャラ選択
		private void BoostSelectDialog_Init() {
			setAllButtonEnable( false );
			endDialog();
			Canvas canvasDialog = CommonContext.Instance.ContextUI.getCanvas( CommonStatic.CanvasLayer.Dialog,true );
			charaListDialog_ = Utility.Instantiate( prefabCharaListDialog_,canvasDialog.transform ).GetComponentInChildren<CHUUIGachaCharaList>();
			CHUGameGacha gacha = tabButton_.getSelectGacha();
			int guiGachaID = -1;
			if( gacha != null ) {
				guiGachaID = gacha.ID;
			}
			// The boost dialog is opened from the selected tab's position relative to the visible
			// strip rather than from the left index.
			int selectTabRelativePos = tabButton_.getSelectGachaRelativePos();
			charaListDialog_.initBoostDialogForRelativePos( guiGachaID,selectTabRelativePos,onCloseBoostDialog,onPurchaseCardCallBack,onClickTabButtonForBoostDialog );
		}

		private void BoostSelectDialog_Proc() {
		}

		// キャラ選択ダイアログは閉じました
		private void onCloseBoostDialog() {
			endDialog();
			updateAll();
			setAllButtonEnable( true );
			topMenuHeader_.Enable = true;
			mode_.set( State.Proc );
		}

		/// <summary>
		/// A non-negative charaNameID makes RollGacha_Init build a boost packet; this path does not
		/// set info.NumCards itself, and RollGacha_Init sends nothing when it is 0 or less.
		/// </summary>
		private void onPurchaseCardCallBack( int charaNameID,int gachaID ) {
			endDialog();
			purchasedCharaNameID_ = charaNameID;
			purchasedGachaID_ = gachaID;
			setAllButtonEnable( false );
			mode_.set( State.RollGacha );
		}

		// キャラ選択ダイアログのタブが押されました
		private void onClickTabButtonForBoostDialog() {
			// Unlike the chara-list path, the selected gacha is used without a null check before
			// reading its ID.
			CHUGameGacha gacha = charaListDialog_.getSelectGacha();
			int selectTabRelativePos = charaListDialog_.getSelectTabRelativePos();
			// 選択させているガチャを更新
			tabButton_.setSelectGachaForRelativePos( gacha.ID,selectTabRelativePos );
			updateAll();
		}

		//------------------------------------------------------------
		// 退場アニメーション
		private void Out_Init() {
			// Any open character dialog is closed before the exit animation, and the buttons stay
			// disabled.
			if( charaListDialog_ != null ) {
				charaListDialog_.closeDialog();
			}
			animatorGacha_.SetTrigger( CHUStatic.AnimID_Out );
			setAllButtonEnable( false );
			endDialog();
		}

		private void Out_Proc() {
		}

		//------------------------------------------------------------
		// エラー
		private void SendError_Init() {
		}

		private void SendError_Proc() {
		}

		//------------------------------------------------------------
		// ダイアログ削除
		private void endDialog() {
			// Also restores the tab click action that createGachaDialog switches off while a
			// confirm dialog is shown.
			if( null != dialog_ ) {
				dialog_.end( true );
				dialog_ = null;
			}
			tabButton_.IsPlayOnClickAction = true;
		}


		// ガチャ選択ダイアログ生成
		private void createGachaDialog( CHUStatic.GachaRollCount rollCount,int costCredit,int gachaID,System.Action<CHUDialog,int> onClick ) {
			// A costCredit of 0 asks for a plain confirmation; a positive value makes the dialog
			// show the price the player still has to cover.
			dialog_ = CHUContext.createCHUDialog( CommonStatic.CanvasLayer.Dialog );
			dialog_.initializeGachaDialog( rollCount,costCredit,gachaID,onClick,-1 );
			tabButton_.IsPlayOnClickAction = false;
		}

		// ガチャが印刷可能かチェック
		private bool canGachaPrint( CHUStatic.GachaRollCount button ) {
			// Example: if getRollCount gives 5 for a button and 2 prints are already reserved, the
			// button can print only when MaxPrints is 7 or more; a count of 0 or less is never
			// printable.
			int reservedNum = CHUContext.Instance.PrintQueue.NumReserved;
			int rollCnt = CHUStatic.getRollCount( button );
			if( rollCnt <= 0 ) {
				return false;
			}
			if( reservedNum + rollCnt <= CHUStatic.Settings.MaxPrints ) {
				return true;
			}
			return false;
		}

		// ネットワークエラーのダイアログ上のボタンが押された
		private void onClickNetError( CHUDialog dialog,int selected ) {
			onLoadGameEnd();
		}

		// メディア終了
		private void onLoadGameEnd() {
			if( onEnd_ != null ) {
				// エラー終了するという事を通知
				onEnd_( Result.SendError );
			}
		}

		// エラー表示へ
		private void toNetworkError() {
			// Disables every button and parks the machine in SendError; only the dialog's button
			// then moves on, through onLoadGameEnd.
			CHUContext ctx = CHUContext.Instance;
			ctx.createNetworkErrorDialog( onClickNetError );
			setAllButtonEnable( false );
			mode_.set( State.SendError );
		}

		// 次シーンへ送る
		private void toSendNext() {
			// Credit is charged here, after both the roll and the upsert requests have succeeded,
			// so a failed request charges nothing.
			if( charaListDialog_ != null ) {
				charaListDialog_.closeDialog();
			}
			CHUContext.Instance.User.consumeCredit( costCredit_, CHUUser.PayType.Gacha );
			CommonContext ctx = CommonContext.Instance;
			if( onEnd_ != null ) {
				// ページング画面に切り替える
				onEnd_( Result.ToGachaPerform );
			}
		}

		//------------------------------------------------------------
		// ロール選択---過去の情報を保存したのでゲームを再開
		private void RollGacha_Init() {
			// Soul, real medal count and the gacha's boost count are stored before the request; a
			// user with no record for the gacha gets a boost count of 0.
			setAllButtonEnable( false );
			CHUContext ctx = CHUContext.Instance;
			CHUGachaRollInfo info = ctx.User.GachaRollInfo;
			info.PrevSoul = ctx.User.getSoulNumForDisp();
			info.PrevMedalReal = ctx.User.getMedalNumReal();
			// ブースト回数
			CHUUserGacha userGacha = CHUContext.Instance.User.getUserGacha( purchasedGachaID_ );
			if( userGacha == null ) {
				info.PrevExBoost = 0;
			}
			else {
				info.PrevExBoost = userGacha.BoostCnt;
			}
			// The header, game-over handling and timer are frozen so the countdown cannot end the
			// session during the requests.
			topMenuHeader_.Enable = false;
			ctx.UIHeader.OnGameEnd = null;
			ctx.UIHeader.EnableGameOver = false;
			ctx.UIHeader.Timer.Pause = true;

			// 印刷シーンへ移行
			onEnd_( Result.Send );

			// GACHA INFOT用利用データをセット
			int rollCnt = info.NumCards;
			if( rollCnt <= 0 ) {
				return;
			}
			info.GachaId = purchasedGachaID_;

			// 遊んだ日時を保存
			ctx.User.PlayDate = NetPacketUtil.LocalNow;

			// Example: purchasedCharaNameID_ of -1 gives PacketRollGachaNormal with the roll
			// count; 12 gives PacketRollGachaBoost for that character, with no count passed.
			if( purchasedCharaNameID_ < 0 ) {
				info.IsBoost = false;
				packetGacha_ = new PacketRollGachaNormal( purchasedGachaID_,rollCnt );
			}
			else {
				info.IsBoost = true;
				packetGacha_ = new PacketRollGachaBoost( purchasedGachaID_,purchasedCharaNameID_ );
			}
		}

		private void RollGacha_Proc() {
			if( packetGacha_ == null ) {
				return;
			}
			// States other than Done and Error keep the request pending, and it is polled again
			// next frame.
			switch( packetGacha_.proc() ) {
			case PacketBase.State.Done:
				packetGacha_ = null;
				mode_.set( State.UpsertUserData );
				break;
			case PacketBase.State.Error:
				packetGacha_ = null;
				toNetworkError();
				break;
			}
		}

		//------------------------------------------------------------
		// ユーザセーブ
		private void UpsertUserData_Init() {
			// The user gacha record is found by the ID stored in the roll info; a missing record
			// goes down the network error path without sending the upsert.
			CHUContext ctx = CHUContext.Instance;
			CHUGachaRollInfo info = ctx.User.GachaRollInfo;
			CHUUserGacha userGacha = ctx.User.getUserGacha( info.GachaId );
			if( userGacha == null ) {
				toNetworkError();
			}
			else {
				packetUpsert_ = new PacketUpsertUserGacha( ctx.User,userGacha,info.NumCards,info.RawGachaCards,info.IsBoost );
			}
		}

		private void UpsertUserData_Proc() {
			if( packetUpsert_ == null ) {
				return;
			}
			switch( packetUpsert_.proc() ) {
			case PacketBase.State.Done:
				packetUpsert_ = null;
				toSendNext();
				break;
			case PacketBase.State.Error:
				packetUpsert_ = null;
				toNetworkError();
				break;
			}
		}

		//------------------------------------------------------------
		// 一番下層にあるオブジェクトの作成（ボタン押下アニメーションなど行うので）
		private void createDefaultObj() {
			// Index 0 is null so array positions line up with GachaRollCount values; the loop
			// starts at 1.
			Transform[] transButton = new Transform[] { null,transGachaButton01_,transGachaButton05_ };
			for( int i = 1;i < (int) CHUStatic.GachaRollCount.Num;++i ) {
				Utility.disableImageComponent( transButton[i] );
				buttonGachaPrint_[i] = Utility.Instantiate( prefabButtonGacha_,transButton[i] ).GetComponent<MU3UIButton>();
				buttonGachaPrint_[i].OnClick = onClickGacha;
				buttonGachaPrint_[i].GetComponent<Animator>().SetInteger( CommonStatic.AnimID_State,ButtonAnimStateActive );
				setButtonDisp( buttonGachaPrint_[i].gameObject.transform,(CHUStatic.GachaRollCount) i );

				// The banner image and title texts are blanked until updateBannerByGachaInfo fills
				// them for the selected gacha; this runs once per button.
				transBanner_.GetComponentInChildren<Image>( true ).color = Color.white;
				transBanner_.GetComponentInChildren<Image>( true ).sprite = null;
				Transform transTitle = Utility.findChildRecursive( transTitleBar_, BannerTitleObjName );
				Transform transTime = Utility.findChildRecursive( transTitleBar_, BannerTimeObjName );
				transTitle.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = string.Empty;
				transTime.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = string.Empty;
			}

			// ブーストガチャ作成
			Utility.disableImageComponent( transGachaButtonExBoost_ );
			buttonEXGachaPrintBase_ = Utility.Instantiate( prefabButtonGachaExBoost_,transGachaButtonExBoost_ ).GetComponent<MU3UIButton>();
			// The EX button starts enabled and visible; updateGachaButtonByGachaInfo later hides
			// it when no boost is active.
			buttonEXGachaPrintBase_.Enable = true;
			buttonEXGachaPrintBase_.OnClick = onClickBoostGachaButton;
			Transform transExBoostContents = Utility.findChildRecursive( buttonEXGachaPrintBase_.transform,ExBoosterObjName );
			Utility.disableImageComponent( transExBoostContents );
			Utility.Instantiate( prefabButtonGachaExBoostContents_,transExBoostContents );
			transGachaButtonExBoost_.gameObject.SetActive( true );
			buttonEXGachaPrintBase_.GetComponent<Animator>().SetInteger( CommonStatic.AnimID_State,ButtonAnimStateActive );

			// キャラ一覧ボタン作成
			Utility.disableImageComponent( transButtonCharaList_ );
			buttonCharaList_ = Utility.Instantiate( prefabButtonCharaList_,transButtonCharaList_ ).GetComponent<MU3UIButton>();
			// Stays disabled until updateDispByGachaInfo first runs, from In_Proc or enableUI.
			buttonCharaList_.Enable = false;
			buttonCharaList_.OnClick = onClickCharaList;

			// ブースト情報テキスト及びパーセンテージ
			exBooster_ = Utility.Instantiate( prefabExBooster_,transExBooster_ ).GetComponent<CHUUIExBooster>();
		}

		// button名と回数が一致していることが前提
		private void setButtonDisp( Transform transGachaButton,CHUStatic.GachaRollCount gachaRollCount ) {
			// Returns without changes if the prefab lacks either child; Roll5 selects pattern 1
			// for title and credit images, any other count pattern 0.
			Transform transTitle = Utility.findChildRecursive( transGachaButton,"Title" );
			Transform transCredit = Utility.findChildRecursive( transGachaButton,"Credit" );
			if( transTitle == null || transCredit == null ) {
				return;
			}
			MU3UIImageChanger imageChangerOfTitle = transTitle.gameObject.GetComponent<MU3UIImageChanger>();
			MU3UIImageChanger imageChangerOfCredit = transCredit.gameObject.GetComponent<MU3UIImageChanger>();
			switch( gachaRollCount ) {
			case CHUStatic.GachaRollCount.Roll5:
				imageChangerOfTitle.patternNumber = 1;
				imageChangerOfCredit.patternNumber = 1;
				break;
			case CHUStatic.GachaRollCount.Roll1:
				imageChangerOfTitle.patternNumber = 0;
				imageChangerOfCredit.patternNumber = 0;
				break;
			default:
				imageChangerOfTitle.patternNumber = 0;
				imageChangerOfCredit.patternNumber = 0;
				break;
			}
		}

		// ボタンなど、ガチャデータに依存する要素の表示の更新
		private void updateDispByGachaInfo() {
			// The character-list button is switched on every time, whatever the buttons or the
			// banner show.
			updateGachaButtonByGachaInfo();
			updateBannerByGachaInfo();

			// ここでキャラ一覧ボタンを有効かさせる。
			buttonCharaList_.Enable = true;
		}

		private void updateGachaButtonByGachaInfo() {
			// During a boost only the EX button is shown and the 1- and 5-roll buttons are hidden;
			// otherwise the EX button is hidden and each roll button is enabled only if its roll
			// count fits the print queue.
			if( exBooster_.isBoostNow() ) {
				buttonEXGachaPrintBase_.gameObject.SetActive( true );
				// The EX button is gated on the capacity needed for a single roll.
				if( canGachaPrint( CHUStatic.GachaRollCount.Roll1 ) ) {
					// 有効
					buttonEXGachaPrintBase_.Enable = true;
					Transform objButton = Utility.findChildRecursive( buttonEXGachaPrintBase_.transform,ButtonActiveStateObjName );
					objButton.GetComponent<MU3UIImageChanger>().patternNumber = ButtonPatternStateActive;
				}
				else {
					// 無効
					buttonEXGachaPrintBase_.Enable = false;
					Transform objButton = Utility.findChildRecursive( buttonEXGachaPrintBase_.transform,ButtonActiveStateObjName );
					objButton.GetComponent<MU3UIImageChanger>().patternNumber = ButtonPatternStateNoActive;
				}
			}
			else {
				buttonEXGachaPrintBase_.gameObject.SetActive( false );
			}
			// １回ボタンと５回ボタン
			for( int i = (int)CHUStatic.GachaRollCount.Roll1;i < (int) CHUStatic.GachaRollCount.Num;++i ) {

				if( exBooster_.isBoostNow() ) {
					buttonGachaPrint_[i].gameObject.SetActive( false );
				}
				else {
					buttonGachaPrint_[i].gameObject.SetActive( true );
					if( canGachaPrint( (CHUStatic.GachaRollCount) i ) ) {
						// 有効
						buttonGachaPrint_[i].Enable = true;
						Transform objButton = Utility.findChildRecursive( buttonGachaPrint_[i].transform,ButtonActiveStateObjName );
						objButton.GetComponent<MU3UIImageChanger>().patternNumber = ButtonPatternStateActive;
					}
					else {
						// 無効
						buttonGachaPrint_[i].Enable = false;
						Transform objButton = Utility.findChildRecursive( buttonGachaPrint_[i].transform,ButtonActiveStateObjName );
						objButton.GetComponent<MU3UIImageChanger>().patternNumber = ButtonPatternStateNoActive;
					}
				}
			}
		}
		
		private void updateBannerByGachaInfo() {
			// With no selected gacha the banner keeps its previous image and text.
			CHUGameGacha gachaData = tabButton_.getSelectGacha();
			if( gachaData == null ) {
				return;
			}
			transBanner_.GetComponentInChildren<Image>( true ).color = Color.white;
			Sprite sprite = CHUResourceManager.loadGachaBannerImage( gachaData.ID,CHUResourceManager.UIResourceSize.L );
			// If no banner image loads, the previous sprite stays in place.
			if( sprite != null ) {
				transBanner_.GetComponentInChildren<Image>( true ).sprite = sprite;
			}
			
			string guiMessage = string.Empty;
			string guiTerm = gachaData.ToTermString();
			guiMessage = gachaData.Name;
			// The name's literal backslash-r-backslash-n pairs become newlines and are then
			// removed, so a stored "AB\r\nCD" is shown as "ABCD"; the term string is written as
			// is.
			guiMessage = guiMessage.Replace( "\\r\\n",System.Environment.NewLine );
			Transform transTitleBarTxt = Utility.findChildRecursive( transTitleBar_,BannerTitleObjName );
			Transform transTitleBarTime = Utility.findChildRecursive( transTitleBar_,BannerTimeObjName );

			string message = guiMessage.Replace( System.Environment.NewLine,string.Empty );	// 改行コードの削除
			transTitleBarTxt.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = message;
			transTitleBarTime.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = guiTerm;
		}

		// 全体ボタン切り替え用
		private void enableGachaButtons( bool enable ) {
			// EXガチャボタンの操作
			int gachaID = -1;
			if( tabButton_ != null ) {
				CHUGameGacha gacha = tabButton_.getSelectGacha();
				if( gacha != null ) {
					gachaID = gacha.ID;
				}
			}

			if( 0 <= gachaID && enable ) {
				if( canGachaPrint( CHUStatic.GachaRollCount.Roll1 ) && exBooster_.isBoostNow() ) {
					// 有効
					if( buttonEXGachaPrintBase_ != null ) {
						buttonEXGachaPrintBase_.Enable = enable;
					}
				}
				else {
					// 無効
					if( buttonEXGachaPrintBase_ != null ) {
						buttonEXGachaPrintBase_.Enable = false;
						// The cover pattern is only updated for buttons that are active in the
						// hierarchy, so hidden buttons keep their last pattern.
						if( buttonEXGachaPrintBase_.gameObject.activeInHierarchy ) {
							Transform objButton = Utility.findChildRecursive( buttonEXGachaPrintBase_.transform,ButtonActiveStateObjName );
							objButton.GetComponent<MU3UIImageChanger>().patternNumber = ButtonPatternStateNoActive;
						}
					}
				}
			}
			else {
				if( buttonEXGachaPrintBase_ != null ) {
					buttonEXGachaPrintBase_.Enable = enable;
				}
			}

			// １回ボタンと５回ボタン
			for( int i = (int) CHUStatic.GachaRollCount.Roll1;i < (int) CHUStatic.GachaRollCount.Num;++i ) {
				if( 0 <= gachaID && enable ) {
					if( canGachaPrint( (CHUStatic.GachaRollCount) i ) && ! exBooster_.isBoostNow() ) {
						// ルーレット回せるときと、ブーストが実施されていないときだけボタン有効化
						// 有効
						if( buttonGachaPrint_[i] != null ) {
							buttonGachaPrint_[i].Enable = true;
							if( buttonGachaPrint_[i].gameObject.activeInHierarchy ) {
								Transform objButton = Utility.findChildRecursive( buttonGachaPrint_[i].transform,ButtonActiveStateObjName );
								objButton.GetComponent<MU3UIImageChanger>().patternNumber = ButtonPatternStateActive;
							}

						}
					}
					else {
						// 無効
						if( buttonGachaPrint_[i] != null ) {
							buttonGachaPrint_[i].Enable = false;
							if( buttonGachaPrint_[i].gameObject.activeInHierarchy ) {
								Transform objButton = Utility.findChildRecursive( buttonGachaPrint_[i].transform,ButtonActiveStateObjName );
								objButton.GetComponent<MU3UIImageChanger>().patternNumber = ButtonPatternStateNoActive;
							}
						}
					}
				}
				else {
					if( buttonGachaPrint_[i] != null ) {
						buttonGachaPrint_[i].Enable = enable;
					}
				}
			}
		}

		// 通常ガチャボタンが押下された
		private void onClickGacha( MU3UIButton button ) {
			
			// All checks and the disabling of buttons and header happen first; the rest of this
			// method then opens a confirm dialog.
			if( ! checkAndPreparePushGachaBtn() ) {
				return;
			}
			
			CHUStatic.GachaRollCount gachaRollCount = CHUStatic.GachaRollCount.Invalid;
			for( int _i = (int) CHUStatic.GachaRollCount.Roll1;_i < (int) CHUStatic.GachaRollCount.Num;++_i ) {
				if( buttonGachaPrint_[_i] == button ) {
					gachaRollCount = (CHUStatic.GachaRollCount) _i;
					lastClickedButton_ = button;	// OKカードを押したときにカウントを取得する必要が出てきた。
				}
			}
			
			// 回数の取得
			costCredit_ = CHUStatic.getRollCredit( gachaRollCount );
			// A negative price means the pressed button matched no roll slot, so no dialog opens.
			if( costCredit_ < 0 ) {
				return;
			}
			
			int gachaID = tabButton_.getSelectGacha().ID;
			CommonContext ctx = CommonContext.Instance;
			// With enough credit the dialog shows no price and confirms a roll; otherwise it shows
			// the price and its OK button replays this click.
			bool isEnoughGameCost = ctx.AMManager.Credit.isGameCostEnough( Common.AM.Credit.GameCost.Credit1,costCredit_ );

			// ダイアログ上でこのボタン押されたらダイアログを表示
			if( isEnoughGameCost ) {
				createGachaDialog( gachaRollCount,0,gachaID,onClickGachaDialog );
			}
			else {
				createGachaDialog( gachaRollCount,costCredit_,gachaID,onClickCreditDialog );
			}
		}

		/// <summary>
		/// A timer counter of -0.99 or lower is treated as time being up; clicks are also ignored
		/// without a gacha or outside Proc, such as during the entry or exit animation.
		/// </summary>
		private bool checkAndPreparePushGachaBtn() {
			// ボタン処理終了していないならば破棄
			if( CHUContext.Instance.UIHeader.Timer.Counter <= -0.99f ) {
				return false;
			}
			// ガチャが存在しないのならば抜ける
			if( ! tabButton_.isExistGacha() || tabButton_.getSelectGacha() == null ) {
				return false;
			}
			// 画面アニメーション遷移中は抜ける
			if( mode_.get() != (int) State.Proc ) {
				return false;
			}
			
			// アニメーションを跨ぐのでオーバーヘッドとか言ってられない。
			topMenuHeader_.Enable = false;
			endDialog();
			setAllButtonEnable( false );
			
			return true;
		}
		
		/// <summary>
		/// Option 0 confirms and option 1 cancels; either way the dialog closes and buttons are
		/// re-enabled first, and on any other value the header stays disabled.
		/// </summary>
		private void onClickGachaDialog( CHUDialog dialog, int selected ) {
			if( CHUContext.Instance.UIHeader.Timer.Counter <= -0.99f ) {
				return;
			}

			endDialog();
			setAllButtonEnable( true );

			switch( selected ) {
			case 0:
				{
					CHUContext ctx = CHUContext.Instance;
					CHUGachaRollInfo info = ctx.User.GachaRollInfo;
					CHUStatic.GachaRollCount gachaRollCount = CHUStatic.GachaRollCount.Invalid;
					for( int _i = (int) CHUStatic.GachaRollCount.Roll1;_i < (int) CHUStatic.GachaRollCount.Num;++_i ) {
						// The roll count is taken from lastClickedButton_, since this callback is
						// not given the button.
						if( buttonGachaPrint_[_i] == lastClickedButton_ ) {
							gachaRollCount = (CHUStatic.GachaRollCount) _i;
						}
					}
					info.NumCards = CHUStatic.getRollCount( gachaRollCount );
					CHUContext.Instance.UIHeader.Timer.Pause = true;
					isPurchaseDone_ = true;
					// The gacha ID is read from the tab again here; a normal roll keeps
					// purchasedCharaNameID_ at -1 and is sent as a normal roll.
					purchasedGachaID_ = tabButton_.getSelectGacha().ID;
					mode_.set( State.RollGacha );
				}
				break;
			case 1:
				topMenuHeader_.Enable = true;
				break;
			}
		}
		
		private void onClickCreditDialog( CHUDialog dialog, int selected ) {
			if( CHUContext.Instance.UIHeader.Timer.Counter <= -0.99f ) {
				return;
			}

			endDialog();
			setAllButtonEnable( true );

			switch( selected ) {
			// The click is replayed, so credit is checked again and the same dialog opens once
			// more if credit is still short.
			case 0:	// もう一回クリックしたとみなす
				onClickGacha( lastClickedButton_ );
				break;
			case 1:
				topMenuHeader_.Enable = true;
				break;
			}
		}

		/// <summary>
		/// Any tab change refreshes the booster data, buttons and banner, whether or not a dialog
		/// is open.
		/// </summary>
		private void onClickTab( MU3UIButton button ) {
			if( null != dialog_ ){}
			updateAll();
		}

		/// <summary>
		/// Ignored while a confirm dialog is open, during the exit animation, or when no gacha is
		/// selected.
		/// </summary>
		private void onClickCharaList( MU3UIButton button ) {
			if( null != dialog_ ) {
				return;
			}
			if( mode_.get() == (int) State.Out ) {
				return;
			}
			if( ! tabButton_.isExistGacha() || tabButton_.getSelectGacha() == null ) {
				return;
			}
			topMenuHeader_.Enable = false;
			mode_.set( State.CharaListDialog );
		}

		private void onClickBoostGachaButton( MU3UIButton button ) {
			if( ! checkAndPreparePushGachaBtn() ) {
				return;
			}
			
			// The boost roll is priced at a flat 1 credit; the purchase continues through
			// onPurchaseCardCallBack from the boost dialog.
			costCredit_ = 1;
			mode_.set( State.BoostSelectDialog );
		}
	}

}
