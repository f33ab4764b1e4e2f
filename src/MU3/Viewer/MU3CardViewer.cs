/*
 * Runs a card viewer and printing tool: it loads card data, waits for the print library to report
 * a status, then wires the UI so the user can pick cards, choose which elements are drawn, save
 * PNGs and print single cards, ID ranges or Excel lists. Update advances mode_ every frame, and
 * methods named after State values with Init, Proc or Term suffixes hold each state's steps.
 * Renders are asynchronous: helpers lock the UI and pass a callback to cardRenderer_, callbacks
 * queue a PrintQuery in printQueue_, and a Proc state polls IsPrintAllEnd. selectedCardData_ is
 * the shared card description every handler edits before redrawing both views.
 */
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.MU3.Viewer
{
	/// <summary>
	/// Serialized fields are scene references assigned in the inspector; the handlers below
	/// dereference them without null checks.
	/// </summary>
	public class MU3CardViewer : MonoBehaviour
	{
		/// <summary>
		/// States set on mode_. Load runs the data loader, Init polls the print library, and Proc
		/// is the idle state that the range buttons require. The Print, Range and Excel groups each
		/// pair a setup state with a Proc state that waits on printQueue_.
		/// </summary>
		private enum State
		{
			Load = 0,
			Init = 1,
			Proc = 2,
			Print = 3,
			InitRange = 4,
			PrintRange = 5,
			PrintRangeProc = 6,
			InitExcel = 7,
			PrintExcel = 8,
			PrintExcelProc = 9,
			SavePictureExcel = 10,
			SavePictureExcelProc = 11,
			End = 12,
			Error = 13,
		}

		/// <summary>
		/// 印刷状況
		/// </summary>
		private enum PrintState
		{
			/// <summary>
			/// Values read by setCardElementVisible: each of Rarity through QR leaves only that one
			/// element shown, All shows every element and None hides them all; End has no case
			/// there, so it also hides them all.
			/// </summary>
			Rarity,    // レアリティ
			AttackLimit,    // 最大攻撃力、限界突破ボーナス
			Skill,    // スキル特技
			Grade,    // プリントグレード
			Frame,    // 通常、覚醒枠
			Name,    // カード名
			Awake,    // 覚醒
			Player,    // プレイヤー名
			QR,    // QRコード
			All,   // すべて
			None,  // なし
			End,
		}

		/// <summary>
		/// Holds the loaded card and character tables. Every card and character lookup in this
		/// class goes through it, and it is also handed to the card views, the renderer, the card
		/// list and the Excel window.
		/// </summary>
		MU3DataManager mu3DataManager_ = new MU3DataManager();
		/// <summary>
		/// The current card plus its display options (hide flags, awaken level, own count,
		/// signature text). Handlers edit this one object, then pass it to cardData_.set and
		/// cardDataHolo_.set to redraw.
		/// </summary>
		UI_CMN_CardData_00.CardData selectedCardData_ = new UI_CMN_CardData_00.CardData();

		[SerializeField]
		private Canvas canvas_ = null;

		[SerializeField]
		private MU3CardRenderer cardRenderer_ = null;

		[SerializeField]
		private GameObject prefabCommonSimplePrintErrorDialog_ = null;

		[SerializeField]
		private Canvas canvasErrorDialog_ = null;

		[SerializeField]
		private MU3PrintQueue printQueue_ = null;

		[SerializeField]
		private UI_CMN_CardData_00 cardData_ = null;

		[SerializeField]
		private UI_CMN_CardData_00 cardDataHolo_ = null;

		[SerializeField]
		private Text textCardID_ = null;

		[SerializeField]
		private InputField inputCardID_ = null;

		[SerializeField]
		private Button buttonSearchCardID_ = null;

		[SerializeField]
		private InputField inputText_ = null;

		[SerializeField]
		private InputField inputRangeBegin_ = null;

		[SerializeField]
		private InputField inputRangeEnd_ = null;

		[SerializeField]
		private Text textRangeNumber_ = null;

		[SerializeField]
		private Text textRangeLog_ = null;

		[SerializeField]
		private Button buttonOpenExcel_ = null;

		[SerializeField]
		private Button buttonPrintExcel_ = null;

		[SerializeField]
		private Button buttonSavePictureExcel_ = null;

		[SerializeField]
		private Text textExcelPrintCount_ = null;

		[SerializeField]
		private RawImage imageHoloMask_ = null;

		[SerializeField]
		private Button buttonImageHoloMask_ = null;

		[SerializeField]
		private Canvas canvasHoloMaskPreview_ = null;

		[SerializeField]
		private RawImage imageHoloMaskPreview_ = null;

		[SerializeField]
		private Button buttonImageHoloMaskPreview_ = null;

		[SerializeField]
		private Button buttonCardList_ = null;

		[SerializeField]
		private Button buttonCharacter_ = null;

		[SerializeField]
		private Button buttonCharacterNext_ = null;

		[SerializeField]
		private Button buttonCharacterPrev_ = null;

		[SerializeField]
		private Button buttonCardIDNext_ = null;

		[SerializeField]
		private Button buttonCardIDPrev_ = null;

		[SerializeField]
		private Button buttonAllOn_ = null;

		[SerializeField]
		private Button buttonAllOff_ = null;

		[SerializeField]
		private Toggle toggleAttrRarity_ = null;

		[SerializeField]
		private Toggle toggleAttackLimit_ = null;

		[SerializeField]
		private Toggle toggleSkill_ = null;

		[SerializeField]
		private Toggle toggleGrade_ = null;

		[SerializeField]
		private Toggle toggleFrame_ = null;

		[SerializeField]
		private Toggle toggleName_ = null;

		[SerializeField]
		private Toggle toggleUserName_ = null;

		[SerializeField]
		private Toggle toggleQRCode_ = null;

		[SerializeField]
		private Dropdown dropdownAwaken_ = null;

		[SerializeField]
		private Toggle toggleCardNo_ = null;

		[SerializeField]
		private Toggle toggleHoloEffect_ = null;

		[SerializeField]
		private Toggle toggleCardNoBase_ = null;

		[SerializeField]
		private Toggle toggleSSRBase_ = null;

		[SerializeField]
		private Slider sliderOwnCount_ = null;

		[SerializeField]
		private Toggle toggleTrim_ = null;

		[SerializeField]
		private Button buttonPrint_ = null;

		[SerializeField]
		private Button buttonPrintHolo_ = null;

		[SerializeField]
		private Button buttonSave_ = null;

		[SerializeField]
		private Button buttonSaveHolo_ = null;

		[SerializeField]
		private Button buttonSaveHoloMask_ = null;

		[SerializeField]
		private Button buttonRangePrint_ = null;

		[SerializeField]
		private Button buttonRangePrintHolo_ = null;

		[SerializeField]
		private Text textPrintedCount_ = null;

		[SerializeField]
		private InputField inputPrintCount_ = null;

		[SerializeField]
		private GameObject inputMask_ = null;

		[SerializeField]
		private GameObject prefabCommonDialog_ = null;

		[SerializeField]
		private Text logMessage_ = null;

		// Excelウィンドウ
		[SerializeField]
		private MU3GUIExcelWindow guiExcelWindow_ = null;

		/// <summary>
		/// Scratch builder shared by print and addRangePrintLog; each clears it with Length = 0
		/// before use.
		/// </summary>
		StringBuilder stringBuilder_ = new StringBuilder();
		/// <summary>
		/// Lines shown in logMessage_, capped at 16 by print.
		/// </summary>
		List<string> lines_ = new List<string>();

		/// <summary>
		/// Per-frame state machine created in Start; get returns the current State as an int, hence
		/// the casts in comparisons.
		/// </summary>
		Mode<MU3CardViewer, State> mode_;
		/// <summary>
		/// Stepwise loader returned by MU3DataManager.initialize and advanced one moveNext per
		/// frame in Load_Proc.
		/// </summary>
		MU3DataManager.Loader loader_;
		/// <summary>
		/// Card picked in the list, the character window or the step buttons. Many handlers treat a
		/// null cardData_ here as nothing selected and return early.
		/// </summary>
		MU3CardList.Card selectedCard_;
		/// <summary>
		/// Mask texture built from the last holo mask render. It is created lazily in
		/// onFinishRenderHoloMask and destroyed before range and Excel holo renders, so it is
		/// rebuilt for each card there; manual holo print reuses it when present.
		/// </summary>
		Texture2D textureHoloMask_;
		Texture2D texturePreview_;
		PrintLib printLib_;
		/// <summary>
		/// Set only in Init_Proc's default branch. The manual print buttons refuse to run while it
		/// is false, and every PrintQuery gets its negation as the second constructor argument.
		/// </summary>
		bool printerInitialized_ = false;
		/// <summary>
		/// Copies wanted, parsed from inputPrintCount_ in Print_Init, and copies finished so far;
		/// Print_Proc compares the two.
		/// </summary>
		int printRequestCount_ = 0;
		int printedCount_ = 0;
		/// <summary>
		/// Pixels from the last render, kept between the render callback and each pushQuery so
		/// every copy uses the same image; cleared in Print_Term.
		/// </summary>
		Color32[] printImage_;
		/// <summary>
		/// Set by whichever print render callback ran last; pushQuery attaches textureHoloMask_
		/// only when it is true.
		/// </summary>
		bool printHolo_ = false;

		bool enableMouseWheelScroll_ = false;
		/// <summary>
		/// The getter combines the stored flag with two overrides: scrolling is off while mode_ is
		/// in Print and while the mouse is over the character window, whatever enableUI last
		/// stored.
		/// </summary>
		public bool EnableMouseWheelScroll
		{
			get
			{
				var enableMouseWheelScroll = enableMouseWheelScroll_;

				if (mode_.get() == (int)State.Print)
				{
					enableMouseWheelScroll = false;
				}

				if (guiCharacterWindow_.IsMouseHover)
				{
					enableMouseWheelScroll = false;
				}

				return enableMouseWheelScroll;
			}
			set { enableMouseWheelScroll_ = value; }
		}

		/// <summary>
		/// Runs before Start, so the print library is started and handed to printQueue_ before any
		/// state runs. MaxPrints and MaxRollCards are written after MU3Static.initialize so its
		/// setup cannot overwrite them.
		/// </summary>
		void Awake()
		{
			CommonStatic.initialize();

			MU3Static.initialize();
			MU3Static.Settings.MaxPrints = 1024;
			MU3Static.Settings.MaxRollCards = 0xffffff;

			printLib_ = new PrintLib();
			printLib_.start();
			printQueue_.PrintLib = printLib_;
		}

		void Start()
		{
			// Terminating first leaves the MU3 asset bundle database freshly initialized even if
			// it was already set up.
			AssetBundleDB.terminate(AssetBundleDB.Title.MU3);
			AssetBundleDB.initialize(AssetBundleDB.Title.MU3);

			// The machine begins in Load; the UI is unlocked here but its handlers are only
			// registered later in initProc.
			mode_ = new Mode<MU3CardViewer, State>(this);
			mode_.set(State.Load);
			enableUI(true);

			// Defaults used until the first setSelectedCardData call, which overwrites userName_
			// with the padded card ID.
			selectedCardData_.userName_ = "UserName";
			selectedCardData_.ownCount_ = 1;
			selectedCardData_.awaken_ = UI_CMN_CardData_00.Awaken.Level0;
		}

		/// <summary>
		/// Releases the textures, asks the print library to terminate and tears down the asset
		/// bundle database set up in Start.
		/// </summary>
		void OnDestroy()
		{
			destroy(ref textureHoloMask_);
			destroy(ref texturePreview_);

			printLib_.requestTerminate();
			AssetBundleDB.terminate(AssetBundleDB.Title.MU3);
		}

		void Update()
		{
			// The state machine steps before the scroll check, so a state change made this frame
			// is already seen by EnableMouseWheelScroll.
			mode_.update();
			UpdateMouseScroll();
		}

		/// <summary>
		/// Turns the wheel into card ID stepping by invoking the same buttons a click would: a
		/// delta of -1 or less goes to the next ID, +1 or more to the previous one, and fractional
		/// deltas between them do nothing.
		/// </summary>
		void UpdateMouseScroll()
		{
			if (!EnableMouseWheelScroll)
			{
				return;
			}

			var scroll = UnityEngine.Input.mouseScrollDelta.y;
			if (scroll == 0)
			{
				return;
			}

			if (scroll <= -1.0f)
			{
				buttonCardIDNext_.onClick.Invoke();
			}
			else if (scroll >= 1.0f)
			{
				buttonCardIDPrev_.onClick.Invoke();
			}
		}

		/// <summary>
		/// Shows a common dialog with the message under canvas_; Init_Proc uses it for printer
		/// setup failures.
		/// </summary>
		void createErrorDialog(string text)
		{
			var dialog = Utility.Instantiate<MU3Dialog>(prefabCommonDialog_, canvas_.transform);
			dialog.initialize(text, 1, null);
		}

		void createPrintErrorDialog(string text)
		{
			var dialog = Utility.Instantiate<CommonSimplePrinterErrorDialog>(prefabCommonSimplePrintErrorDialog_, canvasErrorDialog_.transform);
		}

		/// <summary>
		/// print here is this class's own logger, not MonoBehaviour.print, so the message goes to
		/// logMessage_.
		/// </summary>
		void Load_Init()
		{
			print("Loading data");
			loader_ = mu3DataManager_.initialize();
		}

		/// <summary>
		/// Advances the loader one step per frame; once moveNext returns false loading is over and
		/// the error flag picks the next state.
		/// </summary>
		void Load_Proc()
		{
			if (!loader_.moveNext())
			{
				if (loader_.IsErrorOccurred)
				{
					mode_.set(State.Error);
				}
				else
				{
					mode_.set(State.Init);
				}
			}
		}

		/// <summary>
		/// Cleared on entry so the flag reflects only the status seen during this Init pass.
		/// </summary>
		void Init_Init()
		{
			printerInitialized_ = false;
		}

		/// <summary>
		/// Polls the print library each frame until it leaves Init or Wait. Other statuses end the
		/// wait by calling initProc, which moves to Proc, and recognised error codes also show a
		/// dialog first. Only the default branch marks the printer ready, so after an error the
		/// viewer works but the print buttons refuse.
		/// </summary>
		void Init_Proc()
		{
			var printLib = printLib_;
			switch (printLib.status)
			{
				case PrintLib.Status.Init:
				case PrintLib.Status.Wait:
					// 何もしない.
					break;
				// A zero ResultInit here shows nothing and calls nothing, so polling continues on
				// later frames.
				case PrintLib.Status.ErrorInitialize:
					if (printLib.ResultInit != 0)
					{
						createErrorDialog(string.Format("プリンタDLLの初期化に失敗しました。"));
						initProc();
					}
					break;
				// Only the listed ResultInit codes leave this case; any other code with ErrorOpen
				// keeps the machine polling in Init.
				case PrintLib.Status.ErrorOpen:
					switch (printLib.ResultInit)
					{
						case 1000:
						case 1002:
						case 1003:
						case 1004:
						case 1501:
							createErrorDialog(string.Format("プリンタUSB接続に失敗しました。"));
							initProc();
							break;
					}
					break;
				case PrintLib.Status.ErrorSelect:
					switch (printLib.ResultInit)
					{
						case 1008:
						case 1501:
							createErrorDialog(string.Format("プリンタの接続に失敗しました。"));
							initProc();
							break;
					}
					break;
				// RFID errors always proceed, whatever ResultInit holds.
				case PrintLib.Status.ErrorRFIDCommError:
					createErrorDialog(string.Format("RFID通信エラー"));
					initProc();
					break;
				default:
					printerInitialized_ = true;
					initProc();
					break;
			}

			// Logs the status on every frame spent in Init, so the 16-line log fills with repeated
			// status lines while waiting.
			print("{0}", printLib.status);
		}

		/// <summary>
		/// Prepares the views and renderer with the loaded data, selects the first card through
		/// reload, then registers every UI handler. Init is entered only from Load_Proc, so this
		/// runs at most once and listeners are never added twice.
		/// </summary>
		void initProc()
		{
			cardData_.initialize(mu3DataManager_);
			cardDataHolo_.initialize(mu3DataManager_);
			cardRenderer_.initialize(mu3DataManager_);

			reload();

			buttonImageHoloMask_.onClick.AddListener(onClickImageHoloMask);
			buttonImageHoloMaskPreview_.onClick.AddListener(onClickHoloMaskPreview);

			buttonCardList_.onClick.AddListener(onClickCardList);
			buttonCharacter_.onClick.AddListener(onClickCharacter);
			buttonCharacterPrev_.onClick.AddListener(onClickCharacterPrev);
			buttonCharacterNext_.onClick.AddListener(onClickCharacterNext);
			// The ID step buttons carry their direction as an argument; UpdateMouseScroll triggers
			// them too.
			buttonCardIDPrev_.onClick.AddListener(() => onClickAddSelectCardID(-1));
			buttonCardIDNext_.onClick.AddListener(() => onClickAddSelectCardID(1));
			buttonAllOn_.onClick.AddListener(onClickAllOn);
			buttonAllOff_.onClick.AddListener(onClickAllOff);
			toggleAttrRarity_.onValueChanged.AddListener(onValueChangedAttrRarity);
			toggleAttackLimit_.onValueChanged.AddListener(onValueChangedAttackLimit);
			toggleSkill_.onValueChanged.AddListener(onValueChangedSkill);
			toggleGrade_.onValueChanged.AddListener(onValueChangedGrade);
			toggleFrame_.onValueChanged.AddListener(onValueChangedFrame);
			toggleName_.onValueChanged.AddListener(onValueChangedName);
			toggleUserName_.onValueChanged.AddListener(onValueChangedUserName);
			toggleQRCode_.onValueChanged.AddListener(onValueChangedQRCode);
			toggleCardNo_.onValueChanged.AddListener(onValueChangedCardNo);
			toggleCardNoBase_.onValueChanged.AddListener(onValueChangedCardNoBase);
			toggleSSRBase_.onValueChanged.AddListener(onValueChangedSSRBase);
			sliderOwnCount_.onValueChanged.AddListener(onValueChangedOwnCount);
			dropdownAwaken_.onValueChanged.AddListener(onValueChangedAwaken);
			buttonPrint_.onClick.AddListener(onClickButtonPrint);
			buttonPrintHolo_.onClick.AddListener(onClickButtonPrintHolo);
			buttonSave_.onClick.AddListener(onClickButtonSave);
			buttonSaveHolo_.onClick.AddListener(onClickButtonSaveHolo);
			buttonSaveHoloMask_.onClick.AddListener(onClickButtonSaveHoloMask);
			buttonRangePrint_.onClick.AddListener(onClickButtonRangePrint);
			buttonRangePrintHolo_.onClick.AddListener(onClickButtonRangePrintHolo);
			buttonOpenExcel_.onClick.AddListener(onClickOpenExcel);
			buttonPrintExcel_.onClick.AddListener(onClickPrintExcel);
			buttonSavePictureExcel_.onClick.AddListener(onClickSavePictureExcel);
			textExcelPrintCount_.text = "0/0";

			toggleHoloEffect_.onValueChanged.AddListener(onValueChangedToggleHoloEffect);
			buttonSearchCardID_.onClick.AddListener(onClickSearchCardID);
			inputText_.onValueChanged.AddListener(onValueChangedInputText);
			textRangeNumber_.text = "0枚";
			// Range inputs accept digits only; onValidateFigure drops any other character.
			inputRangeBegin_.onValidateInput = onValidateFigure;
			inputRangeEnd_.onValidateInput = onValidateFigure;
			inputRangeBegin_.onValueChanged.AddListener(onValueChanedRangeBegin);
			inputRangeEnd_.onValueChanged.AddListener(onValueChangedRangeEnd);
			textPrintedCount_.text = "0 /";
			inputPrintCount_.text = "1";

			mode_.set(State.Proc);
		}

		/// <summary>
		/// Builds one print job from printImage_ and, for holo prints, the current
		/// textureHoloMask_, then enqueues it. Print_Init and Print_Proc call it once per copy, so
		/// copies are queued one at a time.
		/// </summary>
		void pushQuery()
		{
			var printQuery = new PrintLib.PrintQuery(printHolo_, !printerInitialized_);
			printQuery.copyTexture(printImage_);
			if (printHolo_)
			{
				printQuery.copyTextureHolo(textureHoloMask_);
			}
			var query = new MU3PrintQueue.MU3Query();
			query.printQuery_ = printQuery;
			printQueue_.push(query);
		}
		/// <summary>
		/// Parses the copy count; anything not a positive integer, such as empty text, "abc" or
		/// "0", returns to Proc with nothing queued. Otherwise the UI is locked and the first copy
		/// is queued.
		/// </summary>
		void Print_Init()
		{
			printRequestCount_ = 0;
			if (!int.TryParse(inputPrintCount_.text, out printRequestCount_) || printRequestCount_ <= 0)
			{
				mode_.set(State.Proc);
				return;
			}

			printedCount_ = 0;
			textPrintedCount_.text = string.Format("{0} /", printedCount_);
			enableUI(false);

			pushQuery();
		}

		/// <summary>
		/// Waits until the queue reports all jobs done, then counts one copy and queues the next.
		/// With a count of 3 the label goes 1 /, 2 /, 3 / and the third completion returns to Proc.
		/// </summary>
		void Print_Proc()
		{
			if (printQueue_.IsPrintAllEnd)
			{
				printQueue_.clear();
				++printedCount_;
				textPrintedCount_.text = string.Format("{0} /", printedCount_);
				if (printRequestCount_ <= printedCount_)
				{
					mode_.set(State.Proc);
					return;
				}
				pushQuery();
			}
		}

		/// <summary>
		/// Drops the rendered pixels and unlocks the UI locked in Print_Init.
		/// </summary>
		void Print_Term()
		{
			printImage_ = null;
			enableUI(true);
		}

		/// <summary>
		/// Next card ID to try and last ID to include, both inclusive; rangeHolo_ picks holo or
		/// normal rendering for the whole range.
		/// </summary>
		private int rangeCurrent_ = 0;
		private int rangeEnd_ = 0;
		private bool rangeHolo_ = false;
		/// <summary>
		/// The capacity of 6 is also the log limit: addRangePrintLog drops the oldest line once
		/// Count reaches Capacity.
		/// </summary>
		List<string> rangeLogs_ = new List<string>(6);

		/// <summary>
		/// Clears the range log and checks that both typed IDs name existing cards; IDs between
		/// them may be missing and are skipped later. Empty or non-numeric inputs become -1 through
		/// convert and go to getCard as such.
		/// </summary>
		void InitRange_Init()
		{
			textRangeLog_.text = string.Empty;
			rangeLogs_.Clear();

			int begin = convert(inputRangeBegin_.text);
			var card = mu3DataManager_.getCard(begin);
			if (card == null)
			{
				mode_.set(State.Proc);
				return;
			}
			int end = convert(inputRangeEnd_.text);
			card = mu3DataManager_.getCard(end);
			if (card == null)
			{
				mode_.set(State.Proc);
				return;
			}

			rangeCurrent_ = begin;
			rangeEnd_ = end;

			mode_.set(State.PrintRange);
		}

		/// <summary>
		/// Appends one formatted line and redraws the whole log. Removing before adding keeps Count
		/// at most 6, so Capacity never grows and the limit holds; a seventh line pushes out the
		/// first.
		/// </summary>
		void addRangePrintLog(string format, params object[] args)
		{
			if (rangeLogs_.Capacity <= rangeLogs_.Count)
			{
				rangeLogs_.RemoveAt(0);
			}
			rangeLogs_.Add(string.Format(format, args));
			stringBuilder_.Length = 0;
			for (int i = 0; i < rangeLogs_.Count; ++i)
			{
				stringBuilder_.AppendLine(rangeLogs_[i]);
			}
			textRangeLog_.text = stringBuilder_.ToString();
		}

		/// <summary>
		/// Resumes the range walk from rangeCurrent_: IDs with no card or character are skipped,
		/// the first printable one is loaded and rendered, and the method returns. The render
		/// callback queues the job and moves to PrintRangeProc, which comes back here when printing
		/// ends. For 10 to 12 with no card 11, it prints 10, skips 11, prints 12, then finds 13
		/// past the end and goes to Proc.
		/// </summary>
		void PrintRange_Init()
		{
			if (rangeEnd_ < rangeCurrent_)
			{
				mode_.set(State.Proc);
				enableUI(true);
				return;
			}

			for (; rangeCurrent_ <= rangeEnd_; ++rangeCurrent_)
			{
				var card = mu3DataManager_.getCard(rangeCurrent_);
				if (card == null)
				{
					continue;
				}
				var chara = mu3DataManager_.getChara(card.CharaID.GetID());
				if (chara == null)
				{
					continue;
				}

				setSelectedCardData(card, chara, string.Empty);
				addRangePrintLog("プリント開始: {0:00000}", card.GetID());
				// Advanced here because return leaves the loop before its own increment; without
				// it the same card would print on every pass.
				++rangeCurrent_;

				enableUI(false);

				// For holo, the old mask is destroyed so onFinishRenderHoloMask builds a new
				// texture from this card's mask before the holo image is rendered.
				if (rangeHolo_)
				{
					destroy(ref textureHoloMask_);
					renderHoloMask(cardDataHolo_, onFinishRnageRenderHoloMask);
				}
				else
				{
					render(cardData_, onFinishRangeRender);
				}

				return;
			}

			{
				enableUI(true);
				mode_.set(State.Proc);
			}
		}

		/// <summary>
		/// Once the queued job finishes, the queue is cleared and control returns to PrintRange for
		/// the next ID.
		/// </summary>
		void PrintRangeProc_Proc()
		{
			if (printQueue_.IsPrintAllEnd)
			{
				printQueue_.clear();
				mode_.set(State.PrintRange);
			}
		}

		/// <summary>
		/// Second step of a holo range print: stores the fresh mask, then renders the holo card
		/// whose callback queues the print.
		/// </summary>
		void onFinishRnageRenderHoloMask(int width, int height, bool isSign, Color32[] holoMask)
		{
			enableUI(true);

			onFinishRenderHoloMask(width, height, isSign, holoMask);
			render(cardDataHolo_, onFinishRangeRenderHolo);
		}

		/// <summary>
		/// Queues a holo job from the rendered image and the mask stored in the previous step.
		/// </summary>
		void onFinishRangeRenderHolo(int width, int height, bool isSign, Color32[] image)
		{
			enableUI(true);

			var printQuery = new PrintLib.PrintQuery(true, !printerInitialized_);
			printQuery.copyTexture(image);
			printQuery.copyTextureHolo(textureHoloMask_);
			var query = new MU3PrintQueue.MU3Query();
			query.printQuery_ = printQuery;
			printQueue_.push(query);
			mode_.set(State.PrintRangeProc);
		}

		/// <summary>
		/// Queues a normal job for the rendered range card.
		/// </summary>
		void onFinishRangeRender(int width, int height, bool isSign, Color32[] image)
		{
			enableUI(true);

			var printQuery = new PrintLib.PrintQuery(false, !printerInitialized_);
			printQuery.copyTexture(image);
			var query = new MU3PrintQueue.MU3Query();
			query.printQuery_ = printQuery;
			printQueue_.push(query);
			mode_.set(State.PrintRangeProc);
		}

		/// <summary>
		/// Position returned by guiExcelWindow_.getNext and fed back on the next call to continue
		/// the list; the code treats a negative value as the end.
		/// </summary>
		private int countExcel_ = 0;
		/// <summary>
		/// Set by the save-picture button. It chooses the save path in InitExcel_Init and
		/// onFinishRenderSave, and is cleared only when the Excel save list ends.
		/// </summary>
		bool onClickedSavePicture = false;
		/// <summary>
		/// Resets progress, locks the UI and branches to printing or saving the Excel list.
		/// </summary>
		void InitExcel_Init()
		{
			countExcel_ = 0;
			textExcelPrintCount_.text = string.Format("0/{0}", guiExcelWindow_.Total);
			enableUI(false);

			var nextState = (onClickedSavePicture) ? State.SavePictureExcel : State.PrintExcel;
			mode_.set(nextState);
		}

		/// <summary>
		/// Fetches the next Excel entry with its holo flag and serial text, loads it into the views
		/// and renders it; the serial text takes precedence over inputText_ in setSelectedCardData.
		/// The render callbacks queue the job and move to PrintExcelProc, which returns here for
		/// the next entry.
		/// </summary>
		void PrintExcel_Init()
		{
			CardData card;
			bool holo;
			string serialId;

			// 次のカードを取得
			countExcel_ = guiExcelWindow_.getNext(out card, out holo, out serialId, countExcel_);
			if (countExcel_ < 0)
			{
				enableUI(true);
				mode_.set(State.Proc);
				return;
			}
			var chara = mu3DataManager_.getChara(card.CharaID.GetID());

			setSelectedCardData(card, chara, serialId);
			addRangePrintLog("プリント開始: {0:00000}", card.GetID());

			// As in range printing, the mask is destroyed so it is rebuilt for this card before
			// the holo render.
			if (holo)
			{
				destroy(ref textureHoloMask_);
				renderHoloMask(cardDataHolo_, onFinishExcelRenderHoloMask);
			}
			else
			{
				render(cardData_, onFinishExcelRender);
			}
		}

		/// <summary>
		/// Stores the new mask, then renders the holo image whose callback queues the Excel print.
		/// </summary>
		void onFinishExcelRenderHoloMask(int width, int height, bool isSign, Color32[] holoMask)
		{
			onFinishRenderHoloMask(width, height, isSign, holoMask);
			render(cardDataHolo_, onFinishExcelRenderHolo);
		}

		/// <summary>
		/// Queues a holo job with the mask from the previous step and waits in PrintExcelProc.
		/// </summary>
		void onFinishExcelRenderHolo(int width, int height, bool isSign, Color32[] image)
		{
			var printQuery = new PrintLib.PrintQuery(true, !printerInitialized_);
			printQuery.copyTexture(image);
			printQuery.copyTextureHolo(textureHoloMask_);
			var query = new MU3PrintQueue.MU3Query();
			query.printQuery_ = printQuery;
			printQueue_.push(query);
			mode_.set(State.PrintExcelProc);
		}

		/// <summary>
		/// Queues a normal job and waits in PrintExcelProc.
		/// </summary>
		void onFinishExcelRender(int width, int height, bool isSign, Color32[] image)
		{
			var printQuery = new PrintLib.PrintQuery(false, !printerInitialized_);
			printQuery.copyTexture(image);
			var query = new MU3PrintQueue.MU3Query();
			query.printQuery_ = printQuery;
			printQueue_.push(query);
			mode_.set(State.PrintExcelProc);
		}

		/// <summary>
		/// Updates progress from countExcel_ after each finished job, then fetches the next entry.
		/// </summary>
		void PrintExcelProc_Proc()
		{
			if (printQueue_.IsPrintAllEnd)
			{
				printQueue_.clear();
				textExcelPrintCount_.text = string.Format("{0}/{1}", countExcel_, guiExcelWindow_.Total);
				mode_.set(State.PrintExcel);
			}
		}

		/// <summary>
		/// Same walk as PrintExcel_Init but saves a PNG per entry. onClickButtonSave renders the
		/// card, and onFinishRenderSave, seeing onClickedSavePicture set, moves to
		/// SavePictureExcelProc, which comes back here.
		/// </summary>
		void SavePictureExcel_Init()
		{
			CardData card;
			bool holo;
			string serialId;

			countExcel_ = guiExcelWindow_.getNext(out card, out holo, out serialId, countExcel_);
			if (countExcel_ < 0)
			{
				// Clearing the flag here makes later single saves stop at Save instead of stepping
				// the Excel states.
				onClickedSavePicture = false;
				enableUI(true);

				mode_.set(State.Proc);
				return;
			}
			var chara = mu3DataManager_.getChara(card.CharaID.GetID());

			setSelectedCardData(card, chara, serialId);
			addRangePrintLog("画像保存開始: {0:00000}", card.GetID());
			onClickButtonSave();
		}

		/// <summary>
		/// The flag stays set for the whole list, so this advances on the first frame in this
		/// state.
		/// </summary>
		void SavePictureExcelProc_Proc()
		{
			if (onClickedSavePicture)
			{
				textExcelPrintCount_.text = string.Format("{0}/{1}", countExcel_, guiExcelWindow_.Total);
				mode_.set(State.SavePictureExcel);
			}
		}

		/// <summary>
		/// Error is set only when loading fails; it passes straight to Proc without initProc, so no
		/// UI handlers are registered.
		/// </summary>
		void Error_Init()
		{
			mode_.set(State.Proc);
		}

		/// <summary>
		/// Destroys the texture immediately and nulls the caller's field through ref, so later null
		/// checks, such as the one in onFinishRenderHoloMask, rebuild it.
		/// </summary>
		void destroy(ref Texture2D texture)
		{
			if (null != texture)
			{
				UnityEngine.Object.DestroyImmediate(texture);
				texture = null;
			}
		}

		/// <summary>
		/// Copies a card, its character and the current UI options into selectedCardData_ and
		/// redraws both views, making them active. It does not change selectedCard_, so navigating
		/// callers update that themselves.
		/// </summary>
		void setSelectedCardData(CardData card, CharaData chara, string text)
		{
			selectedCardData_.data_ = card;
			selectedCardData_.charaData_ = chara;
			selectedCardData_.rarity_ = card.Rarity;
			selectedCardData_.attribute_ = card.Attribute;
			selectedCardData_.locationTest_ = false;

			// Setting the slider can call onValueChangedOwnCount, which updates ownCount_ only
			// when the rounded value differs from it.
			sliderOwnCount_.value = 1.0f;

			// 覚醒
			switch (dropdownAwaken_.value)
			{
				// Dropdown index 0 hides awakening, 1 and 2 pick levels, and any other index is
				// treated as 2.
				case 0:
					selectedCardData_.awaken_ = UI_CMN_CardData_00.Awaken.None;
					break;
				case 1:
					selectedCardData_.awaken_ = UI_CMN_CardData_00.Awaken.Level0;
					break;
				case 2:
				default:
					selectedCardData_.awaken_ = UI_CMN_CardData_00.Awaken.Level1;
					break;
			}

			// 要素 非表示設定
			selectedCardData_.hideAttrRarity_ = !toggleAttrRarity_.isOn;
			selectedCardData_.hideAttackLimit_ = !toggleAttackLimit_.isOn;
			selectedCardData_.hideSkill_ = !toggleSkill_.isOn;
			selectedCardData_.hideGrade_ = !toggleGrade_.isOn;
			selectedCardData_.hideFrame_ = !toggleFrame_.isOn;
			selectedCardData_.hideName_ = !toggleName_.isOn;
			// Awakening has no toggle; dropdown index 0 is what hides it.
			selectedCardData_.hideAwaken_ = (dropdownAwaken_.value == 0) ? true : false;
			selectedCardData_.hideUserName_ = !toggleUserName_.isOn;
			selectedCardData_.hideQRCode_ = !toggleQRCode_.isOn;

			// 署名
			selectedCardData_.userName_ = string.Format("{0:00000}", selectedCardData_.data_.GetID());
			// Serial text precedence: the caller's text (Excel rows), then inputText_, then the
			// current local time to the minute, a space and the padded ID. Card 42 gives userName_
			// 00042 and, with no text, a serial ending in 00042.
			if (!string.IsNullOrEmpty(text))
			{
				selectedCardData_.serialId_ = text;
			}
			else if (!string.IsNullOrEmpty(inputText_.text))
			{
				selectedCardData_.serialId_ = inputText_.text;
			}
			else
			{
				selectedCardData_.serialId_ = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm ") + selectedCardData_.userName_;
			}

			// カード
			cardData_.set(selectedCardData_);
			// Activating the views matters: the print and save buttons test activeSelf to decide
			// whether a card is loaded.
			cardData_.gameObject.SetActive(true);
			cardDataHolo_.set(selectedCardData_, true);
			cardDataHolo_.gameObject.SetActive(true);
			textCardID_.text = string.Format("Card ID: {0:00000}", selectedCardData_.data_.GetID());
		}

		/// <summary>
		/// Locks the main UI while the list window is open; onEndCardList unlocks it. The list is
		/// built once and reused.
		/// </summary>
		void onClickCardList()
		{
			enableUI(false);
			if (cardList_ == null)
			{
				cardList_ = MU3CardList.create(mu3DataManager_);
			}
			guiWindow_.enabled = true;
			guiWindow_.initialize(cardList_, onEndCardList);
		}

		/// <summary>
		/// Toggles the character window; when opening, it is filled only if a card list exists and
		/// a card is selected, using the last filtered list when there is one.
		/// </summary>
		void onClickCharacter()
		{
			guiCharacterWindow_.Enable = !guiCharacterWindow_.Enable;
			if (guiCharacterWindow_.Enable)
			{
				if (cardList_ != null)
				{
					if (selectedCard_.cardData_ != null)
					{
						var cards = (filteredCards_ != null) ? filteredCards_ : cardList_.Cards;
						guiCharacterWindow_.initialize(cards.IndexOf(selectedCard_), cards, onSelectedCharacterList);
					}
				}
			}
		}

		/// <summary>
		/// Steps backward through filteredCards_, wrapping from the first card to the last; the
		/// full list stands in when nothing was filtered. If the current card is not in the list,
		/// IndexOf gives -1, which becomes -2 and also wraps to the last card.
		/// </summary>
		void onClickCharacterPrev()
		{
			if (selectedCard_.cardData_ == null || selectedCard_.charaData_ == null)
			{
				return;
			}
			if (cardList_ == null)
			{
				cardList_ = MU3CardList.create(mu3DataManager_);
			}
			if (filteredCards_ == null)
			{
				filteredCards_ = cardList_.Cards;
			}
			var cards = filteredCards_;
			var index = cards.IndexOf(selectedCard_);

			--index;
			if (index < 0)
			{
				index = cards.Count - 1;
			}
			selectedCard_ = cards[index];
			if (selectedCard_.cardData_ != null)
			{
				setSelectedCardData(selectedCard_.cardData_, selectedCard_.charaData_, string.Empty);
				updateHoloMask();
				if (guiCharacterWindow_.Enable)
				{
					guiCharacterWindow_.set(index);
				}
			}
			else
			{
				cardData_.gameObject.SetActive(false);
				cardDataHolo_.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Mirror of onClickCharacterPrev: a card not in the list (-1) becomes 0, so Next starts at
		/// the first entry, and stepping past the last entry wraps to 0.
		/// </summary>
		void onClickCharacterNext()
		{
			if (selectedCard_.cardData_ == null || selectedCard_.charaData_ == null)
			{
				return;
			}
			if (cardList_ == null)
			{
				cardList_ = MU3CardList.create(mu3DataManager_);
			}
			if (filteredCards_ == null)
			{
				filteredCards_ = cardList_.Cards;
			}
			var cards = filteredCards_;
			var index = cards.IndexOf(selectedCard_);

			++index;
			if (index >= cards.Count)
			{
				index = 0;
			}
			selectedCard_ = cards[index];
			if (selectedCard_.cardData_ != null)
			{
				setSelectedCardData(selectedCard_.cardData_, selectedCard_.charaData_, string.Empty);
				updateHoloMask();
				if (guiCharacterWindow_.Enable)
				{
					guiCharacterWindow_.set(index);
				}
			}
			else
			{
				cardData_.gameObject.SetActive(false);
				cardDataHolo_.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Moves by value through all card IDs in ascending order, ignoring any filter and without
		/// wrapping. With IDs 5, 8, 12 and current 8, +1 selects 12; from 12, +1 gives index 3,
		/// which equals Count, so nothing changes.
		/// </summary>
		void onClickAddSelectCardID(int value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}
			var card = selectedCard_.cardData_;

			// The ID list is rebuilt and sorted on every step, so the order of cardList_.Cards
			// does not affect stepping.
			var cardIDList = cardList_.Cards.Select(x => x.cardData_.GetID()).ToList();
			cardIDList.Sort(); // ID昇順のためにソートを入れる

			var index = cardIDList.IndexOf(card.GetID());

			var searchIndex = index + value;

			if (searchIndex < 0)
			{
				return;
			}
			if (cardIDList.Count <= searchIndex)
			{
				return;
			}

			var cardID = cardIDList[searchIndex];

			CardData nextCard = mu3DataManager_.getCard(cardID);
			if (nextCard == null)
			{
				return;
			}
			var nextChara = mu3DataManager_.getChara(nextCard.CharaID.GetID());
			if (nextChara == null)
			{
				return;
			}

			selectedCard_.cardData_ = nextCard;
			selectedCard_.charaData_ = nextChara;
			setSelectedCardData(nextCard, nextChara, string.Empty);
			updateHoloMask();

			// With the character window open, the filter is narrowed to the new card's character
			// so the window lists that character's cards.
			if (guiCharacterWindow_.Enable)
			{
				filteredCards_ = cardList_.Cards.Where((x) => x.charaData_ == nextChara).ToList();
				guiCharacterWindow_.initialize(filteredCards_.IndexOf(selectedCard_), filteredCards_, onSelectedCharacterList);
			}
		}

		/// <summary>
		/// Shows the current mask in the full preview; enableUI(false) closes it again.
		/// </summary>
		void onClickImageHoloMask()
		{
			imageHoloMaskPreview_.texture = textureHoloMask_;
			canvasHoloMaskPreview_.gameObject.SetActive(true);
		}

		void onClickHoloMaskPreview()
		{
			imageHoloMaskPreview_.texture = null;
			canvasHoloMaskPreview_.gameObject.SetActive(false);
		}

		/// <summary>
		/// Re-renders the holo mask for cardDataHolo_; the UI stays locked until
		/// onFinishRenderHoloMask runs.
		/// </summary>
		void updateHoloMask()
		{
			renderHoloMask(cardDataHolo_, onFinishRenderHoloMask);
		}

		/// <summary>
		/// Creates the mask texture at the first rendered size and reuses it afterwards, uploads
		/// the pixels without mipmaps and hands the texture to the holo view. Point filtering keeps
		/// mask pixels sharp when scaled.
		/// </summary>
		void onFinishRenderHoloMask(int width, int height, bool isSign, Color32[] holoMask)
		{
			enableUI(true);
			if (null == textureHoloMask_)
			{
				textureHoloMask_ = new Texture2D(width, height, TextureFormat.RGBA32, false, false);
				textureHoloMask_.filterMode = FilterMode.Point;
			}
			textureHoloMask_.SetPixels32(holoMask);
			textureHoloMask_.Apply(false, false);

			imageHoloMask_.texture = textureHoloMask_;

			cardDataHolo_.setHoloMask(textureHoloMask_);
		}

		/// <summary>
		/// Disables the toggle components, not their objects, so value handlers still record the
		/// flag but skip redrawing; AllOn and AllOff use this to redraw once instead of once per
		/// toggle.
		/// </summary>
		void setCustomToggles(bool enable)
		{
			toggleAttrRarity_.enabled = enable;
			toggleAttackLimit_.enabled = enable;
			toggleSkill_.enabled = enable;
			toggleGrade_.enabled = enable;
			toggleFrame_.enabled = enable;
			toggleName_.enabled = enable;
			toggleUserName_.enabled = enable;
			toggleQRCode_.enabled = enable;
			toggleCardNo_.enabled = enable;
		}

		/// <summary>
		/// Clears every hide flag, turns all toggles on and picks awaken index 2, then redraws
		/// once. The dropdown is not among the disabled toggles, so its change can also redraw
		/// through onValueChangedAwaken.
		/// </summary>
		void onClickAllOn()
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			setCustomToggles(false);
			selectedCardData_.hideAttrRarity_ = false;
			selectedCardData_.hideAttackLimit_ = false;
			selectedCardData_.hideSkill_ = false;
			selectedCardData_.hideGrade_ = false;
			selectedCardData_.hideFrame_ = false;
			selectedCardData_.hideName_ = false;
			selectedCardData_.hideAwaken_ = false;
			selectedCardData_.hideUserName_ = false;
			selectedCardData_.hideQRCode_ = false;
			selectedCardData_.hideCardNo_ = false;

			toggleAttrRarity_.isOn = true;
			toggleAttackLimit_.isOn = true;
			toggleSkill_.isOn = true;
			toggleGrade_.isOn = true;
			toggleFrame_.isOn = true;
			toggleName_.isOn = true;
			toggleUserName_.isOn = true;
			toggleQRCode_.isOn = true;
			toggleCardNo_.isOn = true;
			dropdownAwaken_.value = 2;
			setCustomToggles(true);
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
			updateHoloMask();
		}

		/// <summary>
		/// Mirror of onClickAllOn: sets every hide flag, turns all toggles off and picks awaken
		/// index 0 before one redraw.
		/// </summary>
		void onClickAllOff()
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			setCustomToggles(false);
			selectedCardData_.hideAttrRarity_ = true;
			selectedCardData_.hideAttackLimit_ = true;
			selectedCardData_.hideSkill_ = true;
			selectedCardData_.hideGrade_ = true;
			selectedCardData_.hideFrame_ = true;
			selectedCardData_.hideName_ = true;
			selectedCardData_.hideAwaken_ = true;
			selectedCardData_.hideUserName_ = true;
			selectedCardData_.hideQRCode_ = true;
			selectedCardData_.hideCardNo_ = true;
			toggleAttrRarity_.isOn = false;
			toggleAttackLimit_.isOn = false;
			toggleSkill_.isOn = false;
			toggleGrade_.isOn = false;
			toggleFrame_.isOn = false;
			toggleName_.isOn = false;
			toggleUserName_.isOn = false;
			toggleQRCode_.isOn = false;
			toggleCardNo_.isOn = false;
			dropdownAwaken_.value = 0;
			setCustomToggles(true);
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
			updateHoloMask();
		}

		/// <summary>
		/// Each toggle handler stores the inverted value as a hide flag, then redraws both views
		/// and the holo mask unless the toggle is disabled for a batch update.
		/// </summary>
		void onValueChangedAttrRarity(bool value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			selectedCardData_.hideAttrRarity_ = !value;
			if (!toggleAttrRarity_.enabled)
			{
				return;
			}
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
			updateHoloMask();
		}

		void onValueChangedAttackLimit(bool value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			selectedCardData_.hideAttackLimit_ = !value;
			if (!toggleAttackLimit_.enabled)
			{
				return;
			}
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
			updateHoloMask();
		}

		void onValueChangedSkill(bool value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			selectedCardData_.hideSkill_ = !value;
			if (!toggleSkill_.enabled)
			{
				return;
			}
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
			updateHoloMask();
		}

		/// <summary>
		/// For digital cards the grade toggle also drives degitalOnly_, set to the toggle value
		/// itself.
		/// </summary>
		void onValueChangedGrade(bool value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			selectedCardData_.hideGrade_ = !value;

			// デジタルカードの場合はHP部分を非表示にする
			if (selectedCard_.cardData_.IsDigital)
			{
				selectedCardData_.degitalOnly_ = value;
			}

			if (!toggleGrade_.enabled)
			{
				return;
			}
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
			updateHoloMask();
		}

		/// <summary>
		/// Frame changes redraw both views but do not re-render the holo mask.
		/// </summary>
		void onValueChangedFrame(bool value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			selectedCardData_.hideFrame_ = !(value);
			if (!toggleFrame_.enabled)
			{
				return;
			}
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
		}

		void onValueChangedName(bool value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			selectedCardData_.hideName_ = !value;
			if (!toggleName_.enabled)
			{
				return;
			}
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
			updateHoloMask();
		}

		void onValueChangedUserName(bool value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			selectedCardData_.hideUserName_ = !value;
			if (!toggleUserName_.enabled)
			{
				return;
			}
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
			updateHoloMask();
		}

		void onValueChangedQRCode(bool value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			selectedCardData_.hideQRCode_ = !value;
			if (!toggleQRCode_.enabled)
			{
				return;
			}
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
			updateHoloMask();
		}

		void onValueChangedCardNo(bool value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			selectedCardData_.hideCardNo_ = !value;
			if (!toggleCardNo_.enabled)
			{
				return;
			}
			cardData_.set(selectedCardData_);
			cardDataHolo_.set(selectedCardData_, true);
		}

		/// <summary>
		/// The index is cast straight to the Awaken value; indices outside 0 to 2 are ignored.
		/// </summary>
		void onValueChangedAwaken(int index)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			switch (index)
			{
				case 0:
				case 1:
				case 2:
					selectedCardData_.awaken_ = (UI_CMN_CardData_00.Awaken)index;
					cardData_.set(selectedCardData_);
					cardDataHolo_.set(selectedCardData_, true);
					updateHoloMask();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Rounds the slider and clamps it by rarity: N cards allow 0 to 11, others 0 to 5, so 7.4
		/// on a non-N card becomes 5. Only the normal view is redrawn, and only when the clamped
		/// count changes.
		/// </summary>
		void onValueChangedOwnCount(float value)
		{
			if (selectedCard_.cardData_ == null)
			{
				return;
			}

			var ownCount = Mathf.RoundToInt(value);
			switch (selectedCard_.cardData_.Rarity)
			{
				case RarityType.N:
					ownCount = Mathf.Clamp(ownCount, 0, 11);
					break;
				default:
					ownCount = Mathf.Clamp(ownCount, 0, 5);
					break;
			}
			if (ownCount != selectedCardData_.ownCount_)
			{
				sliderOwnCount_.GetComponentInChildren<Text>().text = string.Format("限界突破{0}", ownCount);
				selectedCardData_.ownCount_ = ownCount;
				cardData_.set(selectedCardData_);
			}
		}


		void onValueChangedCardNoBase(bool value)
		{
		}

		void onValueChangedSSRBase(bool value)
		{
		}

		/// <summary>
		/// Hides both views, rebuilds the card list and selects its first card if any, then frees
		/// asset bundles and unused assets. With an empty list the views stay hidden and
		/// selectedCard_ stays default, so selection-based handlers return early.
		/// </summary>
		void reload()
		{
			cardData_.gameObject.SetActive(false);
			cardDataHolo_.gameObject.SetActive(false);

			selectedCard_ = default(MU3CardList.Card);
			cardList_ = MU3CardList.create(mu3DataManager_);
			if (0 < cardList_.Cards.Count)
			{
				selectedCard_ = cardList_.Cards[0];
				setSelectedCardData(selectedCard_.cardData_, selectedCard_.charaData_, string.Empty);
				updateHoloMask();
			}

			AssetBundleDB.getInstance(AssetBundleDB.Title.MU3).forceUnloadAll();
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Refuses to start unless the printer is ready, a card is shown and the queue accepts
		/// work, logging why otherwise. The render callback stores the image and enters Print.
		/// </summary>
		void onClickButtonPrint()
		{
			if (!printerInitialized_)
			{
				print("Not initialized");
				return;
			}
			if (!cardData_.gameObject.activeSelf)
			{
				print("No card data");
				return;
			}
			if (!printQueue_.Acceptable)
			{
				print("Not acceptable");
				return;
			}
			print("Render card data");
			render(cardData_, onFinishRender);
		}

		/// <summary>
		/// Range printing starts only from the idle Proc state, so it cannot begin while a print or
		/// another range is running.
		/// </summary>
		void onClickButtonRangePrint()
		{
			if (mode_.get() != (int)State.Proc)
			{
				return;
			}
			rangeHolo_ = false;
			mode_.set(State.InitRange);
		}

		void onClickButtonRangePrintHolo()
		{
			if (mode_.get() != (int)State.Proc)
			{
				return;
			}
			rangeHolo_ = true;
			mode_.set(State.InitRange);
		}

		/// <summary>
		/// Save buttons need an active view and a selected card; the render result goes to Save,
		/// and trimming follows toggleTrim_.
		/// </summary>
		void onClickButtonSave()
		{
			if (!cardData_.gameObject.activeSelf)
			{
				return;
			}
			if (selectedCard_.cardData_ == null)
			{
				return;
			}
			renderTexture(cardData_, onFinishRenderSave);
		}

		void onClickButtonSaveHolo()
		{
			if (!cardData_.gameObject.activeSelf)
			{
				return;
			}
			if (selectedCard_.cardData_ == null)
			{
				return;
			}
			renderHoloTexture(cardDataHolo_, onFinishRenderSaveHolo);
		}

		void onClickButtonSaveHoloMask()
		{
			if (!cardData_.gameObject.activeSelf)
			{
				return;
			}
			if (selectedCard_.cardData_ == null)
			{
				return;
			}
			renderHoloMaskTexture(cardDataHolo_, onFinishRenderSaveHoloMask);
		}

		/// <summary>
		/// Keeps the pixels for every copy of this print; the Print state queues them.
		/// </summary>
		void onFinishRender(int width, int height, bool isSign, Color32[] image)
		{
			print("On finish render");
			printHolo_ = false;
			printImage_ = image;
			mode_.set(State.Print);
		}

		/// <summary>
		/// Forces full alpha on the texture before PNG encoding and writes it under exportImages
		/// relative to the working directory. Any exception while writing is caught and discarded,
		/// so failures are not reported.
		/// </summary>
		void Save(int width, int height, Texture2D image)
		{
			enableUI(true);

			// The name is the card ID plus time to the minute, for example 123_202401011530.png. A
			// later save of the same card within that minute gets a numbered suffix instead.
			var fileName = selectedCardData_.data_.GetID() + "_" + System.DateTime.Now.ToString("yyyyMMddHHmm") + ".png";

			UI_CMN_CardData_00.fillAlpha(image, 1f);

			byte[] bin = image.EncodeToPNG();

			try
			{
				if (!Directory.Exists("exportImages"))
				{
					Directory.CreateDirectory("exportImages");
				}

				var path = "exportImages/" + fileName;
				// Suffixes go before .png and count from 1, so the second save in a minute becomes
				// name_1.png and the third name_2.png.
				for (int n = 1; File.Exists(path); ++n)
				{
					path = "exportImages/" + Path.GetFileNameWithoutExtension(fileName) + "_" + n + ".png";
				}
				File.WriteAllBytes(path, bin);     // ゲーム画像書き出し.
			}
			catch
			{
			}
		}

		/// <summary>
		/// In Excel save mode this advances the list; a plain save stops after writing.
		/// </summary>
		void onFinishRenderSave(int width, int height, Texture2D image)
		{
			Save(width, height, image);

			if (onClickedSavePicture)
			{
				mode_.set(State.SavePictureExcelProc);
				return;
			}
		}

		void onFinishRenderSaveHolo(int width, int height, Texture2D image)
		{
			Save(width, height, image);
		}

		void onFinishRenderSaveHoloMask(int width, int height, Texture2D image)
		{
			Save(width, height, image);
		}

		/// <summary>
		/// Same checks as onClickButtonPrint, on the holo view. With no mask yet it renders one
		/// first; otherwise the existing mask is reused as is. These calls go to cardRenderer_
		/// directly, so the UI is not locked the way the render helpers lock it.
		/// </summary>
		void onClickButtonPrintHolo()
		{
			if (!printerInitialized_)
			{
				print("Not initialized");
				return;
			}
			if (!cardDataHolo_.gameObject.activeSelf)
			{
				print("No card data");
				return;
			}
			if (!printQueue_.Acceptable)
			{
				print("Not acceptable");
				return;
			}
			print("Render card data");
			if (null == textureHoloMask_)
			{
				cardRenderer_.renderHoloMask(cardDataHolo_, onFinishPrintRenderHoloMask);
			}
			else
			{
				cardRenderer_.render(cardDataHolo_, onFinishRenderHolo);
			}
		}

		/// <summary>
		/// Stores the first mask, then renders the holo image for printing.
		/// </summary>
		void onFinishPrintRenderHoloMask(int width, int height, bool isSign, Color32[] holoMask)
		{
			enableUI(true);
			onFinishRenderHoloMask(width, height, isSign, holoMask);
			cardRenderer_.render(cardDataHolo_, onFinishRenderHolo);
		}

		/// <summary>
		/// Marks the job as holo so pushQuery attaches the mask to every copy.
		/// </summary>
		void onFinishRenderHolo(int width, int height, bool isSign, Color32[] image)
		{
			print("On finish render holo");
			printHolo_ = true;
			printImage_ = image;
			mode_.set(State.Print);
		}

		void onValueChangedToggleHoloEffect(bool value)
		{
			cardDataHolo_.HoloEffect = value;
		}

		/// <summary>
		/// Selects the card whose ID is typed, if it and its character exist; invalid text or
		/// unknown IDs leave the selection unchanged.
		/// </summary>
		void onClickSearchCardID()
		{
			int searchCardID;
			if (!int.TryParse(inputCardID_.text, out searchCardID))
			{
				return;
			}
			CardData card = mu3DataManager_.getCard(searchCardID);
			if (card == null)
			{
				return;
			}
			CharaData chara = mu3DataManager_.getChara(card.CharaID.GetID());
			if (chara == null)
			{
				return;
			}
			selectedCard_.cardData_ = card;
			selectedCard_.charaData_ = chara;
			setSelectedCardData(card, chara, string.Empty);
			updateHoloMask();
		}

		/// <summary>
		/// Returning '\0' makes the InputField drop the character. char.IsNumber also passes
		/// non-ASCII numerals, which int.TryParse in convert then rejects, giving -1.
		/// </summary>
		char onValidateFigure(string text, int charIndex, char addedChar)
		{
			return char.IsNumber(addedChar) ? addedChar : '\0';
		}

		/// <summary>
		/// Returns -1 for empty or unparsable text, including digit strings too large for int;
		/// callers treat any negative as invalid.
		/// </summary>
		int convert(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return -1;
			}
			int result = 0;
			if (int.TryParse(text, out result))
			{
				return result;
			}
			return -1;
		}

		/// <summary>
		/// Rebuilds the card with empty caller text so the edited inputText_ becomes the serial;
		/// when the field is empty the timestamp is used.
		/// </summary>
		void onValueChangedInputText(string text)
		{
			if (selectedCard_.cardData_ == null || selectedCard_.charaData_ == null)
			{
				return;
			}
			setSelectedCardData(selectedCard_.cardData_, selectedCard_.charaData_, string.Empty);
		}

		/// <summary>
		/// Count of IDs in the inclusive range: 100 to 104 shows 5枚. End before begin is not
		/// checked, so 10 to 8 shows -1枚.
		/// </summary>
		void setRangeNum(int begin, int end)
		{
			textRangeNumber_.text = string.Format("{0}枚", (end - begin) + 1);
		}

		/// <summary>
		/// Updates the count only when both fields hold valid numbers.
		/// </summary>
		void onValueChanedRangeBegin(string text)
		{
			int begin = convert(text);
			if (begin < 0)
			{
				return;
			}
			int end = convert(inputRangeEnd_.text);
			if (end < 0)
			{
				return;
			}
			setRangeNum(begin, end);
		}

		void onValueChangedRangeEnd(string text)
		{
			int begin = convert(inputRangeBegin_.text);
			if (begin < 0)
			{
				return;
			}
			int end = convert(text);
			if (end < 0)
			{
				return;
			}
			setRangeNum(begin, end);
		}

		/// <summary>
		/// Batch setters for the nine elements covered by PrintState; hideCardNo_ is not among
		/// them.
		/// </summary>
		void setCardElementHideAll()
		{
			selectedCardData_.hideAttrRarity_ = true;
			selectedCardData_.hideAttackLimit_ = true;
			selectedCardData_.hideSkill_ = true;
			selectedCardData_.hideGrade_ = true;
			selectedCardData_.hideFrame_ = true;
			selectedCardData_.hideName_ = true;
			selectedCardData_.hideAwaken_ = true;
			selectedCardData_.hideUserName_ = true;
			selectedCardData_.hideQRCode_ = true;
		}

		void setCardElementVisibleAll()
		{
			selectedCardData_.hideAttrRarity_ = false;
			selectedCardData_.hideAttackLimit_ = false;
			selectedCardData_.hideSkill_ = false;
			selectedCardData_.hideGrade_ = false;
			selectedCardData_.hideFrame_ = false;
			selectedCardData_.hideName_ = false;
			selectedCardData_.hideAwaken_ = false;
			selectedCardData_.hideUserName_ = false;
			selectedCardData_.hideQRCode_ = false;
		}

		/// <summary>
		/// Shows one element alone or all of them, on the normal view only and with Holo turned
		/// off.
		/// </summary>
		void setCardElementVisible(PrintState printState)
		{
			cardData_.Holo = false;
			if (printState == PrintState.All)
			{
				setCardElementVisibleAll();
				cardData_.set(selectedCardData_);
				return;
			}
			setCardElementHideAll();
			switch (printState)
			{
				case PrintState.Rarity:
					selectedCardData_.hideAttrRarity_ = false;
					break;
				case PrintState.AttackLimit:
					selectedCardData_.hideAttackLimit_ = false;
					break;
				case PrintState.Skill:
					selectedCardData_.hideSkill_ = false;
					break;
				case PrintState.Grade:
					selectedCardData_.hideGrade_ = false;
					break;
				case PrintState.Frame:
					selectedCardData_.hideFrame_ = false;
					break;
				case PrintState.Name:
					selectedCardData_.hideName_ = false;
					break;
				case PrintState.Awake:
					selectedCardData_.hideAwaken_ = false;
					break;
				case PrintState.Player:
					selectedCardData_.hideUserName_ = false;
					break;
				case PrintState.QR:
					selectedCardData_.hideQRCode_ = false;
					break;
				case PrintState.None:
				default:
					break;
			}
			cardData_.set(selectedCardData_);
		}

		/// <summary>
		/// Render helpers lock the UI before rendering; it stays locked until a callback or a later
		/// state calls enableUI(true).
		/// </summary>
		void render(UI_CMN_CardData_00 cardData, MU3CardRenderer.OnFinishRender onFinish)
		{
			enableUI(false);
			cardRenderer_.render(cardData, onFinish);
		}

		void renderHoloMask(UI_CMN_CardData_00 cardData, MU3CardRenderer.OnFinishRender onFinish)
		{
			enableUI(false);
			cardRenderer_.renderHoloMask(cardData, onFinish);
		}

		void renderTexture(UI_CMN_CardData_00 cardData, MU3CardRenderer.OnFinishRenderTexture onFinish)
		{
			enableUI(false);

			// Passes no holo mask; renderHoloTexture passes textureHoloMask_ instead.
			cardRenderer_.renderTexture(cardData, null, toggleTrim_.isOn, onFinish);
		}


		void renderHoloTexture(UI_CMN_CardData_00 cardData, MU3CardRenderer.OnFinishRenderTexture onFinish)
		{
			enableUI(false);
			cardRenderer_.renderTexture(cardData, textureHoloMask_, toggleTrim_.isOn, onFinish);
		}


		void renderHoloMaskTexture(UI_CMN_CardData_00 cardData, MU3CardRenderer.OnFinishRenderTexture onFinish)
		{
			enableUI(false);
			cardRenderer_.renderHoloMask(cardData, toggleTrim_.isOn, onFinish);
		}

		/// <summary>
		/// Locking shows inputMask_, closes the mask preview and turns wheel stepping off;
		/// unlocking hides the mask and turns stepping back on.
		/// </summary>
		void enableUI(bool enable)
		{
			inputMask_.SetActive(!enable);
			if (!enable)
			{
				onClickHoloMaskPreview();
			}
			EnableMouseWheelScroll = enable;
		}

		void onClickOpenExcel()
		{
			enableUI(false);
			guiExcelWindow_.enabled = true;
			guiExcelWindow_.initialize(mu3DataManager_, onEndExcelWindow);
		}

		/// <summary>
		/// Excel printing starts only when the window holds at least one entry.
		/// </summary>
		void onClickPrintExcel()
		{
			if (0 < guiExcelWindow_.Total)
			{
				mode_.set(State.InitExcel);
			}
		}

		void onClickSavePictureExcel()
		{
			if (0 < guiExcelWindow_.Total)
			{
				onClickedSavePicture = true;
				mode_.set(State.InitExcel);
			}
		}

		/// <summary>
		/// Appends one formatted line to a rolling log of at most 16 lines shown in logMessage_. It
		/// hides MonoBehaviour.print, so calls in this class do not reach the Unity console.
		/// </summary>
		void print(string format, params object[] args)
		{
			stringBuilder_.Length = 0;
			stringBuilder_.AppendFormat(format, args);
			if (16 <= lines_.Count)
			{
				lines_.RemoveAt(0);
			}
			lines_.Add(stringBuilder_.ToString());
			stringBuilder_.Length = 0;
			for (var i = 0; i < lines_.Count; ++i)
			{
				stringBuilder_.AppendLine(lines_[i]);
			}
			logMessage_.text = stringBuilder_.ToString();
		}

		// MU3CardListよりOKボタンが押された時に呼ばれる.
		void onEndCardList(int schoolId, int characterId, int cardId, List<MU3CardList.Card> filterdCards)
		{
			// Looks the card and character up by the returned IDs and adopts the window's filtered
			// list for prev/next stepping and the character window. An unknown card hides both
			// views.
			print("Chara Id: {0:00000}, Card Id: {1:00000}", characterId, cardId);
			selectedCard_.cardData_ = mu3DataManager_.getCard(cardId);
			selectedCard_.charaData_ = mu3DataManager_.getChara(characterId);
			if (selectedCard_.cardData_ != null)
			{
				setSelectedCardData(selectedCard_.cardData_, selectedCard_.charaData_, string.Empty);
				updateHoloMask();

				filteredCards_ = filterdCards;
				guiCharacterWindow_.initialize(filterdCards.IndexOf(selectedCard_), filteredCards_, onSelectedCharacterList);
			}
			else
			{
				cardData_.gameObject.SetActive(false);
				cardDataHolo_.gameObject.SetActive(false);
			}
			guiWindow_.enabled = false;

			enableUI(true);
		}

		/// <summary>
		/// Closes the Excel window, shows the new total and logs an estimated finish time of now
		/// plus PrintTime seconds; a PrintTime of 90 adds a minute and a half.
		/// </summary>
		void onEndExcelWindow()
		{
			guiExcelWindow_.enabled = false;
			enableUI(true);
			textExcelPrintCount_.text = string.Format("0/{0}", guiExcelWindow_.Total);
			string endTime = (System.DateTime.Now.AddSeconds(guiExcelWindow_.PrintTime)).ToLongTimeString();

			addRangePrintLog("印刷終了予想時刻：{0}", endTime);
		}

		// キャラクター選択リストよりコールバックを通して呼ばれる.
		void onSelectedCharacterList(MU3CardList.Card card)
		{
			// Adopts the card picked in the character window; a card without data hides both
			// views.
			selectedCard_ = card;
			if (selectedCard_.cardData_ != null)
			{
				setSelectedCardData(selectedCard_.cardData_, selectedCard_.charaData_, string.Empty);
				updateHoloMask();
			}
			else
			{
				cardData_.gameObject.SetActive(false);
				cardDataHolo_.gameObject.SetActive(false);
			}
		}

		// 別ウインドウ
		[SerializeField]
		MU3GUIWindow guiWindow_ = null;
		/// <summary>
		/// Built lazily by several handlers and rebuilt by reload. filteredCards_ is the list used
		/// for prev/next and stays null until a filter or step sets it.
		/// </summary>
		private MU3CardList cardList_;
		private List<MU3CardList.Card> filteredCards_;

		[SerializeField]
		MU3GUICharacterWindow guiCharacterWindow_ = null;
	}
}
