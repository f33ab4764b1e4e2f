/*
 * Runs the MU3 card print queue. Cards are reserved into a fixed array of MaxPrints slots. A
 * per-frame state machine then takes them one at a time through a server update, the printer
 * request, a print log upload and the card-out animation. mode_ is advanced in Update and runs the
 * Init/Proc methods named after each State value, and each step moves on by calling mode_.set.
 * Three counters track slots reserved, slots taken by pop and slots finished. A printer error
 * blocks new reservations until its dialog reports success, while a network error ends in
 * NetError, where the error dialog reloads the MU3End scene.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using CardMaker.MU3.DB;
using CardMaker.Common;
using CardMaker.Common.AM;
using Scene = CardMaker.Common.Scenes.Scene;
using static CardMaker.Common.PrintLib;
using CardMaker.Common.Sound;
using Future;

namespace CardMaker.MU3
{
public class MU3PrintQueue : MonoBehaviour
{
	/// <summary>
	/// One reserved print: the card and license, the server bookkeeping values, a bit set of the
	/// Flag_ options, and the printer job (printQuery_) that is handed to PrintLib.
	/// </summary>
	public class MU3Query
	{
		public const int Flag_Holo = (1<<0);
		public const int Flag_AttrRarity = (1<<1);
		public const int Flag_AttackLimit = (1<<2);
		public const int Flag_Skill = (1<<3);
		public const int Flag_Grade = (1<<4);
		public const int Flag_Frame = (1<<5);
		public const int Flag_Name = (1<<6);
		public const int Flag_Awaken = (1<<7);
		public const int Flag_UserName = (1<<8);
		public const int Flag_QRCode = (1<<9);
		public const int Flag_Sign = (1<<10);
		public const int Flag_ChargeRefund = (1<<11);	// 蔵出時返品
		public const int Flag_KaikaInThisTime = (1<<12);// 解化セレクタ: フレーム
		public const int Flag_ChoKaikaInThisTime = (1<<13);	// 解化セレクタ: 装飾フレーム

		public DateTime reservedTime_ = DateTime.MinValue;
		public int cardId_;
		public int licenseId_;
		public bool charge_;
		public long orderId_;
		public string printDate_ = string.Empty;
		public int reserveNo_;
		public string serialId_ = string.Empty;
		public int flags_;
		public PrintQuery printQuery_;

		/// <summary>
		/// True only when every bit in flag is set in flags_; for example, check(Flag_Holo |
		/// Flag_Sign) is false when flags_ is 1.
		/// </summary>
		public bool check(uint flag)
		{
			return flag == (flags_ & flag);
		}

		/// <summary>
		/// Sets or clears the given bits and leaves the others alone: with flags_ at 1,
		/// set(Flag_Sign, true) gives 1025, and set(Flag_Holo, false) then gives 1024.
		/// </summary>
		public void set(int flag, bool value)
		{
			if (value) {
				flags_ |= flag;
			}
			else {
				flags_ &= ~flag;
			}
		}
	}

	/// <summary>
	/// Print options of the print detail sent to the server. Holograph, Autograph and the two kaika
	/// options are the bits of MU3Query's flags; MU3 never sets the others.
	/// </summary>
	public enum PrintOption : uint
	{
		Holograph = MU3Query.Flag_Holo,
		Autograph = MU3Query.Flag_Sign,
		KaikaDatePrint = MU3Query.Flag_KaikaInThisTime,
		ChoKaikaDatePrint = MU3Query.Flag_ChoKaikaInThisTime,
		COM = 1u << 14,
		WideStamp = 1u << 15,
		Tekitou = 1u << 16,
		CharProf = 1u << 17,
		ResistMail = 1u << 18,
		Auction = 1u << 19,
		Nightmare = 1u << 20,
		SlumpCard = 1u << 21,
		GoldStamp = 1u << 22,
	}

	/// <summary>
	/// The usual path is Ready, Accept, Print, PrintLog, Finish, then Accept again for the next
	/// card, or Wait and Ready when none is left. A failed print goes through PrintErrorLog and
	/// PrintError to Restart or Restore. A failed packet goes to NetError, and no state method in
	/// this class leaves NetError.
	/// </summary>
	public enum State
	{
		Init,
		Ready,
		Accept,
		Restart,
		Print,
		Finish,
		Wait,
		PrintLog,	// Printlog(Running) を送信
		PrintErrorLog,
		PrintError,
		Restore,
		NetError
	}

	[SerializeField] Animator animator_ = null;
	[SerializeField] GameObject[] timeGauge_ = null;
	[SerializeField] GameObject prefabBase_ = null;
	UnityEngine.Events.UnityEvent onStateChanged_ = new UnityEngine.Events.UnityEvent();
	UnityEngine.Events.UnityEvent onStateNetworkError_ = new UnityEngine.Events.UnityEvent();
	Common.Mode<MU3PrintQueue, State> mode_;
	/// <summary>
	/// The index the next push writes at, and so the number of used slots in printQueries_.
	/// </summary>
	int numReserved_;
	/// <summary>
	/// Slots taken by pop, filled by pushEmpty or dropped by cancelUnqueriedReservations.
	/// </summary>
	int numQueried_;
	/// <summary>
	/// Raised by finishPrinting and by pushEmpty; IsPrintAllEnd compares it with numReserved_.
	/// </summary>
	int numPrinted_;
	/// <summary>
	/// Waiting queries; pop and cancelUnqueriedReservations null a slot once it is handed on or
	/// dropped.
	/// </summary>
	MU3Query[] printQueries_;
	MU3Query query_;
	MU3Query[] printResult_;
	Animator animatorBase_;
	Packet packet_;
	CommonPrinterErrorDialog printErrorDialog_;
	Future<IQuery> future_;
	bool printErrored_;
	bool networkErrored_;
	int printRequestCount_;

	public void addOnStateChanged(UnityEngine.Events.UnityAction call)
	{
		onStateChanged_.AddListener(call);
	}

	public void removeOnStateChanged(UnityEngine.Events.UnityAction call)
	{
		onStateChanged_.RemoveListener(call);
	}

	// ネットワークエラーが起きたら即時実行、または付けて以降起きたら実行
	public void addOnNetworkError(UnityEngine.Events.UnityAction call)
	{
		onStateNetworkError_.AddListener(call);
		if (NetworkErrored) {
			call();
		}
	}

	public void removeOnNetworkError(UnityEngine.Events.UnityAction call)
	{
		onStateNetworkError_.RemoveListener(call);
	}

	public bool Acceptable
	{
		// Refused when the slots are full or after a printer or network error; a printer error
		// clears once its dialog returns Success.
		get { return NumReserved < MU3Static.Settings.MaxPrints && !PrintErrored && !NetworkErrored; }
	}

	public bool IsMaxReserved
	{
		get { return MU3Static.Settings.MaxPrints <= NumReserved; }
	}

	public PrintLib PrintLib { get; set; }
	public int NumReserved { get { return numReserved_; } }
	public int NumQueried { get { return numQueried_; } }
	public int NumPrinted { get { return numPrinted_; } }
	public bool IsPrintAllEnd { get { return numReserved_ <= numPrinted_; } }
	public bool PrintErrored { get { return printErrored_; } }
	public bool NetworkErrored
	{
		get { return networkErrored_; }
		set { networkErrored_ = value; }
	}
	public bool IsEndOnNetworkError { get { return (int)State.NetError == mode_.get(); } }
	public int PrintRequestCount { get { return printRequestCount_; } set { printRequestCount_ = value; } }

	[System.Diagnostics.Conditional("APP_DEBUG")]
	public void debugClear()
	{
	}

	/// <summary>
	/// A full queue drops the query with no signal, so Acceptable or IsMaxReserved must be checked
	/// beforehand.
	/// </summary>
	public void push(MU3Query query)
	{
		if (MU3Static.Settings.MaxPrints <= numReserved_) {
			return;
		}
		printQueries_[numReserved_] = query;
		++numReserved_;
		onStateChanged_.Invoke();
	}

	/// <summary>
	/// Uses a slot that needs no print: pop skips the null entry, and all three counters advance,
	/// so the slot already counts as queried and printed.
	/// </summary>
	public void pushEmpty()
	{
		if (MU3Static.Settings.MaxPrints <= numReserved_) {
			return;
		}
		printQueries_[numReserved_] = null;
		++numReserved_;
		++numQueried_;
		++numPrinted_;
		onStateChanged_.Invoke();
	}

	/// <summary>
	/// Releases every reservation not yet popped and marks them as queried so that pop finds
	/// nothing; numPrinted_ is left unchanged. Does nothing when no unpopped slot remains.
	/// </summary>
	public void cancelUnqueriedReservations()
	{
		if (numReserved_ <= numQueried_) {
			return;
		}
		for (int i = 0; i < numReserved_; i++) {
			if (printQueries_[i] != null) {
				printQueries_[i].printQuery_.disposeResources();
				printQueries_[i] = null;
			}
		}
		numQueried_ = numReserved_;
		onStateChanged_.Invoke();
	}

	/// <summary>
	/// Resets only the counters; the arrays keep their entries, and later pushes overwrite them
	/// from index 0.
	/// </summary>
	public void clear()
	{
		numReserved_ = 0;
		numQueried_ = 0;
		numPrinted_ = 0;
		printRequestCount_ = 0;
	}

	void Start()
	{
		printQueries_ = new MU3Query[MU3Static.Settings.MaxPrints];
		printResult_ = new MU3Query[MU3Static.Settings.MaxPrints];

		CommonContext context = CommonContext.Instance;
		if (context) {
			PrintLib = context.PrintLib;
		}

		//配布時エラー回避措置
		if (null != prefabBase_) {
			GameObject gObject = Utility.Instantiate(prefabBase_, transform);
			gObject.transform.SetAsFirstSibling();
			animatorBase_ = gObject.GetComponent<Animator>();
		}

		//初期化
		mode_ = new Common.Mode<MU3PrintQueue, State>(this);
	}

	void Update ()
	{
		mode_.update();
	}

	void clearTimeGauge()
	{
		if (timeGauge_ == null) {
			return;
		}
		for (int i = 0; i < timeGauge_.Length; i++) {
			timeGauge_[i].SetActive(false);
		}
	}

	/// <summary>
	/// Seconds spent in Print since Print_Init, and the expected duration chosen in Accept_Init.
	/// </summary>
	float time_;
	float totalTime_;
	public const float TotalTime_Normal = 35.0f;
	public const float TotalTime_Holo = 55.0f;
	/// <summary>
	/// Lights segments in proportion to elapsed time: with 10 segments and 35 seconds total, 7
	/// seconds gives 0.2 and index 2, so segments 0 to 2 are on. Past the total, the index is
	/// clamped to the last segment.
	/// </summary>
	void updateTimeGauge()
	{
		if (timeGauge_ == null)
		{
			return;
		}
		time_ += Time.deltaTime;
		float timer = time_/totalTime_;
		int index = Mathf.FloorToInt(timeGauge_.Length * timer);
		index = Mathf.Min(timeGauge_.Length-1, index);
		for (int i = 0; i <= index; i++)
		{
			if (timeGauge_[i].activeSelf == false)
			{
				timeGauge_[i].SetActive(true);
			}
		}
	}

	/// <summary>
	/// Counts the current card as printed by storing it in printResult_, then goes to Restore after
	/// a recovered printer error, or to Finish otherwise.
	/// </summary>
	void finishPrinting(bool restore)
	{
		if (query_ != null) {
			query_.printQuery_.disposeResources();
			printResult_[numPrinted_] = query_;
			++numPrinted_;
			query_ = null;
		}
		if (restore) {
			mode_.set(State.Restore);
		}
		else {
			mode_.set(State.Finish);
		}
	}


	/// <summary>
	/// Full reset: disposes every pending, finished and current query, clears the gauge and the
	/// counters, then goes to Ready.
	/// </summary>
	void Init_Init()
	{
		//構築しなおし
		for (int i = 0; i < printQueries_.Length; ++i) {
			if (printQueries_[i] != null) {
				printQueries_[i].printQuery_.dispose();
				printQueries_[i] = null;
			}
			if (printResult_[i] != null) {
				printResult_[i].printQuery_.dispose();
				printResult_[i] = null;
			}
		}
		if (query_ != null) {
			query_.printQuery_.dispose();
			query_ = null;
		}
		clearTimeGauge();
		numReserved_ = 0;
		numPrinted_ = 0;
		printRequestCount_ = 0;
		mode_.set(State.Ready);
	}

	void Ready_Init()
	{
		clearTimeGauge();
	}

	/// <summary>
	/// Waits for the printer. A network error drops the remaining reservations and enters NetError
	/// instead of starting another card.
	/// </summary>
	void Ready_Proc()
	{
		if (PrintLib.IsReady == false) {
			return;
		}
		if (NetworkErrored) {
			cancelUnqueriedReservations();
			mode_.set(State.NetError);
			return;
		}
		query_ = pop();
		if (query_ != null) {
			mode_.set(State.Accept);
		}
	}

	/// <summary>
	/// Without an MU3Context, packet_ stays null and Accept_Proc sends the printer request at once.
	/// Otherwise this updates the user's data and logs, pauses the header timer, starts the sound
	/// and animation, picks the gauge duration and builds the upsert packet.
	/// </summary>
	void Accept_Init()
	{
		if (MU3Context.Exists == false) {
			packet_ = null;
		}
		else {
			MU3Context context = MU3Context.Instance;
			context.User.Data.removeEcoBonusAlmity(query_.cardId_);
			// Hologram prints call removeEcoBonusAlmity a second time for the same card.
			if (query_.check(MU3Query.Flag_Holo)) {
				context.User.Data.removeEcoBonusAlmity(query_.cardId_);
			}
			context.User.logPrintStart(query_.licenseId_);
			if (query_.check(MU3Query.Flag_ChargeRefund)) {
				context.User.logPrintRefund(1);
			}
			MU3UserCard card = context.User.getCard(query_.cardId_, false);
			if (card != null) {
				card.addPrintedCount(1);
				card.subPrintableCount(1);
			}

			CommonTimer timer = context.UIHeader.Timer;
			timer.Pause2 = true;
			timer.State = CommonTimer.State_InPrinting;

			CommonContext commonContext = CommonContext.Instance;
			commonContext.SoundManager.play(SoundManager.Project.MU3, SoundID.MU3.ID_SE_CARD_CHARGE_CARD_STREAM, 1.0f, false, Priority.SE);

			if (null != animator_) {
				animator_.SetTrigger(MU3Static.AnimID_Accept);
				animatorBase_.SetTrigger(MU3Static.AnimID_In);
			}

			totalTime_ = query_.printQuery_.isHolo_ ? TotalTime_Holo : TotalTime_Normal;
			clearTimeGauge();
			packet_ = new PacketUpsertUserAll(context.User, query_);
		}
	}

	/// <summary>
	/// While the upsert runs, a frame only advances it, so addRequest is tried no sooner than the
	/// frame after Done. A packet error abandons the card.
	/// </summary>
	void Accept_Proc()
	{
		if (packet_ != null) {
			switch (packet_.proc()) {
				case PacketBase.State.Done:
					packet_ = null;
					break;
				case PacketBase.State.Error:
					packet_ = null;
					toNetworkError();
					break;
			}
			return;
		}
		// addRequest is retried every frame until it returns Success.
		if (PrintLib.Result.Success == PrintLib.addRequest(out future_, query_.printQuery_)) {
			mode_.set(State.Print);
		}
	}

	void Restart_Init()
	{
	}

	/// <summary>
	/// Resends the same job after a recovered printer error; the server update from Accept is not
	/// repeated.
	/// </summary>
	void Restart_Proc()
	{
		//プリント開始
		if (PrintLib.Result.Success == PrintLib.addRequest(out future_, query_.printQuery_)) {
			mode_.set(State.Print);
		}
	}

	void Print_Init()
	{
		time_ = 0.0f;
	}

	/// <summary>
	/// A normal result raises the stored hologram count for hologram jobs and goes to logging. Any
	/// other result sets printErrored_, which blocks reservations through Acceptable, and the error
	/// is logged before the dialog.
	/// </summary>
	void Print_Proc()
	{
		updateTimeGauge();
		if (future_.IsReady) {
			if (query_.printQuery_.Result == PrintError.Normal) {
				// ホロ印刷
				if (query_.printQuery_.isHolo_) {
					BackupSettting setting = CommonContext.Instance.AMManager.Backup.Setting;
					setting.incrementHoloPrintCount();
				}
				mode_.set(State.PrintLog);
			}
			else {
				printErrored_ = true;
				onStateChanged_.Invoke();
				mode_.set(State.PrintErrorLog);
			}
		}
	}

	void onUpdateNetworkErrorDialog(MU3Dialog dialog)
	{
		// Runs its body once: the first call after the queue reaches NetError enables an OK button
		// and starts the error timeout.
		if (IsEndOnNetworkError && dialog.Button0.Enable == false) {
			dialog.Button0.Enable = true;
			dialog.Button0.ButtonType = CommonDialogButton.Type.OK;
			dialog.Timeout = DB.TimerIDEnum.getValue(DB.TimerID.Error);
		}
	}

	void onClickNetError(MU3Dialog dialog, int selected)
	{
		// 再起動
		CommonContext context = CommonContext.Instance;
		context.loadScene(Scene.MU3End, LoadSceneMode.Single);
	}

	/// <summary>
	/// Shared exit on packet failure. The dialog is created only while NetworkErrored is still
	/// false. The current card is released without being counted as printed, the reset animations
	/// play, and listeners are told before NetError.
	/// </summary>
	void toNetworkError()
	{
		if (!NetworkErrored) {
			MU3Context.Instance.createNetworkErrorDialog(onClickNetError);
		}
		if (query_ != null) {
			query_.printQuery_.disposeResources();
			query_ = null;
		}
		if (null != animator_) {
			//エラー終了アニメーションを再生する
			animator_.SetTrigger(MU3Static.AnimID_Reset);
			animatorBase_.SetTrigger(MU3Static.AnimID_Reset);
			animatorBase_.ResetTrigger(MU3Static.AnimID_In);
		}
		onStateNetworkError_.Invoke();
		mode_.set(State.NetError);
	}

	void PrintLog_Init()
	{
		// Log(running) を発行
		CommonContext commonContext = CommonContext.Instance;
		// The print is booked before the network check, so it is counted even when its log cannot
		// be sent.
		commonContext.AMManager.Backup.Bookkeep.addPrintNum(CommonStatic.Game.Ongeki, 1, query_.check(MU3Query.Flag_Holo), MU3Context.Instance.IsSupply);
		if (NetworkErrored) {
			toNetworkError();
		}
		else {
			MU3User user = MU3Context.Instance.User;
			packet_ = new PacketUpsertUserPrintlog(user, query_, PrintLib.Serial);
		}
	}

	void PrintLog_Proc()
	{
		// On a log failure, toNetworkError skips finishPrinting, so the printed card is not added
		// to numPrinted_.
		switch (packet_.proc()) {
			case PacketBase.State.Done: {
				packet_ = null;
				finishPrinting(false);
				break;
			}
			case PacketBase.State.Error: {
				onStateChanged_.Invoke();
				packet_ = null;
				toNetworkError();
				break;
			}
		}
	}

	/// <summary>
	/// Without an animator the next card is pulled at once; with one, Finish_Proc first waits for
	/// the card-in animation.
	/// </summary>
	void Finish_Init()
	{
		CommonContext commonContext = CommonContext.Instance;
		if (commonContext) {
			commonContext.SoundManager.play(SoundManager.Project.MU3, SoundID.MU3.ID_SE_CARD_CHARGE_CARD_OUT, 1.0f, false, Priority.SE);
			commonContext.SoundManager.play(SoundManager.Project.MU3, SoundID.MU3.ID_SE_CARD_IN, 1.0f, false, Priority.SE);
		}
		if (null == animator_) {
			onStateChanged_.Invoke();
			query_ = pop();
			if (query_ == null) {
				mode_.set(State.Ready);
			}
			else {
				mode_.set(State.Accept);
			}
		}
		else  {
			animator_.SetTrigger(MU3Static.AnimID_Finish1);
		}
	}

	void Finish_Proc()
	{
		//カードイン演出
		//カードイン+Next待ち
		if (animator_.GetCurrentAnimatorStateInfo(1).shortNameHash != MU3Static.AnimID_Idle) {
			return;
		}
		onStateChanged_.Invoke();
		query_ = pop();
		if (query_ == null) {
			animator_.SetTrigger(MU3Static.AnimID_Out);
			animator_.SetTrigger(MU3Static.AnimID_Finish);
			animatorBase_.SetTrigger(MU3Static.AnimID_Out);
			animatorBase_.SetTrigger(MU3Static.AnimID_Finish);
			mode_.set(State.Wait);
		}
		else {
			animator_.SetTrigger(MU3Static.AnimID_Finish);
			animatorBase_.SetTrigger(MU3Static.AnimID_Finish);
			mode_.set(State.Accept);
		}
	}

	void Wait_Proc()
	{
		//カード出演出待ち
		AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
		// Continues once layer 0 is idle or its Out clip has played through (normalized time at
		// least 1), then resumes the header timer and shows it unless it is hidden.
		if (stateInfo.shortNameHash == MU3Static.AnimID_Idle || (stateInfo.shortNameHash == MU3Static.AnimID_Out && 1.0f <= stateInfo.normalizedTime)) {
			CommonTimer timer = MU3Context.Instance.UIHeader.Timer;
			timer.Pause2 = false;
			if (timer.IsHide == false) {
				timer.State = CommonTimer.State_Visible;
			}
			mode_.set(State.Ready);
		}
	}

	void PrintErrorLog_Init()
	{
		// Log(error) を発行
		packet_ = new PacketUpsertUserPrintlog(MU3Context.Instance.User, query_, PrintLib.Serial);
	}

	void PrintErrorLog_Proc()
	{
		// Both outcomes open the printer error dialog, so a failed error log does not hold up
		// recovery.
		switch (packet_.proc()) {
			case PacketBase.State.Done:
			case PacketBase.State.Error:
				packet_ = null;
				mode_.set(State.PrintError);
				break;
		}
	}


	/// <summary>
	/// Test mode, which is disabled while the dialog is up, is allowed again, and PrintLib is
	/// cleared. On Success, a job below API 1.4 is reset and resent through Restart. A newer job is
	/// finished as printed and goes to Restore.
	/// </summary>
	void onFinishPrintError(CommonPrinterErrorDialog.Result result)
	{
		CommonContext commonContext = CommonContext.Instance;
		commonContext.EnableTestMode = true;
		PrintLib.clear();
		switch (result) {
			case CommonPrinterErrorDialog.Result.Success: {
				printErrored_ = false;
				onStateChanged_.Invoke();
				printErrorDialog_ = null;
				if (query_ != null && query_.printQuery_.API < APIVersion.Ver_1_4) {
					query_.printQuery_.reset();
					mode_.set(State.Restart);
				}
				else {
					finishPrinting(true);
				}
				break;
			}
			case CommonPrinterErrorDialog.Result.TestMode: {
				CommonContext context = CommonContext.Instance;	// アプリ全体を横断する型を使用しているクラスは、シーンが遷移しても破棄されないので、Instance でインスタンスを取得してOK
				context.loadTestMode();
				break;
			}
		}
	}

	void PrintError_Init()
	{
		CommonContext commonContext = CommonContext.Instance;
		commonContext.EnableTestMode = false;

		// An open dialog is kept; printErrorDialog_ is cleared only on Success.
		if (null == printErrorDialog_) {
			printErrorDialog_ = commonContext.ContextUI.createPrintErrorDialog();
			printErrorDialog_.initialize((ushort)query_.printQuery_.Result, query_.printQuery_.IsIncorrectMaterial, onFinishPrintError);
		}
	}


	/// <summary>
	/// Same as Finish_Init without the sounds; Restore_Proc reuses Finish_Proc.
	/// </summary>
	void Restore_Init()
	{
		if (null == animator_) {
			onStateChanged_.Invoke();
			query_ = pop();
			if (query_ == null) {
				mode_.set(State.Ready);
			}
			else {
				mode_.set(State.Accept);
			}
		}
		else  {
			animator_.SetTrigger(MU3Static.AnimID_Finish1);
		}
	}

	void Restore_Proc()
	{
		Finish_Proc();
	}

	/// <summary>
	/// Takes the lowest-index waiting query, nulls its slot and raises numQueried_. Returns null
	/// when no slot holds a query.
	/// </summary>
	MU3Query pop()
	{
		for (int i = 0; i < numReserved_; i++) {
			if (printQueries_[i] != null) {
				++numQueried_;
				MU3Query query = printQueries_[i];
				printQueries_[i] = null;
				onStateChanged_.Invoke();
				return query;
			}
		}
		return null;
	}
}
}
