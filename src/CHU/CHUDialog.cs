/*
 * Shows a modal dialog that fills one of several content layouts and reports the chosen result
 * index to a callback; the layouts are a plain message, a gacha or boost purchase confirmation
 * with credit handling, print confirmations, and obtained cards. Each initializer sets the
 * callback, type, timeout and flags, activates the matching entry of contents_, fills it, builds
 * the buttons and puts mode_ into Init. Update advances mode_ every frame. A click, an expired
 * countdown, procCredit finding enough credit, and end or destroy all pass through setEndState.
 * setEndState disables the buttons, sets Flag_End and leaves Init for WaitCancel (when a
 * CommonContext exists, to wait for EMoney to go idle) or for End. End plays the out animation,
 * returns to None, optionally destroys the object, and with Flag_DelayClick only then calls the
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common;
using CardMaker.Common.Sound;

namespace CardMaker.CHU
{
    public class CHUDialog : MonoBehaviour
    {
        // カードサイズ調整用
        public static readonly Vector2 CardScale = new Vector2(0.6722222f, 0.6712871f);

        /// <summary>
        /// Each value's integer doubles as an index into contents_, because enableContent activates
        /// contents_[(int)type_]. The order here must match the order of the content objects
        /// assigned to contents_.
        /// </summary>
        public enum Type
        {
            // クレジット不要。OK/Cancelボタンあり (デフォルト）
            Text,
            // クレジット必要。OK/Cancelボタンあり
            GachaPrint,
            // クレジット必要。OK/Cancelボタンあり
            ExBoost,
            // クレジットボタンなし。OK（消印状態なので不要）
            CardGet,
            // クレジットボタンなし。OK/Cancel
            PrintCheck,
            // クレジットボタンなし。OK/Cancel
            NoPrintCheck,
        }

        /// <summary>
        /// None is both the state before any initializer runs and the state after the out
        /// animation, and IsEnd treats it as finished. Init shows the dialog and counts down,
        /// WaitCancel waits for EMoney to become idle, and End plays the out animation.
        /// </summary>
        public enum State
        {
            None,
            Init,
            WaitCancel,
            End,
        }

        private Type type_;
        /// <summary>
        /// Cleared by clearDelegate, end(true), destroy, and by invoke just before calling it, so
        /// one click delivers the callback at most once through invoke.
        /// </summary>
        private Action<CHUDialog, int> onClick_;
        /// <summary>
        /// Created in Awake with this instance. The Init_, WaitCancel_ and End_ handler pairs below
        /// match the State names, and nothing in this class calls them directly.
        /// </summary>
        private Mode<CHUDialog, State> mode_;
        /// <summary>
        /// Bit set of the Flag_ constants; every initializer replaces it wholesale, after which set
        /// and reset change single bits.
        /// </summary>
        private int flags_;
        /// <summary>
        /// Result index stored by invoke; WaitCancel_Proc or End_Proc passes it to onClick_ when
        /// the callback is delivered after the click.
        /// </summary>
        private int selected_;

        /// <summary>
        /// timeout_ is the configured countdown in seconds, and a value of zero or less disables
        /// auto-close. time_ is the remaining time, reloaded by Init_Init, the Timeout setter and
        /// recoveryPrintInfo_enableOK.
        /// </summary>
        private float timeout_;
        private float time_;

        /// <summary>
        /// button0_ holds the affirmative button (OK or Yes) and button1_ the negative one (No or
        /// Cancel). Either is null when the current layout has no such button; see
        /// createButtonsAsNum.
        /// </summary>
        private CommonDialogButton button0_;
        private CommonDialogButton button1_;
        /// <summary>
        /// Assigned only by the plain-text initializers; the card and purchase dialogs leave
        /// whatever it held before.
        /// </summary>
        private MU3Text mainContent_;

        /// <summary>
        /// Sound id played by End_Init; procCredit switches it to 30 the first time it shows the
        /// insert-credit prompt.
        /// </summary>
        private int closeSE_ = 28;

        /// <summary>
        /// Called every frame from Update, including after the dialog has ended; only
        /// initialize(string, ...) assigns it, and a null argument clears it.
        /// </summary>
        private Action<CHUDialog> onUpdate_;

        /// <summary>
        /// Result_Yes and Result_OK share 0, so a callback receives the same index for Yes, OK and
        /// an expired countdown. Result_No (1) is also what the Cancel button of the credit layout
        /// reports.
        /// </summary>
        public const int Result_Yes = 0;
        public const int Result_No = 1;
        public const int Result_OK = 0;

        /// <summary>
        /// Button layouts as numButtons takes them.
        /// </summary>
        public static class Button
        {
            /// <summary>
            /// Equals the numButtons value that createButtonsAsNum turns into a single OK button.
            /// </summary>
            public const int OK = 1;
        }

        /// <summary>
        /// Results reported to onClick.
        /// </summary>
        public enum MemberIndex
        {
            OK = Result_OK,
        }

        /// <summary>
        /// Child object names looked up under the active content. A plain name passed to
        /// Transform.Find, as in initialize and createButton, matches only a direct child; the
        /// other lookups go through Utility.findChildRecursive.
        /// </summary>
        public const string NameOK = "Bt_OK";
        public const string NameYes = "Bt_Yes";
        public const string NameNo = "Bt_No";
        public const string NameText = "TXT_Dialog";
        public const string NameTextTitle = "PAT_title_01";
        public const string NameTextCredit = "TXT_Credit";
        public const string NameCreditRoot = "Null_Credit_Num";
        public const string NameBanner = "Dummy_Banner";
        public const string NameCard = "DMY_Card";
        public const string NameChara = "DMY_Character";
        public const string NameCreditCount = "NUM_MAXATK";
        public const string NameCreditConsume = "TXT_Credits_01";
        public const string NameCharaNameText = "TXT_CharaName";
        public const string NameInsertCoins = "SWH_ANM_CMN_info_Credit";
        public const string NameEMoneyUsable = "SWH_ANM_CMN_info_Emoney";
        public const string NameSoulofStatueWindow = "SWH_CCH_SoulofStatue_Window";
        public const string NameNew = "SWH_New_big";
        public const string NameIcon = "PAT_Icon";
        public const string NameNulCard = "NUL_Card";
        public const string NameRePrint = "NUL_Re_Print";

        /// <summary>
        /// The {0} is filled with the credit cost through StringBuilder.AppendFormat; with needs 2
        /// the text starts with "2".
        /// </summary>
        public const string FormatCreditConsume = "{0}クレジット消費します";

        /// <summary>
        /// Flag_AutoDestroy makes End_Proc destroy the object. Flag_DelayClick moves the callback
        /// to after the out animation. Flag_EMoney records that enableEMoney turned the menu on.
        /// Flag_End is set by setEndState, stops procCredit and makes IsEnd true.
        /// </summary>
        public const int Flag_AutoDestroy = (1 << 0);
        public const int Flag_DelayClick = (1 << 1);
        public const int Flag_EMoney = (1 << 2);
        public const int Flag_End = (1 << 3);

        /// <summary>
        /// Instantiated under a button slot only when that slot has no CommonDialogButton yet;
        /// later setups reuse and reset the existing one.
        /// </summary>
        [SerializeField]
        private GameObject prefabButton_;
        /// <summary>
        /// procCredit creates and removes instances of the credit and EMoney info prefabs as the
        /// remaining credit changes.
        /// </summary>
        [SerializeField]
        private GameObject prefabCreditInfo_;
        [SerializeField]
        private GameObject prefabEMoneyInfo_;
        /// <summary>
        /// Instantiated once per filled card slot by the print and card-get initializers, then
        /// configured from a card id through DispInfo.
        /// </summary>
        [SerializeField]
        private GameObject prefabCardData_;
        /// <summary>
        /// Spawned under SWH_New_big for a card whose icon is New in initializeCardGet.
        /// </summary>
        [SerializeField]
        private GameObject prefabNew_;
        /// <summary>
        /// Instantiated only when a print dialog is asked to show the before and after values.
        /// </summary>
        [SerializeField]
        private GameObject prefabSoulofStatueWindow_;

        /// <summary>
        /// Receives the In trigger in Init_Init and the Out trigger in End_Init; End_Proc reads
        /// layer 0 to detect the end of the out animation.
        /// </summary>
        [SerializeField]
        private Animator animator_;

        /// <summary>
        /// Indexed by the integer value of Type; one content object per dialog layout.
        /// </summary>
        [SerializeField]
        private GameObject[] contents_;

        /// <summary>
        /// Both windows receive the active content's RectTransform, either from enableContent when
        /// adjust is true or at the end of the card and purchase initializers after the content is
        /// filled.
        /// </summary>
        [SerializeField]
        private MU3UIContains window0_;
        [SerializeField]
        private MU3UIContains window1_;

        // ===============================

        public Type DialogType { get { return type_; } }
        /// <summary>
        /// Becomes true as soon as Flag_End is set, before the out animation plays. It is also true
        /// in State.None, which covers both a closed dialog and one never initialized.
        /// </summary>
        public bool IsEnd { get { return mode_.get() == (int)State.None || check(Flag_End); } }
        /// <summary>
        /// True only while this dialog holds the EMoney menu on through enableEMoney.
        /// </summary>
        public bool IsEMoney { get { return check(Flag_EMoney); } }
        public CommonDialogButton Button0 { get { return button0_; } }
        public CommonDialogButton Button1 { get { return button1_; } }
        public MU3Text MainContent { get { return mainContent_; } }

        /// <summary>
        /// Setting it also reloads time_, restarting the countdown even while Init is running. A
        /// value of zero or less stops auto-close, because Init_Proc only counts while timeout_ is
        /// positive.
        /// </summary>
        public float Timeout { get { return timeout_; } set { timeout_ = time_ = value; } }

        // ===============================

        public void clearDelegate()
        {
            // Drops the callback without ending the dialog, so a later click or countdown closes
            // it without reporting anything.
            onClick_ = null;
        }

        /// <summary>
        /// Closes without choosing a result. selected_ keeps its previous value (0 unless set), and
        /// a delayed callback then receives that value unless clearCallback is true.
        /// </summary>
        public void end(bool clearCallback)
        {
            if (clearCallback)
            {
                onClick_ = null;
            }
            setEndState();
        }

        /// <summary>
        /// Forces Flag_AutoDestroy so End_Proc destroys the object once the out animation finishes,
        /// and clears the callback so no result is reported.
        /// </summary>
        public void destroy()
        {
            flags_ |= Flag_AutoDestroy;
            onClick_ = null;
            setEndState();
        }

        /// <summary>
        /// Plays the button's click feedback without invoking it; does nothing when there is no
        /// button0_, as in the Cancel-only credit layout.
        /// </summary>
        public void playOkClick()
        {
            if(null != button0_)
            {
                button0_.playClick();
            }
        }

        /// <summary>
        /// Does nothing when there is no button1_, as in the single OK layout.
        /// </summary>
        public void playCancelClick()
        {
            if(null != button1_)
            {
                button1_.playClick();
            }
        }

        /// <summary>
        /// 汎用
        /// </summary>
        /// <param name="textId"></param>
        /// <param name="numButtons"></param>
        /// <param name="onClick"></param>
        /// <param name="timeout"></param>
        public void initialize(CHU.DB.TextID textId, int numButtons, Action<CHUDialog, int> onClick, float timeout,
                               int flags = Flag_AutoDestroy | Flag_DelayClick, Action<CHUDialog> onUpdate=null)
        {
            // Resolves the text id and delegates. When flags are omitted this overload defaults to
            // Flag_AutoDestroy | Flag_DelayClick, whereas the string overload defaults to
            // Flag_AutoDestroy alone and calls the callback at click time.
            initialize(DB.TextIDEnum.getText(textId), numButtons, onClick, timeout, flags, onUpdate);
        }


        /// <summary>
        /// 汎用
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="numButtons"></param>
        /// <param name="onClick"></param>
        /// <param name="timeout"></param>
        public void initialize(string msg, int numButtons, Action<CHUDialog, int> onClick, float timeout,
                               int flags = Flag_AutoDestroy, Action<CHUDialog> onUpdate = null)
        {
            // Unlike the card and purchase initializers, this one assigns onUpdate_ and lets
            // enableContent hand the RectTransform to the windows before the text is filled.
            onClick_ = onClick;
            type_ = Type.Text;
            timeout_ = timeout;
            flags_ = flags;
            onUpdate_ = onUpdate;

            GameObject go = enableContent((int)type_);
            Transform transContent = go.transform;

            // TXT_Dialog must be a direct child of the content, because Transform.Find with a
            // plain name does not search deeper; otherwise the lookup yields null and GetComponent
            // throws.
            mainContent_ = transContent.Find(NameText).GetComponent<MU3Text>();
            mainContent_.text = msg;

            // クレジット不要。OK/Cancelボタンあり

            createButtonsAsNum(transContent, numButtons);

            // Entering Init starts the dialog: Init_Init reloads time_ from timeout_ and plays the
            // in animation, then Init_Proc counts down.
            mode_.set(State.Init);
        }

        /// <summary>
        /// 印刷カード確認のダイアログ
        /// </summary>
        /// <param name="cardDataId">印刷カードDataId</param>
        /// <param name="isTimeout"></param>
        /// <param name="isDispSoulOfStatue"></param>
        /// <param name="prevSoul"></param>
        /// <param name="afterSoul"></param>
        /// <param name="onClick"></param>
        /// <param name="timeout"></param>
        /// <param name="flags"></param>
        public void initializeCardPrint(int[] cardDataId, bool isTimeout, bool isDispSoulOfStatue, int prevSoul, int afterSoul, Action<CHUDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // The content is enabled with adjust false, and the windows receive its RectTransform
            // only after every card and the soul window are placed.
            onClick_ = onClick;
            type_ = Type.PrintCheck;
            timeout_ = timeout;
            flags_ = flags;

            GameObject go = enableContent((int)type_, false);
            Transform transContent = go.transform;

            // A timed-out confirmation gets a single OK button that reports 0; the manual case
            // gets Yes and No.
            if (isTimeout)
            {
                // タイムアウト
                createButtonsAsNum(transContent, 1);

                Transform trans = Utility.findChildRecursive(transContent, NameText);
                trans.GetComponentInChildren<MU3Text>().text = DB.TextIDEnum.getText(DB.TextID.PrintTime);
            }
            else
            {
                // 手動
                createButtonsAsNum(transContent, 2);

                Transform trans = Utility.findChildRecursive(transContent, NameText);
                trans.GetComponentInChildren<MU3Text>().text = DB.TextIDEnum.getText(DB.TextID.Print);
            }

            // The print content holds two groups. This dialog shows the multi-card group NUL_Card
            // and hides the single reprint group that initializeCardPrintRecovery uses.
            Transform transRePrint = Utility.findChildRecursive(transContent, NameRePrint);
            transRePrint.gameObject.SetActive(false);
            Transform transNulCard = Utility.findChildRecursive(transContent, NameNulCard);
            transNulCard.gameObject.SetActive(true);

            // アイコン設定
            List<string> dispCardName = new List<string>();
            // Builds slot names SWH_CardData_01 to SWH_CardData_11; ToString("00") zero-pads, so i
            // = 3 gives SWH_CardData_03. Eleven is the most cards this layout can show.
            for(int i = 1; i <= 11; i++)
            {
                string uiName = i.ToString("00");
                dispCardName.Add("SWH_CardData_" + uiName);
            }
            Transform[] transCard = new Transform[dispCardName.Count];

            // Each slot's placeholder image is turned off first, so slots that receive no card
            // show nothing after the layout is trimmed.
            for (int i = 0; i < dispCardName.Count; i++)
            {
                Transform transChild = Utility.findChildRecursive(transContent, dispCardName[i]);
                transCard[i] = transChild;
                Utility.disableImageComponent(transChild);
            }
            // Shifts the slot positions for the card count and replaces transCard with an array
            // trimmed to at most that many slots; it reads slots 0, 1, 4, 8 and 9.
            updateCardPosByDispNum(ref transCard, transContent, cardDataId.Length);

            // Ids beyond the remaining slots are skipped by the break; an empty id array leaves
            // every slot empty.
            for(int i = 0; i < cardDataId.Length; i++)
            {
                if (transCard.Length <= i)
                {
                    break;
                }

                // Each card is built from its id alone: DispInfo.clear takes the id, then set and
                // setImage apply it.
                UI_CCH_CardData_00 card = Utility.Instantiate(prefabCardData_, transCard[i]).GetComponentInChildren<UI_CCH_CardData_00>();
                UI_CCH_CardData_00.DispInfo dispInfo = new UI_CCH_CardData_00.DispInfo();
                dispInfo.clear(cardDataId[i]);
                card.set(dispInfo);
                card.setImage();
            }

            // The placeholder image is always turned off; the window prefab is added only when
            // isDispSoulOfStatue is true, and it is given the before and after values.
            Transform transSoulOfStatueWindow = Utility.findChildRecursive(transContent, NameSoulofStatueWindow);
            Utility.disableImageComponent(transSoulOfStatueWindow);
            if (isDispSoulOfStatue)
            {
                CHUUISoulOfStatue of = Utility.Instantiate(prefabSoulofStatueWindow_, transSoulOfStatueWindow).GetComponentInChildren<CHUUISoulOfStatue>();
                of.set(prevSoul, afterSoul);
            }

            RectTransform rt = go.GetComponent<RectTransform>();

            window0_.set(rt);
            window1_.set(rt);

            mode_.set(State.Init);
        }


        /// <summary>
        /// カードがDispNumの範囲内にあるように、カードの座標を変更する
        /// </summary>
        /// <param name="outTransCard"></param>
        /// <param name="dispNum"></param>
        private void updateCardPosByDispNum(ref Transform[] outTransCard, Transform transContent, int dispNum)
        {
            List<Transform> transList = new List<Transform>();
            // Reference slots: 0 and 1 are the first two of row one, 4 is the first of row two,
            // and 8 and 9 are the first two of row three. At least ten slots must be present.
            Transform transCard0 = outTransCard[0];
            Transform transCard1 = outTransCard[1];
            Transform transCard4 = outTransCard[4];
            Transform transCard8 = outTransCard[8];
            Transform transCard9 = outTransCard[9];
            // Offsets that bring a reference point onto the content's x. dx targets slot 1, the
            // middle of three cards; dxHalf targets the midpoint of slots 0 and 1, for two cards;
            // dxTotal targets slot 0, for one card. The Right pair does the same from slots 8 and
            // 9.
            float dx = (transContent.localPosition.x - transCard1.localPosition.x);
            float dxHalf = (transContent.localPosition.x - (transCard0.localPosition.x + transCard1.localPosition.x) / 2);
            float dxTotal = (transContent.localPosition.x - transCard0.localPosition.x);
            float dxRightHalf = (transContent.localPosition.x - (transCard8.localPosition.x + transCard9.localPosition.x) / 2);
            float dxRightTotal = (transContent.localPosition.x - transCard8.localPosition.x);
            // Half the vertical distance from row one to row two; the cases below use dy * 2 for a
            // whole row and dy for half a row.
            float dy = (transCard0.localPosition.y - transCard4.localPosition.y) / 2;

            // 結合したカードの範囲に設定
            int[] startCardNum = { 0, 4, 8 };
            // Default grouping by slot index: row one is 0-3, row two 4-7 and row three 8-10, with
            // exclusive end indices.
            int[] endCardNum = { 4, 8, 11 };
            transList.AddRange(outTransCard);
            // One optional x shift per group, plus a single y shift that applies to every slot.
            float[] addXNum = new float[3];
            bool[] bXNum = new bool[3];
            float addYNum = 0;

            // dispNum に合わせて調整
            switch (dispNum)
            {
                // Worked example, dispNum 2: row one shifts by dxHalf so slots 0 and 1 straddle
                // the content x. Every slot then moves by slot4.y - slot0.y, so row one sits where
                // row two was, and the trim keeps only slots 0 and 1.
                case 1:
                    bXNum[0] = true;
                    addXNum[0] = dxTotal;
                    addYNum = -1f * dy * 2f;
                    break;
                case 2:
                    bXNum[0] = true;
                    addXNum[0] = dxHalf;
                    addYNum = -1f * dy * 2f;
                    break;
                case 3:
                    bXNum[0] = true;
                    addXNum[0] = dx;
                    addYNum = -1f * dy * 2f;
                    break;
                // Four cards fill row one exactly, so only the whole-row vertical shift applies.
                case 4:
                    addYNum = -1f * dy * 2f;
                    break;
                // Removing slot 3 regroups the list as 0-2, 3-6 and 7-9. Row one keeps three cards
                // centred with dx, and in row two the original slots 4 and 5 are centred with
                // dxHalf. After the trim the kept slots are the original 0, 1, 2, 4 and 5, shifted
                // half a row.
                case 5:
                    transList.RemoveAt(3);
                    bXNum[0] = true;
                    addXNum[0] = dx;
                    bXNum[1] = true;
                    addXNum[1] = dxHalf;
                    addYNum = -1f * dy;
                    // 2枚+3枚 にした
                    startCardNum[0] = 0;
                    startCardNum[1] = 3;
                    startCardNum[2] = 7;
                    endCardNum[0] = 3;
                    endCardNum[1] = 7;
                    endCardNum[2] = 10;
                    break;
                // Six to eight cards keep row one full and centre the rest of row two. Six uses
                // dxHalf for two cards, seven uses dx for three, and eight needs no x shift; all
                // three shift half a row vertically.
                case 6:
                    bXNum[1] = true;
                    addXNum[1] = dxHalf;
                    addYNum = -1f * dy;
                    break;
                case 7:
                    bXNum[1] = true;
                    addXNum[1] = dx;
                    addYNum = -1f * dy;
                    break;
                case 8:
                    addYNum = -1f * dy;
                    break;
                // Nine and ten cards keep rows one and two in place and shift row three by slot8.x
                // minus the content x (nine) or by the slot 8 and 9 midpoint minus the content x
                // (ten), with no vertical shift.
                case 9:
                    bXNum[2] = true;
                    addXNum[2] = -1f * dxRightTotal;
                    break;
                case 10:
                    bXNum[2] = true;
                    addXNum[2] = -1f * dxRightHalf;
                    break;
                // Eleven cards leave every position unchanged. Zero cards also reach this branch,
                // and the trim then empties the array.
                default:
                    break;
            }

            // Offsets are added to the current localPosition, so the slots must still be at their
            // authored positions; calling this again on the same content adds the shifts a second
            // time.
            for (int i = 0; i < bXNum.Length; i++)
            {
                bool bXChangeData = bXNum[i];
                if (!bXChangeData)
                {
                    continue;
                }
                for (int j = startCardNum[i]; j < endCardNum[i]; j++)
                {
                    transList[j].localPosition = transList[j].localPosition + new Vector3(addXNum[i], 0f);
                }
            }

            // Y座標は指定分変換
            for (int i = 0; i < transList.Count; i++)
            {
                // The vertical shift is applied to every slot in the list, including those the
                // trim removes next.
                transList[i].localPosition = transList[i].localPosition + new Vector3(0f, addYNum);
            }

            // 分かれた列が展開した分の枚数が多い時は削除
            if (dispNum < transList.Count)
            {
                // Drops the trailing entries past dispNum, so dispNum 3 keeps indices 0-2. A count
                // of 11 or more removes nothing, and the caller's array is then replaced by the
                // result.
                int removeNumEnd = transList.Count - dispNum;
                transList.RemoveRange(dispNum, removeNumEnd);
            }

            // Out
            outTransCard = transList.ToArray();
        }

        /// <summary>
        /// 印刷チェック
        /// ユーザ情報に格納されているカード情報を元にする
        /// </summary>
        /// <param name="flags"></param>
        public void initializeCardPrintRecovery(int cardId, bool isTimeout, Action<CHUDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // Shows one card from the user's stored record, using the same countdown and button
            // rules as initializeCardPrint.
            onClick_ = onClick;
            type_ = Type.PrintCheck;
            timeout_ = timeout;
            flags_ = flags;

            GameObject go = enableContent((int)type_, false);
            Transform transContent = go.transform;

            if (isTimeout)
            {
                // タイムアウト
                createButtonsAsNum(transContent, 1);

                Transform trans = Utility.findChildRecursive(transContent, NameText);
                trans.GetComponentInChildren<MU3Text>().text = DB.TextIDEnum.getText(DB.TextID.PrintTime);
            }
            else
            {
                // 手動
                createButtonsAsNum(transContent, 2);

                Transform trans = Utility.findChildRecursive(transContent, NameText);
                trans.GetComponentInChildren<MU3Text>().text = DB.TextIDEnum.getText(DB.TextID.Print);
            }

            // Shows the single reprint group and hides the multi-card group, the reverse of
            // initializeCardPrint.
            Transform transRePrint = Utility.findChildRecursive(transContent, NameRePrint);
            transRePrint.gameObject.SetActive(true);
            Transform transNulCard = Utility.findChildRecursive(transContent, NameNulCard);
            transNulCard.gameObject.SetActive(false);

            // アイコン設定
            List<string> dispCardName = new List<string>();
            // A single slot addressed through the reprint group's name; the loop performs the same
            // per-card setup used elsewhere.
            dispCardName.Add(NameRePrint + "/" + "SWH_CardData_00");

            for (int i = 0; i < dispCardName.Count; i++)
            {
                Transform transChild = Utility.findChildRecursive(transContent, dispCardName[i]);
                Utility.disableImageComponent(transChild);

                UI_CCH_CardData_00 card = Utility.Instantiate(prefabCardData_, transChild).GetComponentInChildren<UI_CCH_CardData_00>();
                UI_CCH_CardData_00.DispInfo dispInfo = new UI_CCH_CardData_00.DispInfo();

                dispInfo.clear(cardId);
                card.set(dispInfo);
                card.setImage();
            }

            CHUContext context = CHUContext.Instance;
            Transform transIcon = Utility.findChildRecursive(transRePrint, NameIcon);
            // The icon reflects the current user's record for this id: pattern 1 for Printed,
            // pattern 0 for Get, and hidden for any other value. The icon is searched only under
            // the reprint group.
            switch (context.getCardIconByCardId(context.User, cardId))
            {
                case CHUStatic.CardIcon.Printed:
                    transIcon.gameObject.GetComponentInChildren<MU3UIImageChanger>().patternNumber = 1.0f;
                    break;
                case CHUStatic.CardIcon.Get:
                    transIcon.gameObject.GetComponentInChildren<MU3UIImageChanger>().patternNumber = 0.0f;
                    break;
                default:
                    transIcon.gameObject.SetActive(false);
                    break;
            }

            // The soul window is always hidden here, unlike in the other print dialogs.
            Transform transSoulOfStatueWindow = Utility.findChildRecursive(transContent, NameSoulofStatueWindow);
            Utility.disableImageComponent(transSoulOfStatueWindow);
            transSoulOfStatueWindow.gameObject.SetActive(false);

            RectTransform rt = go.GetComponent<RectTransform>();

            window0_.set(rt);
            window1_.set(rt);

            mode_.set(State.Init);
        }

        /// <summary>
        /// 印刷しないカード確認のダイアログ
        /// </summary>
        /// <param name="isTimeout"></param>
        /// <param name="isDispSoulOfStatue"></param>
        /// <param name="prevSoul"></param>
        /// <param name="afterSoul"></param>
        /// <param name="onClick"></param>
        /// <param name="timeout"></param>
        /// <param name="flags"></param>
        public void initializeNoCardPrint(bool isTimeout, bool isDispSoulOfStatue, int prevSoul, int afterSoul, Action<CHUDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // Non-recovery form; the countdown, text and buttons depend on isTimeout.
            initializeNoCardPrint_sub(false, isTimeout, isDispSoulOfStatue, prevSoul, afterSoul, onClick, timeout, flags);
        }

        /// <summary>
        /// 印刷カード確認のダイアログ
        /// </summary>
        /// <param name="onClick"></param>
        public void initializeNoCardPrintForRecovery(Action<CHUDialog, int> onClick)
        {
            // Recovery form: Yes and No buttons, no soul window, and no countdown, because a
            // timeout of -1 fails the 0 < timeout_ test in Init_Proc.
            initializeNoCardPrint_sub(true, false, false, 0, 0, onClick, -1f, Flag_AutoDestroy | Flag_DelayClick);
        }

        /// <summary>
        /// 印刷カード確認のダイアログの内部処理用
        /// </summary>
        /// <param name="isRecovery"></param>
        /// <param name="isTimeout"></param>
        /// <param name="isDispSoulOfStatue"></param>
        /// <param name="prevSoul"></param>
        /// <param name="afterSoul"></param>
        /// <param name="onClick"></param>
        /// <param name="timeout"></param>
        /// <param name="flags"></param>
        private void initializeNoCardPrint_sub(bool isRecovery, bool isTimeout, bool isDispSoulOfStatue, int prevSoul, int afterSoul, Action<CHUDialog, int> onClick, float timeout,
            int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = Type.NoPrintCheck;
            timeout_ = timeout;
            flags_ = flags;

            GameObject go = enableContent((int)type_, false);
            Transform transContent = go.transform;

            // Text and buttons are chosen by priority: recovery first, then timeout with a single
            // OK, then the manual question with Yes and No. isTimeout is ignored when isRecovery
            // is true.
            if (isRecovery)
            {
                createButtonsAsNum(transContent, 2);

                Transform trans = Utility.findChildRecursive(transContent, NameText);
                trans.GetComponentInChildren<MU3Text>().text = DB.TextIDEnum.getText(DB.TextID.RecoveryNoPrintInfo);
            }
            else if (isTimeout)
            {
                // タイムアウト
                createButtonsAsNum(transContent, 1);

                Transform trans = Utility.findChildRecursive(transContent, NameText);
                trans.GetComponentInChildren<MU3Text>().text = DB.TextIDEnum.getText(DB.TextID.NoPrintInfo);
            }
            else
            {
                // 手動
                createButtonsAsNum(transContent, 2);

                Transform trans = Utility.findChildRecursive(transContent, NameText);
                trans.GetComponentInChildren<MU3Text>().text = DB.TextIDEnum.getText(DB.TextID.NoPrintAsk);
            }

            // Same soul window handling as initializeCardPrint: the placeholder image is hidden
            // and the prefab is added only on request.
            Transform transSoulOfStatueWindow = Utility.findChildRecursive(transContent, NameSoulofStatueWindow);
            Utility.disableImageComponent(transSoulOfStatueWindow);
            if (isDispSoulOfStatue)
            {
                CHUUISoulOfStatue of = Utility.Instantiate(prefabSoulofStatueWindow_, transSoulOfStatueWindow).GetComponentInChildren<CHUUISoulOfStatue>();
                of.set(prevSoul, afterSoul);
            }

            RectTransform rt = go.GetComponent<RectTransform>();

            window0_.set(rt);
            window1_.set(rt);

            mode_.set(State.Init);
        }

        /// <summary>
        /// ガチャダイアログ
        /// </summary>
        /// <param name="rollCount"></param>
        /// <param name="needs"></param>
        /// <param name="bannerID"></param>
        /// <param name="onClick"></param>
        /// <param name="timeout"></param>
        /// <param name="flags"></param>
        public void initializeGachaDialog(CHUStatic.GachaRollCount rollCount, int needs, int bannerID, Action<CHUDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = Type.GachaPrint;
            timeout_ = timeout;
            flags_ = flags;

            GameObject go = enableContent((int)type_, false);
            Transform transContent = go.transform;

            // Yes and No are set up here and then set up again by one of the branches below.
            // createButton reuses and resets an existing CommonDialogButton, so the second call
            // reconfigures the buttons rather than duplicating them.
            createButtonsAsNum(transContent, 2);
            Image banner = Utility.findChildRecursive<Image>(transContent, NameBanner);
            banner.sprite = CHUResourceManager.loadGachaBannerImage(bannerID, CHUResourceManager.UIResourceSize.S);

            MU3UIImageChanger bannerPattern = Utility.findChildRecursive<MU3UIImageChanger>(transContent, NameTextTitle);
            // Title pattern 1 is used for Roll5 and pattern 0 for any other roll count.
            if (rollCount == CHUStatic.GachaRollCount.Roll5)
            {
                bannerPattern.patternNumber = 1.0f;
            }
            else
            {
                bannerPattern.patternNumber = 0.0f;
            }

            // With a credit cost the dialog shows only a Cancel button. Acceptance comes from
            // procCredit calling onClickYes once credit covers needs, so the dialog can close with
            // Result_Yes without a click.
            if (0 < needs)
            {
                Transform transCreditMessage = Utility.findChildRecursive(transContent, NameTextCredit);
                if (transCreditMessage)
                {
                    transCreditMessage.gameObject.SetActive(false);
                }

                createButtonsAsNum(transContent, 3);

                MU3Text credit = Utility.findChildRecursive<MU3Text>(transContent, NameCreditConsume);
                // The StringBuilder is shared through CommonContext, so its length is reset to 0
                // before formatting.
                StringBuilder sb = CommonContext.Instance.StringBuilder;
                sb.Length = 0;
                credit.text = sb.AppendFormat(FormatCreditConsume, needs).ToString();

                MU3UICounter counter = Utility.findChildRecursive<MU3UICounter>(transContent, NameCreditCount);

                Transform transCreditInfo = Utility.findChildRecursive(transContent, NameInsertCoins);
                Transform transEMoneyInfo = Utility.findChildRecursive(transContent, NameEMoneyUsable);

                // Placeholder images of the two info anchors are turned off; procCredit later
                // instantiates the info prefabs under them.
                Utility.disableImageComponent(transCreditInfo);
                Utility.disableImageComponent(transEMoneyInfo);

                // Runs on this MonoBehaviour, so it stops if the object is destroyed or its
                // GameObject deactivated. Otherwise it ends when Flag_End is set or when credit is
                // enough.
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            }
            else
            {
                // With no cost the whole credit area is hidden and plain Yes and No are used.
                // procCredit never starts, so the EMoney menu stays as it was.
                Transform transCreditRoot = Utility.findChildRecursive(transContent, NameCreditRoot);
                if (transCreditRoot)
                {
                    transCreditRoot.gameObject.SetActive(false);
                }

                createButtonsAsNum(transContent, 2);
            }

            RectTransform rt = go.GetComponent<RectTransform>();

            window0_.set(rt);
            window1_.set(rt);

            mode_.set(State.Init);
        }

        /// <summary>
        /// キャラカードブーストダイアログ
        /// </summary>
        /// <param name="needs"></param>
        /// <param name="cardID"></param>
        /// <param name="onClick"></param>
        /// <param name="timeout"></param>
        /// <param name="flags"></param>
        public void initializeExBoostDialog(int needs, int cardID, Action<CHUDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // Same credit flow as initializeGachaDialog, with a character image and name in place
            // of the banner and roll title.
            onClick_ = onClick;
            type_ = Type.ExBoost;
            timeout_ = timeout;
            flags_ = flags;

            GameObject go = enableContent((int)type_, false);
            Transform transContent = go.transform;

            createButtonsAsNum(transContent, 2);

            Image chara = Utility.findChildRecursive<Image>(transContent, NameChara);
            // The texture's filterMode is changed only when both a sprite and its texture were
            // loaded.
            chara.sprite = CHUResourceManager.loadCharaCardImage(cardID, CHUResourceManager.UIResourceSize.L);
            if (null != chara.sprite && null != chara.sprite.texture)
            {
                chara.sprite.texture.filterMode = FilterMode.Bilinear;
            }

            Text charaName = Utility.findChildRecursive<Text>(transContent, NameCharaNameText);

            // getCard's result is read without a null check, so cardID must be known to the data
            // manager.
            CardMaker.CHU.ChuniStudio.CardData card = ContextBase<CommonContext>.Instance.CHUDataManager.getCard(cardID);
            charaName.text = card.charaName;

            if (0 < needs)
            {
                Transform transCreditMessage = Utility.findChildRecursive(transContent, NameTextCredit);
                if (transCreditMessage)
                {
                    transCreditMessage.gameObject.SetActive(false);
                }

                createButtonsAsNum(transContent, 3);

                MU3Text credit = Utility.findChildRecursive<MU3Text>(transContent, NameCreditConsume);
                StringBuilder sb = CommonContext.Instance.StringBuilder;
                sb.Length = 0;
                credit.text = sb.AppendFormat(FormatCreditConsume, needs).ToString();

                MU3UICounter counter = Utility.findChildRecursive<MU3UICounter>(transContent, NameCreditCount);

                Transform transCreditInfo = Utility.findChildRecursive(transContent, NameInsertCoins);
                Transform transEMoneyInfo = Utility.findChildRecursive(transContent, NameEMoneyUsable);

                Utility.disableImageComponent(transCreditInfo);
                Utility.disableImageComponent(transEMoneyInfo);

                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            }
            else
            {
                Transform transCreditRoot = Utility.findChildRecursive(transContent, NameCreditRoot);
                if (transCreditRoot)
                {
                    transCreditRoot.gameObject.SetActive(false);
                }

                createButtonsAsNum(transContent, 2);
            }

            RectTransform rt = go.GetComponent<RectTransform>();

            window0_.set(rt);
            window1_.set(rt);

            mode_.set(State.Init);
        }

        /// <summary>
        /// ガチャロール後のカード情報メッセージ
        /// </summary>
        /// <param name="rollGachaInfo"></param>
        public void initializeCardGet(CHUGachaRollInfo rollGachaInfo, Action<CHUDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = Type.CardGet;
            timeout_ = timeout;
            flags_ = flags;

            GameObject go = enableContent((int)type_, false);
            Transform transContent = null;
            // Most lookups in this method are checked for null before use, so a missing child
            // leaves that part unset instead of throwing.
            if (go != null)
            {
                transContent = go.transform;
            }

            if (transContent != null)
            {
                createButtonsAsNum(transContent, 1);
            }
            Transform transCard1 = null;

            if (transContent != null)
            {
                transCard1 = Utility.findChildRecursive(transContent, "Card_01");
            }

            if (transCard1 != null)
            {
                transCard1.gameObject.SetActive(false);
            }

            Transform transCard5 = null;
            if (transContent != null)
            {
                transCard5 = Utility.findChildRecursive(transContent, "Card_05");
            }

            if (transCard5 != null)
            {
                transCard5.gameObject.SetActive(false);
            }

            string[] sTransCardName;
            string[] sTransCardWindowName;

            // CARD1枚の時だけ構造が異なる
            if (rollGachaInfo.NumCards == 5)
            {
                // Exactly five cards select the five-slot group. Any other count, including two to
                // four, uses the single slot, so only the first card log is shown.
                if (transCard5 != null)
                {
                    transCard5.gameObject.SetActive(true);
                }

                // Slot i lives at Card_05/Card_0i, and its card window is DMY_Card_0i inside it.
                sTransCardName = new string[]{
                "Card_05/Card_00",
                "Card_05/Card_01",
                "Card_05/Card_02",
                "Card_05/Card_03",
                "Card_05/Card_04"
            };
                sTransCardWindowName = new string[]{
                "DMY_Card_00",
                "DMY_Card_01",
                "DMY_Card_02",
                "DMY_Card_03",
                "DMY_Card_04"
            };
            }
            else
            { //1
                if (transCard1 != null)
                {
                    transCard1.gameObject.SetActive(true);
                }

                sTransCardName = new string[]{
                "Card_01"
            };
                sTransCardWindowName = new string[]{
                NameCard,
            };
            }
            // Parent and window are looked up per slot; the window is the anchor that receives the
            // card prefab.
            for (int i = 0; i < sTransCardName.Length; i++)
            {
                Transform transCardParent = null;
                if (transContent != null)
                {
                    transCardParent = Utility.findChildRecursive(transContent, sTransCardName[i]);
                }

                Transform transCardWindow = null;
                if ((transCardParent != null))
                { // nullチェック
                    transCardWindow = Utility.findChildRecursive(transCardParent, sTransCardWindowName[i]);
                }

                // Hides surplus windows. Because the five-slot layout is chosen only for exactly
                // five cards, this fires only for the single slot when NumCards is 0.
                if (rollGachaInfo.NumCards <= i)
                {
                    // 不要なウィンドウ非表示
                    if (transCardWindow != null)
                    {
                        transCardWindow.gameObject.SetActive(false);
                    }
                }
                else
                {
                    Utility.disableImageComponent(transCardWindow);

                    UI_CCH_CardData_00 card = Utility.Instantiate(prefabCardData_, transCardWindow).GetComponentInChildren<UI_CCH_CardData_00>();
                    UI_CCH_CardData_00.DispInfo dispInfo = new UI_CCH_CardData_00.DispInfo();
                    // DispInfo is filled with the id from getCardLog(i) even when the card
                    // component is missing, but it is applied only when the component exists.
                    dispInfo.clear(rollGachaInfo.getCardLog(i).CardId);
                    if (card != null)
                    {
                        card.set(dispInfo);
                        card.setImage();
                    }

                    Transform transCardNew = null;
                    if ((transCardParent != null))
                    { // nullチェック
                        transCardNew = Utility.findChildRecursive(transCardParent, NameNew);
                    }

                    Utility.disableImageComponent(transCardNew);

                    // アイコンセット
                    Transform transIcon = null;
                    if ((transCardParent != null))
                    { // nullチェック
                        transIcon = Utility.findChildRecursive(transCardParent, NameIcon);
                    }

                    // New spawns prefabNew_ under SWH_New_big and hides the icon. Printed and Get
                    // select patterns 1 and 0, and any other value hides the icon.
                    switch (CHUContext.Instance.getCardIconByIndex(rollGachaInfo, i))
                    {
                        case CHUStatic.CardIcon.New:
                            Utility.Instantiate(prefabNew_, transCardNew);
                            if (transIcon != null)
                            {
                                transIcon.gameObject.SetActive(false);
                            }
                            break;
                        case CHUStatic.CardIcon.Printed:
                            if (transIcon != null)
                            {
                                transIcon.gameObject.GetComponentInChildren<MU3UIImageChanger>().patternNumber = 1.0f;
                            }
                            break;
                        case CHUStatic.CardIcon.Get:
                            if (transIcon != null)
                            {
                                transIcon.gameObject.GetComponentInChildren<MU3UIImageChanger>().patternNumber = 0.0f;
                            }
                            break;
                        default:
                            if (transIcon != null)
                            {
                                transIcon.gameObject.SetActive(false);
                            }
                            break;
                    }
                }
            }
            RectTransform rt = go.GetComponent<RectTransform>();

            window0_.set(rt);
            window1_.set(rt);

            mode_.set(State.Init);
        }

        /// <summary>
        /// Plain text dialog with the print-failure message and a single OK button; initialize
        /// assigns type_ again and clears onUpdate_ by passing null.
        /// </summary>
        public void initializeRecoveryPrintInfo(Action<CHUDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            // 印刷失敗情報
            type_ = Type.Text;
            string msg = DB.TextIDEnum.getText(DB.TextID.RecoveryPrintInfo);
            initialize(msg, 1, onClick, timeout, flags, null);
        }
        /// <summary>
        /// Waiting dialog with no countdown (-1) and an OK button set to OK_Inactive with
        /// ForceEnable false. recoveryPrintInfo_enableOK later turns it into a working OK;
        /// onUpdate_ is left as it was.
        /// </summary>
        public void initializeRecoveryPrintWait(Action<CHUDialog, int> onClick = null, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            type_ = Type.Text;
            timeout_ = -1.0f;
            string msg = DB.TextIDEnum.getText(DB.TextID.PrintWait);
            onClick_ = onClick;
            type_ = Type.Text;
            flags_ = flags;

            GameObject go = enableContent((int) type_);
            Transform transContent = go.transform;

            mainContent_ = transContent.Find(NameText).GetComponent<MU3Text>();
            mainContent_.text = msg;

            // 通信完了待ち
            createButtonsAsNum(transContent, 1);
            Button0.ForceEnable = false;
            Button0.ButtonType = CommonDialogButton.Type.OK_Inactive;

            mode_.set(State.Init);
        }

        /// <summary>
        /// Must follow initializeRecoveryPrintWait, whose single-button layout provides Button0.
        /// Replaces the callback, restores the OK type and ForceEnable, and restarts the countdown;
        /// Init_Proc counts only while the dialog is still in Init.
        /// </summary>
        public void recoveryPrintInfo_enableOK(Action<CHUDialog, int> onClick, float timeout)
        {
            onClick_ = onClick;
            Button0.ButtonType = CommonDialogButton.Type.OK;
            Button0.ForceEnable = true;
            timeout_ = timeout;
            time_ = timeout_;
        }

        // ===============================

        private void Awake()
        {
            // Every initializer calls mode_.set, so initializers can run only after this component
            // has awoken.
            mode_ = new Mode<CHUDialog, CHUDialog.State>(this);
        }

        private void Update()
        {
            // mode_ advances before onUpdate_, so the hook sees the state left by this frame's
            // handler.
            mode_.update();

            if(null != onUpdate_)
            {
                onUpdate_(this);
            }
        }

        private void OnDestroy()
        {
            // Turns the EMoney menu off only if this dialog turned it on; enableEMoney returns
            // early otherwise or when no CommonContext exists.
            enableEMoney(false);
        }

        // -------------------------------

        private void Init_Init()
        {
            // Reloads the countdown each time Init is entered, so a timeout set before this point
            // takes effect from here.
            time_ = timeout_;

            animator_.SetTrigger(CommonStatic.AnimID_In);

            if(ContextBase<CommonContext>.Instance)
            {
                // The opening sound plays only when a CommonContext instance exists; the in
                // animation is triggered regardless.
                ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.CHU, 27, 1, false, Priority.SE);
            }
        }

        private void Init_Proc()
        {
            // Counts only while timeout_ is positive and fires at time_ <= -1, one second after
            // reaching zero: with timeout_ 10 the dialog answers Result_Yes about 11 seconds after
            // entering Init. invoke leaves Init through setEndState, so this fires once.
            if (0f < timeout_)
            {
                time_ -= Time.deltaTime;
                if (time_ <= -1f)
                {
                    invoke(Result_Yes);
                }
            }
        }

        private void WaitCancel_Init()
        {
            CommonContext iOContext = CommonContext.Instance;

            // Pauses the header timer for the duration of the wait; WaitCancel_Proc unpauses it
            // once EMoney is idle.
            CHUContext.Instance.UIHeader.Timer.Pause = true;
        }

        private void WaitCancel_Proc()
        {
            EMoney eMoney = CommonContext.Instance.EMoney;

            // Stays in WaitCancel for as many frames as EMoney is not Idle; only the Idle status
            // lets the dialog continue to End.
            if (EMoney.Status.Idle == eMoney.getStatus())
            {
                enableEMoney(false);

                // WaitCancel_Proc and invoke both check Flag_DelayClick; invoke clears onClick_
                // after calling it, so here it runs only for a dialog ended without a click.
                if (!check(Flag_DelayClick))
                {
                    if (null != onClick_)
                    {
                        onClick_.Invoke(this, selected_);
                    }
                }

                CHUContext.Instance.UIHeader.Timer.Pause = false;

                mode_.set(State.End);
            }
        }

        private void End_Init()
        {
            // closeSE_ is 28 unless procCredit has shown the insert-credit prompt.
            animator_.SetTrigger(CommonStatic.AnimID_Out);
            if (ContextBase<CommonContext>.Instance)
            {
                ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.CHU, closeSE_, 1, false, Priority.SE);
            }
        }

        private void End_Proc()
        {
            // Waits until the current state on animator layer 0 has played through once.
            AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
            if (1f <= stateInfo.normalizedTime)
            {
                // Setting None first makes IsEnd true before the callback runs. GameObject.Destroy
                // is deferred to the end of the frame, so the callback below still runs after the
                // destruction is requested.
                mode_.set(State.None);

                if (check(Flag_AutoDestroy))
                {
                    GameObject.Destroy(gameObject);
                }

                if (check(Flag_DelayClick))
                {
                    if (null != onClick_)
                    {
                        onClick_.Invoke(this, selected_);
                    }
                }
            }
        }

        // -------------------------------

        private void setCardScale(GameObject childObj)
        {
            // Scales x and y by CardScale; it returns without a change when the object has no
            // RectTransform.
            RectTransform childTransform = childObj.GetComponent<RectTransform>();
            if (childTransform == null)
            {
                return;
            }
            childTransform.localScale = new Vector3(CardScale.x, CardScale.y, childTransform.localScale.y);
        }

        private GameObject enableContent(int type, bool adjust = true)
        {
            // The index comes from the type_ field, so callers assign type_ before calling. Only
            // this content is activated; other contents are left as they are.
            GameObject go = contents_[(int)type_];
            go.SetActive(true);
            // With adjust false the caller hands the RectTransform to the windows itself, after
            // filling the content.
            if(adjust)
            {
                RectTransform rt = go.GetComponent<RectTransform>();

                window0_.set(rt);
                window1_.set(rt);
            }
            return go;
        }

        private CommonDialogButton createButton(Transform parent, string name, CommonDialogButton.Type type, Action<MU3UIButton> onClick)
        {
            // The slot must be a direct child found by plain name; a missing slot throws on the
            // next line.
            Transform trans = parent.Find(name);
            trans.gameObject.SetActive(true);
            Utility.disableImageComponent(trans);

            // A button already under the slot is re-enabled and reset rather than replaced, which
            // undoes disableUI from an earlier close.
            CommonDialogButton cdb = trans.GetComponentInChildren<CommonDialogButton>();
            if (null == cdb)
            {
                cdb = Utility.Instantiate(prefabButton_, trans).GetComponent<CommonDialogButton>();
            }
            else
            {
                cdb.enabled = true;
                cdb.reset();
            }
            // The handler and visual type are reassigned each time, so a reused button reports
            // whichever result the current layout wants.
            cdb.OnClick = onClick;
            cdb.ButtonType = type;

            return cdb;
        }

        private void disableButton(Transform parent, string name)
        {
            // Uses the same direct-child lookup as createButton, so the named slot must exist in
            // every content that builds buttons.
            Transform trans = parent.Find(name);
            trans.gameObject.SetActive(false);
        }

        private void createButtonsAsNum(Transform transContent, int numButtons)
        {
            // Both references are cleared first, so a layout without a second button leaves
            // button1_ null, which playCancelClick and disableUI check.
            button0_ = button1_ = null;
            switch (numButtons)
            {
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
                // The OK slot is reused as a Cancel button that reports Result_No and is stored as
                // button1_; button0_ stays null.
                case 3:
                    disableButton(transContent, NameYes);
                    disableButton(transContent, NameNo);
                    button1_ = createButton(transContent, NameOK, CommonDialogButton.Type.Cancel, onClickNo);  // NameOKは間違ってない
                    break;
                // No buttons at all: the dialog can close only by countdown, procCredit or an end
                // call.
                default:
                    disableButton(transContent, NameYes);
                    disableButton(transContent, NameNo);
                    disableButton(transContent, NameOK);
                    break;
            }
        }

        private bool check(int flag)
        {
            // True only when every bit of flag is set; for example, check(Flag_AutoDestroy |
            // Flag_DelayClick) is false when flags_ is 1.
            return (flag == (flags_ & flag));
        }

        private void set(int flag)
        {
            flags_ |= flag;
        }

        private void reset(int flag)
        {
            flags_ &= ~flag;
        }

        private void enableEMoney(bool enable)
        {
            // Returns early when the menu is already in the requested state as recorded by
            // Flag_EMoney, so repeated calls do not toggle the UI again.
            if (enable == check(Flag_EMoney))
            {
                return;
            }

            // Without a CommonContext nothing changes, including Flag_EMoney.
            if (!ContextBase<CommonContext>.Exists)
            {
                return;
            }

            CommonContext iOContext = CommonContext.Instance;

            if (enable)
            {
                iOContext.ContextUI.UICredit.EnableEMoneyMenu = true;
                iOContext.ContextUI.UICredit.VisibleEMoneyMenu = true;
                set(Flag_EMoney);
            }
            else
            {
                iOContext.ContextUI.UICredit.EnableEMoneyMenu = false;
                iOContext.ContextUI.UICredit.VisibleEMoneyMenu = false;
                reset(Flag_EMoney);
            }
        }

        private void disableEMoneyDeal(bool disableMenu)
        {
            if (!ContextBase<CommonContext>.Exists)
            {
                return;
            }

            CommonContext iOContext = CommonContext.Instance;

            // true switches off the whole EMoney menu. false only switches off deals and leaves
            // the menu flags untouched.
            if (disableMenu)
            {
                iOContext.ContextUI.UICredit.EnableEMoneyMenu = false;
            }
            else
            {
                iOContext.ContextUI.UICredit.EnableEMoneyDeal = false;
            }
        }

        // -------------------------------

        private IEnumerator procCredit(int needs, MU3UICounter counter, Transform transCreditInfo, Transform transEMoneyInfo)
        {
            CommonContext commonContext = CommonContext.Instance;
            EMoney eMoney = commonContext.EMoney;
            CommonTimer timer = CHUContext.Instance.UIHeader.Timer;

            // Turns the EMoney menu on while credit is awaited; WaitCancel_Proc or OnDestroy turns
            // it off.
            enableEMoney(true);

            commonContext.SoundManager.play(SoundManager.Project.CHU, 9, 1, false, Priority.SE);

            // Baseline for detecting credit insertions, taken once before the loop.
            int prevCredit = commonContext.AMManager.Credit.Count;

            GameObject creditInfo = null;
            GameObject emoneyInfo = null;

            for (; ; )
            {
                // Exits on the first frame after setEndState sets Flag_End; any info objects
                // already created stay under their anchors.
                if (check(Flag_End))
                {
                    yield break;
                }
                bool availEMoney = eMoney.CanOperateDeal;
                int currentCredit = commonContext.AMManager.Credit.Count;
                // Remaining credit, clamped at zero: with needs 3 and a current count of 1 the
                // counter shows 2, and with a count of 5 it shows 0.
                int restCredit = Mathf.Max(needs - currentCredit, 0);

                // The credit prompt and its sound appear once, on the first frame with credit
                // outstanding. The EMoney hint then follows CanOperateDeal frame by frame.
                if (0 < restCredit)
                {
                    if (null == creditInfo)
                    {
                        creditInfo = Utility.Instantiate(prefabCreditInfo_, transCreditInfo);
                        commonContext.SoundManager.play(SoundManager.Project.CHU, 29, 1, false, Priority.SE);
                        closeSE_ = 30;
                    }

                    if (availEMoney)
                    {
                        if (null == emoneyInfo)
                        {
                            emoneyInfo = Utility.Instantiate(prefabEMoneyInfo_, transEMoneyInfo);
                        }
                    }
                    else
                    {
                        Utility.destroyGameObject(ref emoneyInfo);
                    }
                }
                else
                {
                    // Once nothing is outstanding, both info objects are removed.
                    if (null != creditInfo)
                    {
                        GameObject.Destroy(creditInfo);
                        creditInfo = null;
                    }

                    if (null != emoneyInfo)
                    {
                        GameObject.Destroy(emoneyInfo);
                        emoneyInfo = null;
                    }
                }

                // Written every frame, so the counter tracks the credit count as it changes.
                counter.CounterAsInt = restCredit;

                // Each frame in which the count rose adds the Restore timer value to the header
                // timer once, however many credits arrived in that frame.
                if (prevCredit < currentCredit)
                {
                    prevCredit = currentCredit;

                    timer.addCount(DB.TimerIDEnum.getValue(DB.TimerID.Restore));
                }

                // When the credit present is enough for needs at the Credit1 cost, the coroutine
                // answers Yes itself and stops. It returns before the WaitAtTimeout update, and
                // setEndState clears that setting anyway.
                if (commonContext.AMManager.Credit.isGameCostEnough(Common.AM.Credit.GameCost.Credit1, needs))
                {
                    onClickYes(null);
                    yield break;
                }

                // WaitAtTimeout follows eMoney.IsInOperating only while a deal is possible;
                // otherwise it is cleared each frame.
                if (availEMoney)
                {
                    timer.WaitAtTimeout = eMoney.IsInOperating;
                }
                else
                {
                    timer.WaitAtTimeout = false;
                }

                // Yields once per frame, so credit is rechecked every frame until one of the exits
                // above is taken.
                yield return null;
            }
        }

        // -------------------------------

        private void setEndState()
        {
            // Each call repeats the timer, button and flag steps, but mode changes only when the
            // dialog is in Init; a second call in WaitCancel or End leaves the state as it is.
            if (CHUContext.Exists)
            {
                CommonTimer timer = CHUContext.Instance.UIHeader.Timer;
                timer.WaitAtTimeout = false;
            }

            // Disabling both buttons before anything else keeps a second click from reaching
            // invoke.
            disableUI();

            set(Flag_End);

            // Flag_End is already set at this point, so procCredit stops even when the dialog was
            // never in Init.
            switch ((State)mode_.get())
            {
                case State.None:
                    break;
                case State.Init:
                    if (ContextBase<CommonContext>.Exists)
                    {
                        EMoney emoney = CommonContext.Instance.EMoney;

                        // When EMoney is unavailable or idle, the whole menu is switched off.
                        // During an operation only new deals are blocked, and WaitCancel waits for
                        // the status to return to Idle.
                        if (!emoney.IsAvailable || !emoney.IsInOperating)
                        {
                            disableEMoneyDeal(true);
                        }
                        else
                        {
                            disableEMoneyDeal(false);
                        }

                        mode_.set(State.WaitCancel);
                    }
                    else
                    {
                        // Without a CommonContext there is no EMoney to wait for, so the dialog
                        // goes straight to End.
                        mode_.set(State.End);
                    }
                    break;
            }
        }

        private void invoke(int index)
        {
            // selected_ is stored before setEndState so that WaitCancel_Proc or End_Proc can
            // report it later.
            selected_ = index;
            setEndState();

            if (!check(Flag_DelayClick))
            {
                if (null != onClick_)
                {
                    // The field is cleared before the call, so a callback that re-enters, such as
                    // by calling end, or a later delayed path finds no callback, and the callback
                    // runs once.
                    Action<CHUDialog, int> onClick = onClick_;
                    onClick_ = null;
                    onClick.Invoke(this, selected_);
                }
            }
        }

        private void onClickYes(MU3UIButton button)
        {
            // The button argument is unused; procCredit calls this with null when credit is
            // sufficient.
            invoke(Result_Yes);
        }

        private void onClickNo(MU3UIButton button)
        {
            invoke(Result_No);
        }

        private void onClickOK(MU3UIButton button)
        {
            invoke(Result_OK);
        }

        private void disableUI()
        {
            // createButton re-enables these components when the same slots are set up again.
            if (null != button0_)
            {
                button0_.enabled = false;
            }

            if (null != button1_)
            {
                button1_.enabled = false;
            }
        }
    }
}
