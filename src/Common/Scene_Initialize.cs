/*
 * Runs the startup self-test, checking the printer, touch panel, coin setting and delivery server
 * in turn and writing GOOD or BAD on the self-test message rows. A Mode state machine moves
 * through the State values; each value has methods named <State>_Init and optionally <State>_Proc,
 * and Update advances the mode once per frame. A failed check records an AMDaemon error but does
 * not stop the sequence. LoadAdvertise_Init reads that error flag and opens the error scene
 * instead of the advertise scene. A warning animation plays before the scene is left, until one
 * error-free run has reached the advertise scene, which a static flag records.
 */
using UnityEngine;
using System.Diagnostics;

namespace CardMaker.Common
{
    public class Scene_Initialize : MonoBehaviour
    {
        #region UnityObject

        [SerializeField]
        private GameObject prefabSelfTestMessage_ = null;

        [SerializeField]
        private GameObject prefabContext_ = null;

        [SerializeField]
        private GameObject prefabWarning_ = null;

        #endregion

        public const string GOOD = "GOOD";
        public const string BAD = "BAD";

        private enum MessageLine
        {
            Printer = 0,
            TouchPanel = 1,
            CoinAssign = 2,
            Delivery = 3,
        }

        /// <summary>
        /// The checks run in declaration order. CheckDelivery jumps straight to Wait when this
        /// machine is itself the LAN install server.
        /// </summary>
        private enum State
        {
            CheckPrinter,
            CheckTouchPanel,
            CheckCoinAssignment,
            CheckDelivery,
            Wait,
            Warning,
            LoadAdvertise,
        }

        private TestMode.TestModeObject selfTestMessage_ = null;
        /// <summary>
        /// This flag is static, so it survives scene reloads. After an error-free run reaches
        /// Advertise, the warning is skipped on every later pass through this scene within the
        /// process.
        /// </summary>
        private static bool showedWarning_ = false;
        private Mode<Scene_Initialize, State> mode_ = null;
        /// <summary>
        /// The timer is shared by several states: it drives the blinking text while the printer and
        /// delivery checks wait, and it measures the 500 ms pause in Wait. Each state that uses it
        /// resets and restarts it in its Init.
        /// </summary>
        private Stopwatch _timer = null;
        private ContextUI contextUI_ = null;
        private Animator animator_ = null;

        #region Mono

        /// <summary>
        /// The context is cleared and unused assets are unloaded first. A fresh ContextUI and
        /// self-test message are built next, and the state machine starts at CheckPrinter last.
        /// </summary>
        private void Start()
        {
	        var context = CommonContext.Instance;
            context.destroyAllGameObjects(new Transform[] {
                transform, context.transform, context.SoundManager.CRIWARE } );

            context.clear();

            Utility.unloadUnusedAssets();

            this.contextUI_ = Utility.Instantiate(this.prefabContext_).GetComponent<ContextUI>();

            Canvas canvas = this.contextUI_.getCanvas(CommonStatic.CanvasLayer.Main);
            this.selfTestMessage_ = Utility.Instantiate(this.prefabSelfTestMessage_, canvas.transform).GetComponent<TestMode.TestModeObject>();


            this._timer = new Stopwatch();
            this.mode_ = new Mode<Scene_Initialize, State>(this);
            this.mode_.set(State.CheckPrinter);

            Win32.WindowFeedbackSetting = false;
        }
        private void Update()
        {
            this.mode_.update();
        }

        #endregion

        private void CheckPrinter_Init()
        {
            this.selfTestMessage_.setLabelText((int)MessageLine.Printer, "プリンター");

            this._timer.Reset();
            this._timer.Start();

            // A printer library still in the Init state is restarted here, and CheckPrinter_Proc
            // then polls its status.
            PrintLib printLib = ContextBase<CommonContext>.Instance.PrintLib;
            if (printLib.status == PrintLib.Status.Init)
            {
                printLib.restart();
            }
        }
        /// <summary>
        /// Init and Wait keep the row blinking and retry on the next frame. Any other status ends
        /// the check: ErrorSelect, ErrorOpen and ErrorInitialize all map to
        /// ErrorNo_PrinterNotFound, ErrorRFIDCommError maps to its own number, and everything else
        /// counts as GOOD. For example, ErrorOpen sets ErrorNo_PrinterNotFound, shows BAD and still
        /// moves on to the touch panel.
        /// </summary>
        private void CheckPrinter_Proc()
        {
            int error = 0;
            PrintLib printLib = ContextBase<CommonContext>.Instance.PrintLib;
            switch (printLib.status)
            {
                case PrintLib.Status.Init:
                case PrintLib.Status.Wait:
                    this.selfTestMessage_.setValueString((int)MessageLine.Printer, Utility.isBlinkDisp(this._timer) ? "初期化中" : string.Empty);
                    return;
                case PrintLib.Status.ErrorSelect:
                case PrintLib.Status.ErrorOpen:
                case PrintLib.Status.ErrorInitialize:
                    error = CommonStatic.ErrorNo_PrinterNotFound;
                    break;
                case PrintLib.Status.ErrorRFIDCommError:
                    error = CommonStatic.ErrorNo_PrinterRFIDCommError;
                    break;
                default:
                    break;
            }

            if (error != 0)
            {
                AMDaemon.Error.Set(error);
                this.selfTestMessage_.setValueString((int)MessageLine.Printer, BAD);
            }
            else
            {
                this.selfTestMessage_.setValueString((int)MessageLine.Printer, GOOD);
            }
            this.mode_.set(State.CheckTouchPanel);
        }

        private void CheckTouchPanel_Init()
        {
            this._timer.Stop();

            this.selfTestMessage_.setLabelText((int)MessageLine.TouchPanel, "タッチパネル");

            // The DummyTouchPanel setting forces GOOD without asking Unity whether touch is
            // supported.
            if (CommonStatic.Settings.DummyTouchPanel)
            {
                this.selfTestMessage_.setValueString((int)MessageLine.TouchPanel, GOOD);
                this.mode_.set(State.CheckCoinAssignment);
                return;
            }

            if (!UnityEngine.Input.touchSupported)
            {
                AMDaemon.Error.Set(CommonStatic.ErrorNo_TouchPanelNotFound);
                this.selfTestMessage_.setValueString((int)MessageLine.TouchPanel, BAD);
            }
            else
            {
                this.selfTestMessage_.setValueString((int)MessageLine.TouchPanel, GOOD);
            }
            this.mode_.set(State.CheckCoinAssignment);
        }
        private void CheckCoinAssignment_Init()
        {
            this._timer.Stop();

            this.selfTestMessage_.setLabelText((int)MessageLine.CoinAssign, "コイン設定");

            // Only a coin-to-credit ratio of 1 or 2 passes. A value of 0, 3 or more sets
            // ErrorNo_WrongCoinAssignment and shows BAD.
            switch (AMDaemon.Credit.Config.CoinToCredit)
            {
                case 1:
                case 2:
                    this.selfTestMessage_.setValueString((int)MessageLine.CoinAssign, GOOD);
                    break;
                default:
                    AMDaemon.Error.Set(CommonStatic.ErrorNo_WrongCoinAssignment);
                    this.selfTestMessage_.setValueString((int)MessageLine.CoinAssign, BAD);
                    break;
            }
            this.mode_.set(State.CheckDelivery);
        }

        /// <summary>
        /// On the LAN install server the search is skipped and the Delivery row is never labelled.
        /// </summary>
        private void CheckDelivery_Init()
        {
            if (AMDaemon.LanInstall.IsServer)
            {
                this.mode_.set(State.Wait);
                return;
            }

            this._timer.Reset();
            this._timer.Start();
            this.selfTestMessage_.setLabelText((int)MessageLine.Delivery, "配信サーバーの探索");

        }
        /// <summary>
        /// This runs every frame, and the check ends only once at least one server is counted. The
        /// state has no time-out of its own.
        /// </summary>
        private void CheckDelivery_Proc()
        {
            if (0 < AMDaemon.LanInstall.ServerCount)
            {
                this.selfTestMessage_.setValueString((int)MessageLine.Delivery, GOOD);
                this.mode_.set(State.Wait);
            }
            else
            {
                this.selfTestMessage_.setValueString((int)MessageLine.Delivery, Utility.isBlinkDisp(this._timer) ? "CHECKING..." : string.Empty);
            }
        }

        private void Wait_Init()
        {
            this._timer.Reset();
            this._timer.Start();
        }
        /// <summary>
        /// The finished results stay on screen for at least 500 ms before the warning step.
        /// </summary>
        private void Wait_Proc()
        {
            if (500 <= this._timer.ElapsedMilliseconds)
            {
                this.mode_.set(State.Warning);
            }
        }

        /// <summary>
        /// The self-test rows are cleared before the warning appears. If the warning was already
        /// shown, the state switches to LoadAdvertise inside this Init and no warning prefab is
        /// created.
        /// </summary>
        private void Warning_Init()
        {
            this._timer.Stop();
            this.selfTestMessage_.clearAll();

            if (Scene_Initialize.showedWarning_)
            {
                this.mode_.set(State.LoadAdvertise);
            }
            else
            {
                Canvas canvas = this.contextUI_.getCanvas(CommonStatic.CanvasLayer.Warning);
                this.animator_ = Utility.Instantiate(this.prefabWarning_, canvas.transform).GetComponent<Animator>();
            }
        }
        /// <summary>
        /// normalizedTime reaches 1 once the current state on layer 0 has played through one time.
        /// The scene therefore moves on at the end of the warning animation's first run.
        /// </summary>
        private void Warning_Proc()
        {
            AnimatorStateInfo state = this.animator_.GetCurrentAnimatorStateInfo(0);
            if (1f <= state.normalizedTime)
            {
                this.mode_.set(State.LoadAdvertise);
            }
        }

        /// <summary>
        /// Any AMDaemon error set by the checks sends the game to the error scene. Only the
        /// error-free path marks the warning as shown, so after an error the warning plays again on
        /// the next pass.
        /// </summary>
        private void LoadAdvertise_Init()
        {
            if (AMDaemon.Error.IsOccurred)
            {
                ContextBase<CommonContext>.Instance.loadScene(Scenes.Scene.Error);
            }
            else
            {
                Scene_Initialize.showedWarning_ = true;
                ContextBase<CommonContext>.Instance.loadScene(Scenes.Scene.Advertise);
            }
        }
    }
}
