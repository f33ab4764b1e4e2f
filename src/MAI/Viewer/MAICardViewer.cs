/*
 * A Unity viewer that loads maimai card data, builds a list of card and character pairs, renders a
 * preview of the selected card, and can print it through a print queue or save it as PNG files.
 * mode_ holds the current State: Update calls mode_.update each frame, and the methods named after
 * the states (for example Load_Proc or Print_Init) do the work of each phase. The normal path is
 * Load, then Init, which waits for the printer status, calls setupAll once and switches to Proc.
 * In Proc the user browses through dropdowns, list windows, the next and previous buttons or the
 * mouse wheel. Rendering runs asynchronously through cardRenderer_, and its callbacks re-enable
 * the UI or pick the next state. Batch output loops through AutoPrintInit, AutoPrintDialog,
 * AutoPrintPrinting and then AutoPrintWait or SavePictureWait, driven by the nested
 * AutoPrintManager.
 */
namespace CardMaker.MAI.Viewer
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Linq;
    using System.Collections.Generic;
    using System.Reflection;

    using UnityEngine;
    using UnityEngine.UI;

    using CardMaker;
    using CardMaker.Common;
    using CardMaker.MAI.DB;
    using CardMaker.MAI.MaiStudio;

    /// <summary>
    /// The handlers dereference the serialized scene references without null checks, so each
    /// reference used below must be assigned in the scene before the component runs.
    /// </summary>
    public class MAICardViewer : MonoBehaviour
    {
        /// <summary>
        /// Parent transform for the dialogs created by createErrorDialog.
        /// </summary>
        [SerializeField] private Canvas canvas_ = null;
        /// <summary>
        /// Renders asynchronously and reports back through the callbacks passed to render,
        /// renderHoloMask and renderTexture.
        /// </summary>
        [SerializeField] private MAICardRenderer cardRenderer_ = null;
        [SerializeField] private GameObject prefabCommonSimplePrintErrorDialog_ = null;
        [SerializeField] private Canvas canvasErrorDialog_ = null;
        /// <summary>
        /// Receives the PrintLib instance in Awake; Print_Proc and AutoPrintWait_Proc poll
        /// IsPrintAllEnd to learn when printing has finished.
        /// </summary>
        [SerializeField] private MAIPrintQueue printQueue_;

        /// <summary>
        /// Plain preview card; every render, print and save starts from this object.
        /// </summary>
        [SerializeField] private UI_CMA_CardData_00 cardData_ = null;
        /// <summary>
        /// Holo copy of the preview, given the same DispInfo plus the mask texture from
        /// onFinishRenderHoloMask.
        /// </summary>
        [SerializeField] private UI_CMA_CardData_00 cardDataHolo_ = null;
        /// <summary>
        /// Shows textureHoloMask_; it is set active only when the displayed card is holo.
        /// </summary>
        [SerializeField] private RawImage imageHoloMask_ = null;

        /// <summary>
        /// Filled by updateSelectedCard with the card's dataName split after its fourth character.
        /// </summary>
        [SerializeField] private Text textCardID_ = null;
        /// <summary>
        /// Filled by updateSelectedCard as the character id padded to six digits.
        /// </summary>
        [SerializeField] private Text textCharaID_ = null;
        /// <summary>
        /// Filled by updateSelectedCard with the map id derived from the character id, padded to
        /// six digits.
        /// </summary>
        [SerializeField] private Text textMapID_ = null;

        /// <summary>
        /// The dropdown listeners act only while enableListEvent is true, which means the mode is
        /// Proc.
        /// </summary>
        [SerializeField] private Dropdown dropdownKind_ = null;
        [SerializeField] private Dropdown dropdownCard_ = null;
        [SerializeField] private Dropdown dropdownChara_ = null;

        /// <summary>
        /// Toggles the card filter window; see onClickedButtonCardList.
        /// </summary>
        [SerializeField] private Button buttonCardList_ = null;
        /// <summary>
        /// Toggles the character list window; see onClickedButtonCharaList.
        /// </summary>
        [SerializeField] private Button buttonCharaList_ = null;


        /// <summary>
        /// Steps to the next character; UpdateMouseScroll also invokes it when the wheel scrolls
        /// down.
        /// </summary>
        [SerializeField] private Button buttonCharacterNext_ = null;

        /// <summary>
        /// Steps to the previous character; UpdateMouseScroll also invokes it when the wheel
        /// scrolls up.
        /// </summary>
        [SerializeField] private Button buttonCharacterPrev_ = null;

        /// <summary>
        /// This toggle and the next five only trigger a full updateSelectedCard; their values are
        /// not read in this class.
        /// </summary>
        [SerializeField] private Toggle togglePlayerData_ = null;
        [SerializeField] private Toggle toggleFrameData_ = null;
        [SerializeField] private Toggle toggleIcon_ = null;
        [SerializeField] private Toggle toggleCharaNameAndPeriod_ = null;
        [SerializeField] private Toggle toggleSerialAndQR_ = null;
        [SerializeField] private Toggle toggleFriendCode_ = null;
        /// <summary>
        /// Decides whether updateSelectedCard puts a placeholder friend code into the preview user
        /// data or an empty string.
        /// </summary>
        [SerializeField] private Toggle radioHasFriendCode_ = null;
        /// <summary>
        /// Drives both cardData_.CardMask and the size flag that isSaveMask passes to the texture
        /// renders.
        /// </summary>
        [SerializeField] private Toggle radioSaveSize02_ = null;
        /// <summary>
        /// Forwarded directly to cardDataHolo_.HoloEffect.
        /// </summary>
        [SerializeField] private Toggle toggleHoloEffect_ = null;
        [SerializeField] private Button buttonPrint_ = null;
        /// <summary>
        /// Enabled only when the current card is holo, as set by updateButtonState.
        /// </summary>
        [SerializeField] private Button buttonPrintHolo_ = null;
        [SerializeField] private Button buttonSave_ = null;
        /// <summary>
        /// Enabled only when the current card is holo, as set by updateButtonState.
        /// </summary>
        [SerializeField] private Button buttonSaveHolo_ = null;
        /// <summary>
        /// Saves the holo mask as its own PNG; onClickButtonSaveHoloMask ignores the click for
        /// non-holo cards.
        /// </summary>
        [SerializeField] private Button buttonSaveHoloMask_ = null;

        /// <summary>
        /// Starts the batch flow, but only when the mode is Proc.
        /// </summary>
        [SerializeField] private Button buttonAutoPrint_ = null;
        /// <summary>
        /// Dialog shown during batch printing; the three buttons below are rebound for each dialog
        /// phase.
        /// </summary>
        [SerializeField] private GameObject autoPrintDialog_ = null;
        [SerializeField] private Text autoPrintDialogCardList = null; // 印刷カードリストを表示するTEXT
        [SerializeField] private Text autoPrintDialogMessage = null; // メッセージを表示するTEXT
        [SerializeField] private Button autoPrintOK = null;          // OKボタン
        [SerializeField] private Button autoPrintCancel  = null;     // Cancelボタン
        /// <summary>
        /// Starts the batch image save instead of printing; it is rebound to endAutoPrint when the
        /// dialog shows errors.
        /// </summary>
        [SerializeField] private Button savePucture = null;     // 画像保存ボタン

        /// <summary>
        /// Active whenever enableUI(false) has been called, and hidden again by enableUI(true).
        /// </summary>
        [SerializeField] private GameObject inputMask_ = null;
        /// <summary>
        /// Hidden in setupAll; the button inside it hides it again through onClickErrorDialog.
        /// </summary>
        [SerializeField] private GameObject errorMask_ = null;

        /// <summary>
        /// Dialog prefab instantiated under canvas_ by createErrorDialog.
        /// </summary>
        [SerializeField] private GameObject prefabMAIDialog_ = null;
        /// <summary>
        /// Shows the rolling batch log written by addRangePrintLog; it is cleared when the batch
        /// dialog opens.
        /// </summary>
        [SerializeField] private Text textPrintLog_ = null;

        [SerializeField] private MAIGUICharacterWindow guiCharacterWindow_;
        [SerializeField] private MAIGUIWindow guiCardWindow_;

        /// <summary>
        /// Shared static scratch buffer. addRangePrintLog and updateSelectedCard each reset Length
        /// to 0 before use, so neither may be called while the other is still building text.
        /// </summary>
        static StringBuilder stringBuilder_ = new StringBuilder();

        /// <summary>
        /// Static, so every instance shares one data manager; Load_Init starts its loader and the
        /// card lookups in this class read from it.
        /// </summary>
        static MAIDataManager maiDataManager_ = new MAIDataManager();

        /// <summary>
        /// Created in Start. The EnableMouseWheelScroll setter reads it, so that setter must not
        /// run before Start.
        /// </summary>
        private Mode<MAICardViewer, State> mode_ = null;

        /// <summary>
        /// Phases of the viewer; mode_.set switches between them and mode_.get returns the current
        /// one as an int.
        /// </summary>
        private enum State
        {
            Load,
            Init,
            /// <summary>
            /// Idle browsing state. Dropdown events and the auto-print button are accepted only
            /// here.
            /// </summary>
            Proc,
            /// <summary>
            /// Entered after a card render for printing; it stays here until the print queue
            /// reports that every job has finished.
            /// </summary>
            Print,
            /// <summary>
            /// Reached when loading fails; Error_Init immediately moves on to Proc.
            /// </summary>
            Error,
            /// <summary>
            /// Prepares AutoPrintManager and loads the list file, then opens the dialog or returns
            /// to Proc.
            /// </summary>
            AutoPrintInit,
            AutoPrintDialog, //  AutoPrintウィンドウの初期化中
            AutoPrintPrinting, // 印刷中
            AutoPrintWait, // 印刷完了からの次の印刷開始までのウェイト
            SavePictureWait, //　写真保存からの終了待機
        }

        /// <summary>
        /// Non-null only while loading; Load_Proc drops it once moveNext reports that the work is
        /// done.
        /// </summary>
        private MAIDataManager.Loader loader_;

        /// <summary>
        /// Resets all selection and list state. selListCardKind_ is replaced here even though it
        /// has an initializer, which readonly allows inside a constructor.
        /// </summary>
        public MAICardViewer()
            : base()
        {
            mode_ = null;
            loader_ = null;

            selListCardKind_ = new List<CardKind>();
            selListCardId_ = new Dictionary<CardKind, List<int>>();
            selListCharaId_ = new Dictionary<int, List<int>>();
            listCharaDataAll_ = new List<CharaData>();
            listCharaData_ = new List<CharaData>();
            selectedIndex_ = 0;
            selPosCardKind_ = 0;
            selPosCardId_ = 0;
            selPosCharaId_ = 0;
            enableListEventFlag_ = true;
            resetReqFlag_ = 0;

            curCardDispInfo_ = new UI_CMA_CardData_00.DispInfo();

            textureHoloMask_ = null;

            printLib_ = null;
            printerInitialized_ = false;
        }


        /// <summary>
        /// The one default element from this initializer does not last: the constructor replaces
        /// the list and setupCardData fills it with CardKind.Pass only, so index 0 is the only
        /// valid kind position.
        /// </summary>
        private readonly List<CardKind> selListCardKind_ = new List<CardKind>(new CardKind[1]);
        private readonly List<string> dropListNameKind_ = new List<string>() { "でらっくすぱす" };
        /// <summary>
        /// For each selectable kind, every card id of that kind, including ids at or above
        /// dummyCardId.
        /// </summary>
        private Dictionary<CardKind, List<int>> selListCardId_;
        private int selPosCardKind_;

        /// <summary>
        /// For each non-dummy card id, the ids of its characters that have data; a card with none
        /// gets a single 0 so index 0 is always valid.
        /// </summary>
        private Dictionary<int, List<int>> selListCharaId_;
        private int selPosCardId_;

        private int selPosCharaId_;
        /// <summary>
        /// Full list sorted by character id; onSelectedCardList filters from this list.
        /// </summary>
        private List<CharaData> listCharaDataAll_; // 全てのキャラ
        /// <summary>
        /// Currently shown subset; selectedIndex_ indexes into it, and the next and previous
        /// buttons wrap within it.
        /// </summary>
        private List<CharaData> listCharaData_;    // MAICardViewerの現在の表示で読み込まれているキャラ
        private int selectedIndex_;

        /// <summary>
        /// Cards whose GetID is at or above this value go into the card id list but get no
        /// character entries.
        /// </summary>
        private const int dummyCardId = 9999996; // でらっくす振り分け用のIDで、実際は表示しない
        /// <summary>
        /// One row per card and character pair. It is a struct, so Equals compares all six fields,
        /// which GetIndexListCharaData relies on to find a row.
        /// </summary>
        public struct CharaData
        {
            public int version_;
            public int cardId_;
            public int charaId_;

            public string charaName_;
            public string mapName_;
            public string passName_;
            public CharaData(int version, int cardId, int charaId, string charaName, string mapName, string passName)
            {
                version_ = version;
                cardId_ = cardId;
                charaId_ = charaId;
                charaName_ = charaName;
                mapName_ = mapName;
                passName_ = passName;
            }
        }

        /// <summary>
        /// Second gate for dropdown events besides the Proc state; this class only sets it to true.
        /// </summary>
        private bool enableListEventFlag_;

        /// <summary>
        /// Bit set of reset requests built from the F-constants below; changeKind sets the card and
        /// chara bits.
        /// </summary>
        private uint resetReqFlag_;
        private const uint FResetKind = 1U << 0;
        private const uint FResetCard = 1U << 1;
        private const uint FResetChara = 1U << 2;

        /// <summary>
        /// Describes the card on display. Save file names, the auto-print holo decision and
        /// getCurCardData all read from it.
        /// </summary>
        private UI_CMA_CardData_00.DispInfo curCardDispInfo_;


        /// <summary>
        /// Created at the size of the first mask render and reused afterwards; destroyed in
        /// OnDestroy.
        /// </summary>
        private Texture2D textureHoloMask_;

        private PrintLib printLib_;
        /// <summary>
        /// Set to true only when Init_Proc sees a printer status outside the listed error and Init
        /// cases; the print buttons refuse to act while it is false.
        /// </summary>
        private bool printerInitialized_;

        // マウスのスクロールイベントの状態
        public bool EnableMouseWheelScroll
        {
            // Read each frame by UpdateMouseScroll before it acts on the wheel.
            get
            {
                return enableMouseWheelScroll_;
            }

            // Goes through a check so that nothing can turn wheel browsing back on in the middle
            // of an automatic print run.
            set
            {
                // 自動印刷中は切り替わらない
                if (mode_.get() == (int)State.AutoPrintPrinting)
                {
                    // Any value is forced to false while the mode is AutoPrintPrinting.
                    value = false;
                }

                enableMouseWheelScroll_ = value;
                
            }
        }

        // UIリソースが保存された場所からテクスチャを読み込む処理
        public static Texture2D loadForCardViewer(UiResourceKindID kind, CardTypeName.Table cardType, int charaId, int mapId)
        {
            // Stays null unless a file is found and decoded, so callers must handle a null result.
            Texture2D texture = null;
            // Finds the PNG by name anywhere under StreamingAssets/UI; see
            // getFilePathForCardViewer.
            string filepath = getFilePathForCardViewer(kind, cardType, charaId, mapId);

            if (!string.IsNullOrEmpty(filepath) && File.Exists(filepath))
            {
                // Created at 0x0 size; LoadImage resizes it to the image it decodes.
                texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                try
                {
                    // Textureに変換
                    byte[] buf = File.ReadAllBytes(filepath);
                    // When the bytes are not a decodable image, the method gives back null instead
                    // of an empty texture.
                    if (!texture.LoadImage(buf, false))
                    {
                        texture = null;
                    }
                }
                catch
                {

                }

            }
            return texture;



        }



        // パス取得処理
        private static string getFilePathForCardViewer(UiResourceKindID resKind, CardTypeName.Table cardType, int charaId, int mapId )
        {
            // UIリソースファイル名取得
            string dataName;

            // Asks for the L size asset name for this resource kind, card type, character and map.
            dataName = MAIResourceManager.getCardAssetFileNameWithDetail(resKind, cardType, charaId, mapId, MAIResourceManager.UIResourceSize.L );
            dataName += ".png";

            // ゴーストデータかの判定
            if (string.IsNullOrEmpty(dataName))
            {
                return null;
            }

            // Root of the search, taken from Unity's StreamingAssets path.
            string folderPath = Application.streamingAssetsPath + "/UI/";

            // フォルダチェック
            DirectoryInfo dirInfo = new DirectoryInfo(folderPath);
            // Returns null when the UI folder does not exist.
            if (dirInfo == null || !dirInfo.Exists)
            {
                return null;
            }

            // Asset配下の全てのフォルダを取得
            DirectoryInfo[] infoArray = dirInfo.GetDirectories("*", SearchOption.AllDirectories);
            // GetDirectories with AllDirectories lists the subfolders at every depth but not the
            // UI folder itself, so a file placed directly in UI is not found.
            if (infoArray == null)
            {
                return null;
            }

            // 何かしらのディレクトリから、指定されたUIファイルを取得する
            foreach (DirectoryInfo info in infoArray)
            {
                // dataName is used as the search pattern; the first folder in enumeration order
                // that holds a match wins.
                string[] files = Directory.GetFileSystemEntries(info.FullName, dataName);

                if (files != null && files.Length > 0)
                {
                    return files[0];
                }
            }

            return null;
        }



        /// <summary>
        /// Runs before Start, so the static settings and the print library are ready before the
        /// loading state begins.
        /// </summary>
        void Awake()
        {
            CommonStatic.initialize();
            MAIStatic.initialize();
            // Sets the print limit in the shared settings to 1024.
            MAIStatic.Settings.MaxPrints = 1024;

            printLib_ = new PrintLib();
            printLib_.start();
            // The queue needs the library before any print job is queued.
            printQueue_.PrintLib = printLib_;


        }

        /// <summary>
        /// Terminates and then initializes the maimai asset bundle database so that it starts from
        /// a fresh state.
        /// </summary>
        void Start()
        {
            AssetBundleDB.terminate(AssetBundleDB.Title.Maimai);
            AssetBundleDB.initialize(AssetBundleDB.Title.Maimai);

            mode_ = new Mode<MAICardViewer, State>(this);
            // Enters Load; Load_Init then starts the data loader.
            mode_.set(State.Load);

            // Must follow the creation of mode_, because enableUI goes through the
            // EnableMouseWheelScroll setter, which reads mode_.
            enableUI(true);
        }

        /// <summary>
        /// Frees the mask texture, asks the print library to stop and releases the asset bundle
        /// database.
        /// </summary>
        void OnDestroy()
        {
            destroy(ref textureHoloMask_);

            printLib_.requestTerminate();

            AssetBundleDB.terminate(AssetBundleDB.Title.Maimai);
        }

        /// <summary>
        /// The state step runs before the wheel check, so a state change made this frame already
        /// affects the scroll gate.
        /// </summary>
        void Update()
        {
            mode_.update();

            UpdateMouseScroll();
        }



        /// <summary>
        /// Shows a dialog with the given text under canvas_; the other arguments are passed as they
        /// stand to MAIDialog.initialize.
        /// </summary>
        void createErrorDialog(string text)
        {
            GameObject errorDialog = Utility.Instantiate(prefabMAIDialog_, canvas_.transform, null);
            errorDialog.GetComponent<MAIDialog>().initialize(text, 1, null, -1f);
        }

        private void Load_Init()
        {
            UnityEngine.MonoBehaviour.print("Loading data");
            // Keeps the loader that Load_Proc advances one step per frame.
            loader_ = maiDataManager_.initialize();
        }


        private void Load_Proc()
        {
            // moveNext returning false means the loader has no more work, whether it succeeded or
            // failed.
            if (!loader_.moveNext())
            {
                if (loader_.IsErrorOccurred)
                {
                    // Error goes straight to Proc without calling setupAll.
                    mode_.set(State.Error);

                }
                else
                {
                    MAIContext maiContext = new MAIContext();
                    var type = maiContext.GetType();
                    // Looks up the non-public static field instance_ on MAIContext, with
                    // FlattenHierarchy also searching base classes.
                    FieldInfo fi = type.GetField("instance_", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                    // Stores the new object in that static field, so code that reads instance_
                    // finds this context.
                    fi.SetValue(maiContext, maiContext);
                    // data setup
                    mode_.set(State.Init);
                }
                // Cleared in both cases so a finished loader is never stepped again.
                loader_ = null;
            }
        }


        private void Init_Init()
        {
            // Starts out false; only the default branch of Init_Proc sets it to true.
            printerInitialized_ = false;

        }

        private void Init_Proc()
        {
            // Polled each frame until one of the branches calls setupAll, which leaves the Init
            // state.
            switch (printLib_.status)
            {
                case PrintLib.Status.ErrorInitialize:
                    // An initialize error with ResultInit 0 does nothing, so polling continues on
                    // the next frame.
                    if (printLib_.ResultInit != 0)
                    {
                        createErrorDialog(string.Format("プリンタDLLの初期化に失敗しました。"));

                        setupAll();
                    }
                    break;

                case PrintLib.Status.ErrorOpen:
                    // For an open error, only the codes listed here end the wait, without a
                    // printer; for example ResultInit 1002 shows the USB dialog and continues to
                    // setupAll, while any other code keeps polling.
                    switch (printLib_.ResultInit)
                    {
                        case 1000:
                        case 1002:
                        case 1003:
                        case 1004:
                        case 1501:
                            createErrorDialog(string.Format("プリンタUSB接続に失敗しました。"));

                            setupAll();
                            break;
                    }
                    break;

                case PrintLib.Status.ErrorSelect:
                    // For a select error, only 1008 and 1501 end the wait; any other code keeps
                    // polling.
                    switch (printLib_.ResultInit)
                    {
                        case 1008:
                        case 1501:
                            createErrorDialog(string.Format("プリンタの接続に失敗しました。"));

                            setupAll();
                            break;
                    }
                    break;

                // The library is still initializing, so wait for the next frame.
                case PrintLib.Status.Init:
                    break;

                // Any other status counts as a ready printer.
                default:
                    printerInitialized_ = true;
                    setupAll();
                    break;
            }
        }

        // ここでフィルター的なものをセットアップする
        private void setupAll()
        {
            // The error mask's child button hides the mask again when clicked.
            errorMask_.GetComponentInChildren<Button>().onClick.AddListener(onClickErrorDialog);
            errorMask_.SetActive(false);

            // Must come before updateSelectedCard at the end of this method, because that call
            // reads listCharaData_ at selectedIndex_, and an empty list would throw there.
            setupCardData();



            // Listeners are added only here. setupAll runs once, since it switches the mode away
            // from Init, so no handler is registered twice.
            dropdownKind_.onValueChanged.AddListener(onValueChangedKind);
            dropdownCard_.onValueChanged.AddListener(onValueChangedCard);
            dropdownChara_.onValueChanged.AddListener(onValueChangedChara);

            buttonCardList_.onClick.AddListener(onClickedButtonCardList);
            buttonCharaList_.onClick.AddListener(onClickedButtonCharaList);

            buttonCharacterNext_.onClick.AddListener(onClickButtonCharacterNext);
            buttonCharacterPrev_.onClick.AddListener(onClickButtonCharacterPrev);

            togglePlayerData_.onValueChanged.AddListener(onValueChangedPlayerData);
            toggleFrameData_.onValueChanged.AddListener(onValueChangedFrameData);
            toggleCharaNameAndPeriod_.onValueChanged.AddListener(onValueChangedCharaNameAndPeriod);
            toggleIcon_.onValueChanged.AddListener(onValueChangedIcon);
            toggleSerialAndQR_.onValueChanged.AddListener(onValueChangedSerialAndQR);
            toggleFriendCode_.onValueChanged.AddListener(onValueChangedFriendCode);
            radioHasFriendCode_.onValueChanged.AddListener(onValueChangedFriendCodeNum);

            buttonPrint_.onClick.AddListener(onClickButtonPrint);
            buttonPrintHolo_.onClick.AddListener(onClickButtonPrintHolo);
            buttonSave_.onClick.AddListener(onClickButtonSave);
            buttonSaveHolo_.onClick.AddListener(onClickButtonSaveHolo);
            buttonSaveHoloMask_.onClick.AddListener(onClickButtonSaveHoloMask);

            toggleHoloEffect_.onValueChanged.AddListener(onValueChangedToggleHoloEffect);

            radioSaveSize02_.onValueChanged.AddListener(onValueChanedSaveSize);
            // Applies the radio's initial state once, because the listener fires only on later
            // changes.
            onValueChanedSaveSize(radioSaveSize02_.isOn);

            // AutoPrint関係
            autoPrintDialog_.SetActive(false);
            // The batch dialog starts hidden; the auto-print button opens it through the
            // AutoPrintInit state.
            buttonAutoPrint_.onClick.AddListener(onClickButtonAutoPrint);

            // Renders the first preview from listCharaData_[0] before browsing starts.
            updateSelectedCard();
            mode_.set(State.Proc);
        }




        private void setupCardData()
        {
            // Only the Pass kind is selectable, so every card of another kind is skipped below.
            selListCardKind_.Clear();
            selListCardKind_.Add(CardKind.Pass);

            selListCardId_.Clear();
            foreach (var kind in selListCardKind_)
            {
                selListCardId_.Add(kind, new List<int>());
            }

            selListCharaId_.Clear();
            listCharaData_.Clear();



            // Walks every loaded card, fills the id maps and builds one CharaData row per valid
            // character.
            foreach (var it in maiDataManager_.CardDataAll)
            {
                int cardId = it.Key;
                CardData data = it.Value;
                CardKind kind = MAIStudioHelper.getKind(data);
               

                // 選択できるカードのみ
                if (!selListCardId_.ContainsKey(kind))
                {
                    // Skips cards whose kind has no entry, which means every kind except Pass.
                    continue;
                }
                // Added before the dummy check, so dummy ids still appear in the card id list.
                selListCardId_[kind].Add(cardId);


                if (data.GetID() >= dummyCardId)
                {
                    continue;
                }


                // Keys come from a dictionary enumeration, so each card id is added only once and
                // Add cannot hit a duplicate.
                selListCharaId_.Add(cardId, new List<int>());

                StringsCollection charaList = MAIStudioHelper.getCharaList(data);

                if (charaList != null)
                {
                    foreach (StringID strId in charaList.list)
                    {
                        int charaId = strId.id;
                         
                        // Characters without character data are left out of both the id list and
                        // the rows.
                        if (MAIStudioHelper.getCharaData(charaId) == null)
                        {
                            continue;
                        }
                        else
                        {
                            selListCharaId_[cardId].Add(charaId);

                            // キャラクター一覧を作る（全て表示用、書き出し用）
                            int version = MAIStudioHelper.cardIdToVersionId(cardId);
                            string passName = data.type.str;
                            string mapName = MAIStudioHelper.charaIdToMapStr(charaId);
                            string charaName = MAIStudioHelper.getCharaData(charaId).name.str;

                            CharaData newCharaData = new CharaData(version, cardId, charaId, charaName, mapName, passName);
                            listCharaData_.Add(newCharaData);

                        }
                    }
                }
                // Gives a card with no usable characters the placeholder id 0 so
                // getCharaIdInDropList never indexes an empty list.
                if (selListCharaId_[cardId].Count() <= 0)
                {
                    selListCharaId_[cardId].Add(0);
                }

            }

            // キャラクターIDで全部のキャラクター一覧をソート
            listCharaData_ = listCharaData_.OrderBy(x => x.charaId_).ToList();
            // Both fields now refer to the same list; onSelectedCardList later replaces
            // listCharaData_ with a filtered copy.
            listCharaDataAll_ = listCharaData_;

            // Releases the asset bundles and unused assets loaded while the card data was scanned.
            AssetBundleDB.getInstance(AssetBundleDB.Title.Maimai).forceUnloadAll();
            Resources.UnloadUnusedAssets();
        }





        private void Print_Init()
        {
            // Keeps the UI locked while the queue prints; Print_Term carries the matching
            // enableUI(true).
            enableUI(false);
        }

        private void Print_Proc()
        {
            // Once every queued job has ended, the queue is cleared and browsing resumes.
            if (printQueue_.IsPrintAllEnd)
            {
                printQueue_.clear();

                mode_.set(State.Proc);
            }
        }

        private void Print_Term()
        {
            enableUI(true);
        }

        private void Error_Init()
        {
            // The error was already shown elsewhere, so this state goes straight back to Proc.
            mode_.set(State.Proc);
        }

        private void AutoPrintInit_Init()
        {
            // The manager is created once and reused, so an old list is replaced only when Load
            // succeeds.
            if (autoPrintManager_ == null)
            {
                autoPrintManager_ = new AutoPrintManager();
            }
            // Gives the manager a card id check that looks the id up in maiDataManager_.
            autoPrintManager_.SetDataFuncIsValidCardId(isValidCard);
            autoPrintManager_.SetChataDataList(listCharaDataAll_);

            StringBuilder sb = new StringBuilder();
            sb.Length = 0;
            sb.Append(Environment.CurrentDirectory);
            // The list file is expected in the process's current directory, joined with a
            // backslash.
            sb.Append("\\" + textFileNameForAutoPrint);
            bool bRet = autoPrintManager_.Load(sb.ToString());
            if (!bRet)
            {
                enableUI(true);
                // On failure the UI is unlocked, a dialog names the expected file, and the mode
                // returns to Proc.
                createErrorDialog(string.Format("印刷指定リストが見つかりません。\n{0}をMAICardViewer.exeと同じ場所に置いて下さい。\nまた{0}を開いている場合は閉じてください。", textFileNameForAutoPrint));
                mode_.set(State.Proc);
                return;
            }
            mode_.set(State.AutoPrintDialog);
        }

        // カードリスト読み込み処理などから使われる、IDない場合に無視するため処理
        private bool isValidCard(int cardId)
        {
            // True only when maiDataManager_ holds a card with this id.
            CardData cardData = maiDataManager_.getCard(cardId);
            if(cardData == null )
            {
                return false;
            }
            return true;
        }
            


        private void AutoPrintDialog_Init()
        {
            // ウィンドウを表示する
            autoPrintDialog_.SetActive(true);
            // Each batch run starts with an empty log, both on screen and in printLogs_.
            textPrintLog_.text = "";
            printLogs_.Clear();
            // Closes both list windows so they cannot change the selection during the run.
            guiCardWindow_.Enable = false;
            guiCharacterWindow_.Enable = false;

            // エラーがあればそれを表示する
            if (autoPrintManager_ != null && autoPrintManager_.isError())
            {
                // Any list error blocks printing; the dialog then offers only ways back to Proc.
                setDialog_Error();

            }
            else // エラーなければボタンを有効にして印刷できる様にする
            {
                setDialog_PrintConf();

            }

            // Writes the field directly and bypasses the property setter.
            enableMouseWheelScroll_ = false; // AutoPrintDialog中は画面のスクロールに連動させない
        }


        private void setDialog_PrintConf()
        {
            autoPrintDialogMessage.text = "Excelを読み込みました";

            string printCardListString = autoPrintManager_.getPrintCardListString();
            autoPrintDialogCardList.text = printCardListString;



            // OKボタンの設定
            autoPrintOK.gameObject.SetActive(true);
            // The OK label is set to the print text here and back to OK in
            // setDialogAndDo_FinishAutoPrint.
            autoPrintOK.GetComponentInChildren<Text>().text = "プリント";
            // The same three buttons are rebound in every dialog phase, so old listeners are
            // removed first; otherwise earlier handlers would run too.
            autoPrintOK.onClick.RemoveAllListeners();
            autoPrintOK.onClick.AddListener(setDialogAndDo_AutoPrint);
            autoPrintOK.interactable = true;

            // CANCELボタンの設定
            autoPrintCancel.gameObject.SetActive(true);
            // Cancel closes the dialog through endAutoPrint without printing.
            autoPrintCancel.onClick.RemoveAllListeners();
            autoPrintCancel.onClick.AddListener(endAutoPrint);
            autoPrintCancel.interactable = true;

            // SAVEボタンの設定
            savePucture.gameObject.SetActive(true);
            // Starts the batch save path through setDialogAndDo_SavePicture.
            savePucture.onClick.RemoveAllListeners();
            savePucture.onClick.AddListener(setDialogAndDo_SavePicture);
            savePucture.interactable = true;
        }




        private void setDialog_Error()
        {

            // The list area shows the error lines from AutoPrintManager.
            string errorMessageList = autoPrintManager_.getErrorListString();
            autoPrintDialogCardList.text = errorMessageList;

            autoPrintDialogMessage.text = "";

            // OKボタンを有効にしてInitに戻れるようにする
            autoPrintOK.gameObject.SetActive(true);
            // OK, Cancel and Save all lead to endAutoPrint here; Cancel is hidden as well.
            autoPrintOK.onClick.RemoveAllListeners();
            autoPrintOK.onClick.AddListener(endAutoPrint);
            autoPrintOK.interactable = true;



            // CANCELボタンの設定
            autoPrintCancel.gameObject.SetActive(false);
            autoPrintCancel.onClick.RemoveAllListeners();
            autoPrintCancel.onClick.AddListener(endAutoPrint);
            autoPrintCancel.interactable = true;

            // SAVEボタンの設定
            savePucture.gameObject.SetActive(true);
            savePucture.onClick.RemoveAllListeners();
            savePucture.onClick.AddListener(endAutoPrint);
            savePucture.interactable = true;
        }



        // OKボタンが押されたらこのメソッドを使う
        private void setDialogAndDo_AutoPrint()
        {
            // 表示メッセージを変える
            autoPrintDialogMessage.text = "印刷中";


            // OKボタンを無効にする
            autoPrintOK.gameObject.SetActive(true);
            // All three buttons lose their listeners and are locked during the run, so it cannot
            // be restarted or cancelled halfway.
            autoPrintOK.onClick.RemoveAllListeners();
            autoPrintOK.interactable = false;

            // CANCELボタンの設定
            autoPrintCancel.gameObject.SetActive(true);
            autoPrintCancel.onClick.RemoveAllListeners();
            autoPrintCancel.interactable = false;

            savePucture.gameObject.SetActive(true);
            savePucture.onClick.RemoveAllListeners();
            savePucture.interactable = false;




            // AutoPrintPrinting：proc中
            mode_.set(State.AutoPrintPrinting);
        }

        private void setDialogAndDo_SavePicture()
        {
            // 表示メッセージを変える
            autoPrintDialogMessage.text = "画像保存中";


            // OKボタンを無効にする
            autoPrintOK.gameObject.SetActive(true);
            autoPrintOK.onClick.RemoveAllListeners();
            autoPrintOK.interactable = false;

            // CANCELボタンの設定
            autoPrintCancel.gameObject.SetActive(true);
            autoPrintCancel.onClick.RemoveAllListeners();
            autoPrintCancel.interactable = false;

            savePucture.gameObject.SetActive(true);
            savePucture.onClick.RemoveAllListeners();
            savePucture.interactable = false;


            // This flag routes AutoPrintPrinting_Init to the save path and sends
            // onFinishRenderSave on to SavePictureWait.
            onClickedSavePicture = true;

            // AutoPrintPrinting：proc中
            mode_.set(State.AutoPrintPrinting);
        }

        // 終わった情報を表示させて、ウィンドウを閉じる処理をさせる
        private void setDialogAndDo_FinishAutoPrint()
        {
            // Only OK remains, bound to endAutoPrint; Cancel and Save are hidden.
            autoPrintDialogMessage.text = "完了しました";
            // OKボタンを有効にして終了できるようにする
            autoPrintOK.gameObject.SetActive(true);
            autoPrintOK.GetComponentInChildren<Text>().text = "OK";
            autoPrintOK.onClick.RemoveAllListeners();
            autoPrintOK.onClick.AddListener(endAutoPrint);
            autoPrintOK.interactable = true;

            // CANCELボタンの設定
            autoPrintCancel.gameObject.SetActive(false);
            autoPrintCancel.onClick.RemoveAllListeners();
            autoPrintCancel.interactable = false;

            savePucture.gameObject.SetActive(false);
            savePucture.onClick.RemoveAllListeners();
            savePucture.interactable = false;
            // Cleared so that later single saves with the save button do not enter
            // SavePictureWait.
            onClickedSavePicture = false;

            // AutoPrintPrinting：proc中
            mode_.set(State.AutoPrintPrinting);
        }


        // エラーを出した後に元に戻す処理
        private void endAutoPrint()
        {
            // The order matters: enableUI(true) runs while the mode may still be
            // AutoPrintPrinting, which forces wheel scrolling off, so scrolling is turned back on
            // through the property only after the mode is Proc.
            autoPrintDialog_.SetActive(false);
            enableUI(true);
            mode_.set(State.Proc);
            EnableMouseWheelScroll = true;
        }


        private void AutoPrintPrinting_Init()
        {
            // Once the manager reports that it is finished, the dialog switches to its completed
            // view.
            if (autoPrintManager_.isFinish())
            {
                setDialogAndDo_FinishAutoPrint();
                return;
            }

            // Both ids come from the manager's current step; -1 means there is no step left.
            int cardId = autoPrintManager_.getCurCardId();
            int charaId = autoPrintManager_.getCurCharaId();
            // A missing step or an unknown card goes to AutoPrintWait, which counts one copy once
            // the queue is idle.
            if (cardId < 0)
            {
                mode_.set(State.AutoPrintWait);
                return;
            }
            CardData cardData = maiDataManager_.getCard(cardId);
            if (cardData == null)
            {
                mode_.set(State.AutoPrintWait);
                return;
            }

            CardKind cardKind = MAIStudioHelper.getKind(cardData);
            // Maps the card's kind to its position in selListCardKind_; FindIndex gives -1 when
            // the kind is absent.
            int kindIndex = getKindIndex(cardKind);

            changeKind(kindIndex);
            // The forced ids are used only when both are nonzero; a character id of 0 falls back
            // to the current list selection instead.
            updateSelectedCard(cardId, charaId);


            // The UI stays locked while the render runs; the finish callbacks unlock it again.
            enableUI(false);

            string tmpOutputName = onClickedSavePicture ? "画像保存開始" : "プリント開始";
            // Logs the step as, for example, CardId00012,CharaId00034, with the prefix showing
            // whether it is a save or a print.
            addRangePrintLog(tmpOutputName + ":CardId{0:00000},CharaId{1:00000}", cardData.GetID(), charaId);

            // 書き出す処理
            if (onClickedSavePicture)
            {
                // In save mode the card is written as a PNG, and onFinishRenderSave then moves on
                // to SavePictureWait.
                onClickButtonSave();
            }
            // 種類によって処理を変えて書き出す処理を入れる
            else if (curCardDispInfo_.Holo)
            {
                // Holo cards render the mask first; its callback then renders the holo card and
                // moves on to AutoPrintWait.
                cardRenderer_.renderHoloMask(cardDataHolo_, onFinishAutoPrintRenderHoloMask);
            }
            else
            {
                render(cardData_, onFinishAutoPrintRender);
            }

        }





        private void AutoPrintWait_Proc()
        {
            // Advances one copy only after the print queue has drained, then goes back to render
            // the same or the next step.
            if (printQueue_.IsPrintAllEnd)
            {
                printQueue_.clear();
                // For example, a step with a count of 3 passes through Printing and Wait three
                // times before stepListPos_ moves on.
                autoPrintManager_.updateNext();

                mode_.set(State.AutoPrintPrinting);
            }
        }

        private void SavePictureWait_Proc()
        {

            // A save needs no queue, so one copy is counted right away and the loop continues.
            autoPrintManager_.updateNext();
            mode_.set(State.AutoPrintPrinting);
        }



        /// <summary>
        /// Holds the parsed batch steps, the error lines and a cursor stepListPos_; the viewer
        /// reads the current step, then calls updateNext after each copy.
        /// </summary>
        private class AutoPrintManager
        {
            /// <summary>
            /// One row of the batch list: card, character, requested count, and how many copies are
            /// done so far.
            /// </summary>
            private class StepInfo
            {
                private int cardID_;
                private int charaID_;
                private int printNum_;
                private int printedNum_;

                public StepInfo(int cardID, int charaID, int printNum)
                {
                    cardID_ = cardID;
                    charaID_ = charaID;
                    printNum_ = printNum;
                    printedNum_ = 0;
                }

                public bool IsFinished
                {
                    get
                    {
                        // A step with a requested count of 0 counts as finished from the start.
                        return printedNum_ >= printNum_;
                    }
                }

                public int CardID
                {
                    get
                    {
                        return cardID_;
                    }
                }

                public int CharaID
                {
                    get
                    {
                        return charaID_;
                    }
                }

                public int PrintNum
                {
                    get
                    {
                        return printNum_;
                    }
                }

                public void increasePrintedNum()
                {
                    printedNum_++;
                }
            }

            /// <summary>
            /// A rejected list line kept with its row number for getErrorListString.
            /// </summary>
            private class ErrorInfo
            {
                private int index_;
                private string lineStr_;

                public ErrorInfo(int index, string line)
                {
                    index_ = index;
                    lineStr_ = line;
                }

                public int Index
                {
                    get
                    {
                        return index_;
                    }
                }

                public string LineStr
                {
                    get
                    {
                        return lineStr_;
                    }
                }
            }

            /// <summary>
            /// Index of the step being worked on; it moves only when updateNext finishes a step.
            /// </summary>
            private int stepListPos_;
            private Func<int, bool> funcIsValidCardId_;
            private const int MaxSearchDistance = 1024;

            const int cellCharaId = 1;
            const int cellPassBronze = 2;
            const int cellPassSilver = 3;
            const int cellPassGold = 4;
            const int cellPassFree = 5;
            private List<CharaData> listCharaDataAll_ = null;
            private List<StepInfo> stepList_ = new List<StepInfo>();
            private List<ErrorInfo> errorList_ = new List<ErrorInfo>();

            public AutoPrintManager()
            {
                Init();
            }

            /// <summary>
            /// Replaces both lists and clears the validator; resetAtLoad clears the existing lists
            /// instead and keeps the validator.
            /// </summary>
            private void Init()
            {
                errorList_ = new List<ErrorInfo>();
                stepList_ = new List<StepInfo>();
                stepListPos_ = 0;
                funcIsValidCardId_ = null;
            }

            private void resetAtLoad()
            {
                errorList_.Clear();
                stepList_.Clear();

                stepListPos_ = 0;
            }

            public void SetDataFuncIsValidCardId(Func<int, bool> funcIsValidCardId)
            {
                funcIsValidCardId_ = funcIsValidCardId;
            }

            // キャラ
            public void SetChataDataList(List<CharaData> listCharaDataAll)
            {
                listCharaDataAll_ = listCharaDataAll;
            }

            /// <summary>
            /// Excelを読んで印刷リストの登録する処理
            /// </summary>
            /// <param name="listPath">事前準備したExcelのパス</param>
            /// <returns>読み込みの成否</returns>
            public bool Load(string listPath)
            {
                // The result of loadAutoPrintInfo decides whether AutoPrintInit continues to the
                // dialog.
                bool bRet;

                bRet = loadAutoPrintInfo(listPath);
                if (!bRet)
                {
                    return false;
                }
                return true;
            }

            //印刷指定を表示する
            public string getPrintCardListString()
            {
                // Builds one line per step, for example card 12, character 34 and count 3 give
                // "00000012 : 0034(name) : 3枚".
                string str = "";

                foreach (var item in stepList_)
                {
                    string allList = string.Format("{0:00000000}", item.CardID) + " : ";
                    allList += string.Format("{0:0000}", item.CharaID);
                    // Unknown characters show the placeholder name from charaIdToName instead of
                    // failing.
                    string userList = CardMaker.MAI.Viewer.MAICardViewer.charaIdToName(item.CharaID);
                    allList += "(" + userList + ")";
                    str += allList + " : " + item.PrintNum.ToString() + "枚\n";

                }



                return str;
            }

            // エラーリストを返す
            public string getErrorListString()
            {
                // A fixed header followed by one line per error, with the row number padded to
                // three digits.
                string str = "CardList.xlsxに不適切な行があります。\n以下を修正してから再度読み込んで下さい。\n\n";

                foreach (var item in errorList_)
                {
                    str += string.Format("{0:000}", item.Index);
                    str += "行目：";
                    str += item.LineStr + "\n";
                }


                return str;
            }

            public int getCurCardId()
            {
                // Gives back -1 when the run is over, which AutoPrintPrinting_Init checks.
                if (isFinish())
                {
                    return -1;
                }

                return stepList_[stepListPos_].CardID;
            }


            public int getCurCharaId()
            {
                // Gives back -1 when the run is over, the same way as getCurCardId.
                if (isFinish())
                {
                    return -1;
                }

                return stepList_[stepListPos_].CharaID;
            }

            public bool updateNext()
            {
                // Gives back false without changing anything when the cursor is already outside
                // the list.
                if (stepList_ == null || stepListPos_ < 0 || stepList_.Count <= stepListPos_)
                {
                    return false;
                }

                StepInfo stepInfo = stepList_[stepListPos_];
                // Counts one finished copy, and moves the cursor only once the step has reached
                // its count.
                stepInfo.increasePrintedNum();

                if (stepInfo.IsFinished)
                {
                    stepListPos_++;
                }

                return true;
            }

            // エラーリストが空でなければtrue
            public bool isError()
            {
                // True when at least one error line was recorded.
                if (errorList_ != null && errorList_.Count > 0)
                {
                    return true;
                }
                return false;
            }

            // 印刷が終わったらtrue
            public bool isFinish()
            {
                // True when the cursor is outside the list or the current step has reached its
                // count.
                if (stepList_ == null || stepListPos_ < 0 || stepList_.Count <= stepListPos_)
                {
                    return true;
                }

                if (stepList_[stepListPos_].IsFinished)
                {
                    return true;
                }

                return false;
            }

            private bool loadAutoPrintInfo(string filePath)
            {


                return false;

            }

            /// <summary>
            /// Excel使うのでそれ用に末調整
            /// </summary>
            /// <param name="idx">行数</param>
            /// <param name="line">リストの文字列</param>
            /// <returns></returns>
            private bool checkAndAddList(int idx, string line)
            {
                if (string.IsNullOrEmpty(line))
                {
                    return true;
                }

                string tmpLine = null;


                // 1個目のリスト、コメント分割処理
                tmpLine = line.Split(new char[] { '#' })[0];


                // 2個目のリスト、前後処理 
                tmpLine = tmpLine.Trim();
                // Trimでとり切れない文字を抹消
                tmpLine = System.Text.RegularExpressions.Regex.Replace(tmpLine,
                          "[\\t ]+", " ");

                string[] paramStr = tmpLine.Split(new char[] { ' ' });


                if (paramStr == null || paramStr.Length <= 0)
                {
                    return false;
                }
                if (string.IsNullOrEmpty(paramStr[0]))
                {
                    return true;
                }




                int printedNum = 0;
                int cardId = 0;
                int charaId = 0;

                if (paramStr.Length != 3)
                {
                    return false;
                }
                // 一項目の処理
                if (!int.TryParse(paramStr[0], out cardId))
                {
                    return false;
                }

                // 二項目の処理
                if (!int.TryParse(paramStr[1], out charaId))
                {
                    return false;
                }

                // 三項目の処理
                if (!int.TryParse(paramStr[2], out printedNum))
                {
                    return false;
                }

                if (funcIsValidCardId_ != null && !funcIsValidCardId_(cardId))
                {
                    return false;
                }

                CardData cardData = MAIStudioHelper.getCardData(cardId);
                // 値があるかチェック
                StringsCollection charalist = MAIStudioHelper.getCharaList(cardData);

                // 値が無い時にはエラーを吐く
                if (charaId < 0 || charaId > charalist.list.Last().id)
                {
                    return false;
                }

                CardCharaData charaData = MAIStudioHelper.getCharaData(charaId);
                if (charaData == null)
                {
                    return false;
                }
                if (printedNum < 0)
                {
                    return false;
                }

                StepInfo stepInfo = new StepInfo(cardId, charaId, printedNum);
                stepList_.Add(stepInfo);

                return true;
            }



        }




        private void destroy(ref Texture2D texture)
        {
            // Destroys the texture immediately and nulls the caller's reference so it cannot be
            // destroyed twice.
            if (null != texture)
            {
                DestroyImmediate(texture);

                texture = null;
            }
        }

        /// <summary>
        /// 印刷ログを更新する処理
        /// </summary>
        /// <param name="format">印刷ログの文章</param>
        /// <param name="args">更新番号</param>
        private void addRangePrintLog(string format, params object[] args)
        {
            // 印刷ログに空きが無ければ入れ替えるように
            if (printLogs_.Capacity <= printLogs_.Count)
            {
                // printLogs_ starts with capacity 3, and the oldest entry is removed before an add
                // that would grow it, so only the last three lines are kept; a fourth entry drops
                // the first.
                printLogs_.RemoveAt(0);
            }
            printLogs_.Add(string.Format(format, args));

            // 印刷ログを初期化して、印刷ログの更新をして再格納する
            stringBuilder_.Length = 0;            
            // The whole log is rebuilt into the shared builder, one line per entry.
            for ( int cnt = 0; cnt < printLogs_.Count; cnt++)
            {
                stringBuilder_.AppendLine(printLogs_[cnt]);
            }
            textPrintLog_.text = stringBuilder_.ToString();    
        }



        private CardData getCurCardData()
        {
            // Looks up the card id held by curCardDispInfo_, so it reflects the last
            // updateSelectedCard call.
            return maiDataManager_.getCard(curCardDispInfo_.getCardId());
        }




        #region Events

        // 各ドロップメニューの有効化を管理するメソッド
        private bool enableListEvent()
        {
            // Dropdown changes count only in Proc and while enableListEventFlag_ is set.
            return mode_.get() == (int)State.Proc && enableListEventFlag_;
        }

        // 機種のドロップメニュー決定時の処理
        private void onValueChangedKind(int index)
        {

            // Changes outside Proc, for example during a print, are ignored.
            if (!enableListEvent())
            {
                return;
            }

            // Moving to a new kind also sets the reset bits for card and character.
            changeKind(index);

            updateSelectedCard();
        }
        private void onValueChangedCard(int index)
        {
            if (!enableListEvent())
            {
                return;
            }

            // Stores the new card position, then refreshes the preview.
            changeCard(index);

            updateSelectedCard();
        }

        private void onValueChangedChara(int index)
        {
            if (!enableListEvent())
            {
                return;
            }

            // Stores the new character position, then refreshes the preview.
            changeChara(index);

            updateSelectedCard();
        }

        #endregion




        private CardKind getCardKindInDropList()
        {
            // Uses selPosCardKind_ as an index, so it must be a valid position in
            // selListCardKind_.
            return selListCardKind_[selPosCardKind_];
        }

        /// <summary>
        /// 現在選択中のカードでプレイヤーが選択しているパスのIDを返す
        /// </summary>
        private int getCardIdInDropList()
        {
            // Chains the kind position and the card position; both must be within range of their
            // lists.
            return selListCardId_[getCardKindInDropList()][selPosCardId_];
            
        }



        /// <summary>
        /// カードで選択しているパスのキャラクターのIDを返す
        /// </summary>
        private int getCharaIdInDropList()
        {
            // Character ids for the dropdown card; the placeholder 0 keeps index 0 valid.
            return selListCharaId_[getCardIdInDropList()][selPosCharaId_];
        }



        /// <summary>
        /// listで選択しているキャラクターのカードIDを返す
        /// </summary>
        private int getCardId()
        {
            // Requires listCharaData_ to be non-empty and selectedIndex_ to be within it.
            return listCharaData_[selectedIndex_].cardId_;
        }

        /// <summary>
        /// listで選択しているキャラクターのIDを返す
        /// </summary>
        private int getCharaId()
        {
            // Same precondition as getCardId.
            return listCharaData_[selectedIndex_].charaId_;
        }


        /// <summary>
        /// 選択しているのはどのキャラクターなのか、シークバー的なものを移動させる処理
        /// </summary>
        /// <param name="value"></param>
        private void AddSelectIndex(int value)
        {
 
            // The sign of the step decides which end of the list wraps around.
            bool isPlus = value >= 0;

            int listMax = listCharaData_.Count - 1; // 全部のキャラクター

            // Wraps only past the ends instead of using modulo: with 5 rows, 4 plus 1 gives 0 and
            // 0 minus 1 gives 4, and a large step such as 0 plus 7 also lands on 0.
            selectedIndex_ += value;

            if (isPlus)
            {
                if (listMax < selectedIndex_)
                {
                    selectedIndex_ = 0;
                }
            }
            else
            {
                if (0 > selectedIndex_)
                {
                    selectedIndex_ = listMax;
                }
            }
        }





        private bool changeKind(int index)
        {
            // Gives back false when the position does not change; the callers here ignore the
            // result.
            if (selPosCardKind_ == index)
            {
                return false;
            }
            selPosCardKind_ = index;
            // A new kind invalidates the card and character positions, so both reset bits are set.
            resetReqFlag_ |= FResetCard | FResetChara;
            return true;
        }

        private bool changeCard(int index)
        {
            if (selPosCardId_ == index)
            {
                return false;
            }
            selPosCardId_ = index;
            return true;
        }

        private bool changeChara(int index)
        {
            if (selPosCharaId_ == index)
            {
                return false;
            }
            selPosCharaId_ = index;
            return true;
        }

        // カードを選択しているときの一致するインデックス番号を探す処理
        private int getKindIndex( CardKind kind)
        {

            // FindIndex gives -1 when the kind is not in the list.
            int getSelectTabPosition = selListCardKind_.FindIndex(tmp => tmp == kind);
            return getSelectTabPosition;
        }





        #region クリック系統


        private void onClickedButtonCardList()
        {
            // The same button both opens and closes the window.
            guiCardWindow_.Enable = !guiCardWindow_.Enable;

            int cardId = getCardIdInDropList();
            CardData cardData = MAIStudioHelper.getCardData(cardId);
            List<int> cardIdList = selListCardId_[getCardKindInDropList()];

            // Distinct version strings of the cards of the current kind, ordered with the default
            // string comparer.
            string[] versions = cardIdList.Select(MAIStudioHelper.cardIdToVersionStr).Distinct().OrderBy(y => y).ToArray();

            // Takes the second version in sorted order, or the only one when there is just one.
            int verIndex = Math.Min(1, versions.Length - 1);
            List<int> sameVersionCardIdList = cardIdList.Where(x => MAIStudioHelper.cardIdToVersionStr(x) == versions[verIndex]).ToList();
            List<string> sameVersionCharaIdList = new List<string>();
            sameVersionCardIdList.ForEach(x =>
            {
                StringsCollection charaList = MAIStudioHelper.getCharaList(x);
                foreach (StringID strID in charaList.list)
                {
                    sameVersionCharaIdList.Add(MAIStudioHelper.charaIdToMapStr(strID.id));
                }
            });
            sameVersionCharaIdList = sameVersionCharaIdList.Distinct().ToList();

            // GUIの選択ウィンドウ
            if (guiCardWindow_.Enable && cardData != null)
            {
                // The window is filled only when it has just opened and the dropdown card
                // resolves; it always gets the full character list.
                guiCardWindow_.initialize(0, listCharaDataAll_, onSelectedCardList);
            }
        }

        private void onClickedButtonCharaList()
        {
            // Toggles the window; InitializeGuiCharacterWindow fills it only when it is now open.
            guiCharacterWindow_.Enable = !guiCharacterWindow_.Enable;
            InitializeGuiCharacterWindow();
            // Highlights the current row in the window.
            guiCharacterWindow_.set(selectedIndex_);

        }

        // listCharaData_が更新されたときに呼び出す処理
        private void InitializeGuiCharacterWindow()
        {
            // Refills the window from the current listCharaData_ only when it is open.
            if (guiCharacterWindow_.Enable && listCharaData_ != null) {
                guiCharacterWindow_.initialize(listCharaData_, onSelectedCharacterList);
            }
        }

        private void onClickButtonCharacterNext()
        {
            // Wraps at the end of listCharaData_, updates the window highlight, then redraws the
            // card.
            AddSelectIndex(1);
            guiCharacterWindow_.set(selectedIndex_);
            updateSelectedCard();
            
        }

        private void onClickButtonCharacterPrev()
        {
            // Wraps to the last row when stepping back from index 0.
            AddSelectIndex(-1);
            guiCharacterWindow_.set(selectedIndex_);
            updateSelectedCard();
        }        

        #endregion

        private void onDrawGachaInfo(Rect rect)
        {
            GUI.Label(rect, "cc");
        }

        private Rect onRelayoutGachaInfo(Rect rect)
        {
            float width = 300;
            float height = 750;

            rect = new Rect(rect.x, rect.y, width, height);

            return rect;
        }

        private static string cardIdToName(int cardId)
        {
            // Gives back a placeholder text when the card id is unknown.
            CardData cardData = MAIStudioHelper.getCardData(cardId);
            if (cardData == null)
            {
                return "(カード無し)";
            }
            else
            {
                return cardData.name.str;
            }
        }

        private static string charaIdToName(int charaId)
        {
            // Gives back a placeholder text when the character id is unknown;
            // getPrintCardListString uses this name.
            CardCharaData chara = MAIStudioHelper.getCharaData(charaId);
            if (chara == null)
            {
                return "(キャラ無し)";
            }
            else
            {
                return chara.name.str;
            }
        }



        private void updateSelectedCard(int forceChagedCardId = 0, int forceChangedCharaId = 0)
        {
            // The preview always uses placeholder user data; only the friend code depends on a
            // radio button.
            UserData userData = new UserData();
            userData.userName = "****";

            userData.playerRating = 0;

            if (radioHasFriendCode_.isOn)
            {
                userData.friendCode = "123456789012345";
            }
            else
            {
                userData.friendCode = string.Empty;
            }

            MAIUserData maiUserData = new MAIUserData();
            maiUserData.copyFrom(userData);

            // Forced ids come from auto print; both must be nonzero, otherwise the list selection
            // is used.
            bool useForceParam = (forceChagedCardId != 0 && forceChangedCharaId != 0);

            int targetCardId = useForceParam ? forceChagedCardId : getCardId();
            int charaId = useForceParam ? forceChangedCharaId : getCharaId();
        
            // curCardDispInfo_ is set up before getCurCardData runs, because that call reads the
            // card id from it.
            curCardDispInfo_.setupWithCharaId(targetCardId, charaId, maiUserData);
         
            CardData tmpData = getCurCardData();

            // The serial starts with the current time to the minute (12 digits), then the card's
            // dataName and "--".
            curCardDispInfo_.SerialId = DateTime.Now.ToString("yyyyMMddHHmm") + tmpData.dataName + "--";

            // Both the plain and the holo preview receive the same DispInfo, so they always show
            // the same card.
            cardData_.gameObject.SetActive(true);
            cardData_.set(curCardDispInfo_);
            cardData_.setImage();

            cardDataHolo_.gameObject.SetActive(true);
            cardDataHolo_.set(curCardDispInfo_);
            cardDataHolo_.setImage();

            // ここで選択しているIDを更新する。


            string cardID = tmpData.dataName;
            // The first four characters of dataName go before the " : " separator and the rest
            // after it, so dataName needs at least four characters.
            string cardIDHead = cardID.Substring(0, 4);
            string cardIDBack = cardID.Substring(4);
            cardID = cardIDHead + "   : " + cardIDBack;

            textCardID_.text = cardID;




            // 選択しているキャラIDとマップIDを表示する。
            stringBuilder_.Length = 0;
            // D6 pads to six digits, so character 123 shows as "chara : 000123".
            stringBuilder_.AppendFormat("chara : {0:D6}", charaId);
            textCharaID_.text = stringBuilder_.ToString();

            int mapId = MAIStudioHelper.charaIdToMapId(charaId);
            stringBuilder_.Length = 0;
            stringBuilder_.AppendFormat("map   : {0:D6}", mapId);
            textMapID_.text = stringBuilder_.ToString();

            // Each change re-renders the mask, which locks the UI until onFinishRenderHoloMask
            // runs.
            updateHoloMask();

            updateButtonState();
        }



        private void updateHoloMask()
        {
            // Renders the mask of the plain preview; the callback fills textureHoloMask_.
            renderHoloMask(cardData_ , onFinishRenderHoloMask);
        }

        private void updateButtonState()
        {
            // Holo buttons follow the current card's Holo flag.
            if (cardData_.Holo)
            {
                buttonPrintHolo_.interactable = true;
                buttonSaveHolo_.interactable = true;
            }
            else
            {
                buttonPrintHolo_.interactable = false;
                buttonSaveHolo_.interactable = false;
            }
        }




        private void UpdateMouseScroll()
        {
            // Off while the UI is locked and during an automatic print run.
            if (!EnableMouseWheelScroll)
            {
                return;
            }

            float tmpValue = UnityEngine.Input.mouseScrollDelta.y;
            // No wheel movement this frame means no change.
            if (tmpValue == 0)
            {
                return;
            }

            // Wheel down (-1 or less) goes to the next character and wheel up (1 or more) to the
            // previous one; values in between, such as -0.5, are ignored.
            if (tmpValue <= -1.0f)
            {
                buttonCharacterNext_.onClick.Invoke();
            }
            else if (tmpValue >= 1.0f)
            {
                buttonCharacterPrev_.onClick.Invoke();
            }
        }



        private void onFinishRenderHoloMask(int width, int height, Color32[] holoMask)
        {
            // Re-enables the UI first, so even an empty mask result unlocks it.
            enableUI(true);

            if (holoMask == null)
            {
                return;
            }

            // The texture is created at the first mask's size and then reused, so later masks must
            // have the same pixel count for SetPixels32 to accept them.
            if (null == textureHoloMask_)
            {
                textureHoloMask_ = new Texture2D(width, height, TextureFormat.ARGB32, false, false);
                textureHoloMask_.filterMode = FilterMode.Point;
            }


            textureHoloMask_.SetPixels32(holoMask);
            // Uploads the pixels to the GPU without mipmaps and leaves the texture readable.
            textureHoloMask_.Apply(false, false);




            imageHoloMask_.texture = textureHoloMask_;
            // The mask image is shown only for holo cards.
            imageHoloMask_.gameObject.SetActive(curCardDispInfo_.Holo);

            // The holo preview receives the shared mask texture, so its look follows the last mask
            // render.
            cardDataHolo_.setHoloMask(textureHoloMask_);
        }

        private void onValueChangedPlayerData(bool value)
        {
            // Each of these option handlers only triggers a full preview rebuild.
            updateSelectedCard();
        }

        private void onValueChangedFrameData(bool value)
        {
            updateSelectedCard();
        }

        private void onValueChangedIcon(bool value)
        {
            updateSelectedCard();
        }

        private void onValueChangedCharaNameAndPeriod(bool value)
        {
            updateSelectedCard();
        }

        private void onValueChangedSerialAndQR(bool value)
        {
            updateSelectedCard();
        }

        private void onValueChangedFriendCode(bool value)
        {
            updateSelectedCard();
        }

        private void onValueChangedFriendCodeNum(bool value)
        {
            updateSelectedCard();
        }

        private void onClickErrorDialog()
        {
            errorMask_.SetActive(false);
        }

        private void onClickButtonPrint()
        {
            // The checks run in order: printer ready, card shown, queue accepting; the first one
            // that fails logs a message and stops.
            if (!printerInitialized_)
            {
                MonoBehaviour.print("Not initialized");
                return;
            }

            if (!cardData_.gameObject.activeSelf)
            {
                MonoBehaviour.print("No card data");
                return;
            }

            if (!printQueue_.Acceptable)
            {
                MonoBehaviour.print("Not acceptable");
                return;
            }

            MonoBehaviour.print("Render card data");
         
            // Locks the UI; onFinishRender then moves to Print.
            render(cardData_, onFinishRender);
        }

        private void onClickButtonPrintHolo()
        {
            if (!printerInitialized_)
            {
                MonoBehaviour.print("Not initialized");
                return;
            }

            if (!cardData_.gameObject.activeSelf)
            {
                MonoBehaviour.print("No card data");
                return;
            }

            if (!printQueue_.Acceptable)
            {
                MonoBehaviour.print("Not acceptable");
                return;
            }

            MonoBehaviour.print("Render card data");

            // Non-holo cards are ignored here; holo cards render the mask first, then the holo
            // card.
            if (cardData_.Holo)
            {
                cardRenderer_.renderHoloMask(cardData_, onFinishPrintRenderHoloMask);
            }
        }

        private void onClickButtonSave()
        {
            // Does nothing when no card is shown.
            if (!cardData_.gameObject.activeSelf)
            {
                return;
            }

            // Renders without a mask at the size chosen by the save-size radio.
            renderTexture(cardData_, onFinishRenderSave);
        }

        private void onClickButtonSaveHolo()
        {
            if (!cardData_.gameObject.activeSelf)
            {
                return;
            }

            if (cardData_.Holo)
            {
                // Renders with the current textureHoloMask_, which updateSelectedCard refreshed.
                renderHoloTexture(cardData_, onFinishRenderSaveHolo);
            }
        }

        private void onClickButtonSaveHoloMask()
        {
            if (!cardData_.gameObject.activeSelf)
            {
                return;
            }

            if (null == cardData_)
            {
                return;
            }

            if (!cardData_.Holo)
            {
                return;
            }

            // The mask is rendered from the holo preview at the chosen save size.
            renderHoloMaskTexture(cardDataHolo_, onFinishRenderSaveHoloMask);
        }

        private void onClickButtonAutoPrint()
        {
            // Batch output may only start from idle browsing.
            if (mode_.get() != (int)State.Proc)
            {
                return;
            }

            mode_.set(State.AutoPrintInit);
        }

        private void onFinishRender(int width, int height, Color32[] image)
        {
            // Leaves the UI locked; the Print state keeps it locked until the queue ends.
            mode_.set(State.Print);
        }

        private void onFinishPrintRenderHoloMask(int width, int height, Color32[] holoMask)
        {
            enableUI(true);

            // Stores the new mask before the holo card is rendered with it.
            onFinishRenderHoloMask(width, height, holoMask);







            // After the holo card render, onFinishRenderHolo moves to Print.
            cardRenderer_.render(cardDataHolo_, onFinishRenderHolo);
        }

        private void onFinishAutoPrintRenderHoloMask(int width, int height, Color32[] holoMask)
        {
            // Same chain as onFinishPrintRenderHoloMask, but ends in AutoPrintWait.
            enableUI(true);
            
            onFinishRenderHoloMask(width, height, holoMask);
            cardRenderer_.render(cardDataHolo_, onFinishAutoPrintRenderHolo);
        }

        private void onFinishRenderHolo(int width, int height, Color32[] image)
        {
            // Matches onFinishRender for the holo path.
            mode_.set(State.Print);
        }

    
        private void Save(string name, Texture2D image)
        {
            // Sets the image alpha to 1.0 before encoding, so the PNG is opaque.
            UI_CMA_CardData_00.fillAlpha(image, 1.0f);

            byte[] buffer = image.EncodeToPNG();

            // 指定したフォルダが存在しない場合は作成する
            try
            {
                // The folder path is relative, so it resolves against the process's current
                // directory; write errors are caught and dropped.
                if (!Directory.Exists(outputFolderName))
                {
                    Directory.CreateDirectory(outputFolderName);
                }

                string outputPath = (outputFolderName + "/" + name);
                File.WriteAllBytes(outputPath, buffer);
            }
            catch
            {
            }

        }



        private void onFinishRenderSave(int width, int height, Texture2D image)
        {
            enableUI(true);

            // ファイル名作成処理
            string saveFileName = makeSaveFileName( "" );

            // 割り当てたらそのファイル名を変更して、使用中ではないかチェックさせる
            saveFileName = makeUniqueFileName(saveFileName);


            // 使われていなかったファイル名を貰ってSave
            Save( saveFileName, image);

            
            // During a batch save the loop continues through SavePictureWait; a single save stops
            // here.
            if (onClickedSavePicture)
            {
                mode_.set(State.SavePictureWait);
                return;
            }

        }

        private void onFinishRenderSaveHolo(int width, int height, Texture2D image)
        {
            enableUI(true);


            // The _Holo suffix keeps the holo image apart from the plain save of the same card.
            string saveFileName = makeSaveFileName("_Holo");
            saveFileName = makeUniqueFileName(saveFileName);

            Save(saveFileName, image);
        }

        private void onFinishRenderSaveHoloMask(int width, int height, Texture2D image)
        {
            enableUI(true);

            // The _HoloMask suffix keeps the mask apart from the other two saves.
            string saveFileName = makeSaveFileName("_HoloMask");
            saveFileName = makeUniqueFileName(saveFileName);

            Save(saveFileName, image);
        }



        /// <summary>
        /// 写真として保存したときのファイル名作成処理
        /// </summary>
        private string makeSaveFileName(string addStrAtEnd = "")
        {
            // The name comes from the displayed card and character, not from the dropdown
            // selection.
            int cardId = curCardDispInfo_.getCardId();


            CardTypeName.Table cardTypeId = MAIStudioHelper.cardIdToType(cardId);
            // For example, type value 3 and character 12 with the _Holo suffix give
            // UI_Card_0000003_000012_Holo.png.
            string cardType = ((int)cardTypeId).ToString("D7");


            int charaId2 = curCardDispInfo_.getCurCharaId();
            string charaId = charaId2.ToString("D6");

            return "UI_Card_" + cardType + "_" + charaId + addStrAtEnd + ".png";
              

        }

        // ファイルが被っているかチェック、被っていればnameに(1)or(2)などを加える
        private string makeUniqueFileName(string saveFileName)
        {
            // Tries the name itself, then name(1), name(2) and so on inside the output folder.
            string targetFile = saveFileName;
            int countSameFile = 0;

            while (true)
            {
                // Stops at the first name that does not exist yet.
                if (File.Exists(outputFolderName + "/" + targetFile))
                {
                   
                    // After 1000 suffixes the loop stops and returns name(1000) even if that file
                    // exists.
                    if (countSameFile >= 1000)
                        break;
                    countSameFile++;

                    // ファイル名()拡張子を作る
                    string saveFileNameBefore = Path.GetFileNameWithoutExtension(saveFileName);

                    // The suffix is built from the original name each time, so a.png becomes
                    // a(2).png rather than a(1)(2).png.
                    targetFile = saveFileNameBefore + "(" + countSameFile + ")" + Path.GetExtension(saveFileName);
                }
                else
                {
                    break;
                }
            }

            return targetFile;
        }





        private void onFinishAutoPrintRender(int width, int height, Color32[] image)
        {
            // The render has finished; AutoPrintWait counts the copy once the queue is idle.
            enableUI(true);

            mode_.set(State.AutoPrintWait);
        }

        private void onFinishAutoPrintRenderHolo(int width, int height, Color32[] image)
        {
            // Same as onFinishAutoPrintRender for the holo path.
            enableUI(true);

            mode_.set(State.AutoPrintWait);
        }

        /// 今回新規で実装した写真保存の状態の反映させる
        private void onValueChanedSaveSize(bool isMaskOn)
        {

            // Applies the save-size radio to the plain preview's mask flag.
            cardData_.CardMask = isMaskOn;
        }

        /// <summary>
        /// ホロ加工の切り替えなどから使われる処理
        /// </summary>
        /// <param name="value"></param>
        private void onValueChangedToggleHoloEffect(bool value)
        {
            // Changes only the holo preview's effect; the mask texture is not re-rendered.
            cardDataHolo_.HoloEffect = value;
        }

        private void render(UI_CMA_CardData_00 cardData, MAICardRenderer.OnFinishRender onFinish)
        {
            // Every render helper locks the UI first; the callback it is given must unlock it
            // again.
            enableUI(false);
            cardRenderer_.render(cardData, onFinish);
        }

        private void renderHoloMask(UI_CMA_CardData_00 cardData, MAICardRenderer.OnFinishRender onFinish)
        {
            enableUI(false);
            cardRenderer_.renderHoloMask(cardData, onFinish);
        }

        private void renderTexture(UI_CMA_CardData_00 cardData, MAICardRenderer.OnFinishRenderTexture onFinish)
        {
            enableUI(false);

            // The save size comes from the radio button at the moment the render starts.
            bool isSaveSize02 = isSaveMask();

            cardRenderer_.renderTexture(cardData, null, isSaveSize02, onFinish);
        }




        private void renderHoloTexture(UI_CMA_CardData_00 cardData, MAICardRenderer.OnFinishRenderTexture onFinish)
        {
            enableUI(false);

            bool isSaveSize02 = isSaveMask();

            // Uses whatever textureHoloMask_ holds; it may be null before the first mask render.
            cardRenderer_.renderTexture(cardData, textureHoloMask_, isSaveSize02, onFinish);
        }

        private void renderHoloMaskTexture(UI_CMA_CardData_00 cardData, MAICardRenderer.OnFinishRenderTexture onFinish)
        {
            enableUI(false);

            bool isSaveSize02 = isSaveMask();

            // The renderHoloMask overload that takes a size flag and a texture callback, used for
            // saving.
            cardRenderer_.renderHoloMask(cardData, isSaveSize02, onFinish);
        }

        // どちらのサイズかを取得する処理
        private bool isSaveMask()
        {
            // Mirrors radioSaveSize02_.isOn.
            if (radioSaveSize02_.isOn)
            {
                return true;
            }
            return false;
        }


        private void enableUI(bool enable)
        {
            // Shows the input mask while locked and sets the wheel gate through the property, so
            // AutoPrintPrinting can still force it off.
            inputMask_.SetActive(!enable);
            // Passing true here has no effect during AutoPrintPrinting, because the setter forces
            // false.
            EnableMouseWheelScroll = enable;

        }


        private int GetIndexListCharaData(CharaData charaData)
        {
            // Compares whole rows, so all six fields must match.
            for (int i = 0; i < listCharaData_.Count; i++)
            {
                if (listCharaData_[i].Equals(charaData))
                {
                    return i;
                }
            }
            // Gives back 0 when the row is not in the current list.
            return 0;
        }

        /// <summary>
        /// Keeps only characters of the chosen version. An empty map name keeps every map of that
        /// version. selectedIndex_ goes back to 0 when it falls past the end of the new list.
        /// </summary>
        private void onSelectedCardList(MAIGUIWindow.FilterData filterData)
        {
            // Filters from the full list, so filters do not stack on one another.
            List<CharaData> tmpListCharaData = listCharaDataAll_.Where( x => x.version_ == filterData.version_ ).ToList();

            if (filterData.mapName_ != "")
            {
                listCharaData_ = tmpListCharaData.Where(x => x.mapName_ == filterData.mapName_).ToList();
            }
            else
            {
                listCharaData_ = tmpListCharaData;
            }
            if (selectedIndex_ >= listCharaData_.Count)
            {
                selectedIndex_ = 0;
            }
            InitializeGuiCharacterWindow(); //  listCharaData_が更新されたのでウィンドウを更新
            // The window is refilled first, then given -1 as its position.
            guiCharacterWindow_.set(-1);

        }

        private void onSelectedCharacterList(CharaData charaData)
        {
            // Moves the selection to the clicked row, then redraws the card.
            selectedIndex_ = GetIndexListCharaData(charaData);
            updateSelectedCard();

        }





        /// <summary>
        /// Backing field for EnableMouseWheelScroll; AutoPrintDialog_Init writes it directly.
        /// </summary>
        bool enableMouseWheelScroll_;

        /// <summary>
        /// Created lazily in AutoPrintInit_Init and kept for later runs.
        /// </summary>
        AutoPrintManager autoPrintManager_;



        // 写真保存中かどうか
        private bool onClickedSavePicture = false;
        // ファイル名の作成処理群
        const string outputFolderName = "exportImages";
        /// <summary>
        /// Joined to the current directory in AutoPrintInit_Init and named in its error text.
        /// </summary>
        private readonly string textFileNameForAutoPrint = "CardList.xlsx";


        /// <summary>
        /// The starting capacity of 3 sets the log length that addRangePrintLog keeps.
        /// </summary>
        private List<string> printLogs_ = new List<string>(3);

    }
}
