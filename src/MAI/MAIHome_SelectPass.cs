/*
 * Drives a two-step pass printing screen: the player first picks a pass type from a fixed list,
 * then picks a character card sold for that type, shown on pages that can be swiped. Selling data
 * is built once in Awake, and UI slots, arrows and the buy button are instanced in Start. From
 * then on, a Mode state machine ticked in Update holds the current State, whose steps live in the
 * Init, Proc and Term methods named after each State member. Touches, holds, arrows and swipes
 * never act directly: they post events to the shared MAIPlayEventMng, and the scene later calls
 * execEvent, which applies them only in the two Proc states. Holo card masks are rendered
 * asynchronously and cached per type, per character in a small queue, and for one preview.
 */
using CardMaker.MAI.MaiStudio;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CardMaker.Common;
using TMPro;
using CardMaker.MAI;
using CardMaker.MAI.DB;

namespace CardMaker.MAI {
    /// <summary>
    /// Lives on a scene object. setPlayEventMng must be called before any touch, arrow or swipe
    /// arrives, because every input callback posts through playEventMng_.
    /// </summary>
    public class MAIHome_SelectPass
        : MonoBehaviour {
        /// <summary>
        /// Anchor whose placeholder Image is disabled in Start; the large top card showing the
        /// current selection is instanced under it.
        /// </summary>
        [SerializeField] private Transform transTopCard_ = null;

        [SerializeField] private GameObject prefabCardS_ = null;

        /// <summary>
        /// Effect icon, master release marker and rating music marker for the current pass type,
        /// refreshed through UI_CMA_CardData_00.updateCardEffIcon on each selection change.
        /// </summary>
        [SerializeField] private Common.MU3UIImageChanger ptnTopMapBonusIcon_ = null;
        [SerializeField] private GameObject goTopMasterRelease_ = null;
        [SerializeField] private GameObject goTopRatingMusic_ = null;

        /// <summary>
        /// Two parents for the front and back character pages. ScrollCharaList_Init swaps entries 0
        /// and 1 so that index 0 always holds the page being shown, and both indexes are read, so
        /// two entries are needed.
        /// </summary>
        [SerializeField] private Transform[] transCharaListParent_;

        /// <summary>
        /// Slot anchors for the type list, front and back; Start instances one
        /// ANM_SWH_Pass_Select_00 per anchor. The back set is only ever disabled, since the type
        /// list has no pages.
        /// </summary>
        [SerializeField] private Transform[] transCardList_;
        [SerializeField] private Transform[] transCardListBack_;

        /// <summary>
        /// Slot anchors for the character pages, front and back. Their count sets PageCharaCardNum,
        /// and both sets are indexed pairwise by the same loop counter, so they need the same
        /// length.
        /// </summary>
        [SerializeField] private Transform[] transCharaList_;
        [SerializeField] private Transform[] transCharaListBack_;

        [SerializeField] private GameObject prefabListCard_ = null;

        /// <summary>
        /// Optional page text; when set it shows page and maximum, such as "2 / 3", and it is
        /// cleared on the type screen.
        /// </summary>
        [SerializeField] private TextMeshProUGUI textPage_ = null;

        /// <summary>
        /// Templates for page dots. The distance between them sets the dot spacing, the left one's
        /// Image colour marks the current page and the right one's colour marks the others; both
        /// are hidden after layout.
        /// </summary>
        [SerializeField] private GameObject goPageIconLeft_ = null;
        [SerializeField] private GameObject goPageIconRight_ = null;
        [SerializeField] private Transform transPageIcon_ = null;

        /// <summary>
        /// Two arrow anchors, index 0 for left and index 1 for right, matching ArrowDirection;
        /// Start rotates the left arrow by 180 degrees.
        /// </summary>
        [SerializeField] private Transform[] transLRArrow_;
        [SerializeField] private GameObject prefabLRArrow_ = null;

        /// <summary>
        /// Anchor for the single button that means go to character select on the type screen and
        /// print on the character screen; its OnClick is reassigned on each switch.
        /// </summary>
        [SerializeField] private Transform transBuyCardButton_ = null;
        [SerializeField] private GameObject prefabBuyCardButton_ = null;

        /// <summary>
        /// Animator of the whole dialog. Its triggers play the screen transitions, and its current
        /// state tells toSelectTypeIn and isFinishSelectModeOut where the screen is.
        /// </summary>
        [SerializeField] private Animator animPassPrintDialog_ = null;

        /// <summary>
        /// Both prefabs are instanced once in Start. The S renderer makes small holo masks for the
        /// list cards and the top card; the other makes the full size mask for the preview.
        /// </summary>
        [SerializeField] private GameObject prefabMAIHoloMaskRenderS_ = null;
        [SerializeField] private GameObject prefabMAIHoloMaskRender_ = null;

        /// <summary>
        /// Swipe source whose horizontal swipes turn into page scroll events through onSwipe.
        /// </summary>
        [SerializeField] private CardMaker.Common.Swipe swipe_;

        /// <summary>
        /// Preview dialog, instanced under the dialog canvas each time a character card is held.
        /// </summary>
        [SerializeField] private GameObject prefabCardPreview_ = null;

        //****選択時に消えるGameObject
        [SerializeField] private GameObject selectTypeBase_ = null;
        /// <summary>
        /// In_Init and InToSelectType_Init show the type base and hide this one;
        /// InToSelectChara_Init does the reverse.
        /// </summary>
        [SerializeField] private GameObject selectCharaBase_ = null;

        private const float TransitionTime = 0.45f;//毎フレームの加算秒を（Time.deltaTimeを使用）を入れていたため修正
        /// <summary>
        /// Local x of a character page at the center and one page width to either side; a scroll
        /// moves both pages by one width of 1060.
        /// </summary>
        private const float CardList_Position_Center_X = 0f;
        private const float CardList_Position_Left_X = -1060f;
        private const float CardList_Position_Right_X = 1060f;

        /// <summary>
        /// Shared event queue set from outside. Input callbacks post to it, and execEvent reads the
        /// current event and its sub parameter back.
        /// </summary>
        private MAIPlayEventMng<Scene_MAIHome.Event> playEventMng_;

        /// <summary>
        /// Large card that mirrors the current selection, copied from a list slot when one shows
        /// it.
        /// </summary>
        private MAIUICardS topCardRef_;
        /// <summary>
        /// Type list cards, with [0] as the front slots and [1] as the back slots; each wrapper
        /// exposes its card through CardSRef, which is matched by OrderId.
        /// </summary>
        private ANM_SWH_Pass_Select_00[][] typeListRef_;
        /// <summary>
        /// Character page slots, with [0] as the shown page and [1] as the hidden page; the two
        /// rows swap on every scroll together with transCharaListParent_.
        /// </summary>
        private MAIUICardS[][] charaListRef_;
        private MU3UIButton btnBuyCardRef_;
        private MU3UIImageChanger btnBuyCardPtn_;

        /// <summary>
        /// Cache entry for a rendered small holo mask, keyed by character order id together with
        /// pass type, because an order id indexes a different array under each type. MaxQueueNum
        /// bounds the list in onFinishHoloRenderForSelectCardSForChara.
        /// </summary>
        struct HoloTextureInfo {
            public int orderId_;
            public MaiStudio.CardTypeName.Table type_;
            public Texture2D texture2D_;
            public HoloTextureInfo(int orderId, MaiStudio.CardTypeName.Table type, Texture2D texture2D)
            {
                orderId_ = orderId;
                type_ = type;
                texture2D_ = texture2D;
            }

            public static int MaxQueueNum = 20;
        }
        /// <summary>
        /// FIFO of rendered character masks. Lookups use List.Find, which returns a default entry
        /// with a null texture when nothing matches, and the code treats that null texture as not
        /// cached.
        /// </summary>
        private List<HoloTextureInfo> textureHoloMaskSListForChara_;
        /// <summary>
        /// One slot per selling type, indexed by type order id, filled by
        /// onFinishHoloRenderSForType and null until that mask is rendered. It is recreated each
        /// time setupSellingType runs, so type masks are rendered again.
        /// </summary>
        private Texture2D[] textureHoloMaskSListForType_;

        /// <summary>
        /// Single-entry cache of the last preview mask, keyed by character order id. The default
        /// entry has key 0 and a null value, and it never counts as a hit because the value is
        /// checked too.
        /// </summary>
        private KeyValuePair<int, Texture2D> textureHoloMaskForPreview_;

        private MAIHoloMaskRenderS maiHoloMaskRenderS_;
        private MAIHoloMaskRender maiHoloMaskRender_;

        //****取得情報
        private MaiStudio.CardTypeName.Table[] sellingTypeList_ = null;
        /// <summary>
        /// Per-type arrays of the characters on sale, built from SellingCardContext; a null or
        /// empty array means none for that type.
        /// </summary>
        private Dictionary<MaiStudio.CardTypeName.Table, SellingCardChara[]> sellingCharaList_ = null;

        /// <summary>
        /// Current cursors as order ids, that is, indexes into sellingTypeList_ and into the
        /// selected type's character array.
        /// </summary>
        private int selectTypeOrderId_ = 0;
        /// <summary>
        /// Type order id that was current when the player last came back to type select. The
        /// character cursor is kept only when the chosen type equals it, and -99 from Start matches
        /// no type, so the first visit to character select starts at 0.
        /// </summary>
        private int selectPreTypeOrderId_;//中断用
        private int selectCharaOrderId_ = 0;

        /// <summary>
        /// Card id of the chosen character. It stays 0 until both save methods have stored
        /// non-negative order ids, and an out of range order id also yields 0 through getCardIdAt.
        /// </summary>
        public int BuyCardId
        {
            get
            {
                if (false == isBuyCardFixed()) {
                    return 0;
                }
                return getCardIdAt(BuyPassType, buyCharaOrderId_);
            }
        }
        public int BuyCharaId
        {
            get
            {
                if(false == isBuyCardFixed()) {
                    return 0;
                }
                return getCharaIdAt(BuyPassType, buyCharaOrderId_);
            }
        }
        /// <summary>
        /// Position of the chosen character within the list that MAIStudioHelper.getCharaList gives
        /// for the chosen card id, found by character id. Returns 0 when nothing is fixed, the list
        /// is null or the id is absent; for a list holding ids 5, 9 and 12 with BuyCharaId 9, the
        /// result is 1.
        /// </summary>
        public int BuyCharaIndex
        {
            get
            {
                if (false == isBuyCardFixed()) {
                    return 0;
                }
                int charaId = BuyCharaId;
                int cardId = BuyCardId;

                var charaList = MAIStudioHelper.getCharaList(cardId);
                if (charaList == null) {
                    return 0;
                }
                var firstData = charaList.list.FirstOrDefault(val=>val.id == charaId);
                if(firstData == null) {
                    return 0;
                }
                return charaList.list.IndexOf(firstData);
            }
        }
        /// <summary>
        /// Returns BronzePass both for a real bronze choice and when no buy is fixed or the stored
        /// index lies outside the type list.
        /// </summary>
        public CardTypeName.Table BuyPassType
        {
            get {
                if (false == isBuyCardFixed()) {
                    return CardTypeName.Table.BronzePass;
                }
                return getTypeAt(buyTypeOrderId_);
            }
        }

        /// <summary>
        /// Order ids saved for the card being bought, where -1 means not chosen.
        /// ProcSelectType_Init clears the type and ProcSelectChara_Init clears the character, so
        /// each holds a value only after its save call.
        /// </summary>
        private int buyTypeOrderId_;
        private int buyCharaOrderId_;

        private Animator[] animLRArrowRef_;
        /// <summary>
        /// Page shown in the character list, counted from 1.
        /// </summary>
        private int dispCharaPage_;
        private Image[] icons_;
        /// <summary>
        /// Spacing between page dots, taken from the x distance between the two templates.
        /// </summary>
        private float iconXStep_;
        private Color dispColor_;
        private Color hideColor_;
        private AnimationCurve animCurveToLeft_;
        private AnimationCurve animCurveToRight_;
        /// <summary>
        /// Direction chosen by scrollCharaPage, read by ScrollCharaList_Init and
        /// ScrollCharaList_Proc.
        /// </summary>
        private ArrowDirection scrollDirection_;
        /// <summary>
        /// Working positions during a scroll: Prev is the page leaving and Next is the page
        /// arriving.
        /// </summary>
        private Vector3 posCardListPrev_;
        private Vector3 posCardListNext_;
        /// <summary>
        /// Seconds since the scroll started, compared with TransitionTime.
        /// </summary>
        private float scrollTime_;
        /// <summary>
        /// Message dialog for the empty-list notice; endAllDialog ends it together with the
        /// preview.
        /// </summary>
        private MAIDialog dialog_;
        private MAIUICardPreview previewDialog_;
        /// <summary>
        /// Order id of the held character whose preview DispCardPreview_Init builds.
        /// </summary>
        private int previewCharaOrderId_;
        /// <summary>
        /// State machine owned by this component; Update advances it each frame, and every screen
        /// change goes through mode_.set.
        /// </summary>
        private Mode<MAIHome_SelectPass, State> mode_;

        /// <summary>
        /// True once both buy order ids are non-negative; the reset methods set them back to -1.
        /// </summary>
        private bool isBuyCardFixed()
        {
            if( buyTypeOrderId_ < 0 || buyCharaOrderId_ < 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Number of selling types, or 0 before createSellingType has run.
        /// </summary>
        int TypeNum
        {
            get {
                return (sellingTypeList_ != null)? sellingTypeList_.Length : 0;
            }
        }
        CardTypeName.Table SelectPassType
        {
            get { return getTypeAt(selectTypeOrderId_); }
        }

        int getCurCharaId()
        {
            return getCharaIdAt(SelectPassType, selectCharaOrderId_);
        }
        /// <summary>
        /// Number of characters on sale for the current type, or 0 before the dictionary exists.
        /// </summary>
        int CharaNum
        {
            get { return (sellingCharaList_ != null)? getCharaListAt(SelectPassType).Length : 0; }
        }

        /// <summary>
        /// Slots per page, taken from the length of the shown slot row; it is 0 before Start has
        /// built the rows.
        /// </summary>
        int PageCharaCardNum
        {
            get {   // 1～pageCharaCardNumまで
                if(charaListRef_ == null || charaListRef_[0] == null) {
                    return 0;
                }
                return Math.Max(0, charaListRef_[0].Length);
            }
        }
        int SelectCharaPage
        {
            get { return dispCharaPage_; } }   // 1～maxPage
        /// <summary>
        /// Rounds CharaNum over slots per page up with integer math: 13 characters with 6 slots
        /// give 12/6+1 = 3 pages, and 12 characters give 11/6+1 = 2. With no characters, -1/6
        /// truncates to 0, so one page is still reported.
        /// </summary>
        int MaxCharaPageNum
        {
            get {
                if (PageCharaCardNum == 0) {
                    return 0;
                }

                return (CharaNum - 1) / PageCharaCardNum + 1;
            }
        }

        //***
        int getCardIdAt(CardTypeName.Table orderType, int charaOrderId)
        {
            bool hasError = false;
            if(sellingCharaList_ == null || sellingCharaList_.ContainsKey(orderType) == false) {
                hasError = true;
            }
            else if(sellingCharaList_[orderType] == null || 
                charaOrderId < 0 || sellingCharaList_[orderType].Length <= charaOrderId) {
                hasError = true;
            }

            if (hasError) {
                return 0;
            }
            return sellingCharaList_[orderType][charaOrderId].CardId;
        }
        /// <summary>
        /// Maps an order id to its type and falls back to BronzePass when the list is missing or
        /// the index lies outside it.
        /// </summary>
        CardTypeName.Table getTypeAt(int typeOrderId)
        {
            CardTypeName.Table ret = CardTypeName.Table.BronzePass;
            if (sellingTypeList_ != null && 0 <= typeOrderId && typeOrderId < sellingTypeList_.Length) {
                ret = sellingTypeList_[typeOrderId];
            }
            else {
            }
            return ret;
        }
        /// <summary>
        /// Returns a fresh empty array for a type with no entry, but passes on whatever the
        /// dictionary stores, including null.
        /// </summary>
        SellingCardChara[] getCharaListAt(CardTypeName.Table orderType)
        {
            SellingCardChara[] ret = new SellingCardChara[0];
            if (sellingCharaList_ != null && sellingCharaList_.ContainsKey(orderType) ) {
                ret = sellingCharaList_[orderType];
            }
            else {
            }
            return ret;
        }
        /// <summary>
        /// Character id at an order id of the given type, or 0 when the list is null or the index
        /// is out of range.
        /// </summary>
        int getCharaIdAt(CardTypeName.Table orderType, int charaOrderId)
        { 
            var list = getCharaListAt(orderType);
            SellingCardChara chara = null;
            if(list != null && 0<=charaOrderId && charaOrderId <list.Length) {
                chara = list[charaOrderId];
            }
            return (chara != null)? chara.CharaId : 0;
        }



        /// <summary>
        /// The same manager is written by every click, hold and swipe callback and read by
        /// execEvent.
        /// </summary>
        public void setPlayEventMng(MAIPlayEventMng<Scene_MAIHome.Event> playEventMng)
        {
            playEventMng_ = playEventMng;
        }

        /// <summary>
        /// Builds the type list before the character lists, because createSellingCharaList iterates
        /// sellingTypeList_. Doing this in Awake lets existsSomePass answer before Start has run.
        /// </summary>
        private void Awake()
        {
            createSellingType();
            createSellingCharaList();
        }

        // 初期化
        private void Start()
        {
            // Resets cursors and caches, then instances every slot card, both arrows, the buy
            // button and the two holo renderers. The placeholder Image on each anchor is disabled
            // so that only the instanced prefab shows.
            mode_ = new Mode<MAIHome_SelectPass, State>(this);
            dialog_ = null;

            textureHoloMaskSListForType_ = new Texture2D[0];
            textureHoloMaskSListForChara_ = new List<HoloTextureInfo>();
            textureHoloMaskForPreview_ = default(KeyValuePair<int, Texture2D>);
            selectTypeOrderId_ = 0;
            selectPreTypeOrderId_ = -99;
            selectCharaOrderId_ = 0;
            dispCharaPage_ = 1;

            // Both buy order ids start at -1, so the Buy properties report that nothing is chosen.
            resetBuyTypeInfo();
            resetBuyCharaInfo();

            #region Cards
            Utility.disableImageComponent(transTopCard_);
            GameObject tempObject = (GameObject)Utility.Instantiate(
                prefabCardS_, transTopCard_);
            topCardRef_ = tempObject.GetComponent<MAIUICardS>();
            // The top card stays hidden until a selection fills it.
            topCardRef_.disableAll();

            typeListRef_ = new ANM_SWH_Pass_Select_00[2][];//注意:transCardList_とレイアウトを合わせている事
            var allSList = new[] { transCardList_, transCardListBack_ };

            for (int n = 0; n < 2; n++) {
                typeListRef_[n] = new ANM_SWH_Pass_Select_00[allSList[n].Length];
                for(int i = 0; i < allSList[n].Length; i++) {
                    Utility.disableImageComponent(allSList[n][i]);
                    typeListRef_[n][i] = Utility.Instantiate(
                        prefabListCard_, allSList[n][i]).GetComponent<ANM_SWH_Pass_Select_00>();
                    typeListRef_[n][i].disableAll();
                }
            }

            charaListRef_ = new MAIUICardS[2][];//注意:transCardList_とレイアウトを合わせている事
            var allCharaList = new[] { transCharaList_, transCharaListBack_, };
            for (int n = 0; n < 2; n++) {
                charaListRef_[n] = new MAIUICardS[allCharaList[n].Length];

                for (int i = 0; i < allCharaList[n].Length; i++) {
                    Utility.disableImageComponent(allCharaList[n][i]);
                    charaListRef_[n][i] = Utility.Instantiate(
                        prefabCardS_, allCharaList[n][i]).GetComponent<MAIUICardS>();
                    charaListRef_[n][i].disableAll();
                }
            }
            #endregion

            animLRArrowRef_ = new Animator[transLRArrow_.Length];
            GameObject tempArrow = null;
            // Index 0 becomes the left arrow and every other index the right arrow, so the
            // Animator at each index matches ArrowDirection.
            for (int i = 0; i < animLRArrowRef_.Length; ++i) {
                tempArrow = Utility.Instantiate(prefabLRArrow_, transLRArrow_[i]);

                Button tempArrowButton = tempArrow.GetComponent<Button>();
                if (i == 0) {
                    tempArrow.transform.localRotation = Quaternion.Euler(0, 0, 180);
                    tempArrowButton.onClick.AddListener(onClickLeftArrow);
                }
                else {
                    tempArrowButton.onClick.AddListener(onClickRightArrow);
                }

                animLRArrowRef_[i] = tempArrow.GetComponent<Animator>();
                Utility.disableImageComponent(transLRArrow_[i]);
            }

            // 印刷ボタン
            Utility.disableImageComponent(transBuyCardButton_);
            // The button starts in type select mode: clicking posts PushSelectChara, and
            // setPrintBtnPttern gives it the select character look.
            btnBuyCardRef_ = Utility.Instantiate(prefabBuyCardButton_, transBuyCardButton_).GetComponent<MU3UIButton>();
            btnBuyCardPtn_ = btnBuyCardRef_.GetComponentInChildren<MU3UIImageChanger>();
            btnBuyCardRef_.OnClick = onClickCharaSelect;
            btnBuyCardRef_.GetComponent<Animator>().SetInteger(CommonStatic.AnimID_State, 2);

            setPrintBtnPttern(PrintBtnPtnDef.DoSelectChara);

            // Both holo renderers are instanced at the scene root, not under this object.
            tempObject = (GameObject)Instantiate(prefabMAIHoloMaskRenderS_);
            maiHoloMaskRenderS_ = tempObject.GetComponent<MAIHoloMaskRenderS>();

            tempObject = (GameObject)Instantiate(prefabMAIHoloMaskRender_);
            maiHoloMaskRender_ = tempObject.GetComponent<MAIHoloMaskRender>();

            // Ease-in-out curves from 0 to one page width over TransitionTime.
            // ScrollCharaList_Proc evaluates them with the elapsed time; at 0.225 s the right
            // curve is at 530, since the curve is symmetric.
            animCurveToRight_ = AnimationCurve.EaseInOut(0, 0, TransitionTime, CardList_Position_Right_X);
            animCurveToLeft_ = AnimationCurve.EaseInOut(0, 0, TransitionTime, CardList_Position_Left_X);
            swipe_.onAction_ = onSwipe;
        }

        /// <summary>
        /// Ends whichever dialogs are open with clearCallback set, then drops both references so
        /// later null checks see them closed.
        /// </summary>
        public void endAllDialog()
        {
            if (dialog_ != null) {
                dialog_.end(clearCallback:true);
                dialog_ = null;
            }
            if (previewDialog_!=null) {
                previewDialog_.end(clearCallback:true);
                previewDialog_ = null;
            }
        }

        /// <summary>
        /// True when at least one type has one or more characters on sale; false before the lists
        /// exist.
        /// </summary>
        public bool existsSomePass()
        {
            if (sellingCharaList_ == null) {
                return false;
            }

            bool ret = false;
            foreach(var item in sellingCharaList_) {
                if(item.Value != null && item.Value.Length>0) {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Full entry from the top screen: the In state rebuilds the type list and plays the In
        /// trigger.
        /// </summary>
        public void toSelectTypeInFromTop()
        {
            mode_.set(State.In);
        }

        public void toTopOut()
        {
            outReq_sub();
        }
        /// <summary>
        /// Both public exits end dialogs first and then go to Out, whose Init plays the Out
        /// trigger.
        /// </summary>
        public void outReq()
        {
            outReq_sub();
        }
        private void outReq_sub()
        {
            endAllDialog();
            mode_.set(State.Out);
        }
        /// <summary>
        /// These only play Out1 and then wait. Nothing in this class leaves OutToSelectChara or
        /// OutToSelectType, so a later call such as toSelectChara or toSelectTypeIn must move on.
        /// </summary>
        public void toSelectCharaOut()
        {
            mode_.set(State.OutToSelectChara);
        }
        public void toSelectTypeOut()
        {
            mode_.set(State.OutToSelectType);
        }

        /// <summary>
        /// Hash of the dialog animator state named Change_Out, compared with shortNameHash.
        /// </summary>
        private static readonly int AnimName_ChangeOut = Animator.StringToHash("Change_Out");

        void toSelectCharaIn()
        {
            mode_.set(State.InToSelectChara);
        }
        /// <summary>
        /// From AskBuyCard it returns straight to ProcSelectChara and keeps the built page. From
        /// any other state it goes through InToSelectChara, which rebuilds the character list.
        /// </summary>
        public void toSelectChara()
        {
            switch ((State)mode_.get()) {
                case State.AskBuyCard:
                    mode_.set(State.ProcSelectChara);
                    break;
                case State.OutToSelectChara:
                    toSelectCharaIn();
                    break;
                default:
                    toSelectCharaIn();
                    break;
            }
        }
        /// <summary>
        /// Chooses the entry path from the dialog animator. Idle means first entry and goes through
        /// In; Change_Out or any other state returns through InToSelectType.
        /// </summary>
        public void toSelectTypeIn()
        {
            AnimatorStateInfo stateInfo = animPassPrintDialog_.GetCurrentAnimatorStateInfo(0);

                        
            if (stateInfo.shortNameHash == MAIStatic.AnimStateName_Idle ) {
                // 初期状態なら通常遷移（in->proc)
                toSelectTypeInFromTop();
            }
            else if (stateInfo.shortNameHash == AnimName_ChangeOut) {
                // outからの戻りなら、中断から復帰する
                toSelectTypeInFromChara();
            }
            else {
                // おとしあな である
                toSelectTypeInFromChara();
            }
        }
        private void toSelectTypeInFromChara()
        {
            mode_.set(State.InToSelectType);
        }
        /// <summary>
        /// True once the Change_Out state has played to its end, at a normalizedTime of 1 or more.
        /// </summary>
        public bool isFinishSelectModeOut()
        {
            AnimatorStateInfo stateInfo = animPassPrintDialog_.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.shortNameHash == AnimName_ChangeOut
                && stateInfo.normalizedTime >= 1.0f) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// States in which the screen accepts scene events. The transition, scroll, preview, wait,
        /// Idle and Out states return false.
        /// </summary>
        public bool canProc()
        {
            switch ((State)mode_.get()) {
                case State.ProcSelectType:
                case State.ProcSelectChara:
                case State.InfoNoPrintableChara:
                case State.AskBuyCard:
                    return true;
                default:
                    break;
            }
            return false;
        }

        public void resetBuyTypeInfo()
        {
            buyTypeOrderId_ = -1;
        }

        public void resetBuyCharaInfo()
        {
            buyCharaOrderId_ = -1;
        }
        /// <summary>
        /// Stores the order id without a range check; the getters check the range when reading.
        /// </summary>
        public void saveBuyCharaInfo(int charaOrderId)
        {
            buyCharaOrderId_ = charaOrderId;
        }

        public void saveBuyTypeInfo(int typeOrderId)
        {
            buyTypeOrderId_ = typeOrderId;
        }

        /// <summary>
        /// Requires sellingTypeList_ to be set; a type listed twice overwrites its own entry.
        /// </summary>
        private void createSellingCharaList()
        {
            sellingCharaList_ = new Dictionary<CardTypeName.Table, SellingCardChara[]>();
            foreach(var passType in sellingTypeList_) {
                sellingCharaList_[passType] = MAIContext.Instance.SellingCardContext.getSellingCardCharaList(
                        passType);
            }
        }
        /// <summary>
        /// Assigns the shared MAIStatic.SellPassType array by reference.
        /// </summary>
        private void createSellingType()
        {
            sellingTypeList_ = MAIStatic.SellPassType;
        }

        /// <summary>
        /// Fills the front type slots in list order up to the slot count, hides the rest and the
        /// whole back row, and requests masks for the holo types shown. It then selects the current
        /// type again.
        /// </summary>
        private void setupSellingType()
        {
            int version = 101;
            if (sellingTypeList_ == null) {
                createSellingType();
            }

            #region Cards
            int i = 0;
            foreach (var type in sellingTypeList_) {
                int maxDispCardNum = typeListRef_[0].Length;
                if(maxDispCardNum <= i) {
                    break;
                }

                var temp = typeListRef_[0][i];
                temp.setup(version, type, i, onClickCard, onDoubleClickCard, null);

                i++;
            }

            // Types beyond the slot count are not shown, and unused front slots are hidden.
            for(; i < typeListRef_[0].Length; i++) { typeListRef_[0][i].disableAll(); }
            for(i=0; i < typeListRef_[1].Length; i++) { typeListRef_[1][i].disableAll(); }
            #endregion

            {
                // A fresh array drops masks from any earlier setup; renders come back by order
                // index through onFinishHoloRenderSForType.
                textureHoloMaskSListForType_ = new Texture2D[sellingTypeList_.Length];

                int maxRenderNum = typeListRef_[0].Length;
                int orderIndex = 0;
                foreach (var type in sellingTypeList_) {
                    if(orderIndex >= maxRenderNum) {
                        break;
                    }
                    if(MAIStudioHelper.isHolo(type) ) {
                        maiHoloMaskRenderS_.renderHoloReq(version, type, orderIndex, onFinishHoloRenderSForType);
                    }
                    orderIndex++;
                }
            }

            // initSelectType forces a refresh even when the cursor is unchanged.
            initSelectType(selectTypeOrderId_);
        }

        /// <summary>
        /// Rebuilds the shown character page around the cursor. The cursor is kept only when
        /// returning to the same type and still in range; otherwise it becomes 0.
        /// </summary>
        private void setupSellingChara()
        {
            if(sellingCharaList_ == null) {
                createSellingCharaList();
            }

            int newSelectOrderId = 0;

            if (selectPreTypeOrderId_ == selectTypeOrderId_ &&
                0 <= selectCharaOrderId_ && selectCharaOrderId_ < CharaNum) {
                newSelectOrderId = selectCharaOrderId_;
            }
            selectCharaOrderId_ = newSelectOrderId;

            // Finds the page that holds the cursor: cursor 7 with 6 slots per page gives 7/6+1 =
            // page 2 and an offset of 6, so slots 0 to 5 get characters 6 to 11.
            dispCharaPage_ = selectCharaOrderId_ / PageCharaCardNum + 1; // 1～
            int offsetPage = (SelectCharaPage-1) * PageCharaCardNum;

            #region Card
            int i = 0;
            int dispIndex = 0;
            foreach (var chara in getCharaListAt(SelectPassType)) {
                if (dispIndex < offsetPage) {
                    dispIndex++;
                    continue;
                }
                if (i >= charaListRef_[0].Length) {
                    break;
                }

                // Passes dispIndex, the order id across the whole list, rather than the slot index
                // i.
                charaListRef_[0][i].setupNewSprite(chara.CharaId, SelectPassType, dispIndex,
                    onClickChara, null, onHoldChara);

                charaListRef_[0][i].setHoloPreview(false);
                charaListRef_[0][i].setNewMark(chara.IsNew);
                charaListRef_[0][i].setCharaName(true);

                dispIndex++;
                i++;
            }

            for (; i < charaListRef_[0].Length; i++) { charaListRef_[0][i].disableAll(); }
            for (i = 0; i < charaListRef_[1].Length; i++) { charaListRef_[1][i].disableAll(); }
            #endregion

            // A rebuilt list drops the cached preview mask, since its key is only an order id.
            textureHoloMaskForPreview_ = default(KeyValuePair<int, Texture2D>);

            initSelectCardForChara(newSelectOrderId);
        }

        void setupTypePageIcon()
        {
            setupPageIconForceZero();
        }
        void setupCharaPageIcon()
        {
            setupPageIcon_sub(MaxCharaPageNum);
        }
        /// <summary>
        /// Lays out maxPage dots centered on the parent by cloning the right template, after
        /// destroying any old dots.
        /// </summary>
        void setupPageIcon_sub(int maxPage)
        {
            

            Transform rectRight = goPageIconRight_.GetComponent<Transform>();
            Transform rectLeft = goPageIconLeft_.GetComponent<Transform>();

            iconXStep_ = rectRight.localPosition.x - rectLeft.localPosition.x;

            goPageIconRight_.SetActive(true);
            GameObject dummyOne = Instantiate(goPageIconRight_, transPageIcon_);
            {
                float posX = rectLeft.localPosition.x + iconXStep_;
                Vector3 pos = dummyOne.transform.localPosition;
                pos.Set(posX, dummyOne.transform.localPosition.y, dummyOne.transform.localPosition.z);
            }

            dispColor_ = goPageIconLeft_.GetComponentInChildren<Image>().color;
            hideColor_ = goPageIconRight_.GetComponentInChildren<Image>().color;

            if (icons_ != null) {
                for (int i = 0; i < icons_.Length; ++i) {
                    Destroy(icons_[i].gameObject);
                }
            }
            icons_ = new Image[maxPage];

            // Centers the dots: with a spacing of 40, three pages start at -40 and give -40, 0 and
            // 40; four pages start at -80 + 20 = -60 and give -60, -20, 20 and 60.
            float defPosX = -iconXStep_ * (maxPage >> 1);
            if ((maxPage & 1) == 0) {
                defPosX += iconXStep_ * 0.5f;
            }
            for (int i = 0; i < maxPage; ++i) {
                if (null == icons_[i]) {

                    icons_[i] = Utility.Instantiate(dummyOne, transPageIcon_).GetComponent<Image>();
                }
                else {
                    icons_[i].gameObject.SetActive(true);
                }
                icons_[i].transform.localPosition = new Vector3(defPosX, dummyOne.transform.localPosition.y, 0f);
                defPosX += iconXStep_;
            }
            // The templates and the clone served only as sources, so they are hidden and the clone
            // is destroyed.
            goPageIconRight_.SetActive(false);
            goPageIconLeft_.SetActive(false);
            dummyOne.SetActive(false);
            Destroy(dummyOne);
        }
        /// <summary>
        /// The type screen has no pages, so all dots are removed and both templates hidden.
        /// </summary>
        void setupPageIconForceZero()
        {
            if (icons_ != null) {
                for (int i = 0; i < icons_.Length; ++i) {
                    Destroy(icons_[i].gameObject);
                }
            }
            icons_ = new Image[0];

            goPageIconRight_.SetActive(false);
            goPageIconLeft_.SetActive(false);
        }

        enum PrintBtnPtnDef
        {
            DoSelectChara, DoPrint
        }
        /// <summary>
        /// Maps the button role to an image pattern index on the button's MU3UIImageChanger; any
        /// other value leaves pattern 0.
        /// </summary>
        void setPrintBtnPttern(PrintBtnPtnDef reqBtnPtn)
        {
            int btnPttern = 0;
            switch (reqBtnPtn) {
                case PrintBtnPtnDef.DoPrint:
                    btnPttern = 2;
                    break;
                case PrintBtnPtnDef.DoSelectChara:
                    btnPttern = 6;
                    break;
                default:
                    break;
            }
            btnBuyCardPtn_.patternNumber = btnPttern;
        }

        /// <summary>
        /// Refreshes the top card for the current type. It copies the matching list slot if one
        /// shows it, otherwise builds a new sprite, then applies the cached holo mask or requests
        /// one.
        /// </summary>
        void updateSelectType()
        {
            int version = 101;
            
            UI_CMA_CardData_00.updateCardEffIcon(SelectPassType, ptnTopMapBonusIcon_, goTopMasterRelease_, goTopRatingMusic_);
            // カードは事前に作ってたCardSにセットするだけ
            MAIUICardS selCard = null;
            bool isFindSelCardInfo = false;
            for (int n = 0; n < 2; n++) {
                if (isFindSelCardInfo) {
                    break;
                }
                for (int i = 0; i < typeListRef_[n].Length; ++i) {
                    if (typeListRef_[n][i].CardSRef.OrderId == selectTypeOrderId_) {
                        selCard = typeListRef_[n][i].CardSRef;
                        isFindSelCardInfo = true;
                        break;
                    }
                }
            }
            if (selCard == null) {
                topCardRef_.setupNewSprite(SelectPassType, version);
            }
            else {
                topCardRef_.setupRefCopy(selCard);
            }

            if(MAIStudioHelper.isHolo( SelectPassType)) {
                // Relies on setupSellingType having sized this array to the type count. The
                // callback used here sets only the top card and stores nothing in the cache.
                if (textureHoloMaskSListForType_[selectTypeOrderId_] == null) {
                    maiHoloMaskRenderS_.renderHoloReq(version, SelectPassType, selectTypeOrderId_, onFinishHoloRenderForSelectCardS);
                }
                else {
                    topCardRef_.setHoloMask(textureHoloMaskSListForType_[selectTypeOrderId_]);
                }
            }
        }
        /// <summary>
        /// Refreshes the top card for the current character the same way, matching slots in both
        /// rows by order id.
        /// </summary>
        void updateSelectChara()
        {
            UI_CMA_CardData_00.updateCardEffIcon(SelectPassType, ptnTopMapBonusIcon_, goTopMasterRelease_, goTopRatingMusic_);

            MAIUICardS selCard = null;
            bool isFindSelCardInfo = false;
            for (int n = 0; n < 2; n++) {
                if (isFindSelCardInfo) {
                    break;
                }
                for (int i = 0; i < charaListRef_[n].Length; ++i) {
                    if (charaListRef_[n][i].OrderId == selectCharaOrderId_) {
                        selCard = charaListRef_[n][i];
                        isFindSelCardInfo = true;
                        break;
                    }
                }
            }
            if (selCard == null) {
                topCardRef_.setupNewSprite(SelectPassType, getCurCharaId());
            }
            else {
                topCardRef_.setupRefCopy(selCard);
            }

            if (MAIStudioHelper.isHolo( SelectPassType)) {
                // Looks up by order id and current type; a miss yields a default entry whose null
                // texture triggers a render.
                var info = textureHoloMaskSListForChara_.Find((a)=>a.orderId_ ==selectCharaOrderId_ && a.type_ == SelectPassType);
                if (info.texture2D_ == null) {
                    maiHoloMaskRenderS_.renderHoloReq(getCurCharaId(), SelectPassType, selectCharaOrderId_, onFinishHoloRenderForSelectCardSForChara);
                }
                else {
                    topCardRef_.setHoloMask(info.texture2D_);
                }
            }
        }
        /// <summary>
        /// Stores the type mask and applies it to every slot, front or back, whose card has that
        /// order id.
        /// </summary>
        void onFinishHoloRenderSForType(Texture2D texture, int orderIndex)
        {
            textureHoloMaskSListForType_[orderIndex] = texture;
            for (int n = 0; n < 2; n++) {
                for(int i=0; i < typeListRef_[n].Length; ++i) {
                    if(typeListRef_[n][i].CardSRef.OrderId == orderIndex) {
                        typeListRef_[n][i].setHoloMask(texture);
                    }
                }
            }
        }
        void onFinishHoloRenderForSelectCardS(Texture2D texture, int orderIndex)
        {
            topCardRef_.setHoloMask(texture);
        }
        /// <summary>
        /// Applies the mask to the top card, then caches it unless a non-null entry for this order
        /// id and type already exists. The front entry is removed only when the count exceeds
        /// MaxQueueNum, so the list tops out at 21: at 21 entries one is removed and one added.
        /// </summary>
        void onFinishHoloRenderForSelectCardSForChara(Texture2D texture, int orderIndex)
        {
            topCardRef_.setHoloMask(texture);

            bool exist = false;
            var info = textureHoloMaskSListForChara_.Find((t) => t.orderId_ == orderIndex && t.type_ == SelectPassType);
            if (info.texture2D_ == null) {
                exist = true;
            }

            if (exist) {
                var newQueueItem = new HoloTextureInfo(orderIndex, SelectPassType, texture);
                if (textureHoloMaskSListForChara_.Count > HoloTextureInfo.MaxQueueNum) {
                    textureHoloMaskSListForChara_.RemoveAt(0);
                }
                textureHoloMaskSListForChara_.Add(newQueueItem);
            }
        }
        /// <summary>
        /// Applies the mask if the preview is still open and keeps it as the single preview cache,
        /// so reopening the same card skips the render.
        /// </summary>
        void onFinishHoloRenderForPreview(Texture2D texture, int orderIndex)
        {
            if (previewDialog_!=null) {
                previewDialog_.setHoloMask(texture);
            }

            var keyValue = new KeyValuePair<int, Texture2D>(orderIndex, texture);
            textureHoloMaskForPreview_ = keyValue;// 取っておいて、利用
        }

        /// <summary>
        /// Updates the selection state in the front and back rows together, which assumes both rows
        /// have the same length.
        /// </summary>
        void updateCardListAnimForType(int orderID)
        {
            for (int i = 0; i < typeListRef_[0].Length; ++i) {
                typeListRef_[0][i].updateSelectState(orderID);
                typeListRef_[1][i].updateSelectState(orderID);
            }
        }
        void updateCardListAnimForChara(int orderID)
        {
            for (int i = 0; i < charaListRef_[0].Length; ++i) {
                charaListRef_[0][i].updateSelectState(orderID);
                charaListRef_[1][i].updateSelectState(orderID);
            }
        }

        void updatePageForType()
        {
            updatePageForceZero();
            updatePageArrowForce();
        }
        void updatePageForChara()
        {
            updatePage_sub(MaxCharaPageNum, SelectCharaPage);
            updatePageArrow(SelectCharaPage, MaxCharaPageNum);
        }
        /// <summary>
        /// Colours the current page dot with the left template's colour and the rest with the right
        /// template's colour, then writes text such as "2 / 3".
        /// </summary>
        void updatePage_sub(int maxPage, int selectPage)
        {
            int selectIndex = SelectCharaPage -1;

            for (int i = 0; i < maxPage; ++i) {
                icons_[i].color = (selectIndex == i) ? dispColor_ : hideColor_;
            }

            if (textPage_ != null) {
                textPage_.text = string.Format("{0} / {1}", selectPage, maxPage);
            }
        }
        /// <summary>
        /// Destroys the dot objects and clears the page text for the type screen.
        /// </summary>
        void updatePageForceZero()
        {
            if (icons_ != null) {
                for (int i = 0; i < icons_.Length; ++i) {
                    Destroy(icons_[i].gameObject);
                }
            }
            if (textPage_ != null) {
                textPage_.text = string.Empty;
            }
        }


        void updatePageArrow(int selectPageNum, int maxPageNum)
        {
            updatePageArrow_Sub(selectPageNum, maxPageNum, false);
        }
        void updatePageArrowForce()
        {
            updatePageArrow_Sub(0, 0, true);
        }
        /// <summary>
        /// forceDisable hides both arrows at once. Otherwise the left arrow shows only past page 1
        /// and the right arrow only before the last page: on page 1 of 3 the left is hidden and the
        /// right shown, and on page 3 of 3 the reverse.
        /// </summary>
        void updatePageArrow_Sub(int selectPageNum, int maxPageNum, bool forceDisable)
        {
            if (forceDisable) {
                animLRArrowRef_[(int)ArrowDirection.Left].gameObject.SetActive(false);
                animLRArrowRef_[(int)ArrowDirection.Right].gameObject.SetActive(false);
                return;
            }

            if (1 < selectPageNum) {
                animLRArrowRef_[(int)ArrowDirection.Left].gameObject.SetActive(true);
                
                setArrowAnim(ArrowDirection.Left, MAIStatic.AnimID_In);
            }
            else {
                setArrowAnim(ArrowDirection.Left, MAIStatic.AnimID_Out);
                animLRArrowRef_[(int)ArrowDirection.Left].gameObject.SetActive(false);
            }

            if (selectPageNum < maxPageNum) {
                animLRArrowRef_[(int)ArrowDirection.Right].gameObject.SetActive(true);
                
                setArrowAnim(ArrowDirection.Right, MAIStatic.AnimID_In);
            }
            else {
                setArrowAnim(ArrowDirection.Right, MAIStatic.AnimID_Out);
                animLRArrowRef_[(int)ArrowDirection.Right].gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// Fires only on an active arrow, so an Out trigger plays on an arrow that was visible and
        /// is skipped for one already hidden; the caller deactivates the arrow right after.
        /// </summary>
        private void setArrowAnim(ArrowDirection arrowDir, int animId)
        {
            if (animLRArrowRef_[(int)arrowDir].gameObject.activeSelf) {
                animLRArrowRef_[(int)arrowDir].SetTrigger(animId);
            }
        }

        /// <summary>
        /// Showing the button always enables it as well; hiding it leaves the enabled flag
        /// unchanged.
        /// </summary>
        public void setActiveBtnBuyCard(bool active)
        {
            if (btnBuyCardRef_!=null) {
                btnBuyCardRef_.gameObject.SetActive(active);
                if (active) {   // 見えてるならいつでも押す
                    setEnableBtnBuyCard(true);
                }
            }
        }
        public void setEnableBtnBuyCard(bool enable)
        {
            if (btnBuyCardRef_!=null) {
                btnBuyCardRef_.Enable = enable;
            }
        }

        /// <summary>
        /// Returns the mask cached for the bought character under the current type, or null when
        /// the list is missing or that mask was never rendered.
        /// </summary>
        public Texture2D getBuyCardCharaMaskSTexture()
        {
            if(textureHoloMaskSListForChara_ == null) {
                return null;
            }
            var val = textureHoloMaskSListForChara_.Find((a) => a.orderId_ == buyCharaOrderId_ && a.type_ == SelectPassType);
            return val.texture2D_;
        }


        void Update()
        {
            mode_.update();
        }

        /// <summary>
        /// Applies the scene's current event according to the state. In type select only touches
        /// change the type; in character select, touches move the cursor, holds open a preview and
        /// scroll events turn pages. The sub parameter is an order id, or an ArrowDirection value
        /// for scrolls, and every other state ignores events.
        /// </summary>
        public void execEvent()
        {
            switch ((State)mode_.get()) {
                case State.ProcSelectType: {
                        var cur = playEventMng_.getCurEvent();
                        switch (cur) {
                            case Scene_MAIHome.Event.TouchCard:
                                changeSelectTypeByOrder(playEventMng_.getCurEventSubParam());
                                break;
                        }
                    }
                    break;
                case State.ProcSelectChara: {
                        var cur = playEventMng_.getCurEvent();
                        switch (cur) {
                            case Scene_MAIHome.Event.TouchCard:
                                changeSelectCardByOrderForChara(playEventMng_.getCurEventSubParam());
                                break;
                            case Scene_MAIHome.Event.HoldCard:
                                openPreview(playEventMng_.getCurEventSubParam());
                                break;
                            case Scene_MAIHome.Event.ScrollSellingList:
                                scrollCharaPage((ArrowDirection)playEventMng_.getCurEventSubParam());
                                break;
                        }
                    }
                    break;
                case State.Idle:
                case State.In:
                case State.OutToSelectChara:
                case State.InToSelectChara:
                case State.OutToSelectType:
                case State.InToSelectType:
                case State.InfoNoPrintableChara:
                case State.ScrollCharaList:
                case State.AskBuyCard:
                case State.WaitAfterBuyCard:
                case State.Out:

                default:
                    break;
            }
        }

        /// <summary>
        /// Clicks only post events; execEvent applies them later.
        /// </summary>
        void onClickCard(int orderId)
        {
            playEventMng_.eventReq(Scene_MAIHome.Event.TouchCard, orderId);
        }

        void onClickChara(int orderId)
        {
            playEventMng_.eventReq(Scene_MAIHome.Event.TouchCard, orderId);
        }

        /// <summary>
        /// Falls back to 0 for an invalid order id, and sets the cursor to -1 first so that
        /// updateSelectTypeByOrder does not return early for an unchanged id.
        /// </summary>
        void initSelectType(int newSelectOrderId)
        {
            int willSelectOrderId = 0;
            if(0<= newSelectOrderId && newSelectOrderId < TypeNum) {
                willSelectOrderId = newSelectOrderId;
            }
            selectTypeOrderId_ = -1;
            updateSelectTypeByOrder(willSelectOrderId, false);
        }

        /// <summary>
        /// Keeps the requested order id only when returning to the same type and the id is in
        /// range; otherwise uses 0.
        /// </summary>
        void initSelectCardForChara(int newSelectOrderId)
        {
            int willSelectOrderId = 0;
            if( selectPreTypeOrderId_ == selectTypeOrderId_ &&
                0 <= newSelectOrderId && newSelectOrderId < CharaNum) {
                willSelectOrderId = newSelectOrderId;
            }
            selectCharaOrderId_ = -1;
            updateSelectCardByOrderForChara(willSelectOrderId, false);
        }

        void changeSelectTypeByOrder(int orderId)
        {
            updateSelectTypeByOrder(orderId, true);
        }
        void changeSelectCardByOrderForChara(int orderId)
        {
            updateSelectCardByOrderForChara(orderId, true);
        }

        /// <summary>
        /// Ignores the current id and any id outside 0 to TypeNum-1. With useSetAnim, as for
        /// touches, it plays the select sound and clears pending In0 and In triggers before setting
        /// In0, so only one In0 is pending.
        /// </summary>
        void updateSelectTypeByOrder(int orderId, bool useSetAnim)
        {
            if (selectTypeOrderId_ == orderId) {
                return;
            }
            
            if (orderId < 0 || TypeNum<=orderId) {
                return;
            }
            selectTypeOrderId_ = orderId;

            if (useSetAnim) {
                MAIContext.playSE(SE.Select);
                {
                    animPassPrintDialog_.ResetTrigger(MAIStatic.AnimID_In0);
                    animPassPrintDialog_.ResetTrigger(MAIStatic.AnimID_In);

                    animPassPrintDialog_.SetTrigger(MAIStatic.AnimID_In0);
                }
            }

            updateCardListAnimForType(orderId);
            updateSelectType();
        }

        /// <summary>
        /// Works like the type version, but also returns when the type has no characters.
        /// </summary>
        void updateSelectCardByOrderForChara(int orderId, bool useSetAnim)
        {
            if (selectCharaOrderId_ == orderId) {
                return;
            }

            if(CharaNum == 0) {
                return;
            }

            if (orderId < 0 || CharaNum<=orderId) {
                return;
            }

            selectCharaOrderId_ = orderId;

            if (useSetAnim) {
                MAIContext.playSE(SE.Select);
                {
                    animPassPrintDialog_.ResetTrigger(MAIStatic.AnimID_In0);
                    animPassPrintDialog_.ResetTrigger(MAIStatic.AnimID_In);

                    animPassPrintDialog_.SetTrigger(MAIStatic.AnimID_In0);
                }
            }


            updateCardListAnimForChara(orderId);
            updateSelectChara();
        }

        void onClickLeftArrow()
        {
            onClickArrow(0);
        }
        void onClickRightArrow()
        {
            onClickArrow(1);
        }
        /// <summary>
        /// dir is 0 for left and 1 for right, the ArrowDirection values that execEvent casts back.
        /// </summary>
        void onClickArrow(int dir)
        {
            animLRArrowRef_[dir].SetTrigger(MAIStatic.AnimID_In0);

            playEventMng_.eventReq(Scene_MAIHome.Event.ScrollSellingList, dir);
        }

        /// <summary>
        /// A positive horizontal distance asks for the left page, and zero or negative asks for the
        /// right; vertical swipes are ignored.
        /// </summary>
        void onSwipe(Swipe.Axis axis, float distance)
        {
            if (axis != Swipe.Axis.Horizontal) {
                return;
            }
            if (0<distance) {
                playEventMng_.eventReq(Scene_MAIHome.Event.ScrollSellingList, 0);   // 左矢印
            }
            else {
                playEventMng_.eventReq(Scene_MAIHome.Event.ScrollSellingList, 1);   // 右矢印
            }
        }

        /// <summary>
        /// Clamps the target page to 1 to MaxCharaPageNum; at an edge nothing happens, otherwise
        /// the sound plays and ScrollCharaList does the move. dispCharaPage_ itself changes only in
        /// ScrollCharaList_Init.
        /// </summary>
        void scrollCharaPage(ArrowDirection direction)
        {
            int currentPage = SelectCharaPage;
            int toPage = SelectCharaPage;
            if (direction == ArrowDirection.Left) {
                toPage--;
            }
            else if (direction == ArrowDirection.Right) {
                toPage++;
            }
            toPage = Utility.clamp(toPage, 1, MaxCharaPageNum);

            if (currentPage == toPage) {
                return;     // 既に端にいたら何もしない
            }

            MAIContext.playSE(SE.Swipe);
            scrollDirection_ = direction;
            mode_.set(State.ScrollCharaList);
        }

        /// <summary>
        /// In type select the button posts PushSelectChara with the type cursor as sub parameter.
        /// </summary>
        void onClickCharaSelect(MU3UIButton button)
        {
            playEventMng_.eventReq(Scene_MAIHome.Event.PushSelectChara, selectTypeOrderId_);
        }

        /// <summary>
        /// In character select the button posts PushBuyCard with the character cursor as sub
        /// parameter.
        /// </summary>
        void onClickBuyCard(MU3UIButton button)
        {
            playEventMng_.eventReq(Scene_MAIHome.Event.PushBuyCard, selectCharaOrderId_);
        }

        void onDoubleClickCard(int orderId) 
        {
            playEventMng_.eventReq(Scene_MAIHome.Event.DoubleClickCard, orderId);
        }

        void onHoldChara(int orderId)
        {
            playEventMng_.eventReq(Scene_MAIHome.Event.HoldCard, orderId);
        }
                
        /// <summary>
        /// Moves the cursor to the character being bought without sound or animation, stores it as
        /// the buy choice and enters AskBuyCard, where canProc stays true and toSelectChara returns
        /// to ProcSelectChara.
        /// </summary>
        public void beginAskBuyCard(int buyCharaOrderId)
        {
            updateSelectCardByOrderForChara(buyCharaOrderId, false);
            saveBuyCharaInfo(buyCharaOrderId);
            mode_.set(State.AskBuyCard);
        }

        /// <summary>
        /// Screen states; the methods named after each one, such as In_Init and In_Proc, hold its
        /// steps.
        /// </summary>
        private enum State
        {
            Idle,
            In,

            OutToSelectChara, InToSelectChara,
            OutToSelectType, InToSelectType,

            ProcSelectType, ProcSelectChara,
            InfoNoPrintableChara,

            DispCardPreview,

            ScrollCharaList,

            AskBuyCard,
            WaitAfterBuyCard,

            Out,
        }

        /// <summary>
        /// First entry: builds the type list, clears page dots and arrows, plays In and shows the
        /// type base.
        /// </summary>
        private void In_Init()
        {
            setupSellingType();
            setupTypePageIcon();
            updatePageForType();

            animPassPrintDialog_.SetTrigger(MAIStatic.AnimID_In);


            selectCharaBase_.SetActive(false);
            selectTypeBase_.SetActive(true);
        }

        /// <summary>
        /// Moves on to ProcSelectType on its first Proc call.
        /// </summary>
        private void In_Proc()
        {
            mode_.set(State.ProcSelectType);
        }
        
        /// <summary>
        /// Turns on the header's DispGameOver while the player can pick, clears the type choice and
        /// enables the button and arrows; Term turns them off again.
        /// </summary>
        private void ProcSelectType_Init()
        {
            MAIContext.Instance.UIHeader.DispGameOver = true;

            resetBuyTypeInfo();
            setActiveBtnBuyCard(true);
            updatePageArrowInteractable(true);
        }
        private void ProcSelectType_Proc() { }
        private void ProcSelectType_Term()
        {
            MAIContext.Instance.UIHeader.DispGameOver = false;

            setEnableBtnBuyCard(false);
            updatePageArrowInteractable(false);
        }

        /// <summary>
        /// Sets interactable on each arrow's Button without changing its visibility.
        /// </summary>
        private void updatePageArrowInteractable(bool isInteractable)
        {
            for (int i = 0; i < animLRArrowRef_.Length; ++i) {
                var button = animLRArrowRef_[i].gameObject.GetComponentInChildren<UnityEngine.UI.Button>();
                if(button != null) {
                    button.interactable = isInteractable;
                }
            }
        }


        private void OutToSelectChara_Init()
        {
            animPassPrintDialog_.SetTrigger(MAIStatic.AnimID_Out1);

        }
        private void OutToSelectChara_Proc() { }

        /// <summary>
        /// Plays the buy button's click effect; btnBuyCardRef_ exists only after Start.
        /// </summary>
        public void PlayClick()
        {
            btnBuyCardRef_.playClick();
        }

        /// <summary>
        /// Enters character select: swaps the base objects, plays In1, builds the page around the
        /// kept cursor, lays out page dots and arrows, and turns the button into the print button.
        /// </summary>
        private void InToSelectChara_Init()
        {
            selectCharaBase_.SetActive(true);
            selectTypeBase_.SetActive(false);
            animPassPrintDialog_.SetTrigger(MAIStatic.AnimID_In1);
            setupSellingChara();
            setupCharaPageIcon();
            updatePageForChara();

            setPrintBtnPttern(PrintBtnPtnDef.DoPrint);
            
            btnBuyCardRef_.OnClick = onClickBuyCard;
        }

        private void InToSelectChara_Proc()
        {
            mode_.set(State.ProcSelectChara);
        }
        
        private void OutToSelectType_Init()
        {
            animPassPrintDialog_.SetTrigger(MAIStatic.AnimID_Out1);
        }
        private void OutToSelectType_Proc() { }

        /// <summary>
        /// Returns to type select. It rebuilds the type list, then records the current type in
        /// selectPreTypeOrderId_, so that picking the same type again keeps the character cursor.
        /// </summary>
        private void InToSelectType_Init()
        {
            selectCharaBase_.SetActive(false);
            selectTypeBase_.SetActive(true);
            setupSellingType();
            selectPreTypeOrderId_ = selectTypeOrderId_;
            setupTypePageIcon();
            updatePageForType();

            animPassPrintDialog_.SetTrigger(MAIStatic.AnimID_In1);

            setPrintBtnPttern(PrintBtnPtnDef.DoSelectChara);

            btnBuyCardRef_.OnClick = onClickCharaSelect;
        }

        private void InToSelectType_Proc()
        {
            mode_.set(State.ProcSelectType);
        }

        /// <summary>
        /// With no character on sale it switches to InfoNoPrintableChara and skips enabling input.
        /// Otherwise the buy choice is cleared, so nothing counts as chosen until beginAskBuyCard.
        /// </summary>
        private void ProcSelectChara_Init()
        {
            if (CharaNum <= 0) {
                // NetSell・Item・PassSellなどで1枚も購入できるカードがない時
                mode_.set(State.InfoNoPrintableChara);
                return;
            }

            MAIContext.Instance.UIHeader.DispGameOver = true;

            setActiveBtnBuyCard(true);
            resetBuyCharaInfo();//最初は、「まだどこも選択していない」状態
            updatePageArrowInteractable(true);
        }
        private void ProcSelectChara_Proc() { }
        private void ProcSelectChara_Term()
        {
            MAIContext.Instance.UIHeader.DispGameOver = false;

            setEnableBtnBuyCard(false);
            updatePageArrowInteractable(false);
        }

        /// <summary>
        /// Opens the notice dialog on the dialog layer with a timer id. Its button posts
        /// PushGoBackToType, and Term closes the dialog.
        /// </summary>
        private void InfoNoPrintableChara_Init()
        {
            dialog_ = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);
            dialog_.initializeInfoNoPrintableChara(onClickInfoEmptySellingChara,
                (int)TimerIDEnum.getValue(TimerID.InfoNoPrintableChara), 3);
        }
        private void InfoNoPrintableChara_Proc() { }
        private void InfoNoPrintableChara_Term() 
        {
            endAllDialog();
        }

        void onClickInfoEmptySellingChara(MAIDialog dialog, int result)
        {
            playEventMng_.eventReq(Scene_MAIHome.Event.PushGoBackToType);
        }
        

        /// <summary>
        /// Opens the preview for the held character: closes other dialogs, instances the preview
        /// and uses the cached full mask when it belongs to this order id. Otherwise it starts a
        /// render and passes a null mask, which onFinishHoloRenderForPreview later fills in.
        /// </summary>
        private void DispCardPreview_Init()
        {
            int charaId = getCharaIdAt(SelectPassType, previewCharaOrderId_);
            int cardId = getCardIdAt(SelectPassType, previewCharaOrderId_);

            endAllDialog();

            CommonContext commonContext = CommonContext.Instance;
            Canvas canvas_dialog = commonContext.ContextUI.getCanvas( CommonStatic.CanvasLayer.Dialog);

            previewDialog_ = Utility.Instantiate(
                prefabCardPreview_, canvas_dialog.transform)
                .GetComponent<MAIUICardPreview>();

            Texture2D maskTexture = null;
            if (MAIStudioHelper.isHolo(SelectPassType)){
                if (textureHoloMaskForPreview_.Key != previewCharaOrderId_ || textureHoloMaskForPreview_.Value == null) {
                    var dispInfo = new UI_CMA_CardData_00.DispInfo();
                    dispInfo.setupWithCharaId(cardId, charaId, MAIContext.Instance.User.Data);
                    maiHoloMaskRender_.startHoloRender(dispInfo, previewCharaOrderId_, onFinishHoloRenderForPreview);
                }
                else {
                    maskTexture = textureHoloMaskForPreview_.Value;
                }
            }
            previewDialog_.initializeCard(cardId, charaId, maskTexture,
                closePreviewDialog);
        }
        private void DispCardPreview_Proc() { }
        /// <summary>
        /// Ends the preview if it is still open when the state is left by other means.
        /// </summary>
        private void DispCardPreview_Term() 
        {
            if (previewDialog_!=null) {
                previewDialog_.end(clearCallback:true);
                previewDialog_ = null;
            }
        }

        void openPreview(int previewCharaOrderId)
        {
            previewCharaOrderId_ = previewCharaOrderId;
            mode_.set(State.DispCardPreview);
        }

        /// <summary>
        /// Close callback of the preview: ends the dialog and returns to ProcSelectChara.
        /// </summary>
        void closePreviewDialog()
        {
            if (previewDialog_!=null) {
                previewDialog_.end(clearCallback:true);
                previewDialog_ = null;
            }
            mode_.set(State.ProcSelectChara);
        }

        /// <summary>
        /// Turns the page. The back parent and slots become index 0, are filled with the new page
        /// and placed one page width off on the side matching the direction, while the old page
        /// stays at the center.
        /// </summary>
        private void ScrollCharaList_Init()
        {
            if (scrollDirection_ == ArrowDirection.Left) {
                dispCharaPage_--;
            }
            else if (scrollDirection_ == ArrowDirection.Right) {
                dispCharaPage_++;
            }


            {   // 反対側を内容を更新してから、見えないようにセットする
                // Swapping the references instead of the objects lets the hidden set be refilled
                // while the old page stays visible.
                Utility.swap(ref transCharaListParent_[0], ref transCharaListParent_[1]);
                for (int n = 0; n < charaListRef_[1].Length; ++n) {
                    Utility.swap(ref charaListRef_[0][n], ref charaListRef_[1][n]);
                }
            }

            #region Card
            // Fills the page the same way as setupSellingChara: page 3 with 6 slots skips order
            // ids 0 to 11 and shows 12 onward. Slots past the list end stay hidden, because this
            // row was disabled when it last left the screen.
            int offsetPage = (SelectCharaPage - 1) * PageCharaCardNum;
            int i = 0;
            int dispIndex = 0;
            foreach (var chara in getCharaListAt(SelectPassType)) {
                if (dispIndex < offsetPage) {
                    dispIndex++;
                    continue;
                }
                if (i >= charaListRef_[0].Length) {
                    break;
                }
                charaListRef_[0][i].setupNewSprite(chara.CharaId, SelectPassType, dispIndex,
                    onClickCard, null, onHoldChara);

                charaListRef_[0][i].setHoloPreview(false);
                charaListRef_[0][i].setNewMark(chara.IsNew);
                charaListRef_[0][i].setCharaName(true);

                dispIndex++;
                i++;
            }
            #endregion


            


            if (scrollDirection_ == ArrowDirection.Left) {
                posCardListNext_ = new Vector3(CardList_Position_Left_X,
                    transCharaListParent_[0].transform.localPosition.y,
                    transCharaListParent_[0].transform.localPosition.z);
            }
            else {
                posCardListNext_ = new Vector3(CardList_Position_Right_X,
                    transCharaListParent_[0].transform.localPosition.y,
                    transCharaListParent_[0].transform.localPosition.z);
            }
            posCardListPrev_ = new Vector3(CardList_Position_Center_X,
                    transCharaListParent_[0].transform.localPosition.y,
                    transCharaListParent_[0].transform.localPosition.z);

            transCharaListParent_[0].transform.localPosition = posCardListNext_;
            transCharaListParent_[1].transform.localPosition = posCardListPrev_;
            scrollTime_ = 0f;

            // Refreshes the selection highlights so the new page marks the cursor if the cursor
            // lies on it.
            updateCardListAnimForChara(selectCharaOrderId_);
        }

        /// <summary>
        /// Each frame until TransitionTime, the old page follows the curve from 0 to +1060 when
        /// going left, or to -1060 when going right. The new page trails one width behind, so it
        /// moves from -1060 to 0. Afterwards both snap to their final spots, the old row is
        /// disabled, the page display updates and control returns to ProcSelectChara.
        /// </summary>
        private void ScrollCharaList_Proc()
        {
            if (scrollTime_ < TransitionTime) {
                scrollTime_ += Time.deltaTime;

                if (scrollDirection_ == ArrowDirection.Left) {
                    posCardListPrev_.x = animCurveToRight_.Evaluate(scrollTime_);///スクロール時にフレーム飛ばしする& 古いUnityにより 60FPS 固定
                    posCardListNext_.x = posCardListPrev_.x + CardList_Position_Left_X;
                }
                else {
                    posCardListPrev_.x = animCurveToLeft_.Evaluate(scrollTime_);///スクロール時にフレーム飛ばしする& 古いUnityにより 60FPS 固定
                    posCardListNext_.x = posCardListPrev_.x + CardList_Position_Right_X;
                }

                transCharaListParent_[0].transform.localPosition = posCardListNext_;
                transCharaListParent_[1].transform.localPosition = posCardListPrev_;
                return;
            }

            // 終了
            // fin
            transCharaListParent_[0].transform.localPosition = new Vector3(CardList_Position_Center_X,
                transCharaListParent_[0].transform.localPosition.y,
                transCharaListParent_[0].transform.localPosition.z);
            if (scrollDirection_ == ArrowDirection.Left) {
                transCharaListParent_[1].transform.localPosition = new Vector3(CardList_Position_Right_X,
                    transCharaListParent_[0].transform.localPosition.y,
                    transCharaListParent_[0].transform.localPosition.z);
            }
            else {
                transCharaListParent_[1].transform.localPosition = new Vector3(CardList_Position_Left_X,
                    transCharaListParent_[0].transform.localPosition.y,
                    transCharaListParent_[0].transform.localPosition.z);
            }
            for(int i=0; i < charaListRef_[1].Length; ++i) {
                charaListRef_[1][i].disableAll();
            }

            updatePageForChara();

            mode_.set(State.ProcSelectChara);
        }

        /// <summary>
        /// Hides both arrows and parks the screen in WaitAfterBuyCard, which has no steps of its
        /// own.
        /// </summary>
        public void toWaitAfterBuyCard()
        {
            updatePageArrowForce();
            mode_.set(State.WaitAfterBuyCard);
        }
        private void WaitAfterBuyCard_Init() { }
        private void WaitAfterBuyCard_Proc() { }

        /// <summary>
        /// Plays Out and closes any open dialog.
        /// </summary>
        private void Out_Init()
        {
            animPassPrintDialog_.SetTrigger(MAIStatic.AnimID_Out);
            endAllDialog();
        }
        private void Out_Proc() { }

        private void NetworkError_Proc()
        {
        }

        /// <summary>
        /// The values double as indexes into animLRArrowRef_ and as the scroll event's sub
        /// parameter.
        /// </summary>
        private enum ArrowDirection
        {
            Left=0,
            Right=1,
            Max,
        }
    }
}
