/*
 * Shows a paged grid of character cards from the gacha selected in a tab bar, and lets the player
 * preview a card or buy one through a confirmation dialog. The gachas are either all gachas or, in
 * boost mode, only those the user currently has boosted. makeDialog builds the UI once: two
 * 18-slot card lists that act as a double buffer, plus the page arrows, back button, page index
 * and swipe handler. UpdateAll then reloads the title text, cards and pages for the selected
 * gacha, both on init and on every tab click. A page turn fills the hidden list, swaps the pair
 * and slides both in a coroutine, while closing goes through State.End, whose out animation ends
 * by calling at most one of the purchase or close callbacks and destroying the object.
 */
namespace CardMaker.CHU
{
    using System.Collections;
    using System.Collections.Generic;
    using CardMaker.CHU.ChuniStudio;
    using CardMaker.Common;
    using static CardMaker.Common.AM.Credit;
    using CardMaker.Common.Sound;
    using UnityEngine;
    using UnityEngine.UI;

    public class CHUUIGachaCharaList : MonoBehaviour
    {
        /// <summary>
        /// Local positions of a card list: centred when shown, and 1020 units to either side while
        /// it slides in or out during a page turn.
        /// </summary>
        private static readonly Vector3 CardList_Position_Center = new Vector3(0, 0, 0);
        private static readonly Vector3 CardList_Position_Left = new Vector3(-1020, 0, 0);
        private static readonly Vector3 CardList_Position_Right = new Vector3(+1020, 0, 0);

        // 1枚あたりのカード情報
        private struct CardInfo
        {
            public int rarity_;
            public int cardId_;
            /// <summary>
            /// Cached small character-card sprite; it stays null until createPage first shows this
            /// card and is then reused on later visits to its page.
            /// </summary>
            public Sprite sprite_;
            /// <summary>
            /// Rarity starts at 0 and the sprite unloaded; initializeCardList sets the rarity right
            /// after construction.
            /// </summary>
            public CardInfo(int cardId){
                this.rarity_ = 0;
                this.cardId_ = cardId;
                this.sprite_ = null;
            }
        }

        // セットするカード情報
        private class GachaCardPositionList
        {
            public GameObject prefabListCardParent_;    // カードがセットされてるカードリストの場所
            public GameObject prefabListCard_;          // カードの情報がセットされてるスプライトのプレファブ
            public Transform[] transCards_;             // Hierarchy側にセットされてるカードリストtransform
            public CHUUICard[] uiCards_;                // カードリストにセットされてるスプライトtransform

            // 表示したいカードを作る
            public void createPage(int start, int end, CardInfo[] entries) {
                // loopCount is the slot index on this list while loadIndex walks the card range,
                // so end - start must not exceed the slot count (18 in makeDialog).
                int loopCount = 0;
                for (int loadIndex = start; loadIndex < end; loadIndex++, loopCount++)
                {
                    // カードをセットする
                    if (null == this.uiCards_[loopCount]) {
                        // Card UI objects are created lazily in their slot the first time the slot
                        // is used, because setPositionToUiCard leaves uiCards_ all null.
                        this.uiCards_[loopCount] = Utility.Instantiate(this.prefabListCard_, this.transCards_[loopCount]).GetComponent<CHUUICard>();
                    }
                    this.transCards_[loopCount].gameObject.SetActive(true);

                    // カードの画像をカードにセットする
                    if (null == entries[loadIndex].sprite_) {
                        // Because entries is an array of structs, assigning through
                        // entries[loadIndex] writes into the caller's array, so the loaded sprite
                        // stays cached in gachaCards_.
                        entries[loadIndex].sprite_ = CHUResourceManager.loadCharaCardImage(entries[loadIndex].cardId_, CHUResourceManager.UIResourceSize.S);
                    }
                    this.uiCards_[loopCount].set(
                        entries[loadIndex].cardId_,
                        entries[loadIndex].sprite_
                    );
                    this.uiCards_[loopCount].setPickUpIcon(false);
                }

                // 足りない分はDeactiveにする
                for (; loopCount < this.transCards_.Length; loopCount++)
                {
                    // Slots past the range are hidden; e.g. a last page holding 4 cards leaves
                    // slots 4 to 17 inactive, and an empty range hides all 18.
                    this.transCards_[loopCount].gameObject.SetActive(false);
                }
            }

            // カードを操作できるようにする
            public void enable(System.Action<int> onClick, System.Action<int> onDoubleClick) {
                for (int i = 0; i < this.uiCards_.Length; i++) {
                    // Only created and active slots get handlers, so the hidden slots of a short
                    // last page stay unclickable.
                    if (null == this.uiCards_[i] || false == this.uiCards_[i].gameObject.activeSelf) { continue; }
                    this.uiCards_[i].setDelegates(onClick, onDoubleClick, null);
                }
            }

            // カードを操作できないようにする
            public void disable() {
                for (int i = 0; i < this.uiCards_.Length; i++) {
                    // Unlike enable, inactive slots are cleared too, so no card of this list keeps
                    // a handler.
                    if (null == this.uiCards_[i]) { continue; }
                    this.uiCards_[i].clearDelegates();
                }
            }

            /// <summary>
            /// Hides the Image on each placeholder slot and resets uiCards_ to one empty entry per
            /// slot; it must run after transCards_ is filled and before createPage, which indexes
            /// both arrays with the same slot number.
            /// </summary>
            public void setPositionToUiCard() {
                for (int i = 0; i < this.transCards_.Length; i++) {
                    Utility.disableImageComponent(this.transCards_[i]);
                }
                this.uiCards_ = new CHUUICard[this.transCards_.Length];
            }
        }

        /// <summary>
        /// mode_ holds these states: None is set in Start and End is set by closeDialog, after
        /// which clicks are ignored and the out animation runs.
        /// </summary>
        public enum State
        {
            None,
            Proc,
            End,
        }

        /// <summary>
        /// Indexes into buttonCardListArrow_; Max is the array size.
        /// </summary>
        enum tabArrow
        {
            Left,
            Right,
            Max,
        }

        [SerializeField] private Animator animator_;
        [SerializeField] private GameObject prefabExBooster_ = null;
        [SerializeField] private GameObject prefabButtonArrow_ = null;
        [SerializeField] private GameObject prefabButtonBack_ = null;
        [SerializeField] private GameObject prefabCard_ = null;
        [SerializeField] private GameObject prefabCardPreview_ = null;
        [SerializeField] private GameObject prefabPageIndex_ = null;
        [SerializeField] private Transform transTitleBar_ = null;    // ガシャのタイトルをセットする場所
        [SerializeField] private CHUUIGachaTabButton tabButton_ = null;  // ガシャのタブをセットする場所
        /// <summary>
        /// Previous-page (Left) and next-page (Right) arrow buttons created in makeDialog; their
        /// interactable flags also gate swipes.
        /// </summary>
        private Button[] buttonCardListArrow_ = new Button[(int)tabArrow.Max];
        private List<CHUGameGacha> gachaList_;
        private bool isBoost_;
        private CHUUIExBooster exBooster_;
        /// <summary>
        /// Set only when a boost purchase is confirmed; End_Proc then invokes onPurchasedCallBack_
        /// instead of onCloseAct_.
        /// </summary>
        private bool isPurchaseCard_;
        private GameObject previewDialog_ = null;
        private CHUDialog dialog_ = null;
        private System.Action onCloseAct_ = null;
        private System.Action<int, int> onPurchasedCallBack_ = null;
        private System.Action onClickSomethingButton_ = null;
        private int currentPage_;
        /// <summary>
        /// Slots per list, taken from the length of transCards_ (18).
        /// </summary>
        private int numCardsPerPage_;
        /// <summary>
        /// Double buffer of card lists: index 0 is shown and clickable, index 1 is hidden or
        /// sliding out, and createPage swaps them on each page turn.
        /// </summary>
        private GachaCardPositionList[] cardListPage_;
        private CHUUIPageIndex pageIndex_;
        private Swipe swipe_;
        /// <summary>
        /// Last card clicked; it is used to reopen the boost dialog after a credit check and by
        /// End_Proc to look up the purchased card's character.
        /// </summary>
        private int clickedCardID_;
        private CardInfo[] gachaCards_;
        private int numFilteredCards_;      // カードの枚数
        private const float TimeCardListTransition_ = 0.5f;  // カードリストをスライドさせる時間
        private AnimationCurve animCurveToLeft_;    // 左側(進む矢印)にスライドさせるときの加速度
        private AnimationCurve animCurveToRight_;   // 右側(戻る矢印)にスライドさせるときの加速度

        // ボタン
        private MU3UIButton buttonBack_;

        private Mode<CHUUIGachaCharaList, State> mode_;

        /// <summary>
        /// Reported through IsPurchaseDone; set in onClickGachaExBoost on confirmation and not
        /// reset anywhere here.
        /// </summary>
        private bool isPurchaseDone_;

        public CHUUIGachaCharaList()
        {
        }

        public void initGachaCharaListDialog(int selectGachaID, int visibleTabLeftIndex, System.Action onCloseAct, System.Action onClickSomethingAct) {
            // makeDialog must run first because it builds the UI the rest uses; it already loads
            // cards for whatever gacha the tab bar selects, so UpdateAll is needed after
            // setSelectGacha to reload for selectGachaID.
            this.makeDialog(false);
            this.onCloseAct_ = onCloseAct;
            this.onClickSomethingButton_ = onClickSomethingAct;
            this.tabButton_.setSelectGacha(selectGachaID, visibleTabLeftIndex);
            this.UpdateAll();
        }

        public void initBoostDialogForRelativePos(int selectGachaID, int relativePos, System.Action onCloseAct, System.Action<int, int> onPurchasedCallBack, System.Action onClickSomethingAct) {
            // Boost variant: the tab bar is limited to boosted gachas, and card clicks lead to the
            // purchase dialog instead of a preview.
            this.makeDialog(true);
            this.onCloseAct_ = onCloseAct;
            this.onPurchasedCallBack_ = onPurchasedCallBack;
            this.onClickSomethingButton_ = onClickSomethingAct;
            this.tabButton_.setSelectGachaForRelativePos(selectGachaID, relativePos);
            this.UpdateAll();
        }

        public void closeDialog()
        {
            // Both callbacks are cleared so that ending an open dialog or preview does not fire
            // them, and State.End starts the out animation and teardown.
            this.endDialog(true, true);
            this.mode_.set(State.End);
        }

        public CHUGameGacha getSelectGacha()
        {
            return this.tabButton_.getSelectGacha();
        }

        public int getSelectTabRelativePos()
        {
            return this.tabButton_.getSelectGachaRelativePos();
        }

        public int getVisibleTabLeftIndex()
        {
            return this.tabButton_.getVisibleTabLeftIndex();
        }

        public bool IsPurchaseDone()
        {
            return this.isPurchaseDone_;
        }

        #region Unity Message
        private void Start()
        {
            // closeDialog and onClickCard read mode_, so they rely on Start having run.
            this.mode_ = new Mode<CHUUIGachaCharaList, State>(this);
            this.mode_.set(State.None);
        }

        private void Update()
        {
            this.mode_.update();
        }

        private void OnDestroy()
        {
            CHUResourceManager.destroyAllCard();
        }
        #endregion

        #region Mode
        private void End_Init()
        {
            // Starts the out animation; End_Proc checks it every frame until it finishes.
            this.animator_.SetTrigger(CommonStatic.AnimID_Out);
        }

        private void End_Proc()
        {
            AnimatorStateInfo animState = this.animator_.GetCurrentAnimatorStateInfo(0);

            // A normalizedTime of 1 or more means the current state of layer 0 has played through
            // once; only then are callbacks run and the object destroyed.
            if (1 <= animState.normalizedTime)
            {
                // ガシャ購入してたらガシャの画面に戻るコールバック
                if (this.isPurchaseCard_) {

                    // ガシャ購入したか
                    if (null != this.onPurchasedCallBack_) {
                        // Looks up the clicked card so the callback gets its character name id
                        // together with the selected gacha's ID.
                        var card = CommonContext.Instance.CHUDataManager.getCard(this.clickedCardID_);
                        this.onPurchasedCallBack_(card.chuniCharaName.id, tabButton_.getSelectGacha().ID);
                    }
                } else {
                    if (null != this.onCloseAct_) { this.onCloseAct_(); }
                }
                // Destroying the object runs OnDestroy, which tells CHUResourceManager to destroy
                // all cards.
                GameObject.Destroy(this.gameObject);
            }
        }
        #endregion

        #region 処理
        private void onClickTab(MU3UIButton button)
        {
            if (null != this.onClickSomethingButton_) { this.onClickSomethingButton_(); }
            // A tab click can change the selected gacha, so cards and pages are rebuilt from page
            // 0.
            this.UpdateAll();
        }

        private void onClickTabArrow(MU3UIButton button)
        {
            if (null != this.onClickSomethingButton_) { this.onClickSomethingButton_(); }
        }

        private void onClickBack(MU3UIButton button)
        {
            // Closing order: endDialog drops any open dialog or preview, buttons are disabled so
            // nothing else is clicked during the out animation, and then closeDialog moves to
            // State.End.
            this.endDialog();
            this.setAllButtonEnable(false);
            this.closeDialog();

            var context = CommonContext.Instance;
            if (context) {
                context.SoundManager.play(SoundManager.Project.CHU, 25);
            }
        }
        #endregion

        #region カード選択
        private void onClickCard(int cardID)
        {
            // Clicks that arrive after closeDialog are ignored.
            if (this.mode_.get() == State.End) { return;}
            this.endDialog();
            this.setAllButtonEnable(false);
            // Stored before branching because the boost dialog callbacks and End_Proc read it
            // later.
            this.clickedCardID_ = cardID;

            // 単発と有償ブーストでコールバックを分ける
            if (this.isBoost_) {
                this.onClickCardExBoost(cardID);
            } else {
                this.onClickCardNormal(cardID);
            }

            if (null != this.onClickSomethingButton_) { this.onClickSomethingButton_(); }
        }

        private void onClickCardNormal(int cardID) {
            // Opens a character preview on the dialog canvas; closePreviewDialog is its close
            // callback and re-enables the buttons disabled here.
            this.endDialog();
            this.setAllButtonEnable(false);

            var cc = CommonContext.Instance;
            var canvas = cc.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
            this.previewDialog_ = Utility.Instantiate(this.prefabCardPreview_, canvas.transform);
            this.previewDialog_.GetComponent<CHUUICardPreview>().initializeChara(cardID, closePreviewDialog);
        }

        private void onClickCardExBoost(int cardID) {
            int costCredit = 1;
            var context = CommonContext.Instance;
            this.endDialog();
            // If one credit is already available, the dialog shows cost 0 and confirms through
            // onClickGachaExBoost; otherwise it asks for 1 credit, and onClickCreditExBoost
            // repeats this check when the player confirms.
            bool enoughCoin = context.AMManager.Credit.isGameCostEnough(GameCost.Credit1, costCredit);
            if (enoughCoin) {
                this.createExBoostDialog(0, cardID, onClickGachaExBoost);
            } else {
                this.createExBoostDialog(costCredit, cardID, onClickCreditExBoost);
            }
        }
        #endregion

        #region 処理
        private void makeDialog(bool isBoost)
        {
            this.isPurchaseCard_ = false;
            this.isBoost_ = isBoost;

            // カードのエントリー取得
            // ブーストならBoost中のカードの中からガシャを絞る
            if (this.isBoost_) {
                // Boost mode keeps only gachas that have a user record with IsBoostNow set; gachas
                // with no user record are skipped.
                this.gachaList_ = new List<CHUGameGacha>();
                CHUGachaContext gachaContext = CommonContext.Instance.CHUGachaContext;
                var allGacha = gachaContext.GachaList;
                for (int loopCount = 0; loopCount < allGacha.Count; loopCount++) {
                    CHUGameGacha gacha = allGacha[loopCount];
                    CHUUserGacha userGacha = CHUContext.Instance.User.getUserGacha(gacha.ID);
                    if (userGacha == null) { continue; }
                    if(userGacha.IsBoostNow){
                        this.gachaList_.Add(gacha);
                    }
                }
            } else {
                this.gachaList_ = CommonContext.Instance.CHUGachaContext.GachaList;
            }

            var context = CommonContext.Instance;
            var prefabDialog_ = context.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
            var gprint = Utility.findChildRecursive(prefabDialog_.transform, "Gprint_Image");
            var parent = Utility.findChildRecursive(prefabDialog_.transform, "SWH_EXBooster");
            this.exBooster_ = Utility.Instantiate(this.prefabExBooster_, parent).GetComponentInChildren<CHUUIExBooster>();

            // 選択タブにブーストかどうかを指定
            this.tabButton_.setBoost(isBoost_);

            // ガシャのタブのアクションを指定
            this.tabButton_.setTabAction(this.onClickTab);
            this.tabButton_.setArrowAction(this.onClickTabArrow);

            // 矢印UIデータを取得
            var transArrowR = Utility.findChildRecursive(prefabDialog_.transform, "SWH_Arrow_R");
            Utility.disableImageComponent(transArrowR);
            this.buttonCardListArrow_[(int)tabArrow.Right] = Utility.Instantiate(this.prefabButtonArrow_, transArrowR).GetComponent<Button>();
            // Both arrows start non-interactable; updatePageArrow enables them once the page count
            // is known.
            this.buttonCardListArrow_[(int)tabArrow.Right].interactable = false;
            // 左側にもおなじArrowをセットする
            var transArrowL = Utility.findChildRecursive(prefabDialog_.transform, "SWH_Arrow_L");
            Utility.disableImageComponent(transArrowL);
            this.buttonCardListArrow_[(int)tabArrow.Left] = Utility.Instantiate(this.prefabButtonArrow_, transArrowL).GetComponent<Button>();
            // The left arrow is the same prefab rotated 180 degrees.
            this.buttonCardListArrow_[(int)tabArrow.Left].transform.localRotation = Quaternion.Euler(0, 0, 180);
            this.buttonCardListArrow_[(int)tabArrow.Left].interactable = false;
            this.buttonCardListArrow_[(int)tabArrow.Left].onClick.AddListener(this.onClickLeftArrow);
            this.buttonCardListArrow_[(int)tabArrow.Right].onClick.AddListener(this.onClickRightArrow);

            // 戻るボタン
            var transButtonBack = Utility.findChildRecursive(prefabDialog_.transform, "SWH_CMN_Bt_Dialog");
            Utility.disableImageComponent(transButtonBack);
            this.buttonBack_ = Utility.Instantiate(this.prefabButtonBack_, transButtonBack).GetComponent<MU3UIButton>();
            this.buttonBack_.Enable = true;
            this.buttonBack_.OnClick = this.onClickBack;

            // カードリストの初期化
            this.initializeCardList();

            this.cardListPage_ = new GachaCardPositionList[2];
            this.cardListPage_[0] = new GachaCardPositionList();
            this.cardListPage_[1] = new GachaCardPositionList();

            this.cardListPage_[0].transCards_ = new Transform[18];
            this.cardListPage_[1].transCards_ = new Transform[18];

            var cardParent = Utility.findChildRecursive(prefabDialog_.transform, "Base_01");
            var prefabListAllCard = Utility.findChildRecursive(prefabDialog_.transform, "NUL_Card").gameObject;
            this.cardListPage_[0].prefabListCardParent_ = prefabListAllCard;
            // The second list is a copy of the scene's NUL_Card layout placed under Base_01, so
            // both lists have the same named slots.
            this.cardListPage_[1].prefabListCardParent_ = Utility.Instantiate(prefabListAllCard, cardParent);

            this.cardListPage_[0].prefabListCard_ = this.prefabCard_;
            this.cardListPage_[1].prefabListCard_ = this.prefabCard_;
            this.cardListPage_[0].prefabListCard_.transform.SetAsFirstSibling();
            this.cardListPage_[1].prefabListCard_.transform.SetAsFirstSibling();
            // Only the first list is visible at start.
            this.cardListPage_[1].prefabListCardParent_.SetActive(false);

            // リストの一覧にある全てのカード情報を取得
            var cardName = new string[] { "Card_01", "Card_02", "Card_03", "Card_04", "Card_05",
                                          "Card_06", "Card_07", "Card_08", "Card_09", "Card_10",
                                          "Card_11", "Card_12", "Card_13", "Card_14", "Card_15",
                                          "Card_16", "Card_17", "Card_18" };
            for (int loopPage = 0; loopPage < 2; loopPage++) {
                for (int loopCard = 0; loopCard < 18; loopCard++) {
                    // Each list looks up slots Card_01 to Card_18 by name under its own parent, so
                    // the two lists never share slot transforms.
                    this.cardListPage_[loopPage].transCards_[loopCard] = Utility.findChildRecursive(this.cardListPage_[loopPage].prefabListCardParent_.transform, cardName[loopCard]);
                }
                this.cardListPage_[loopPage].setPositionToUiCard();
            }

            // カードリストをセットしていく
            this.numCardsPerPage_ = this.cardListPage_[0].transCards_.Length;

            // ページのインデックスの取得
            var transIndex = Utility.findChildRecursive(prefabDialog_.transform, "TXT_Page");
            // The existing page text is cleared and the page index prefab is placed on top of it.
            transIndex.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = System.String.Empty;
            this.pageIndex_ = Utility.Instantiate(this.prefabPageIndex_, transIndex).GetComponent<CHUUIPageIndex>();
            this.pageIndex_.transform.localPosition = new Vector3(0, 0, 0);

            this.initializeCardListPage();

            // Both curves run from x 0 to ±1020 over 0.5 seconds; movePage evaluates them to slide
            // the outgoing list.
            this.animCurveToRight_ = AnimationCurve.EaseInOut(0, CardList_Position_Center.x, TimeCardListTransition_, CardList_Position_Right.x);
            this.animCurveToLeft_  = AnimationCurve.EaseInOut(0, CardList_Position_Center.x, TimeCardListTransition_, CardList_Position_Left.x);

            // スワイプ情報セット
            this.swipe_ = cardParent.GetComponentInChildren<Swipe>(true);
            // Swipes on the card area are routed to onSwipe, which reuses the arrow handlers.
            this.swipe_.onAction_ = this.onSwipe;

            var transLeft = Utility.findChildRecursive(prefabDialog_.transform, "PageIcon_00");
            var transRight = Utility.findChildRecursive(prefabDialog_.transform, "PageIcon_01");
            // The page icons are hidden only if they exist in the layout.
            if (null != transLeft)
            {
                transLeft.gameObject.SetActive(false);
            }
            if (null != transRight)
            {
                transRight.gameObject.SetActive(false);
            }
        }

        private void initializeCardList() {
            // 選択中のガシャのデータを取得する
            var gachaCards = this.tabButton_.getSelectGacha().Cards;
            // gachaCards_ is rebuilt on each call, so sprites cached for the previously selected
            // gacha are dropped.
            this.numFilteredCards_ = gachaCards.Count;
            this.gachaCards_ = new CardInfo[this.numFilteredCards_];
            for (int i = 0; i < this.numFilteredCards_; i++) {
                var cardInfo = new CardInfo(gachaCards[i].CardId);
                this.gachaCards_[i] = cardInfo;
                this.gachaCards_[i].rarity_ = (int)gachaCards[i].Rarity;
            }
		}

        private void initializeCardListPage()
        {
            // The page count rounds up: 40 cards at 18 per page gives 2 full pages with a
            // remainder of 4, so 3 pages; 0 cards gives 0 pages.
            int numPages = this.numFilteredCards_ / this.numCardsPerPage_;
            int lastPageIndex = this.numFilteredCards_ - (numPages * this.numCardsPerPage_);
            if (0 < lastPageIndex) { numPages++; }
            this.pageIndex_.initialize(0, numPages);

            // ページ切替情報
            this.currentPage_ = 0;

            // 表示させるカードの取得
            int startCardIndex = (this.currentPage_ * this.numCardsPerPage_);
            // Only the last page ends at the card count; e.g. page 2 of 3 with 40 cards shows
            // indices 36 to 39, and with 0 pages the range is empty so every slot is hidden.
            int endCardIndex = (this.currentPage_ < this.pageIndex_.Total - 1) ? startCardIndex + this.numCardsPerPage_ : this.numFilteredCards_;
            this.cardListPage_[0].createPage(startCardIndex, endCardIndex, this.gachaCards_);

            // ガシャのスプライトをセンター位置に移動させる
            this.cardListPage_[0].prefabListCardParent_.transform.localPosition = CardList_Position_Center;
            // Both single and double click open the card.
            this.cardListPage_[0].enable(this.onClickCard, this.onClickCard);

            // もう一方のページは非表示にする
            this.cardListPage_[1].disable();
            // The hidden list loses its handlers and is deactivated, so only page 0 can be
            // clicked.
            this.cardListPage_[1].prefabListCardParent_.SetActive(false);

            // ページインデックスの現在地更新
            this.pageIndex_.Page = this.currentPage_;

            // 矢印UIの更新
            this.updatePageArrow();

            this.setcardPrefab();
        }

        private void UpdateAll() {
            // Order matters: the title is set first, cards are reloaded before the page lists are
            // rebuilt from them, and the ex-booster is then pointed at the selected gacha.
            this.updateTextByGachaInfo();
            this.initializeCardList();
            this.initializeCardListPage();
            this.updatePageArrow();
            this.exBooster_.setGachaData(this.tabButton_.getSelectGacha().ID);
        }

        // タイトルとガシャ情報更新
        private void updateTextByGachaInfo()
        {
            var gacha = this.tabButton_.getSelectGacha();
            if (null == gacha) { return;}

            // ガシャのタイトルと開催期間の取得
            string title = gacha.Name;
            string prd = gacha.ToTermString();

            // 改行消し
            string buff_Name = title.Replace(@"\r\n", System.Environment.NewLine);
            string result = buff_Name.Replace(System.Environment.NewLine, string.Empty);

            // データから会場UIにテキスト情報をセットする
            var transTitle = Utility.findChildRecursive(this.transTitleBar_, "TXT_Title");
            var transTime = Utility.findChildRecursive(this.transTitleBar_, "TXT_Time");
            transTitle.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = result;
            transTime.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = prd;
        }

        private void updatePageArrow()
        {
            // 左側の矢印
            bool cardListMoveLeft = false;
            // The left arrow is active only when a previous page exists and the right arrow only
            // when a later page exists; with 3 pages, page 0 gets right only, page 1 both, and
            // page 2 left only.
            if (0 >= this.currentPage_ || this.pageIndex_.Total <= 1) {
                this.buttonCardListArrow_[(int)tabArrow.Left].GetComponent<Animator>().ResetTrigger(CHUStatic.AnimID_In);
                this.buttonCardListArrow_[(int)tabArrow.Left].GetComponent<Animator>().SetTrigger(CHUStatic.AnimID_Out);
                this.buttonCardListArrow_[(int)tabArrow.Left].interactable = false;
            }
            else
            {
                this.buttonCardListArrow_[(int)tabArrow.Left].GetComponent<Animator>().SetTrigger(CHUStatic.AnimID_In);
                this.buttonCardListArrow_[(int)tabArrow.Left].GetComponent<Animator>().ResetTrigger(CHUStatic.AnimID_Out);
                this.buttonCardListArrow_[(int)tabArrow.Left].interactable = true;
                cardListMoveLeft = true;
            }

            // 右の矢印
            bool cardListMoveRight = false;
            int lastPageIndex = this.pageIndex_.Total - 1;
            if (lastPageIndex <= this.currentPage_ || this.pageIndex_.Total <= 1)
            {
                this.buttonCardListArrow_[(int)tabArrow.Right].GetComponent<Animator>().ResetTrigger(CHUStatic.AnimID_In);
                this.buttonCardListArrow_[(int)tabArrow.Right].GetComponent<Animator>().SetTrigger(CHUStatic.AnimID_Out);
                this.buttonCardListArrow_[(int)tabArrow.Right].interactable = false;
            }
            else
            {
                this.buttonCardListArrow_[(int)tabArrow.Right].GetComponent<Animator>().SetTrigger(CHUStatic.AnimID_In);
                this.buttonCardListArrow_[(int)tabArrow.Right].GetComponent<Animator>().ResetTrigger(CHUStatic.AnimID_Out);
                this.buttonCardListArrow_[(int)tabArrow.Right].interactable = true;
                cardListMoveRight = true;
            }

            // When both arrows end up active, In is fired again on each so that both play their in
            // animation.
            if (cardListMoveRight && this.buttonCardListArrow_[(int)tabArrow.Left].interactable) {
                this.buttonCardListArrow_[(int)tabArrow.Left].GetComponent<Animator>().SetTrigger(CHUStatic.AnimID_In);
            }
            if (cardListMoveLeft && this.buttonCardListArrow_[(int)tabArrow.Right].interactable) {
                this.buttonCardListArrow_[(int)tabArrow.Right].GetComponent<Animator>().SetTrigger(CHUStatic.AnimID_In);
            }
        }

        private void endDialog(bool clearDialogCallback = true, bool clearPreviewCallback = false)
        {
            // With the defaults, the dialog's callback is cleared but the preview's is kept;
            // closeDialog passes true for both.
            if (null != this.dialog_)
            {
                this.dialog_.end(clearDialogCallback);
                this.dialog_ = null;
            }

            // Lets the tab bar run its click action again; createExBoostDialog turns it off while
            // the dialog is open.
            this.tabButton_.IsPlayOnClickAction = true;

            if (this.previewDialog_ != null)
            {
                this.previewDialog_.GetComponent<CHUUICardPreview>().end(clearPreviewCallback);
                this.previewDialog_ = null;
            }
        }

        private void createExBoostDialog(int costCredit, int cardID, System.Action<CHUDialog, int> onClick)
        {
            this.dialog_ = CHUContext.createCHUDialog(CommonStatic.CanvasLayer.Dialog);
            this.dialog_.initializeExBoostDialog(costCredit, cardID, onClick, -1, 3);
            // Tab clicks do not run their action while the purchase dialog is up; endDialog
            // restores it.
            this.tabButton_.IsPlayOnClickAction = false;
        }

        #endregion

        #region ダイアログコールバック

        private void onClickGachaExBoost(CHUDialog dialog, int selected)
        {
            // Responses are ignored once the header timer counter is at or below -0.99.
            if (CHUContext.Instance.UIHeader.Timer.Counter <= -0.99f) { return; }

            this.endDialog();

            switch (selected)
            {
                // Confirm: the timer is paused, the purchase is flagged for IsPurchaseDone, the
                // roll is set to one card, and isPurchaseCard_ is set so End_Proc calls
                // onPurchasedCallBack_.
                case 0:
                    {
                        var context = CHUContext.Instance;
                        context.UIHeader.Timer.Pause = true;
                        this.isPurchaseDone_ = true;

                        // ガシャを引く情報セット
                        CHUGachaRollInfo gachaRollInfo = context.User.GachaRollInfo;
                        gachaRollInfo.NumCards = 1;
                        this.isPurchaseCard_ = true;
                        
                        this.setAllButtonEnable(false);
                        this.closeDialog();
                    }
                    break;
                // Cancel restores all buttons; any other value leaves them disabled as onClickCard
                // set them.
                case 1:
                    this.setAllButtonEnable(true);
                    break;
            }
        }

        private void onClickCreditExBoost(CHUDialog dialog, int selected)
        {
            if (CHUContext.Instance.UIHeader.Timer.Counter <= -0.99f) { return; }

            this.endDialog();

            switch (selected)
            {
                case 0:
                    // Confirm reruns the credit check with the stored card: with enough credit the
                    // cost 0 dialog follows, otherwise the credit dialog opens again.
                    this.onClickCardExBoost(this.clickedCardID_);
                    this.setAllButtonEnable(false);
                    break;
                case 1:
                    this.setAllButtonEnable(true);
                    break;
            }
        }

        private void closePreviewDialog()
        {
            if (this.previewDialog_ != null)
            {
                // The preview is ended without clearing its callback, and all buttons that
                // onClickCardNormal disabled are turned back on.
                this.previewDialog_.GetComponent<CHUUICardPreview>().end(false);
                this.previewDialog_ = null;
            }
            this.setAllButtonEnable(true);
        }
        #endregion

        #region その他

        // カードのプレファブ化が終わったか確認
        private void setcardPrefab()
        {
            for (int pageCount = 0; pageCount < this.cardListPage_.Length; pageCount++)
            {
                for (int cardCount = 0; cardCount < this.cardListPage_[pageCount].uiCards_.Length; cardCount++)
                {
                    if (this.cardListPage_[pageCount].uiCards_[cardCount] == null)
                    {
                        return;
                    }
                }

            }
        }
        #endregion

        #region 動作

        /// <summary>
        /// Swipes are ignored while a preview is open or when they are vertical. A positive
        /// distance goes to the previous page and a negative one to the next, each only when the
        /// matching arrow is interactable. movePage clears those flags during a slide, so swipes
        /// mid-animation are dropped.
        /// </summary>
        private void onSwipe(Swipe.Axis axis, float distance)
        {
            // プレビューを開いていないか
            if (this.previewDialog_ != null)
            {
                return;
            }

            // 横へのスワイプであるか
            if (axis != Swipe.Axis.Horizontal)
            {
                return;
            }

            // 右向きか左向きか
            if (0 < distance)
            {
                // まだスクロールしている場合は反応しない
                if (this.buttonCardListArrow_[(int)tabArrow.Left].interactable)
                {
                    this.onClickLeftArrow();
                }
            }
            else
            {
                // まだスクロールしている場合は反応しない
                if (this.buttonCardListArrow_[(int)tabArrow.Right].interactable)
                {
                    this.onClickRightArrow();
                }
            }
        }

        #region カード交換演出動作
        private void onClickLeftArrow()
        {
            // Both arrows play sound 26 and move one page; createPage clamps the page and ignores
            // a request for the current page.
            CommonContext.Instance.SoundManager.play(SoundManager.Project.CHU, 26);
            this.createPage(this.currentPage_ - 1);
        }

        private void onClickRightArrow()
        {
            CommonContext.Instance.SoundManager.play(SoundManager.Project.CHU, 26);
            this.createPage(this.currentPage_ + 1);
        }

        private void createPage(int page)
        {
            page = Mathf.Clamp(page, 0, this.pageIndex_.Total);
            // A request for the page already shown returns before any list is touched.
            if (page == this.currentPage_) { return; }

            // 現在のページを記録しておく
            int oldPage = this.currentPage_;

            // 移動先のページ
            this.currentPage_ = page;
            int startCardIndex = (this.currentPage_ * this.numCardsPerPage_);
            int endCardIndex = (this.currentPage_ < this.pageIndex_.Total - 1) ? startCardIndex + this.numCardsPerPage_ : this.numFilteredCards_;

            // 表示していたページと、表示するページを入れ替えて初期化を行う
            GachaCardPositionList replace = this.cardListPage_[0];
            this.cardListPage_[0] = this.cardListPage_[1];
            this.cardListPage_[1] = replace;
            this.cardListPage_[0].createPage(startCardIndex, endCardIndex, this.gachaCards_);
            this.cardListPage_[0].prefabListCardParent_.gameObject.SetActive(true);
            this.cardListPage_[1].disable();

            // ガシャのスプライトのスライド移動開始
            this.StopAllCoroutines();
            // A higher page slides in from the right and a lower one from the left.
            if (oldPage < this.currentPage_) {
                StartCoroutine(this.toRightPage());
            } else if (this.currentPage_ < oldPage) {
                StartCoroutine(this.toLeftPage());
            } else {
                this.updatePageArrow();
                this.cardListPage_[0].prefabListCardParent_.transform.localPosition = CardList_Position_Center;
                this.cardListPage_[0].enable(this.onClickCard, this.onClickCard);
                this.cardListPage_[1].prefabListCardParent_.SetActive(false);
                this.pageIndex_.Page = this.currentPage_;
            }

            this.setcardPrefab();
        }

        // ページ遷移開始(目的地が右にある場合)
        private IEnumerator toRightPage() {
            // Next page: the incoming list starts at +1020 and the outgoing list follows the curve
            // from 0 toward -1020, where it is parked afterward.
            return this.movePage(CardList_Position_Right, CardList_Position_Left, this.animCurveToLeft_);
        }

        // ページ遷移開始(目的地が左にある場合)
        private IEnumerator toLeftPage() {
            // Previous page: the incoming list starts at -1020 and the outgoing list moves toward
            // +1020.
            return this.movePage(CardList_Position_Left, CardList_Position_Right, this.animCurveToRight_);
        }

        // カードリストのスライド演出
        private IEnumerator movePage(Vector3 posNextBase, Vector3 resetPos, AnimationCurve moveAnimCurve) {
            // The arrows are locked for the whole slide, which also blocks swipes and repeated
            // clicks.
            this.buttonCardListArrow_[(int)tabArrow.Left].interactable = false;
            this.buttonCardListArrow_[(int)tabArrow.Right].interactable = false;

            // カードリストのアニメーション演出
            Vector3 posNext = this.cardListPage_[0].prefabListCardParent_.transform.localPosition;   // 今から表示させるほうのPosition
            Vector3 posPrev = this.cardListPage_[1].prefabListCardParent_.transform.localPosition;   // 今表示しているほうのPosition
            // The positions read above are replaced: the incoming list starts at posNextBase and
            // the outgoing list at centre.
            posNext = posNextBase;
            posPrev = CardList_Position_Center;
            this.cardListPage_[0].prefabListCardParent_.transform.localPosition = posNext;
            this.cardListPage_[1].prefabListCardParent_.transform.localPosition = posPrev;
            float time = 0;
            float inv = 2f;
            while (time < TimeCardListTransition_) {
                yield return null;
                time += Time.deltaTime;
                // The outgoing list follows the curve and the incoming one keeps a fixed offset of
                // posNextBase.x from it; moving right, outgoing at -510 puts incoming at -510 +
                // 1020 = 510, and incoming reaches 0 when outgoing reaches -1020.
                posPrev.x = moveAnimCurve.Evaluate(time * inv);
                posNext.x = posPrev.x + posNextBase.x;
                this.cardListPage_[0].prefabListCardParent_.transform.localPosition = posNext;
                this.cardListPage_[1].prefabListCardParent_.transform.localPosition = posPrev;
            }

            // Final positions are set exactly because the last frame's time need not land on the
            // curve's end.
            this.cardListPage_[0].prefabListCardParent_.transform.localPosition = CardList_Position_Center;
            this.cardListPage_[1].prefabListCardParent_.transform.localPosition = resetPos;

            // ページ切替の矢印の更新
            this.updatePageArrow();

            // カードの操作を可能にする
            this.cardListPage_[0].enable(this.onClickCard, this.onClickCard);
            this.cardListPage_[1].prefabListCardParent_.SetActive(false);

            // ページインデックスの現在地更新
            this.pageIndex_.Page = this.currentPage_;
        }

        #endregion

        private void setAllButtonEnable(bool toEnable)
        {
            // Enabling binds handlers only to the shown list; the hidden list is cleared in both
            // cases, and the back button follows the same flag.
            this.tabButton_.setEnable(toEnable);
            if (!toEnable)
            {
                this.cardListPage_[0].disable();
                this.cardListPage_[1].disable();
            }
            else
            {
                this.cardListPage_[0].enable(this.onClickCard, this.onClickCard);
                this.cardListPage_[1].disable();
            }
            this.buttonBack_.Enable = toEnable;
        }

        #endregion
    }
}
