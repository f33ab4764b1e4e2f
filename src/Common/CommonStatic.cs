/*
 * Gathers the card maker's shared constants and settings: print ribbon counts, maintenance and
 * closing timings, canvas sort orders and screen size, game and server enums, log and option
 * paths, animator parameter hashes, error numbers and display format strings. The one mutable
 * piece is Settings, a static struct field that initialize() resets to defaults and writeDefault
 * serializes to JSON, while other code reads its fields directly.
 */
using System;
using UnityEngine;
using AMDaemon;

namespace CardMaker.Common {
    public static class CommonStatic {
        //カード関係
        public const int RibbonPrintCount = 600; //リボン600枚
        public const int HoloRibbonPrintCount = 200; //ホロ：200枚

        //システム関係
        public const int MaintenanceSeconds = 1200; //メンテ20分
        public const int ClosingWarningMinutes = 30; //終了警告30分前
        public const int ClosedMinutes = 20; //終了20分

        //UI関係
        public enum CanvasLayer {
            /// <summary>
            /// ContextUI.getCanvas uses each value as a Canvas sortingOrder, so a higher number
            /// draws above a lower one. Every value must be distinct, because canvases are looked
            /// up by matching sortingOrder.
            /// </summary>
            Background = 100,
            Logo = 150,
            Main = 200,
            System = 300,
            Dialog = 400,
            Timer = 450,
            NetErrorDialog = 500,
            ErrorDialog = 550,
            Loading = 600,
            Credit = 700,
            TouchEffect = 800,
            Warning = 900,
        }
        /// <summary>
        /// Assigned to each canvas GameObject that ContextUI creates; 5 is Unity's built-in UI
        /// layer.
        /// </summary>
        public const int Layer_UI = 5;
        /// <summary>
        /// Portrait reference resolution, 1080 wide by 1920 high, given to every CanvasScaler that
        /// ContextUI creates.
        /// </summary>
        public static readonly Vector2 ScreenSize = new Vector2(1080.0f, 1920.0f);

        public enum Game {
            None,
            Ongeki,
            Chunithm,
            Maimai,
        }
        /// <summary>
        /// Indexed by (int)Game, so its order must follow the Game enum; Game.None maps to an empty
        /// string and Game.Maimai (3) to the fourth entry.
        /// </summary>
        public static readonly string[] GameNames = new string[] { string.Empty, "Ongeki", "Chunithm", "Maimai" };

        public enum Server {
            None,
            CardMaker,
            Ongeki,
            Chunithm,
            Maimai,
        }

        public static string LogPath {
            get {
                return "Y:/SDED/log/";
            }
        }
        public const string OptionDirectory = "C:/mount/Option/";
        /// <summary>
        /// Serializable with public fields, so JsonUtility.ToJson in writeDefault writes every
        /// field.
        /// </summary>
        [Serializable]
        public struct Settings_ {
            public bool UseNetwork;
            public bool UseAllnet;
            public string ServerUri;
            public bool UseTLS;
            public bool DummyJVS;
            public bool DummyCredit;
            public bool DummyTouchPanel;
            public bool ErrorOnInitPrinter;

            public bool WasapiExclusive;
            /// <summary>
            /// Sets the defaults: network and Allnet on, no TLS, an empty ServerUri, and
            /// DummyTouchPanel as the only dummy device enabled.
            /// </summary>
            public void initialize() {
                UseNetwork = true;
                UseAllnet = true;
                ServerUri = String.Empty;
                UseTLS = false;
                DummyJVS = false;
                DummyCredit = false;
                DummyTouchPanel = true;
                ErrorOnInitPrinter = false;

                WasapiExclusive = false;
            }
        }
        /// <summary>
        /// A field of struct type: Settings.initialize() changes this stored value in place, but
        /// copying Settings into a local and changing the copy leaves this field untouched.
        /// </summary>
        public static Settings_ Settings = new Settings_();

        /// <summary>
        /// Resets Settings to its defaults; there is no failing path, so it returns true every
        /// time.
        /// </summary>
        public static bool initialize() {
            Settings.initialize();
            return true;
        }
        /// <summary>
        /// Writes the current Settings, which are not necessarily the defaults, as indented JSON to
        /// path. Any exception from serializing or writing is swallowed, so the caller gets no
        /// signal that the file was not written.
        /// </summary>
        private static void writeDefault(string path) {
            try {
                System.IO.File.WriteAllText(path, JsonUtility.ToJson(Settings, true));
            } catch {
                //　エラーは無視
            }
        }

        /// <summary>
        /// The hashes are computed once, when the class initializes, so Animator calls can pass
        /// ints instead of hashing the name on each call.
        /// </summary>
        public static readonly int AnimID_Idle = Animator.StringToHash("idle");
        public static readonly int AnimID_In = Animator.StringToHash("in");
        public static readonly int AnimID_In0 = Animator.StringToHash("in0");
        public static readonly int AnimID_In1 = Animator.StringToHash("in1");
        public static readonly int AnimID_Green = Animator.StringToHash("green");
        public static readonly int AnimID_Blue = Animator.StringToHash("blue");
        public static readonly int AnimID_Out = Animator.StringToHash("out");
        public static readonly int AnimID_Out0 = Animator.StringToHash("out0");
        public static readonly int AnimID_Out1 = Animator.StringToHash("out1");
        public static readonly int AnimID_Loop = Animator.StringToHash("loop");
        public static readonly int AnimID_GrpIn = Animator.StringToHash("grp_in");
        public static readonly int AnimID_GrpOut = Animator.StringToHash("grp_out");
        public static readonly int AnimID_PrintIn = Animator.StringToHash("print_in");
        public static readonly int AnimID_PrintOut = Animator.StringToHash("print_out");
        public static readonly int AnimID_EntryIn = Animator.StringToHash("entry_in");
        public static readonly int AnimID_EntryOut = Animator.StringToHash("entry_out");
        public static readonly int AnimID_EcoIn = Animator.StringToHash("eco_in");
        public static readonly int AnimID_Push = Animator.StringToHash("push");
        public static readonly int AnimID_On = Animator.StringToHash("on");
        public static readonly int AnimID_Off = Animator.StringToHash("off");
        public static readonly int AnimID_State = Animator.StringToHash("state");

        /// <summary>
        /// Card previews take the owned count; a card shown from a gacha's list counts as one copy.
        /// </summary>
        public static class CardPreviewMode {
            public const int Gacha = 1;
        }

        public enum NetStatus {
            NotConnect,
            Connect,
            PoorConnect,
        }

        //エラー番号
        public const int ErrorNo_WrongCoinAssignment = 920; //無効なコインスロット設定
        public const int ErrorNo_TouchPanelNotFound = 5501; //タッチパネル無し
        public const int ErrorNo_PrinterNotFound = 6804; //プリンタ無し
        public const int ErrorNo_PrinterRFIDCommError = 6818; //RFID未利用確認でエラー
        
        //eMoney
        public const string EMoneyCreditsFormat = "{0} CREDIT(S)";
        /// <summary>
        /// Filled through string.Format with one argument; for example, 100 yields ￥100.
        /// </summary>
        public const string EMoneyUnitPriceFormat = "￥{0}";

        //終了時間
        public const string ClosingTextFormat = "あと{0}分でプレイ受付は終了します";
        public const string ClosedText = "本日のプレイ受付は終了しました";
    }
}
