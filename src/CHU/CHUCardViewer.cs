/*
 * Drives a Unity card viewer that loads card data, groups the cards by character, shows the
 * selected card at normal and small size, and sends it to a printer or saves it as a PNG. A state
 * machine held in mode_ is stepped every frame from Update. It moves from loading data, through
 * waiting on the printer library, to the idle Proc state. From Proc it enters single, range or
 * list-driven automatic printing or saving. UI callbacks registered in initProc change the
 * selection through characters_, selectedCharaIndex_, selectedRarityIndex_ and selectedCard_,
 * which every render and print path reads. Each render blocks input through enableUI, and the
 * print states poll printQueue_ until it reports that all prints have ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using CardMaker;
using CardMaker.CHU;
using CardMaker.Common;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using AMDaemon;
using CardMaker.CHU.ChuniStudio;

namespace CardMaker.CHU {
/// <summary>
/// Awake publishes the component through instance_ so that the static loadForCardViewer can reach
/// the live viewer.
/// </summary>
public class CHUCardViewer : MonoBehaviour {
	[SerializeField] private Canvas canvas_ = null;
	[SerializeField] private CHUCardRenderer cardRenderer_ = null;
	[SerializeField] private GameObject prefabCommonSimplePrintErrorDialog_ = null;
	[SerializeField] private Canvas canvasErrorDialog_ = null;
	[SerializeField] private CHUPrintQueue printQueue_ = null;
	[SerializeField] private UI_CCH_CardData_00 cardData_ = null;
	[SerializeField] private UI_CCH_CardData_00 smallCardData_ = null;
	[SerializeField] private Text textCardFileName_ = null;
	[SerializeField] private Text textCardFileName_S_ = null;
	[SerializeField] private InputField inputCardID_ = null;
	[SerializeField] private Button buttonSearchCardID_ = null;

	[SerializeField] private InputField inputRangeBegin_ = null;
	[SerializeField] private InputField inputRangeEnd_ = null;
	[SerializeField] private Text textRangeNumber_ = null;
	[SerializeField] private Text textRangeLog_ = null;
	[SerializeField] private Dropdown dropdownCharacter_ = null;
	[SerializeField] private Dropdown dropdownRarity_ = null;
	[SerializeField] private Dropdown dropdownVersion_ = null;
	[SerializeField] private Button buttonCharacterNext_ = null;
	[SerializeField] private Button buttonCharacterPrev_ = null;
	[SerializeField] private Toggle toggleParameters_ = null;
	[SerializeField] private Toggle toggleSerialID_ = null;
	[SerializeField] private Toggle toggleBackGround_ = null;
	[SerializeField] private Toggle toggleChara_ = null;
	[SerializeField] private Toggle toggleParametersText_ = null;
	/// <summary>
	/// When on, the serial shown on the card comes from inputSerialID_ instead of being built from
	/// the time and the card name.
	/// </summary>
	[SerializeField] private Toggle toggleDirectSerialID_ = null;
	/// <summary>
	/// Its state is copied into cardData_.CardMask and also decides whether saved images are
	/// rendered with the mask.
	/// </summary>
	[SerializeField] private Toggle toggleSaveSize02_ = null;
	[SerializeField] private InputField inputSerialID_ = null;
	[SerializeField] private Button buttonPrint_ = null;
	[SerializeField] private Button buttonSave_ = null;
	[SerializeField] private Button buttonRangePrint_ = null;
	[SerializeField] private Button buttonAutoPrint_ = null;
	/// <summary>
	/// Dialog for the list-driven automatic print; each setDialog method rewires its three buttons.
	/// </summary>
	[SerializeField] private GameObject autoPrintDialog = null;
	[SerializeField] private Text autoPrintDialogCardList = null;
	[SerializeField] private Text autoPrintDialogMessage = null;
	[SerializeField] private Button autoPrintOK = null;
	[SerializeField] private Button autoPrintCancel = null;
	[SerializeField] private Button savePucture = null;


	/// <summary>
	/// Shown while rendering or printing so that the UI cannot be used; enableUI toggles it.
	/// </summary>
	[SerializeField] private GameObject inputMask_ = null;
	/// <summary>
	/// Message overlay for rarity lookup errors; its button hides it again.
	/// </summary>
	[SerializeField] private GameObject errorMask_ = null;

	[SerializeField] private GameObject prefabCHUDialog_ = null;

	/// <summary>
	/// Handlers named after each State with the suffixes _Init, _Proc and _Term go with the states
	/// set through this field; Update steps it every frame.
	/// </summary>
	private Mode<CHUCardViewer, State> mode_;
	private CHUDataManager.Loader loader_ = null;
	/// <summary>
	/// Characters listed in the character dropdown; after a version filter this is a filtered copy
	/// of charactersAll_, otherwise it is the same list object.
	/// </summary>
	private List<Character> characters_ = new List<Character>();
	/// <summary>
	/// All characters built by reload; the version filter selects from this list.
	/// </summary>
	private List<Character> charactersAll_ = new List<Character>();
	/// <summary>
	/// Version dropdown entries; index 0 is the no-filter entry and the rest are version prefixes.
	/// </summary>
	private List<string> versionList_ = new List<string>();
	private CHUDataManager chuDataManager_ = new CHUDataManager();
	/// <summary>
	/// Display info shared by the large and small card views; setSelectedCardData rebuilds it.
	/// </summary>
	private UI_CCH_CardData_00.DispInfo selectedCardData_ = new UI_CCH_CardData_00.DispInfo();
	/// <summary>
	/// Card chosen through the dropdowns; automatic printing displays other cards, and endAutoPrint
	/// shows this one again, so it must be set by then.
	/// </summary>
	private Card selectedCard_ = null;
	private Texture2D textureHoloMask_ = null;
	/// <summary>
	/// Index into characters_, kept in step with dropdownCharacter_.
	/// </summary>
	private int selectedCharaIndex_ = 0;
	/// <summary>
	/// Last rarity dropdown index handled; a value of -1 lets onValueChangedRarity run again for
	/// index 0.
	/// </summary>
	private int selectedRarityIndex_ = 0;
	private StringBuilder stringBuilder_ = new StringBuilder();
	/// <summary>
	/// Rolling log shown in textRangeLog_; addPrintLog treats the initial capacity of six as the
	/// limit.
	/// </summary>
	private List<string> printsLogs_ = new List<string>(6);
	private PrintLib printLib_;
	/// <summary>
	/// Set only when the printer library leaves its init and error states; single-card printing is
	/// refused until then.
	/// </summary>
	private bool printerInitialized_ = false;

	/// <summary>
	/// キャラクター毎のデータ
	/// </summary>
	public class Character {
		/// <summary>
		/// Character data of the first card grouped here; cards_ holds every card with the same
		/// name id, in the order reload met them.
		/// </summary>
		public CharaData charaData_;
		public List<Card> cards_ = new List<Card>();

		public Character(CharaData charaData) {
			charaData_ = charaData;
		}

		/// <summary>
		/// Linear search for a card ID; returns its position in cards_, or -1 if absent.
		/// </summary>
		public int find(int cardId) {
			for (int i = 0; i < cards_.Count; i++) {
				if (cards_[i].cardData_.GetID() == cardId) {
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Position of the first card with the given rarity, or -1 if none has it.
		/// </summary>
		public int findFromRarity(CardRareType rarity) {
			for (int i = 0; i < cards_.Count; i++) {
				if (cards_[i].cardData_.rareType == rarity) {
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns true as soon as a card repeats a rarity already seen; e.g. a list whose first
		/// and third cards share a rarity returns true at the third card.
		/// </summary>
		public bool isHaveSameRarity(CardRareType rarity) {
			var rarityList = new List<CardRareType>();
			for (int i = 0; i < cards_.Count; i++) {
				if (!rarityList.Contains(cards_[i].cardData_.rareType)) {
					rarityList.Add(cards_[i].cardData_.rareType);
				} else {
					return true;
				}
			}
			return false;
		}
	}

    /// <summary>
    /// キャラクターデータ
    /// </summary>
	public class CharaData {
		public StringID chuniCharaName_;
		public CharaData(StringID chuniCharaName) {
			chuniCharaName_ = chuniCharaName;
		}
	}

	/// <summary>
	/// カードのデータ
	/// </summary>
	public class Card {
		public CardData cardData_;
		public CharaData charaData_;
	}

	/// <summary>
	/// 状態
	/// </summary>
	private enum State {
		Load = 0,
		Init,
		Proc,
		Print,
		InitRange,
		PrintRange,
		PrintRangeProc,
		AutoPrintInit,
		AutoPrintDialog,
		AutoPrintPrinting,
		AutoPrintWait,
		SavePictureWait,

		End,
		Error
	}

	/// <summary>
	/// Only Card yields a file name in getFileName; the other kinds give an empty name and
	/// therefore no path.
	/// </summary>
	private enum CardImageKind {
		Card,
		Card_S,
		Gacha,
		Gacha_S,
		Begin = Card,
		End = 13,
		Invalid = -1,
	};

	private static CHUCardViewer instance_;
	/// <summary>
	/// Static entry point for other components: it loads a card's normal or small image file
	/// straight from disk through the live viewer. It returns null for holo requests, when no
	/// viewer exists, when no file is found, or when the bytes do not decode.
	/// </summary>
	public static Texture2D loadForCardViewer(int id, bool isHolo, CHUResourceManager.UIResourceSize size) {
		Texture2D tex = null;
		if (isHolo) {
			return tex;
		}

		if (null == instance_) {
			return tex;
		}

		string path = instance_.getFilePathForCardViewer(CardImageKind.Card, id, size);
		if (!string.IsNullOrEmpty(path) && File.Exists(path)) {
			// LoadImage replaces the size and contents of this 0x0 placeholder with those of the
			// decoded image.
			tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
			try {
				var bytes = File.ReadAllBytes(path);
				if (!tex.LoadImage(bytes)) {
					tex = null;
				}
			} catch {}
		}

		return tex;
	}

	private bool enableMouseWheelScroll_ = false;
	/// <summary>
	/// The setter forces false while an automatic print is running, so wheel movement cannot change
	/// the selected character mid-run.
	/// </summary>
	public bool EnableMouseWheelScroll {
		get {
			return enableMouseWheelScroll_;
		}
		set {
			var newValue = value;
			if (mode_.get() == (int)State.AutoPrintPrinting) {
				newValue = false;
			}

			enableMouseWheelScroll_ = newValue;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	private void Awake() {
		// Cleared again in OnDestroy.
		instance_ = gameObject.GetComponent<CHUCardViewer>();

		CardMaker.Common.CommonStatic.initialize();

		CHUStatic.initialize();
		// Raises the shared print limit to 1024 for this viewer.
		CHUStatic.Settings.MaxPrints = 1024;

		// The library starts here, before Start, so Init_Proc can already poll its status; the
		// print queue is given the same instance.
		printLib_ = new PrintLib();
		printLib_.start();

		printQueue_.PrintLib = printLib_;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	private void Start() {
		// Terminating before initializing resets the Chunithm asset bundle database even if an
		// earlier scene left it open.
		CardMaker.Common.AssetBundleDB.terminate(CardMaker.Common.AssetBundleDB.Title.Chunithm);
		CardMaker.Common.AssetBundleDB.initialize(CardMaker.Common.AssetBundleDB.Title.Chunithm);
		mode_ = new Mode<CHUCardViewer, State>(this);
		// Entering Load starts the data loader.
		mode_.set(State.Load);

		// スクロール操作中に回転しないように
		enableUI(true);
	}

	/// <summary>
	/// Frees the holo mask texture and asks the library to stop any print that is still running.
	/// </summary>
	private void OnDestroy() {
		instance_ = null;
		destroy(ref textureHoloMask_);
		// プリンターに接続している場合、ゲーム終了後も動作する

		// プリントを途中終了する
		printLib_.requestTerminate();
	}

	private void Update() {
		mode_.update();
		UpdateMouseScroll();
	}

	/// <summary>
	/// Wheel down by at least one notch selects the next character and wheel up the previous one;
	/// fractional deltas between those limits are ignored. It reuses the buttons' click handlers so
	/// the wrap-around logic stays in one place.
	/// </summary>
	private void UpdateMouseScroll()
	{
		if (!EnableMouseWheelScroll)
		{
			return;
		}

		float mouseWheelDelta = UnityEngine.Input.mouseScrollDelta.y;
		if (mouseWheelDelta == 0)
		{
			return;
		}

		if (mouseWheelDelta <= -1)
		{
			buttonCharacterNext_.onClick.Invoke();
		}
		else if (mouseWheelDelta >= 1)
		{
			buttonCharacterPrev_.onClick.Invoke();
		}
	}

	/// <summary>
	/// Creates a CHUDialog on canvas_ with only an OK button for the given message.
	/// </summary>
	private void createErrorDialog(string text) {
		var prefabError = prefabCHUDialog_;
		var go = Utility.Instantiate(prefabError, canvas_.transform);
		var simpleDialog = go.GetComponent<CHUDialog>();
		simpleDialog.initialize(text, CHUDialog.Button.OK, null, -1f);
	}

	/// <summary>
	/// データ読み込みの初期化
	/// </summary>
	private void Load_Init() {
		print("Loading data");
		// Starts the stepwise loader; Load_Proc advances it once per update.
		loader_ = chuDataManager_.initialize(null);
	}

	/// <summary>
	/// データ読み込み状態の進行
	/// </summary>
	private void Load_Proc() {
		// Returns false once loading stops, whether it finished or failed.
		bool validStreaming = loader_.moveNext();

		if (!validStreaming) {
			// エラー
			if (loader_.IsErrorOccurred) {
				mode_.set(State.Error);
				return;
			} else {
				// 共有クラスに格納する。

				var context = new CardMaker.Common.CommonContext();

				// Reflection writes CommonContext's private static instance_ and its private
				// chuDataManager_ so that shared code sees the data loaded here; renaming either
				// field would make GetField return null and SetValue throw.
				Type type = context.GetType();
				FieldInfo instanceField = type.GetField("instance_", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
				instanceField.SetValue(context, context);

				FieldInfo dataManagerField = type.GetField("chuDataManager_", BindingFlags.NonPublic | BindingFlags.Instance);
				dataManagerField.SetValue(context, chuDataManager_);

				// to Init;
				mode_.set(State.Init);
			}
		}
		return;
	}

	/// <summary>
	/// Cleared on every entry so that a re-init must wait for the printer again.
	/// </summary>
	private void Init_Init() {
		printerInitialized_ = false;
	}

	private void Init_Proc() {
		// Init means the library is still starting, so polling continues on the next update.
		PrintLib.Status status = printLib_.status;
		if (status == PrintLib.Status.Init) {
			return;
		} else if (status == PrintLib.Status.ErrorInitialize) {
			// Each reported failure shows a dialog and still calls initProc, so the viewer stays
			// usable without a printer while printerInitialized_ stays false.
			if (0 != printLib_.ResultInit) {
				string message = string.Format("プリンタDLLの初期化に失敗しました。");
				createErrorDialog(message);
				initProc();
			}
		}
		else if (status == PrintLib.Status.ErrorOpen) {
			// Only these result codes are reported as an open failure; with any other code this
			// call does nothing.
			int[] ngcode = new int[] {
				0x03E8,
				0x03EA,
				0x03EB,
				0x03EC,
				0x05DD
			};
			int retval = printLib_.ResultInit;
			for (int i = 0; i < ngcode.Length; i += 1) {
				if (retval == ngcode[i]) {
					string message = string.Format("プリンタUSB接続に失敗しました。");
					createErrorDialog(message);
					initProc();
					break;
				}
			}
		}
		else if (status == PrintLib.Status.ErrorSelect) {
			int[] ngcode = new int[] {
				0x03F0,
				0x05DD
			};
			int retval = printLib_.ResultInit;
			for (int i = 0; i < ngcode.Length; i += 1) {
				if (retval == ngcode[i]) {
					string message = string.Format("プリンタの接続に失敗しました。");
					createErrorDialog(message);
					initProc();
					break;
				}
			}
		}
		else {
			// Any status other than Init and the three errors counts as a ready printer.
			printerInitialized_ = true;
			initProc();
			return;
		}
	}

	/// <summary>
	/// キャラカードの描画初期化
	/// </summary>
	private void initProc() {
		// Runs once the printer check ends: it sets up the data, dropdowns and all UI callbacks,
		// then enters Proc.
		errorMask_.GetComponentInChildren<Button>().onClick.AddListener(onClickErrorDialog);
		errorMask_.SetActive(false);
		autoPrintDialog.SetActive(false);
		   
		// reload builds the character list, reloadCharacterDropdown selects the first character,
		// and then rarity index 0 is applied.
		reload();
		reloadCharacterDropdown(true);
		onValueChangedRarity(0);

		if (null != cardData_) {
			// First render of the card view; its completion callback does nothing.
			renderInit(cardData_, onFinishRenderInit);
		}

		// コールバックの登録
		dropdownCharacter_.onValueChanged.AddListener(onValueChangedCharacter);
		dropdownRarity_.onValueChanged.AddListener(onValueChangedRarity);
		dropdownVersion_.onValueChanged.AddListener(onValueChangedVersion);

		// 次のキャラ／前のキャラ移動
		buttonCharacterNext_.onClick.AddListener(
			() => {
				// Next wraps from the last character to the first; e.g. with 3 characters, index 2
				// becomes 0.
				++selectedCharaIndex_;
				if (selectedCharaIndex_ >= (characters_.Count)) {
					selectedCharaIndex_ = 0;
				}
				dropdownCharacter_.value = selectedCharaIndex_;
				onValueChangedCharacter(selectedCharaIndex_);
			}
		);
		buttonCharacterPrev_.onClick.AddListener(
			() => {
				// Previous wraps to the last character; with an empty list, Math.Max keeps the
				// index at 0.
				--selectedCharaIndex_;
				if (selectedCharaIndex_ < 0) {
					selectedCharaIndex_ = Math.Max(0, characters_.Count - 1);
				}
				dropdownCharacter_.value = selectedCharaIndex_;
				onValueChangedCharacter(selectedCharaIndex_);
			}
		);

		// パラメータ表示チェック
		toggleParameters_.onValueChanged.AddListener(onValueChangedParameters);
		// シリアルID表示
		toggleSerialID_.onValueChanged.AddListener(onValueChangedSerialID);
		// 背景用チェック変更した場合
		toggleBackGround_.onValueChanged.AddListener(onValueChangeBackGround);
		// キャラ画像表示
		toggleChara_.onValueChanged.AddListener(onValueChangedChara);
		// パラメータ文言
		toggleParametersText_.onValueChanged.AddListener(onValueChangedParametersText);
		// シリアルID文言
		toggleDirectSerialID_.onValueChanged.AddListener(onValueChangedSerialText);
		
		// 入力用のシリアルID
		inputSerialID_.onEndEdit.AddListener((string _) => { onEndEditInputSerialID(inputSerialID_); });

		// ボタンのコールバック
		buttonPrint_.onClick.AddListener(onClickButtonPrint);
		buttonSave_.onClick.AddListener(onClickButtonSave);
		buttonRangePrint_.onClick.AddListener(onClickButtonRangePrint);
		buttonSearchCardID_.onClick.AddListener(onClickSearchCardID);

		// 連続印刷の表記を初期値のまま
		textRangeNumber_.text = "0枚";

		// 範囲印刷
		inputRangeBegin_.onValidateInput = onValidateFigure;
		// Both range fields accept digits only.
		inputRangeEnd_.onValidateInput = onValidateFigure;
		inputRangeBegin_.onValueChanged.AddListener(onValueChanedRangeBegin);
		inputRangeEnd_.onValueChanged.AddListener(onValueChangedRangeEnd);

		// セーブサイズ
		toggleSaveSize02_.onValueChanged.AddListener(onValueChanedSaveSize);
		// Applies the toggle's starting value, since onValueChanged fires only on later changes.
		onValueChanedSaveSize(toggleSaveSize02_.isOn);

		// 自動印刷
		buttonAutoPrint_.onClick.AddListener(onClickButtonAutoPrint);


		mode_.set(State.Proc);

		// The rarity dropdown takes its options from DropRarityStr, index for index with
		// DropSelectToRarity.
		dropdownRarity_.ClearOptions();
		List<string> rarityList = new List<string>(DropRarityStr);
		dropdownRarity_.AddOptions(rarityList);

		InitializeDropdownVersion();
		// Selecting index 0 restores the full character list and reselects the first character.
		onValueChangedVersion(0);
	}

	private void InitializeDropdownVersion()
	{
		dropdownVersion_.ClearOptions();

		// Version names come from the first card of each character; reload creates a character
		// only when it adds that character's first card, so First() always finds one.
		var version = characters_.Select(x => x.cards_.First().cardData_.netOpenName.str).Distinct().ToList();

		version.Sort();

		// Only the part before the first space is kept, and duplicates are merged; e.g. "A 1" and
		// "A 2" both become "A".
		versionList_ = version.Select(x => x.Split(' ')[0]).Distinct().ToList();

		// Index 0 is the no-filter entry that onValueChangedVersion handles.
		versionList_.Insert(0, "指定なし");

		dropdownVersion_.AddOptions(versionList_);
	}

	/// <summary>
	/// Input is blocked on entry and restored in Print_Term.
	/// </summary>
	private void Print_Init() {
		enableUI(false);
	}
	private void Print_Proc() {
		// Waits until the queue reports that every print has ended, then clears it for the next
		// job.
		if (printQueue_.IsPrintAllEnd) {
			// 完了したら次へ
			printQueue_.clear();
			mode_.set(State.Proc);
		}
	}
	private void Print_Term() {
		enableUI(true);
	}

	/// <summary>
	/// Checks the range before starting: both the first and the last ID must be existing cards,
	/// otherwise the request is dropped and Proc resumes. convert turns empty or non-numeric text
	/// into -1, and getCard then decides.
	/// </summary>
	private void InitRange_Init() {
		textRangeLog_.text = string.Empty;
		printsLogs_.Clear();
		int beginID = convert(inputRangeBegin_.text);
		var cardData = chuDataManager_.getCard(beginID);
		if (null == cardData) {
			mode_.set(State.Proc);
			return;
		}

		int endID = convert(inputRangeEnd_.text);
		cardData = chuDataManager_.getCard(endID);
		if (null == cardData) {
			mode_.set(State.Proc);
			return;
		}

		rangeCurrent_ = beginID;
		rangeEnd_ = endID;

		mode_.set(State.PrintRange);
	}

	/// <summary>
	/// Appends a formatted line and redraws the whole log. When the list has reached its capacity,
	/// the oldest line is dropped first, so with the initial capacity of six only the latest six
	/// lines stay visible.
	/// </summary>
	private void addPrintLog(string format, params object[] args) {
		if (printsLogs_.Capacity <= printsLogs_.Count) {
			printsLogs_.RemoveAt(0);
		}
		printsLogs_.Add(string.Format(format, args));
		stringBuilder_.Length = 0;
		for (int i = 0; i < printsLogs_.Count; ++i) {
			stringBuilder_.AppendLine(printsLogs_[i]);
		}

		textRangeLog_.text = stringBuilder_.ToString();
	}

	/// <summary>
	/// Runs on each entry to PrintRange: it finds the next existing card from rangeCurrent_,
	/// renders it and returns. onFinishRangeRender then moves to PrintRangeProc, which waits for
	/// the queue and comes back here. IDs with no card are skipped; e.g. a range of 100 to 102
	/// without card 101 prints 100, then 102, then returns to Proc.
	/// </summary>
	private void PrintRange_Init() {
		if (rangeEnd_ < rangeCurrent_) {
			mode_.set(State.Proc);
			enableUI(true);
			return;
		}

		for (; rangeCurrent_ <= rangeEnd_; ++rangeCurrent_) {
			var card = chuDataManager_.getCard(rangeCurrent_);
			if (null == card) {
				continue;
			}

			var chara = new CharaData(chuDataManager_.getCard(card.GetID()).chuniCharaName);

			setSelectedCardData(card, chara);

			addPrintLog("プリント開始: {0:00000}", card.GetID());

			// The early return skips the loop's own increment, so the position is advanced here
			// before leaving.
			++rangeCurrent_;
			enableUI(false);
			render(cardData_, onFinishRangeRender);

			return;
		}
		enableUI(true);
		mode_.set(State.Proc);
	}

	private void PrintRangeProc_Proc() {
		if (printQueue_.IsPrintAllEnd) {
			printQueue_.clear();
			mode_.set(State.PrintRange);
		}
	}

	/// <summary>
	/// The render is done; PrintRangeProc watches the printer queue from here.
	/// </summary>
	private void onFinishRangeRender(int width, int height, Color32[] image) {
		enableUI(true);
		mode_.set(State.PrintRangeProc);
	}

	/// <summary>
	/// Load errors fall straight back to Proc.
	/// </summary>
	private void Error_Init() {
		mode_.set(State.Proc);
	}

	/// <summary>
	/// Starts list-driven printing: one manager is created and then kept, it receives the card
	/// check, and it loads the list. A failed load shows an error and returns to Proc.
	/// </summary>
	private void AutoPrintInit_Init() {
		textRangeLog_.text = string.Empty;
		printsLogs_.Clear();

		if (null == autoPrintManager_) {
			autoPrintManager_ = new AutoPrintManager();
		}
		autoPrintManager_.SetDataFuncIsValidCardId(isValidCard);
		var isSuccess = autoPrintManager_.Load();
		if (!isSuccess) {
			enableUI(true);
			createErrorDialog("印刷指定リストが見つかりません。\nファイルを開いている場合は閉じてください。");
			mode_.set(State.Proc);
			return;
		}

		// The expected end time is the current time plus PrintTime seconds.
		var printTime = DateTime.Now.AddSeconds(autoPrintManager_.PrintTime).ToLongTimeString();
		addPrintLog("印刷終了予想時刻：{0}", printTime);

		mode_.set(State.AutoPrintDialog);
	}

	private bool isValidCard(int cardId) {
		var card = chuDataManager_.getCard(cardId);
		if (null == card) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Shows the dialog in its error form when loading recorded bad lines, otherwise in its
	/// confirmation form.
	/// </summary>
	private void AutoPrintDialog_Init() {
		autoPrintDialog.SetActive(true);
		if (null != autoPrintManager_ && autoPrintManager_.isError()) {
			setDialog_Error();
		}
		else {
			setDialog_PrintConf();
		}

		// 回転しないように
		enableMouseWheelScroll_ = false;
	}

	/// <summary>
	/// Confirmation form: it lists the cards and their counts. OK starts printing, cancel ends the
	/// run, and the picture button saves images instead. Listeners are cleared first so that
	/// repeated dialogs do not stack handlers.
	/// </summary>
	private void setDialog_PrintConf() {
		autoPrintDialogMessage.text = "Excelを読み込みました";

		var text = autoPrintManager_.getPrintCardListString();
		autoPrintDialogCardList.text = text;

		autoPrintOK            .gameObject.SetActive(true);
		autoPrintOK            .GetComponentInChildren<Text>().text = "プリント";
		autoPrintOK.onClick.RemoveAllListeners();
		autoPrintOK            .onClick.AddListener(setDialogAndDo_AutoPrint);
		autoPrintOK            .interactable = true;

		autoPrintCancel        .gameObject.SetActive(true);
		autoPrintCancel.onClick.RemoveAllListeners();
		autoPrintCancel        .onClick.AddListener(endAutoPrint);
		autoPrintCancel        .interactable = true;

		savePucture            .gameObject.SetActive(true);
		savePucture.onClick.RemoveAllListeners();
		savePucture            .onClick.AddListener(setDialogAndDo_SavePicture);
		savePucture            .interactable = true;
	}

	/// <summary>
	/// Error form: the card list area shows the bad lines, and every visible button only ends the
	/// automatic print.
	/// </summary>
	private void setDialog_Error() {
		var text = autoPrintManager_.getErrorListString();
		autoPrintDialogCardList.text = text;

		autoPrintDialogMessage.text = string.Empty;

		autoPrintOK.gameObject.SetActive(true);
		autoPrintOK.onClick.RemoveAllListeners();
		autoPrintOK.onClick.AddListener(endAutoPrint);
		autoPrintOK.interactable = true;

		autoPrintCancel.gameObject.SetActive(false);
		autoPrintCancel.onClick.RemoveAllListeners();
		autoPrintCancel.onClick.AddListener(endAutoPrint);
		autoPrintCancel.interactable = true;

		savePucture.gameObject.SetActive(true);
		savePucture.onClick.RemoveAllListeners();
		savePucture.onClick.AddListener(endAutoPrint);
		savePucture.interactable = true;
	}

	/// <summary>
	/// Locks all dialog buttons for the run; leaving onClickedSavePicture false makes
	/// AutoPrintPrinting render for the printer.
	/// </summary>
	private void setDialogAndDo_AutoPrint() {
		autoPrintDialogMessage.text = "印刷中";
		autoPrintOK            .gameObject.SetActive(true);
		autoPrintOK            .onClick.RemoveAllListeners();
		autoPrintOK            .interactable = false;
		autoPrintCancel        .gameObject.SetActive(true);
		autoPrintCancel        .onClick.RemoveAllListeners();
		autoPrintCancel        .interactable = false;
		savePucture            .gameObject.SetActive(true);
		savePucture            .onClick.RemoveAllListeners();
		savePucture            .interactable = false;
			
		mode_.set(State.AutoPrintPrinting);
	}

	/// <summary>
	/// Chooses between saving and printing for every step of the automatic run; reset when the run
	/// finishes.
	/// </summary>
	bool onClickedSavePicture = false;

	private void setDialogAndDo_SavePicture() {
		autoPrintDialogMessage.text = "画像保存中";
		autoPrintOK            .gameObject.SetActive(true);
		autoPrintOK            .onClick.RemoveAllListeners();
		autoPrintOK            .interactable = false;
		autoPrintCancel        .gameObject.SetActive(true);
		autoPrintCancel        .onClick.RemoveAllListeners();
		autoPrintCancel        .interactable = false;
		savePucture            .gameObject.SetActive(true);
		savePucture            .onClick.RemoveAllListeners();
		savePucture            .interactable = false;
		
		onClickedSavePicture = true;
		mode_.set(State.AutoPrintPrinting);
	}

	/// <summary>
	/// Completion form: only OK remains, and it ends the run.
	/// </summary>
	private void setDialogAndDo_FinishAutoPrint() {
		autoPrintDialogMessage.text = "完了しました";
		autoPrintOK            .gameObject.SetActive(true);
		autoPrintOK            .GetComponentInChildren<Text>().text = "OK";
		autoPrintOK            .onClick.RemoveAllListeners();
		autoPrintOK            .onClick.AddListener(endAutoPrint);
		autoPrintOK            .interactable = true;
		autoPrintCancel        .gameObject.SetActive(false);
		autoPrintCancel        .onClick.RemoveAllListeners();
		autoPrintCancel        .interactable = false;
		savePucture            .gameObject.SetActive(false);
		savePucture            .onClick.RemoveAllListeners();
		savePucture            .interactable = false;
		
		onClickedSavePicture = false;
		mode_.set(State.AutoPrintPrinting);
	}

	/// <summary>
	/// Leaves automatic mode and redraws the card chosen before the run, since each step replaced
	/// the displayed card; selectedCard_ must not be null here.
	/// </summary>
	private void endAutoPrint() {
		autoPrintDialog.SetActive(false);
		enableUI(true);
		setSelectedCardData(selectedCard_.cardData_, selectedCard_.charaData_);
		mode_.set(State.Proc);

		// 回転できるように
		EnableMouseWheelScroll = true;
	}
	
	/// <summary>
	/// One step of the automatic run: it shows the current list card and either saves it,
	/// continuing through onFinishRenderSave and SavePictureWait, or renders it for printing,
	/// continuing through onFinishAutoPrintRender and AutoPrintWait. Both paths call updateNext and
	/// come back here until isFinish reports true.
	/// </summary>
	private void AutoPrintPrinting_Init() {
		if (autoPrintManager_.isFinish()) {
			setDialogAndDo_FinishAutoPrint();
			return;
		}

		var cardId = autoPrintManager_.getCurCardId();
		if (cardId < 0) {
			// 不正リストで印刷スキップでこっちに来ることはないはず。
			mode_.set(State.AutoPrintWait);
			return;
		}

		var card = chuDataManager_.getCard(cardId);
		if (null == card) {
			// 不正リストで印刷スキップでこっちに来ることはないはず。
			mode_.set(State.AutoPrintWait);
			return;
		}

		var chara = new CharaData(chuDataManager_.getCard(card.GetID()).chuniCharaName);
		setSelectedCardData(card, chara);

		string message = onClickedSavePicture ? "画像保存開始" : "プリント開始";
		addPrintLog( message + ": {0:00000}", card.GetID());

		enableUI(false);
		if (onClickedSavePicture) {
			// 画像保存
			onClickButtonSave();
			// Printに移行するのではなく、待機状態にする。
		} else {
			// プリント処理
		    render(cardData_, onFinishAutoPrintRender);
		}
	}

	/// <summary>
	/// After a print, the queue is cleared, one print is counted for the current step, and the next
	/// step begins.
	/// </summary>
	private void AutoPrintWait_Proc() {
		if (printQueue_.IsPrintAllEnd) {
			// 完了したら次へ
			printQueue_.clear();
			autoPrintManager_.updateNext();
			mode_.set(State.AutoPrintPrinting);
		}
	}

	/// <summary>
	/// Saving needs no printer wait, so the count is advanced at once.
	/// </summary>
	private void SavePictureWait_Proc()
	{
		autoPrintManager_.updateNext();
		mode_.set(State.AutoPrintPrinting);
	}

	/// <summary>
	/// DestroyImmediate frees the texture at once; the reference is set to null so that a later
	/// call does nothing.
	/// </summary>
	private void destroy(ref Texture2D texture) {
		if (null != texture) {
			DestroyImmediate(texture);
			texture = null;
		}
	}

	/// <summary>
	/// プルダウンでキャラクターが選択された
	/// </summary>
	/// <param name="index">選択されたキャラクターのインデックス</param>
	private void onValueChangedCharacter(int index) {
		// An index outside characters_ is ignored.
		if (index < characters_.Count) {
			selectedCharaIndex_ = index;
			var chara = characters_[selectedCharaIndex_];
			// キャラ選択時に、レアリティのindexをリセット
			selectedRarityIndex_ = -1;
			// With the rarity index at -1, the same-index check in onValueChangedRarity does not
			// skip index 0.
			onValueChangedRarity(0);
		}
	}

	/// <summary>
	/// Rebuilds selectedCardData_ for a card, including its serial, and pushes it into both the
	/// large and the small view along with their image file names.
	/// </summary>
	private void setSelectedCardData(CardData card, CharaData chara) {
		selectedCardData_.clear(card.name.id);
		selectedCardData_.SerialId = getSerialIdForCardViewer(card);
		cardData_.gameObject.SetActive(true);
		cardData_.set(selectedCardData_);
		cardData_.setImage();
		textCardFileName_.text = getSelectImageName(card);

		smallCardData_.gameObject.SetActive(true);
        var copySmallCardData = selectedCardData_;
		smallCardData_.set(copySmallCardData);

		smallCardData_.setSmallImage();
		textCardFileName_S_.text = getSelectImageName_S(card);
	}
	/// <summary>
	/// With direct input, the typed serial is centred in 20 characters and the odd extra space goes
	/// to the right; e.g. "ABC" gets 8 spaces before it and 9 after. Longer input is returned
	/// unchanged. Otherwise the serial is the current time plus the first eight digits of dataName
	/// in two groups of four, which needs at least eight digits.
	/// </summary>
	private string getSerialIdForCardViewer(CardData card) {
		if (toggleDirectSerialID_.isOn) {
			var serialId = inputSerialID_.text;
			var gap = 20 - serialId.Length;
			if (gap > 0) {
				int gapLeft = gap / 2;
				serialId = new string(' ', gapLeft) + serialId + new string(' ', gap - gapLeft);
			}
			return serialId;
		}

		// 出力されているのを参考に、不要な情報を切り捨て
		var chuniSerialID = Regex.Replace(card.dataName, "[^0-9]", string.Empty);
		return DateTime.Now.ToString("yyyy MMdd HHmm") + " " + chuniSerialID.Substring(0, 4) + " " + chuniSerialID.Substring(4, 4);
	}

	/// <summary>
	/// Searches every subfolder under streamingAssets/UI, in the order GetDirectories returns them,
	/// for the card's file name and returns the first match. Files sitting directly in UI are not
	/// looked at. Returns null when there is no name, no folder or no match.
	/// </summary>
	private string getFilePathForCardViewer(CardImageKind kind, int cardId, CHUResourceManager.UIResourceSize size) {
		// stringBuilder_ is shared with addPrintLog, so it is reset before use.
		stringBuilder_.Length = 0;
		stringBuilder_.Append(Application.streamingAssetsPath);
		stringBuilder_.Append("/UI/");	// とりあえずハードコーディング
		string name = getFileName(kind, cardId, size);
		if (string.IsNullOrEmpty(name)) {
			return null;
		}

		// 中身を漁る
		DirectoryInfo dinfo = new DirectoryInfo(stringBuilder_.ToString());
		if ((null == dinfo) || !dinfo.Exists) {
			return null;
		}

		DirectoryInfo[] ar = dinfo.GetDirectories("*", SearchOption.AllDirectories);
		if (null == ar) {
			return null;
		}
		foreach (var dir in ar) {
			string[] arStr = Directory.GetFileSystemEntries(dir.FullName, name);
			if ((null != arStr) && (0 < arStr.Length)) {
				return arStr[0];
			}
		}

		return null;
	}

	/// <summary>
	/// Only CardImageKind.Card with size M or S produces a name, taken from the card's image paths;
	/// other cases give an empty string, which the caller treats as no file.
	/// </summary>
	private string getFileName(CardImageKind kind, int cardId, CHUResourceManager.UIResourceSize size) {
		var card = chuDataManager_.getCard(cardId);
		if(null == card) {
			return null;
		}

		var fileName = string.Empty;
		switch(kind) {
		case CardImageKind.Card: {
			if (CHUResourceManager.UIResourceSize.M == size) {
				fileName = getSelectImageName(card);
			} else if(CHUResourceManager.UIResourceSize.S == size) {
				fileName = getSelectImageName_S(card);
			}
			break;
		}
		}

		return fileName;
	}

	/// <summary>
	/// Path.GetFileName drops the folders, leaving the name used for the file search and the label.
	/// </summary>
	private string getSelectImageName(CardData card) { return Path.GetFileName(card.image.path); }
	private string getSelectImageName_S(CardData card) { return Path.GetFileName(card.imageSmall.path); }

	/// <summary>
	/// プルダウンでカードのレアリティが選択された
	/// </summary>
	/// <param name="index">選択されたカードのレアリティのインデックス</param>
	private void onValueChangedRarity(int index) {
		// Shows the selected character's card for a rarity index. It returns early when the index
		// is past the character's card count, equals the last handled index, or has no rarity
		// entry; DropSelectToRarity has one entry, so only index 0 maps. A duplicate rarity only
		// raises a warning and the first match is used; a missing rarity shows an error and keeps
		// the previous card.
		if(characters_.Count <= selectedCharaIndex_) {
			return;
		}
		var chara = characters_[selectedCharaIndex_];
		if(chara.cards_.Count <= index) {
			return;
		}
		if (selectedRarityIndex_ == index) {
			return;
		}
		selectedRarityIndex_ = index;
		if((selectedRarityIndex_ < 0) || (DropSelectToRarity.Length <= selectedRarityIndex_)) {
			return;
		}

		CardRareType rarity = DropSelectToRarity[selectedRarityIndex_];
		if(characters_[selectedCharaIndex_].isHaveSameRarity(rarity)) {
			errorDropRarity("同じレアリティのカードが複数あります。");
		}

		int rarityIndex = characters_[selectedCharaIndex_].findFromRarity(rarity);
		if(rarityIndex < 0) {
			errorDropRarity("このレアリティのカードがありません。");
			return;
		}
		var card = chara.cards_[rarityIndex];

		selectedCard_ = card;
		if (null != selectedCard_) {
			setSelectedCardData(selectedCard_.cardData_, selectedCard_.charaData_);

			cardData_.set(selectedCardData_);
			
			updateHoloMask();
		}
		else {
			cardData_.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Filters characters_ by version: index 0 restores the full list, and any other index keeps
	/// the characters whose first card's release name contains the chosen prefix. The character
	/// dropdown is then rebuilt and reset to its first entry.
	/// </summary>
	private void onValueChangedVersion(int index)
	{
		if (index < 0 || index >= versionList_.Count)
		{
			return;
		}

		List<Character> target = characters_;

		var versionStr = versionList_[index];

		if (index == 0)
		{
			target = charactersAll_;
		}
		else
		{
			target = charactersAll_.Where(x => x.cards_[0].cardData_.netOpenName.str.Contains(versionStr)).ToList();
		}

		characters_ = target;
		dropdownVersion_.value = index;

		reloadCharacterDropdown(true);
	}

	/// <summary>
	/// ホロ用のマスク画像を作成する。
	/// </summary>
	void updateHoloMask() {
		// renderHoloMask calls back at once with no mask.
		renderHoloMask(cardData_, onFinishRenderHoloMask);
	}

	/// <summary>
	/// ホロ用のマスク画像を作成する。
	/// </summary>
	private void onFinishRenderHoloMask(int width, int height, Color32[] holoMask) {
		// Re-enables the UI that renderHoloMask locked. The mask texture is created once, at the
		// size of the first mask, and later masks are written into it.
		enableUI(true);

		if (null == holoMask) {
			return;
		}
		
		if (null == textureHoloMask_) {
			textureHoloMask_ = new Texture2D(width, height, TextureFormat.ARGB32, false, false);
			textureHoloMask_.filterMode = FilterMode.Point;
		}
		textureHoloMask_.SetPixels32(holoMask);
		textureHoloMask_.Apply(false, false);
	}

	/// <summary>
	/// カード情報が見つからない場合
	/// </summary>
	private void errorDropRarity(string errorMess) {
		// The message goes into the first Text child of the overlay.
		errorMask_.GetComponentInChildren<Text>().text = errorMess;
		errorMask_.SetActive(true);
	}

	private void onClickErrorDialog() {
		errorMask_.SetActive(false);
	}

	/// <summary>
	/// パラメータ表示チェック変更時
	/// </summary>
	/// <param name="value">チェック状態</param>
	private void onValueChangedParameters(bool value) {
		if (null == selectedCard_) {
			return;
		}
		
		// Each display toggle passes selectedCardData_ together with the rarity dropdown value to
		// cardData_ and then runs the holo step, which re-enables input; nothing happens until a
		// card is selected.
		cardData_.set(selectedCardData_, dropdownRarity_.value);

		updateHoloMask();
	}

	/// <summary>
	/// シリアルID表示
	/// </summary>
	private void onValueChangedSerialID(bool value) {
		if (null == selectedCard_) {
			return;
		}

		cardData_.set(selectedCardData_, dropdownRarity_.value);

		updateHoloMask();
	}

	/// <summary>
	/// 背景用チェック変更した場合
	/// </summary>
	private void onValueChangeBackGround(bool value) {
		if (null == selectedCard_) {
			return;
		}

		cardData_.set(selectedCardData_, dropdownRarity_.value);

		updateHoloMask();
	}

	/// <summary>
	/// トグルチェック"キャラ表示"の値を読み込む
	/// </summary>
	private void onValueChangedChara(bool value) {
		if (null == selectedCard_) {
			return;
		}
		
		cardData_.set(selectedCardData_, dropdownRarity_.value);

		updateHoloMask();
	}

	/// <summary>
	/// パラメータ文言
	/// </summary>
	private void onValueChangedParametersText(bool value) {
		if (null == selectedCard_) {
			return;
		}

		cardData_.set(selectedCardData_, dropdownRarity_.value);

		updateHoloMask();
	}

	/// <summary>
	/// Rebuilds the serial text through setSelectedCardData; expects selectedCard_ to be set.
	/// </summary>
	private void onValueChangedSerialText(bool value) {
		setSelectedCardData(selectedCard_.cardData_, selectedCard_.charaData_);
	}

	private void onEndEditInputSerialID(InputField input) {
		setSelectedCardData(selectedCard_.cardData_, selectedCard_.charaData_);
	}

	/// <summary>
	/// Position in characters_ of the character with this name id, or -1 if none.
	/// </summary>
	private int find(int charaId) {
		for (int i = 0; i < characters_.Count; i++) {
			if (characters_[i].charaData_.chuniCharaName_.id == charaId) {
				return i;
			}
		}

		return -1;
	}


	/// <summary>
	/// Rebuilds the character list from every loaded card. Cards are grouped by character name id
	/// in enumeration order, each character takes the CharaData of its first card, and a card ID
	/// already present in its character is skipped. Afterwards charactersAll_ refers to the same
	/// list, and unused asset bundles and assets are released.
	/// </summary>
	private void reload() {
		// The selection is cleared because indices into the old list are no longer valid.
		characters_.Clear();
		selectedCharaIndex_ = -1;
		selectedRarityIndex_ = -1;
		selectedCard_ = null;

		var enumerator = chuDataManager_.getCardEnumerator();
		for (; enumerator.MoveNext(); ) {
			var cardData = enumerator.Current.Value;
			var charaData = new CharaData(chuDataManager_.getCard(cardData.GetID()).chuniCharaName);

			// キャラ単位での処理
			Character chara;
			int charaIndex = this.find(cardData.chuniCharaName.id);
			if (charaIndex < 0) {
				chara = new Character(charaData);
				characters_.Add(chara);
			} else {
				chara = characters_[charaIndex];
			}

			// カード単位の処理
			int cardIndex = chara.find(cardData.GetID());
			if (0 <= cardIndex) {
				continue;
			}

			var card = new Card();
			card.cardData_ = cardData;
			card.charaData_ = charaData;
			chara.cards_.Add(card);
		}

		charactersAll_ = characters_;

		AssetBundleDB.getInstance(AssetBundleDB.Title.Chunithm).forceUnloadAll(false);
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Labels are the name id zero-padded to four digits, then the name; e.g. id 42 gives
	/// "0042:name". With reset, the first entry is selected; setting the dropdown to the value it
	/// already has raises no event, so at 0 the handler is called directly.
	/// </summary>
	private void reloadCharacterDropdown(bool reset) {
		dropdownCharacter_.ClearOptions();

		var list = new List<string>();
		for (int i = 0; i < characters_.Count; i++) {
			var charaName = characters_[i].charaData_.chuniCharaName_.str;
			var montext = string.Format("{0:0000}", characters_[i].charaData_.chuniCharaName_.id);
			list.Add(montext + ":" + charaName);
		}
		dropdownCharacter_.AddOptions(list);

		if (reset) {
			selectedCharaIndex_ = 0;
			if (0 != dropdownCharacter_.value) {
				dropdownCharacter_.value = 0;
			} else {
				onValueChangedCharacter(0);
			}
		}
	}

	/// <summary>
	/// 印刷ボタンが押されたときのコールバック
	/// </summary>
	private void onClickButtonPrint() {
		// プリンタの初期化状態を確認。
		if (!printerInitialized_) {
			print("Not initialized");
			return;
		}

		// 表示されたカードを確認。
		if (!cardData_.gameObject.activeSelf) {
			print("No card data");
			return;
		}

		// カードプリントキューに空が何枚あるか確認
		if (!printQueue_.Acceptable) {
			print("Not acceptable");
			return;
		}

		// render locks input; onFinishRender then enters Print, which waits for the queue.
		print("Render card data");
		// プリントキューが空いているとき
		render(cardData_, onFinishRender);
	}

	/// <summary>
	/// Accepted only from idle Proc, so a second request during a run is ignored.
	/// </summary>
	private void onClickButtonRangePrint() {
		if (mode_.get() != (int)State.Proc) {
			return;
		}
		mode_.set(State.InitRange);
	}
	
	/// <summary>
	/// Accepted only from idle Proc, as with range printing.
	/// </summary>
	private void onClickButtonAutoPrint() {
		if (mode_.get() != (int)State.Proc) {
			return;
		}
		mode_.set(State.AutoPrintInit);
	}
	
	/// <summary>
	/// 画像保存ボタンが押されたときのコールバック
	/// </summary>
	private void onClickButtonSave() {
		// Renders to a texture, masked when toggleSaveSize02_ is on; onFinishRenderSave writes the
		// file.
		if (!cardData_.gameObject.activeSelf) {
			return;
		}
		if (null == selectedCard_) {
			return;
		}

		renderTexture(cardData_, onFinishRenderSave);
	}

	private bool isSaveMask() {
		if (toggleSaveSize02_.isOn) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// レンダリング終了
	/// </summary>
	private void onFinishRender(int width, int height, Color32[] image) {
		mode_.set(State.Print);
	}

	/// <summary>
	/// Makes the image fully opaque, encodes it as PNG and writes it under exportImages, relative
	/// to the current directory. A name that already exists gets _1, _2 and so on; e.g. if "a.png"
	/// and "a_1.png" exist, the file becomes "a_2.png". Any IO error is swallowed.
	/// </summary>
	private void Save(string name, Texture2D image) {
		UI_CCH_CardData_00.fillAlpha(image, 1.0f);
		byte[] bytes = image.EncodeToPNG();
		try {
			if (!Directory.Exists(outputFolderName)) {
				Directory.CreateDirectory(outputFolderName);
			}
			string path = outputFolderName + "/" + name;
			for (int n = 1; File.Exists(path); ++n) {
				path = outputFolderName + "/" + Path.GetFileNameWithoutExtension(name) + "_" + n + ".png";
			}
			File.WriteAllBytes(path, bytes);
		} catch { }
	}
	private const string outputFolderName = "exportImages";

	/// <summary>
	/// レンダリング終了
	/// </summary>
	private void onFinishRenderSave(int width, int height, Texture2D image) {
		enableUI(true);
		
		// The file name is the digits of the card name plus the time to the minute. A later save
		// of the same card within that minute gets a numbered suffix instead.
		string chuniSerialID = Regex.Replace(selectedCardData_.Data.name.str, "[^0-9]", string.Empty);
		string name = chuniSerialID+ "_" + DateTime.Now.ToString("yyyyMMddHHmm") + ".png";
		Save(name, image);

		// Only an automatic run moves on; a save from the button ends here.
		if (onClickedSavePicture) {
			mode_.set(State.SavePictureWait);
		} else {
			return;
		}
	}

	/// <summary>
	/// Callback for the first render in initProc; there is nothing to do.
	/// </summary>
	private void onFinishRenderInit(int width, int height, Color32[] image) {
	}
	
	/// <summary>
	/// The render for one automatic step is done; AutoPrintWait waits for the queue.
	/// </summary>
	private void onFinishAutoPrintRender(int width, int height, Color32[] image) {
		enableUI(true);
		mode_.set(State.AutoPrintWait);
	}

	/// <summary>
	/// Jumps to a card by ID. The version filter is reset so that every character can be searched,
	/// then the character and the card position are found and written into the dropdowns, whose
	/// change events update the view. Unknown or non-numeric IDs are ignored.
	/// </summary>
	private void onClickSearchCardID() {
		int cardID;
		var text = inputCardID_.text;
		if (!int.TryParse(text, out cardID)) {
			return;
		}

		var card = chuDataManager_.getCard(cardID);
		if (null == card) {
			return;
		}

		int charaIndexNum = -1;
		int cardIndexNum = -1;
		onValueChangedVersion(0);
		for (int i = 0; i < characters_.Count; ++i) {
			int fundIndex = characters_[i].find(card.GetID());
			// リストから見つからない時に切り替える事も出来るが、
			// そうすると表示と不一致になる場合が有り切り替えない方針に
			if (0 <= fundIndex) {
				charaIndexNum = i;
				cardIndexNum = fundIndex;
				break;
			}
		}

		if (charaIndexNum < 0) {
			return;
		}

		// Reset so the rarity handler does not treat the index as already shown; because it is now
		// -1, the second branch runs whenever the character is unchanged.
		selectedRarityIndex_ = -1;
		if (selectedCharaIndex_ != charaIndexNum) {
			selectedCharaIndex_ = charaIndexNum;
			dropdownCharacter_.value = charaIndexNum;
			dropdownRarity_.value = cardIndexNum;
		} else if(selectedRarityIndex_ != cardIndexNum) {
			dropdownRarity_.value = cardIndexNum;
		}
	}

	/// <summary>
	/// 数字だけに制限
	/// </summary>
	/// <param name="text"></param>
	/// <param name="charIndex"></param>
	/// <param name="addedChar"></param>
	/// <returns></returns>
	private char onValidateFigure(string text, int charIndex, char addedChar) {
		// Returning '\0' makes the InputField drop the typed character.
		return Char.IsNumber(addedChar) ? addedChar : '\0';
	}

	/// <summary>
	/// Parses text to an int; empty or unparsable text gives -1, which callers treat as no value.
	/// </summary>
	private int convert(string text) {
		if (string.IsNullOrEmpty(text)) {
			return -1;
		}

		int value = 0;
		if (int.TryParse(text, out value)) {
			return value;
		}
		return -1;
	}

	/// <summary>
	/// Inclusive count: begin 10 and end 14 shows 5枚; an end below begin gives zero or a negative
	/// count.
	/// </summary>
	private void setRangeNum(int begin, int end) {
		textRangeNumber_.text = string.Format("{0}枚", (end - begin + 1));
	}

	/// <summary>
	/// The count updates only when both fields hold numbers.
	/// </summary>
	private void onValueChanedRangeBegin(string text) {
		int number = convert(text);
		if (number < 0) {
			return;
		}

		int end = convert(inputRangeEnd_.text);
		if (end < 0) {
			return;
		}

		setRangeNum(number, end);
	}

	private void onValueChangedRangeEnd(string text) {
		int begin = convert(inputRangeBegin_.text);
		if (begin < 0) {
			return;
		}
		int number = convert(text);
		if (number < 0) {
			return;
		}

		setRangeNum(begin, number);
	}

	private void onValueChanedSaveSize(bool isMaskOn) {
		cardData_.CardMask = isMaskOn;
	}

	/// <summary>
	/// Next ID to try and last ID of the range print; both bounds are inclusive.
	/// </summary>
	private int rangeCurrent_ = 0;
	private int rangeEnd_ = 0;
	private AutoPrintManager autoPrintManager_ = null;

	/// <summary>
	/// Locks input, then renders; the renderer calls onFinish when it is done.
	/// </summary>
	private void render(UI_CCH_CardData_00 cardData, CHUCardRenderer.OnFinishRender onFinish) {
		enableUI(false);
		cardRenderer_.render(cardData, onFinish);
	}

	private void renderHoloMask(UI_CCH_CardData_00 cardData, CHUCardRenderer.OnFinishRender onFinish) {
        // ホロ演出がないため、処理を行わない
		enableUI(false);
        onFinish(0,0,null);
    }

	/// <summary>
	/// Texture render used for saving; the mask flag comes from the save size toggle.
	/// </summary>
	private void renderTexture(UI_CCH_CardData_00 cardData, CHUCardRenderer.OnFinishRenderTexture onFinish) {
		enableUI(false);
		bool isSaveMask = this.isSaveMask();
		cardRenderer_.renderTexture(cardData, isSaveMask, onFinish);
	}

	/// <summary>
	/// Like render, but it does not lock input; used for the first draw.
	/// </summary>
	private void renderInit(UI_CCH_CardData_00 cardData, CHUCardRenderer.OnFinishRender onFinish) {
		cardRenderer_.render(cardData, onFinish);
	}

	/// <summary>
	/// Input is blocked by showing inputMask_, and wheel browsing follows the same flag.
	/// </summary>
	private void enableUI(bool enable) {
		inputMask_.SetActive(!enable);
		// スクロール操作中に回転しないように
		EnableMouseWheelScroll = enable;
	}

	/// <summary>
	/// Parallel arrays: dropdown index i shows DropRarityStr[i] and selects DropSelectToRarity[i].
	/// </summary>
	private static readonly string[] DropRarityStr = new string[] { "R" };
	private static readonly CardRareType[] DropSelectToRarity = new CardRareType[] { CardRareType.R };

	#region オートプリント
	/// <summary>
	/// オートプリントの管理を行うクラス
	/// </summary>
	private class AutoPrintManager
	{
		/// <summary>
		/// One list entry: a card ID, how many prints it asks for, and how many updateNext has
		/// counted so far.
		/// </summary>
		class StepInfo {
			private int cardID_    = 0;
			private int printNum_  = 0;
			private int printedNum_= 0;

			public StepInfo(int cardID, int printNum)
			{
				cardID_       = cardID;
				printNum_     = printNum;
				printedNum_   = 0;
			}

			/// <summary>
			/// A step with a count of zero is finished from the start.
			/// </summary>
			public bool IsFinished { get { return printedNum_ >= printNum_; } }
			public int CardID { get { return cardID_; } }
			public int PrintNum { get { return printNum_; } }

			public void increasePrintedNum() {
				printedNum_ += 1;
			}
		}

		// エラーの保持クラス
		class ErrorInfo
		{
			/// <summary>
			/// Line position and text of a rejected list line, shown by getErrorListString.
			/// </summary>
			private int index_ = 0;
			private string lineStr_ = null;

			public ErrorInfo(int index, string line)
			{
				index_ = index;
				lineStr_ = line;
			}

			public int Index { get { return index_; } }
			public string LineStr { get { return lineStr_; } }
		}

		private const int MaxSearchDistance     = 1024;
		private const int cellCardId  = 1;
		private const int cellCardNum = 2;

		private List<StepInfo>  stepList_        = new List<StepInfo>();
		private int             stepListPos_    = 0;
		private List<ErrorInfo> errorList_      = new List<ErrorInfo>();

		private Func<int, bool> funcIsValidCardId_;

		/// <summary>
		/// Estimated run time in seconds: 33 per print plus 52 per changeover, with changeover kept
		/// at zero; e.g. steps of 3 and 2 prints give 5 × 33 = 165.
		/// </summary>
		public int PrintTime
		{
			get
			{
				var time = 0;
				if (stepList_.Count > 0) {
					var changeover = 0;
					var printNum = 0;

					for (int i = 0; i < stepList_.Count; ++i) {
						printNum += stepList_[i].PrintNum;
					}

					time = changeover * 52 + printNum * 33;
				}
				return time;
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public AutoPrintManager()
		{
			Init();
		}

		private void Init() {
			errorList_ = new List<ErrorInfo>();
			stepList_ = new List<StepInfo>();

			stepListPos_ = 0;
			funcIsValidCardId_ = null;
		}

		/// <summary>
		/// Empties the lists and rewinds the position but keeps the validator, unlike Init.
		/// </summary>
		private void resetAtLoad() {
			errorList_.Clear();
			stepList_.Clear();
			stepListPos_ = 0;
		}

		/// <summary>
		/// CardIDの有効性判定関数を渡す
		/// </summary>
		public void SetDataFuncIsValidCardId(Func<int, bool> funcIsValidCardId) {
			funcIsValidCardId_ = funcIsValidCardId;
		}

		/// <summary>
		/// 読み込み
		/// </summary>
		public bool Load()
		{
			string filePath = loadPath();
			var success = loadAutoPrintInfo(filePath);
			if (!success) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// プリントするカードリストを文字列として返す
		/// </summary>
		public string getPrintCardListString()
		{
			// One line per step: the ID padded to eight digits, then the count; e.g. "00001234 :
			// 2枚".
			string cardList = string.Empty;

			foreach(StepInfo step in stepList_) {
				string cardID = String.Format("{0:00000000}", step.CardID);
				cardList += cardID + " : " + step.PrintNum.ToString() + "枚" + "\n";
			}

			return cardList;
		}

		/// <summary>
		/// 読み込みに失敗した場合に呼ぶ
		/// 不正n行目を文字列として返す
		/// </summary>
		public string getErrorListString()
		{
			// A header followed by one line per bad entry, each numbered with three digits.
			string errorList = "CardList.txtに不適切な行があります。\n以下を修正してから再度読み込んで下さい。\n\n";

			foreach(ErrorInfo info in errorList_) {
				errorList += string.Format("{0:000}", info.Index);
				errorList += "行目：";
				errorList += info.LineStr + "\n";
			}

			return errorList;
		}

		/// <summary>
		/// Update次のカードIDを返す
		/// </summary>
		public int getCurCardId()
		{
			// ID of the current step, or -1 once the list is done.
			if (isFinish()) {
				return -1;
			}

			return stepList_[stepListPos_].CardID;
		}

		/// <summary>
		/// モードAutoPrintPrintEndから呼ぶ
		/// 印刷完了報告を受け取って次の作業に備えるリストの更新を行う
		/// </summary>
		public bool updateNext()
		{
			// Counts one print for the current step and moves on once it has all its prints; e.g.
			// a step asking for 2 advances on the second call. Returns false when no step is
			// current.
			if (null == stepList_ || stepListPos_ < 0 || stepList_.Count <= stepListPos_) {
				return false;
			}

			var step = stepList_[stepListPos_];
			step.increasePrintedNum();

			if (step.IsFinished) {
				stepListPos_ += 1;
			}

			return true;
		}

		/// <summary>
		/// 不正が無いか判定
		/// </summary>
		public bool isError()
		{
			if (null != errorList_ && errorList_.Count > 0) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// 印刷完了したか判定
		/// </summary>
		public bool isFinish()
		{
			// True past the last step, or when the current step is already complete, which
			// includes a step with zero prints.
			if (null  == stepList_ || stepListPos_ < 0 || stepList_.Count <= stepListPos_) {
				return true;
			}

			if (stepList_[stepListPos_].IsFinished) {
				return true;
			}

			return false;
		}

		private string loadPath()
		{
			var path = string.Empty;
			// 非対応
			return path;
		}

		private bool loadAutoPrintInfo(string filePath)
		{
			return false;
		}

		/// <summary>
		/// Parses one list line into a step. Blank lines, and lines left empty after stripping a
		/// '#' remark, return true without adding anything. Otherwise tabs and spaces collapse to
		/// single spaces, and exactly two integers are required: a card ID accepted by the
		/// validator and a non-negative count. E.g. "1234\t 2 # note" adds ID 1234 with 2 prints;
		/// "x 2" or "1234" returns false.
		/// </summary>
		private bool checkAndAddList(int idx, string line)
		{
			if (string.IsNullOrEmpty(line)) {
				return true;
			}

			var work = line.Split('#')[0];		// '#'で区切って配列にしてるから[0]に文字列のみ指定
			work = work.Trim();
			work = Regex.Replace(work, @"[\t ]+", " ");
			var sep = work.Split(' ');
			if (null == sep || 0 >= sep.Length) {
				return false;
			}
			if (string.IsNullOrEmpty(sep[0])) {
				return true;
			}

			int id = 0;
			int num = 0;

			if( sep.Length != 2) {
				return false;
			}

			if(!int.TryParse(sep[0], out id)) {
				return false;
			}
			if(!int.TryParse(sep[1], out num)) {
				return false;
			}

			if ((null != funcIsValidCardId_) && !funcIsValidCardId_(id)) {
				return false;
			}



			if(num < 0) {
				return false;
			}

			var step = new StepInfo(id, num);
			stepList_.Add(step);

			return true;
		}
	}
	#endregion
}
}
