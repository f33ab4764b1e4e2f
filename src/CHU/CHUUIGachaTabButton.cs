/*
 * Runs a horizontally paging strip of gacha tabs: three visible tab slots, two hidden clone slots
 * one step beyond each edge, and left/right arrows that page one gacha at a time. Awake measures
 * the slot spacing, builds the clones and the tab and arrow buttons in init, then refreshes
 * labels, highlight and arrows. The same three refreshes run after selection changes, boost
 * switching and paging. Shared state is gachaList_, visibleTabLeftIndex_ (the list index shown in
 * the Left slot) and selectedGachaID_. An arrow click changes the index first and switches mode_
 * to MoveTab; the MoveTab_ methods slide all five slots one step, then snap them back and rebuild
 * from the new index.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using CardMaker.Common;

namespace CardMaker.CHU
{
    /// <summary>
    /// Awake reads the inspector transforms straight away, so every slot and arrow anchor must be
    /// assigned before the component wakes.
    /// </summary>
    public class CHUUIGachaTabButton : MonoBehaviour
    {
        /// <summary>
        /// Instantiated once under each of the five slots; updateTabButton_Sub looks up its
        /// children named NUL_Btn and Batch by name, and TXT_Title under NUL_Btn.
        /// </summary>
        [SerializeField] private GameObject prefabButtonTab_;
        /// <summary>
        /// Instantiated under each arrow anchor; updateTabButtonArrow sets patternNumber 0 to 3 on
        /// an MU3UIImageChanger in its children.
        /// </summary>
        [SerializeField] private GameObject prefabButtonArrow_;
        /// <summary>
        /// The Left-to-Center x distance becomes buttonOffset_, the step used by every slide. Left
        /// and Right are also the templates for the hidden clones.
        /// </summary>
        [SerializeField] private Transform transButtonTabLeft_;
        [SerializeField] private Transform transButtonTabCenter_;
        [SerializeField] private Transform transButtonTabRight_;
        [SerializeField] private Transform transButtonTabArrowLeft_;
        [SerializeField] private Transform transButtonTabArrowRight_;
        /// <summary>
        /// The two hidden clones are parented here rather than next to the original slots.
        /// </summary>
        [SerializeField] private Transform transButtonTabButtonParent;

        // 定数
        private const int VisibleTabButtonNum = 3;               // 表示タブボタンの数
        /// <summary>
        /// Slide length in seconds, accumulated from Time.deltaTime. It sets both the easing
        /// curve's end time and the end check in MoveTab_Proc.
        /// </summary>
        private const float TimeTabButtonTransition = 0.1f;      // アニメーション時間
        /// <summary>
        /// Child object names searched recursively inside each tab button.
        /// </summary>
        private const string TabText = "TXT_Title";              // タイトルテキスト
        private const string TabWhole = "NUL_Btn";               // ボタン全体
        private const string TabBatch = "Batch";                 // ラベルのバッチ（借金）

        /// <summary>
        /// Either the context's shared list itself or, in boost mode, a separately built filtered
        /// list. Every index derived from visibleTabLeftIndex_ points into it.
        /// </summary>
        private List<CHUGameGacha> gachaList_;                   // ガチャリスト
        /// <summary>
        /// Five entries in tabButton enum order, from InvLeft to InvRight.
        /// </summary>
        private List<ButtonTabInfo> tabButtons_;                 // タブ群情報
        private Action<MU3UIButton> tabButtonsAction_;           // タブボタン押下アクション
        private MU3UIButton rightArrow_;                         // 右矢印ボタン：右に表示すべきデータが存在していたら有効
        private MU3UIButton leftArrow_;                          // 左矢印ボタン：左に表示すべきデータが存在していたら有効
        private Action<MU3UIButton> arrowButtonAction_;          // 矢印ボタン押下アクション
        /// <summary>
        /// -1 means nothing is selected. updateTabButtonPattern compares it with each slot's id_ to
        /// choose the highlight.
        /// </summary>
        private int selectedGachaID_;                            // 選択中ガチャID
        /// <summary>
        /// Center shows this index + 1 and Right shows + 2. The hidden slots hold - 1 and + 3, so
        /// the gacha that slides in is already in place.
        /// </summary>
        private int visibleTabLeftIndex_;                        // 表示中ガチャリスト左端位置
        /// <summary>
        /// While false, the tab and arrow click handlers return at once: no selection change, no
        /// paging and no callbacks.
        /// </summary>
        public bool IsPlayOnClickAction                          // アクション有効時再生
        {
            get { return isPlayOnClickAction_; }
            set { isPlayOnClickAction_ = value; }
        }
        private bool isPlayOnClickAction_;

        // 移動用
        private float time_;                                     // 移動用タイマー
        /// <summary>
        /// Only x is set, so adding or subtracting it moves a slot horizontally by one slot
        /// spacing.
        /// </summary>
        private Vector3 buttonOffset_;                           // 位置計算用(ローカル座標)
        /// <summary>
        /// Rebuilt for each slide. It eases the leading hidden slot's x from its start to one step
        /// further.
        /// </summary>
        private AnimationCurve animationPageTranstion_;          // ページ送り用
        /// <summary>
        /// Clone of the Left slot, placed one step further left. A left-arrow slide brings it into
        /// the Left position.
        /// </summary>
        private GameObject invLeftButtonObj_;                    // 自分の領域で複製したボタン(左用)
        /// <summary>
        /// Clone of the Right slot, placed one step further right. A right-arrow slide brings it
        /// into the Right position.
        /// </summary>
        private GameObject invRightButtonObj_;                   // 自分の領域で複製したボタン(右用)
        /// <summary>
        /// Set by the arrow handlers before entering MoveTab. Left means the left arrow was
        /// pressed, and all slots move toward +x.
        /// </summary>
        private MoveDiff moveDiff_;                              // 移動方向
        /// <summary>
        /// Ticked every frame from Update. The arrow handlers set MoveTab, and the end of a slide
        /// sets Proc.
        /// </summary>
        private Mode<CHUUIGachaTabButton, State> mode_;          // ステート

        /// <summary>
        /// The ordinal indexes both tabButtons_ and the transGacha array in init, so the order must
        /// stay left to right. Max is the slot count, 5.
        /// </summary>
        private enum tabButton                                   // タブボタン種別
        {
            InvLeft,                                             // 左用非表示ボタン
            Left,                                                // 左用可視ボタン
            Center,                                              // 中央用可視ボタン
            Right,                                               // 右用可視ボタン
            InvRight,                                            // 右用非表示ボタン
            Max,
        }
        private enum State                                       // ステート
        {
            Idle,
            Proc,
            MoveTab,
        }

        /// <summary>
        /// MoveTab_Init and MoveTab_Proc treat every value other than Left as a rightward page.
        /// </summary>
        private enum MoveDiff                                    // タブ移動方向
        {
            None,
            Left,
            Right,
        }

        /// <summary>
        /// One per slot: the spawned button, the slot transform it sits under, and that slot's
        /// resting position captured in init.
        /// </summary>
        private class ButtonTabInfo                              // タブの情報
        {
            public MU3UIButton button;                           // ボタン
            public Transform parentTrans;                        // 親座標
            public Vector3 defaultParentPos;                     // 初期位置
            /// <summary>
            /// The gacha ID the slot currently shows, or -1. A slot hidden for being out of range
            /// keeps its previous ID.
            /// </summary>
            public int id_;                                      // ID
        }

        public bool isExistGacha()
        {
            // False for both a null list and an empty one.
            return (null != gachaList_ && 0 < gachaList_.Count);
        }

        public CHUGameGacha getSelectGacha()
        {
            // Returns null when selectedGachaID_ is -1 or is not in the current list, for example
            // after switching to a boost list.
            return gachaList_.Find(a => a.ID == selectedGachaID_);
        }

        public int getVisibleTabLeftIndex()
        {
            return visibleTabLeftIndex_;
        }

        /// <summary>
        /// Returns the selected gacha's slot relative to Left (0 Left, 1 Center, 2 Right). An
        /// unknown selection gives 0. A single gacha gives 1 because that case shows only the
        /// Center slot. Example: 5 gachas, selected index 3, left index 2 gives 1.
        /// </summary>
        public int getSelectGachaRelativePos()
        {
            int selectGachaIndex = gachaList_.FindIndex(a => a.ID == selectedGachaID_);// ガチャリストにおいて選択しているガチャの位置
            if (0 > selectGachaIndex)
            {
                return 0;
            }

            if (1 == gachaList_.Count)
            {
                return 1;
            }

            return (selectGachaIndex - visibleTabLeftIndex_);
        }

        // 有効ボタン数が３個以下：表示位置は左から
        public void setSelectGacha(int gachaID, int visibleTabLeftIndex = 0)
        {
            // Does nothing for an ID that is not in the list. Otherwise it selects the gacha and
            // clamps the requested window so three tabs fit inside the list.
            int gachaListCount = 0;
            bool isExistGacha = false;
            if (null != gachaList_)
            {
                isExistGacha = (null != gachaList_.Find(a => a.ID == gachaID));
                gachaListCount = gachaList_.Count;
            };
            if (isExistGacha)
            {
                selectedGachaID_ = gachaID;

                // Example: with 5 gachas, a request of 4 gives 4 + 3 = 7 > 5, so the window
                // becomes 2 and shows indices 2 to 4.
                if (visibleTabLeftIndex + VisibleTabButtonNum > gachaListCount)
                {
                    visibleTabLeftIndex = gachaListCount - VisibleTabButtonNum;
                }
                // Lists shorter than three make the previous step negative (2 gachas give -1), so
                // the window is pinned to 0.
                if (0 > visibleTabLeftIndex)
                {
                    visibleTabLeftIndex = 0;
                }
                visibleTabLeftIndex_ = visibleTabLeftIndex;

                // Arrows, labels and highlight are all recomputed from the new window and
                // selection.
                updateTabButtonArrow();
                updateTabButtonByGachaInfo();
                updateTabButtonPattern();
            }
        }

        /// <summary>
        /// Puts gachaID at relativePos (0 Left, 1 Center, 2 Right), which pairs with
        /// getSelectGachaRelativePos to restore a view.
        /// </summary>
        public void setSelectGachaForRelativePos(int gachaID, int relativePos = 0)
        {
            if (null == gachaList_)
            {
                return;
            }

            int index = gachaList_.FindIndex(a => a.ID == gachaID);
            if (0 > index)
            {
                return;
            }

            // Example: index 4 at relativePos 1 asks for window 3. With 5 gachas, setSelectGacha
            // clamps it to 2, so the gacha lands on Right instead.
            int visibleTabLeftIndex = (index - relativePos);
            setSelectGacha(gachaID, visibleTabLeftIndex);
        }

        /// <summary>
        /// Called after selectedGachaID_ and the highlight have been updated, so getSelectGacha
        /// already returns the clicked gacha.
        /// </summary>
        public void setTabAction(Action<MU3UIButton> action)
        {
            tabButtonsAction_ = action;
        }

        /// <summary>
        /// Called right after visibleTabLeftIndex_ changes and the slide is requested, while the
        /// slide is still running.
        /// </summary>
        public void setArrowAction(Action<MU3UIButton> action)
        {
            arrowButtonAction_ = action;
        }

        /// <summary>
        /// True builds a new list of the gachas whose user entry is boosting now, and selects the
        /// first one or -1. False restores the shared context list and keeps the current selection
        /// and window.
        /// </summary>
        public void setBoost(bool isBoost)
        {
            if (isBoost)
            {
                // A fresh list, so filtering never alters the context's own list.
                gachaList_ = new List<CHUGameGacha>();
                visibleTabLeftIndex_ = 0;
                var context = ContextBase<CommonContext>.Instance.CHUGachaContext;
                var resource = context.GachaList;
                for (int cnt = 0; cnt < resource.Count; ++cnt)
                {
                    var it = resource[cnt];
                    // Gachas with no user entry are left out of the boost list.
                    var userGacha = CHUContext.Instance.User.getUserGacha(it.ID);
                    if (null == userGacha)
                    {
                        continue;
                    }

                    // ブースト中
                    if (userGacha.IsBoostNow)
                    {
                        gachaList_.Add(it);
                    }
                }
                if (null != gachaList_ && 0 < gachaList_.Count)
                {
                    selectedGachaID_ = gachaList_[0].ID;
                }
                else
                {
                    selectedGachaID_ = -1;
                }
            }
            else
            {
                // selectedGachaID_ and visibleTabLeftIndex_ are kept as they were and are read
                // against the restored list.
                gachaList_ = ContextBase<CommonContext>.Instance.CHUGachaContext.GachaList;
            }

            // Runs after either branch so the slots reflect the list just chosen.
            updateTabButtonByGachaInfo();
            updateTabButtonPattern();
            updateTabButtonArrow();
        }

        public void setEnable(bool toEnable)
        {
            // Only the tab buttons take toEnable. The arrows are recomputed from the scroll
            // position, so setEnable(false) can still leave an arrow enabled.
            setAllButtonEnable(toEnable);
        }

        void Awake()
        {
            // ボタン座標計算用オフセット作成
            buttonOffset_.Set(0.0f, 0.0f, 0.0f);
            // Must run before init, which places the hidden clones one offset beyond Left and
            // Right.
            buttonOffset_.x = transButtonTabCenter_.transform.localPosition.x - transButtonTabLeft_.transform.localPosition.x;

            // Set before init because init reads it for the initial selection and slot IDs. init
            // then overwrites the -1 below with the first gacha's ID when the list is not empty.
            gachaList_ = ContextBase<CommonContext>.Instance.CHUGachaContext.GachaList;
            selectedGachaID_ = -1;

            init();

            // Click handling starts enabled.
            IsPlayOnClickAction = true;

            // ステート初期化
            moveDiff_ = MoveDiff.None;
            // Created after init, and before Update can first tick it.
            mode_ = new Mode<CHUUIGachaTabButton, State>(this);

            updateTabButtonByGachaInfo();
            updateTabButtonPattern();
            updateTabButtonArrow();
        }

        void Update()
        {
            // Advances the MoveTab slide each frame.
            mode_.update();
        }

        // 移動開始処理
        private void MoveTab_Init()
        {
            // Builds the easing curve for the slot that leads the slide. Example with a 200 step:
            // a left page eases InvRight from x 400 to 600 over 0.1 s, and a right page eases
            // InvLeft from -400 to -600.
            float start;
            float end;

            if (MoveDiff.Left == moveDiff_)
            {
                // 左移動
                start = tabButtons_[(int)tabButton.InvRight].parentTrans.localPosition.x;
                end = start + buttonOffset_.x;
            }
            else
            {
                // 右移動
                start = tabButtons_[(int)tabButton.InvLeft].parentTrans.localPosition.x;
                end = start - buttonOffset_.x;
            }

            // アニメーション作成
            animationPageTranstion_ = AnimationCurve.EaseInOut(0.0f, start, TimeTabButtonTransition, end);

            // Restarts the slide timer, which MoveTab_Proc compares with TimeTabButtonTransition.
            time_ = 0.0f;
        }

        // 移動中処理
        private void MoveTab_Proc()
        {
            // Each frame the lead slot's x comes from the curve and the other slots are chained
            // one step apart. When time runs out, every slot is snapped to its neighbour's resting
            // place.
            time_ += Time.deltaTime;
            Vector3 p0 = tabButtons_[(int)tabButton.InvLeft].parentTrans.localPosition;
            Vector3 p1 = tabButtons_[(int)tabButton.Left].parentTrans.localPosition;
            Vector3 p2 = tabButtons_[(int)tabButton.Center].parentTrans.localPosition;
            Vector3 p3 = tabButtons_[(int)tabButton.Right].parentTrans.localPosition;
            Vector3 p4 = tabButtons_[(int)tabButton.InvRight].parentTrans.localPosition;

            // アニメ終了（位置再調整）
            if (TimeTabButtonTransition <= time_)
            {
                // Left page: each slot ends on the resting position of its right neighbour.
                if (MoveDiff.Left == moveDiff_)
                {
                    // 左移動終了
                    tabButtons_[(int)tabButton.InvLeft].parentTrans.localPosition = tabButtons_[(int)tabButton.Left].defaultParentPos;
                    tabButtons_[(int)tabButton.Left].parentTrans.localPosition = tabButtons_[(int)tabButton.Center].defaultParentPos;
                    tabButtons_[(int)tabButton.Center].parentTrans.localPosition = tabButtons_[(int)tabButton.Right].defaultParentPos;
                    tabButtons_[(int)tabButton.Right].parentTrans.localPosition = tabButtons_[(int)tabButton.InvRight].defaultParentPos;
                    // InvRight has no right neighbour, so it ends one step beyond its own rest.
                    tabButtons_[(int)tabButton.InvRight].parentTrans.localPosition = (tabButtons_[(int)tabButton.InvRight].defaultParentPos + buttonOffset_);
                }
                else
                {
                    // 右移動終了
                    tabButtons_[(int)tabButton.InvLeft].parentTrans.localPosition = (tabButtons_[(int)tabButton.InvLeft].defaultParentPos - buttonOffset_);
                    // Right page mirrors the left: InvLeft ends one step left of its rest and the
                    // other slots take their left neighbour's rest.
                    tabButtons_[(int)tabButton.Left].parentTrans.localPosition = tabButtons_[(int)tabButton.InvLeft].defaultParentPos;
                    tabButtons_[(int)tabButton.Center].parentTrans.localPosition = tabButtons_[(int)tabButton.Left].defaultParentPos;
                    tabButtons_[(int)tabButton.Right].parentTrans.localPosition = tabButtons_[(int)tabButton.Center].defaultParentPos;
                    tabButtons_[(int)tabButton.InvRight].parentTrans.localPosition = tabButtons_[(int)tabButton.Right].defaultParentPos;
                }

                // ステート遷移
                mode_.set(State.Proc);
            }
            else
            {
                // Only the lead slot's x is read from the curve. The others are derived by
                // whole-vector offsets, so they take the lead slot's y and z.
                if (MoveDiff.Left == moveDiff_)
                {
                    // 左移動:算出
                    p4.x = animationPageTranstion_.Evaluate(time_);
                    // Chained from InvRight leftward, e.g. InvRight at 500 puts Right at 300,
                    // Center at 100, Left at -100 and InvLeft at -300.
                    tabButtons_[(int)tabButton.InvRight].parentTrans.localPosition = p4;
                    p3 = p4 - buttonOffset_;
                    tabButtons_[(int)tabButton.Right].parentTrans.localPosition = p3;
                    p2 = p3 - buttonOffset_;
                    tabButtons_[(int)tabButton.Center].parentTrans.localPosition = p2;
                    p1 = p2 - buttonOffset_;
                    tabButtons_[(int)tabButton.Left].parentTrans.localPosition = p1;
                    p0 = p1 - buttonOffset_;
                    tabButtons_[(int)tabButton.InvLeft].parentTrans.localPosition = p0;
                }
                else
                {
                    // 右移動:算出
                    p0.x = animationPageTranstion_.Evaluate(time_);
                    // Chained from InvLeft rightward, mirroring the left page.
                    tabButtons_[(int)tabButton.InvLeft].parentTrans.localPosition = p0;
                    p1 = p0 + buttonOffset_;
                    tabButtons_[(int)tabButton.Left].parentTrans.localPosition = p1;
                    p2 = p1 + buttonOffset_;
                    tabButtons_[(int)tabButton.Center].parentTrans.localPosition = p2;
                    p3 = p2 + buttonOffset_;
                    tabButtons_[(int)tabButton.Right].parentTrans.localPosition = p3;
                    p4 = p3 + buttonOffset_;
                    tabButtons_[(int)tabButton.InvRight].parentTrans.localPosition = p4;
                }
            }
        }

        // 移動終了処理
        private void MoveTab_Term()
        {
            // Moves the slots back to rest and refills them from the already changed index.
            // Example: the window goes from 2 to 1; InvLeft showed gacha 1 and slid into the Left
            // position, and after the reset the Left slot itself shows gacha 1, so nothing visibly
            // jumps.
            resetTabButtonPos();
            updateTabButtonByGachaInfo();
            updateTabButtonPattern();
            updateTabButtonArrow();
        }

        // ボタン群位置を初期化
        private void resetTabButtonPos()
        {
            // Restores the resting positions captured in init, undoing the final offset placement
            // from MoveTab_Proc.
            tabButtons_[(int)tabButton.InvRight].parentTrans.localPosition = tabButtons_[(int)tabButton.InvRight].defaultParentPos;
            tabButtons_[(int)tabButton.Right].parentTrans.localPosition = tabButtons_[(int)tabButton.Right].defaultParentPos;
            tabButtons_[(int)tabButton.Center].parentTrans.localPosition = tabButtons_[(int)tabButton.Center].defaultParentPos;
            tabButtons_[(int)tabButton.Left].parentTrans.localPosition = tabButtons_[(int)tabButton.Left].defaultParentPos;
            tabButtons_[(int)tabButton.InvLeft].parentTrans.localPosition = tabButtons_[(int)tabButton.InvLeft].defaultParentPos;
        }

        // ボタン押下イベント：タブ
        private void onClickTab(MU3UIButton button)
        {
            // Blocked when IsPlayOnClickAction is false.
            if (false == isPlayOnClickAction_)
            {
                return;
            }

            // Only the three visible slots have this handler attached, so a match is always Left,
            // Center or Right.
            ButtonTabInfo ifs = tabButtons_.Find(a => a.button == button);
            if (null == ifs)
            {
                return;
            }

            // Selection follows whatever ID the slot holds at click time.
            selectedGachaID_ = ifs.id_;
            updateTabButtonPattern();

            if (null != tabButtonsAction_)
            {
                tabButtonsAction_(button);
            }
        }

        // ボタン押下イベント：矢印（←）
        private void onClickArrowLeft(MU3UIButton button)
        {
            // The handler does not bound the index. The range comes from updateTabButtonArrow
            // enabling this arrow only when visibleTabLeftIndex_ > 0.
            if (false == isPlayOnClickAction_)
            {
                return;
            }

            // Changed before the slide starts, so the callback and the rebuild in MoveTab_Term
            // both see the new window.
            visibleTabLeftIndex_--;

            moveDiff_ = MoveDiff.Left;
            // The index change and the MoveTab request come before the callback.
            mode_.set(State.MoveTab);

            if (null != arrowButtonAction_)
            {
                arrowButtonAction_(button);
            }
        }

        // ボタン押下イベント：矢印（→）
        private void onClickArrowRight(MU3UIButton button)
        {
            if (false == isPlayOnClickAction_)
            {
                // Blocked when IsPlayOnClickAction is false, like the other handlers.
                return;
            }

            // Enabled only while visibleTabLeftIndex_ + 3 < count, so the window cannot pass the
            // list's end through this arrow.
            visibleTabLeftIndex_++;

            moveDiff_ = MoveDiff.Right;
            // Right page, so the slide moves the slots toward -x.
            mode_.set(State.MoveTab);

            if (null != arrowButtonAction_)
            {
                arrowButtonAction_(button);
            }
        }

        // 初期化
        private void init()
        {
            // 自分の領域で複製したボタンを作成（クロスフェード演出用）
            // 非表示に移動移動するボタン分用意しておく
            invLeftButtonObj_ = Instantiate(transButtonTabLeft_.gameObject);
            // The clones are made before any tab button is spawned into the slots, so they carry
            // no button from this class; the loop below gives each one its own.
            invLeftButtonObj_.transform.SetParent(transButtonTabButtonParent.transform);
            invLeftButtonObj_.transform.localPosition = transButtonTabLeft_.localPosition;
            invLeftButtonObj_.transform.localScale = transButtonTabLeft_.localScale;
            invRightButtonObj_ = Instantiate(transButtonTabRight_.gameObject);
            invRightButtonObj_.transform.SetParent(transButtonTabButtonParent.transform);
            invRightButtonObj_.transform.localPosition = transButtonTabRight_.localPosition;
            invRightButtonObj_.transform.localScale = transButtonTabRight_.localScale;

            // Moves the clones one spacing outward, past the visible Left and Right positions.
            Vector3 pos = invLeftButtonObj_.transform.localPosition;
            pos -= buttonOffset_;
            invLeftButtonObj_.transform.localPosition = pos;
            pos = invRightButtonObj_.transform.localPosition;
            pos += buttonOffset_;
            invRightButtonObj_.transform.localPosition = pos;

            // The order must match the tabButton enum, since the loop indexes this array by the
            // same counter.
            Transform[] transGacha = {
                invLeftButtonObj_.transform,
                transButtonTabLeft_,
                transButtonTabCenter_,
                transButtonTabRight_,
                invRightButtonObj_.transform,
            };

            // First gacha selected by default, or -1 when the list is null or empty.
            selectedGachaID_ = -1;
            if (null != gachaList_ && 0 < gachaList_.Count)
            {
                selectedGachaID_ = gachaList_[0].ID;
            }
            visibleTabLeftIndex_ = 0;

            tabButtons_ = new List<ButtonTabInfo>();
            for (int cnt = 0; cnt < (int)tabButton.Max; ++cnt)
            {
                // Hides the placeholder image on each slot so only the spawned button shows.
                Utility.disableImageComponent(transGacha[cnt]);
                tabButtons_.Add(new ButtonTabInfo());
                tabButtons_[cnt].button = Utility.Instantiate(prefabButtonTab_, transGacha[cnt], null).GetComponent<MU3UIButton>();
                // Starts disabled. updateTabButton_Sub enables each slot it fills.
                tabButtons_[cnt].button.Enable = false;
                tabButtons_[cnt].parentTrans = transGacha[cnt];
                tabButtons_[cnt].defaultParentPos = transGacha[cnt].localPosition;
                // Provisional IDs from list positions 0 to 4. The refresh at the end of Awake
                // overwrites them using the window mapping.
                if (null != gachaList_ && cnt < gachaList_.Count)
                {
                    tabButtons_[cnt].id_ = gachaList_[cnt].ID;
                }
                else
                {
                    tabButtons_[cnt].id_ = -1;
                }
                // The hidden slots get no click handler.
                if ((cnt != (int)tabButton.InvLeft) &&
                    (cnt != (int)tabButton.InvRight))
                {
                    tabButtons_[cnt].button.OnClick = onClickTab;
                }
            }

            // Arrow anchors get the same placeholder hiding. The arrows start disabled until
            // updateTabButtonArrow evaluates the window.
            Utility.disableImageComponent(transButtonTabArrowLeft_);
            Utility.disableImageComponent(transButtonTabArrowRight_);
            leftArrow_ = Utility.Instantiate(prefabButtonArrow_, transButtonTabArrowLeft_, null).GetComponent<MU3UIButton>();
            leftArrow_.Enable = false;
            leftArrow_.OnClick = onClickArrowLeft;
            rightArrow_ = Utility.Instantiate(prefabButtonArrow_, transButtonTabArrowRight_, null).GetComponent<MU3UIButton>();
            rightArrow_.Enable = false;
            rightArrow_.OnClick = onClickArrowRight;
        }

        // ボタンの情報更新
        private void updateTabButtonByGachaInfo()
        {
            // Shows only the slots whose mapped index falls inside the list and fills each with
            // that gacha. An empty list hides all five slots.
            int gachaListCount = 0;
            if (null != gachaList_ && 0 < gachaList_.Count)
            {
                gachaListCount = gachaList_.Count;
            }

            // A single gacha is centred rather than put in the Left slot, matching the 1 returned
            // by getSelectGachaRelativePos.
            if (1 == gachaListCount)
            {
                // ガチャ数が１つだけのときは中央にしか表示しない
                for (int cnt = 0; cnt < (int)tabButton.Max; ++cnt)
                {
                    if ((int)tabButton.Center == cnt)
                    {
                        tabButtons_[cnt].parentTrans.gameObject.SetActive(true);

                        int id = gachaList_[0].ID;
                        updateTabButton_Sub(id, 0, tabButtons_[cnt]);
                    }
                    else
                    {
                        tabButtons_[cnt].parentTrans.gameObject.SetActive(false);
                    }
                }
                return;
            }

            // ガチャ数が複数の場合
            for (int cnt = 0; cnt < (int)tabButton.Max; ++cnt)
            {
                // Placeholder only. updateTabButton_Sub replaces it with the ID at index.
                int id = -1;
                tabButtons_[cnt].parentTrans.gameObject.SetActive(true);

                // Example: window 2 with 5 gachas maps InvLeft to 1, Left to 2, Center to 3, Right
                // to 4, and InvRight to 5, which is hidden.
                int index = cnt - 1 + visibleTabLeftIndex_;
                if (0 > index || gachaListCount <= index)
                {
                    tabButtons_[cnt].parentTrans.gameObject.SetActive(false);
                    continue;
                }

                updateTabButton_Sub(id, index, tabButtons_[cnt]);
            }
        }

        // ボタン更新：補助
        private void updateTabButton_Sub(int gachaId, int gachaListIndex, ButtonTabInfo tabButton)
        {
            // The passed gachaId is used only when the list is null or empty. Otherwise the ID at
            // gachaListIndex replaces it.
            if (null != gachaList_ && 0 < gachaList_.Count)
            {
                gachaId = gachaList_[gachaListIndex].ID;
            }

            // タブボタン情報更新
            tabButton.button.Enable = true;
            tabButton.id_ = gachaId;

            // 全文
            string orderMessage = string.Empty;
            // The name comes from an ID lookup, and stays empty if the ID is not found.
            if (null != gachaList_)
            {
                CHUGameGacha gacha = gachaList_.Find(element => element.ID == gachaId);
                if (null != gacha)
                {
                    orderMessage = gacha.Name;
                }
            }
            else
            {
                orderMessage = string.Empty;
            }

            // Verbatim string: turns the literal backslash-r-backslash-n characters in a name into
            // a real line break.
            orderMessage = orderMessage.Replace(@"\r\n", Environment.NewLine); ;

            bool isExistBatch = true;     // JCHU_UI_GachaDB.xmlに存在していないので、すべて可視とする。

            // 表示
            Transform wholeTf = Utility.findChildRecursive(tabButton.button.transform, CHUUIGachaTabButton.TabWhole);
            // The Batch child is searched from the button root, while the title is searched under
            // NUL_Btn.
            Transform batchTf = Utility.findChildRecursive(tabButton.button.transform, CHUUIGachaTabButton.TabBatch);
            // Uses the first TextMeshProUGUI under TXT_Title, inactive ones included, and the
            // title object is activated afterwards.
            var text = Utility.findChildRecursive(wholeTf, CHUUIGachaTabButton.TabText).gameObject.GetComponentInChildren<TextMeshProUGUI>(true);
            text.text = orderMessage;
            Utility.findChildRecursive(wholeTf, CHUUIGachaTabButton.TabText).gameObject.SetActive(true);
            batchTf.gameObject.SetActive(isExistBatch);                     // 借金アイコンを表示するか
        }

        // ボタン情報更新：矢印
        private void updateTabButtonArrow()
        {
            // The left arrow depends only on the window start and the right arrow on whether items
            // remain past the third visible tab. An empty list disables both.
            int gachaListCount = 0;
            if (null != gachaList_ && 0 < gachaList_.Count)
            {
                gachaListCount = gachaList_.Count;
            }

            if (null != leftArrow_)
            {
                // Example: window 0 disables the left arrow, and window 1 or more enables it.
                if (0 < visibleTabLeftIndex_)
                {
                    // patternNumber=0にして矢印を有効化
                    leftArrow_.transform.GetComponentInChildren<MU3UIImageChanger>(true).patternNumber = 0;
                    leftArrow_.Enable = true;
                }
                else
                {
                    // patternNumber=1にして矢印を無効化
                    leftArrow_.transform.GetComponentInChildren<MU3UIImageChanger>(true).patternNumber = 1;
                    leftArrow_.Enable = false;
                }
            }
            if (null != rightArrow_)
            {
                // Example: 5 gachas with window 2 gives 2 + 3 = 5, which is not below 5, so the
                // right arrow is disabled; window 1 enables it.
                if (visibleTabLeftIndex_ + VisibleTabButtonNum < gachaListCount)
                {
                    // patternNumber=2にして矢印を有効化
                    rightArrow_.transform.GetComponentInChildren<MU3UIImageChanger>(true).patternNumber = 2;
                    rightArrow_.Enable = true;
                }
                else
                {
                    // patternNumber=3にして矢印を無効化
                    rightArrow_.transform.GetComponentInChildren<MU3UIImageChanger>(true).patternNumber = 3;
                    rightArrow_.Enable = false;
                }
            }
        }

        // 全ボタンの有無効設定
        private void setAllButtonEnable(bool toEnable)
        {
            // All five slots are included, hidden ones too.
            for (int cnt = 0; cnt < (int)tabButton.Max; ++cnt)
            {
                tabButtons_[cnt].button.Enable = toEnable;
            }
            updateTabButtonArrow();
        }

        // ボタンの表示制御
        private void updateTabButtonPattern()
        {
            // Pattern 1 marks the slot showing the selected gacha and pattern 0 marks the rest.
            // With selection -1 only slots whose id_ is also -1 get pattern 1.
            for (int cnt = 0; cnt < (int)tabButton.Max; ++cnt)
            {
                if (tabButtons_[cnt].id_ == selectedGachaID_)
                {
                    // 選択されたガチャに対応
                    tabButtons_[cnt].button.transform.GetComponentInChildren<MU3UIImageChanger>(true).patternNumber = 1;
                }
                else
                {
                    tabButtons_[cnt].button.transform.GetComponentInChildren<MU3UIImageChanger>(true).patternNumber = 0;
                }
            }
        }
    }
}
