/*
 * Runs a modal dialog whose panel, buttons and open/close animations depend on Type, and the mode_
 * state machine built in Awake steps it each frame, so an initialize overload must come after
 * Awake. Each initialize overload stores the title, callback, timeout and flags, activates a
 * panel, builds buttons and enters Init, GrpInit or EntryInit. A click or an expired timeout goes
 * through invoke, which records the result and calls setEndState to lock the buttons, raise
 * Flag_End and start the matching closing state. The callback fires at once, or with
 * Flag_DelayClick once closing ends, when Flag_AutoDestroy also destroys the object.
 */
using System;
using UnityEngine;
using CardMaker.Common.DB;
using CardMaker.Common.Sound;

namespace CardMaker.Common
{
	/// <summary>
	/// AIME起動用ダイアログ
	/// </summary>
	public class CommonAimeDialog : MonoBehaviour
	{
		#region 列挙型
		/// <summary>
		/// モード
		/// </summary>
		public enum State
		{
			/// <summary>
			/// Values pair an opening state with its closing state for each dialog style (Init/End,
			/// GrpInit/GrpEnd, EntryInit/EntryEnd), and setEndState maps each opening state to its
			/// partner; None means idle or finished, which IsEnd counts as ended.
			/// </summary>
			None = 0,
			Init,
			WaitCancel,
			End,

			GrpInit,
			GrpEnd,

			EntryInit,
			EntryEnd,
		}

		/// <summary>
		/// ダイアログのタイプ
		/// </summary>
		public enum Type
		{
			/// <summary>
			/// The numeric values double as indexes into contents_, so contents_ needs at least
			/// three panels in this order.
			/// </summary>
			Aime = 0,		// AIMEダイアログ
			OneLineError,   // エラーダイアログ
			MultiLineError, // エラーダイアログ
		}

		/// <summary>
		/// ボタン指定 (numButtons: None 0, Yes 1 / flags: Yes = Flag_AutoDestroy, Cancel = Flag_DelayClick)
		/// </summary>
		public enum Button
		{
			None = 0,
			Yes = 1,
			Cancel = 2,
		}
		#endregion // 列挙型

		#region 定数
		// 押されたボタンのインデックス
		public const int Result_Yes = 0;
		public const int Result_No = 1;
		/// <summary>
		/// Result_OK shares 0 with Result_Yes, so a callback cannot tell OK from Yes by index
		/// alone; an expired timeout also reports 0.
		/// </summary>
		public const int Result_OK = 0;

		// ボタンの名前
		public const string NameOK = "Bt_OK";
		/// <summary>
		/// Child names looked up under the active panel by createButton, disableButton and setText,
		/// so the panel must use exactly these names.
		/// </summary>
		public const string NameYes = "Bt_Yes";
		public const string NameNo = "Bt_No";
		public const string NameText = "TXT_Dialog";

		// フラグ
		public const int Flag_AutoDestroy   = (1 << 0);	// 自動で削除する
		/// <summary>
		/// Bits combined in flags_; Flag_End is raised by setEndState rather than passed in, and
		/// destroy() also forces Flag_AutoDestroy.
		/// </summary>
		public const int Flag_DelayClick    = (1 << 1);	// クリックはデリゲートを待ってから非表示にする
		public const int Flag_End           = (1 << 2);	// 終了状態
		#endregion // 定数

		#region エディタ設定項目
		/// <summary>
		/// Instantiated by createButton only when the named slot has no CommonDialogButton yet.
		/// </summary>
		[SerializeField]
		private GameObject prefabButton_ = null;

		[SerializeField]
		private Animator animator_;

		/// <summary>
		/// One panel per Type, indexed by the enum value.
		/// </summary>
		[SerializeField]
		private GameObject[] contents_;

		/// <summary>
		/// Both windows receive the activated panel's RectTransform from enableContent.
		/// </summary>
		[SerializeField]
		private MU3UIContains window0_;

		[SerializeField]
		private MU3UIContains window1_;
		#endregion // エディタ設定項目

		#region 変数
		// タイトル種別
		private CommonStatic.Game title_;

		// ダイアログ種別
		private Type type_;

		// クリックデリゲート
		private Action<CommonAimeDialog, int> onClick_;

		// モード
		private Mode<CommonAimeDialog, State> mode_;

		// フラグ
		private int flags_;

		// 選択されているボタン
		private int selected_;

		// 残り時間
		private float timeout_ = 0f;
		/// <summary>
		/// timeout_ is the limit in seconds, and 0 or less means no limit; time_ counts down from
		/// it in the opening states and triggers OK once it reaches -1, one second past zero, so a
		/// timeout of 5 fires after about 6 seconds.
		/// </summary>
		private float time_    = 0f;

		// ボタン
		private CommonDialogButton button0_;
		/// <summary>
		/// Either may be null depending on numButtons; disableUI skips null entries.
		/// </summary>
		private CommonDialogButton button1_;

		// メインコンテンツテキスト
		private MU3Text mainContent_;

		// エラー表示用アップデートデリゲート
		private Action<CommonAimeDialog> onUpdate_;
		#endregion // 変数

		#region プロパティ
		/// <summary>
		/// ダイアログの種別.
		/// </summary>
		public Type DialogType
		{
			get { return type_; }
		}

		/// <summary>
		/// 終了したか.
		/// </summary>
		public bool IsEnd
		{
			// True as soon as closing starts (Flag_End), not only when the close animation returns
			// the machine to None, so a caller polling this cannot assume the object is gone or
			// the delayed callback has run.
			get { return (mode_.get() == (int)State.None) || (check(Flag_End)); }
		}

		/// <summary>
		/// ボタン0をとる.
		/// </summary>
		public CommonDialogButton Button0
		{
			get { return button0_; }
		}

		/// <summary>
		/// ボタン1をとる.
		/// </summary>
		public CommonDialogButton Button1
		{
			get { return button1_; }
		}

		/// <summary>
		/// メインコンテンツのテキスト.
		/// </summary>
		public MU3Text MainContent
		{
			get { return mainContent_; }
		}

		/// <summary>
		/// Timeoutプロパティ.
		/// </summary>
		public float Timeout
		{
			// Setting also restarts the countdown because time_ is reset too; the opening _Init
			// handlers reset time_ again on entry.
			set { timeout_ = time_ = value; }
			get { return timeout_; }
		}
		#endregion // プロパティ

		#region クリアデリゲート.
		/// <summary>
		/// デリゲートをクリアする.
		/// </summary>
		public void clearDelegate()
		{
			// With the callback null, neither invoke nor the delayed path in End_Proc notifies
			// anyone.
			onClick_ = null;
		}
		#endregion // クリアデリゲート.

		#region 終了
		/// <summary>
		/// ダイアログを非表示にする.
		/// </summary>
		/// <param name="clearCallback">false=クリックデリゲートを呼びます.</param>
		public void end(bool clearCallback)
		{
			// With true nothing is notified; with false the callback is kept but end never calls
			// it, and only the Flag_DelayClick path in End_Proc would, passing the current
			// selected_.
			if(clearCallback == true)
			{
				onClick_ = null;
			}

			setEndState();
		}

		/// <summary>
		/// ダイアログを削除する.
		/// </summary>
		public void destroy()
		{
			// Forcing AutoDestroy and dropping the callback makes the dialog remove itself
			// silently once End_Proc sees the close animation finish.
			flags_ |= Flag_AutoDestroy;
			onClick_ = null;

			setEndState();
		}
		#endregion // 終了

		#region 初期化関数
		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="type">Aimeダイアログのタイプ</param>
		/// <param name="numButtons">ボタンの数.</param>
		/// <param name="onClick">OnClick callback</param>
		/// <param name="flags">Flags.</param>
		public void initialize(
			CommonStatic.Game title, Type type, int numButtons,
			Action<CommonAimeDialog, int> onClick,
			float timeout, int flags)
		{
			// The Aime type builds only an OK slot as a Return button, ignores numButtons and
			// opens through EntryInit; other types get numButtons buttons and open through Init,
			// and no text is set here.
			title_ = title;

			onClick_ = onClick;

			// AIMEのボタンのタイプ
			type_ = type;

			// Timeout
			timeout_ = timeout;

			// フラグ
			flags_ = flags;

			// enableContent activates the chosen panel and returns it, and every later lookup is
			// relative to its transform.
			GameObject goContent = enableContent((int)type_);
			Transform transContent = goContent.transform;

			switch (type_)
			{
				case Type.Aime:
				{
					// 非表示のもの
					contents_[(int)Type.OneLineError].SetActive(false);
					contents_[(int)Type.MultiLineError].SetActive(false);

					// ボタンを押された時のデリゲートをサブスクライブ
					button0_ = createButton(transContent, NameOK, CommonDialogButton.Type.Return, onClickOK);
					mode_.set(State.EntryInit);
				}
				break;
				case Type.OneLineError:
				case Type.MultiLineError:
				default:
				{
					createButtonsAsNum(transContent, numButtons);
					mode_.set(State.Init);
				}
				break;
			}
		}

		/// <summary>
		/// エラーメッセージでの初期化.
		/// </summary>
		/// <param name="type">Aimeダイアログのタイプ</param>
		/// <param name="textId">表示テキスト.</param>
		/// <param name="numButtons">ボタンの数.</param>
		/// <param name="onClick">OnClick callback</param>
		/// <param name="flags">Flags.</param>
		public void initialize(
			CommonStatic.Game title, Type type, TextID textId, int numButtons,
			Action<CommonAimeDialog, int> onClick,
			float timeout, int flags)
		{
			// Resolves the TextID to a string and hands off to the message overload below.
			initialize(title, type, TextIDEnum.getText(textId), numButtons, onClick, timeout, flags);
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="type">Aimeダイアログのタイプ</param>
		/// <param name="message">表示テキスト.</param>
		/// <param name="numButtons">ボタンの数.</param>
		/// <param name="onClick">OnClick callback</param>
		/// <param name="flags">Flags.</param>
		public void initialize(
			CommonStatic.Game title, Type type, string message, int numButtons,
			Action<CommonAimeDialog, int> onClick,
			float timeout, int flags)
		{
			// For the two error types numButtons is ignored, only an OK button is built and the
			// dialog opens through GrpInit with the Grp animations; any other type gets numButtons
			// buttons and opens through Init.
			title_ = title;

			onClick_ = onClick;

			type_ = type;

			// Timeout
			timeout_ = timeout;

			// フラグ
			flags_ = flags;

			// コンテンツ有効化
			GameObject goContent = enableContent((int)type_);

			Transform transContent = goContent.transform;

			switch (type_)
			{
				case Type.OneLineError:
				{
					// エラータイプの場合はボタン、エラー、エラーメッセージだけ表示する
					contents_[(int)Type.Aime].SetActive(false);
					contents_[(int)Type.MultiLineError].SetActive(false);

					// OKボタンは有効化
					button0_ = createButton(transContent, NameOK, CommonDialogButton.Type.OK, onClickOK);

					// テキストをセットしてアクティブにする
					setText(transContent, message);
					mode_.set(State.GrpInit);
				}
				break;
				case Type.MultiLineError:
				{
					// OneLineと同じだけどページ送りできるように分けておいている
					contents_[(int)Type.Aime].SetActive(false);
					contents_[(int)Type.OneLineError].SetActive(false);

					// OKボタンは有効化
					button0_ = createButton(transContent, NameOK, CommonDialogButton.Type.OK, onClickOK);

					// テキストをセットしてアクティブにする
					setText(transContent, message);
					mode_.set(State.GrpInit);
				}
				break;
				default:
				{
					createButtonsAsNum(transContent, numButtons);

					// テキストをセットしてアクティブにする
					setText(transContent, message);
					mode_.set(State.Init);
				}
				break;
			}
		}

		/// <summary>
		/// テキストIDで初期化.
		/// </summary>
		/// <param name="type">Message type.</param>
		/// <param name="numButtons">Number buttons.</param>
		/// <param name="onClick">On click.</param>
		public void initialize(
			CommonStatic.Game title, TextID textId, int numButtons,
			Action<CommonAimeDialog, int> onClick,
			float timeout, int flags = Flag_AutoDestroy, Action<CommonAimeDialog> onUpdate = null)
		{
			// Same delegation as above, to the overload without a Type.
			initialize(title, TextIDEnum.getText(textId), numButtons, onClick, timeout, flags, onUpdate);
		}

		/// <summary>
		/// メッセージで初期化.
		/// </summary>
		/// <param name="type">Message type.</param>
		/// <param name="numButtons">Number buttons.</param>
		/// <param name="onClick">On click.</param>
		public void initialize(
			CommonStatic.Game title, string message, int numButtons,
			Action<CommonAimeDialog, int> onClick,
			float timeout, int flags = Flag_AutoDestroy, Action<CommonAimeDialog> onUpdate = null)
		{
			// Always uses the MultiLineError panel but opens through Init, and so AnimID_In,
			// unlike the Type overload, which uses GrpInit; numButtons decides the buttons and
			// onUpdate is stored for Update to call each frame.
			title_ = title;

			onClick_ = onClick;

			type_ = Type.MultiLineError;

			// Timeout
			timeout_ = timeout;

			// フラグ
			flags_ = flags;

			// エラーを表示したいアップデートデリゲートをセット
			onUpdate_ = onUpdate;

			// コンテンツ有効化
			GameObject goContent = enableContent((int)type_);
			// Unlike setText, this lookup does not tolerate a missing TXT_Dialog child or MU3Text,
			// and either one makes the next lines throw; the MU3Text is kept so MainContent users
			// and onUpdate can rewrite the message later.
			Transform transContent = goContent.transform;

			// メインコンテンツのテキストをセット
			mainContent_ = transContent.Find(NameText).GetComponent<MU3Text>();
			mainContent_.text = message;

			createButtonsAsNum(transContent, numButtons);
			mode_.set(State.Init);
		}
		#endregion // 初期化関数

		#region Unity関数
		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			// Must run before any initialize call, because every initialize overload calls
			// mode_.set.
			mode_ = new Mode<CommonAimeDialog, State>(this);
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		private void Update()
		{
			// The state step runs before onUpdate_, so onUpdate_ sees this frame's transition, and
			// onUpdate_ keeps being called every frame, including while the dialog closes.
			mode_.update();

			if (onUpdate_ != null)
			{
				onUpdate_(this);
			}
		}
		#endregion // Unity関数

		#region ステートマシン関数
		/// <summary>
		/// 開く.
		/// </summary>
		private void Init_Init()
		{
			// Restarting the countdown here lets a reused dialog time out afresh.
			time_ = timeout_;

			// IN
			animator_.SetTrigger(CommonStatic.AnimID_In);

			// The opening sound is skipped when no CommonContext exists, whereas GrpInit_Init and
			// EntryInit_Init use it without checking.
			if (ContextBase<CommonContext>.Exists == true)
			{
				ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, (uint)SoundManager.UI.Alert001, 1.0f, false, Priority.SE);
			}
		}

		/// <summary>
		/// 開く.
		/// </summary>
		private void Init_Proc()
		{
			// 制限時間あり
			if (0f < timeout_)
			{
				// 制限時間減算
				time_ -= Time.deltaTime;

				// 制限時間切れ
				if (time_ <= -1f)
				{
					// An expired timeout acts like an OK click and passes Result_OK (0) to the
					// callback.
					invoke(Result_OK);
				}
			}
		}

		/// <summary>
		/// カード挿入完了待ち
		/// </summary>
		private void WaitCancel_Init()
		{
			// Pauses the current title's header timer while waiting; WaitCancel_Proc resumes it
			// before closing.
			changeTitleTimerPause(true);
		}

		/// <summary>
		/// カード挿入完了待ち
		/// </summary>
		private void WaitCancel_Proc()
		{
			// クレジット加算処理
			var emoney = ContextBase<CommonContext>.Instance.EMoney;

			// 未投入
			if (emoney.IsInOperating == false)
			{
				// イベント発火していなければ
				if (check(Flag_DelayClick) == false)
				{
					// コールバック呼び出し
					if (onClick_ != null)
					{
						onClick_(this, selected_);
					}
				}

				// Once the e-money operation is no longer running, the callback fires unless
				// Flag_DelayClick defers it, the timer resumes and the dialog moves straight to
				// End without going through setEndState, so IsEnd turns true only when End_Proc
				// reaches None.
				changeTitleTimerPause(false);
				mode_.set(State.End);
			}
		}

		/// <summary>
		/// 閉じる.
		/// </summary>
		private void End_Init()
		{
			// OUT
			animator_.SetTrigger(CommonStatic.AnimID_Out);

			// Aime dialogs close silently, and every other type plays the closing alert.
			if (ContextBase<CommonContext>.Instance)
			{
				switch (type_)
				{
					case Type.Aime: break;
					default: ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, (uint)SoundManager.UI.Alert002, 1.0f, false, Priority.SE); break;
				}
			}
		}

		/// <summary>
		/// 閉じる.
		/// </summary>
		private void End_Proc()
		{
			// 現在の状態を取得
			var cs = animator_.GetCurrentAnimatorStateInfo(0);

			// 終了
			if (1f <= cs.normalizedTime)
			{
				// normalizedTime reaches 1 once the current layer-0 state has played through, and
				// only then does the machine return to None.
				mode_.set(State.None);

				// 解放
				if (check(Flag_AutoDestroy) == true)
				{
					// Unity defers Destroy to the end of the frame, so the delayed callback below
					// still runs on a live object.
					Destroy(gameObject);
				}

				// フラグが立っていたら遅延させる
				if (check(Flag_DelayClick) == true)
				{
					// コールバック呼び出し
					if (onClick_ != null)
					{
						// With Flag_DelayClick the caller learns selected_ only after the close
						// animation, not at click time.
						onClick_(this, selected_);
					}
				}
			}
		}

		/// <summary>
		/// 開く.
		/// </summary>
		private void GrpInit_Init()
		{
			// Same countdown reset as Init_Init, with the Grp trigger instead.
			time_ = timeout_;

			// IN
			animator_.SetTrigger(CommonStatic.AnimID_GrpIn);

			ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, (uint)SoundManager.UI.Alert001, 1.0f, false, Priority.SE);
		}

		/// <summary>
		/// 開く.
		/// </summary>
		private void GrpInit_Proc()
		{
			// 制限時間あり
			if (0f < timeout_)
			{
				// 制限時間減算
				time_ -= Time.deltaTime;

				// 制限時間切れ
				if (time_ <= -1f)
				{
					invoke(Result_OK);
				}
			}
		}

		/// <summary>
		/// 閉じる.
		/// </summary>
		private void GrpEnd_Init()
		{
			// OUT
			animator_.SetTrigger(CommonStatic.AnimID_GrpOut);

			ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, (uint)SoundManager.UI.Alert002, 1.0f, false, Priority.SE);
		}

		/// <summary>
		/// 閉じる.
		/// </summary>
		private void GrpEnd_Proc()
		{
			// END処理を一通り実行
			End_Proc();
		}

		/// <summary>
		/// Aimeエラーダイアログのオープン.
		/// </summary>
		private void EntryInit_Init()
		{
			// IN
			animator_.SetTrigger(CommonStatic.AnimID_EntryIn);

			// Entry dialogs use their own In/Out triggers, and EntryEnd_Init plays no closing
			// sound, like End_Init for Aime.
			ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, (uint)SoundManager.UI.Alert001, 1.0f, false, Priority.SE);
		}

		/// <summary>
		/// Aimeエラーダイアログのクローズ.
		/// </summary>
		private void EntryEnd_Init()
		{
			// OUT
			animator_.SetTrigger(CommonStatic.AnimID_EntryOut);
		}

		/// <summary>
		/// Aimeエラーダイアログのクローズ.
		/// </summary>
		private void EntryEnd_Proc()
		{
			// END処理を一通り実行
			End_Proc();
		}
		#endregion // ステートマシン関数

		#region コンテンツ有効化
		/// <summary>
		/// タイプ別のコンテンツを有効化.
		/// </summary>
		/// <param name="type">Type.</param>
		private GameObject enableContent(int type, bool adjust = true)
		{
			// type is a Type value cast to int; the panel is activated but no other panel is
			// hidden here, so callers hide those themselves.
			GameObject go = contents_[type];
			go.SetActive(true);

			// コンテンツ位置の調整
			if (adjust == true)
			{
				// 調整が必要なコンテンツは位置情報を調整する
				RectTransform goRT = go.GetComponent<RectTransform>();
				window0_.set(goRT);
				window1_.set(goRT);
			}

			return go;
		}
		#endregion // コンテンツ有効化

		#region ボタン生成関数
		/// <summary>
		/// ボタンの生成.
		/// </summary>
		/// <returns>The button.</returns>
		/// <param name="parent">Parent.</param>
		/// <param name="name">Name.</param>
		/// <param name="type">Type.</param>
		/// <param name="onClick">On click.</param>
		private CommonDialogButton createButton(Transform parent, string name, CommonDialogButton.Type type, Action<MU3UIButton> onClick)
		{
			// name must exist under parent; otherwise t is null and the next line throws.
			Transform t = parent.Find(name);
			t.gameObject.SetActive(true);

			// 画像コンポーネント無効化
			Utility.disableImageComponent(t);

			// ボタンの生成
			CommonDialogButton b = t.GetComponentInChildren<CommonDialogButton>();

			// ボタンが無ければ生成
			if (null == b)
			{
				// First use of this slot: a prefab instance is created under it.
				b = Utility.Instantiate(prefabButton_, t).GetComponent<CommonDialogButton>();
			}
			// ボタンがあったら再利用
			else
			{
				// On reuse after an earlier close, disableUI has left the component disabled, so
				// it is re-enabled and reset; OnClick and ButtonType below are overwritten either
				// way, so no earlier handler survives.
				b.enabled = true;
				b.reset();
			}

			// デリゲート登録
			b.OnClick = onClick;

			// ボタンのタイプセット
			b.ButtonType = type;

			return b;
		}

		/// <summary>
		/// テキストの設定.
		/// </summary>
		/// <param name="parent">Parent.</param>
		/// <param name="message">Message.</param>
		private void setText(Transform parent, string message)
		{
			// 生成したコンテンツのTransform
			Transform textObject = parent.Find(NameText);

			// A missing text child or MU3Text is ignored, which leaves the dialog without a
			// message.
			if (null == textObject)
			{
				return;
			}

			// メッセージコンポーネント
			var textComponent = textObject.GetComponent<MU3Text>();

			if (null == textComponent)
			{
				return;
			}

			// Activeにする
			textComponent.gameObject.SetActive(true);

			// 表示するメッセージ
			textComponent.text = message;
		}

		/// <summary>
		/// ヘッダーのボタンを無効化.
		/// </summary>
		/// <param name="parent">Parent.</param>
		/// <param name="name">Name.</param>
		private void disableButton(Transform parent, string name)
		{
			// Find must succeed here, or the next line throws.
			Transform t = parent.Find(name);
			t.gameObject.SetActive(false);
		}

		/// <summary>
		/// ボタンの生成.
		/// </summary>
		/// <param name="transContent">Trans content.</param>
		/// <param name="numButtons">Number buttons.</param>
		private void createButtonsAsNum(Transform transContent, int numButtons)
		{
			// 初期化
			button0_ = button1_ = null;

			// 1 puts OK in button0_ and reports 0; 2 puts Yes (0) in button0_ and No (1) in
			// button1_; 3 makes the OK slot a Cancel in button1_ reporting 1 and leaves button0_
			// null; any other count hides all three, so only a timeout or end/destroy closes the
			// dialog.
			switch (numButtons)
			{
				case 1:
				{
					// YESとNOは非表示
					disableButton(transContent, NameYes);
					disableButton(transContent, NameNo);

					// ボタンを押された時のデリゲートをサブスクライブ
					button0_ = createButton(transContent, NameOK, CommonDialogButton.Type.OK, onClickOK);
				}
				break;
				case 2:
				{
					// OKは非表示
					disableButton(transContent, NameOK);

					// ボタンを押された時のデリゲートをサブスクライブ
					button0_ = createButton(transContent, NameYes, CommonDialogButton.Type.Yes, onClickYes);
					button1_ = createButton(transContent, NameNo, CommonDialogButton.Type.No, onClickNo);
				}
				break;
				case 3:
				{
					// YESとNOは非表示
					disableButton(transContent, NameYes);
					disableButton(transContent, NameNo);

					// 名前はOKだけどキャンセルボタンとして機能する
					button1_ = createButton(transContent, NameOK, CommonDialogButton.Type.Cancel, onClickNo);
				}
				break;
				default:
				{
					// 3つとも非表示
					disableButton(transContent, NameYes);
					disableButton(transContent, NameNo);
					disableButton(transContent, NameOK);
				}
				break;
			}
		}
		#endregion // ボタン生成関数

		#region ヘッダーのタイトル依存処理
		/// <summary>
		/// タイトルのタイマーポーズ.
		/// </summary>
		/// <param name="isPause">true=ポーズ</param>
		private void changeTitleTimerPause(bool isPause)
		{
			// The matching context's Instance is used directly, so it must exist for the three
			// listed titles; any other title is left alone.
			switch (title_)
			{
				case CommonStatic.Game.Ongeki:
				{
					var context = CardMaker.MU3.MU3Context.Instance;
					context.UIHeader.Timer.Pause = isPause;
				}
				break;
				case CommonStatic.Game.Chunithm:
				{
					var context = CardMaker.CHU.CHUContext.Instance;
					context.UIHeader.Timer.Pause = isPause;
				}
				break;
				case CommonStatic.Game.Maimai:
				{
					var context = CardMaker.MAI.MAIContext.Instance;
					context.UIHeader.Timer.Pause = isPause;
				}
				break;
				default:
				break;
			}
		}

		/// <summary>
		/// タイトルのタイムアウト時に特定画面で待機する設定.
		/// </summary>
		/// <param name="isWait">true=待機</param>
		private void changeTitleWaitAtTimeout(bool isWait)
		{
			// Each branch does nothing when that title's context does not exist.
			switch (title_)
			{
				case CommonStatic.Game.Ongeki:
				{
					if (CardMaker.MU3.MU3Context.Exists)
					{
						var context = CardMaker.MU3.MU3Context.Instance;
						context.UIHeader.Timer.WaitAtTimeout = isWait;
					}
				}
				break;
				case CommonStatic.Game.Chunithm:
				{
					if (CardMaker.CHU.CHUContext.Exists)
					{
						var context = CardMaker.CHU.CHUContext.Instance;
						context.UIHeader.Timer.WaitAtTimeout = isWait;
					}
				}
				break;
				case CommonStatic.Game.Maimai:
				{
					if (CardMaker.MAI.MAIContext.Exists)
					{
						var context = CardMaker.MAI.MAIContext.Instance;
						context.UIHeader.Timer.WaitAtTimeout = isWait;
					}
				}
				break;
				default:
					break;
			}
		}
		#endregion // ヘッダーのタイトル依存処理

		#region フラグ操作関数
		/// <summary>
		/// 指定したフラグが立っているかどうか.
		/// </summary>
		/// <returns><c>true</c>, if check was ased, <c>false</c> otherwise.</returns>
		/// <param name="flag">Flag.</param>
		private bool check(int flag)
		{
			// True only when every bit of flag is set: with flags_ = 3, check(2) gives (3 & 2) =
			// 2, so true; check(0) is always true.
			return (flag == (flags_ & flag));
		}

		/// <summary>
		/// 指定したフラグを立てる.
		/// </summary>
		/// <param name="flag">Flag.</param>
		private void set(int flag)
		{
			flags_ |= flag;
		}

		/// <summary>
		/// 指定したフラグを降ろす.
		/// </summary>
		/// <param name="flag">Flag.</param>
		private void reset(int flag)
		{
			// Clears only the given bits: with flags_ = 7, reset(2) leaves 5.
			flags_ &= ~flag;
		}
		#endregion // フラグ操作関数

		#region 非表示遷移
		/// <summary>
		/// 非表示へ移行.
		/// </summary>
		private void setEndState()
		{
			// Buttons are disabled before the state changes. States other than the three opening
			// ones are left as they are, so a second end or destroy while closing or idle does not
			// restart closing, though Flag_End is still raised.
			changeTitleWaitAtTimeout(false);

			disableUI();

			set(Flag_End);

			switch ((State)mode_.get())
			{
				case State.Init: mode_.set(State.End); break;
				case State.GrpInit: mode_.set(State.GrpEnd); break;
				case State.EntryInit: mode_.set(State.EntryEnd); break;
				default: break;
			}
		}

		/// <summary>
		/// Invoke.
		/// </summary>
		/// <param name="index">Index.</param>
		private void invoke(int index)
		{
			// selected_ is stored before setEndState so the deferred path in End_Proc reports the
			// same index.
			selected_ = index;

			setEndState();

			// フラグが立っていなければすぐにコールバック
			if (check(Flag_DelayClick) == false)
			{
				// コールバック呼び出し
				if (onClick_ != null)
				{
					onClick_(this, selected_);
				}
			}
		}

		/// <summary>
		/// Yes button click.
		/// </summary>
		/// <param name="button">Button.</param>
		private void onClickYes(MU3UIButton button)
		{
			invoke(Result_Yes);
		}

		/// <summary>
		/// No button click.
		/// </summary>
		/// <param name="button">Button.</param>
		private void onClickNo(MU3UIButton button)
		{
			invoke(Result_No);
		}

		/// <summary>
		/// OK button click.
		/// </summary>
		/// <param name="button">Button.</param>
		private void onClickOK(MU3UIButton button)
		{
			invoke(Result_OK);
		}

		/// <summary>
		/// ボタンをクリックさせない
		/// </summary>
		private void disableUI()
		{
			// The button components are disabled rather than hidden; createButton re-enables them
			// when a slot is reused.
			if(null != button0_)
			{
				button0_.enabled = false;
			}

			if(null != button1_)
			{
				button1_.enabled = false;
			}
		}
		#endregion
	}
}
