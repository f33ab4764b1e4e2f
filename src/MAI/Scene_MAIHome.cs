/*
 * Runs the home scene as a state machine in mode_. The states step through the intro, top page,
 * pass-type and character selection, purchase confirmation, print request, printing, purchase
 * upload, and finally loading the end scene. Each frame, Update first advances the shared event
 * manager, then execEvent routes the current event according to state, then mode_ runs the active
 * state's handler. The sub-pages and header report presses only through playEventMng_, which Start
 * passes to them. Timeout, network error and completed purchase are raised as eternal events; the
 * first one seen sets isEndNoBack_, after which only the end-game dialog's answer is handled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CardMaker.Common;
using CardMaker.MAI.DB;
using Scene = CardMaker.Common.Scenes.Scene;

namespace CardMaker.MAI {
	// Homeシーン
	public class Scene_MAIHome : MonoBehaviour {

		/// <summary>
		/// Values posted into playEventMng_ by sub-pages, the header and dialog callbacks; some
		/// carry an int sub-parameter such as a dialog button index or a selected item.
		/// </summary>
		public enum Event {
			None = 0,

			// 印刷が完了した
			CompleteBuyPrint,

			// タイムアウト
			Timeout,

			// ネットワークエラー
			NetworkError,

			// ゲーム終了ボタンを押した
			PushGameEnd,
			// 同ダイアログで選択した
			PushGameEndDialog,

			// 券選択に戻る
			PushGoBackToTop,

			// キャラ選択に戻る
			PushGoBackToType,

			// 券を購入する
			PushSelectPassMode,
			// キャラ選択へ進む
			PushSelectChara,
			// カード購入ボタンを押下
			PushBuyCard,
			// カードを押した
			DoubleClickCard,
			// カードを押し続けている
			HoldCard,
			// 購入最終ダイアログのボタンを押した
			PushBuyFinalDialog,
			// カードを触れた
			TouchCard,

			// 売っているものリストをスクロールしている
			ScrollSellingList,
		}
		/// <summary>
		/// Purchase path: In, SubModeTop, SubModeSelectPassType, SubModeSelectPassChara,
		/// AskBuyCard, ConnectUpsertUserPrint, Printing, then ConnectUpsertBuyCard or
		/// InfoRecoveryPrint, AfterPrintCard, GoGameEndScene, WaitGameEndScene.
		/// </summary>
		private enum State {
			In=0,

			// TOPページから券選択へ遷移中
			GoingToSelectTypeFromTop,

			// 券選択からTOPページへ遷移中
			GoingToTopPageFromSelectType,

			// 券選択からキャラ選択へ
			GoingToSelectCharaFromSelectType,

			// キャラ選択から券選択へ
			GoingToSelectPassFromSelectChara,

			// TOPページ
			SubModeTop,

			// 券選択
			SubModeSelectPassType,

			// キャラ選択
			SubModeSelectPassChara,

			// 購入するか聞く
			AskBuyCard,
			
			// 印刷前サーバへ問い合わせる
			ConnectUpsertUserPrint,
			
			// 印刷中
			Printing,

			// 印刷したものの問い合わせ
			ConnectUpsertBuyCard,

			// 印刷情報の回復ダイアログを表示している
			InfoRecoveryPrint,
			
			// カードを引いた後
			AfterPrintCard,

			// ゲーム終了へ移行中
			GoGameEndScene,

			// 終了アニメーションの完了待ち
			WaitGameEndScene,
			
			// 何もできない状態
			Nop,
		}

		// キャンバス背景
		[SerializeField] private Canvas canvasBG_;
		// 背景アニメーション用
		[SerializeField] private Animator animBackground_;
		
		// キャンバス
		[SerializeField] private Canvas  canvas_;

		// TOPページ部分
		[SerializeField] private MAIHome_TopPage partTopPage_;

		// 券選択ページパート
		[SerializeField] private MAIHome_SelectPass partSelectPass_;

		// ヘッダーパート
		[SerializeField] private MAIHome_Header partHeader_;

		// チップスダイアログのプレハブ
		[SerializeField] private GameObject prefabTips_;
		// 印刷をコントロールするオブジェクトのプレハブ
		[SerializeField] private GameObject prefabPrintReqCtrl_;

		// モード
		private Mode<Scene_MAIHome,State> mode_ = null;

		// イベント処理ドライバー
		private MAIPlayEventMng<Event> playEventMng_;

		// ダイアログ
		private MAIDialog dialog_ = null;
		// チップスダイアログ
		private MAIUITipsDialog tipsDialog_ = null;

		// どこでも使える時間変数
		private float	 time_ = 0.0f;

		// このフラグが立っていたらユーザー情報を更新できたと考えてよい
		private bool	 isUpsertUserPrintSuccessOnce_ = false;
		
		// このフラグが立った後は返ってこない(ゲーム終了を意味する)
		private bool	 isEndNoBack_ = false;
		
		/// <summary>
		/// Non-null only while ConnectUpsertBuyCard is polling it; cleared on both Done and Error.
		/// </summary>
		private Packet packet_ = null;
		/// <summary>
		/// Instantiated from its prefab in Start; supplies the print request, its error state, the
		/// serial id and the mask texture used by later states.
		/// </summary>
		private MAIPrintReqCtrl printReqCtrl_;
		
		// Functions
		private void Start() {
			MAIContext ctx = MAIContext.Instance;
			GameObject obj = null;
			
			mode_ = new Mode<Scene_MAIHome,State>(this);

			dialog_ = null;
			tipsDialog_ = null;
			time_ = 0.0f;

			isUpsertUserPrintSuccessOnce_ = false;
			isEndNoBack_ = false;

			packet_ = null;
			
			// カメラの結びつけ
			MAIContext.initCamera( new Canvas[] { canvas_, canvasBG_ } );
			
			MAIUIHeader h = ctx.UIHeader;
			h.DispGameOver = false;
			h.OnGameEnd = onClickGameEnd;
			h.ShowUserData = true;
			h.ShowLogo = true;
			// On expiry the Home timer calls onTimeout, which pauses it and raises the eternal
			// Timeout event.
			h.Timer.start( TimerIDEnum.getValue(TimerID.Home), onTimeout, true, true, false );

			obj = Instantiate(prefabPrintReqCtrl_);
			printReqCtrl_ = obj.GetComponent<MAIPrintReqCtrl>();
			
			playEventMng_ = new MAIPlayEventMng<Event>();

			// 各パートに結びつける
			partTopPage_		.setPlayEventMng( playEventMng_ );
			partSelectPass_	.setPlayEventMng( playEventMng_ );
			partHeader_			.setPlayEventMng( playEventMng_ );
		}

		/// <summary>
		/// Detaches the header callbacks, pauses the timer and removes the print-queue handler so
		/// nothing calls back into this scene once it heads to the end scene; called from
		/// GoGameEndScene_Init.
		/// </summary>
		private void destroy() {
			MAIUIHeader h = MAIContext.Instance.UIHeader;
				h.OnGameEnd = null;
				h.EnableGameOver = false;
 				h.Timer.Pause = true;
				h.Timer.OnTimeOut = null;
			MAIContext.Instance.PrintQueue.removeOnNetworkError( endAllDialog );
		}

		// すべてのダイアログを強制的に閉じる
		private void endAllDialog() {
			partSelectPass_.endAllDialog();
			// Clearing the reference makes isOpenDialog return false, so event routing resumes.
			if( dialog_ != null ) { dialog_.end(true); dialog_=null; }
			if( tipsDialog_ != null ) { tipsDialog_.close(); tipsDialog_=null; }
		}
		
		// 開いているダイアログがあるかどうか
		private bool isOpenDialog() { return dialog_ != null && !dialog_.IsEnd; }

		// 他の処理を解禁する
		private void toSomeProc() {
			// Called once the intro finishes; clears the loading flag and unpauses the timer that
			// Start left running.
			ContextBase<CommonContext>.Instance.ContextUI.Loading = false;
			
			// タイマー処理の解禁
			MAIUIHeader h = MAIContext.Instance.UIHeader;
				h.Timer.Pause = false;
		}
		
		// ネットワークエラーへ移行する
		private void toNetworkError() {
			// Raised as an eternal event so that execEvent picks it up through isEternalEventDone
			// and starts beginNetworkErrorSequence.
			playEventMng_.eternalEventReq( Scene_MAIHome.Event.NetworkError );
		}
		
		/// <summary>
		/// dir &lt; 0 puts the top page at x=0 and the pass page at x=1100; dir &gt;= 0 puts the
		/// top page at x=-1100 and the pass page at x=0.
		/// </summary>
		private void setPosSubPage(int dir) {
			float px = 1100.0f;
			float	posTop	= dir<0 ? 0.0f:-px;
			float	posBuy	= dir<0 ? px:0.0f;
			Vector3 pos = partTopPage_.transform.localPosition;
					pos.x = posTop; partTopPage_.transform.localPosition = pos;
			pos = partSelectPass_.transform.localPosition;
				pos.x = posBuy; partSelectPass_.transform.localPosition = pos;
		}
		
		// 更新
		private void Update() {
			// The event manager is advanced first so execEvent sees this frame's event before
			// mode_ runs the state handlers.
			playEventMng_.updateEventFrame();

			execEvent();

			mode_.update();
		}
		
		// 前処理
		private void execEvent() {
			// ゲーム終了が発動した場合
			// 問い合わせはできない
			if( !isEndNoBack_ ) {
				// Checked in priority order (purchase done, timeout, network error); only one
				// sequence starts, and the latch blocks the others from ever starting.
				if( playEventMng_.isEternalEventDone( Event.CompleteBuyPrint ) ) {
					isEndNoBack_ = true;
					// カードを購入した後
					beginAfterBuyPrintSequence();
					
				} else if( playEventMng_.isEternalEventDone( Event.Timeout ) ) {
					isEndNoBack_ = true;
					// 閉じてしまう
					partSelectPass_.endAllDialog();
					// タイムアウト
					beginTimeoutSequence();
					
				} else if( playEventMng_.isEternalEventDone( Event.NetworkError ) ) {
					isEndNoBack_ = true;
					// ネットワークエラー
					beginNetworkErrorSequence();
				}
			}
			// Once latched, only the end-game dialog's answer is processed, in any state, so the
			// timeout dialog can still reach clickEndGameDialog.
			if( isEndNoBack_ ) {
				switch( playEventMng_.getCurEvent() ) {
				case Event.PushGameEndDialog:	clickEndGameDialog( playEventMng_.getCurEventSubParam() ); break;
				default: break;
				}
			} else { // 通常状態
				// タイマーのカウンターが無効な場合は処理しない
				if( MAIContext.Instance.UIHeader.Timer.Counter <= -0.99f ) return;
				
				// ゲーム終了ダイアログの結果を処理する
				bool isDone = false;
				// The end-game dialog answer is handled only in the three interactive sub-modes;
				// isDone stops the rest of the routing.
				switch( (State)mode_.get() ) {
				case State.SubModeTop: case State.SubModeSelectPassType: case State.SubModeSelectPassChara:
					switch( playEventMng_.getCurEvent() ) {
					case Event.PushGameEndDialog:	isDone=true; clickEndGameDialog( playEventMng_.getCurEventSubParam() ); break;
					default: break;
					}
					break;
				default:
					break;
				}
				if( isDone ) return;
				
				// ダイアログが開いている場合は何もしない
				if( isOpenDialog() ) {
					switch( (State)mode_.get() ) {
					default: break;
					}
				} else {
					switch( (State)mode_.get() ) {
					case State.SubModeTop:
						// The canProc gate drops events that arrive while the page is still
						// animating in or out.
						if( partTopPage_	.canProc() ) {
							switch( playEventMng_.getCurEvent() ) {
							case Event.PushSelectPassMode:mode_.set(State.GoingToSelectTypeFromTop); break;
							case Event.PushGameEnd:
								beginGameEndSequence();
								break;
							default:								partTopPage_	.execEvent();break;
							}
						}
						break;
						
						
					case State.SubModeSelectPassType:
						if( partSelectPass_	.canProc() ) {
							switch( playEventMng_.getCurEvent() ) {
							case Event.PushGoBackToTop:		mode_.set(State.GoingToTopPageFromSelectType); break;
							case Event.PushGameEnd:	beginGameEndSequence();break;
							
							// Both events store the sub-parameter as the chosen pass type and move
							// to character select; only a double-click plays the click sound.
							case Event.DoubleClickCard:
								partSelectPass_.PlayClick();
								partSelectPass_.saveBuyTypeInfo( playEventMng_.getCurEventSubParam() );
								mode_.set(State.GoingToSelectCharaFromSelectType); break;
							
							case Event.PushSelectChara:
								partSelectPass_.saveBuyTypeInfo( playEventMng_.getCurEventSubParam() );
								mode_.set(State.GoingToSelectCharaFromSelectType); break;

							default:								partSelectPass_.execEvent(); break;
							}
						}
						
						break;
						
						
					case State.SubModeSelectPassChara:
						if( partSelectPass_	.canProc() ) {
							switch( playEventMng_.getCurEvent() ) {
							case Event.PushGoBackToType:		mode_.set(State.GoingToSelectPassFromSelectChara); break;
							case Event.PushGameEnd:	beginGameEndSequence();break;
							
							// 購入の問い合わせを行う
							case Event.PushBuyCard:
								// The chosen card is passed along first, then AskBuyCard_Init
								// opens the purchase dialog using it.
								partSelectPass_.beginAskBuyCard( playEventMng_.getCurEventSubParam() );
								mode_.set(State.AskBuyCard); break;
							
							default:								partSelectPass_.execEvent();break;
							}
						}
						
						break;
						
						
					// Reached only after the purchase dialog reports IsEnd, because an open dialog
					// blocks routing above.
					case State.AskBuyCard:
						switch( playEventMng_.getCurEvent() ) {
						case Event.PushBuyFinalDialog:	clickBuyCardDialog( playEventMng_.getCurEventSubParam() ); break;
						default: break;
						}
						break;
						
					case State.In:

					case State.GoingToSelectTypeFromTop: case State.GoingToTopPageFromSelectType:
					case State.GoingToSelectCharaFromSelectType: case State.GoingToSelectPassFromSelectChara:
					case State.ConnectUpsertUserPrint:
					case State.Printing: case State.ConnectUpsertBuyCard: case State.InfoRecoveryPrint:
					case State.AfterPrintCard: case State.GoGameEndScene: case State.WaitGameEndScene:
					case State.Nop: default:  break;
					}
				}
			}
		}

		// カードを購入した後のシーケンス
		private void beginAfterBuyPrintSequence() {
			// A finished purchase goes straight to the end scene.
			goGameEndScene();
		}

		// ゲームをタイムアウトにより終了する
		private void onTimeout( CommonTimer timer ) { timer.Pause = true; playEventMng_.eternalEventReq( Event.Timeout	); }
		private void beginTimeoutSequence() {
			MAIContext ctx = MAIContext.Instance;
			// The timer is restarted with the GameEnd id and no callback, so it cannot raise
			// another Timeout.
			ctx.UIHeader.playGameEndClick();
			ctx.UIHeader.Timer.start( TimerIDEnum.getValue(TimerID.GameEnd), null, false, false, false );

			dialog_ = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);
			// A dialog that reports IsEMoney or is still open is closed along with all others and
			// replaced before initialization.
			if( dialog_.IsEMoney || !dialog_.IsEnd ) {
				endAllDialog();
				dialog_ = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);
			}
			// The answer returns through onClickEndGameDialog as PushGameEndDialog and is handled
			// by the isEndNoBack_ branch.
			dialog_.initialize(
				TextID.EndGameTime, 1, onClickEndGameDialog, TimerIDEnum.getValue( TimerID.GameEnd ), 3, null
			);
		}
		
		// ネットワークエラー
		private void beginNetworkErrorSequence() {
			endAllDialog();
			// Nop has no routing, so only the error dialog's callback leads onward to the end
			// scene.
			mode_.set(State.Nop);
			MAIContext.Instance.createNetworkErrorDialog( onClickNetError );
		}
		private void onClickNetError( MAIDialog dialog, int selected ) {
			goGameEndScene();
		}
		
		// ゲーム終了
		private void onClickGameEnd() { playEventMng_.eventReq( Scene_MAIHome.Event.PushGameEnd ); }
		private void beginGameEndSequence() {
			endAllDialog();
			dialog_ = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);
			// The answer is posted as PushGameEndDialog and handled by execEvent in the current
			// sub-mode.
			dialog_.initialize( TextID.EndGame, 2, onClickEndGameDialog, 0.0f, 3, null );
		}
		private void onClickEndGameDialog( MAIDialog dialog, int selected ) {
			playEventMng_.eventReq( Scene_MAIHome.Event.PushGameEndDialog, selected );
		}
		/// <summary>
		/// 0 goes to the end scene; 1 or any other value leaves the state unchanged with the dialog
		/// closed.
		/// </summary>
		private void clickEndGameDialog( int selected ) {
			switch( selected ) {
			case 0:goGameEndScene();break;
			case 1:
				break;
			}
		}
		// プレイ時間終わりの画面へ戻る際の関数
		private void goGameEndScene() {
			mode_.set(State.GoGameEndScene);
		}

		// TOP ページ In
		private void In_Init() {
			animBackground_.SetTrigger( MAIStatic.AnimID_In );

			partHeader_.Init();
			MAIContext.Instance.UIFooter.start();

			// パスがあるかどうかを取得する
			bool gacha = partSelectPass_.existsSomePass();
			partTopPage_.setExistPass( gacha );
			partTopPage_.setBtnSelectPass( true );

			MAIContext.playSE( 13 );
		}
		private void In_Proc() {
			// The footer's intro finishing is what unlocks the timer and input and enters the top
			// page.
			if( MAIContext.Instance.UIFooter.isInEnd() ) {
				toSomeProc();
				mode_.set( State.SubModeTop );
			}
		}
		
		// ヘッダーを券の選択へ持って行かせる 移動はHeader側で管理
		private void GoingToSelectTypeFromTop_Init() {
			partHeader_.ToSelectTypeFromTop();
			// The header owns the movement; the top page only plays its out animation.
			partTopPage_.outReq();

			MAIContext.playSE( 3 );
		}
		private void GoingToSelectTypeFromTop_Proc() {
			// 待機状態
			if( !partHeader_.isMoveRightFromTop() ) mode_.set( State.SubModeSelectPassType );
		}
		
		
		// TopPageへの移行
		private void GoingToTopPageFromSelectType_Init() {
			partHeader_.ToTopPage();
			partSelectPass_.toTopOut();
		}
		private void GoingToTopPageFromSelectType_Proc() {
			// 待機状態
			if( !partHeader_.isMoveLeftFromType() ) mode_.set( State.SubModeTop );
		}
		
		
		// SelectTypeToSelectCharaへの移行
		private void GoingToSelectCharaFromSelectType_Init() {
			partHeader_.ToSelectCharaFromType();
			partSelectPass_.toSelectCharaOut();
		}
		private void GoingToSelectCharaFromSelectType_Proc() {
			// Both the header move and the pass page's out animation must finish.
			if( !partHeader_.isMovingRightFromType() && partSelectPass_.isFinishSelectModeOut() ) mode_.set( State.SubModeSelectPassChara );
		}
		
		// SelectCharaToSelectTypeへの移行
		private void GoingToSelectPassFromSelectChara_Init() {
			partHeader_.ToSelectTypeFromChara();
			partSelectPass_.toSelectTypeOut();
		}
		private void GoingToSelectPassFromSelectChara_Proc() {
			if( !partHeader_.isMovingLeftFromChara() && partSelectPass_.isFinishSelectModeOut() )
				mode_.set( State.SubModeSelectPassType );
		}


		// TOPページ
		private void SubModeTop_Init() {
			partTopPage_.inReq();
			// -1 brings the top page on screen and moves the pass page off to the right.
			setPosSubPage(-1);
		}
		private void SubModeTop_Proc() {}
		
		// 券選択
		private void SubModeSelectPassType_Init() {
			partSelectPass_.toSelectTypeIn();
			// 1 moves the top page off to the left and brings the pass page on screen.
			setPosSubPage(1);
		}
		private void SubModeSelectPassType_Proc() {}
		
		// キャラ選択
		private void SubModeSelectPassChara_Init() {
			partSelectPass_.toSelectChara();
		}
		private void SubModeSelectPassChara_Proc() {}
		
		private void AskBuyCard_Init() {
			beginCreditDialog();
		}
		private void AskBuyCard_Proc() {}
		/// <summary>
		/// Runs whenever AskBuyCard is left, whether buying or going back, so the buy button is
		/// deactivated in both cases.
		/// </summary>
		private void AskBuyCard_Term() {
			partSelectPass_.setActiveBtnBuyCard( false );
		}

		// クレジットが足りている状態での挙動
		private void beginCreditDialog() {
			dialog_ = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);

			dialog_.initializeBuyCardDialog(
				partSelectPass_.BuyCardId, partSelectPass_.BuyCharaId, onCreditEnough,
				partSelectPass_.getBuyCardCharaMaskSTexture(),
				onClickBuyCardDialog
			);
		}
		private void onCreditEnough( MAIDialog dialog, int selected ) { beginCreditDialog(); }
		// 購入ダイアログの各ボタンを押した際に呼ばれる
		private void onClickBuyCardDialog( MAIDialog dialog, int selected ) {
			playEventMng_.eventReq( Scene_MAIHome.Event.PushBuyFinalDialog, selected );
		}
		/// <summary>
		/// 0 buys and 1 returns to character select; any other value leaves AskBuyCard in place
		/// with the dialog closed.
		/// </summary>
		private void clickBuyCardDialog( int selected ){
			switch( selected ) {
			case 0:beginBuyCardProcess();break;
			case 1:mode_.set(State.SubModeSelectPassChara);break;
			default: break;
			}
		}
		
		// 実際にカードを買う状態へ移行する
		private void beginBuyCardProcess() {
			partSelectPass_.toWaitAfterBuyCard();
			mode_.set( State.ConnectUpsertUserPrint );
			MAIContext.Instance.UIHeader.Timer.State = 0;	// 通常の時間に戻す
			
			// ユーザーデータを更新する
			MAIUser user = MAIContext.Instance.User;
			// The card registered here is what ConnectUpsertBuyCard_Init later reads back with
			// getUserCard.
			user.updatePlayDate();
			
			// ユーザーデータにカードを登録する
			user.setUserCard( partSelectPass_.BuyCardId, partSelectPass_.BuyCharaIndex );
		}
		

		// ユーザーのデータを更新する
		private void ConnectUpsertUserPrint_Init() {
            // Reset so that credit consumption and startPlay run once per print request.
            isUpsertUserPrintSuccessOnce_ = false;

            UI_CMA_CardData_00.DispInfo dispInfo = new UI_CMA_CardData_00.DispInfo();
            dispInfo.setupWithCharaIndex(partSelectPass_.BuyCardId,
                partSelectPass_.BuyCharaIndex, MAIContext.Instance.User.Data);
            printReqCtrl_.StartPrintReqAsNormal(dispInfo);
        }
		private void ConnectUpsertUserPrint_Proc() {
			if( printReqCtrl_.IsErrorOccur() ) {
				// エラーが発生したらネットワークエラーへ
				toNetworkError();
				return;
			}
			
			// 印刷要求の送信が済んだ、またはユーザー情報の更新に成功した場合
			if( (!printReqCtrl_.IsWaitPrintSendQueue() || printReqCtrl_.IsUpsertUserPrintSuccess()) &&
				!isUpsertUserPrintSuccessOnce_
			) {
				isUpsertUserPrintSuccessOnce_ = true;
				 
				// クレジットを消費する
				MAIUser.consumeCredit( partSelectPass_.BuyPassType );
				// プレイを開始する
				MAIContext.Instance.startPlay();
			}
			
			// 印刷キューへの送信が完了した
			if( !printReqCtrl_.IsWaitPrintSendQueue() )
			{
				// 印刷開始の際のサウンドを鳴らす
				MAIContext.playSE( 5 );
				
				mode_.set( State.Printing );
			}
		}

		// 印刷待ちの間に表示するダイアログ
		private void Printing_Init() {
			// Clicking this dialog opens the tips dialog through createPrintWaitDialog.
			dialog_ = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);
			dialog_.initializePrintingWithCharaIndex(
				partSelectPass_.BuyCardId,
				partSelectPass_.BuyCharaIndex,
				onClickPrintingDialog,
				TimerIDEnum.getValue( TimerID.PrintReserved ), printReqCtrl_.getLastHoloMaskTextureRef(), 3
			);
		}
		private void onClickPrintingDialog( MAIDialog dialog, int selected ) {
			createPrintWaitDialog();
		}
		private void createPrintWaitDialog() {
			// endAllDialog is registered for print-queue network errors; AfterPrintCard_Init and
			// destroy remove it.
			MAIContext.Instance.PrintQueue.addOnNetworkError( endAllDialog );
			tipsDialog_ = Utility.Instantiate<MAIUITipsDialog>(prefabTips_,
				ContextBase<CommonContext>.Instance.ContextUI.getCanvas( CommonStatic.CanvasLayer.Dialog, true ).transform,
				null
			);
			tipsDialog_.create();
		}
		private void Printing_Proc() {
			// Once printing completes, a cancelled buy-card upsert goes to the recovery dialog
			// instead of uploading the purchase.
			if( ! printReqCtrl_.IsWaitPrintComplete() ) {
				MAIContext.Instance.UIHeader.Timer.State = 0;	// 通常の時間に戻す
				if( MAIContext.Instance.PrintQueue.isCancelUpsertBuyCard() ) mode_.set( State.InfoRecoveryPrint );
				else													 	 mode_.set( State.ConnectUpsertBuyCard );
			}
		}

		// 購入したカードと供に、DBを更新する
		private void ConnectUpsertBuyCard_Init() {
            MAIUser user = MAIContext.Instance.User;
            // Uses the card stored by beginBuyCardProcess and the serial id from the last print
            // request.
            packet_ = new PacketUpsertBuyCard(user, user.getUserCard(partSelectPass_.BuyCardId),
                printReqCtrl_.getLastSerialId());
        }
		
		private void ConnectUpsertBuyCard_Proc() {
			// Polled every frame; any state other than Done or Error keeps waiting.
			switch (packet_.proc()) {
			case PacketBase.State.Done:
				packet_ = null;
				MAIUser.writeCreditLog(partSelectPass_.BuyPassType);
				
				// Gives a 2.5 s pause in AfterPrintCard; the recovery path sets 0 instead, so
				// completion fires on its first frame.
				time_ = 2.5f;
				mode_.set(State.AfterPrintCard);
				break;
			
			case PacketBase.State.Error:
				packet_ = null;
				toNetworkError();
				break;
			
			default: break;
			}
		}


		// 印刷情報の回復ダイアログ
		private void InfoRecoveryPrint_Init() {
			dialog_ = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);
			dialog_.initializeInfoRecoveryPrint( onClickInfoRecoveryPrint,
				TimerIDEnum.getValue( TimerID.InfoRecoveryPrint ), 3
			);
		}
		private void InfoRecoveryPrint_Proc() {
		}
		private void onClickInfoRecoveryPrint( MAIDialog dialog, int result ) {
			time_ = 0.0f;
			mode_.set( State.AfterPrintCard );
		}

		// カードを引いた後
		private void AfterPrintCard_Init() {
			MAIContext.Instance.PrintQueue.removeOnNetworkError( endAllDialog );
		}
		private void AfterPrintCard_Proc() {
			// 待ち時間が経過したら購入完了を通知する
			time_ -= Time.deltaTime;
			if( time_ <= 0.0f ) {
				playEventMng_.eternalEventReq( Event.CompleteBuyPrint );
			}
		}

		// ゲームエンドシーンへ移行する
		private void GoGameEndScene_Init() {
			// Closes dialogs and detaches callbacks before the additive load, so the end scene's
			// load callback is the only route onward.
			endAllDialog();
			destroy();
			MAIContext.Instance.UIFooter.end();
			ContextBase<CommonContext>.Instance.loadScene( Scene.MAIEnd, LoadSceneMode.Additive, onLoadGameEnd );
		}
		private void GoGameEndScene_Proc() { }
		private void onLoadGameEnd( int state, Intent intent, AsyncOperation async ) {
			switch( state ) {
			// Only state 2 from the loader advances to the wait; other values are ignored.
			case 2: mode_.set( State.WaitGameEndScene ); break;
			}
		}
		
		// アウトアニメーションの完了を待って終了する
		private void WaitGameEndScene_Init() {
			partHeader_.End();
			partTopPage_.outReq();
			partSelectPass_.outReq();
			animBackground_.SetTrigger( MAIStatic.AnimID_Out );
			time_ = 0.0f;
		}
		private void WaitGameEndScene_Proc() {
			time_ += Time.deltaTime;
			// Unloads the home scene after 0.5 s, giving the out animations triggered in
			// WaitGameEndScene_Init time to play.
			if( 0.5f <= time_ ) ContextBase<CommonContext>.Instance.unloadScene( Scene.MAIHome );
		}
	}
}
