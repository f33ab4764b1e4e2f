/*
 * Runs the card print pipeline as a per-frame state machine. Queries added by push are popped in
 * order and sent through PacketUpsertUserPrintSubtract. Each is then handed to PrintLib, logged
 * with PacketUpsertUserPrintlog and counted as printed, while animations, sounds, the header timer
 * and a time gauge follow along. The fixed-size printQueries_ array and the counters NumReserved,
 * NumQueried and NumPrinted form the queue: NumQueried marks how far pop has read and NumPrinted
 * how many slots are finished. A printer failure goes through an error log and a dialog that
 * either resubmits the query or moves on, while a failed packet ends in NetError and a dialog that
 * loads the end scene.
 */
using System;
using System.Linq;
using UnityEngine;
using CardMaker.Common;
using static CardMaker.Common.Scenes;
using CardMaker.Common.Sound;
using IQuery = CardMaker.Common.PrintLib.IQuery;
using PrintQuery = CardMaker.Common.PrintLib.PrintQuery;
using PrintError = CardMaker.Common.PrintLib.PrintError;

using Future;

namespace CardMaker.CHU
{
    public class CHUPrintQueue : MonoBehaviour
    {
        /// <summary>
        /// Optional: when null, Finish and Restore skip animation and pop the next query at once;
        /// when set, animatorBase_ is triggered alongside it, so prefabBase_ must then supply an
        /// Animator.
        /// </summary>
        [SerializeField]
        private Animator animator_ = null;

        /// <summary>
        /// Segments lit from index 0 upward as print time passes; null disables the gauge.
        /// </summary>
        [SerializeField]
        private GameObject[] timeGauge_ = null;

        /// <summary>
        /// Instantiated under this object in Start as its first sibling, so it sits behind the
        /// queue's own children; its Animator becomes animatorBase_.
        /// </summary>
        [SerializeField]
        private GameObject prefabBase_ = null;

        /// <summary>
        /// NetError has no handlers here and nothing sets another state from it, so the queue stays
        /// there until the error dialog loads the end scene.
        /// </summary>
        public enum State
        {
            Init,
            Ready,
            Accept,
            Print,
            PrintLog,
            Finish,
            Wait,
            PrintErrorLog,
            PrintError,
            Restart,
            Restore,
            NetError,
        };

        /// <summary>
        /// Seconds the gauge takes to fill for a normal and a holo print, picked per query in
        /// Accept_Init.
        /// </summary>
        public const float TotalTime_Normal = 35.0f;
        public const float TotalTime_Holo = 55.0f;

        private Mode<CHUPrintQueue, State> mode_;
        /// <summary>
        /// Count of slots filled by push or pushEmpty, bounded by MaxPrints through IsMaxReserved.
        /// </summary>
        private int numReserved_;
        /// <summary>
        /// Index of the next slot pop examines; slots below it have been popped or cancelled.
        /// </summary>
        private int numQueried_;
        /// <summary>
        /// Count of finished slots, empty ones from pushEmpty included; also the next index written
        /// in printResult_.
        /// </summary>
        private int numPrinted_;
        /// <summary>
        /// Reserved queries in reservation order; a slot becomes null when popped or cancelled, and
        /// null slots are skipped by pop.
        /// </summary>
        private CHUQuery[] printQueries_;
        /// <summary>
        /// Query currently between Accept and Finish; null while idle and after finishPrinting or
        /// toNetworkError releases it.
        /// </summary>
        private CHUQuery query_;
        /// <summary>
        /// Finished queries stored at the NumPrinted index each had when done, disposed by the next
        /// Init.
        /// </summary>
        private CHUQuery[] printResult_;

        private Animator animatorBase_;

        /// <summary>
        /// Server request polled by the current state's Proc; null means none is pending.
        /// </summary>
        private Packet packet_;
        /// <summary>
        /// Open print error dialog; keeps PrintError_Init from opening a second one and is cleared
        /// when the dialog reports success.
        /// </summary>
        private GameObject printErrorDialog_;
        /// <summary>
        /// Completion handle from PrintLib.addRequest, polled in Print_Proc.
        /// </summary>
        private Future<IQuery> future_;

        /// <summary>
        /// Seconds spent in Print since Print_Init reset it, next to the gauge length for the
        /// current query.
        /// </summary>
        private float time_;
        private float totalTime_;

        private UnityEngine.Events.UnityEvent onStateChanged_ = new UnityEngine.Events.UnityEvent();

        /// <summary>
        /// Fired from toNetworkError, and straight to a late subscriber when the error flag is
        /// already set.
        /// </summary>
        private UnityEngine.Events.UnityEvent onStateNetworkError_ = new UnityEngine.Events.UnityEvent();

        /// <summary>
        /// Set when the printer reports an error and cleared only by a successful error dialog;
        /// blocks new reservations through Acceptable.
        /// </summary>
        private bool printErrored_;

        /// <summary>
        /// Only set from outside through NetworkErrored; this class reads it to stop popping, skip
        /// the print log and avoid a second error dialog.
        /// </summary>
        private bool networkErrored_;

        /// <summary>
        /// One reserved card print: the server print state it came from, the PrintLib query holding
        /// its image and result, and order, serial and date fields filled during the server
        /// exchanges.
        /// </summary>
        public class CHUQuery
        {
            public CHUQuery()
            {
                isRecoverySeq_ = false;
                printState_ = null;
                reservedTime_ = DateTime.MinValue;
                orderId_ = 0;
                reserveNo_ = 0;
                printDate_ = string.Empty;
                serialId_ = string.Empty;
                printQuery_ = null;
            }

            // const
            private bool isRecoverySeq_;

            // data
            private UserCardPrintState printState_;
            private System.DateTime reservedTime_;
            private long orderId_;
            private int reserveNo_;
            private string printDate_;
            private string serialId_;
            private PrintQuery printQuery_;

            // accesser

            public bool IsRecoverySeq { get { return isRecoverySeq_; } }

            // カードId(UserCardPrintState.cardId)
            public int CardId { get { return printState_ != null ? printState_.cardId : 0; } }

            /// <summary>
            /// Both card and gacha ids read through the stored print state and are 0 before setup.
            /// </summary>
            public int GachaId { get { return printState_ != null ? printState_.gachaId : 0; } }

            public DateTime ReservedTime { get { return reservedTime_; } set { reservedTime_ = value; } }

            public long OrderId { get { return orderId_; } set { orderId_ = value; } }

            public int ReserveNo { get { return reserveNo_; } }

            public string PrintDate { get { return printDate_; } set { printDate_ = value; } }

            // シリアルId
            public string SerialId { get { return serialId_; } set { serialId_ = value; } }

            public PrintQuery CmnQuery { get { return printQuery_; } }

            /// <summary>
            /// Both setup entry points differ only in the recovery flag and pass no existing query,
            /// so setup_sub always builds a fresh PrintQuery.
            /// </summary>
            public void setupAsNormal(UserCardPrintState printState, int reserveNo)
            {
                setup_sub(null, printState, reserveNo, false);
            }

            public void setupAsRecoverySeq(UserCardPrintState printState, int reserveNo)
            {
                setup_sub(null, printState, reserveNo, true);
            }

            private void setup_sub(PrintQuery query, UserCardPrintState printState, int reserveNo, bool isRecoverySeq)
            {
                isRecoverySeq_ = isRecoverySeq;

                if (query == null)
                {
                    printQuery_ = makeNewQuery();
                }
                else
                {
                    printQuery_ = query;
                }

                printState_ = printState;
                serialId_ = string.Empty;
                // Reservation time is taken at setup, and serialId_ is emptied here until a later
                // exchange sets it.
                reservedTime_ = NetPacketUtil.LocalNow;
                reserveNo_ = reserveNo;
            }

            /// <summary>
            /// Builds a PrintQuery with colour correction and monochrome mode both off.
            /// </summary>
            private PrintQuery makeNewQuery()
            {
                bool useColorCorrection = false;
                bool monochromeMode = false;
                return new PrintQuery(useColorCorrection, monochromeMode);
            }

            public UserCardPrintState getPrintState()
            {
                return printState_;
            }

            /// <summary>
            /// True for any result other than PrintError.Normal; needs CmnQuery, so only valid
            /// after setup.
            /// </summary>
            public bool hasSomeError()
            {
                return CmnQuery.Result != PrintError.Normal;
            }

            /// <summary>
            /// Converts the raw PrintLib result into the game's main and sub codes and a debug
            /// message and formats those three; the user message is discarded.
            /// </summary>
            public string getPrintLogErrorLog()
            {
                int main;
                int sub;
                string debugmsg;
                string usermsg;
                CardMaker.Common.PrintLib.convertToGameError(out main, out sub, out debugmsg, out usermsg, CmnQuery.Result);
                return string.Format("main:{0} sub:{1} msg:{2}", main, sub, debugmsg);
            }
        };

        public CHUPrintQueue()
        {
        }

        public void addOnStateChanged(UnityEngine.Events.UnityAction call)
        {
            onStateChanged_.AddListener(call);
        }

        public void removeOnStateChanged(UnityEngine.Events.UnityAction call)
        {
            onStateChanged_.RemoveListener(call);
        }

        /// <summary>
        /// A listener added while NetworkErrored is already true is called at once, so it cannot
        /// miss an error raised before it subscribed.
        /// </summary>
        public void addOnNetworkError(UnityEngine.Events.UnityAction call)
        {
            onStateNetworkError_.AddListener(call);
            if (NetworkErrored) { call(); }
        }

        public void removeOnNetworkError(UnityEngine.Events.UnityAction call)
        {
            onStateNetworkError_.RemoveListener(call);
        }

        /// <summary>印刷予約受付可能状態を返す</summary>
        public bool Acceptable { get { return (!IsMaxReserved && !PrintErrored && !NetworkErrored); } }

        /// <summary>印刷予約数が最大数に到達したか</summary>
        public bool IsMaxReserved { get { return CHUStatic.Settings.MaxPrints <= NumReserved; } }

        /// <summary>使用する印刷機能にアクセスするためのライブラリ</summary>
        public PrintLib PrintLib { get; set; }

        /// <summary>印刷予約数</summary>
        public int NumReserved
        {
            get { return numReserved_; }
            private set { numReserved_ = value; }
        }

        /// <summary>印刷要求完了数</summary>
        public int NumQueried
        {
            get { return numQueried_; }
            private set { numQueried_ = value; }
        }

        /// <summary>印刷終了数</summary>
        public int NumPrinted
        {
            get { return numPrinted_; }
            private set { numPrinted_ = value; }
        }

        /// <summary>
        /// True once pop or cancellation has reached every reserved slot.
        /// </summary>
        public bool IsQueryAllReserved { get { return NumReserved <= NumQueried; } }

        /// <summary>
        /// True once every reserved slot is finished; empty slots count as finished as soon as
        /// pushEmpty adds them.
        /// </summary>
        public bool IsPrintAllEnd { get { return NumReserved <= NumPrinted; } }

        public bool PrintErrored { get { return printErrored_; } }

        public bool NetworkErrored { get { return networkErrored_; } set { networkErrored_ = value; } }

        /// <summary>
        /// True once the machine has entered NetError.
        /// </summary>
        public bool IsEndOnNetworkError { get { return (State)mode_.get() == State.NetError; } }

        /// <summary>印刷待ちリストの最後尾にクエリを追加する</summary>
        public void push(CHUQuery query)
        {
            // A push beyond MaxPrints is dropped without telling the caller, which is why
            // Acceptable or IsMaxReserved is checked first.
            if (IsMaxReserved) { return; }
            printQueries_[NumReserved] = query;
            NumReserved++;
            onStateChanged_.Invoke();
        }

        /// <summary>空枠を印刷待ちリストの最後尾に追加する</summary>
        public void pushEmpty()
        {
            if (IsMaxReserved) { return; }
            printQueries_[NumReserved] = null;
            NumReserved++;
            NumPrinted++;   // ダミーの為、即印刷済みにしておく
            onStateChanged_.Invoke();
        }

        /// <summary>印刷が未実施の予約を取り消す</summary>
        public void cancelUnqueriedReservations()
        {
            // Example: 5 reserved with 2 popped nulls slots 2 to 4 and sets NumQueried to 5;
            // NumPrinted is untouched, and listeners fire only if something was cancelled.
            if (IsQueryAllReserved) { return; }
            while (!IsQueryAllReserved)
            {
                printQueries_[NumQueried] = null;
                NumQueried++;
            }
            onStateChanged_.Invoke();
        }

        /// <summary>
        /// Resets the three counters only; slot contents and the current state are kept.
        /// </summary>
        public void clear()
        {
            NumReserved = 0;
            NumQueried = 0;
            NumPrinted = 0;
        }

        private void Start()
        {
            // Both arrays are sized once from MaxPrints, which bounds every index used by push,
            // pop and finishPrinting.
            printQueries_ = new CHUQuery[CHUStatic.Settings.MaxPrints];
            printResult_ = new CHUQuery[CHUStatic.Settings.MaxPrints];

            // Without a CommonContext PrintLib stays unassigned, and the state handlers
            // dereference it, so it must then be set through the property.
            if (CommonContext.Instance)
            {
                PrintLib = CommonContext.Instance.PrintLib;
            }

            if (null != prefabBase_)
            {
                var info = Utility.Instantiate(prefabBase_, transform);
                info.transform.SetAsFirstSibling();
                animatorBase_ = info.GetComponent<Animator>();
            }

            // mode_ is created after the arrays and PrintLib are in place because its handlers use
            // them.
            mode_ = new Mode<CHUPrintQueue, State>(this);
        }

        private void Update()
        {
            mode_.update();
        }

        private void clearTimeGauge()
        {
            if (timeGauge_ == null) { return; }

            for (int i = 0; i < timeGauge_.Length; i++)
            {
                timeGauge_[i].SetActive(false);
            }
        }

        /// <summary>
        /// Example: with 10 segments, a 35 s total and 14 s elapsed, rate is 0.4 and num is 4, so
        /// segments 0 to 4 are lit. num is capped at the last index, so running past the total
        /// keeps the gauge full, and segments only turn off through clearTimeGauge.
        /// </summary>
        private void updateTimeGauge()
        {
            if (timeGauge_ == null) { return; }

            time_ += Time.deltaTime;

            // Guards the division below when Accept_Init never set a total, falling back to the
            // normal print time.
            if (Mathf.Abs(totalTime_) < 0.1f)
            {
                totalTime_ = TotalTime_Normal;
            }

            float rate = time_ / totalTime_;
            int num = Mathf.FloorToInt(timeGauge_.Length * rate);
            num = Mathf.Min(timeGauge_.Length - 1, num);
            for (int i = 0; i <= num; i++)
            {
                if (!timeGauge_[i].activeSelf)
                {
                    timeGauge_[i].SetActive(true);
                }
            }
        }

        /// <summary>
        /// Releases the query's print resources, stores it in printResult_ and counts it printed.
        /// It then goes to Restore after a printer-error recovery or to Finish otherwise; with no
        /// current query only the state change happens.
        /// </summary>
        private void finishPrinting(bool restore)
        {
            if (query_ != null)
            {
                query_.CmnQuery.disposeResources();

                printResult_[NumPrinted] = query_;
                NumPrinted++;
                query_ = null;
            }

            if (restore)
            {
                mode_.set(State.Restore);
            }
            else
            {
                mode_.set(State.Finish);
            }
        }

        private void toNetworkError()
        {
            // No second dialog is opened for an error that was already flagged.
            if (!NetworkErrored)
            {
                CHUContext.Instance.createNetworkErrorDialog(onClickNetError);
            }

            // The current query is dropped without being counted printed, so IsPrintAllEnd stays
            // false for it.
            if (query_ != null)
            {
                query_.CmnQuery.disposeResources();
                query_ = null;
            }

            // animatorBase_ is used whenever animator_ is set, so the two must exist together.
            if (null != animator_ )
            {
                animator_.SetTrigger(CHUStatic.AnimID_Reset);
                animatorBase_.SetTrigger(CHUStatic.AnimID_Reset);
                animatorBase_.ResetTrigger(CHUStatic.AnimID_In);
            }
            onStateNetworkError_.Invoke();
            mode_.set(State.NetError);
        }

        private void onClickNetError(CHUDialog dialog, int selected)
        {
             // Any button on the network error dialog ends the session by loading the CHUEnd scene
             // as the only scene.
             CommonContext.Instance.loadScene(Scene.CHUEnd, UnityEngine.SceneManagement.LoadSceneMode.Single);
        }

        /// <summary>
        /// Returns the first non-null slot from NumQueried onward and moves NumQueried past it. For
        /// slots [null, A] with NumQueried 0 it returns A and sets NumQueried to 2; with only nulls
        /// left it returns null and leaves NumQueried as it was.
        /// </summary>
        private CHUQuery pop()
        {
            for (int index = NumQueried; index < NumReserved; index++)
            {
                if (printQueries_[index] != null)
                {
                    NumQueried = index + 1;
                    var ret = printQueries_[index];
                    printQueries_[index] = null;
                    onStateChanged_.Invoke();
                    return ret;
                }
            }
            return null;
        }

        //*********************************************
        private void Init_Init()
        {
            // Disposes every reserved and finished query and the current one, so nothing from an
            // earlier round stays alive.
            for (int i = 0; i < printQueries_.Length; i++)
            {
                if (printQueries_[i] != null)
                {
                    printQueries_[i].CmnQuery.dispose();
                    printQueries_[i] = null;
                }
                if (printResult_[i] != null)
                {
                    printResult_[i].CmnQuery.dispose();
                    printResult_[i] = null;
                }
            }
            
            if (query_ != null)
            {
                query_.CmnQuery.dispose();
                query_ = null;
            }

            clearTimeGauge();
            NumReserved = 0;
            NumPrinted = 0;

            mode_.set(State.Ready);
        }

        //*********************************************
        private void Ready_Init()
        {
            clearTimeGauge();
        }

        /// <summary>
        /// Waits for PrintLib to be ready. On a network error the pending reservations are
        /// cancelled and the state jumps to NetError directly, without the dialog or network error
        /// listeners; otherwise the next query is popped.
        /// </summary>
        private void Ready_Proc()
        {
            if (!PrintLib.IsReady) { return; }

            if (NetworkErrored)
            {
                cancelUnqueriedReservations();
                mode_.set(State.NetError);
                return;
            }

            query_ = pop();

            if (query_ != null)
            {
                mode_.set(State.Accept);
            }
        }

        //*********************************************
        private void Accept_Init()
        {
            // Without a CHUContext no subtract packet is sent and Accept_Proc goes straight to the
            // print request, skipping timer, sound, animation and the gauge total.
            if (!CHUContext.Exists)
            {
                packet_ = null;
                return;
            }
            var context = CHUContext.Instance;

            // Before printing, the eco bonus is removed, the print start is logged and the header
            // timer is paused in its printing display; Wait_Proc lifts the pause.
            context.User.removeEcoBonusReal();

            context.User.logPrintStart();
            var timer = context.UIHeader.Timer;
            timer.Pause2 = true;
            timer.State = CommonTimer.State_InPrinting;

            CommonContext cmCxt = CommonContext.Instance;
            cmCxt.SoundManager.play(SoundManager.Project.CHU, CHUSound.Se.IDCardPrinting1 , 1.0f, false, Priority.SE);

            if (null != animator_)
            {
                animator_.SetTrigger(CHUStatic.AnimID_Accept);
                animatorBase_.SetTrigger(CHUStatic.AnimID_In);
            }

            // Holo prints get the longer gauge time, 55 s against 35 s.
            totalTime_ = query_.CmnQuery.isHolo_ ? TotalTime_Holo : TotalTime_Normal;

            clearTimeGauge();

            packet_ = new PacketUpsertUserPrintSubtract(context.User, query_.getPrintState());
        }

        private void Accept_Proc()
        {
            if (packet_ != null)
            {
                // While a packet exists the method returns after polling it, so the print request
                // waits at least one frame after Done; an Error drops the query through
                // toNetworkError.
                switch (packet_.proc())
                {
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

            // addRequest is retried every frame until PrintLib accepts the query.
            if (PrintLib.addRequest(out future_, query_.CmnQuery) == PrintLib.Result.Success)
            {
                mode_.set(State.Print);
            }
        }

        //*********************************************
        private void Print_Init()
        {
            // Restart also enters Print, so a resubmitted query counts its time from zero again.
            time_ = 0;
        }

        private void Print_Proc()
        {
            updateTimeGauge();

            // On completion, Normal leads to the success log; any other result sets printErrored_,
            // tells listeners that reservations are now blocked, and logs the error.
            if (future_.IsReady)
            {
                if (query_.CmnQuery.Result == PrintError.Normal)
                {
                    // Each successful holo print increments the holo count kept in the backup
                    // settings.
                    if (query_.CmnQuery.isHolo_)
                    {
                        var backupSetting = CommonContext.Instance.AMManager.Backup.Setting;
                        backupSetting.incrementHoloPrintCount();
                    }

                    mode_.set(State.PrintLog);
                }
                else
                {
                    printErrored_ = true;
                    onStateChanged_.Invoke();
                    mode_.set(State.PrintErrorLog);
                }
            }
        }

        //*********************************************

        private void PrintLog_Init()
        {
            // One print is added to this game's bookkeeping before the log packet, so it is
            // counted even if logging fails.
            CommonContext.Instance.AMManager.Backup.Bookkeep.addPrintNum(
                CommonStatic.Game.Chunithm,
                1,
                false,
                false
                );

            // If a network error was flagged meanwhile, the log is skipped and the query is
            // dropped through toNetworkError.
            if (NetworkErrored)
            {
                toNetworkError();
            }
            else
            {
                packet_ = new PacketUpsertUserPrintlog(CHUContext.Instance.User, query_, PrintLib.Serial);
            }
        }

        /// <summary>
        /// Done finishes the query normally; Error notifies listeners and then drops it as a
        /// network error.
        /// </summary>
        private void PrintLog_Proc()
        {
            switch (packet_.proc())
            {
                case PacketBase.State.Done:
                    packet_ = null;
                    finishPrinting(false);
                    break;

                case PacketBase.State.Error:
                    onStateChanged_.Invoke();
                    packet_ = null;
                    toNetworkError();
                    break;
            }
        }

        //*********************************************
        private void Finish_Init()
        {
            CommonContext cmCxt = CommonContext.Instance;
            if (cmCxt)
            {
                cmCxt.SoundManager.play(SoundManager.Project.CHU, CHUSound.Se.PrintedIDCard, 1.0f, false, Priority.SE);
                cmCxt.SoundManager.play(SoundManager.Project.CHU, CHUSound.Se.CHU018, 1.0f, false, Priority.SE);
            }

            // Without an animator the next query is popped at once, returning to Ready when none
            // is left; with one, Finish_Proc waits for the animation first.
            if (null == animator_)
            {
                onStateChanged_.Invoke();
                query_ = pop();

                if (query_ == null)
                {
                    mode_.set(State.Ready);
                }
                else
                {
                    mode_.set(State.Accept);
                }
            }
            else
            {
                animator_.SetTrigger(CHUStatic.AnimID_Finish1);
            }
        }

        private void Finish_Proc()
        {
            // Waits until animator layer 1 is back in its idle state before popping the next
            // query.
            if (animator_.GetCurrentAnimatorStateInfo(1).shortNameHash != CHUStatic.AnimID_Idle)
            {
                return;
            }

            onStateChanged_.Invoke();
            query_ = pop();

            // With nothing left, both animators play out and Wait hands the timer back. Otherwise
            // only the finish triggers fire and the next query goes straight to Accept.
            if (query_ == null)
            {
                animator_.SetTrigger(CHUStatic.AnimID_Out);
                animator_.SetTrigger(CHUStatic.AnimID_Finish);

                animatorBase_.SetTrigger(CHUStatic.AnimID_Out);
                animatorBase_.SetTrigger(CHUStatic.AnimID_Finish);

                mode_.set(State.Wait);
            }
            else
            {
                animator_.SetTrigger(CHUStatic.AnimID_Finish);
                animatorBase_.SetTrigger(CHUStatic.AnimID_Finish);
                mode_.set(State.Accept);
            }
        }

        private void Wait_Proc()
        {
            var currState = animator_.GetCurrentAnimatorStateInfo(0);

            // Leaves Wait once layer 0 is idle or its Out animation has played through at least
            // once (normalizedTime 1.0 or more).
            if ( CHUStatic.AnimID_Idle == currState.shortNameHash
                 || (CHUStatic.AnimID_Out == currState.shortNameHash && 1.0f <= currState.normalizedTime )
                )
            {
                // Lifts the pause set in Accept_Init and shows the timer again unless it is
                // hidden.
                var timer = CHUContext.Instance.UIHeader.Timer;
                timer.Pause2 = false;
                if (!timer.IsHide)
                {
                    timer.State = CommonTimer.State_Visible;
                }
                mode_.set(State.Ready);
            }
        }

        //*********************************************
        private void PrintErrorLog_Init()
        {
            // Logs the failed print with the same packet type used for a successful one.
            packet_ = new PacketUpsertUserPrintlog(CHUContext.Instance.User, query_, PrintLib.Serial);
        }

        private void PrintErrorLog_Proc()
        {
            switch (packet_.proc())
            {
                // The log's outcome is ignored: success and failure both lead to the error dialog.
                case PacketBase.State.Done:
                case PacketBase.State.Error:
                    packet_ = null;
                    mode_.set(State.PrintError);
                    break;
            }
        }

        private void onFinishPrintError(CommonPrinterErrorDialog.Result result)
        {
            var cmCxt = CommonContext.Instance;
            // Test mode is re-enabled and PrintLib cleared for every dialog result, undoing what
            // PrintError_Init switched off.
            cmCxt.EnableTestMode = true;
            PrintLib.clear();
            switch (result)
            {
                case CommonPrinterErrorDialog.Result.Success:
                    printErrored_ = false;
                    onStateChanged_.Invoke();
                    printErrorDialog_ = null;
                    // On Success, a query built for a PrintLib API older than Ver_1_6 is reset and
                    // resubmitted through Restart; newer ones are recorded as finished and
                    // continue through Restore.
                    if (query_ != null && (int)query_.CmnQuery.API < (int)PrintLib.APIVersion.Ver_1_6)
                    {
                        query_.CmnQuery.reset();
                        mode_.set(State.Restart);
                    }
                    else
                    {
                        finishPrinting(true);
                    }
                    break;
                // TestMode leaves the queue in PrintError, with printErrored_ still set, and
                // switches to test mode.
                case CommonPrinterErrorDialog.Result.TestMode:
                    cmCxt.loadTestMode();
                    break;
            }
        }

        //*********************************************
        private void PrintError_Init()
        {
            // Test mode stays off while the printer error dialog is open.
            CommonContext.Instance.EnableTestMode = false;

            if (null == printErrorDialog_)
            {
                var dialog = CommonContext.Instance.ContextUI.createPrintErrorDialog();
                // The dialog gets the raw result as a ushort code and whether wrong material
                // caused it, and answers through onFinishPrintError.
                dialog.initialize((ushort)query_.CmnQuery.Result, query_.CmnQuery.IsIncorrectMaterial, onFinishPrintError);
                printErrorDialog_ = dialog.gameObject;
            }
        }

        //*********************************************
        private void Restart_Init()
        {
        }

        /// <summary>
        /// Resubmits the reset query, retried every frame until PrintLib accepts it, then resumes
        /// in Print.
        /// </summary>
        private void Restart_Proc()
        {
            if (PrintLib.addRequest(out future_, query_.CmnQuery) == PrintLib.Result.Success)
            {
                mode_.set(State.Print);
            }
        }

        //*********************************************
        private void Restore_Init()
        {
            // Same flow as Finish_Init minus the completion sounds, used when a printer error
            // ended the query without a resubmit.
            if (null == animator_)
            {
                onStateChanged_.Invoke();
                query_ = pop();

                if (query_ == null)
                {
                    mode_.set(State.Ready);
                }
                else
                {
                    mode_.set(State.Accept);
                }
            }
            else
            {
                animator_.SetTrigger(CHUStatic.AnimID_Finish1);
            }
        }

        /// <summary>
        /// Shares Finish_Proc, so after the animation the next query is popped or the queue plays
        /// out into Wait.
        /// </summary>
        private void Restore_Proc()
        {
            Finish_Proc();
        }
    }
}
