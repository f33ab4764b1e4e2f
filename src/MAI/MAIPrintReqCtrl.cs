/*
 * Turns card display requests into printable images and hands them to MAIPrintQueue one request at
 * a time. Requests wait in a FIFO of ReqInfo snapshots, and the head is only peeked while it is
 * worked on. The state machine reserves the print on the server, or reuses recovery data, then
 * renders a holo mask and the card image. It pushes the finished MAIQuery into the print queue and
 * only then dequeues the head. A network error seen in the print queue moves it to Error, and the
 * Is... methods let callers tell whether work is pending or printing should still be awaited.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CardMaker.Common;

namespace CardMaker.MAI
{
	//! 印刷リクエストを制御する。動的にテクスチャを生成してUpsertUserPrintしてMAIのqueueに登録するまでまで
	public class MAIPrintReqCtrl : MonoBehaviour
	{
		//! 現在のフロー中は更新しない情報ブロック
		private class ReqInfo
		{
			/// <summary>
			/// A Clone of the caller's info for normal requests, or info rebuilt from the recovery
			/// card's user card.
			/// </summary>
			public UI_CMA_CardData_00.DispInfo	dispInfo;

			public MAIRecoveryCard				recoveryCard;
			/// <summary>
			/// Bit flags; FUpsertUserPrintDone is set once the server reservation, or its recovery
			/// equivalent, has finished.
			/// </summary>
			public uint							flag = 0;
			public const uint					FUpsertUserPrintDone = 0x01;
			public bool							isRecoverySeq = false;

			private ReqInfo()
			{
			}

			public ReqInfo(UI_CMA_CardData_00.DispInfo dispInfo_arg)
			{
				dispInfo = dispInfo_arg.Clone();
				recoveryCard = null;
				flag = 0;
				isRecoverySeq = false;
			}

			public ReqInfo(MAIRecoveryCard recoveryCard_arg, MAIUserData userData)
			{
				dispInfo = new UI_CMA_CardData_00.DispInfo();
				dispInfo.setupWithUserCard(recoveryCard_arg.UserCard, userData);
				recoveryCard = recoveryCard_arg;
				flag = 0;
				isRecoverySeq = true;
			}

			//!> リカバリーの場合は情報を含む. 通常は持たない
			public UserPrintDetail		RecoveryDetail { get {
				// Returns null for normal requests; Reserve_Proc reads it only when isRecoverySeq
				// is true.
				return (recoveryCard != null) ? recoveryCard.userPrintDetail : null;
			}}
		}

		private enum State : int
		{
			Idle,
			Reserve,
			HoloMaskRender,
			CardRender,
			Error,
		}

		[SerializeField] private GameObject				prefabCard_;
		[SerializeField] private GameObject				prefabHoloMask_;
		[SerializeField]
		private MAICardRenderer							cardRenderer_;
		[SerializeField] private RectTransform			transCardForRender_;
		
		private Mode<MAIPrintReqCtrl, State>			mode_;	
		private UI_CMA_CardData_00						cardForRender_;
		private MAIHoloMaskRender						holoMaskRender_;
		private MAIPrintQueue.MAIQuery					printQuery_;
		private Packet									packet_;
		private Texture2D								lastTextureHoloMask_;
		private string									serialId_; //!< シリアル
		// ダブルバッファの役割
		private Queue<ReqInfo> 							reqQueue_ = new Queue<ReqInfo>();

		public void			StartPrintReqAsNormal(UI_CMA_CardData_00.DispInfo dispInfo)
		{
			// Only enqueues; Idle_Proc picks the request up on a later frame.
			reqQueue_.Enqueue( new ReqInfo(dispInfo));
		}

		public void			StartPrintReqAsRecovery(MAIRecoveryCard recoveryCard, MAIUserData userData)
		{
			reqQueue_.Enqueue( new ReqInfo(recoveryCard, userData));
		}


		//!> Upsert中は、ユーザーへの更新はnot accept
		public bool			IsUpsertUserPrintSuccess()
		{
			// The head request stays queued until its query is pushed, so this is true from
			// reservation until the push to MAIPrintQueue.
			ReqInfo reqInfo = this.getCurrentPrintReq();
			if (reqInfo == null) {
				return false;
			}
			return ((reqInfo.flag & ReqInfo.FUpsertUserPrintDone) != 0);
		}

		public bool			IsWaitPrintSendQueue()
		{
			if (mode_.get() == (int)State.Error) {
				return false;
			}

			// Idle with an empty queue means nothing is left to send; every other non-error state
			// is still working.
			if (mode_.get() == (int)State.Idle) {
				if (!this.existPrintReq()) {
					return false;
				}
			}

			return true;
		}

		public bool			IsWaitPrintComplete()
		{
			if (mode_.get() == (int)State.Error) {
				return false;
			}

			CommonTimer timer = null;

			if (MAIContext.Instance != null && MAIContext.Instance.UIHeader != null) {
				timer = MAIContext.Instance.UIHeader.Timer;
			}

			if (mode_.get() == (int)State.Idle) {
				// With no pending request and every print ended, waiting continues only while the
				// header timer is paused, as MAIPrintQueue keeps it during a print run.
				if (!this.existPrintReq() && MAIContext.Instance.PrintQueue.IsPrintAllEnd) {
					// また印刷要求がくる可能性がある、ポーズしていなければ待たない
					if (timer == null || false == timer.Pause2) {
						return false;
					}
				}
			}

			return true;
		}

		public bool			IsErrorOccur()
		{
			// A network error in the print queue counts even before this machine has reached
			// Error.
			if (
					 MAIContext.Instance.PrintQueue.NetworkErrored
				|| mode_.get() == (int)State.Error
			) {
				return true;
			}

			return false;
		}

		public Texture2D		getLastHoloMaskTextureRef()
		{
			return lastTextureHoloMask_;
		}

		public string			getLastSerialId()
		{
			return serialId_;
		}


		// ---------- 別Queue ----------
		private bool		existPrintReq()
		{
			return (0 < reqQueue_.Count);
		}

		private ReqInfo		getCurrentPrintReq()
		{
			if (reqQueue_.Count <= 0) {
				return null;
			}
			return reqQueue_.Peek();
		}

		private void		goNextPrintReq()
		{
			if (reqQueue_.Count <= 0) {
				return;
			}
			reqQueue_.Dequeue();
		}

		//!> ネットワーク系のエラーを起こし、このステートマシーンは終了
		private void		toNetworkError()
		{
			// Error has empty handlers and nothing in this class sets another state from it.
			mode_.set( State.Error );
		}


		// ---------- メソッド ----------
		private void Start()
		{
			mode_ = new Mode<MAIPrintReqCtrl, State>(this);
			mode_.set(State.Idle);

			Utility.disableImageComponent(transCardForRender_);

			// One card object is created here and reused for every request.
			GameObject target = Utility.Instantiate2D(prefabCard_, transCardForRender_);
			cardForRender_ = target.GetComponent<UI_CMA_CardData_00>();

			GameObject holoObject = GameObject.Instantiate(prefabHoloMask_);
			holoMaskRender_ = holoObject.GetComponent<MAIHoloMaskRender>();

			lastTextureHoloMask_ = null;
			serialId_ = string.Empty;
		}

		private void	Update()
		{
			mode_.update();
		}

		private void	Idle_Init()
		{
		}

		private void	Idle_Proc()
		{
			// The request is peeked, not dequeued, so it stays current through every stage.
			ReqInfo reqInfo = this.getCurrentPrintReq();
			if (reqInfo != null) {
				prepareNext(reqInfo);
				mode_.set(State.Reserve);
			}
		}

		private void	prepareNext(ReqInfo reqInfo)
		{
			// Clears the previous request's mask texture and serial so stale values are not
			// reported.
			lastTextureHoloMask_ = null;
			serialId_ = string.Empty;
			cardForRender_.set(reqInfo.dispInfo);
			cardForRender_.CardMask = true;
		}

		private void	Reserve_Init()
		{
			MAIContext ctx = MAIContext.Instance;

			// 予約を受け付けない状態
			if (ctx.PrintQueue.NetworkErrored) {
				toNetworkError();
				return;
			}

			ReqInfo reqInfo = this.getCurrentPrintReq();
			if (reqInfo == null) {
				mode_.set(State.Idle);
				return;
			}

			printQuery_ = new MAIPrintQueue.MAIQuery();
			// The reservation number is the print queue's current NumReserved, the slot the later
			// push fills if no other push comes first.
			printQuery_.setup( reqInfo.dispInfo, ctx.PrintQueue.NumReserved, reqInfo.isRecoverySeq);
			cardForRender_.SerialID = printQuery_.SerialId;

			if (reqInfo.isRecoverySeq) {
				// Recovery requests send no packet; Reserve_Proc fills in the saved server reply
				// instead.
				packet_ = null;		// PacketUpsertUserPrintのリカバリー
			} else {
				packet_ = new PacketUpsertUserPrint(printQuery_);
			}
		}
		
		private void	Reserve_Proc()
		{
			bool isDone = false;
			ReqInfo reqInfo = this.getCurrentPrintReq();
			if (reqInfo != null && reqInfo.isRecoverySeq) {
				// リカバリーの場合は新規reserveが無いので、ここで復帰値を設定する
				PacketUpsertUserPrint.procAtReceived(printQuery_, reqInfo.RecoveryDetail.orderId, reqInfo.RecoveryDetail.serialId, reqInfo.RecoveryDetail.userCard.startDate, reqInfo.RecoveryDetail.userCard.endDate);
				isDone = true;
			} else {
				// While the packet is in progress, nothing happens and polling resumes next frame.
				switch(packet_.proc()) {
				case PacketBase.State.Done:
					packet_ = null;
					isDone = true;
					break;
				case PacketBase.State.Error:
					packet_ = null;
					toNetworkError();
					break;
				}
			}

			if (isDone) {
				// serial更新、endDate更新
				serialId_ = printQuery_.SerialId;
				cardForRender_.SerialID = printQuery_.SerialId;
				// The serial and end date come from the server reply, so the card is rendered with
				// them.
				cardForRender_.updateEndDate();

				if (reqInfo != null) {
					reqInfo.flag |= ReqInfo.FUpsertUserPrintDone;
				}

				mode_.set(State.HoloMaskRender);
			}
		}

		
		private void	HoloMaskRender_Init()
		{
			ReqInfo reqInfo = this.getCurrentPrintReq();
			if (reqInfo == null) {
				toNetworkError();
				return;
			}

			// The mask render starts for every request; the texture is attached to the print only
			// for holo cards.
			holoMaskRender_.startHoloRender( reqInfo.dispInfo, 0, onFinishHoloRender);
		}

		private void	HoloMaskRender_Proc()
		{
			if (MAIContext.Instance.PrintQueue.NetworkErrored) {
				toNetworkError();
			}
		}

		private void	onFinishHoloRender(Texture2D texture, int orderId)
		{
			lastTextureHoloMask_ = texture;

			// A null texture leaves the card without a mask, but rendering still continues.
			if (lastTextureHoloMask_ != null) {
				cardForRender_.setHoloMask(lastTextureHoloMask_);
			}
			mode_.set(State.CardRender);
		}
		

		private void	CardRender_Init()
		{
			cardRenderer_.render(cardForRender_, onFinishCardRender);
		}

		private void	CardRender_Proc()
		{
			if (MAIContext.Instance.PrintQueue.NetworkErrored) {
				toNetworkError();
			}
		}

		private void	onFinishCardRender(int width, int height, Color32[] image)
		{
			// On a network error the rendered image is discarded and the request stays at the head
			// of the queue.
			if (MAIContext.Instance.PrintQueue.NetworkErrored) {
				printQuery_ = null;
				toNetworkError();
				return;
			}

			MAIContext ctx = MAIContext.Instance;
			ReqInfo reqInfo = this.getCurrentPrintReq();
			if (reqInfo == null) {
				toNetworkError();
				return;
			}

			printQuery_.CmnQuery.copyTexture(image);
			if (reqInfo.dispInfo.isHolo()) {
				printQuery_.CmnQuery.copyTextureHolo(lastTextureHoloMask_);
			}
			// push ignores the query when the print queue is already full.
			ctx.PrintQueue.push(printQuery_);
			printQuery_ = null;

			MAIContext.unloadUnusedResources();
			// The request leaves the queue only after its query was handed over, so
			// IsUpsertUserPrintSuccess stays true until then.
			goNextPrintReq();
			mode_.set(State.Idle);
		}

		private void	Error_Init()
		{
		}

		private void	Error_Proc()
		{
		}

	}
}
