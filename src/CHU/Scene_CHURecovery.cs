/*
 * Runs recovery printing as a state machine that walks through the user's recovery print list one
 * card at a time. After a recovery info dialog, each card is offered for printing. OK waits for
 * the print queue to accept, sends the print request and waits for it to finish, while declining
 * sends a print cancel packet instead. Both paths end in goNextCard, which advances procCardIndex_
 * and asks about the next card. A missing card, a full print queue, a timeout or a network error
 * leads to End, which loads the end scene additively and then unloads this one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CardMaker;
using CardMaker.Common;
using CanvasLayer = CardMaker.Common.CommonStatic.CanvasLayer;
using Sound = CardMaker.Common.Sound;

namespace CardMaker.CHU
{
	public class Scene_CHURecovery : MonoBehaviour
	{
		#region UI

		[SerializeField]
		Canvas canvas_ = null;

		[SerializeField]
		GameObject prefabPrintReqCtrl_ = null;

		#endregion

		#region State

		/// <summary>
		/// States mostly run in declaration order; AskPrint through PrintFinishInfo or NotPrintWait
		/// repeats once per card.
		/// </summary>
		enum State
		{
			In,						//!< 開始.
			RecoveryInfo,			//!< 回収情報.
			AskPrint,				//!< 印刷確認.
			WaitAcceptable,			//!< 印刷待機
			DoPrintWait,			//!< 印刷中.
			PrintFinishInfo,		//!< 印刷終了待ち.
			NotPrintWait,			//!< ネット処理中.
			End,					//!< 終了.
			GameEnd,				//!< リカバリーの途中でのゲーム終了(有効カード数が足りないなど)
			SendError,				//!< 送信エラー
		}

		#endregion

		//------------------------------------------.

		// State管理クラス.
		Mode<Scene_CHURecovery, State> mode_;

		// リカバリー印刷情報.
		CHURecoveryPrintInfo	recoveryPrintInfo_;

		// 現在処理しているカード番号.
		int					procCardIndex_ = 0;

		// 印刷指示送信制御.
		CHUPrintReqCtrl		printReqCtrl_;

		// ネット通信(nullじゃないと同期処理).
		Packet				packet_ = null;

		// 経過時間.
		float				time_ = 0.0f;

		// ダイアログ.
		CHUDialog			dialog_ = null;

		//------------------------------------------.

		const float		WaitEndTime = 0.5f;						// 終了待ち時間.

		//------------------------------------------.

		#region 基本処理

		/// <summary>
		/// 初期化.
		/// </summary>
		void Start()
		{
			mode_ = new Mode<Scene_CHURecovery, State>(this);
			mode_.set(State.In);

			CommonContext	commonContext = CommonContext.Instance;
			ContextUI		uiContext = commonContext.ContextUI;
			CHUContext		context = CHUContext.Instance;
			CHUUIHeader		header = context.UIHeader;
			CHUPrintQueue	PrintQueue = header.PrintQueue;

			canvas_.worldCamera = uiContext.MainCamera;

			header.DispGameOver	= false;
			header.ShowUserData	= false;
			header.ShowLogoFastHide = false;
			header.Timer.Pause	= true;
			header.Timer.State	= 0;
			header.Timer.OnTimeOut = null;
			// destroy removes this handler again in End_Init, so the print queue stops calling
			// back into this scene.
			PrintQueue.addOnNetworkError(onNetworkError);

			CHUUIFooter footer = context.UIFooter;
			footer.end();

			recoveryPrintInfo_ = CHUContext.Instance.User.RecoveryPrintInfo;

			// Index 0 is the first card of recoveryPrintInfo_; goNextCard is the only place that
			// advances it.
			procCardIndex_ = 0;

			// The print request controller is instantiated from the prefab under this object's
			// transform; DoPrintWait uses it for the actual request.
			GameObject go				= Utility.Instantiate(prefabPrintReqCtrl_, gameObject.transform, null);
			printReqCtrl_ = go.GetComponent<CHUPrintReqCtrl>();
		}
		
		/// <summary>
		/// 更新.
		/// </summary>
		void Update()
		{
			mode_.update();

			// The header timer state is refreshed only while a print is in progress.
			if( State.DoPrintWait == mode_.get())
			{
				CHUContext		context = CHUContext.Instance;
				context.updateTimerState();
			}
		}

		#endregion

		#region 関数

		/// <summary>
		/// UI有効無効.
		/// </summary>
		/// <param name="enable">Enable.</param>
		private void enableUI(bool enable)
		{
			// Unity's object truth test skips a dialog or button that is null or already
			// destroyed.
			if( dialog_)
			{
				if( dialog_.Button0)
				{
					dialog_.Button0.Enable = enable;
				}
				if( dialog_.Button1)
				{
					dialog_.Button1.Enable = enable;
				}
			}
		}

		/// <summary>
		/// 終了.
		/// </summary>
		private void destroy()
		{
			CHUContext		context = CHUContext.Instance;
			// Checked because the context can be null or destroyed; in that case nothing is
			// unhooked.
			if( context)
			{
				CHUUIHeader		header = context.UIHeader;
				CHUPrintQueue	PrintQueue = header.PrintQueue;
				timerReset();
				header.OnGameEnd = null;
				PrintQueue.removeOnNetworkError(onNetworkError);
			}
		}

		/// <summary>
		/// 次のカードへ.
		/// </summary>
		private void goNextCard()
		{
			if( null != dialog_)
			{
				// Delegates are cleared first so the closing dialog cannot invoke a handler again.
				dialog_.clearDelegate();
				dialog_.playOkClick();
			}
			endDialog();
			timerReset();
			// Advancing the index and re-entering AskPrint offers the next card; AskPrint_Init
			// moves to End when getCardByIndex returns null.
			procCardIndex_++;
			mode_.set( State.AskPrint);
		}

		/// <summary>
		/// Timerリセット.
		/// </summary>
		private void timerReset()
		{
			CHUUIHeader		header = CHUContext.Instance.UIHeader;
			header.Timer.Pause		= true;
			header.Timer.OnTimeOut	= null;
		}

		/// <summary>
		/// 現在処理しているカードの情報取得.
		/// </summary>
		/// <returns>カード情報</returns>
		private UserCardPrintState getCurrentProcCard()
		{
			return recoveryPrintInfo_.getCardByIndex( procCardIndex_);
		}

		private void endDialog()
		{
			if( null != dialog_)
			{
				dialog_.end(true);
				// Clearing the field makes repeated calls do nothing.
				dialog_ = null;
			}
		}

		/// <summary>
		/// ネットワークエラーダイアログ生成.
		/// </summary>
		private void toNetworkError()
		{
			endDialog();
			CHUContext		context = CHUContext.Instance;
			// The error dialog is created by the context, not stored in dialog_, and its button
			// leads to End through onClickNetError.
			context.createNetworkErrorDialog( onClickNetError);
			// エラーコードでエラー状態へ変更.
			mode_.set( State.SendError);
		}

		/// <summary>
		/// 終了ダイアログ　終了ボタン押下.
		/// </summary>
		/// <param name="dialog">Dialog.</param>
		/// <param name="result">Result.</param>
		private void onClickNetError(CHUDialog dialog, int result)
		{
			// Any button result ends the recovery.
			mode_.set( State.End);
		}

		#endregion

		#region State.In

		void In_Init()
		{

		}

		void In_Proc()
		{
			mode_.set( State.RecoveryInfo);
		}
		
		#endregion

		#region State.RecoveryInfo

		/// <summary>
		/// 回収情報.
		/// </summary>
		void RecoveryInfo_Init()
		{
			endDialog();
			dialog_ = CHUContext.createCHUDialog(CanvasLayer.Dialog);

			CHUUIHeader		header = CHUContext.Instance.UIHeader;
			header.Timer.Pause = true;
			header.Timer.State = 0;

			// The dialog gets its own timer ID and calls onFinishRecoveryPrintInfo when closed,
			// whatever the result.
			dialog_.initializeRecoveryPrintInfo(onFinishRecoveryPrintInfo, CHU.DB.TimerIDEnum.getValue( CHU.DB.TimerID.RecoveryPrintInfo), 3);
		}

		void RecoveryInfo_Proc()
		{
		}

		void onFinishRecoveryPrintInfo(CHUDialog dialog, int result)
		{
			enableUI(false);
			endDialog();
			timerReset();

			mode_.set( State.AskPrint);
		}
		
		#endregion

		#region State.AskPrint

		/// <summary>
		/// 印刷接触.
		/// </summary>
		void AskPrint_Init()
		{
			UserCardPrintState cardInfo = getCurrentProcCard();
			// No card at the current index, or a print queue already at its reserve limit, ends
			// recovery without asking.
			if ( (null == cardInfo) ||
				 (CHUContext.Instance.UIHeader.PrintQueue.IsMaxReserved))
			{
				mode_.set( State.End);
				return;
			}

			CHUContext		context = CHUContext.Instance;
			CHUUIHeader		header = context.UIHeader;

			endDialog();
			dialog_ = CHUContext.createCHUDialog(CanvasLayer.Dialog);

			// If this timer runs out, onTimeOutAskPrint ends the whole recovery, not just the
			// current card.
			header.Timer.start( CHU.DB.TimerIDEnum.getValue( CHU.DB.TimerID.RecoveryPrintAsk), onTimeOutAskPrint, false, false, false);

			dialog_.initializeCardPrintRecovery( cardInfo.cardId, false, onFinishAskPrintDialog, -1, 3);
		}

		/// <summary>
		/// Only closes the dialog; the state is left as it is.
		/// </summary>
		private void onNetworkError() 
		{			
			endDialog();
		}

		void AskPrint_Proc()
		{
		}

		/// <summary>
		/// 印刷確認ダイアログ　OKボタン/NGボタンオシタ.
		/// </summary>
		/// <param name="dialog">Dialog.</param>
		/// <param name="result">Result.</param>
		void onFinishAskPrintDialog(CHUDialog dialog, int result)
		{
			// OK.
			if ( 0 == result)
			{
				// Result 0 is OK; play is started before the state waits for the print queue to
				// accept.
				CHUContext.Instance.startPlay();

				enableUI(false);
				endDialog();
				timerReset();
				
				mode_.set( State.WaitAcceptable);
			}
			// NG.
			else
			{
				endDialog();
				dialog_ = CHUContext.createCHUDialog(CanvasLayer.Dialog);

				// Declining does not reset the timer, so the ask timeout still applies while this
				// confirmation is shown.
				dialog_.initializeNoCardPrintForRecovery( onFinishAskNoPrint);
			}
		}

		/// <summary>
		/// 印刷しないダイアログ　OKボタン/NGボタンオシタ.
		/// </summary>
		/// <param name="dialog">Dialog.</param>
		/// <param name="result">Result.</param>
		void onFinishAskNoPrint(CHUDialog dialog, int result)
		{
			// OK.
			if ( 0 == result)
			{
				enableUI(false);
				endDialog();
				timerReset();

				CHUContext.Instance.startPlay();

				// One eco bonus is logged for each card the user chooses not to print.
				CHUContext.Instance.User.logEcoBonus( 1);
				mode_.set( State.NotPrintWait);
			}
			// NG.
			else
			{
				CHUUIHeader		header = CHUContext.Instance.UIHeader;
				// The ask-print timeout handler is set again and the same card is offered anew,
				// since the index is unchanged.
				header.Timer.OnTimeOut = onTimeOutAskPrint;

				endDialog();

				// データ抜けだとヌルが返ってくるので念の為.
				UserCardPrintState cardInfo = getCurrentProcCard();
				if ( null == cardInfo)
				{
					mode_.set( State.End);
					return;
				}

				dialog_ = CHUContext.createCHUDialog(CanvasLayer.Dialog);
				dialog_.initializeCardPrintRecovery( cardInfo.cardId, false, onFinishAskPrintDialog, -1, 3);
			}
		}

		private void onTimeOutAskPrint(CommonTimer timer)
		{
			enableUI(false);
			endDialog();
			timerReset();

			mode_.set( State.End);
		}

		#endregion

		#region State.WaitAcceptable

		/// <summary>
		/// WaitAcceptable.
		/// </summary>
		void WaitAcceptable_Init()
		{

		}

		/// <summary>
		/// Keeps waiting in this state until the print queue reports Acceptable.
		/// </summary>
		void WaitAcceptable_Proc()
		{
			CHUContext		context = CHUContext.Instance;
			CHUUIHeader		header = context.UIHeader;
			CHUPrintQueue	PrintQueue = header.PrintQueue;
			// 印刷許可.
			if( PrintQueue.Acceptable)
			{
				mode_.set( State.DoPrintWait);
				return;
			}
		}

		#endregion

		#region State.DoPrintWait

		/// <summary>
		/// 印刷recovery.
		/// </summary>
		void DoPrintWait_Init()
		{
			enableUI(false);
			timerReset();

			// A null card ends recovery; otherwise the card is marked as printed before the print
			// request is started.
			UserCardPrintState cardInfo = getCurrentProcCard();
			if( null == cardInfo)
			{
				mode_.set( State.End);
				return;
			}

			// 印刷済み保存.
			CHUContext.Instance.User.AddHasPrintedCard( cardInfo.cardId);

			// PrintReq.
			printReqCtrl_.StartPrintReqAsRecovery(cardInfo);

			// Dialog.
			endDialog();
			dialog_ = CHUContext.createCHUDialog(CanvasLayer.Dialog);
			// This dialog stays open through PrintFinishInfo, whose Init enables its OK button
			// instead of creating a new dialog.
			dialog_.initializeRecoveryPrintWait(null, 3);
			Sound.SoundManager sm = ContextBase<CommonContext>.Instance.SoundManager;

			sm.play(Sound.SoundManager.Project.CHU, (int)Sound.SoundManager.CHUCueSheetIndex.P_2_StartPrint, 1.0f, false, Sound.Priority.SE);
		}
		
		void DoPrintWait_Proc()
		{
			// Errors are checked before the completion wait so a failed request does not stay
			// stuck in the waiting branch.
			if( printReqCtrl_.IsErrorOccur())
			{
				toNetworkError();
				return;
			}

			// 印刷中.
			if( printReqCtrl_.IsWaitPrintComplete())
			{
				return;
			}

			CHUContext		context = CHUContext.Instance;
			CHUUIHeader		header = context.UIHeader;

			// 次へ.
			mode_.set( State.PrintFinishInfo);
			// Timer state is reset after the switch to PrintFinishInfo is requested.
			header.Timer.State = 0;
		}
		
		#endregion

		#region State.PrintFinishInfo

		/// <summary>
		/// PrintFinishInfo.
		/// </summary>
		void PrintFinishInfo_Init()
		{
			CommonTimer timer = CHUContext.Instance.UIHeader.Timer;
			timer.Pause		= true;
			timer.State		= 0;
			timer.OnTimeOut	= null;

			// Relies on dialog_ still being the wait dialog from DoPrintWait_Init; pressing OK
			// calls goNextCard.
			dialog_.recoveryPrintInfo_enableOK( onFinishPrintWait, CHU.DB.TimerIDEnum.getValue( CHU.DB.TimerID.RecoveryPrintFinish));
		}
		
		void PrintFinishInfo_Proc()
		{

		}

		void onFinishPrintWait(CHUDialog dialog, int result)
		{
			goNextCard();
		}

		#endregion

		#region State.NotPrintWait

		/// <summary>
		/// Not print.
		/// </summary>
		void NotPrintWait_Init()
		{
			// An empty entry is pushed to the print queue first, even when the card turns out to
			// be null.
			CHUContext.Instance.PrintQueue.pushEmpty();

			UserCardPrintState cardInfo = getCurrentProcCard();
			if( null == cardInfo)
			{
				mode_.set( State.End);
				return;
			}

			// The cancel packet uses the card's order id; NotPrintWait_Proc drives it to Done or
			// Error.
			packet_ = new PacketUpsertUserPrintCancel( cardInfo.orderId);
		}

		void NotPrintWait_Proc()
		{
			// Any other packet state falls through, and the packet is polled again next time.
			switch( packet_.proc())
			{
				case PacketBase.State.Done:
				{
					packet_ = null;
					goNextCard();
				}
				break;

				case PacketBase.State.Error:
				{
					packet_ = null;
					// エラーコードでエラー状態へ変更.
					toNetworkError();
				}
				break;
			}
		}

		#endregion

		#region State.End

		/// <summary>
		/// 終了.
		/// </summary>
		void End_Init()
		{
			// Unhooks the network error handler and pauses the timer before the end scene loads.
			destroy();

			ContextBase<CommonContext>.Instance.loadScene( Scenes.Scene.CHUEnd, LoadSceneMode.Additive, onLoadGameEnd);
		}
		
		void End_Proc()
		{

		}

		void onLoadGameEnd( int state, Intent intent, AsyncOperation async)
		{
			switch( state)
			{
			// On a load error the state stays at End and nothing further happens.
			case (int)SceneLoader.ResultCode.Error:
				// エラー
				break;

			case (int)SceneLoader.ResultCode.Ok:
				mode_.set( State.GameEnd);
				break;
			}
		}
		
		#endregion

		#region State.GameEnd

		/// <summary>
		/// 開始.
		/// </summary>
		void GameEnd_Init()
		{
			time_ = 0.0f;
		}
		
		void GameEnd_Proc()
		{
			time_ += Time.deltaTime;

			// Once 0.5 seconds have passed since GameEnd began, this scene is unloaded.
			if(  WaitEndTime <= time_)
			{
				ContextBase<CommonContext>.Instance.unloadScene(Scenes.Scene.CHURecovery);
			}
		}
		
		#endregion

		#region State.SendError

		/// <summary>
		/// ネットワークダイアログ.
		/// </summary>
		void SendError_Init()
		{

		}
		
		void SendError_Proc()
		{

		}
		
		#endregion
	}
}
