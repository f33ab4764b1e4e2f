/*
 * Drives the card printer as a per-frame state machine in which reservations fill a fixed array
 * and are printed one at a time. Ready pops the next reservation, Accept hands its PrintLib query
 * to the printer, and Print polls the result. PrintLog then reports the print to the server, and
 * Finish or Restore moves on to the next slot. Three counters share the array: NumReserved counts
 * filled slots, NumQueried counts slots already popped or cancelled, and NumPrinted counts
 * finished or dummy slots. Printer failures go through PrintErrorLog and PrintError to a dialog,
 * and network failures end in NetError after notifying listeners. While printing, the header timer
 * is paused and a time gauge fills; Wait releases the timer.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using CardMaker.Common;
using modUtility = CardMaker.Common.Utility;
using Future;

using CardMaker.MAI.MaiStudio;

namespace CardMaker.MAI
{
	// logQueue,networkErrorがあるのでここに
	public class MAIPrintQueue : MonoBehaviour
	{
		/// <summary>
		/// One reserved print: a private copy of the card display info plus the PrintLib query that
		/// carries the image and, later, the printer result.
		/// </summary>
		public class MAIQuery
		{
			private bool					isRecoverySeq_;
			private UI_CMA_CardData_00.DispInfo	cardDispInfo_;
			private DateTime				reservedTime_;
			private long					orderId_;
			private int						reserveNo_;
			private string					printDate_;
			private CardMaker.Common.PrintLib.PrintQuery printQuery_;

			public MAIQuery()
			{
				isRecoverySeq_ = false;
				cardDispInfo_ = null;
				reservedTime_ = DateTime.MinValue;
				orderId_ = 0L;
				reserveNo_ = 0;
				printDate_ = string.Empty;
				printQuery_ = null;
			}

			public bool			IsRecoverySeq	{ get { return isRecoverySeq_; } }
			/// <summary>
			/// CardId, CardType and IsHolo fall back to 0, None and false while no display info is
			/// held.
			/// </summary>
			public int			CardId			{ get {
					return (cardDispInfo_ != null) ? cardDispInfo_.getCardId() : 0;
				}}
			public MaiStudio.CardTypeName.Table CardType	{ get {
					return (cardDispInfo_ != null) ? cardDispInfo_.getType() : MaiStudio.CardTypeName.Table.None;
				} }
			public DateTime		ReservedTime	{ set { reservedTime_ = value; } }
			public long			OrderId			{ get { return orderId_; } set { orderId_ = value; } }
			public int			ReserveNo		{ get { return reserveNo_; } }
			public string		PrintDate		{ get { return printDate_; } set { printDate_ = value; } }
			/// <summary>
			/// The serial is stored on the held display info, so setting it is silently ignored
			/// while no info is held.
			/// </summary>
			public string		SerialId		{ get { return (cardDispInfo_ != null) ? cardDispInfo_.SerialId : string.Empty; } set { if (cardDispInfo_ != null) { cardDispInfo_.SerialId = value;} } }
			public bool			IsHolo			{ get {
					return (cardDispInfo_ != null) ? cardDispInfo_.isHolo() : false;
				}}
			public CardMaker.Common.PrintLib.PrintQuery CmnQuery { get { return printQuery_; } }

			/// <summary>
			/// Both public overloads pass a null PrintQuery, so setup_sub always builds a new query
			/// from the card's holo flag and keeps a Clone of the display info.
			/// </summary>
			public void	setup(UI_CMA_CardData_00.DispInfo dispInfo, int reserveNo)
			{
				setup_sub(null, dispInfo, reserveNo, false);
			}

			public void	setup(UI_CMA_CardData_00.DispInfo dispInfo, int reserveNo, bool isRecoverySeq)
			{
				setup_sub(null, dispInfo, reserveNo, isRecoverySeq);
			}

			/// <summary>
			/// The else branch keeps a given PrintQuery with no display info, which leaves CardId
			/// at 0 and SerialId empty.
			/// </summary>
			private void	setup_sub(CardMaker.Common.PrintLib.PrintQuery query, UI_CMA_CardData_00.DispInfo dispInfo, int reserveNo, bool isRecoverySeq)
			{
				isRecoverySeq_ = isRecoverySeq;
				if (query == null) {
					printQuery_ = makeNewQuery(dispInfo.isHolo());
					cardDispInfo_ = dispInfo.Clone();
				} else {
					printQuery_ = query;
					cardDispInfo_ = null;
				}
				// The reservation time is restamped on every setup call.
				reservedTime_ = NetPacketUtil.LocalNow;
				reserveNo_ = reserveNo;
			}

			private CardMaker.Common.PrintLib.PrintQuery makeNewQuery(bool isHolo)
			{
				// flagが無いので外見だけ
				bool isPresent = false;
				return new CardMaker.Common.PrintLib.PrintQuery(isHolo, isPresent);
			}

			// 枚数を反映する
			public void	updateEndDate()
			{
				// Does nothing for a query that holds no display info.
				if (cardDispInfo_ == null) {
					return;
				}
				cardDispInfo_.updateEndDate();
			}

			public bool hasSomeError()
			{
				// A Result of 0 is success; any other value counts as an error.
				return (CmnQuery.Result != (ushort)0);
			}


			public UserCard getPacketUserCard()
			{
				// Looks the card up in the current user's collection by CardId; returns null when
				// the user has no such card, as with CardId 0 when no info is held.
				MAIUser user = MAIContext.Instance.User;

				MAIUserCard userCard = user.getUserCard(this.CardId);
				if (userCard == null) {
					return null;
				}

				return userCard.getPacketUserCard();
			}


			//!> エラー状態をログ用のフォーマットで返す
			public string getPrintLogErrorLog()
			{
				int ret; int sub; string msg; string msgDetail;
				// The detail message is discarded; only the main code, sub code and short message
				// go into the log line.
				CardMaker.Common.PrintLib.convertToGameError(out ret, out sub, out msg, out msgDetail, this.CmnQuery.Result);
				return string.Format( "main:{0} sub:{1} msg:{2}", ret, sub, msg);
			}
		}

		//! 印刷のステート
		public enum State
		{
			Init,
			Ready,
			Accept,
			Print,
			PrintLog,
			Finish,
			/// <summary>
			/// Waits for the exit animation to finish, then releases the header timer and returns
			/// to Ready.
			/// </summary>
			Wait,
			PrintErrorLog, //!< エラー発生により、印刷ログ(エラー)処理中
			/// <summary>
			/// Shows the printer error dialog; its result decides between Restart and Restore.
			/// </summary>
			PrintError,
			Restart, //!< プリンタにトラブルが発生してからの再印刷
			/// <summary>
			/// Behaves like Finish but is entered after a failed print that will not be resumed.
			/// </summary>
			Restore,
			/// <summary>
			/// Entered from toNetworkError or from Ready_Proc; IsEndOnNetworkError reports it.
			/// </summary>
			NetError
		};

		[SerializeField] private Animator			animator_;
		/// <summary>
		/// Gauge segments that light up in order as printing time passes.
		/// </summary>
		[SerializeField] private GameObject[]		timeGauge_;
		/// <summary>
		/// Instantiated in Start as the first child of this object; its Animator drives the base
		/// animation alongside animator_.
		/// </summary>
		[SerializeField] private GameObject			prefabBase_;

		// 通常カードの印刷時間
		public const float	TotalTime_Normal	= 35.0f;
		// ホロカードの印刷時間
		public const float	TotalTime_Holo		= 55.0f;

		/// <summary>
		/// Holds the current State; Update advances it once per frame.
		/// </summary>
		private Mode<MAIPrintQueue, State>		mode_;

		/// <summary>
		/// The three counters index printQueries_: push fills slot NumReserved, pop advances
		/// NumQueried past the slot it takes, and finishing a print advances NumPrinted.
		/// </summary>
		private	int			numReserved_;
		private	int			numQueried_;
		private	int			numPrinted_;
		private UnityEvent	onStateChanged_		= new UnityEvent();
		private UnityEvent	onStateNetworkError_= new UnityEvent();
		/// <summary>
		/// Reservation slots in push order; a slot is nulled when popped, cancelled or used as a
		/// dummy.
		/// </summary>
		private MAIQuery[]	printQueries_;
		private MAIQuery	query_;
		/// <summary>
		/// Finished queries, stored at index NumPrinted when each print completes.
		/// </summary>
		private MAIQuery[]	printResult_;
		private Animator	animatorBase_;
		private Packet		packet_;
		private GameObject	printErrorDialog_;
		/// <summary>
		/// Set by PrintLib.addRequest and polled by Print_Proc until it is ready.
		/// </summary>
		private Future.Future<CardMaker.Common.PrintLib.IQuery> 	future_;
		private float		time_;
		private float		totalTime_;
		/// <summary>
		/// Set when the printer reports a failure and cleared only when the error dialog returns
		/// Success; while set, Acceptable is false.
		/// </summary>
		private bool		printErrored_;
		private bool		networkErrored_;
		private bool		isCancelUpsertBuyCard_;

		public void	addOnStateChanged(UnityAction call) {
			onStateChanged_.AddListener(call);
		}

		public void removeOnStateChanged(UnityAction call) {
			onStateChanged_.RemoveListener(call);
		}

		// 注意: コールバックをセットする前にエラーが発生していたら即実行
		public	void	addOnNetworkError(UnityAction call) {
			// If a network error has already happened, the new callback runs at once so late
			// subscribers still see it; it also stays registered for later invocations.
			onStateNetworkError_.AddListener(call);
			if (this.NetworkErrored) {
				call();
			}
		}

		public void removeOnNetworkError(UnityAction call) {
			onStateNetworkError_.RemoveListener(call);
		}

		public bool Acceptable {
			// New reservations are accepted only while a slot is free and neither a printer nor a
			// network error is pending.
			get { return (!IsMaxReserved && !PrintErrored && !NetworkErrored); }
		}

		public bool IsMaxReserved {
			// Example: with MaxPrints 3 and three pushes, 3 <= 3 makes this true and further
			// pushes are ignored.
			get { return (MAI.MAIStatic.Settings.MaxPrints <= NumReserved); }
		}

		public PrintLib PrintLib { get; set; }

		public int NumReserved
		{
			get { return numReserved_; }
			private set { numReserved_ = value; }
		}

		public int NumQueried {
			get { return numQueried_; }
			private set { numQueried_ = value; }
		}
		
		public int NumPrinted
		{
			get { return numPrinted_; }
			private set { numPrinted_ = value; }
		}

		public bool IsQueryAllReserved {
			get { return (NumReserved <= NumQueried); }
		}

		public bool IsPrintAllEnd {
			// pushEmpty raises NumPrinted together with NumReserved, so dummy slots never delay
			// this becoming true.
			get { return (NumReserved <= NumPrinted); }
		}

		public bool PrintErrored {
			get { return printErrored_; }
		}

		public bool NetworkErrored {
			get { return networkErrored_; }
			set { networkErrored_ = value; }
		}

		public bool IsEndOnNetworkError {
			// mode_.get returns the state as an int, so State.NetError is cast for the comparison.
			get { return ((int)State.NetError == mode_.get()); }
		}

		private void		updateCancelUpsertBuyCard(int queryResult)
		{
			// The flag is sticky; nothing in this class clears it once set.
			if ((int)PrintLib.PrintError.UpsertBuyCard_NotSavePrintProc == queryResult) {
				isCancelUpsertBuyCard_ = true;
			}
		}
		//!> 購入処理のアップサート中止の可能性
		public bool isCancelUpsertBuyCard()
		{
			return isCancelUpsertBuyCard_;
		}

		public void	push(MAIQuery query)
		{
			// When the queue is full, the query is dropped without notice; otherwise its slot
			// index equals the NumReserved value it was given as reserveNo.
			if (this.IsMaxReserved) {
				return;
			}
			
			this.printQueries_[NumReserved] = query;
			NumReserved++;
			onStateChanged_.Invoke();
		}

		//!> 枠がいっぱいないときのダミー印刷
		public void	pushEmpty()
		{
			if (this.IsMaxReserved) {
				return;
			}
			
			// A dummy slot counts as both reserved and printed; pop skips it because it is null.
			this.printQueries_[NumReserved] = null;
			NumReserved++;
			NumPrinted++;
			onStateChanged_.Invoke();
		}

		//!> ネットワークエラー後など.
		public void cancelUnqueriedReservations()
		{
			if (this.IsQueryAllReserved) {
				// queryされていない予約が無い
				return;
			}

			// Example: with 4 reserved and 1 queried, slots 1 to 3 are nulled and NumQueried
			// becomes 4, so pop returns null from then on.
			while (!this.IsQueryAllReserved) {
				this.printQueries_[NumQueried] = null;
				NumQueried ++;
			}
			
			onStateChanged_.Invoke();
		}

		public void clear() {
			// Only the counters are reset; array contents are left in place.
			NumReserved = 0;
			NumQueried = 0;
			NumPrinted = 0;
		}

		private void Start()
		{
			// printQueries_.Length = MAIStatic.Settings.MaxPrints
			printQueries_ = new MAIQuery[MAI.MAIStatic.Settings.MaxPrints];
			printResult_ = new MAIQuery[MAI.MAIStatic.Settings.MaxPrints];

			// PrintLib is taken from CommonContext only when one exists; the property can also be
			// assigned from outside.
			if (ContextBase<CommonContext>.Instance) {
				PrintLib = ContextBase<CommonContext>.Instance.PrintLib;
			}

			if (null != prefabBase_) {
				GameObject obj = modUtility.Instantiate( prefabBase_, transform);
				// As the first sibling, the base object is drawn behind the other UI children.
				obj.transform.SetAsFirstSibling();
				animatorBase_ = obj.GetComponent<Animator>();
			}

			mode_ = new Mode<MAIPrintQueue, State>(this);
		}

		private void Update()
		{
			mode_.update();
		}

		private void	clearTimeGauge()
		{
			if (timeGauge_ == null) {
				return;
			}
			
			for (int i=0; i<timeGauge_.Length; i++) {
				timeGauge_[i].SetActive(false);
			}
		}
		
		private void	updateTimeGauge()
		{
			if (timeGauge_ == null) {
				return;
			}
			
			time_ += Time.deltaTime;
			// A total time near zero would divide into a huge rate, so the normal print time is
			// used instead.
			if (Mathf.Abs(totalTime_) < 0.1f) {
				totalTime_ = TotalTime_Normal; 
			}
			float rate = (time_ / totalTime_);
			// Example: 10 segments, holo total 55 s and 11 s elapsed give rate 0.2, so segments 0
			// to 2 are lit; the clamp keeps the last segment as the upper bound once time passes
			// the total.
			int numGauge = Mathf.FloorToInt(timeGauge_.Length * rate);
			numGauge = Mathf.Min(timeGauge_.Length-1, numGauge);
			
			for (int i=0; i<=numGauge; i++) {
				if (timeGauge_[i].activeSelf == false) {
					timeGauge_[i].SetActive(true);
				}
			}
		}

		private void	finishPrinting(bool restore)
		{
			// Only the print resources are released here; the query itself is kept in printResult_
			// and fully disposed later by Init_Init.
			if (query_ != null) {
				query_.CmnQuery.disposeResources();
				this.printResult_[NumPrinted] = query_;
				NumPrinted++;
				query_ = null;
			}
			if (restore) {
				mode_.set( State.Restore );
			} else {
				mode_.set( State.Finish );
			}
		}
		
		private void	toNetworkError()
		{
			// The dialog is created only when the error flag is not already set, so repeated
			// failures do not stack dialogs.
			if (!NetworkErrored) {
				MAIContext.Instance.createNetworkErrorDialog( new System.Action<MAIDialog,int>( this.onClickNetError));
			}
			
			// The current query is dropped without being counted in NumPrinted.
			if (query_ != null) {
				query_.CmnQuery.disposeResources();
				query_ = null;
			}

			if (null != animator_) {
				animator_.SetTrigger(MAIStatic.AnimID_Reset);
				animatorBase_.SetTrigger(MAIStatic.AnimID_Reset);
				animatorBase_.ResetTrigger(MAIStatic.AnimID_In);
			}

			onStateNetworkError_.Invoke();
			mode_.set( State.NetError );
		}

		private void onClickNetError(MAIDialog dialog, int selected)
		{
			CommonContext cmnCtx = ContextBase<CommonContext>.Instance;
			// Any button on the network error dialog leads to the MAIEnd scene.
			cmnCtx.loadScene( CardMaker.Common.Scenes.Scene.MAIEnd, UnityEngine.SceneManagement.LoadSceneMode.Single );
		}

		private MAIQuery pop()
		{
			// Null slots are skipped. Example: NumQueried 0, slot 0 null, slot 1 set: NumQueried
			// becomes 2 and slot 1 is returned and cleared. When only null slots remain,
			// NumQueried is not advanced.
			for (int i=NumQueried; i<NumReserved;i++) {
				if (printQueries_[i] != null) {
					NumQueried = i + 1;
					MAIQuery query = printQueries_[i];
					printQueries_[i] = null;
					onStateChanged_.Invoke();
					return query;
				}
			}
			return null;
		}

		//-------- Queue Init State of Machine --------------
		private void	Init_Init()
		{
			// Both arrays share the MaxPrints length, so one loop disposes every pending and
			// finished query.
			for (int i=0; i<printQueries_.Length; i++) {
				if (printQueries_[i] != null) {
					printQueries_[i].CmnQuery.dispose();
					printQueries_[i] = null;
				}

				if (printResult_[i] != null) {
					printResult_[i].CmnQuery.dispose();
					printResult_[i] = null;
				}
			}
			if (query_ != null) {
				query_.CmnQuery.dispose();
				query_ = null;
			}
			clearTimeGauge();
			NumReserved = 0;
			NumPrinted = 0;
			mode_.set( State.Ready );
		}

		//-------- Queue Ready State of Machine --------------
		private void	Ready_Init()
		{
			clearTimeGauge();
		}

		private void	Ready_Proc()
		{
			// Nothing is popped until PrintLib reports ready, so reservations wait in their slots
			// meanwhile.
			if (!PrintLib.IsReady) {
				return;
			}

			if (this.NetworkErrored) {
				// Unqueried reservations are cancelled first, so pop will not hand out slots after
				// the error.
				this.cancelUnqueriedReservations();
				mode_.set(State.NetError);
				return;
			}

			query_ = pop();
			if (query_ != null) {
				mode_.set( State.Accept );
			}
		}



		//-------- Queue Accept State of Machine --------------
		private void	Accept_Init()
		{
			if (!MAIContext.Exists) {
				return;
			}

			// Print Start
			MAIContext ctx = MAIContext.Instance;
			MAIUser.logPrintStart();

			// ポーズとホロカード演出
			CommonTimer timer = ctx.UIHeader.Timer;
			// The header timer stays paused for the whole print run; Wait_Proc releases it after
			// the last card.
			timer.Pause2 = true;
			timer.State = 2;

			CommonContext	cmnCtx = ContextBase<CommonContext>.Instance;
			MAIContext.playSE( 10 );

			if (null != animator_) {
				animator_.SetTrigger( MAIStatic.AnimID_Accept );
				animatorBase_.SetTrigger( MAIStatic.AnimID_In );
			}

			// When MAIContext is missing, the early return skips this, and totalTime_ keeps its
			// previous value.
			totalTime_ = query_.CmnQuery.isHolo_ ? TotalTime_Holo : TotalTime_Normal;
			clearTimeGauge();
		}

		private void	Accept_Proc()
		{
			// On failure the state stays Accept, so the request is retried every frame until
			// PrintLib accepts it.
			if (PrintLib.Result.Success != PrintLib.addRequest(out future_, query_.CmnQuery)) {
				// failed
			} else {
				mode_.set(State.Print);
			}
		}

		//-------- Queue Print State of Machine --------------
		private void	Print_Init()
		{
			time_ = 0;
		}

		private void	Print_Proc()
		{
			updateTimeGauge();

			if (!future_.IsReady) {
				// printing
			} else {
				// Holo prints are counted in the backup settings only when they succeed.
				if (0 == query_.CmnQuery.Result) {
					if (query_.CmnQuery.isHolo_) {
						var setting = ContextBase<CommonContext>.Instance.AMManager.Backup.Setting;
						setting.incrementHoloPrintCount();
					}
					mode_.set(State.PrintLog);
				} else {
					// Raising the error flag makes Acceptable false before listeners are told of
					// the change.
					printErrored_ = true;
					onStateChanged_.Invoke();
					mode_.set(State.PrintErrorLog);
				}
			}
		}

		//-------- Queue PrintLog State of Machine --------------
		private void	PrintLog_Init()
		{
			// BKレポートは、印刷成功/失敗によらなず、UpsertUserPrintlogに送る時点で印刷完了とみなして送信する。
			CommonContext ctx = ContextBase<CommonContext>.Instance;
			// The bookkeeping count is added before the log is sent, so it is kept even if the
			// network then fails.
			ctx.AMManager.Backup.Bookkeep.addPrintNum( CommonStatic.Game.Maimai, 1u, this.query_.IsHolo,/* isError*/ false);

			if (NetworkErrored) {
				toNetworkError();
			} else {
				packet_ = new PacketUpsertUserPrintlog( MAIContext.Instance.User, query_, this.PrintLib.Serial );
			}
		}
		
		private void	PrintLog_Proc()
		{
			// While the packet is still in progress, the state stays PrintLog and polls again next
			// frame.
			switch (packet_.proc()) {
			case PacketBase.State.Done:
				packet_ = null;
				finishPrinting(false);
				break;
			case PacketBase.State.Error:
				// The print is not counted here, because toNetworkError drops the query without
				// calling finishPrinting.
				this.onStateChanged_.Invoke();//!< 印刷数が変化
				packet_ = null;
				toNetworkError();
				break;
			}
		}

		//-------- Queue Finish State of Machine --------------
		private void	Finish_Init()
		{
			CommonContext cmnCtx = ContextBase<CommonContext>.Instance;
			if (cmnCtx) {
				MAIContext.playSE( 11 );
				MAIContext.playSE( 6 );
			}

			// Without an animator, the next reservation is popped at once instead of waiting for
			// the finish animation.
			if (null == animator_) {
				onStateChanged_.Invoke();
				query_ = pop();
				if (query_ == null) {
					mode_.set( State.Ready );
				} else {
					mode_.set( State.Accept );
				}
			} else {
				animator_.SetTrigger(MAIStatic.AnimID_Finish1);
			}
		}


		private void	Finish_Proc()
		{
			// Waits until animation layer 1 is back in its idle state before moving on.
			if (animator_.GetCurrentAnimatorStateInfo(1).shortNameHash != (int)MAIStatic.AnimID_Idle) {
				return;
			}

			onStateChanged_.Invoke();
			query_ = pop();
			// After the last reservation the out and finish animations play and Wait follows;
			// otherwise Accept starts again with the timer still paused.
			if (query_ == null) {
				animator_.SetTrigger(MAIStatic.AnimID_Out);
				animator_.SetTrigger(MAIStatic.AnimID_Finish);
				animatorBase_.SetTrigger(MAIStatic.AnimID_Out);
				animatorBase_.SetTrigger(MAIStatic.AnimID_Finish);
				mode_.set( State.Wait );
			} else {
				animator_.SetTrigger(MAIStatic.AnimID_Finish);
				animatorBase_.SetTrigger(MAIStatic.AnimID_Finish);
				mode_.set( State.Accept );
			}
		}

		//-------- Queue Wait State of Machine --------------
		private void	Wait_Proc()
		{
			AnimatorStateInfo anim = animator_.GetCurrentAnimatorStateInfo(0);
			// Proceeds once layer 0 is idle or the out animation has fully played (normalizedTime
			// 1 or more).
			if ((int)MAIStatic.AnimID_Idle == anim.shortNameHash || ((int)MAIStatic.AnimID_Out == anim.shortNameHash && 1.00f <= anim.normalizedTime)) {
				CommonTimer timer = MAIContext.Instance.UIHeader.Timer;
				timer.Pause2 = false;
				if (!timer.IsHide) {
					// The timer is made visible again unless it has been hidden.
					timer.State = CommonTimer.State_Visible;
				}
				mode_.set( State.Ready );
			}
		}

		//-------- Queue PrintErrorLog State ofl Machine --------------
		private void	PrintErrorLog_Init()
		{
			// The failed query is logged so the server records the attempt.
			packet_ = new PacketUpsertUserPrintlog( MAIContext.Instance.User, query_, this.PrintLib.Serial );
		}
		
		private void	PrintErrorLog_Proc()
		{
			switch (packet_.proc()) {
			case PacketBase.State.Done:
			// Done and Error both continue, so a failed log send cannot block the printer error
			// dialog.
			case PacketBase.State.Error:
				packet_ = null;
				mode_.set( State.PrintError );
				break;
			}
		}

		//-------- Queue PrintError State of Machine --------------
		private void	onFinishPrintError(CommonPrinterErrorDialog.Result result)
		{
			CommonContext cmnCtx = ContextBase<CommonContext>.Instance;
			// Test mode, disabled while the dialog is up, is enabled again and PrintLib is cleared
			// before acting on the result.
			cmnCtx.EnableTestMode = true;
			this.PrintLib.clear();

			switch (result) {
			case CommonPrinterErrorDialog.Result.Success:
				// 印刷再開
				printErrored_ = false;
				onStateChanged_.Invoke();
				this.printErrorDialog_ = null;
				// For an API value below 14, the same query is reset and reprinted through
				// Restart; otherwise the print is abandoned.
				if (query_ != null && (int)query_.CmnQuery.API < 14) {
					query_.CmnQuery.reset();
					mode_.set( State.Restart );
				} else {
					int queryResult = 0;
					if (!((null == this.query_) | (null == this.query_.CmnQuery))) {
						queryResult = query_.CmnQuery.Result;
					}
					// Only the UpsertBuyCard_NotSavePrintProc result sets the cancel flag.
					this.updateCancelUpsertBuyCard(queryResult);
					// 印刷不可
					finishPrinting(true);
				}
				break;
			case CommonPrinterErrorDialog.Result.TestMode:
				cmnCtx.loadTestMode();
				break;
			}
		}
		
		private void	PrintError_Init()
		{
			ContextBase<CommonContext>.Instance.EnableTestMode = false;
			// The dialog is created only once per error; onFinishPrintError clears the reference
			// on Success.
			if (null == printErrorDialog_) {
				CommonPrinterErrorDialog dlg = ContextBase<CardMaker.Common.CommonContext>.Instance.ContextUI.createPrintErrorDialog();
				dlg.initialize((ushort)query_.CmnQuery.Result, query_.CmnQuery.IsIncorrectMaterial, onFinishPrintError);
				printErrorDialog_ = dlg.gameObject;
			}
		}
		
		private void	Restart_Init()
		{
		}

		private void	Restart_Proc()
		{
			// Retries each frame like Accept_Proc but skips Accept_Init's sound, animation and
			// gauge reset; Print_Init still restarts the timer.
			if (PrintLib.Result.Success != PrintLib.addRequest(out future_, query_.CmnQuery)) {
				// NG
			} else {
				mode_.set(State.Print);
			}
		}

		//-------- Queue Restore State of Machine --------------
		private void	Restore_Init()
		{
			// Mirrors Finish_Init without the completion sounds.
			if (null == animator_) {
				onStateChanged_.Invoke();
				query_ = pop();
				if (query_ == null) {
					mode_.set( State.Ready );
				} else {
					mode_.set( State.Accept );
				}
			} else {
				animator_.SetTrigger(MAIStatic.AnimID_Finish1);
			}
		}

		private void	Restore_Proc()
		{
			// The abandoned print already counts in NumPrinted, so the same hand-off as a normal
			// finish applies.
			Finish_Proc();
		}

	}
}
