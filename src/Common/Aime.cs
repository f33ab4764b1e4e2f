/*
 * Runs the first Aime card reader through a state machine. Awake creates the mode, and each Update
 * advances the mode and then steps the head of a small LED animation queue. Callers only set
 * request flags through startScan and startCancel, and the states consume them. Init takes unit 0
 * and Ready waits for a scan request. Start restarts the reader with UpdateCardInfo, and Scan
 * polls until a confirm, a result or an error. End holds the result until the next request, Cancel
 * and Cancelling stop the reader and return to Ready, and Error waits for a unit to appear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Specialized;

using AMDaemon;

namespace CardMaker.Common
{
    public class Aime : MonoBehaviour
    {
        enum State
        { 
            Init = 0,
            Ready,
            Start,
            Scan,
            Cancel,
            Cancelling,
            End,
            Confirm,
            Error,
        }

        /// <summary>
        /// Capacity of the LED queue; pushing a third animation drops the oldest one.
        /// </summary>
        const int MaxLEDProc = 2;

        /// <summary>
        /// Each flag is a distinct power of two, so the BitVector32 indexer reads and writes one
        /// bit. Error and Confirm are status bits set by state init/term handlers, the Request bits
        /// come from public calls, and the last two are settings.
        /// </summary>
        const int Flag_Error = 1 << 0;
        const int Flag_Initialized = 1 << 1;
        const int Flag_Confirm = 1 << 2;
        const int Flag_RequestScan = 1 << 3;
        const int Flag_RequestCancel = 1 << 4;
        const int Flag_SuppressErrorLED = 1 << 5;
        const int Flag_BlinkScanLED = 1 << 6;

        Mode<Aime, State> mode_;

        AimeUnit aimeUnit_ = null;
        AimeResult aimeResult_ = null;
        BitVector32 flags_ = new BitVector32();

        int numLEDProc_ = 0;
        
        /// <summary>
        /// Pairs an LED status with the enumerator that animates it. The status is kept so that
        /// popAnimeLED(status) can remove a particular animation.
        /// </summary>
        struct LEDProc
        {
           public AimeLedStatus status_;
           public IEnumerator proc_;
        }
        /// <summary>
        /// Used as a queue with its head at index 0 and numLEDProc_ slots filled. Only the head is
        /// advanced in Update.
        /// </summary>
        LEDProc[] LEDProc_ = new LEDProc[MaxLEDProc];

        public bool IsValid { get { return (null != aimeUnit_); } }
        public bool IsEnd { get { return (State.End == mode_.get()); } }
        public bool IsScan { get { return (State.Scan == mode_.get()); } }
        public bool IsError { get { return flags_[Flag_Error]; } }
        public bool IsReady { get { return (State.Ready == mode_.get()); } }
        public bool IsCancelling { get { State s = mode_.get(); return ((State.Cancel == s) || (State.Cancelling == s)); } }
        public bool IsComfirm { get { return flags_[Flag_Confirm];  } }
        public AimeResult AimeResult { get { return aimeResult_; } }
        /// <summary>
        /// Reads aimeUnit_ directly, so it throws when no unit was acquired (IsValid false).
        /// </summary>
        public AimeErrorInfo AimeErrorInfo { get { return aimeUnit_.ErrorInfo; } }

        /// <summary>
        /// The request is always recorded. From Error or Confirm the mode jumps straight to Start.
        /// In Ready the flag is seen by Ready_Proc, and in End it sends the mode through Init and
        /// Ready back to Start, because the flag stays set until Scan_Proc clears it.
        /// </summary>
        public void startScan()
        {
            flags_[Flag_RequestScan] = true;
            if (IsError || IsComfirm) {
                mode_.set(State.Start);
            }
        }

        /// <summary>
        /// Only sets a flag, which Scan_Proc and End_Proc act on. A request made in Ready stays
        /// pending until Start_Init clears it.
        /// </summary>
        public void startCancel()
        {
            flags_[Flag_RequestCancel] = true;
        }

        public bool SuppressErrorLED
        {
            get { return flags_[Flag_SuppressErrorLED]; }
            set { flags_[Flag_SuppressErrorLED] = value; }
        }

        /// <summary>
        /// Changing this during a scan rebuilds the scanning animation through Scan_Init, which
        /// replaces the old one with the new blink mode.
        /// </summary>
        public bool BlinkScanLED
        {
            get { return flags_[Flag_BlinkScanLED]; }
            set
            {
                flags_[Flag_BlinkScanLED] = value;
                if (IsScan) {
                    Scan_Init();
                }
            }
        }

        public void pushSuccessLED()
        {
            // With step 2 and duration 2, the LED lights on the first frame (time starts at step)
            // and the animation ends about 2 s later, so it shows one lit period.
            pushAimeLED(2f, 2f, AimeLedStatus.Success);
        }

        public void pushErrorLED()
        {
            // With step 0.25 and duration 3, the LED toggles every 0.25 s, which is about twelve
            // toggles before it is switched off.
            pushAimeLED(0.25f, 3f, AimeLedStatus.Error);
        }

        /// <summary>
        /// Clears every flag, including SuppressErrorLED and BlinkScanLED, drops the result and
        /// drains the LED queue. The last pop turns the LED off if a unit exists. The mode then
        /// restarts at Init, which looks up the unit again.
        /// </summary>
        public void reset()
        {
            flags_ = new BitVector32();
            aimeResult_ = null;
            while(0 < numLEDProc_) {
                popAnimeLED();
            }
            mode_.set(State.Init);
        }

        public static void sendLogEnter(uint aimeId)
        {
            AMDaemon.Aime.SendLog(new AimeId(aimeId), AimeLogStatus.Login);
        }

        public static void sendLogLeave(uint aimeId, int costs)
        {
            // A cost of 0 or less sends a plain logout; a positive cost is passed along with a 0
            // argument.
            if (0 >= costs) {
                AMDaemon.Aime.SendLog(new AimeId(aimeId), AimeLogStatus.Logout);
            } else {
                AMDaemon.Aime.SendLog(new AimeId(aimeId), AimeLogStatus.Logout, 0, costs);
            }
        }

//--------------------------------------------------------------------------------
//  メインロジック
//

        void Awake()
        {
            mode_ = new Mode<Aime, State>(this);
            flags_ = new BitVector32();
        }

        void Update()
        {
            // The mode runs before the LED step, so an animation that a state handler queues at
            // the head takes its first step in the same frame.
            mode_.update();
            if (0 < numLEDProc_) {
                // When the head enumerator finishes it is removed, and the next entry starts
                // stepping on the following frame.
                if (!LEDProc_[0].proc_.MoveNext()) {
                    popAnimeLED();
                }
            }
        }

        void OnDestroy()
        {
            if (null != aimeUnit_) {
                aimeUnit_.Cancel();
                aimeUnit_.SetLedStatus(AimeLedStatus.Off);
                aimeUnit_ = null;
            }
        }

//--------------------------------------------------------------------------------
//  LED制御
//

        void popAnimeLED()
        {
            // Removes the head, shifts the remaining entries forward and clears the freed tail
            // slot. The LED is switched off only when the queue becomes empty; otherwise the next
            // animation sets it.
            if (numLEDProc_ <= 0) {
                return;
            }

            for (int i = 1; i < MaxLEDProc; i++) {
                LEDProc_[i - 1] = LEDProc_[i];
            }
            --numLEDProc_;
            LEDProc_[numLEDProc_].status_ = AimeLedStatus.Off;
            LEDProc_[numLEDProc_].proc_ = null;
            if (numLEDProc_ <= 0 && null != aimeUnit_) {
                aimeUnit_.SetLedStatus(AimeLedStatus.Off);
            }
        }

        /// <summary>
        /// Removes the first entry whose status matches, wherever it sits in the queue. If none
        /// matches, nothing changes.
        /// </summary>
        void popAnimeLED(AimeLedStatus status)
        {
            if (numLEDProc_ <= 0) {
                return;
            }

            int n = 0;
            for (; n < MaxLEDProc; n++) {
                if (LEDProc_[n].status_ == status) {
                    break;
                }
            }
            if (MaxLEDProc <= n) {
                return;
            }

            for (int i = n + 1; i < MaxLEDProc; i++) {
                LEDProc_[i - 1] = LEDProc_[i];
            }
            --numLEDProc_;
            LEDProc_[numLEDProc_].status_ = AimeLedStatus.Off;
            LEDProc_[numLEDProc_].proc_ = null;
            if (numLEDProc_ <= 0 && null != aimeUnit_) {
                aimeUnit_.SetLedStatus(AimeLedStatus.Off);
            }
        }

        void pushAimeLED(float step, float duration, AimeLedStatus led)
        {
            // Nothing is queued without a unit. When the queue is full the head is dropped, and
            // the new entry is appended at the tail, so it runs only after the entries ahead of it
            // finish.
            if (null == aimeUnit_) {
                return;
            }

            if (MaxLEDProc <= numLEDProc_) {
                popAnimeLED();
            }

            LEDProc_[numLEDProc_].status_ = led;
            LEDProc_[numLEDProc_].proc_ = procAimeLED(step, duration, led);
            numLEDProc_++;
        }

        /// <summary>
        /// Empties the queue without touching the physical LED state.
        /// </summary>
        void clearAimeLED()
        {
            for (int i = 0; i < MaxLEDProc; i++) {
                LEDProc_[i].status_ = AimeLedStatus.Off;
                LEDProc_[i].proc_ = null;
            }
            numLEDProc_ = 0;
        }

        /// <summary>
        /// A step of 0 or less keeps the LED steadily on. A positive step toggles it each time the
        /// accumulated time passes step, starting lit on the first frame. A duration of 0 or less
        /// never ends on its own. The enumerator yields once per frame, stops quietly if the unit
        /// is gone, and switches the LED off when duration expires.
        /// </summary>
        IEnumerator procAimeLED(float step, float duration, AimeLedStatus led)
        {
            bool on = false;
            float time = step;
            float total = 0f;

            if (0f >= step) {
                aimeUnit_.SetLedStatus(led);
            }
            while (true) {
                if (null == aimeUnit_) {
                    yield break;
                }

                if (0f < step) {
                    time += Time.deltaTime;
                    if (step < time) {
                        time -= step;
                        on = !on;
                        if (on) {
                            aimeUnit_.SetLedStatus(led);
                        } else {
                            aimeUnit_.SetLedStatus(AimeLedStatus.Off);
                        }
                    }
                }

                if (0f < duration) {
                    total += Time.deltaTime;
                    if (duration <= total) {
                        break;
                    }
                }

                yield return null;
            }
            aimeUnit_.SetLedStatus(AimeLedStatus.Off);
        }

//--------------------------------------------------------------------------------
//  メインロジック
//

        void Init_Init()
        {
            // The unit is cleared first, so a failure here leaves aimeUnit_ null, which is the
            // case Error_Proc retries on.
            aimeUnit_ = null;
            if (0 >= AMDaemon.Aime.UnitCount || AMDaemon.Aime.IsFirmUpdating) {
                mode_.set(State.Error);
                return;
            }
            aimeUnit_ = AMDaemon.Aime.Units[0];
        }

        void Init_Proc()
        {
            // Advances only when the unit is idle or a cancel succeeds; otherwise it tries again
            // next frame.
            if (!aimeUnit_.IsBusy || aimeUnit_.Cancel()) {
                mode_.set(State.Ready);
            }
        }

        void Ready_Init()
        {
            flags_[Flag_Initialized] = true;
        }

        void Ready_Proc()
        {
            if (flags_[Flag_RequestScan]) {
                mode_.set(State.Start);
            }
        }

        void Start_Init()
        {
            // Drops the previous result and any cancel requested before the scan began.
            aimeResult_ = null;
            flags_[Flag_RequestCancel] = false;
            if (null == aimeUnit_) {
                mode_.set(State.Error);
                return;
            }
        }

        void Start_Proc()
        {
            // Retries every frame until the unit accepts the UpdateCardInfo command.
            if (!aimeUnit_.IsBusy || aimeUnit_.Cancel()) {
                if (aimeUnit_.Start(AimeCommand.UpdateCardInfo)) {
                    mode_.set(State.Scan);
                }
            }
        }

        void Scan_Init()
        {
            popAnimeLED(AimeLedStatus.Scanning);
            // Without blinking, step -1 and duration -1 give a steady scanning light that lasts
            // until Scan_Term pops it.
            float step = (BlinkScanLED ? 0.5f : -1f);
            pushAimeLED(step, -1f, AimeLedStatus.Scanning);
        }

        void Scan_Proc()
        {
            // The scan request is consumed here, and a cancel request takes priority over any
            // reader outcome.
            flags_[Flag_RequestScan] = false;
            if (flags_[Flag_RequestCancel]) {
                mode_.set(State.Cancel);
                return;
            }
            if (true == aimeUnit_.IsBusy) {
                if (aimeUnit_.HasConfirm) {
                    mode_.set(State.Confirm);
                    return;
                }
                // busy
            } else {
                // A result moves to End only when its AimeId is valid; a null or invalid result
                // goes to Error.
                if (aimeUnit_.HasResult) {
                    aimeResult_ = aimeUnit_.Result;
                    if (null == aimeResult_ || !aimeResult_.AimeId.IsValid) {
                        mode_.set(State.Error);
                    } else {
                        mode_.set(State.End);
                    }
                    return;
                }
                if (aimeUnit_.HasError) {
                    mode_.set(State.Error);
                    return;
                }
                // Shows the loading indicator while the unit is idle with neither a result nor an
                // error. Scan_Term hides it on every exit from Scan.
                ContextBase<CommonContext>.Instance.ContextUI.Loading = true;
            }
        }

        void Scan_Term()
        {
            ContextBase<CommonContext>.Instance.ContextUI.Loading = false;
            popAnimeLED(AimeLedStatus.Scanning);
        }

        void End_Proc()
        {
            // Cancel takes priority over a new scan. A scan request goes back through Init so the
            // unit is looked up again.
            if (flags_[Flag_RequestCancel]) {
                mode_.set(State.Cancel);
            } else if (flags_[Flag_RequestScan]) {
                mode_.set(State.Init);
            }
        }

        void Cancel_Proc()
        {
            // If Cancel returns false, the mode returns straight to Ready and skips Cancelling.
            if (aimeUnit_.Cancel()) {
                mode_.set(State.Cancelling);
            } else {
                flags_[Flag_RequestCancel] = false;
                mode_.set(State.Ready);
            }
        }

        void Cancelling_Proc()
        {
            flags_[Flag_RequestCancel] = false;
            // Stays in Cancelling until the reader is no longer busy.
            if (!aimeUnit_.IsBusy) {
                mode_.set(State.Ready);
            }
        }

        void Confirm_Init()
        {
            flags_[Flag_Confirm] = true;
        }

        void Confirm_Term()
        {
            flags_[Flag_Confirm] = false;
        }            

        void Error_Init()
        {
            flags_[Flag_Error] = true;
        }

        void Error_Proc()
        {
            // Leaves automatically only when no unit was acquired and one is now present without a
            // firmware update. Errors that occur while a unit is held wait for startScan or reset.
            if (null == aimeUnit_ && 0 < AMDaemon.Aime.UnitCount && !AMDaemon.Aime.IsFirmUpdating) {
                mode_.set(State.Init);
                return;
            }
        }

        void Error_Term()
        {
            flags_[Flag_Error] = false;
        }
    }
}
