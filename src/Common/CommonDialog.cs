/*
 * Drives one modal dialog: each initializer activates the content object for its Type, builds the
 * OK, Yes/No or Cancel buttons, fills texts, card images or a credit prompt, and sets the opening
 * state. Update advances mode_ through the State handlers, where opening states play an in
 * animation and may count down a timeout. A click, a timeout, the procCredit coroutine or end()
 * reaches setEndState, which sets Flag_End and picks the closing state. The callback gets the
 * result inside invoke, or after the out animation in End_Proc when Flag_DelayClick is set.
 * procCredit turns on the e-money menu and the header timer's wait flag, which the closing path
 * and OnDestroy turn back off.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

#pragma warning disable 0649
#pragma warning disable 0169

namespace CardMaker.Common
{
    public class CommonDialog : MonoBehaviour
    {
        /// <summary>
        /// setEndState pairs opening states with closing ones. Init and EcoInit close through
        /// WaitCancel when a CommonContext exists, and through End otherwise. GrpInit closes to
        /// GrpEnd, PrintInit to PrintEnd and EntryInit to EntryEnd. None marks a finished dialog
        /// and makes IsEnd true.
        /// </summary>
        public enum State
        {
            None = 0,
            Init,
            WaitCancel,
            End,

            GrpInit,
            GrpEnd,

            PrintInit,
            PrintEnd,

            EntryInit,
            EntryEnd,

            EcoInit,
        }

        /// <summary>
        /// Each value's integer is the index into contents_ that enableContent activates, so this
        /// order must match the contents_ array set on the component; GachaPrint, the seventeenth
        /// value, uses contents_[16].
        /// </summary>
        public enum Type
        {
            Aime = 0,
            OneLineError,
            MultiLineError,
            Credit,
            Print,
            PrintCredit,
            PrintLimit,
            PrintStart,
            HoloCredit,

            PrintTimeout,
            QR,
            PrintReserved,
            Logout,
            SkipPrint,
            Error,
            Gacha,
            GachaPrint,
        }

        /// <summary>
        /// Local scale given to the card object before it is parented under the DMY_Card
        /// placeholder in initializeCard, initializeCardPrint, initializeHoloPrintTimeout,
        /// initializeQR, initializePrintReserved and initializeSkipPrint.
        /// </summary>
        public readonly static Vector2 CardScale = new Vector2(0.672222222f, 0.6712871f);

        /// <summary>
        /// Results passed to the callback. Yes and OK share 0, so a timeout, which invokes
        /// Result_OK, reads as Yes in a two-button dialog, and a procCredit auto-accept reports the
        /// same 0 as a pressed OK.
        /// </summary>
        public const int Result_Yes = 0;
        public const int Result_No = 1;
        public const int Result_OK = 0;

        /// <summary>
        /// Button slot names are looked up with Transform.Find on the content root, so these slots
        /// must be direct children of it.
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
        /// NameCreditNeeds and NameNumerator resolve to the same child name: credit dialogs write
        /// the needed-credit text there, while initializePrintReserved writes the reserved count.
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

        /// <summary>
        /// Composite formats filled through the shared StringBuilder with AppendFormat; {0} takes a
        /// credit count, a print limit or a jewel count.
        /// </summary>
        public const string FormatCreditNeeds = @"{0}クレジット、必要です";
        public const string FormatCreditConsume = @"{0}クレジット消費します";
        public const string FormatReservedDenominator = @"/{0}枚";

        public const string FormatNumAlmighty = @"オールマイティジュエル　×{0}";

        /// <summary>
        /// Bits combined into flags_. AutoDestroy destroys the object once the out animation ends;
        /// DelayClick holds the callback until then instead of calling it in invoke; EMoney records
        /// that this dialog turned the e-money menu on; End is set when closing starts and stops
        /// procCredit.
        /// </summary>
        public const int Flag_AutoDestroy = 0x0001;
        public const int Flag_DelayClick = 0x0002;
        public const int Flag_EMoney = 0x0004;
        public const int Flag_End = 0x0008;
        /// <summary>
        /// Chosen content and layout; enableContent reads it, so each initializer assigns it before
        /// calling enableContent.
        /// </summary>
        private Type type_;
        /// <summary>
        /// Result callback. invoke takes it out before calling it, so the later null checks in
        /// WaitCancel_Proc and End_Proc do not call it a second time.
        /// </summary>
        private Action<CommonDialog, int> onClick_;
        /// <summary>
        /// Created in Awake; every initializer ends with mode_.set, so initializers can only be
        /// called after Awake has run.
        /// </summary>
        private Mode<CommonDialog, State> mode_;

        /// <summary>
        /// Replaced whole by each initializer, so any bit not passed in, including an earlier
        /// Flag_End, is cleared.
        /// </summary>
        private int flags_;
        /// <summary>
        /// Changes only in invoke and starts at 0, so a dialog closed through end() reports 0 or
        /// the last invoked result.
        /// </summary>
        private int selected_;

        /// <summary>
        /// timeout_ is the configured seconds, where zero or less means no timeout; time_ counts
        /// down from it and is reloaded by the Timeout setter and the Init, GrpInit and EcoInit
        /// entry handlers.
        /// </summary>
        private float timeout_;
        private float time_;

        /// <summary>
        /// Either may be null: the one-button layout fills only button0_, the credit layout only
        /// button1_, and a zero-button layout neither.
        /// </summary>
        private CommonDialogButton button0_;
        private CommonDialogButton button1_;

        /// <summary>
        /// Assigned only by the PrintLimit branch and the string initializer; other layouts leave
        /// its earlier value.
        /// </summary>
        private MU3Text mainContent_;

        /// <summary>
        /// Called every frame after mode_.update; only the string initializer assigns it, directly
        /// or through the TextID overload.
        /// </summary>
        private Action<CommonDialog> onUpdate_;

        [SerializeField]
        private GameObject prefabButton_;
        [SerializeField]
        private GameObject prefabCreditInfo_;
        [SerializeField]
        private GameObject prefabEMoneyInfo_;
        [SerializeField]
        private Animator animator_;
        /// <summary>
        /// One content object per Type value, indexed by that value's integer.
        /// </summary>
        [SerializeField]
        private GameObject[] contents_;
        /// <summary>
        /// Both are given the active content's RectTransform, either in enableContent or, for
        /// dialogs holding a card, after the card is attached.
        /// </summary>
        [SerializeField]
        private MU3UIContains window0_;
        [SerializeField]
        private MU3UIContains window1_;

        public Type DialogType { get { return type_; } }

        /// <summary>
        /// Turns true as soon as closing starts, through Flag_End, before the out animation has
        /// played, and stays true once mode_ is back at None.
        /// </summary>
        public bool IsEnd { get { return mode_.get() == (int)State.None || check(Flag_End); } }

        public bool IsEMoney { get { return check(Flag_EMoney); } }

        public CommonDialogButton Button0 { get { return button0_; } }

        public CommonDialogButton Button1 { get { return button1_; } }

        public MU3Text MainContent { get { return mainContent_; } }

        /// <summary>
        /// Setting it also reloads time_, so the countdown restarts from the new value even while
        /// the dialog is open.
        /// </summary>
        public float Timeout { get { return timeout_; } set { timeout_ = time_ = value; } }

        /// <summary>
        /// With the callback gone, no later invoke, WaitCancel_Proc or End_Proc pass reports a
        /// result.
        /// </summary>
        public void clearDelegate()
        {
            onClick_ = null;
        }
        /// <summary>
        /// Closes without choosing a result, so a kept callback receives selected_ as it stands, 0
        /// unless a button was pressed earlier.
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
        /// Forces Flag_AutoDestroy and drops the callback; the Destroy itself happens in End_Proc
        /// once the out animation has finished.
        /// </summary>
        public void destroy()
        {
            flags_ |= Flag_AutoDestroy;
            onClick_ = null;

            setEndState();
        }

        /// <summary>
        /// Plays only on button0_; the credit layout has no button0_, so nothing plays there.
        /// </summary>
        public void playOkClick()
        {
            if (null != button0_)
            {
                button0_.playClick();
            }
        }
        /// <summary>
        /// button1_ is the No button or the credit layout's Cancel button; the one-button layout
        /// has none, so nothing plays.
        /// </summary>
        public void playCancelClick()
        {
            if (null != button1_)
            {
                button1_.playClick();
            }
        }

        /// <summary>
        /// Resolves the text ID and forwards to the string overload, so the dialog uses the Error
        /// content and keeps the onUpdate hook.
        /// </summary>
        public void initialize(MU3.DB.TextID textId, int numButtons, Action<CommonDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick, Action<CommonDialog> onUpdate = null)
        {
            initialize(MU3.DB.TextIDEnum.getText(textId), numButtons, onClick, timeout, flags, onUpdate);
        }

        /// <summary>
        /// Aime gets a Return button and EntryInit, ignoring numButtons; PrintLimit gets the
        /// numButtons layout plus a message built around MaxPrints; any other type gets only the
        /// numButtons layout and State.Init.
        /// </summary>
        public void initialize(Type type, int numButtons, Action<CommonDialog, int> onClick, float timeout, int flags)
        {

            onClick_ = onClick;
            type_ = type;
            timeout_ = timeout;
            flags_ = flags;

            GameObject go = enableContent((int)type_);
            Transform transContent = go.transform;

            switch (type_)
            {
                case Type.Aime:
                    // Turns off the other two of the first three content objects, which the two
                    // error layouts toggle the same way.
                    contents_[1].SetActive(false);
                    contents_[2].SetActive(false);

                    // The Return button answers through onClickOK, so the callback receives
                    // Result_OK.
                    button0_ = createButton(transContent, NameOK, global::CardMaker.Common.CommonDialogButton.Type.Return, onClickOK);

                    mode_.set((int)State.EntryInit);
                    break;
                case Type.PrintLimit:
                    createButtonsAsNum(transContent, numButtons);

                    // Transform.Find searches direct children only; if the text object is missing,
                    // GetComponent on the null result throws.
                    mainContent_ = transContent.Find(NameText).GetComponent<MU3Text>();
                    // MaxPrints goes through toFullWidth before being placed into the message.
                    mainContent_.text = string.Format("これ以上、プリントできません！\n（１回のプレイで印刷できるカードは、{0}枚までです）", toFullWidth(CardMaker.MU3.MU3Static.Settings.MaxPrints));

                    mode_.set((int)State.Init);
                    break;
                default:
                    createButtonsAsNum(transContent, numButtons);

                    mode_.set((int)State.Init);
                    break;
            }
        }

        /// <summary>
        /// OneLineError and MultiLineError each hide the other two of the first three contents, get
        /// one OK button and use the Grp states, ignoring numButtons; other types get the
        /// numButtons layout and State.Init.
        /// </summary>
        public void initialize(Type type, MU3.DB.TextID textId, int numButtons, Action<CommonDialog, int> onClick, float timeout, int flags)
        {
            onClick_ = onClick;
            type_ = type;
            timeout_ = timeout;
            flags_ = flags;

            GameObject go = enableContent((int)type_);
            Transform transContent = go.transform;

            switch (type_)
            {
                case Type.OneLineError:
                    contents_[0].SetActive(false);
                    contents_[2].SetActive(false);

                    button0_ = createButton(transContent, NameOK, global::CardMaker.Common.CommonDialogButton.Type.OK, onClickOK);

                    setText(transContent, MU3.DB.TextIDEnum.getText(textId));

                    // GrpInit closes straight to GrpEnd rather than through WaitCancel, so no
                    // e-money cleanup runs for these error dialogs.
                    mode_.set((int)State.GrpInit);
                    break;
                case Type.MultiLineError:
                    contents_[0].SetActive(false);
                    contents_[1].SetActive(false);

                    button0_ = createButton(transContent, NameOK, global::CardMaker.Common.CommonDialogButton.Type.OK, onClickOK);

                    setText(transContent, MU3.DB.TextIDEnum.getText(textId));

                    mode_.set((int)State.GrpInit);
                    break;
                default:
                    createButtonsAsNum(transContent, numButtons);
                    setText(transContent, MU3.DB.TextIDEnum.getText(textId));

                    mode_.set((int)State.Init);
                    break;
            }
        }

        /// <summary>
        /// Its default flags lack Flag_DelayClick, so the callback fires inside invoke, before the
        /// out animation.
        /// </summary>
        public void initialize(string msg, int numButtons, Action<CommonDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy, Action<CommonDialog> onUpdate = null)
        {
            onClick_ = onClick;
            type_ = Type.Error;
            timeout_ = timeout;
            flags_ = flags;

            onUpdate_ = onUpdate;

            GameObject go = enableContent((int)type_);
            Transform transContent = go.transform;

            mainContent_ = transContent.Find(NameText).GetComponent<MU3Text>();
            mainContent_.text = msg;

            createButtonsAsNum(transContent, numButtons);

            mode_.set((int)State.Init);
        }

        /// <summary>
        /// Fixed flags and a timeout of -1, so Init_Proc never counts down. With needs above zero
        /// only a Cancel button shows and procCredit answers Yes once credit suffices; otherwise
        /// the credit area is hidden and Yes/No is offered.
        /// </summary>
        public void initializeCredit(int needs, Action<CommonDialog, int> onClick, bool warnCredits)
        {
            onClick_ = onClick;
            type_ = Type.Credit;
            timeout_ = -1f;
            flags_ = Flag_AutoDestroy | Flag_DelayClick;

            GameObject go = enableContent((int)type_);
            Transform transContent = go.transform;

            if (0 < needs)
            {
                Transform tr = Utility.findChildRecursive(transContent, NameTextCredit);
                if (null != tr)
                {
                    tr.gameObject.SetActive(false);
                }
                createButtonsAsNum(transContent, 3);

                // The shared StringBuilder comes back empty from the getter; it is cleared again
                // before the second use.
                StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

                MU3Text mu3Text_DialogNeeds = Utility.findChildRecursive<MU3Text>(transContent, NameCreditNeeds);
                mu3Text_DialogNeeds.text = sb.AppendFormat(FormatCreditNeeds, needs).ToString();

                MU3Text mu3Text_DialogConsume = Utility.findChildRecursive<MU3Text>(transContent, NameCreditConsume);
                // Without warnCredits the consume line is hidden rather than filled.
                if (warnCredits)
                {
                    sb.Length = 0;
                    mu3Text_DialogConsume.text = sb.AppendFormat(FormatCreditConsume, needs).ToString();
                }
                else
                {
                    mu3Text_DialogConsume.gameObject.SetActive(false);
                }

                // These feed procCredit: the counter shows the remaining credits, and the two
                // transforms host the coin and e-money prompts it creates.
                MU3UICounter counter = Utility.findChildRecursive<MU3UICounter>(transContent, NameCreditCount);
                Transform transCreditInfo = Utility.findChildRecursive(transContent, NameInsertCoins);
                Transform transEMoneyInfo = Utility.findChildRecursive(transContent, NameEMoneyUsable);

                // The anchors' own placeholder images are switched off; procCredit instantiates
                // the visible prompts under them.
                Utility.disableImageComponent(transCreditInfo);
                Utility.disableImageComponent(transEMoneyInfo);
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            }
            else
            {
                Transform tr = Utility.findChildRecursive(transContent, NameCreditRoot);
                if (null != tr)
                {
                    tr.gameObject.SetActive(false);
                }

                createButtonsAsNum(transContent, 2);
            }

            mode_.set((int)State.Init);
        }

        /// <summary>
        /// The card is scaled and parented under DMY_Card, whose image is hidden. With needs above
        /// zero the dialog also shows the print text and a Cancel-only layout run by procCredit;
        /// otherwise it shows Yes/No without the credit area.
        /// </summary>
        public void initializeCard(int needs, GameObject card, Action<CommonDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = Type.PrintCredit;
            timeout_ = timeout;
            flags_ = flags;

            GameObject go = enableContent((int)type_);
            Transform transContent = go.transform;

            card.transform.localScale = CardScale;
            if (needs <= 0)
            {
                Transform tr = Utility.findChildRecursive(transContent, NameCreditRoot);
                if (null != tr)
                {
                    tr.gameObject.SetActive(false);
                }
                createButtonsAsNum(transContent, 2);

                Image img = Utility.findChildRecursive<Image>(transContent, NameCard);
                img.enabled = false;
                // worldPositionStays is false, so the card keeps its local position, rotation and
                // CardScale relative to the placeholder.
                card.transform.SetParent(img.transform, false);
            }
            else
            {
                Transform trText = Utility.findChildRecursive(transContent, NameTextCredit);
                if (null != trText)
                {
                    trText.gameObject.SetActive(false);
                }

                createButtonsAsNum(transContent, 3);

                MU3UICounter counter = Utility.findChildRecursive<MU3UICounter>(transContent, NameCreditCount);

                Transform transCreditInfo = Utility.findChildRecursive(transContent, NameInsertCoins);
                Transform transEMoneyInfo = Utility.findChildRecursive(transContent, NameEMoneyUsable);

                Image img = Utility.findChildRecursive<Image>(transContent, NameCard);
                img.enabled = false;
                card.transform.SetParent(img.transform, false);

                MU3Text mu3Text_Dialog = Utility.findChildRecursive<MU3Text>(transContent, NameText);
                mu3Text_Dialog.text = MU3.DB.TextIDEnum.getText(MU3.DB.TextID.Print);

                // The windows are sized again after the card has been attached; enableContent
                // already sized them once.
                RectTransform rt = go.GetComponent<RectTransform>();
                window0_.set(rt);
                window1_.set(rt);

                StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

                MU3Text mu3Text_DialogNeeds = Utility.findChildRecursive<MU3Text>(transContent, NameCreditNeeds);
                // Both texts are optional. The builder is emptied only after the needs text was
                // written, and stays empty if it was not, so the consume text starts clean either
                // way.
                if (null != mu3Text_DialogNeeds)
                {
                    mu3Text_DialogNeeds.text = sb.AppendFormat(FormatCreditNeeds, needs).ToString();
                    sb.Length = 0;
                }

                MU3Text mu3Text_DialogConsume = Utility.findChildRecursive<MU3Text>(transContent, NameCreditConsume);
                if (null != mu3Text_DialogConsume)
                {
                    // Shows needs here, whereas the print-start dialogs always format 1.
                    mu3Text_DialogConsume.text = sb.AppendFormat(FormatCreditConsume, needs).ToString();
                }

                Utility.disableImageComponent(transCreditInfo);
                Utility.disableImageComponent(transEMoneyInfo);
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            }

            mode_.set((int)State.Init);
        }

        /// <summary>
        /// Uses the HoloCredit content when isHolo, otherwise PrintStart, with window sizing
        /// deferred until the card is attached. A needs of -1 gives a single OK and hides the check
        /// text, 0 gives Yes/No, and anything else gives a Cancel-only layout.
        /// </summary>
        public void initializeCardPrint(int needs, bool isHolo, GameObject card, Action<CommonDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = isHolo ? Type.HoloCredit : Type.PrintStart;
            timeout_ = timeout;
            flags_ = flags;

            GameObject goRoot = enableContent((int)type_, false);
            Transform root = goRoot.transform;

            switch (needs)
            {
                case -1:
                    createButtonsAsNum(root, 1);

                    Transform trCheck = Utility.findChildRecursive(root, NameCheck);
                    if (null != trCheck)
                    {
                        trCheck.gameObject.SetActive(false);
                    }
                    break;
                case 0:
                    createButtonsAsNum(root, 2);
                    break;
                default:
                    createButtonsAsNum(root, 3);
                    break;
            }

            MU3UICounter counter = Utility.findChildRecursive<MU3UICounter>(root, NameCreditCount);

            Transform transCreditInfo = Utility.findChildRecursive(root, NameInsertCoins);
            Transform transEMoneyInfo = Utility.findChildRecursive(root, NameEMoneyUsable);

            card.transform.localScale = CardScale;
            // Both -1 and 0 hide the credit area.
            if (needs <= 0)
            {
                Transform tr = Utility.findChildRecursive(root, NameCreditRoot);
                if (null != tr)
                {
                    tr.gameObject.SetActive(false);
                }
            }
            Image img = Utility.findChildRecursive<Image>(root, NameCard);
            img.enabled = false;
            card.transform.SetParent(img.transform, false);

            RectTransform rt = goRoot.GetComponent<RectTransform>();
            window0_.set(rt);
            window1_.set(rt);

            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

            MU3Text mu3Text_DialogNeeds = Utility.findChildRecursive<MU3Text>(root, NameCreditNeeds);

            if (null != mu3Text_DialogNeeds)
            {
                mu3Text_DialogNeeds.text = sb.AppendFormat(FormatCreditNeeds, needs).ToString();
                sb.Length = 0;
            }

            MU3Text mu3Text_DialogConsume = Utility.findChildRecursive<MU3Text>(root, NameCreditConsume);
            if (null != mu3Text_DialogConsume)
            {
                // Formats 1 whatever needs is.
                mu3Text_DialogConsume.text = sb.AppendFormat(FormatCreditConsume, 1).ToString();
            }

            Utility.disableImageComponent(transCreditInfo);
            Utility.disableImageComponent(transEMoneyInfo);
            // With no credit required no coroutine starts, so the e-money menu and the timer's
            // wait flag stay untouched and sound 300 plays at once.
            if (0 < needs)
            {
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            }
            else
            {
                ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 300, 1f, false, global::CardMaker.Common.Sound.Priority.SE);
            }

            mode_.set((int)State.Init);
        }


        /// <summary>
        /// Defaults to AutoDestroy only, so the callback fires inside invoke. Only needs of exactly
        /// 0 selects Yes/No; any other value, negatives included, selects the Cancel-only layout,
        /// while procCredit still runs only for needs above zero.
        /// </summary>
        public void initializeHoloPrintTimeout(int needs, GameObject card, Action<CommonDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy)
        {
            onClick_ = onClick;
            type_ = Type.HoloCredit;
            timeout_ = timeout;
            flags_ = flags;

            GameObject goRoot = enableContent((int)type_, false);
            Transform root = goRoot.transform;

            switch (needs)
            {
                case 0:
                    createButtonsAsNum(root, 2);
                    break;
                default:
                    createButtonsAsNum(root, 3);
                    break;
            }

            MU3UICounter counter = Utility.findChildRecursive<MU3UICounter>(root, NameCreditCount);

            Transform transCreditInfo = Utility.findChildRecursive(root, NameInsertCoins);
            Transform transEMoneyInfo = Utility.findChildRecursive(root, NameEMoneyUsable);

            card.transform.localScale = CardScale;
            if (needs <= 0)
            {
                Transform tr = Utility.findChildRecursive(root, NameCreditRoot);
                if (null != tr)
                {
                    tr.gameObject.SetActive(false);
                }
            }
            Image img = Utility.findChildRecursive<Image>(root, NameCard);
            img.enabled = false;
            card.transform.SetParent(img.transform, false);

            RectTransform rt = goRoot.GetComponent<RectTransform>();
            window0_.set(rt);
            window1_.set(rt);

            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

            MU3Text mu3Text_DialogNeeds = Utility.findChildRecursive<MU3Text>(root, NameCreditNeeds);
            if (null != mu3Text_DialogNeeds)
            {
                mu3Text_DialogNeeds.text = sb.AppendFormat(FormatCreditNeeds, needs).ToString();
                sb.Length = 0;
            }

            MU3Text mu3Text_DialogConsume = Utility.findChildRecursive<MU3Text>(root, NameCreditConsume);

            if (null != mu3Text_DialogConsume)
            {
                mu3Text_DialogConsume.text = sb.AppendFormat(FormatCreditConsume, 1).ToString();
            }

            Utility.disableImageComponent(transCreditInfo);
            Utility.disableImageComponent(transEMoneyInfo);
            if (0 < needs)
            {
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            }
            else
            {
                ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 300, 1f, false, global::CardMaker.Common.Sound.Priority.SE);
            }

            mode_.set((int)State.Init);
        }

        /// <summary>
        /// Shows the card on the QR content with the numButtons layout; it sets no text and handles
        /// no credit.
        /// </summary>
        public void initializeQR(GameObject card, int numButtons, Action<CommonDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = Type.QR;
            timeout_ = timeout;
            flags_ = flags;

            GameObject goRoot = enableContent((int)type_, false);
            Transform root = goRoot.transform;

            createButtonsAsNum(root, numButtons);

            card.transform.localScale = CardScale;
            Image img = Utility.findChildRecursive<Image>(root, NameCard);
            img.enabled = false;
            card.transform.SetParent(img.transform, false);

            RectTransform rt = goRoot.GetComponent<RectTransform>();
            window0_.set(rt);
            window1_.set(rt);

            mode_.set((int)State.Init);
        }

        /// <summary>
        /// One-button notice with the card and the reserved print count: with 2 reserved and
        /// MaxPrints 5, the numerator reads 2 and the denominator is FormatReservedDenominator
        /// filled with 5.
        /// </summary>
        public void initializePrintReserved(GameObject card, Action<CommonDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = Type.PrintReserved;
            timeout_ = timeout;
            flags_ = flags;

            GameObject goRoot = enableContent((int)type_, false);
            Transform root = goRoot.transform;

            createButtonsAsNum(root, 1);

            card.transform.localScale = CardScale;

            // Both counts are written only when the text exists and MU3Context.Instance tests
            // true; otherwise the texts keep their prefab contents.
            MU3.MU3Context instance = MU3.MU3Context.Instance;
            MU3Text mu3Text_DialogNeeds = Utility.findChildRecursive<MU3Text>(root, NameNumerator);
            if (null != mu3Text_DialogNeeds && instance)
            {
                mu3Text_DialogNeeds.text = instance.UIHeader.PrintQueue.NumReserved.ToString();
            }
            MU3Text mu3Text_DialogConsume = Utility.findChildRecursive<MU3Text>(root, NameDenominator);
            if (null != mu3Text_DialogConsume && instance)
            {
                StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;
                mu3Text_DialogConsume.text = sb.AppendFormat(FormatReservedDenominator, MU3.MU3Static.Settings.MaxPrints).ToString();
            }

            Image img = Utility.findChildRecursive<Image>(root, NameCard);
            img.enabled = false;
            card.transform.SetParent(img.transform, false);

            RectTransform rt = goRoot.GetComponent<RectTransform>();
            window0_.set(rt);
            window1_.set(rt);

            // Sound 301 plays here, on top of the opening sound played by Init_Init.
            ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 301, 1f, false, global::CardMaker.Common.Sound.Priority.SE);

            mode_.set((int)State.Init);
        }

        /// <summary>
        /// Yes/No dialog showing the card and the jewel count; numAlmighty 3 fills
        /// FormatNumAlmighty's {0} with 3.
        /// </summary>
        public void initializeSkipPrint(int numAlmighty, GameObject card, Action<CommonDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = Type.SkipPrint;
            timeout_ = timeout;
            flags_ = flags;

            GameObject goRoot = enableContent((int)type_, false);
            Transform root = goRoot.transform;

            createButtonsAsNum(root, 2);

            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

            TextMeshProUGUI tmp = Utility.findChildRecursive<TextMeshProUGUI>(root, NameNumAlmighty);
            tmp.text = sb.AppendFormat(FormatNumAlmighty, numAlmighty).ToString();

            card.transform.localScale = CardScale;

            Image img = Utility.findChildRecursive<Image>(root, NameCard);
            img.enabled = false;
            card.transform.SetParent(img.transform, false);

            RectTransform rt = goRoot.GetComponent<RectTransform>();
            window0_.set(rt);
            window1_.set(rt);

            mode_.set((int)State.Init);
        }

        /// <summary>
        /// Title pattern, banner and jewel count are set with a Yes/No layout first. Then needs
        /// above zero switches to a Cancel-only credit layout run by procCredit, and other values
        /// rebuild Yes/No without the credit area.
        /// </summary>
        public void initializeGachaDialog(int numAlmighty, int needs, int titlePattern, Sprite banner, Action<CommonDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = Type.Gacha;
            timeout_ = timeout;
            flags_ = flags;

            GameObject goRoot = enableContent((int)type_, false);
            Transform root = goRoot.transform;

            // Each createButtonsAsNum call nulls both button fields and rebuilds, so the layout
            // built in the branch below is the one that stays.
            createButtonsAsNum(root, 2);

            MU3UIImageChanger title = Utility.findChildRecursive<MU3UIImageChanger>(root, NameTextTitle);
            title.patternNumber = titlePattern;

            Image img = Utility.findChildRecursive<Image>(root, NameBanner);
            img.sprite = banner;

            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

            TextMeshProUGUI tmp = Utility.findChildRecursive<TextMeshProUGUI>(root, NameNumAlmighty);
            tmp.text = sb.AppendFormat(FormatNumAlmighty, numAlmighty).ToString();

            if (0 < needs)
            {
                Transform trText = Utility.findChildRecursive(root, NameTextCredit);
                if (null != trText)
                {
                    trText.gameObject.SetActive(false);
                }

                createButtonsAsNum(root, 3);

                MU3Text mu3Text_DialogConsume = Utility.findChildRecursive<MU3Text>(root, NameCreditConsume);
                // The builder still holds the jewel text, so it is emptied first; otherwise the
                // consume text would begin with that text.
                sb.Length = 0;
                mu3Text_DialogConsume.text = sb.AppendFormat(FormatCreditConsume, needs).ToString();

                MU3UICounter counter = Utility.findChildRecursive<MU3UICounter>(root, NameCreditCount);
                Transform transCreditInfo = Utility.findChildRecursive(root, NameInsertCoins);
                Transform transEMoneyInfo = Utility.findChildRecursive(root, NameEMoneyUsable);

                Utility.disableImageComponent(transCreditInfo);
                Utility.disableImageComponent(transEMoneyInfo);
                StartCoroutine(procCredit(needs, counter, transCreditInfo, transEMoneyInfo));
            }
            else
            {
                Transform tr = Utility.findChildRecursive(root, NameCreditRoot);
                if (null != tr)
                {
                    tr.gameObject.SetActive(false);
                }

                createButtonsAsNum(root, 2);
            }

            RectTransform rt = goRoot.GetComponent<RectTransform>();
            window0_.set(rt);
            window1_.set(rt);

            mode_.set((int)State.Init);
        }

        /// <summary>
        /// Fills up to eleven card slots from cardData, shifts them horizontally and shrinks the
        /// panel by how many are in use. It then picks the message and opens in EcoInit. cardData
        /// needs at least printNum entries, and no more than eleven are read.
        /// </summary>
        public void initializeGachaPrintDialog(GameObject prefabCard, MU3.MU3UICard.CardData[] cardData, int printNum, int numButtons, int numAlmighty, Action<CommonDialog, int> onClick, float timeout, int flags = Flag_AutoDestroy | Flag_DelayClick)
        {
            onClick_ = onClick;
            type_ = Type.GachaPrint;
            timeout_ = timeout;
            flags_ = flags;

            GameObject goRoot = enableContent((int)type_, false);
            Transform root = goRoot.transform;

            createButtonsAsNum(root, numButtons);

            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;

            TextMeshProUGUI tmp = Utility.findChildRecursive<TextMeshProUGUI>(root, NameNumAlmighty);
            tmp.text = sb.AppendFormat(FormatNumAlmighty, numAlmighty).ToString();

            // Slot names in layout order; the positions of Card_01, Card_02, Card_09 and Card_10
            // drive the shift offsets below.
            string[] cardIDString = new string[]
            {
                "Card_01",
                "Card_02",
                "Card_03",
                "Card_04",
                "Card_05",
                "Card_06",
                "Card_07",
                "Card_08",
                "Card_09",
                "Card_10",
                "Card_11",
            };
            // Every slot has its placeholder image disabled and its scale reset. A card is built
            // only below printNum and with a positive cardId_; the printNum test comes first, so
            // cardData is never indexed at or past printNum.
            for (int i = 0; i < cardIDString.Length; ++i)
            {
                Transform trRect = Utility.findChildRecursive(root, cardIDString[i]);
                Utility.disableImageComponent(trRect);
                trRect.localScale = Vector3.one;

                if (printNum <= i || 0 >= cardData[i].cardId_)
                {
                    continue;
                }
                    
                Sprite sprite = MU3.MU3ResourceManager.loadCharaCardImage(cardData[i].cardId_, MU3.DB.UiResourceKindID.Card, MU3.MU3ResourceManager.UIResourceSize.L);
                MU3.MU3UICard mu3Card = Utility.Instantiate(prefabCard, trRect, null).GetComponent<MU3.MU3UICard>();
                mu3Card.set(cardData[i], sprite, false, false);
                mu3Card.setNoPrintCover(false);
                mu3Card.setPrintableCover(false);
            }

            // Each len is the root's x minus a slot's x or a slot pair's midpoint: len1 from
            // Card_01, len2 from Card_02, len3 from their midpoint, len4 from Card_09 and len6
            // from the Card_09/Card_10 midpoint.
            Transform frame0_01 = Utility.findChildRecursive(root, cardIDString[0]);
            Transform frame0_02 = Utility.findChildRecursive(root, cardIDString[1]);
            Transform frame2_01 = Utility.findChildRecursive(root, cardIDString[8]);
            Transform frame2_02 = Utility.findChildRecursive(root, cardIDString[9]);

            float len2 = root.localPosition.x - frame0_02.localPosition.x;
            float len3 = root.localPosition.x - (frame0_01.localPosition.x + frame0_02.localPosition.x) / 2f;
            float len1 = root.localPosition.x - frame0_01.localPosition.x;
            float len6 = root.localPosition.x - (frame2_01.localPosition.x + frame2_02.localPosition.x) / 2f;
            float len4 = root.localPosition.x - frame2_01.localPosition.x;

            float len5 = 0f;
            int first = 0;
            // printNum 1 to 3 shifts from Card_01 by len1, len3 or len2; 5 to 7 shifts from
            // Card_05 by the same three; 9 and 10 shift from Card_09 by len4 or len6. Counts such
            // as 4, 8 or 11 keep len5 at 0, so nothing moves.
            switch (printNum)
            {
                case 1:
                    first = 0;
                    len5 = len1;
                    break;
                case 2:
                    first = 0;
                    len5 = len3;
                    break;
                case 3:
                    first = 0;
                    len5 = len2;
                    break;
                case 5:
                    first = 4;
                    len5 = len1;
                    break;
                case 6:
                    first = 4;
                    len5 = len3;
                    break;
                case 7:
                    first = 4;
                    len5 = len2;
                    break;
                case 9:
                    first = 8;
                    len5 = len4;
                    break;
                case 10:
                    first = 8;
                    len5 = len6;
                    break;
                default:
                    first = 0;
                    len5 = 0f;
                    break;
            }

            // Slots before first stay put; for printNum 6, Card_05 through Card_11 each move by
            // len3.
            for (int i=first; i< cardIDString.Length; ++i)
            {
                Transform trRect = Utility.findChildRecursive(root, cardIDString[i]);
                trRect.localPosition += new Vector3(len5, 0f);
            }


            // diff grows more negative with fewer cards. With slots 300 high, printNum 9 or more
            // gives 0, 5 to 8 gives -150, 1 to 4 gives -300, and 0 or less gives -(600 + 700) / 2
            // = -650.
            var rt_Card = Utility.findChildRecursive(root, cardIDString[0]).GetComponent<RectTransform>();
            float cardHeight = rt_Card.sizeDelta.y;
            float diff = 0f;
            if (printNum <= 8) diff -= cardHeight;
            if (printNum <= 4) diff -= cardHeight;
            if (printNum <= 0) diff -= cardHeight + 400f;

            diff /= 2f;

            // Only the content root's height changes, by diff; its width is kept.
            var rt_Base = root.GetComponent<RectTransform>();
            var anchorPos_Base = rt_Base.sizeDelta;
            rt_Base.sizeDelta = new Vector2(anchorPos_Base.x, anchorPos_Base.y+diff);

            // Null_Card moves by an eighth of diff, so a diff of -150 lowers it by 18.75.
            var rt_Null = Utility.findChildRecursive(root, "Null_Card").GetComponent<RectTransform>();
            var anchorPos_Null = rt_Null.GetComponent<RectTransform>().anchoredPosition3D;
            rt_Null.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(anchorPos_Null.x, anchorPos_Null.y+diff/8f, anchorPos_Null.z);

            // The message depends on whether any card is printed and on whether two or more
            // buttons exist; the two-button variants add a second line after the same first
            // sentence.
            if (0 == printNum)
            {
                if (2 <= numButtons)
                {
                    MU3Text mu3Text_Dialog = Utility.findChildRecursive<MU3Text>(root, NameText);
                    mu3Text_Dialog.text = "プリントアウトするカードはありません。\nよろしいですか？";
                }
                else
                {
                    MU3Text mu3Text_Dialog = Utility.findChildRecursive<MU3Text>(root, NameText);
                    mu3Text_Dialog.text = "プリントアウトするカードはありません。";
                }
            }
            else
            {
                if (2 <= numButtons)
                {
                    MU3Text mu3Text_Dialog = Utility.findChildRecursive<MU3Text>(root, NameText);
                    mu3Text_Dialog.text = "このカードをプリントアウトします。\nよろしいですか？";
                }
                else
                {
                    MU3Text mu3Text_Dialog = Utility.findChildRecursive<MU3Text>(root, NameText);
                    mu3Text_Dialog.text = "このカードをプリントアウトします";
                }
            }

            RectTransform rt = goRoot.GetComponent<RectTransform>();
            window0_.set(rt);
            window1_.set(rt);

            // EcoInit plays the Eco in animation, reuses Init's countdown and is treated like Init
            // by setEndState.
            mode_.set((int)State.EcoInit);
        }

        void Awake()
        {
            mode_ = new Mode<CommonDialog, State>(this);
        }

        /// <summary>
        /// mode_ advances first, so onUpdate_ sees this frame's state; the hook keeps running after
        /// closing until the object is destroyed.
        /// </summary>
        void Update()
        {
            mode_.update();
            if (null != onUpdate_)
            {
                onUpdate_(this);
            }
        }

        /// <summary>
        /// Turns the e-money menu off if procCredit turned it on and WaitCancel_Proc never turned
        /// it off, for example when the object is destroyed during a credit prompt; with the flag
        /// clear it does nothing.
        /// </summary>
        void OnDestroy()
        {
            enableEMoney(false);
        }

        /// <summary>
        /// Reloads the countdown, starts the In animation and plays sound 226 only when a
        /// CommonContext instance is present.
        /// </summary>
        void Init_Init()
        {
            time_ = timeout_;

            animator_.SetTrigger(CommonStatic.AnimID_In);

            if (ContextBase<CommonContext>.Instance)
            {
                ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 226, 1f, false, global::CardMaker.Common.Sound.Priority.SE);
            }
        }
        /// <summary>
        /// Counts down only when timeout_ is positive and fires at -1 rather than 0, so a 10-second
        /// timeout invokes Result_OK about 11 seconds after opening. invoke changes the state,
        /// which ends this countdown.
        /// </summary>
        void Init_Proc()
        {
            if (0f < timeout_)
            {
                time_ -= Time.deltaTime;
                if (time_ <= -1f)
                {
                    invoke(Result_OK);
                }
            }
        }

        /// <summary>
        /// Pauses the header timer while the e-money wait lasts; MU3Context.Instance must exist
        /// here.
        /// </summary>
        void WaitCancel_Init()
        {
            CommonContext common = ContextBase<CommonContext>.Instance;

            MU3.MU3Context.Instance.UIHeader.Timer.Pause = true;
        }
        /// <summary>
        /// Leaves this state only when the e-money status reads Idle. It then clears the e-money
        /// flag, unpauses the header timer and starts the close animation.
        /// </summary>
        void WaitCancel_Proc()
        {
            EMoney EMoney = ContextBase<CommonContext>.Instance.EMoney;
            if (EMoney.getStatus() == EMoney.Status.Idle)
            {
                enableEMoney(false);

                // Mirrors invoke, which clears onClick_ after calling it, so without Flag_DelayClick
                // the callback runs here only for a dialog ended without a click.
                if (!check(Flag_DelayClick) && null != onClick_)
                {
                    onClick_(this, selected_);
                }

                MU3.MU3Context.Instance.UIHeader.Timer.Pause = false;
                mode_.set((int)State.End);
            }
        }

        /// <summary>
        /// Starts the Out animation; every type except Aime also plays close sound 227.
        /// </summary>
        void End_Init()
        {
            animator_.SetTrigger(CommonStatic.AnimID_Out);
            if (ContextBase<CommonContext>.Instance)
            {
                switch (type_)
                {
                    default:
                        ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 227, 1f, false, global::CardMaker.Common.Sound.Priority.SE);
                        break;
                    case Type.Aime:
                        break;
                }
            }
        }

        /// <summary>
        /// Waits until layer 0's current animation reaches normalizedTime 1, then sets None so
        /// IsEnd holds during the callback. Unity defers Destroy to the end of the frame, so the
        /// delayed callback still runs on a live object. GrpEnd and EntryEnd reuse this.
        /// </summary>
        void End_Proc()
        {
            var info = animator_.GetCurrentAnimatorStateInfo(0);
            if (1.0f <= info.normalizedTime)
            {
                mode_.set((int)State.None);

                if (check(Flag_AutoDestroy))
                {
                    Destroy(gameObject);
                }

                if (check(Flag_DelayClick) && null != onClick_)
                {
                    onClick_(this, selected_);
                }
            }
        }

        /// <summary>
        /// Like Init_Init with the GrpIn trigger, but it requires CommonContext.Instance to exist.
        /// </summary>
        void GrpInit_Init()
        {
            time_ = timeout_;

            animator_.SetTrigger(CommonStatic.AnimID_GrpIn);

            ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 226, 1f, false, global::CardMaker.Common.Sound.Priority.SE);
        }
        /// <summary>
        /// Same countdown as Init_Proc, firing Result_OK one second past zero.
        /// </summary>
        void GrpInit_Proc()
        {
            if (0f < timeout_)
            {
                time_ -= Time.deltaTime;
                if (time_ <= -1f)
                {
                    invoke(Result_OK);
                }
            }
        }

        /// <summary>
        /// GrpOut animation plus close sound 227; GrpEnd_Proc then waits for it as End_Proc does.
        /// </summary>
        void GrpEnd_Init()
        {
            animator_.SetTrigger(CommonStatic.AnimID_GrpOut);

            ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 227, 1f, false, global::CardMaker.Common.Sound.Priority.SE);
        }
        void GrpEnd_Proc()
        {
            End_Proc();
        }

        /// <summary>
        /// EntryIn animation and opening sound 226; time_ is not reloaded here, unlike the other
        /// entry handlers.
        /// </summary>
        void EntryInit_Init()
        {
            animator_.SetTrigger(CommonStatic.AnimID_EntryIn);

            ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 226, 1f, false, global::CardMaker.Common.Sound.Priority.SE);
        }

        /// <summary>
        /// EntryOut animation with no close sound.
        /// </summary>
        void EntryEnd_Init()
        {
            animator_.SetTrigger(CommonStatic.AnimID_EntryOut);
        }
        void EntryEnd_Proc()
        {
            End_Proc();
        }

        void EcoInit_Init()
        {
            time_ = timeout_;

            animator_.SetTrigger(CommonStatic.AnimID_EcoIn);

            if (ContextBase<CommonContext>.Instance)
            {
                ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 226, 1f, false, global::CardMaker.Common.Sound.Priority.SE);
            }
        }

        void EcoInit_Proc()
        {
            Init_Proc();
        }

        /// <summary>
        /// Activates the content for type_ and, when adjust is true, sizes both windows to it at
        /// once; the card dialogs pass false and size the windows after the card is attached.
        /// </summary>
        private GameObject enableContent(int type, bool adjust = true)
        {
            var go = contents_[(int)type_];
            go.SetActive(true);
            if (adjust)
            {
                var rt = go.GetComponent<RectTransform>();
                window0_.set(rt);
                window1_.set(rt);
            }
            return go;
        }

        /// <summary>
        /// Activates the named slot, hides its placeholder image, and either reuses a
        /// CommonDialogButton already under it, re-enabling and resetting it, or creates one from
        /// prefabButton_. The re-enable matters because disableUI disables buttons on close.
        /// </summary>
        CommonDialogButton createButton(Transform parent, string name, CommonDialogButton.Type type, Action<MU3UIButton> onClick)
        {
            var gameObject = parent.Find(name);
            gameObject.gameObject.SetActive(true);
            Utility.disableImageComponent(gameObject);

            CommonDialogButton button = gameObject.GetComponentInChildren<CommonDialogButton>();
            if (null == button)
            {
                button = Utility.Instantiate(prefabButton_, gameObject, null).GetComponent<CommonDialogButton>();
            }
            else
            {
                button.enabled = true;
                button.reset();
            }
            button.OnClick = onClick;
            button.ButtonType = type;

            return button;
        }

        /// <summary>
        /// Activates the text object before writing; a missing object or component is skipped,
        /// leaving that layout without text instead of throwing.
        /// </summary>
        void setText(Transform parent, string message)
        {
            var go = parent.Find(NameText);
            if (null == go)
            {
                return;
            }

            var text = go.GetComponent<MU3Text>();
            if (null == text)
            {
                return;
            }

            text.gameObject.SetActive(true);
            text.text = message;
        }

        /// <summary>
        /// The slot must exist; if Find returns null, the SetActive call throws.
        /// </summary>
        void disableButton(Transform parent, string name)
        {
            var gameObject = parent.Find(name);
            gameObject.gameObject.SetActive(false);
        }

        /// <summary>
        /// 1 makes OK button0_; 2 makes Yes and No; 3 reuses the OK slot as a Cancel button in
        /// button1_ answering Result_No, leaving Yes to procCredit; other counts hide all three.
        /// Both fields are nulled first, so a rebuild drops the earlier buttons.
        /// </summary>
        void createButtonsAsNum(Transform transContent, int numButtons)
        {
            button0_ = button1_ = null;
            switch (numButtons)
            {
            case 1:
                disableButton(transContent, NameYes);
                disableButton(transContent, NameNo);
                button0_ = createButton(transContent, NameOK, global::CardMaker.Common.CommonDialogButton.Type.OK, onClickOK);
                break;
            case 2:
                disableButton(transContent, NameOK);
                button0_ = createButton(transContent, NameYes, global::CardMaker.Common.CommonDialogButton.Type.Yes, onClickYes);
                button1_ = createButton(transContent, NameNo, global::CardMaker.Common.CommonDialogButton.Type.No, onClickNo);
                break;
            case 3:
                disableButton(transContent, NameYes);
                disableButton(transContent, NameNo);
                button1_ = createButton(transContent, NameOK, global::CardMaker.Common.CommonDialogButton.Type.Cancel, onClickNo);
                break;

            default:
                disableButton(transContent, NameYes);
                disableButton(transContent, NameNo);
                disableButton(transContent, NameOK);
                break;
            }
        }

        /// <summary>
        /// True only when every bit of flag is set: with flags_ at 0x0001, check(0x0003) is false.
        /// </summary>
        private bool check(int flag)
        {
            return flag == (flags_ & flag);
        }

        private void set(int flag)
        {
            flags_ |= flag;
        }

        private void reset(int flag)
        {
            flags_ &= ~flag;
        }

        /// <summary>
        /// Returns early when Flag_EMoney already matches enable, so repeated calls, such as
        /// OnDestroy after WaitCancel_Proc, change the credit UI only once. Without a CommonContext
        /// the flag stays unchanged.
        /// </summary>
        void enableEMoney(bool enable)
        {
            if (enable == check(Flag_EMoney))
            {
                return;
            }

            if (!ContextBase<CommonContext>.Exists)
            {
                return;
            }

            var context = ContextBase<CommonContext>.Instance;
            if (enable)
            {
                context.ContextUI.UICredit.EnableEMoneyMenu = true;
                context.ContextUI.UICredit.VisibleEMoneyMenu = true;

                set(Flag_EMoney);
            }
            else
            {
                context.ContextUI.UICredit.EnableEMoneyMenu = false;
                context.ContextUI.UICredit.VisibleEMoneyMenu = false;

                reset(Flag_EMoney);
            }
        }
        /// <summary>
        /// Leaves Flag_EMoney set, so the later enableEMoney(false) in WaitCancel_Proc still turns
        /// the whole menu off.
        /// </summary>
        void disableEMoneyDeal(bool disableMenu)
        {
            if (!ContextBase<CommonContext>.Exists)
            {
                return;
            }

            var context = ContextBase<CommonContext>.Instance;
            if (disableMenu)
            {
                context.ContextUI.UICredit.EnableEMoneyMenu = false;
            }
            else
            {
                context.ContextUI.UICredit.EnableEMoneyDeal = false;
            }
        }

        /// <summary>
        /// Runs once per frame until the coin credit covers needs, then answers Yes by itself. It
        /// stops when that happens, when the dialog closes or when the component is destroyed. The counter shows the
        /// shortfall: needs 3 with 1 credit inserted shows 2.
        /// </summary>
        IEnumerator procCredit(int needs, MU3UICounter counter, Transform transCreditInfo, Transform transEMoneyInfo)
        {
            CommonContext common = ContextBase<CommonContext>.Instance;
            EMoney EMoney = common.EMoney;

            CommonTimer Timer = MU3.MU3Context.Instance.UIHeader.Timer;

            // Sets Flag_EMoney along with the menu, which WaitCancel_Proc or OnDestroy clears.
            enableEMoney(true);

            common.SoundManager.play(Sound.SoundManager.Project.MU3, 293, 1f, false, global::CardMaker.Common.Sound.Priority.SE);

            // Baseline for spotting inserted credit; only a rise above it adds timer time.
            int prevCredit = common.AMManager.Credit.Count;

            GameObject goCreditInfo = null;
            GameObject goEMoneyInfo = null;

            while (true)
            {
                bool availEMoney = EMoney.CanOperateDeal;
                int currentCredit = common.AMManager.Credit.Count;
                // Clamped at 0, so surplus credit shows 0 instead of a negative count.
                int rest = Mathf.Max(needs - currentCredit, 0);
                if (0 < rest)
                {
                    // The coin prompt and sound 247 appear once while credit is short, and the
                    // prompt is removed when the shortfall reaches 0.
                    if (null == goCreditInfo)
                    {
                        goCreditInfo = Utility.Instantiate(prefabCreditInfo_, transCreditInfo, null);
                        common.SoundManager.play(Sound.SoundManager.Project.MU3, 247, 1f, false, global::CardMaker.Common.Sound.Priority.SE);
                    }

                    // The e-money prompt follows CanOperateDeal frame by frame, appearing and
                    // disappearing with it.
                    if (availEMoney)
                    {
                        if (null == goEMoneyInfo)
                        {
                            goEMoneyInfo = Utility.Instantiate(prefabEMoneyInfo_, transEMoneyInfo, null);
                        }
                    }
                    else
                    {
                        Utility.destroyGameObject(ref goEMoneyInfo);
                    }
                }
                else
                {
                    if (null != goCreditInfo)
                    {
                        Destroy(goCreditInfo);
                        goCreditInfo = null;
                    }

                    if (null != goEMoneyInfo)
                    {
                        Destroy(goEMoneyInfo);
                        goEMoneyInfo = null;
                    }
                }
                counter.CounterAsInt = rest;

                // Each frame in which the count rose adds the Restore timer amount once, however
                // many credits arrived in that frame.
                if (prevCredit < currentCredit)
                {
                    prevCredit = currentCredit;

                    Timer.addCount(MU3.DB.TimerIDEnum.getValue(MU3.DB.TimerID.Restore));
                }

                // Checked before the auto-accept, so a dialog that is already closing is never
                // answered Yes.
                if (check(Flag_End))
                {
                    yield break;
                }

                // Accepting goes through onClickYes and invoke, so it follows Flag_DelayClick like
                // a pressed button.
                if (common.AMManager.Credit.isGameCostEnough(AM.Credit.GameCost.Credit1, needs))
                {
                    onClickYes(null);

                    yield break;
                }

                if (availEMoney)
                {
                    // 電子マネーを操作中は、ここでのタイムアウトを禁止しないと制限時間を過ぎて
                    // ダイアログがクローズしてしまう。
                    Timer.WaitAtTimeout = EMoney.IsInOperating;
                }
                else
                {
                    Timer.WaitAtTimeout = false;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Starts closing: clears the timer's wait flag, disables the buttons, sets Flag_End and
        /// maps the opening state to its closing state. Once closing has begun, a further call
        /// reaches the default case and the state stays as it is.
        /// </summary>
        void setEndState()
        {
            if (MU3.MU3Context.Exists)
            {
                // ダイアログがクローズする際には、確立にかかわらずポーズを解除する
                CommonTimer Timer = MU3.MU3Context.Instance.UIHeader.Timer;
                Timer.WaitAtTimeout = false;
            }

            disableUI();

            set(Flag_End);

            // Only Init and EcoInit take the WaitCancel route, and only with a CommonContext, so
            // the e-money menu and header timer can be restored there.
            switch ((State)mode_.get())
            {
                case State.Init:
                case State.EcoInit:
                    if (ContextBase<CommonContext>.Exists)
                    {
                        EMoney EMoney = ContextBase<CommonContext>.Instance.EMoney;
                        if (false == EMoney.IsAvailable || false == EMoney.IsInOperating)
                        {
                            // 電子マネーを操作していないなら、ここで取引メニュー無効
                            // 操作中の場合は、こちらで無効にするとその場でエラーが出てしまうので
                            // 操作中は入出金を行えるようにしておく
                            disableEMoneyDeal(true);
                        }
                        else
                        {
                            // 操作中は入出金出来るように入出金だけ阻止
                            disableEMoneyDeal(false);
                        }

                        // EMoneyの後処理のため、状態を切り替える
                        mode_.set((int)State.WaitCancel);
                    }
                    else
                    {
                        mode_.set((int)State.End);
                    }
                    break;
                case State.GrpInit:
                    mode_.set((int)State.GrpEnd);
                    break;

                case State.PrintInit:
                    mode_.set((int)State.PrintEnd);
                    break;

                case State.EntryInit:
                    mode_.set((int)State.EntryEnd);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Without Flag_DelayClick the callback runs here, taken out of onClick_ before the call so
        /// it cannot run twice and a callback that re-initializes the dialog keeps the new one it
        /// sets. With the flag, End_Proc calls it after the out animation.
        /// </summary>
        void invoke(int index)
        {
            selected_ = index;

            setEndState();

            if (!check(Flag_DelayClick) && null != onClick_)
            {
                Action<CommonDialog, int> onClick = onClick_;
                onClick_ = null;
                onClick(this, selected_);
            }
        }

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

        /// <summary>
        /// Disables only the button components, not their objects; createButton re-enables reused
        /// buttons when a dialog is set up again.
        /// </summary>
        void disableUI()
        {
            if (null != button0_)
            {
                button0_.enabled = false;
            }

            if (null != button1_)
            {
                button1_.enabled = false;
            }
        }

        /// <summary>
        /// Appends the number to the shared StringBuilder, which the getter hands back empty.
        /// </summary>
        static string toFullWidth(int num)
        {
            StringBuilder sb = ContextBase<CommonContext>.Instance.StringBuilder;
            sb.Append(num);
            return Utility.toFullWidth(sb);
        }
    }
}
