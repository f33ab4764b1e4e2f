/*
 * Runs the power-on self-test as a Mode state machine. Start builds CommonContext, ContextUI, the
 * sound manager and the data loader, and Update advances the mode once per frame; each state is
 * handled by methods named <State>_Init and <State>_Proc. The states go from static setup through
 * AMDaemon, the touch panel axes, Aime firmware, printer firmware and printer start to game data,
 * then run the network test when UseNetwork is set, and finally load the Initialize scene. Only a
 * failed game-data load goes to the error scene, while printer and network failures just show BAD.
 */
using System;
using UnityEngine;
using AMDaemon;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using CardMaker.Common.AM;

namespace CardMaker.Common
{
    public class Scene_PowerOnTest : MonoBehaviour
    {
        /// <summary>
        /// This limit applies to the Sntp item while it is busy and is measured from
        /// NetworkTest_Init. After 15000 ms the item shows BAD and counts as a failure.
        /// </summary>
        private const int NetworkTimeout = 15000; // タイムアウト時間(ミリ秒)

        #region UnityObject

        [SerializeField]
        private GameObject _prefabSelfTestMessage = null;

        [SerializeField]
        private GameObject _prefabContext = null;

        [SerializeField]
        private GameObject _prefabCriWareErrorHandler = null;
        [SerializeField]
        private GameObject _prefabCriWareLibraryInitializer = null;

        #endregion

        public const string Message_Initializing = "初期化中";
        public const string Message_Updating = "更新中";
        public const string Message_Restarting = "再起動中";

        /// <summary>
        /// These are the row indices for the device phase. NetworkTest_Init clears the rows, and
        /// the network items then reuse them starting from 0.
        /// </summary>
        private enum MessageLine
        {
            AMDaemon = 0,
            Aime = 1,
            Printer = 2,
            GameData = 3,
        }

        private enum State
        {
            Init,
            InitAMDaemon,
            InitTouchPanel,
            InitAime,
            InitPrinterFirm,
            InitPrinter,
            InitPrinterPost,
            LoadGameData,
            NetworkTest,
            NetworkTestPost,
            LoadInitialize,
            LoadError,
        }

	    public const string GOOD = "GOOD";
	    public const string BAD = "BAD";

        private TestMode.TestModeObject _selfTestMessage = null;
        private Mode<Scene_PowerOnTest, State> _mode = null;
        private CommonContext _commonContext = null;
        private ContextUI _contextUI = null;
        private Stopwatch _timer = null;
        /// <summary>
        /// Holds the enumerator returned by PrintFWLib.update. InitPrinterFirm_Proc advances it
        /// with one MoveNext per frame.
        /// </summary>
        private IEnumerator procFirmwareUpdate_ = null;
        private CommonDataLoader _commonLoader = null;
        /// <summary>
        /// The value is -1 while the AMDaemon network items are tested. It then indexes
        /// _titleServers for the server under test, and NetworkTestPost_Init sets it to the array
        /// length.
        /// </summary>
        private int _currentServer = 0;

        #region NetworkTest
        /// <summary>
        /// The title servers are tested in this order once the AMDaemon phase ends. Their rows are
        /// drawn below the AMDaemon items.
        /// </summary>
        private readonly CommonStatic.Server[] _titleServers = new[]
        {
            CommonStatic.Server.CardMaker,
            CommonStatic.Server.Ongeki,
            CommonStatic.Server.Chunithm,
            CommonStatic.Server.Maimai,
        };
        private const string NetworkTest_Text_NA = "N/A";
        private const string NetworkTest_Text_BAD = "BAD";
        private const string NetworkTest_Text_Good = "GOOD";
        private const string NetworkTest_Text_Check = "CHECK";
	    #endregion

        #region Mono

        /// <summary>
        /// The shared objects are built before any state runs: a new CommonContext GameObject, a
        /// ContextUI registered on it, the self-test message on the main canvas, a SoundManager,
        /// and the CommonDataLoader whose Result LoadGameData polls.
        /// </summary>
        private void Start()
        {
            // メインのコンポーネントを持つゲームオブジェクト
            var context = new GameObject("CommonContext");
            this._commonContext = context.AddComponent<CommonContext>();

            // UIまわり
            this._contextUI = Utility.Instantiate(this._prefabContext).GetComponent<ContextUI>();
            this._commonContext.setContextUI( this._contextUI );

            Canvas canvas = this._commonContext.ContextUI.getCanvas(CommonStatic.CanvasLayer.Main);
            this._selfTestMessage = Utility.Instantiate(this._prefabSelfTestMessage, canvas.transform).GetComponent<TestMode.TestModeObject>();

            Sound.SoundManager soundManager = new Sound.SoundManager();
            soundManager.initialize(this._prefabCriWareErrorHandler, this._prefabCriWareLibraryInitializer, CommonStatic.Settings.WasapiExclusive);
            this._commonContext.setSoundManager(soundManager);


            this._timer = new Stopwatch();


            this._commonLoader = CommonDataLoader.create();

            this._mode = new Mode<Scene_PowerOnTest, State>(this);
            this._mode.set(State.Init);
        }
        private void Update()
        {
            this._mode.update();
        }

        #endregion

        /// <summary>
        /// The static tables and the DB are set up before AMDaemon is awaited. The set call only
        /// switches the state, so the lines after it still run.
        /// </summary>
        private void Init_Init()
        {
            CommonStatic.initialize();

            CardMaker.MU3.MU3Static.initialize();
            CardMaker.CHU.CHUStatic.initialize();
            CardMaker.MAI.MAIStatic.initialize();

            CommonContext.loadDB();

            this._mode.set(State.InitAMDaemon);

            CommonContext context = CommonContext.Instance;
            CommonContext.PseudoPrint = false;
        }

        private void InitAMDaemon_Init()
        {
            this._selfTestMessage.setLabelText((int)MessageLine.AMDaemon, "システムプロセス");
            this._selfTestMessage.setValueString((int)MessageLine.AMDaemon, "起動中");
            this._timer.Reset();
            this._timer.Start();
        }
        /// <summary>
        /// Waits until both the AM manager and its backup report ready, and blinks the row until
        /// then.
        /// </summary>
        private void InitAMDaemon_Proc()
        {
            string text = string.Empty;
            if (ContextBase<CommonContext>.Instance.AMManager.IsReady && ContextBase<CommonContext>.Instance.AMManager.Backup.IsReady)
            {
                text = "GOOD";
                this._mode.set(State.InitTouchPanel);
            }
            else
            {
                text = Utility.isBlinkDisp(this._timer) ? "起動中" : string.Empty;
            }
            this._selfTestMessage.setValueString((int)MessageLine.AMDaemon, text);
        }
        /// <summary>
        /// If either stored axis is the zero vector, both current axes from Input are copied into
        /// the backup settings. Otherwise both stored axes are pushed into Input.
        /// </summary>
        private void InitTouchPanel_Init()
        {
            BackupSettting backupSettting = ContextBase<CommonContext>.Instance.AMManager.Backup.Setting;
            UnityEngine.Vector3 touchPanelAxisX = backupSettting.TouchPanelAxisX;
            UnityEngine.Vector3 touchPanelAxisY = backupSettting.TouchPanelAxisY;
            if (touchPanelAxisX == UnityEngine.Vector3.zero || touchPanelAxisY == UnityEngine.Vector3.zero)
            {
                backupSettting.TouchPanelAxisX = Input.getXX();
                backupSettting.TouchPanelAxisY = Input.getXY();
            }
            else
            {
                Input.setXX(touchPanelAxisX);
                Input.setXY(touchPanelAxisY);
            }
            this._mode.set(Scene_PowerOnTest.State.InitAime);
        }
        private void InitAime_Init()
        {
            this._selfTestMessage.setLabelText((int)MessageLine.Aime, "Aimeリーダー");
            this._selfTestMessage.setValueInt((int)MessageLine.Aime, 0);
        }
        /// <summary>
        /// While the reader firmware is updating, its progress is shown as a number. Once the
        /// update is over, the row shows 100 and the printer firmware step begins.
        /// </summary>
        private void InitAime_Proc()
        {
            if (AMDaemon.Aime.IsFirmUpdating)
            {
                this._selfTestMessage.setValueInt((int)MessageLine.Aime, (int)AMDaemon.Aime.FirmUpdateProgress);

                return;
            }

            this._selfTestMessage.setValueInt((int)MessageLine.Aime, 100);
            this._mode.set(State.InitPrinterFirm);
        }

        private void InitPrinterFirm_Init()
        {
            this._timer.Reset();
            this._timer.Start();

            this._selfTestMessage.setLabelText((int)MessageLine.Printer, "プリンター");

            this.procFirmwareUpdate_ = PrintFWLib.update();
        }
        /// <summary>
        /// A null enumerator, or one that has finished, moves on to InitPrinter. A yielded int of 1
        /// shows Message_Updating and 2 shows Message_Restarting. Any other value, whether an int
        /// or not, shows Message_Initializing.
        /// </summary>
        private void InitPrinterFirm_Proc()
        {
            if (this.procFirmwareUpdate_ == null || !this.procFirmwareUpdate_.MoveNext())
            {
                this.procFirmwareUpdate_ = null;
                this._mode.set(Scene_PowerOnTest.State.InitPrinter);
                return;
            }

            object status = this.procFirmwareUpdate_.Current;
            string value = Scene_PowerOnTest.Message_Initializing;
			if (status is int) {
                switch ((int)status) {
                case 1:
					value = Scene_PowerOnTest.Message_Updating;
                    break;
                case 2:
					value = Scene_PowerOnTest.Message_Restarting;
                    break;
                default:
					break;
				}
			}
            this._selfTestMessage.setValueString((int)MessageLine.Printer, Utility.isBlinkDisp(this._timer) ? value : string.Empty);
        }

        /// <summary>
        /// Picks the newest application firmware file and its version for the printer library
        /// before starting it. InitPrinter_Proc then polls printLib.status.
        /// </summary>
        private void InitPrinter_Init()
        {
            this._timer.Reset();
            this._timer.Start();

            this._selfTestMessage.setLabelText((int)MessageLine.Printer, "プリンター");

            var printLib = this._commonContext.PrintLib;

            uint printFirmVer;
            printLib.RFIDFirmwareFile = this.getRFIDAppFirmFile( out printFirmVer );
            printLib.RFIDFirmewareFileVersion = printFirmVer;
            printLib.start();
        }
	    [Conditional("APP_DEBUG")]
	    private void setPrinterStatus( string status )
	    {
	    }
        /// <summary>
        /// Init and Wait keep a blinking CHECK on the row. ErrorInitialize, ErrorOpen, ErrorSelect
        /// and ErrorRFIDCommError show BAD, and any other status shows GOOD. No AMDaemon error is
        /// set here, and the sequence continues either way.
        /// </summary>
        private void InitPrinter_Proc()
        {
            bool isError = false;
            PrintLib printLib = this._commonContext.PrintLib;
            switch (printLib.status)
            {
                case PrintLib.Status.Init:
                case PrintLib.Status.Wait:
                    this._selfTestMessage.setValueString((int)MessageLine.Printer, Utility.isBlinkDisp(this._timer) ? Scene_PowerOnTest.NetworkTest_Text_Check : string.Empty);
                    return;
                case PrintLib.Status.ErrorInitialize:
                    isError = true;
                    break;
                case PrintLib.Status.ErrorOpen:
                    isError = true;
                    switch (printLib.ResultInit)
                    {
                        case 1000:
                            break;
                        case 1002:
                            break;
                        case 1003:
                            break;
                        case 1004:
                            break;
                        case 1501:
                            break;
                        default:
                            break;
                    }
                    break;
                case PrintLib.Status.ErrorSelect:
                    isError = true;
                    switch (printLib.ResultInit)
                    {
                        case 1008:
                            break;
                        case 1501:
                            break;
                        default:
                            break;
                    }
                    break;
                case PrintLib.Status.ErrorRFIDCommError:
                    isError = true;
                    break;
                default:
                    break;
            }

            this._selfTestMessage.setValueString((int)MessageLine.Printer, isError ? Scene_PowerOnTest.BAD : Scene_PowerOnTest.GOOD);

            this._mode.set(Scene_PowerOnTest.State.InitPrinterPost);
        }

        /// <summary>
        /// Scans streamingAssets/printer_firmware for names matching _APP_Ver&lt;hex&gt;.bin,
        /// ignoring case, and keeps the file with the largest version. For example, A_APP_Ver0A.bin
        /// and A_APP_Ver10.bin parse to 10 and 16, so the second file is returned with version 16.
        /// If the hex does not fit a uint, Convert throws and that file is skipped. A missing
        /// directory makes GetFiles throw, which gives null with version 0. The comparison starts
        /// from 0, so a file whose version parses to 0 is never chosen.
        /// </summary>
        private string getRFIDAppFirmFile(out uint version)
        {
            version = 0;
            try
            {
				string filePath = null;

				var dirPath = Application.streamingAssetsPath + "/printer_firmware";
                var fileNames = Directory.GetFiles(dirPath);
                string pattern = ".+_APP_Ver([0-9A-Fa-f]+).bin$";
                for (int i=0; i < fileNames.Length; ++i)
                {
                    Match match = Regex.Match( fileNames[i], pattern, RegexOptions.IgnoreCase );
                    if (match != null && 1 < match.Groups.Count)
                    {
                        try
                        {
	                        uint v = Convert.ToUInt32( match.Groups[1].Value, 16 );
	                        if (version < v)
	                        {
		                        filePath = fileNames[i];
		                        version = v;
	                        }
                        }
                        catch
                        {
                        }
                    }
                }

                return filePath;
            }
            catch
            {
            }
            return null;
        }

        private void InitPrinterPost_Init()
        {
            this._timer.Reset();
            this._timer.Start();
        }
        /// <summary>
        /// Keeps the printer result on screen for just over a second before moving to game data.
        /// </summary>
        private void InitPrinterPost_Proc()
        {
            if (this._timer.ElapsedMilliseconds <= 1000)
            {
                return;
            }

            this._mode.set(State.LoadGameData);
        }

        /// <summary>
        /// Clears the device rows so the network items can use rows from 0. It also restarts the
        /// timer that the Sntp time-out is measured against.
        /// </summary>
        private void NetworkTest_Init()
        {
            this._selfTestMessage.clearAll();
            this._currentServer = -1;
            this._timer.Reset();
            this._timer.Start();
        }
        /// <summary>
        /// The method works in two phases. While _currentServer is -1, each AMDaemon network item
        /// gets a row and a text from its state. Once that test completes or any item has failed,
        /// the first title server test starts. After that, the index moves to the next server each
        /// time the current one stops being busy, and the state moves on after the last server.
        /// </summary>
        private void NetworkTest_Proc()
        {
            NetworkTestInfo powerOnTestInfo = AMDaemon.Network.PowerOnTestInfo;

            if (this._currentServer < 0)
            {
                int row = 0;
                bool anyFailed = false;
                foreach (NetworkTestItem current in powerOnTestInfo.AvailableItems)
                {
                    string text = string.Empty;
                    // An item that is neither started nor done shows blank, or N/A if an earlier
                    // item in this loop has already failed.
                    if (!powerOnTestInfo.IsBusy(current) && !powerOnTestInfo.IsDone(current))
                    {
                        text = (anyFailed ? NetworkTest_Text_NA : string.Empty);
                    }
                    else if (powerOnTestInfo.IsBusy(current))
                    {
                        // A busy item shows BAD on an NG result, for Sntp once NetworkTimeout has
                        // passed, or for AllnetAuth while an Aime error number is set.
                        // OnlineHealth shows N/A when any AMDaemon error is set. Each of these
                        // cases sets anyFailed.
                        if (powerOnTestInfo.GetResult(current) == TestResult.NG)
                        {
                            anyFailed = true;
                            text = NetworkTest_Text_BAD;
                        }
                        else if (current == NetworkTestItem.Sntp && NetworkTimeout < this._timer.ElapsedMilliseconds)
                        {
                            anyFailed = true;
                            text = NetworkTest_Text_BAD;
                        }
                        else if (current == NetworkTestItem.AllnetAuth && this.isAimeError())
                        {
                            anyFailed = true;
                            text = NetworkTest_Text_BAD;
                        }
                        else if (current == NetworkTestItem.OnlineHealth && this.isErrorOccurred())
                        {
                            anyFailed = true;
                            text = NetworkTest_Text_NA;
                        }
                        else
                        {
                            text = (Utility.isBlinkDisp(this._timer) ? NetworkTest_Text_Check : string.Empty);
                        }
                    }
                    else if (!powerOnTestInfo.IsBusy(current) && powerOnTestInfo.IsDone(current))
                    {
                        TestResult result = powerOnTestInfo.GetResult(current);
                        switch (result)
                        {
                            case TestResult.OK:
                                // A finished Tracert shows its hop count instead of GOOD.
                                text = ((current == NetworkTestItem.Tracert) ? powerOnTestInfo.Hops.ToString() : NetworkTest_Text_Good);
                                break;
                            case TestResult.NA:
                                text = NetworkTest_Text_NA;
                                break;
                            case TestResult.NG:
                                text = NetworkTest_Text_BAD;
                                break;
                        }
                    }

                    this._selfTestMessage.setLabelText(row, NetworkTestItemExtension.ToText(current));
                    this._selfTestMessage.setValueString(row, text);
                    ++row;
                }

                // Once this branch runs, later frames take the else branch, so the AMDaemon rows
                // keep the text drawn in this frame.
                if (powerOnTestInfo.IsCompleted || anyFailed)
                {
                    this._currentServer = 0;
                    ContextBase<CommonContext>.Instance.OperationManager.startTest(this._titleServers[this._currentServer]);
                }
            }
            else
            {
                // For example, when Ongeki at index 1 is no longer busy, the index becomes 2 and
                // Chunithm starts. After Maimai the index reaches 4 and the state moves to
                // NetworkTestPost.
                if (!ContextBase<CommonContext>.Instance.OperationManager.isBusy(this._titleServers[this._currentServer]))
                {
                    if (++this._currentServer < this._titleServers.Length)
                    {
                        ContextBase<CommonContext>.Instance.OperationManager.startTest(this._titleServers[this._currentServer]);
                    }
                    else
                    {
                        this._mode.set(State.NetworkTestPost);
                    }
                }
            }

            for (int i = 0; i < this._titleServers.Length; i++)
            {
                CommonStatic.Server server = this._titleServers[i];

                string serverName = string.Empty;
                switch (server)
                {
                    case CommonStatic.Server.CardMaker:
                        {
                            serverName = "カードメイカーサーバー";
                            break;
                        }
                    case CommonStatic.Server.Ongeki:
                        {
                            serverName = "オンゲキサーバー";
                            break;
                        }
                    case CommonStatic.Server.Chunithm:
                        {
                            serverName = "チュウニズムサーバー";
                            break;
                        }
                    case CommonStatic.Server.Maimai:
                        {
                            serverName = "マイマイサーバー";
                            break;
                        }
                }

                string resultText = string.Empty;
                // Servers after the current index show nothing, and the current server blinks
                // CHECK. Earlier servers show N/A if Allnet auth is not good, and otherwise GOOD
                // or BAD from isAlive. During the first phase the index is -1, so all four rows
                // stay blank.
                if (this._currentServer < i)
                {
                    resultText = string.Empty;
                }
                else if (this._currentServer == i)
                {
                    resultText = (Utility.isBlinkDisp(this._timer) ? NetworkTest_Text_Check : string.Empty);
                }
                else if (!AMDaemon.Allnet.Auth.IsGood)
                {
                    resultText = NetworkTest_Text_NA;
                }
                else if (ContextBase<CommonContext>.Instance.OperationManager.isAlive(server))
                {
                    resultText = NetworkTest_Text_Good;
                }
                else
                {
                    resultText = NetworkTest_Text_BAD;
                }

                // The server rows follow the AMDaemon items. For example, with 5 available items,
                // Chunithm at index 2 goes on row 7.
                int row = powerOnTestInfo.AvailableItemCount + i;
                this._selfTestMessage.setLabelText(row, serverName);
                this._selfTestMessage.setValueString(row, resultText);
            }
        }
        private void NetworkTestPost_Init()
        {
            this._currentServer = this._titleServers.Length;
            this._timer.Reset();
            this._timer.Start();
        }
        /// <summary>
        /// Keeps the final results visible for just over a second before the Initialize scene
        /// loads.
        /// </summary>
        private void NetworkTestPost_Proc()
        {
            if (this._timer.ElapsedMilliseconds <= 1000)
            {
                return;
            }

            this._mode.set(State.LoadInitialize);
        }

        /// <summary>
        /// Without a loader, game data is skipped. The state goes straight to the network test, or
        /// to LoadInitialize when UseNetwork is off.
        /// </summary>
        private void LoadGameData_Init()
        {
            if (null == this._commonLoader)
            {
                if (CommonStatic.Settings.UseNetwork)
                {
	                this._mode.set(Scene_PowerOnTest.State.NetworkTest);
                }
                else
                {
	                this._mode.set(Scene_PowerOnTest.State.LoadInitialize);
                }

                return;
            }
            this._timer.Reset();
            this._timer.Start();
            this._selfTestMessage.setLabelText((int)MessageLine.GameData, "ゲームデータ");
            this._selfTestMessage.setValueString((int)MessageLine.GameData, Scene_PowerOnTest.Message_Initializing);
        }
        private void LoadGameData_Proc()
        {
            // Waits for both 1000 ms and the loader leaving Loading, so the row stays visible for
            // a second even when loading ends sooner. For example, a load that finishes at 300 ms
            // is acted on at 1000 ms. Any result other than Success shows BAD and goes to
            // LoadError.
            if (1000 <= this._timer.ElapsedMilliseconds &&
                this._commonLoader.Result != CommonDataLoader.Status.Loading)
            {
                if (this._commonLoader.Result == CommonDataLoader.Status.Success)
                {
                    this._selfTestMessage.setValueString((int)MessageLine.GameData, Scene_PowerOnTest.GOOD);
                    if (CommonStatic.Settings.UseNetwork)
                    {
	                    this._mode.set(Scene_PowerOnTest.State.NetworkTest);
                    }
                    else
                    {
	                    this._mode.set(Scene_PowerOnTest.State.LoadInitialize);
                    }
                    return;
                }
                this._selfTestMessage.setValueString((int)MessageLine.GameData, Scene_PowerOnTest.BAD);
                this._mode.set(State.LoadError);

                return;
            }
            this._selfTestMessage.setValueString((int)MessageLine.GameData, Utility.isBlinkDisp(this._timer) ? Scene_PowerOnTest.Message_Initializing : string.Empty);
        }
        private void LoadInitialize_Init()
        {
            this._timer.Reset();
            this._timer.Start();
        }
        private void LoadInitialize_Proc()
        {
            if (1000 < this._timer.ElapsedMilliseconds)
            {
                ContextBase<CommonContext>.Instance.loadSceneImmediate(Scenes.Scene.Initialize);
            }
        }

        private void LoadError_Init()
        {
            this._timer.Reset();
            this._timer.Start();
        }
        /// <summary>
        /// Only a failed game-data load reaches this state.
        /// </summary>
        private void LoadError_Proc()
        {
            if (1000 < this._timer.ElapsedMilliseconds)
            {
                ContextBase<CommonContext>.Instance.loadSceneImmediate(Scenes.Scene.Error);
            }
        }
        /// <summary>
        /// Returns true only when an AMDaemon error is set and its number is 6501 or 6506.
        /// NetworkTest_Proc uses it to fail the busy AllnetAuth item.
        /// </summary>
        private bool isAimeError()
        {
            bool result = false;
            if (AMDaemon.Error.IsOccurred)
            {
                int number = AMDaemon.Error.Number;
                if (number == 6501 || number == 6506)
                {
                    result = true;
                }
            }
            return result;
        }
        private bool isErrorOccurred()
        {
            return AMDaemon.Error.IsOccurred;
        }
    }
}
