using UnityEngine;
using UnityEngine.SceneManagement;
using CardMaker.Common;
using CardMaker.MAI.DB;
using Scene = CardMaker.Common.Scenes.Scene;

namespace CardMaker.MAI
{
	/// <summary>
	/// Reprints the cards the server reports as not printed (MAIUser.RecoveryPrintInfo), one by one
	/// by index: tell the player, print the card again under its reserved order and serial, then
	/// register the purchase with UpsertBuyCard, until no card is left or the print queue is full.
	/// </summary>
	public class Scene_MAIRecovery : MonoBehaviour
	{
		#region UI

		[SerializeField]
		Canvas canvas_ = null;

		[SerializeField]
		GameObject prefabPrintReqCtrl_ = null;

		#endregion

		#region State

		/// <summary>
		/// Mode calls Name_Init and Name_Proc by name, so renaming a value also means renaming
		/// those methods.
		/// </summary>
		enum State
		{
			In,						//!< 開始.
			RecoveryInfo,			//!< 再印刷の案内.
			PrintReq,				//!< 印刷受付待ち.
			SendPrintReq,			//!< 印刷要求送信中.
			Printing,				//!< 印刷中.
			ConnectUpsertBuyCard,	//!< 購入の登録.
			InfoRecoveryPrint,		//!< 印刷できなかった案内.
			End,					//!< 終了.
			GameEnd,				//!< 終了シーンの読み込み後.
			SendError,				//!< 送信エラー.
		}

		#endregion

		//------------------------------------------.

		// State管理クラス.
		Mode<Scene_MAIRecovery, State> mode_;

		// リカバリー印刷情報.
		MAIRecoveryPrintInfo	recoveryPrintInfo_;

		// 現在処理しているカード番号.
		int					procCardIndex_ = 0;

		// 印刷指示送信制御.
		MAIPrintReqCtrl		printReqCtrl_;

		// ネット通信.
		Packet				packet_ = null;

		// 経過時間.
		float				time_ = 0.0f;

		// ダイアログ.
		MAIDialog			dialog_ = null;

		//------------------------------------------.

		const float		WaitEndTime = 0.5f;						// 終了待ち時間.

		//------------------------------------------.

		#region 基本処理

		/// <summary>
		/// 初期化.
		/// </summary>
		void Start()
		{
			mode_ = new Mode<Scene_MAIRecovery, State>(this);
			mode_.set(State.In);

			MAIContext		context = MAIContext.Instance;
			MAIUIHeader		header = context.UIHeader;

			MAIContext.initCamera(canvas_);

			header.DispGameOver	= false;
			header.ShowUserData	= true;
			header.ShowLogo		= true;
			header.Timer.Pause	= true;
			header.Timer.State	= 0;
			header.Timer.OnTimeOut = null;
			// Removed again in destroy, so the queue never calls into an unloaded scene.
			context.PrintQueue.addOnNetworkError(onNetworkError);

			recoveryPrintInfo_ = context.User.RecoveryPrintInfo;
			procCardIndex_ = 0;

			GameObject go = Instantiate(prefabPrintReqCtrl_);
			printReqCtrl_ = go.GetComponent<MAIPrintReqCtrl>();
		}

		/// <summary>
		/// 更新.
		/// </summary>
		void Update()
		{
			mode_.update();

			// The header timer state is only refreshed while a print is running.
			if ((int)State.Printing == mode_.get())
			{
				MAIContext.Instance.updateTimerState();
			}
		}

		#endregion

		#region 関数

		/// <summary>
		/// 終了.
		/// </summary>
		private void destroy()
		{
			MAIContext		context = MAIContext.Instance;
			if (context)
			{
				timerReset();
				context.UIHeader.OnGameEnd = null;
				context.PrintQueue.removeOnNetworkError(onNetworkError);
			}
		}

		/// <summary>
		/// 次のカードへ.
		/// </summary>
		private void goNextCard()
		{
			endDialog();
			timerReset();
			procCardIndex_++;
			mode_.set(State.PrintReq);
		}

		/// <summary>
		/// Timerリセット.
		/// </summary>
		private void timerReset()
		{
			MAIUIHeader		header = MAIContext.Instance.UIHeader;
			header.Timer.Pause		= true;
			header.Timer.OnTimeOut	= null;
		}

		/// <summary>
		/// 現在処理しているカードの情報取得.
		/// </summary>
		private MAIRecoveryCard getCurrentProcCard()
		{
			return recoveryPrintInfo_.getCardByIndex(procCardIndex_);
		}

		private void endDialog()
		{
			if (null != dialog_)
			{
				dialog_.end(true);
				dialog_ = null;
			}
		}

		/// <summary>
		/// ネットワークエラーダイアログ生成.
		/// </summary>
		private void toNetworkError()
		{
			endDialog();
			// The dialog's button moves the scene to End; no dialog is made when the print queue
			// has already shown one.
			MAIContext.Instance.createNetworkErrorDialog(onClickNetError);
			mode_.set(State.SendError);
		}

		private void onClickNetError(MAIDialog dialog, int result)
		{
			mode_.set(State.End);
		}

		private void onNetworkError()
		{
			endDialog();
		}

		#endregion

		#region State.In

		void In_Init()
		{
		}

		void In_Proc()
		{
			mode_.set(State.RecoveryInfo);
		}

		#endregion

		#region State.RecoveryInfo

		/// <summary>
		/// 再印刷の案内.
		/// </summary>
		void RecoveryInfo_Init()
		{
			endDialog();
			dialog_ = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);
			dialog_.initializeRecoveryPrintInfo(onFinishRecoveryPrintInfo, TimerIDEnum.getValue(TimerID.RecoveryPrintInfo), 3);
		}

		void RecoveryInfo_Proc()
		{
		}

		void onFinishRecoveryPrintInfo(MAIDialog dialog, int result)
		{
			dialog_ = null;
			mode_.set(State.PrintReq);
		}

		#endregion

		#region State.PrintReq

		/// <summary>
		/// Ends when the cards run out or the print queue is full.
		/// </summary>
		void PrintReq_Init()
		{
			if ((null == getCurrentProcCard()) || MAIContext.Instance.PrintQueue.IsMaxReserved)
			{
				mode_.set(State.End);
			}
		}

		/// <summary>
		/// Waits until the print queue accepts a job, then uses the recovery card as the user's
		/// card and asks for its print under the order already reserved on the server.
		/// </summary>
		void PrintReq_Proc()
		{
			MAIContext		context = MAIContext.Instance;
			if (!context.PrintQueue.Acceptable)
			{
				return;
			}

			MAIRecoveryCard cardInfo = getCurrentProcCard();
			context.startPlay();
			context.User.setUserCard(cardInfo);
			printReqCtrl_.StartPrintReqAsRecovery(cardInfo, context.User.Data);
			mode_.set(State.SendPrintReq);
		}

		#endregion

		#region State.SendPrintReq

		void SendPrintReq_Init()
		{
		}

		void SendPrintReq_Proc()
		{
			if (printReqCtrl_.IsErrorOccur())
			{
				toNetworkError();
				return;
			}

			// 印刷キューへの送信が完了した
			if (!printReqCtrl_.IsWaitPrintSendQueue())
			{
				MAIContext.playSE(5);
				mode_.set(State.Printing);
			}
		}

		#endregion

		#region State.Printing

		/// <summary>
		/// 印刷中のダイアログ.
		/// </summary>
		void Printing_Init()
		{
			endDialog();
			dialog_ = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);
			dialog_.initializePrintingWithUserCard(getCurrentProcCard().UserCard, onClickPrintingDialog,
				TimerIDEnum.getValue(TimerID.RecoveryPrintReserved), printReqCtrl_.getLastHoloMaskTextureRef(), 3);
		}

		void onClickPrintingDialog(MAIDialog dialog, int result)
		{
			dialog_ = null;
		}

		void Printing_Proc()
		{
			// Errors are checked before completion, so a failed request never reaches the
			// purchase.
			if (printReqCtrl_.IsErrorOccur())
			{
				toNetworkError();
				return;
			}

			if (printReqCtrl_.IsWaitPrintComplete())
			{
				return;
			}

			MAIContext.Instance.UIHeader.Timer.State = 0;
			// A print given up after a printer error is not registered as bought.
			if (MAIContext.Instance.PrintQueue.isCancelUpsertBuyCard())
			{
				mode_.set(State.InfoRecoveryPrint);
			}
			else
			{
				mode_.set(State.ConnectUpsertBuyCard);
			}
		}

		#endregion

		#region State.ConnectUpsertBuyCard

		/// <summary>
		/// 購入したカードと供に、DBを更新する.
		/// </summary>
		void ConnectUpsertBuyCard_Init()
		{
			MAIUser user = MAIContext.Instance.User;
			packet_ = new PacketUpsertBuyCard(user, user.getUserCard(getCurrentProcCard().CardType), printReqCtrl_.getLastSerialId());
		}

		void ConnectUpsertBuyCard_Proc()
		{
			switch (packet_.proc())
			{
				case PacketBase.State.Done:
					packet_ = null;
					// The credit was paid in the session that reserved the print; only the
					// accounting entry is written now that the purchase is complete.
					MAIUser.writeCreditLog(getCurrentProcCard().CardType);
					goNextCard();
					break;

				case PacketBase.State.Error:
					packet_ = null;
					toNetworkError();
					break;
			}
		}

		#endregion

		#region State.InfoRecoveryPrint

		void InfoRecoveryPrint_Init()
		{
			endDialog();
			dialog_ = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);
			dialog_.initializeInfoRecoveryPrint(onClickInfoRecoveryPrint, TimerIDEnum.getValue(TimerID.InfoRecoveryPrint), 3);
		}

		void InfoRecoveryPrint_Proc()
		{
		}

		void onClickInfoRecoveryPrint(MAIDialog dialog, int result)
		{
			dialog_ = null;
			mode_.set(State.End);
		}

		#endregion

		#region State.End

		/// <summary>
		/// 終了.
		/// </summary>
		void End_Init()
		{
			endDialog();
			destroy();

			ContextBase<CommonContext>.Instance.loadScene(Scene.MAIEnd, LoadSceneMode.Additive, onLoadGameEnd);
		}

		void End_Proc()
		{
		}

		void onLoadGameEnd(int state, Intent intent, AsyncOperation async)
		{
			switch (state)
			{
			// Only load state 2 moves on; any other callback state leaves the mode waiting.
			case 2: mode_.set(State.GameEnd); break;
			}
		}

		#endregion

		#region State.GameEnd

		void GameEnd_Init()
		{
			time_ = 0.0f;
		}

		void GameEnd_Proc()
		{
			// Unloads this scene WaitEndTime (0.5 s) after the end scene has loaded.
			time_ += Time.deltaTime;

			if (WaitEndTime <= time_)
			{
				ContextBase<CommonContext>.Instance.unloadScene(Scene.MAIRecovery);
			}
		}

		#endregion

		#region State.SendError

		void SendError_Init()
		{
		}

		void SendError_Proc()
		{
		}

		#endregion
	}
}
