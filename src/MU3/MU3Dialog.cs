/*
 * Drives one modal dialog whose contents_ children each hold the layout for one Type value. Each
 * initialize method stores the callback, type, timeout and flags, shows the matching content,
 * fills in its texts, cards and buttons, and puts mode_ into an opening state that Update advances
 * each frame. A button press, an expired timeout, or procCredit finding enough credit goes through
 * invoke and setEndState, which set Flag_End and choose the closing state. onClick_ gets the
 * answer at once or, with Flag_DelayClick, after the out animation, when Flag_AutoDestroy also
 * removes the object. Credit dialogs turn on the shared e-money menu, and WaitCancel holds the
 * close until e-money is idle.
 */
using System;
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using CardMaker.MU3.DB;

namespace CardMaker.MU3 {

    public class MU3Dialog : MonoBehaviour {

        #region constants
        /// <summary>
        /// Local scale given to the card object passed to the card-showing initializers. SetParent
        /// is then called with worldPositionStays false, so the card keeps exactly this scale
        /// inside its DMY_Card slot.
        /// </summary>
        public static readonly Vector2 CardScale = new Vector2(0.6722222f, 0.6712871f);

        /// <summary>
        /// 結果選択肢「はい」
        /// <remarks>ワイドスクリーンでボタンの横並び表示なので「上」「下」の表現は名称に適していない</remarks>
        /// </summary>
        public const int Result_Yes = 0;

        /// <summary>
        /// 結果選択肢「いいえ」
        /// <remarks>ワイドスクリーンでボタンの横並び表示なので「上」「下」の表現は名称に適していない</remarks>
        /// </summary>
        public const int Result_No = 1;

        /// <summary>
        /// 結果選択肢「OK」
        /// </summary>
        public const int Result_OK = 0;

        /// <summary>
        /// ボタンの数
        /// </summary>
        public const int Num1 = 1;
        /// <summary>
        /// createButtonsAsNum accepts 1, 2 or 3, and any other count hides every button. Num1 is
        /// also the value of PrintLimitState.Max.
        /// </summary>
        public const int Num2 = 2;

        /// <summary>
        /// The button slot names and NameText are looked up with Transform.Find on the content
        /// root, so those objects must be direct children of it. The other names below are found
        /// with findChildRecursive at any depth.
        /// </summary>
        public const string NameOK = "Bt_OK";
        public const string NameYes = "Bt_Yes";
        public const string NameNo = "Bt_No";
        public const string NameText = "TXT_Dialog";
        public const string NameTextTitle = "title_01";
        public const string NameTextCredit = "TXT_Credit";
        public const string NameCreditRoot = "Null_Credit_Num";
        public const string NameBanner = "Dummy_Banner";
        public const string NameCard = "DMY_Card";
        public const string NameCreditCount = "NUM_MAXATK";
        /// <summary>
        /// NameCreditNeeds and NameNumerator are the same object name. The credit dialogs write the
        /// shortfall message into that label, and the print-reserved dialog writes the reserved
        /// count there.
        /// </summary>
        public const string NameCreditNeeds = "TXT_Dialog_01";
        public const string NameCreditConsume = "TXT_Credits_01";
        public const string NameNumerator = "TXT_Dialog_01";
        public const string NameDenominator = "TXT_Dialog_02";
        public const string NameInsertCoins = "SWH_ANM_CMN_info_Credit";
        public const string NameEMoneyUsable = "SWH_ANM_CMN_info_Emoney";
        public const string NameBase = "Base";
        public const string NameBase01 = "Base_01";
        public const string NameCheck = "TXT_Check";
        public const string NameNumAlmighty = "TXT_GetNum";
        public const string NameGachaTicket = "DMY_GachaTicket";
        public const string NameNeedGachaTicketCount = "NUM_Ticket";
        public const string NameOwnGachaTicketCount = "TXTPRo_Ticket_Possession";
        public const string NameTextNumber = "TXT_Number";
        public const string NameSSR = "NUL_SSR";

        /// <summary>
        /// クレジットが足りないのでクレジット投入または電子マネー取引を促すメッセージ
        /// </summary>
        public const string FormatCreditNeeds = "{0}クレジット、必要です";

        /// <summary>
        /// クレジットを消費するので投入するようユーザーに促すメッセージ
        /// </summary>
        public const string FormatCreditConsume = "{0}クレジット消費します";

        /// <summary>
        /// プリントキューに残っている印刷物に対して、値がオーバーしていてもスルーすることの表記
        /// </summary>
        public const string FormatReservedDenominator = "/{0}枚";

        /// <summary>
        /// Filled with the almighty jewel count in the skip-print and gacha dialogs; the count goes
        /// on a second line after the line break.
        /// </summary>
        public const string FormatNumAlmighty = "オールマイティジュエル\n×{0}";

        /// <summary>
        /// 終了時にダイアログ オブジェクトを破棄する
        /// </summary>
        public const int Flag_AutoDestroy = 1;

        /// <summary>
        /// 返事のコールバックを終了アニメーション後に呼び出す
        /// </summary>
        public const int Flag_DelayClick = 2;

        /// <summary>
        /// 電子マネー取引を有効にしている
        /// </summary>
        public const int Flag_EMoney = 4;

        /// <summary>
        /// ダイアログ処理の終了を受け付けた
        /// </summary>
        public const int Flag_End = 8;

        /// <summary>
        /// クレジット不要の印刷確認時に鳴らす SE
        /// </summary>
        const int CuePrintConfirm = 300;

        /// <summary>
        /// 印刷予約時に鳴らす SE
        /// </summary>
        const int CuePrintReserved = 301;
        #endregion constants

        #region types
        /// <summary>
        /// 結果 (Result_Yes, Result_No) と同じ値
        /// </summary>
        public enum ConfirmState { OK = Result_Yes, Cancel = Result_No }

        /// <summary>
        /// 必要なクレジット数として渡し、結果 (Result_OK, Result_No) として受け取る
        /// </summary>
        public enum CreditState { Enough = Result_OK, Insert = Result_No }

        /// <summary>
        /// 印刷上限ダイアログのボタン数
        /// </summary>
        public enum PrintLimitState { Max = Num1 }

        /// <summary>
        /// Each value's integer is also its index into contents_, so this order must match the
        /// order of the content objects assigned in the inspector. Aime, OneLineError and
        /// MultiLineError are indexes 0, 1 and 2, which the initializers hide by number.
        /// </summary>
        public enum Type {

            /// <summary>
            /// 起動時の選択ウィンドウ
            /// </summary>
            Aime,

            /// <summary>
            /// １行だけの汎用エラーウィンドウ
            /// </summary>
            OneLineError,

            /// <summary>
            /// 複数行の汎用エラーウィンドウ
            /// </summary>
            MultiLineError,

            /// <summary>
            /// クレジット投入や電子マネー取引を促すウィンドウ
            /// </summary>
            Credit,

            /// <summary>
            /// 印刷確認用の「印刷しますか？」ウィンドウ
            /// </summary>
            Print,

            /// <summary>
            /// プリントキューが満杯のときにクレジットを入れながら印刷するか問うウィンドウ
            /// </summary>
            PrintCredit,

            /// <summary>
            /// プリントキューが満杯のときに印刷できないことを知らせるウィンドウ
            /// </summary>
            PrintLimit,

            /// <summary>
            /// プリントキューの印刷が開始されたときのウィンドウ
            /// </summary>
            PrintStart,

            /// <summary>
            /// ホロ仕様の印刷確認用の「印刷しますか？」ウィンドウ
            /// </summary>
            HoloCredit,

            /// <summary>
            /// プリント確認を聞くウィンドウ。プリンター残量次第でクレジット投入する場合も。決められた時間内に返答しない場合は自動的に実行される。
            /// </summary>
            PrintTimeout,

            /// <summary>
            /// QR読み込みの成功を告げるウィンドウ
            /// </summary>
            QR,

            /// <summary>
            /// 印刷物が予約状態を知らせるウィンドウ
            /// </summary>
            PrintReserved,

            /// <summary>
            /// ログアウトしていいか、もう一度確認するウィンドウ
            /// </summary>
            Logout,

            /// <summary>
            /// スキップチケット使用の確認ウィンドウ
            /// </summary>
            SkipPrint,

            /// <summary>
            /// 付け回しによるエラーウィンドウ
            /// </summary>
            Error,

            /// <summary>
            /// ガチャ選択
            /// </summary>
            Gacha,

            /// <summary>
            /// ガチャ結果表示
            /// </summary>
            GachaPrint,

            /// <summary>
            /// フリーガチャ ガチャ選択
            /// </summary>
            GachaFree,

            /// <summary>
            /// 図鑑ガチャ ガチャ選択
            /// </summary>
            GachaBook,

            /// <summary>
            /// プリント確認画面
            /// </summary>
            GachaSelect,

            /// <summary>
            /// These four types have no docs. Their initializers give them fixed button counts and
            /// a timeout of 20 seconds or a TimerID value.
            /// </summary>
            ConvertSelectPoint,

            SupplyConfirm,

            SupplyInfo,

            SupplyEnd

        };
        #endregion types

        #region events
        /// <summary>
        /// createButton instantiates this under a button slot that has no CommonDialogButton yet.
        /// Later setups on the same object find that instance again and reuse it.
        /// </summary>
        [SerializeField] GameObject prefabButton_;

        /// <summary>
        /// procCredit instantiates this under the insert-coins slot while credit is short and
        /// destroys it once the shortfall reaches zero.
        /// </summary>
        [SerializeField] GameObject prefabCreditInfo_;

        /// <summary>
        /// procCredit instantiates this under the e-money slot only while credit is short and
        /// e-money can operate a deal.
        /// </summary>
        [SerializeField] GameObject prefabEMoneyInfo_;

        /// <summary>
        /// Receives the In/Out, GrpIn/GrpOut, EntryIn/EntryOut and EcoIn triggers. End_Proc reads
        /// the normalized time on layer 0 to tell when the out animation has finished.
        /// </summary>
        [SerializeField] Animator animator_;

        /// <summary>
        /// One content root per Type, indexed by the Type value. enableContent activates one of
        /// them, and some initializers deactivate others by index.
        /// </summary>
        [SerializeField] GameObject[] contents_;

        /// <summary>
        /// Both are handed the RectTransform of the shown content after it is activated, by
        /// enableContent or, when its adjust argument is false, by the initializer itself once the
        /// card is parented.
        /// </summary>
        [SerializeField] MU3UIContains window0_;

        [SerializeField] MU3UIContains window1_;
        #endregion events

        #region propperties
        /// <summary>
        /// ダイアログ種類を取得します。
        /// </summary>
        /// <value>ダイアログ種類。</value>
        public Type DialogType {

            get { return type_; }
        }

        /// <summary>
        /// ダイアログ処理が終了したかどうか
        /// </summary>
        /// <value>処理終了ならtrue、まだならfalse</value>
        public bool IsEnd {

            get {
                // Flag_End makes this true as soon as an answer or end() is accepted, before the
                // out animation and any delayed callback. State.None is set later by End_Proc,
                // once the animation has finished.
                return State.None == mode_.get() || check(Flag_End);
            }
        }

        /// <summary>
        /// 電子マネー取引の開始／終了順序を受け取っているか
        /// </summary>
        /// <value>取引を先導しているならtrue、でなければfalse</value>
        public bool IsEMoney {

            // Set while procCredit has switched the shared e-money menu on. It is cleared by
            // enableEMoney(false) from WaitCancel_Proc or OnDestroy.
            get { return check(Flag_EMoney); }
        }

        /// <summary>
        /// ボタン０の UI コンポーネントを取得します。
        /// </summary>
        /// <value>ボタン０</value>
        public CommonDialogButton Button0 {

            get { return button0_; }
        }

        /// <summary>
        /// ボタン１の UI コンポーネントを取得します。
        /// </summary>
        /// <value>ボタン１</value>
        public CommonDialogButton Button1 {

            get { return button1_; }
        }

        /// <summary>
        /// メインテキストの UI コンポーネントを取得します。
        /// </summary>
        /// <value>メインテキスト</value>
        public MU3Text MainContent {

            get { return mainContent_; }
        }

        /// <summary>
        /// 制限時間を設定／取得します。
        /// </summary>
        /// <value>制限時間（秒）</value>
        public float Timeout {

            // Setting also resets the remaining time, so changing it during the countdown restarts
            // the countdown. Init_Init, GrpInit_Init and EcoInit_Init copy timeout_ into time_
            // again on entry.
            set { timeout_ = time_ = value; }

            get {
                return timeout_;
            }
        }
        #endregion properties

        #region methods
        /// <summary>
        /// ダイアログ処理終了の返事を受け取る処理を取り消します。
        /// </summary>
        public void clearDelegate()
        {
            // With onClick_ null, none of invoke, WaitCancel_Proc or End_Proc calls back. The
            // dialog still closes and animates out normally.
            onClick_ = null;
        }

        /// <summary>
        /// ダイアログ処理を終了します
        /// </summary>
        /// <param name="clearCallback">終了時に返事のコールバックを取り消すなら true</param>
        public void end(bool clearCallback = false)
        {
            // Closes without choosing an answer, so a kept callback receives whatever selected_
            // holds. That is 0 (Result_Yes/Result_OK) unless a button was pressed earlier.
            if (clearCallback) {
                onClick_ = null;
            }

            setEndState();
        }

        /// <summary>
        /// ダイアログ オブジェクトを破棄します。
        /// </summary>
        public void destroy()
        {
            // Forces Flag_AutoDestroy so the object is removed after the out animation. It also
            // drops the callback, so no answer is delivered.
            flags_ |= Flag_AutoDestroy;
            onClick_ = null;

            setEndState();
        }

        /// <summary>
        /// 印刷ダイアログ「はい」ボタンの押下音演奏を第三者に依頼できるよう、機能を公開します
        /// </summary>
        public void playOkClick()
        {
            // In the three-button (credit) layout button0_ is null, so nothing plays there.
            if (null != button0_) {
                button0_.playClick();
                return;
            }
        }

        /// <summary>
        /// 印刷ダイアログ「いいえ」ボタンの押下音演奏を第三者に依頼できるよう、機能を公開します
        /// </summary>
        public void playCancelClick()
        {
            // button1_ holds No in the two-button layout and Cancel on the OK slot in the
            // three-button layout.
            if (null != button1_) {
                button1_.playClick();
                return;
            }
        }

        /// <summary>
        /// ダイアログを初期化します。（共通部分）
        /// </summary>
        /// <param name="textId">メッセージ</param>
        /// <param name="numButtons">ボタンの数（見えなくしていないだけ）</param>
        /// <param name="onClick">ボタン押下時の処理</param>
        /// <param name="timeout">制限時間</param>
        /// <param name="flags">実行時のオプション</param>
        public void initialize(TextID textId, int numButtons, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick, Action<MU3Dialog> onUpdate = null) 
        {
            // getText turns the ID into a string, so this call goes to the string overload. The
            // text therefore shows in the Error content, with this call's timeout, flags and
            // onUpdate.
            initialize(TextIDEnum.getText(textId), numButtons, onClick, timeout, flags, onUpdate);
        }

        /// <summary>
        /// ダイアログを初期化します。（システム由来のテキスト表示）
        /// </summary>
        /// <param name="type">種類</param>
        /// <param name="onClick">ボタン押下時の処理</param>
        /// <param name="timeout">制限時間</param>
        /// <param name="flags">実行時のオプション</param>
        public void initialize(Type type, int numButtons, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // Overload for system-text types. Aime gets its own entry animation state and
            // PrintLimit builds its own message; every other type only gets buttons and
            // State.Init. onUpdate_ is not touched.
            onClick_ = onClick;
            type_ = type;
            timeout_ = timeout;
            flags_ = flags;

            // enableContent indexes contents_ with the type_ field, not with its argument, so
            // type_ must be assigned before this call, as each initializer does.
            GameObject obj = enableContent((int)type_);
            Transform trans = obj.transform;

            switch (type_) {

            case Type.Aime:
                // Aime uses contents_[0]. The contents at 1 and 2 (OneLineError and
                // MultiLineError) are hidden so that only the entry window shows.
                contents_[1].SetActive(false);
                contents_[2].SetActive(false);
                // A single Return-type button in the OK slot answers Result_OK through onClickOK.
                // createButtonsAsNum is not called for this type.
                button0_ = createButton(trans, NameOK, CommonDialogButton.Type.Return, onClickOK);
                mode_.set(State.EntryInit);
                break;

            case Type.PrintLimit:
                createButtonsAsNum(trans, numButtons);
                mainContent_ = trans.Find(NameText).GetComponent<MU3Text>();
                // MaxPrints is formatted through toFullWidth, which appends to the shared
                // StringBuilder before converting.
                mainContent_.text = string.Format("これ以上、プリントできません！\n（１回のプレイで印刷できるカードは、{0}枚までです）", toFullWidth(MU3Static.Settings.MaxPrints));
                mode_.set(State.Init);
                break;

            default:
                createButtonsAsNum(trans, numButtons);
                mode_.set(State.Init);
                break;
            }
        }

        /// <summary>
        /// ダイアログを初期化します。（内容は 39 データベース参照のテキスト表示）
        /// </summary>
        /// <param name="type">種類</param>
        /// <param name="textId">メッセージ番号。アセットバンドルを見なくてわかるようにしています。</param>
        /// <param name="onClick">ボタン押下時の処理</param>
        /// <param name="timeout">制限時間</param>
        /// <param name="flags">実行時のオプション</param>
        public void initialize(Type type, TextID textId, int numButtons, Action<MU3Dialog, int> onClick, float timeout, int flags)
        {
            // The message comes from a TextID here. The two error types use the Grp animation
            // states with a single OK button; other types get numbered buttons and State.Init.
            // This overload has no default flags.
            onClick_ = onClick;
            type_ = type;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_);
            Transform trans = obj.transform;

            switch (type_) {

            case Type.OneLineError:
                // OneLineError is index 1, so the Aime and MultiLineError contents are hidden.
                contents_[0].SetActive(false);
                contents_[2].SetActive(false);
                button0_ = createButton(trans, NameOK, CommonDialogButton.Type.OK, onClickOK);
                // setText does nothing if the content has no direct TXT_Dialog child with an
                // MU3Text.
                setText(trans, TextIDEnum.getText(textId));
                mode_.set(State.GrpInit);
                break;

            case Type.MultiLineError:
                // MultiLineError is index 2, so the Aime and OneLineError contents are hidden.
                contents_[0].SetActive(false);
                contents_[1].SetActive(false);
                button0_ = createButton(trans, NameOK, CommonDialogButton.Type.OK, onClickOK);
                setText(trans, TextIDEnum.getText(textId));
                mode_.set(State.GrpInit);
                break;

            default:
                createButtonsAsNum(trans, numButtons);
                setText(trans, TextIDEnum.getText(textId));
                mode_.set(State.Init);
                break;
            }
        }

        /// <summary>
        /// ダイアログを初期化します。（GUIではまだ使われていない系統の機能）
        /// </summary>
        /// <param name="msg">メッセージ</param>
        /// <param name="numButtons">ボタンの数（見えなくしていないだけ）</param>
        /// <param name="onClick">ボタン押下時の処理</param>
        /// <param name="timeout">制限時間</param>
        /// <param name="flags">実行時のオプション</param>
        public void initialize(string msg, int numButtons, Action<MU3Dialog, int> onClick, float timeout = -1.0f, int flags = Flag_AutoDestroy, Action<MU3Dialog> onUpdate = null)
        {
            // This overload is where onUpdate_ is stored (the TextID overload forwards to it).
            // Update calls onUpdate_ every frame after mode_.update.
            onClick_ = onClick;
            type_ = Type.Error;
            timeout_ = timeout;
            flags_ = flags;
            onUpdate_ = onUpdate;

            GameObject obj = enableContent((int)type_);
            Transform trans = obj.transform;

            // Unlike setText, this lookup does not check for a missing child, so the Error content
            // must have TXT_Dialog directly under it.
            mainContent_ = trans.Find(NameText).GetComponent<MU3Text>();
            mainContent_.text = msg;

            createButtonsAsNum(trans, numButtons);
            mode_.set(State.Init);
        }

        /// <summary>
        /// 投入クレジットを促すダイアログを初期化します。
        /// </summary>
        /// <param name="needs"> 処理に必要なクレジット数</param>
        /// <param name="onClick">ボタン押下時の処理</param>
        public void initializeCredit(int needs, Action<MU3Dialog, int> onClick, bool warnCredits)
        {
            // Credit prompt with no timeout, since -1 skips the countdown in Init_Proc. The fixed
            // flags deliver the answer after the out animation and then destroy the object.
            onClick_ = onClick;
            type_ = Type.Credit;
            timeout_ = -1;
            flags_ = Flag_AutoDestroy | Flag_DelayClick;

            GameObject obj = enableContent((int)type_);
            Transform trans = obj.transform;

            // With a positive cost the dialog waits for credit. The Cancel button answers
            // Result_No, and procCredit answers Result_Yes once enough is in, matching
            // CreditState.Insert and CreditState.Enough.
            if (0 < needs) {
                // クレジットが足りてないときはクレジット投入を促すように
                Transform transCreditText = trans.findChildRecursive(NameTextCredit);

                if (null != transCreditText) {
                    transCreditText.gameObject.SetActive(false);
                }

                // Three buttons means Yes and No are hidden and the OK slot becomes a Cancel
                // button stored in button1_.
                createButtonsAsNum(trans, 3);

                // The builder is shared through CommonContext and appended to. This first
                // AppendFormat expects it to be empty, and sb.Length = 0 below clears it before
                // the second message.
                StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

                MU3Text textNeeds = trans.findChildRecursive<MU3Text>(NameCreditNeeds);
                textNeeds.text = sb.AppendFormat(FormatCreditNeeds, needs).ToString();

                // クレジットを減算しますよ。と表示される
                MU3Text textConsume = trans.findChildRecursive<MU3Text>(NameCreditConsume);

                if (warnCredits) {
                    sb.Length = 0;
                    textConsume.text = sb.AppendFormat(FormatCreditConsume, needs).ToString();
                } else {
                    // Without warnCredits the consume label is hidden instead of being filled.
                    textConsume.gameObject.SetActive(false);
                }

                MU3UICounter counter = trans.findChildRecursive<MU3UICounter>(NameCreditCount);
                Transform transCreditInfo = trans.findChildRecursive(NameInsertCoins);
                Transform transEMoneyInfo = trans.findChildRecursive(NameEMoneyUsable);
                // The slot Images are turned off. procCredit instantiates the info prefabs under
                // these slots while credit is short.
                Utility.disableImageComponent(transCreditInfo);
                Utility.disableImageComponent(transEMoneyInfo);
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            } else {
                // With a cost of zero or less, the whole credit block is hidden and a plain Yes/No
                // pair asks the question.
                Transform transCredit = trans.findChildRecursive(NameCreditRoot);

                if (null != transCredit) {
                    transCredit.gameObject.SetActive(false);
                }

                createButtonsAsNum(trans, 2);
            }

            mode_.set(State.Init);
        }

        /// <summary>
        /// 印刷確認画面を初期化します。
        /// </summary>
        /// <param name="needs">印刷必要枚数</param>
        /// <param name="card">印刷物を模した画像のゲーム オブジェクト</param>
        /// <param name="onClick">ボタン押下時の処理</param>
        /// <param name="timeout">制限時間</param>
        /// <param name="flags">実行時のオプション</param>
        public void initializeCard(int needs, GameObject card, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick, bool isSelectgacha = false)
        {
            // Print confirmation with a card image; type_ is PrintCredit on both paths. The credit
            // path below follows initializeCredit.
            onClick_ = onClick;
            type_ = Type.PrintCredit;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_);
            Transform trans = obj.transform;

            card.transform.localScale = CardScale;

            // A cost of zero or less needs no credit: the credit block is hidden and Yes/No
            // decides.
            if (needs <= 0) {
                Transform transCreditRoot = trans.findChildRecursive(NameCreditRoot);

                if (null != transCreditRoot) {
                    transCreditRoot.gameObject.SetActive(false);
                }

                createButtonsAsNum(trans, 2);
                Image imaCard = trans.findChildRecursive<Image>(NameCard);
                imaCard.enabled = false;
                // The slot's own Image is disabled so that the card parented into it is what
                // shows.
                card.transform.SetParent(imaCard.transform, false);

                MU3Text content = trans.findChildRecursive<MU3Text>(NameText);

                // isSelectgacha only changes which no-cost print message is shown.
                content.text = isSelectgacha ?
                                 TextIDEnum.getText(TextID.SelectGachaPrint) : TextIDEnum.getText(TextID.Prints);
            } else {
                // クレジットが足りてないときはクレジット投入を促すように
                Transform transCreditText = trans.findChildRecursive(NameTextCredit);

                if (null != transCreditText) {
                    transCreditText.gameObject.SetActive(false);
                }

                // Cancel-only layout. The Yes answer comes from procCredit once enough credit is
                // in.
                createButtonsAsNum(trans, 3);
                MU3UICounter counter = trans.findChildRecursive<MU3UICounter>(NameCreditCount);
                Transform transCreditInfo = trans.findChildRecursive(NameInsertCoins);
                Transform transEMoneyInfo = trans.findChildRecursive(NameEMoneyUsable);
                Image imaCard = trans.findChildRecursive<Image>(NameCard);
                imaCard.enabled = false;
                card.transform.SetParent(imaCard.transform, false);

                MU3Text content = trans.findChildRecursive<MU3Text>(NameText);
                content.text = TextIDEnum.getText(TextID.Print);

                // ビューポートのスケールに変更を加えていると画面が買える前の位置に戻る（AU では解像度変更を伴う）
                RectTransform rectTransfrom = obj.GetComponent<RectTransform>();
                window0_.set(rectTransfrom);
                window1_.set(rectTransfrom);

                // クレジットを減算しますよ。
                StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

                // NameNumerator has the same name as NameCreditNeeds, so this fills the shortfall
                // label. Both labels are optional here and are skipped when missing.
                MU3Text textNeeds = trans.findChildRecursive<MU3Text>(NameNumerator);

                if (null != textNeeds) {
                    textNeeds.text = sb.AppendFormat(FormatCreditNeeds, needs).ToString();
                    sb.Length = 0;
                }

                MU3Text textConsume = trans.findChildRecursive<MU3Text>(NameCreditConsume);

                if (null != textConsume) {
                    textConsume.text = sb.AppendFormat(FormatCreditConsume, needs).ToString();
                }

                Utility.disableImageComponent(transCreditInfo);
                Utility.disableImageComponent(transEMoneyInfo);
                // The coroutine runs on this MonoBehaviour, so it stops when the object is
                // destroyed. It also ends itself once Flag_End is set.
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            }

            mode_.set(State.Init);
        }

        /// <summary>
        /// ホロ仕様の印刷確認画面を初期化します。
        /// </summary>
        /// <param name="needs">必要とするクレジット数です。</param>
        /// <param name="isHolo">ホロ仕様なら true</param>
        /// <param name="card">テスト印刷画像</param>
        /// <param name="onClick">ボタン押下時の処理</param>
        /// <param name="timeout">制限時間</param>
        /// <param name="flags">実行時のオプション</param>
        public void initializeCardPrint(int needs, bool isHolo, GameObject card, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // isHolo picks the HoloCredit content and otherwise the PrintStart content.
            // enableContent gets adjust false, and the windows are set further down.
            onClick_ = onClick;
            type_ = isHolo ? Type.HoloCredit : Type.PrintStart;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_, false);
            Transform trans = obj.transform;

            // needs -1 gives one OK button with the check label hidden, 0 gives a Yes/No pair, and
            // any other value gives the Cancel-only layout. For example, needs 2 gives Cancel plus
            // the credit wait started further down.
            switch (needs) {

            case -1:
                createButtonsAsNum(trans, 1);
                Transform transCheck = trans.findChildRecursive(NameCheck);

                if (null != transCheck) {
                    transCheck.gameObject.SetActive(false);
                }
                break;

            case 0:
                createButtonsAsNum(trans, 2);
                break;

            default:
                createButtonsAsNum(trans, 3);
                break;
            }

            MU3UICounter counter = trans.findChildRecursive<MU3UICounter>(NameCreditCount);
            Transform transCreditInfo = trans.findChildRecursive(NameInsertCoins);
            Transform transEMoneyInfo = trans.findChildRecursive(NameEMoneyUsable);

            card.transform.localScale = CardScale;

            // Both -1 and 0 hide the credit block.
            if (needs <= 0) {
                Transform transCreditRoot = trans.findChildRecursive(NameCreditRoot);

                if (null != transCreditRoot) {
                    transCreditRoot.gameObject.SetActive(false);
                }
            }

            Image imaCard = trans.findChildRecursive<Image>(NameCard);
            imaCard.enabled = false;
            card.transform.SetParent(imaCard.transform, false);

            // ビューポートのスケールに変更を加えていると画面が買える前の位置に戻る（AU では解像度変更を伴う）
            RectTransform rectTransfrom = obj.GetComponent<RectTransform>();
            window0_.set(rectTransfrom);
            window1_.set(rectTransfrom);

            // クレジットを減算しますよ。
            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

            MU3Text textNeeds = trans.findChildRecursive<MU3Text>(NameNumerator);

            if (null != textNeeds) {
                textNeeds.text = sb.AppendFormat(FormatCreditNeeds, needs).ToString();
                sb.Length = 0;
            }

            MU3Text textConsume = trans.findChildRecursive<MU3Text>(NameCreditConsume);

            if (null != textConsume) {
                // ホロ印刷の場合、常に（クレジット額取得問わず）１クレジットしか減らさない
                textConsume.text = sb.AppendFormat(FormatCreditConsume, 1).ToString();
            }

            Utility.disableImageComponent(transCreditInfo);
            Utility.disableImageComponent(transEMoneyInfo);

            // Only a positive cost starts procCredit. Otherwise the print-confirm cue plays at
            // once, and the dialog waits for a button press or the timeout.
            if (0 < needs) {
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            } else {
                // 本来クレジット投入無しで印刷できるとしたら、もっと先に処理されているはず。
                CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance.SoundManager.play(
                        CardMaker.Common.Sound.SoundManager.Project.MU3, CuePrintConfirm, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
            }

            mode_.set(State.Init);
        }

        /// <summary>
        /// 印刷物がすぐに印刷できないことを知らせるダイアログを初期化します
        /// </summary>
        /// <param name="needs">必要とするクレジット数です。</param>
        /// <param name="timeout">制限時間</param>
        /// <param name="card">プリント内容が印字された画像</param>
        /// <param name="onClick">ボタン押下時の処理</param>
        /// <param name="flags">実行時のオプション</param>
        public void initializeHoloPrintTimeout(int needs, GameObject card, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy)
        {
            // type_ is always HoloCredit here. The default flags lack Flag_DelayClick, so unless
            // the caller passes it, the callback runs inside invoke before the out animation
            // starts.
            onClick_ = onClick;
            type_ = Type.HoloCredit;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_, false);
            Transform trans = obj.transform;

            // Only 0 gets the Yes/No pair. Any other value, negative ones included, uses the
            // Cancel-only layout, while procCredit is started only for a positive cost.
            switch (needs) {

            case 0:
                createButtonsAsNum(trans, 2);
                break;

            default:
                createButtonsAsNum(trans, 3);
                break;
            }

            MU3UICounter counter = trans.findChildRecursive<MU3UICounter>(NameCreditCount);
            Transform transCreditInfo = trans.findChildRecursive(NameInsertCoins);
            Transform transEMoneyInfo = trans.findChildRecursive(NameEMoneyUsable);

            card.transform.localScale = CardScale;

            if (needs <= 0) {
                Transform transCreditRoot = trans.findChildRecursive(NameCreditRoot);

                if (null != transCreditRoot) {
                    transCreditRoot.gameObject.SetActive(false);
                }
            }

            Image imaCard = trans.findChildRecursive<Image>(NameCard);
            imaCard.enabled = false;
            card.transform.SetParent(imaCard.transform, false);

            // ビューポートのスケールに変更を加えていると画面が買える前の位置に戻る（AU では解像度変更を伴う）
            RectTransform rectTransfrom = obj.GetComponent<RectTransform>();
            window0_.set(rectTransfrom);
            window1_.set(rectTransfrom);

            // クレジットを減算しますよ。
            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

            MU3Text textNeeds = trans.findChildRecursive<MU3Text>(NameNumerator);

            if (null != textNeeds) {
                textNeeds.text = sb.AppendFormat(FormatCreditNeeds, needs).ToString();
                sb.Length = 0;
            }

            MU3Text textConsume = trans.findChildRecursive<MU3Text>(NameCreditConsume);

            if (null != textConsume) {
                // As in initializeCardPrint, the consume label states one credit whatever needs
                // is.
                textConsume.text = sb.AppendFormat(FormatCreditConsume, 1).ToString();
            }

            Utility.disableImageComponent(transCreditInfo);
            Utility.disableImageComponent(transEMoneyInfo);

            if (0 < needs) {
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            } else {
                // 本来クレジット投入無しで印刷できるとしたら、もっと先に処理されているはず。
                CardMaker.Common.ContextBase<CardMaker.Common.CommonContext>.Instance.SoundManager.play(
                        CardMaker.Common.Sound.SoundManager.Project.MU3, CuePrintConfirm, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
            }

            mode_.set(State.Init);
        }

        /// <summary>
        /// QR読み込みが成功したと知らせる画面を初期化します。
        /// </summary>
        /// <param name="card">カード画像</param>
        /// <param name="numButtons">ボタンの数（見えなくしていないだけ）</param>
        /// <param name="onClick">ボタン押下時の処理</param>
        /// <param name="timeout">制限時間</param>
        /// <param name="flags">実行時のオプション</param>
        public void initializeQR(GameObject card, int numButtons, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // Shows the read card with numButtons buttons; no message text is set here.
            onClick_ = onClick;
            type_ = Type.QR;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_, false);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, numButtons);

            card.transform.localScale = CardScale;
            Image imaCard = trans.findChildRecursive<Image>(NameCard);
            imaCard.enabled = false;
            card.transform.SetParent(imaCard.transform, false);

            // ビューポートのスケールに変更を加えていると画面が買える前の位置に戻る（AU では解像度変更を伴う）
            RectTransform rectTransfrom = obj.GetComponent<RectTransform>();
            window0_.set(rectTransfrom);
            window1_.set(rectTransfrom);

            mode_.set(State.Init);
        }

        /// <summary>
        /// 予約できたことを知らせる画面を初期化します。
        /// </summary>
        /// <param name="card">カード画像</param>
        /// <param name="onClick">ボタン押下時の処理</param>
        /// <param name="timeout">制限時間</param>
        /// <param name="flags">実行時のオプション</param>
        public void initializePrintReserved(GameObject card, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // Reports a reserved print: one OK button, the reserved count over the MaxPrints
            // limit, and the reserved cue played during setup.
            onClick_ = onClick;
            type_ = Type.PrintReserved;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_, false);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, 1);

            card.transform.localScale = CardScale;

            MU3Context context = MU3Context.Instance;
            MU3Text textReserved = trans.findChildRecursive<MU3Text>(NameNumerator);

            if (null != textReserved && context) {
                textReserved.text = context.UIHeader.PrintQueue.NumReserved.ToString();
            }

            MU3Text textDenominator = trans.findChildRecursive<MU3Text>(NameDenominator);

            if (null != textDenominator && context) {
                StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;
                // For example, with NumReserved 2 and MaxPrints 5 the two labels read 2 and /5枚.
                textDenominator.text = sb.AppendFormat(FormatReservedDenominator, MU3Static.Settings.MaxPrints).ToString();
            }

            Image imaCard = trans.findChildRecursive<Image>(NameCard);
            imaCard.enabled = false;
            card.transform.SetParent(imaCard.transform, false);

            // ビューポートのスケールに変更を加えていると画面が買える前の位置に戻る（AU では解像度変更を伴う）
            RectTransform rectTransfrom = obj.GetComponent<RectTransform>();
            window0_.set(rectTransfrom);
            window1_.set(rectTransfrom);

            // This cue plays at setup, in addition to the common SE that Init_Init plays on entry.
            ContextBase<CommonContext>.Instance.SoundManager.play(
                    CardMaker.Common.Sound.SoundManager.Project.MU3, CuePrintReserved, 1.0f, false, CardMaker.Common.Sound.Priority.SE);

            mode_.set(State.Init);
        }


        /// <summary>
        /// スキップチケット使用の確認画面を初期化する
        /// </summary>
        public void initializeSkipPrint(int numAlmighty, GameObject card, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // Skip-ticket confirmation: a Yes/No pair plus the almighty jewel count. The builder
            // is appended to once here, so it must start empty.
            onClick_ = onClick;
            type_ = Type.SkipPrint;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_, false);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, 2);

            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

            TextMeshProUGUI num = trans.findChildRecursive<TextMeshProUGUI>(NameNumAlmighty);
            num.text = sb.AppendFormat(FormatNumAlmighty, numAlmighty).ToString();

            card.transform.localScale = CardScale;

            Image imaCard = trans.findChildRecursive<Image>(NameCard);
            imaCard.enabled = false;
            card.transform.SetParent(imaCard.transform, false);

            // ビューポートのスケールに変更を加えていると画面が買える前の位置に戻る（AU では解像度変更を伴う）
            RectTransform rectTransform = obj.GetComponent<RectTransform>();
            window0_.set(rectTransform);
            window1_.set(rectTransform);

            mode_.set(State.Init);
        }


        /// <summary>
        /// ガチャの選択画面を初期化する
        /// </summary>
        public void initializeGachaDialog(int needs, int numAlmighty, int titlePattern, Sprite banner, bool useBook, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // titlePattern selects the title image pattern, and banner is shown as given.
            onClick_ = onClick;
            type_ = Type.Gacha;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_, false);
            Transform trans = obj.transform;

            // Yes/No is set up first and replaced below by the Cancel-only layout when a cost is
            // due. createButtonsAsNum hides the slots it does not use and reassigns both buttons,
            // so the later call decides the layout.
            createButtonsAsNum(trans, 2);

            MU3UIImageChanger title = trans.findChildRecursive<MU3UIImageChanger>(NameTextTitle);
            title.patternNumber = titlePattern;

            Image imaBanner = trans.findChildRecursive<Image>(NameBanner);
            imaBanner.sprite = banner;

            // useBook can only turn the SSR marker on here. With false, the marker keeps the
            // prefab's own state.
            if (useBook) {
                Transform SSR = trans.findChildRecursive(NameSSR);

                if (null != SSR) {
                    SSR.gameObject.SetActive(true);
                }
            }

            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

            TextMeshProUGUI num = trans.findChildRecursive<TextMeshProUGUI>(NameNumAlmighty);
            num.text = sb.AppendFormat(FormatNumAlmighty, numAlmighty).ToString();

            if (0 < needs) {
                Transform transCreditText = trans.findChildRecursive(NameTextCredit);

                if (null != transCreditText) {
                    transCreditText.gameObject.SetActive(false);
                }

                createButtonsAsNum(trans, 3);
                MU3Text content = trans.findChildRecursive<MU3Text>(NameCreditConsume);

                // The almighty text is already in the shared builder, so it is cleared first. With
                // needs 3 the label reads 3クレジット消費します.
                sb.Length = 0;
                content.text = sb.AppendFormat(FormatCreditConsume, needs).ToString();

                MU3UICounter counter = trans.findChildRecursive<MU3UICounter>(NameCreditCount);
                Transform transCreditInfo = trans.findChildRecursive(NameInsertCoins);
                Transform transEMoneyInfo = trans.findChildRecursive(NameEMoneyUsable);

                Utility.disableImageComponent(transCreditInfo);
                Utility.disableImageComponent(transEMoneyInfo);
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            } else {
                Transform transCredit = trans.findChildRecursive(NameCreditRoot);

                if (null != transCredit) {
                    transCredit.gameObject.SetActive(false);
                }

                createButtonsAsNum(trans, 2);
            }

            // ビューポートのスケールに変更を加えていると画面が買える前の位置に戻る（AU では解像度変更を伴う）
            RectTransform rectTransfrom = obj.GetComponent<RectTransform>();
            window0_.set(rectTransfrom);
            window1_.set(rectTransfrom);

            mode_.set(State.Init);
        }

        /// <summary>
        /// Ticket-paid gacha. rollCountType is both the title pattern and the index into
        /// MU3Static.GachaTicketCost, so it must be a valid index there.
        /// </summary>
        public void initializeFreeGachaDialog(int rollCountType,  MU3UserItem ticket, GachaData gachaData, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = Type.GachaFree;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_, false);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, 2);

            // Title表示
            var title = trans.findChildRecursive<MU3UIImageChanger>(NameTextTitle);
            title.patternNumber = rollCountType;


            var banner = trans.findChildRecursive<Image>(NameBanner);
            banner.sprite = MU3ResourceManager.loadGachaBannerImage(gachaData.GetID(), MU3ResourceManager.UIResourceSize.S);

            var gachaTicket = trans.findChildRecursive<Image>(NameGachaTicket);
            // The ticket image and owned count come from the passed item, and the needed count
            // comes from the cost table.
            gachaTicket.sprite = MU3ResourceManager.loadGachaTicketImage(ticket.ID);

            var ticketNum  = trans.findChildRecursive<MU3UICounter>(NameNeedGachaTicketCount);
            ticketNum.CounterAsInt = MU3Static.GachaTicketCost[rollCountType];


            var ownTicketNum  = trans.findChildRecursive<TextMeshProUGUI>(NameOwnGachaTicketCount);
            ownTicketNum.text = ticket.Stock.ToString();
            // Repeats the Yes/No setup from above with the same result.
            createButtonsAsNum(trans, 2);

            RectTransform rectTransfrom = obj.GetComponent<RectTransform>();
            window0_.set(rectTransfrom);
            window1_.set(rectTransfrom);

            mode_.set(State.Init);
        }

        /// <summary>
        /// 図鑑ガチャの選択画面を初期化する
        /// </summary>
        public void initializeBookGachaDialog(int rollCountType, int numAlmighty, MU3User.Book book, Sprite banner, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // Book gacha: the needed ticket count is fixed at 1, and the owned count comes from
            // the book item's Stock.
            onClick_ = onClick;
            type_ = Type.GachaBook;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_, false);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, 2);

            MU3UIImageChanger title = trans.findChildRecursive<MU3UIImageChanger>(NameTextTitle);
            title.patternNumber = rollCountType;

            Image imaBanner = trans.findChildRecursive<Image>(NameBanner);
            imaBanner.sprite = banner;

            MU3UICounter ticketNum  = trans.findChildRecursive<MU3UICounter>(NameNeedGachaTicketCount);
            ticketNum.CounterAsInt = 1;

            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

            TextMeshProUGUI num = trans.findChildRecursive<TextMeshProUGUI>(NameNumAlmighty);
            num.text = sb.AppendFormat(FormatNumAlmighty, numAlmighty).ToString();

            MU3Text ownBookNum = trans.findChildRecursive<MU3Text>(NameTextNumber);
            // Cleared because the almighty text went into the builder first. With Stock 4 the
            // label reads （ 4 個 所持 ）.
            sb.Length = 0;
            ownBookNum.text = sb.AppendFormat("（ {0} 個 所持 ）", book.item_.Stock).ToString();

            createButtonsAsNum(trans, 2);

            RectTransform rectTransfrom = obj.GetComponent<RectTransform>();
            window0_.set(rectTransfrom);
            window1_.set(rectTransfrom);

            mode_.set(State.Init);
        }

        /// <summary>
        /// ガチャ印刷の画面を初期化する
        /// </summary>
        public void initializeGachaPrintDialog(GameObject prefabCard, MU3UICard.CardData[] cardData, int printNum, int numButtons, int numAlmighty, Action<MU3Dialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // Gacha result screen. Up to 11 card slots are filled from cardData, a partly filled
            // group of slots is shifted into line, the background is shortened for fewer cards,
            // and EcoInit drives the animation.
            onClick_ = onClick;
            type_ = Type.GachaPrint;
            timeout_ = timeout;
            flags_ = flags;

            GameObject obj = enableContent((int)type_, false);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, numButtons);

            var cnt = CommonContext.Instance;
            StringBuilder sb = cnt.StringBuilder;

            TextMeshProUGUI num = trans.findChildRecursive<TextMeshProUGUI>(NameNumAlmighty);
            num.text = sb.AppendFormat(FormatNumAlmighty, numAlmighty).ToString();


            // Slot names in order. The alignment below treats Card_01, Card_05 and Card_09 as the
            // starts of groups.
            string[] cards = new string[] { "Card_01", "Card_02", "Card_03", "Card_04", "Card_05", "Card_06", "Card_07", "Card_08", "Card_09", "Card_10", "Card_11" };

            for (int i = 0; i < cards.Length; ++i) {
                Transform transCards = trans.findChildRecursive(cards[i]);
                Utility.disableImageComponent(transCards);
                transCards.localScale = Vector3.one;

                // Every slot first has its Image disabled and its scale reset. A card is added
                // only for indexes below printNum with a positive id, so cardData is read only up
                // to min(printNum, 11) entries.
                if (printNum <= i || cardData[i].cardId_ <= 0) {
                    continue;
                }

                Sprite img = MU3ResourceManager.loadCharaCardImage(cardData[i].cardId_, UiResourceKindID.Card, MU3ResourceManager.UIResourceSize.S);
                // A new card is instantiated each time this runs, with both print covers turned
                // off.
                MU3UICard uiCard = Utility.Instantiate(prefabCard, transCards).GetComponent<MU3UICard>();
                uiCard.set(cardData[i], img, false, false);
                uiCard.setNoPrintCover(false);
                uiCard.setPrintableCover(false);
            }

            Transform transCard1 = trans.findChildRecursive(cards[0]);
            Transform transCard2 = trans.findChildRecursive(cards[1]);
            Transform transCard9 = trans.findChildRecursive(cards[8]);
            Transform transCard10 = trans.findChildRecursive(cards[9]);

            // Offsets are measured against the content's own x. leftPosX and rightPosX use Card_02
            // and Card_01, centerPosX uses their midpoint, and the values ending in 2 use Card_09
            // and Card_10 for the last group.
            float leftPosX = trans.localPosition.x - transCard2.localPosition.x;
            float centerPosX = trans.localPosition.x - (transCard1.localPosition.x + transCard2.localPosition.x) / 2;
            float rightPosX = trans.localPosition.x - transCard1.localPosition.x;
            float centerPosX2 = trans.localPosition.x - (transCard9.localPosition.x + transCard10.localPosition.x) / 2;
            float rightPosX2 = trans.localPosition.x - transCard9.localPosition.x;

            float alignPosX = 0f;

            int alignIndex = 0;


            // Counts 1–3 shift from slot 0, 5–7 from slot 4, and 9–10 from slot 8. Any other
            // count, such as 0, 4, 8 or 11, takes the default with no shift. For example, printNum
            // 6 adds centerPosX to Card_05 through Card_11 and leaves Card_01–Card_04 in place.
            switch (printNum) {
            case 1:
                    alignIndex = 0;
                    alignPosX = rightPosX;
                    break;

                case 2:
                    alignIndex = 0;
                    alignPosX = centerPosX;
                    break;
                case 3:
                    alignIndex = 0;
                    alignPosX = leftPosX;
                    break;

                case 5:
                    alignIndex = 4;
                    alignPosX = rightPosX;
                    break;

                case 6:
                    alignIndex = 4;
                    alignPosX = centerPosX;
                    break;

                case 7:
                    alignIndex = 4;
                    alignPosX = leftPosX;
                    break;

                case 9:
                    alignIndex = 8;
                    alignPosX = rightPosX2;
                    break;
                case 10:
                    alignIndex = 8;
                    alignPosX = centerPosX2;
                    break;
                default:
                    alignIndex = 0;
                    alignPosX = 0;
                    break;


            }

            // The shift applies to every slot from alignIndex to the end, empty ones included.
            for (int i = alignIndex; i < cards.Length; ++i) {
                Transform transCards = trans.findChildRecursive(cards[i]);
                transCards.localPosition += new Vector3(alignPosX, 0);
            }

            RectTransform card1Rt = trans.findChildRecursive(cards[0]).GetComponent<RectTransform>();
            float posY = card1Rt.sizeDelta.y;

            float extendSizeDeltwY = 0.0f;

            // posY is Card_01's height. With a height of 300, printNum 9–11 keeps the background,
            // 5–8 removes 300, 1–4 removes 600, and 0 or less removes 1300. After halving below,
            // these become 0, -150, -300 and -650.
            if (printNum <= 8) {
                extendSizeDeltwY -= posY;
            }

            if (printNum <= 4) {
                extendSizeDeltwY -= posY;
            }

            if (printNum <= 0) {
                extendSizeDeltwY -= posY + 400;
            }

            extendSizeDeltwY /= 2;

            // BG_Gacha　の高さを変更
            RectTransform bgGachaRt = trans.GetComponent<RectTransform>();
            bgGachaRt.sizeDelta = new Vector2(bgGachaRt.sizeDelta.x, bgGachaRt.sizeDelta.y + extendSizeDeltwY);

             // Null_Card　も移動
            RectTransform nullCardRt = trans.findChildRecursive("Null_Card").GetComponent<RectTransform>();
            Vector3 nullCardPos = nullCardRt.GetComponent<RectTransform>().anchoredPosition3D;
            // Null_Card moves by an eighth of the halved change; for example, -300 moves it by
            // -37.5 on y.
            nullCardRt.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(nullCardPos.x, nullCardPos.y + extendSizeDeltwY / 8, nullCardPos.z);




            MU3Text content = trans.findChildRecursive<MU3Text>(NameText);


            // The message depends on whether any cards were drawn and on whether there are two
            // buttons. The two-button versions ask for a confirmation.
            TextID nextJewelReset = printNum <= 0 ? (numButtons < 2 ? TextID.NoPrints : TextID.AskNoPrints) :
                                                    (numButtons < 2 ? TextID.Prints : TextID.AskPrints);


            content.text = TextIDEnum.getText(nextJewelReset);

            // ビューポートのスケールに変更を加えていると画面が買える前の位置に戻る（AU では解像度変更を伴う）
            RectTransform rectTransfrom = obj.GetComponent<RectTransform>();
            window0_.set(rectTransfrom);
            window1_.set(rectTransfrom);

            // EcoInit fires the EcoIn trigger on entry and then counts down the same way as Init.
            mode_.set(State.EcoInit);
        }

        /// <summary>
        /// ガチャ印刷の選択画面を初期化する
        /// </summary>
        public void initializeGachaSelectPrintDialog(Action<MU3Dialog, int> onClick)
        {
            // Hides every active content first, because this can open over another content on the
            // same dialog object. No timeout, and a Yes/No pair.
            onClick_ = onClick;
            type_ = Type.GachaSelect;
            timeout_ = -1;
            flags_ = Flag_AutoDestroy | Flag_DelayClick;

            // 他のコンテンツが表示中なら全て非表示にする
            foreach (GameObject content in contents_) {
                if (content.activeSelf) {
                    content.SetActive(false);
                }
            }

            GameObject obj = enableContent((int)type_);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, 2);

            mode_.set(State.Init);
        }


        /// <summary>
        /// ポイント消費のポイント選択ダイアログを初期化する
        /// </summary>
        public void initializeConvertSelectPoiuntDialog(Action<MU3Dialog, int> onClick)
        {
            onClick_ = onClick;
            type_ = Type.ConvertSelectPoint;
            // Fixed 20-second timeout. Because Init_Proc fires at -1, Result_OK arrives about 21
            // seconds after entry if OK is not pressed.
            timeout_ = 20.0f;
            flags_ = Flag_AutoDestroy | Flag_DelayClick;

            GameObject obj = enableContent((int)type_);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, 1);

            mode_.set(State.Init);
        }

        public void initializeSupplyConfirmDialog(Action<MU3Dialog, int> onClick)
        {
            onClick_ = onClick;
            type_ = Type.SupplyConfirm;
            // The timeout is read from the Supply timer setting.
            timeout_ = TimerIDEnum.getValue(TimerID.Supply);
            flags_ = Flag_AutoDestroy | Flag_DelayClick;

            GameObject obj = enableContent((int)type_);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, 2);

            mode_.set(State.Init);
        }

        public void initializeSupplyInfoDialog(Action<MU3Dialog, int> onClick)
        {
            onClick_ = onClick;
            type_ = Type.SupplyInfo;
            timeout_ = TimerIDEnum.getValue(TimerID.Supply);
            flags_ = Flag_AutoDestroy | Flag_DelayClick;

            GameObject obj = enableContent((int)type_);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, 1);

            mode_.set(State.Init);
        }

        public void initializeSupplyEndDialog(Action<MU3Dialog, int> onClick)
        {
            onClick_ = onClick;
            type_ = Type.SupplyEnd;
            // SupplyEnd uses the GameEnd timer value instead of Supply.
            timeout_ = TimerIDEnum.getValue(TimerID.GameEnd);
            flags_ = Flag_AutoDestroy | Flag_DelayClick;

            GameObject obj = enableContent((int)type_);
            Transform trans = obj.transform;

            createButtonsAsNum(trans, 1);

            mode_.set(State.Init);
        }


        #endregion methods

        #region MonoBehaviour
        /// <summary>
        /// 初期化
        /// </summary>
        void Awake()
        {
            // mode_ is created here, so the initialize methods can only run once Awake has run on
            // this object.
            mode_ = new Mode<MU3Dialog, State>(this);
        }

        /// <summary>
        /// 状態更新
        /// </summary>
        void Update()
        {
            // The current state's work runs first, and onUpdate_ then sees the dialog as it is
            // after that.
            mode_.update();

            if ((null != onUpdate_)) {
                onUpdate_(this);
            }
        }

        void OnDestroy()
        {
            // Turns the shared e-money menu off if this dialog turned it on, so destroying the
            // dialog mid-wait does not leave the menu enabled.
            enableEMoney(false);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        void Init_Init()
        {
            // Restarts the countdown from timeout_ each time the Init state is entered.
            time_ = timeout_;

            animator_.SetTrigger(CommonStatic.AnimID_In);

            if (CommonContext.Exists) {
                CommonContext.Instance.SoundManager.play(
                        CardMaker.Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.COMMON_SE, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
            }
        }

        /// <summary>
        /// 処理
        /// </summary>
        void Init_Proc()
        {
            // A timeout of zero or less (the credit dialogs use -1) disables the countdown.
            // Otherwise the answer becomes Result_Yes once time_ reaches -1, one second after it
            // passes zero; for example, timeout_ 10 fires after about 11 seconds.
            if (0f < timeout_) {
                time_ -= Time.deltaTime;

                if (time_ <= -1f) {
                    invoke(Result_Yes);
                }
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        void WaitCancel_Init()
        {
            var cnt = CommonContext.Instance;
            // The header timer is paused while waiting for e-money, and WaitCancel_Proc resumes it
            // when the close goes ahead.
            MU3Context.Instance.UIHeader.Timer.Pause = true;
        }

        /// <summary>
        /// 処理
        /// </summary>
        void WaitCancel_Proc()
        {
            // Holds the dialog open until the e-money status returns to Idle, so that closing
            // never cuts off a payment in progress.
            EMoney context = CommonContext.Instance.EMoney;

            if (EMoney.Status.Idle == context.getStatus()) {
                enableEMoney(false);

                // When Flag_DelayClick is off, invoke clears onClick_ after calling it, so here it
                // is still set only when the close came from end() with the callback kept. With
                // Flag_DelayClick on, End_Proc calls back instead.
                if (!check(Flag_DelayClick) && null != onClick_) {
                    onClick_(this, selected_);
                }

                MU3Context.Instance.UIHeader.Timer.Pause = false;

                // End then plays the out animation and finishes in End_Proc.
                mode_.set(State.End);
            }
        }

        /// <summary>
        /// 開始
        /// </summary>
        void End_Init()
        {
            // Aime skips the closing SE; every other type plays SUB_SE.
            animator_.SetTrigger(CommonStatic.AnimID_Out);

            if (CommonContext.Instance) {

                switch (type_) {

                case Type.Aime:
                    break;

                default:
                    CommonContext.Instance.SoundManager.play(
                            CardMaker.Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.SUB_SE, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
                    break;
                }
            }
        }

        /// <summary>
        /// 処理
        /// </summary>
        void End_Proc()
        {
            AnimatorStateInfo info = animator_.GetCurrentAnimatorStateInfo(0);

            // normalizedTime reaches 1 when the current clip on layer 0 ends. Until then the state
            // stays, and this check repeats each frame.
            if (1.0f <= info.normalizedTime) {
                mode_.set(State.None);

                // Destroy takes effect at the end of the frame, so the delayed callback below
                // still runs.
                if (check(Flag_AutoDestroy)) {
                    Destroy(gameObject);
                }

                // With Flag_DelayClick the answer arrives here after State.None is set, so IsEnd
                // is already true inside the callback.
                if (check(Flag_DelayClick) && null != onClick_) {
                    onClick_(this, selected_);
                }
            }
        }

        /// <summary>
        /// ２択ボタン用 開始
        /// </summary>
        void GrpInit_Init()
        {
            time_ = timeout_;

            // The Grp states serve the two error types with their own triggers. GrpInit_Proc
            // counts down the same way as Init_Proc.
            animator_.SetTrigger(CommonStatic.AnimID_GrpIn);
            CommonContext.Instance.SoundManager.play(CardMaker.Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.COMMON_SE, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
        }

        /// <summary>
        /// ２択ボタン用 処理
        /// </summary>
        void GrpInit_Proc()
        {
            if (0f < timeout_) {
                time_ -= Time.deltaTime;

                if (time_ <= -1f) {
                    invoke(Result_Yes);
                }
            }
        }

        /// <summary>
        /// ２択ボタン用 開始
        /// </summary>
        void GrpEnd_Init()
        {
            animator_.SetTrigger(CommonStatic.AnimID_GrpOut);
            CommonContext.Instance.SoundManager.play(CardMaker.Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.SUB_SE, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
        }

        /// <summary>
        /// ２択ボタン用 処理
        /// </summary>
        void GrpEnd_Proc()
        {
            // GrpEnd and EntryEnd reuse End_Proc, so waiting for the animation, auto-destroy and
            // the delayed callback behave the same.
            End_Proc();
        }

        /// <summary>
        /// Aime 用 開始
        /// </summary>
        void EntryInit_Init()
        {
            // Plays the common SE on entry. time_ is not reset in this state.
            animator_.SetTrigger(CommonStatic.AnimID_EntryIn);
            CommonContext.Instance.SoundManager.play(CardMaker.Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.COMMON_SE, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
        }

        /// <summary>
        /// Aime 用 開始
        /// </summary>
        void EntryEnd_Init()
        {
            // The entry window closes with its own trigger and without the closing SE.
            animator_.SetTrigger(CommonStatic.AnimID_EntryOut);
        }

        void EntryEnd_Proc()
        {
            End_Proc();
        }

        /// <summary>
        /// ガチャプリント用 初期化
        /// </summary>
        void EcoInit_Init()
        {
            // Gacha result opening: resets the countdown and fires EcoIn. EcoInit_Proc then counts
            // down exactly as Init_Proc does.
            time_ = timeout_;

            animator_.SetTrigger(CommonStatic.AnimID_EcoIn);

            if (CommonContext.Instance) {
                CommonContext.Instance.SoundManager.play(CardMaker.Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.COMMON_SE, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
            }

        }

        /// <summary>
        /// ガチャプリント用 処理
        /// </summary>
        void EcoInit_Proc()
        {
            Init_Proc();
        }
        #endregion MonoBehaviour

        #region privates
        GameObject enableContent(int type, bool adjust = true)
        {
            // Indexes by the type_ field; the type argument is not read.
            GameObject content = contents_[(int)type_];
            content.SetActive(true);

            // With adjust false, the caller hands the RectTransform to the windows itself after
            // setting up the content.
            if (adjust) {
                // ビューポートのスケールに変更を加えていると画面が買える前の位置に戻る（AU では解像度変更を伴う）
                RectTransform rectTransfrom = content.GetComponent<RectTransform>();
                window0_.set(rectTransfrom);
                window1_.set(rectTransfrom);
            }

            return content;
        }

        CommonDialogButton createButton(Transform parent, string name, CommonDialogButton.Type type, Action<MU3UIButton> onClick)
        {
            // Transform.Find with a plain name searches only direct children, so the slot must be
            // a direct child of parent.
            Transform t = parent.Find(name);
            t.gameObject.SetActive(true);
            Utility.disableImageComponent(t);
            var contamer = t.GetComponentInChildren<CommonDialogButton>();

            // The first use instantiates the prefab button inside the slot. Later uses find it
            // again with GetComponentInChildren.
            if (null == contamer) {
                contamer = Utility.Instantiate(prefabButton_, t).GetComponent<CommonDialogButton>();
                contamer.OnClick = onClick;
                contamer.ButtonType = type;
            } else {
                // Reuse needs enabled = true because disableUI turned the button off when the
                // previous answer was taken. reset() runs before the new handler and type are
                // assigned.
                contamer.enabled = true;
                contamer.reset();
                contamer.OnClick = onClick;
                contamer.ButtonType = type;
            }

            return contamer;
        }

        void setText(Transform parent, string message)
        {
            // A missing label or component leaves the dialog without text instead of failing.
            Transform t = parent.Find(NameText);

            if (null == t) {
                return;
            }

            var contamer = t.GetComponent<MU3Text>();

            if (null == contamer) {
                return;
            }

            contamer.gameObject.SetActive(true);
            contamer.text = message;
        }

        void disableButton(Transform parent, string name)
        {
            Transform t = parent.Find(name);
            t.gameObject.SetActive(false);
        }

        /// <summary>
        /// ボタン配置、番号方式
        /// </summary>
        void createButtonsAsNum(Transform transContent, int numButtons)
        {
            // Both references are cleared first, so a slot hidden by this layout does not keep a
            // button from an earlier call.
            button0_ = button1_ = null;

            // 1 gives an OK button in button0_ answering Result_OK. 2 gives Yes (0) in button0_
            // and No (1) in button1_, with OK hidden. 3 hides Yes and No and turns the OK slot
            // into a Cancel button in button1_ answering Result_No, leaving button0_ null. Any
            // other count hides all three.
            switch (numButtons) {

            case 1:
                disableButton(transContent, NameYes);
                disableButton(transContent, NameNo);
                button0_ = createButton(transContent, NameOK, CommonDialogButton.Type.OK, onClickOK);
                break;

            case 2:
                disableButton(transContent, NameOK);
                button0_ = createButton(transContent, NameYes, CommonDialogButton.Type.Yes, onClickYes);
                button1_ = createButton(transContent, NameNo, CommonDialogButton.Type.No, onClickNo);
                break;

            case 3:
                disableButton(transContent, NameYes);
                disableButton(transContent, NameNo);
                button1_ = createButton(transContent, NameOK, CommonDialogButton.Type.Cancel, onClickNo);
                break;

            default:
                disableButton(transContent, NameYes);
                disableButton(transContent, NameNo);
                disableButton(transContent, NameOK);
                break;
            }
        }

        bool check(int flag)
        {
            // True only when every bit of flag is set. For example, with flags_ 3, check(1) and
            // check(2) are true and check(4) is false.
            return flag == (flags_ & flag);
        }

        void set(int flag)
        {
            flags_ |= flag;
        }

        void reset(int flag)
        {
            flags_ &= ~flag;
        }

        /// <summary>
        /// 電子マネー取引メニューの有効／無効を切り替える
        /// </summary>
        void enableEMoney(bool enable)
        {
            // Does nothing when the flag already matches, so repeated calls from procCredit,
            // WaitCancel_Proc and OnDestroy change the menu once.
            if (enable == check(Flag_EMoney)) {
                return;
            }

            if (!CommonContext.Exists) {
                return;
            }

            var cc = CommonContext.Instance;

            // Enabling turns the menu on and makes it visible; disabling turns both off, and
            // Flag_EMoney follows.
            if (enable) {
                cc.ContextUI.UICredit.EnableEMoneyMenu = true;
                cc.ContextUI.UICredit.VisibleEMoneyMenu = true;

                set(Flag_EMoney);
            } else {
                cc.ContextUI.UICredit.EnableEMoneyMenu = false;
                cc.ContextUI.UICredit.VisibleEMoneyMenu = false;

                reset(Flag_EMoney);
            }
        }

        /// <summary>
        /// ダイアログで終了してるのに取引終わりのフレーム処理が走るまで画面邪魔などを防ぐ
        /// </summary>
        void disableEMoneyDeal(bool disableMenu)
        {

            if (!CommonContext.Exists) {
                return;
            }

            var cc = CommonContext.Instance;

            // true turns off only the menu, which setEndState uses when no e-money deal is
            // running. false turns off the deal instead while one is in progress.
            if (disableMenu) {
                cc.ContextUI.UICredit.EnableEMoneyMenu = false;
            } else {
                cc.ContextUI.UICredit.EnableEMoneyDeal = false;
            }
        }

        /// <summary>
        /// Waits for credit while the dialog is open and answers Yes by itself once enough is in.
        /// It only ever answers Yes; a No can only come from the Cancel button. Each pass works out
        /// the shortfall and shows it, e.g. needs 3 with 1 credit in gives 2, and with 4 in gives
        /// 0. The loop runs once per frame until the cost is met, the dialog ends or the coroutine is
        /// stopped along with this object.
        /// </summary>
        IEnumerator procCredit(int needs, MU3UICounter counter, Transform transCreditInfo, Transform transEMoneyInfo)
        {

            var commonContext = CommonContext.Instance;
            EMoney emoney = commonContext.EMoney;
            CommonTimer timer = MU3Context.Instance.UIHeader.Timer;

            // 電子マネーによる操作を有効化！
            enableEMoney(true);
            commonContext.SoundManager.play(CardMaker.Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.JINGLE_SE, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
            // Starting credit, so only credit added while the dialog is open extends the header
            // timer.
            int prevCredit = commonContext.AMManager.Credit.Count;
            GameObject creditInfo = null;
            GameObject emoneyInfo = null;

            for (;;) {
                // Flag_End from a button, the timeout or end() stops the loop before another
                // check.
                if (check(Flag_End)) {
                    yield break;
                }
                bool availEMoney = emoney.CanOperateDeal;
                int currentCredit = commonContext.AMManager.Credit.Count;
                // The shortfall is clamped so it does not go below zero.
                int needsCredit = Mathf.Max(needs - currentCredit, 0);

                if (0 < needsCredit) {
                    if (null == creditInfo) {
                        creditInfo = Utility.Instantiate(prefabCreditInfo_, transCreditInfo);
                        commonContext.SoundManager.play(CardMaker.Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.GAME_SE, 1.0f, false, CardMaker.Common.Sound.Priority.SE);
                    }

                    if (availEMoney) {


                        if (null == emoneyInfo) {
                            emoneyInfo = Utility.Instantiate(prefabEMoneyInfo_, transEMoneyInfo);
                        }
                    } else {
                        // When e-money cannot deal, its info is removed while the credit info
                        // stays.
                        Utility.destroyGameObject(ref emoneyInfo);
                    }
                } else {
                    if (null != creditInfo) {
                        Destroy(creditInfo);
                        creditInfo = null;
                    }

                    if (null != emoneyInfo) {
                        Destroy(emoneyInfo);
                        emoneyInfo = null;
                    }
                }

                // The counter shows the shortfall, including 0 once enough is in.
                counter.CounterAsInt = needsCredit;

                // Each frame in which credit rises adds the Restore amount to the timer once, so
                // two coins in the same frame give one extension.
                if (prevCredit < currentCredit) {
                    prevCredit = currentCredit;
                    timer.addCount(TimerIDEnum.getValue(TimerID.Restore));
                }

                //（需要 < 入力済み クレジット数）
                if (commonContext.AMManager.Credit.isGameCostEnough(CardMaker.Common.AM.Credit.GameCost.Credit1, needs)) {
                    // Answers through onClickYes with no button, i.e. Result_Yes, which also sets
                    // Flag_End and starts the close. The check relies on isGameCostEnough rather
                    // than on the shortfall computed above.
                    onClickYes(null);
                    yield break;
                }

                // WaitAtTimeout follows emoney.IsInOperating while e-money can deal and is false
                // otherwise; setEndState clears it again.
                if (availEMoney) {
                    timer.WaitAtTimeout = emoney.IsInOperating;
                } else {
                    timer.WaitAtTimeout = false;
                }

                yield return null;
            }
        }


        /// <summary>
        /// ダイアログ表示の終了準備および UI 回り処理状態遷移
        /// </summary>
        void setEndState()
        {
            // Clears the timer wait that procCredit may have set.
            if (MU3Context.Exists) {
                CommonTimer timer = MU3Context.Instance.UIHeader.Timer;
                timer.WaitAtTimeout = false;
            }

            // 入力を受け付けていると不安定な動きになるので、ボタン処理を無効化する
            disableUI();
            set(Flag_End);

            State current = (State)mode_.get();

            // Each opening state maps to its closing state. In any other state only the flags and
            // buttons change, so a second end() changes no state.
            switch (current) {

            case State.Init:
            case State.EcoInit:
                if (CommonContext.Exists) {
                    var emoney = CommonContext.Instance.EMoney;

                    // If e-money is unavailable or idle, only the menu is switched off; otherwise
                    // the deal is switched off while the menu stays.
                    if (!emoney.IsAvailable || !emoney.IsInOperating) {
                        // 電子マネー取引が行われないまま終了した場合
                        disableEMoneyDeal(true);
                    } else {
                        disableEMoneyDeal(false);
                    }

                    // With CommonContext present, Init and EcoInit pass through WaitCancel, which
                    // moves on to End once e-money is idle; without it they go straight to End.
                    mode_.set(State.WaitCancel);
                } else {
                    mode_.set(State.End);
                }
                break;

            case State.GrpInit:
                mode_.set(State.GrpEnd);
                break;

            case State.PrintInit:
                mode_.set(State.PrintEnd);
                break;

            case State.EntryInit:
                mode_.set(State.EntryEnd);
                break;
            }
        }

        void invoke(int index)
        {
            // selected_ is stored before setEndState, so WaitCancel_Proc and End_Proc later pass
            // this same answer.
            selected_ = index;
            setEndState();

            // The handler is moved to a local and cleared before it is called, so WaitCancel_Proc
            // and End_Proc do not call it a second time.
            if (!check(Flag_DelayClick) && null != onClick_) {
                Action<MU3Dialog, int> onClick = onClick_;
                onClick_ = null;
                onClick(this, selected_);
            }
        }

        /// <summary>
        /// The button argument is ignored, which lets procCredit call this with null.
        /// </summary>
        void onClickYes(MU3UIButton button)
        {
            invoke(Result_Yes);
        }

        void onClickNo(MU3UIButton button)
        {
            invoke(Result_No);
        }

        void onClickOK(MU3UIButton button)
        {
            invoke(Result_OK);
        }

        void disableUI()
        {
            // Buttons are only disabled, not hidden; createButton re-enables them on the next
            // setup.
            if (null != button0_) {
                button0_.enabled = false;
            }

            if (null != button1_) {
                button1_.enabled = false;
            }
        }

        /// <summary>
        /// Appends to the shared builder without clearing it and returns the result of
        /// Utility.toFullWidth on it.
        /// </summary>
        static string toFullWidth(int num)
        {
            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;
            sb.Append(num);

            return Utility.toFullWidth(sb);
        }
        #endregion privates

        #region variables
        /// <summary>
        /// Init and EcoInit close through WaitCancel and then End, GrpInit through GrpEnd,
        /// EntryInit through EntryEnd, and PrintInit through PrintEnd. None is reached after the
        /// out animation.
        /// </summary>
        public enum State {
            None,
            Init,
            WaitCancel,
            End,
            GrpInit,
            GrpEnd,
            PrintInit,
            PrintEnd,
            EntryInit,
            EntryEnd,
            EcoInit
        };

        /// <summary>
        /// ダイアログのタイプ
        /// </summary>
        Type type_;

        /// <summary>
        /// ダイアログ処理終了の返事を受け取る（投げ返すという意味ではない、クリック時のメッセージで処理を促す手段）
        /// </summary>
        Action<MU3Dialog, int> onClick_;

        /// <summary>
        /// 状態
        /// </summary>
        Mode<MU3Dialog, State> mode_;

        /// <summary>
        /// 処理を始めるオプション
        /// </summary>
        int flags_;

        /// <summary>
        /// 選択している項目 Yes か No か OK だが、意味合いは同じだったので int 型でまとめた。
        /// </summary>
        int selected_;

        /// <summary>
        /// 制限時間
        /// </summary>
        float timeout_;

        /// <summary>
        /// 残り時間
        /// </summary>
        float time_;

        /// <summary>
        /// ボタン０
        /// 
        /// <remarks>ゲームの処理を見る限り通常の処理で「いいえ」相当の処理を呼ぶことはないはずなので「はい」を０番目の位置に割り当てました。</remarks>
        /// </summary>
        CommonDialogButton button0_;

        /// <summary>
        /// ボタン１
        /// </summary>
        CommonDialogButton button1_;

        /// <summary>
        /// メインテキスト
        /// </summary>
        MU3Text mainContent_;

        /// <summary>
        /// Per-frame hook set by the string initialize overload and called after mode_.update. The
        /// other initializers leave it as it was.
        /// </summary>
        Action<MU3Dialog> onUpdate_;
        #endregion variables
    }
} // MU3
