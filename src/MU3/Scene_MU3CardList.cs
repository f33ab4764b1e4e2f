/*
 * Runs the card list screen where the player picks one owned card to print. It builds an entry
 * array from the user's cards that have valid data, then filters and sorts the front part of it.
 * The player can select, hold to preview, and confirm a card through dialogs. A state machine in
 * mode_ moves from the opening animations to Proc (interactive), then Send (posts a print playlog
 * packet), then optionally Awake or AwakeMore, then End or GameEnd, which unload this scene.
 * Init_Proc registers callbacks on the print queue, header timer and filter menu, and destroy
 * removes them on the exit paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using CardMaker.Common.AM;
using static CardMaker.Common.AM.Credit;
using CardMaker.Common;
using Scene = CardMaker.Common.Scenes.Scene;
using CardMaker.Common.Sound;
using CardMaker.MU3.DB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Priority = CardMaker.Common.Sound.Priority;
using Sound = CardMaker.Common.Sound;

namespace CardMaker.MU3
{
    public class Scene_MU3CardList : MonoBehaviour
    {
        [SerializeField] private GameObject prefabAwake_;
        [SerializeField] private GameObject prefabAwakeMore_;
        [SerializeField] private GameObject prefabCard_;
        [SerializeField] private GameObject prefabCardPreview_;
        [SerializeField] private MU3UIFilterSortMenu filterSortMenu_;
        [SerializeField] private Canvas canvas_;
        [SerializeField] private Canvas canvasBG_;
        [SerializeField] private Image imageSelected_;
        [SerializeField] private Animator animBackground_;
        [SerializeField] private Animator animHeader_;
        [SerializeField] private Animator animCenter_;
        [SerializeField] private Animator animSelected_;
        [SerializeField] private Animator animSelecting_;
        [SerializeField] private MU3UICardList cardList_;

        /// <summary>
        /// Phases of the screen; the Init_/Send_/Awake_/AwakeMore_/End_/GameEnd_ handler pairs
        /// below match these names and are not called anywhere else in this class, so mode_ is what
        /// runs them.
        /// </summary>
        private enum State
        {
            Init = 0,
            Proc,
            Send,
            Awake,
            AwakeMore,
            End,
            GameEnd,
            SendError,
            Load,
            TimeOut,
        }

        /// <summary>
        /// Current phase; Update advances it every frame, and several input handlers ignore clicks
        /// unless it reads Proc.
        /// </summary>
        private Mode<Scene_MU3CardList, State> mode_;
        /// <summary>
        /// Card whose image is shown in the selected slot; it only ever holds a printable card, or
        /// null after a failed image load.
        /// </summary>
        private MU3UserCard selectedCard_ = null;
        /// <summary>
        /// Bits tested by Flag_Kaika and Flag_ChoKaika; BitVector32's int indexer treats the
        /// argument as a mask, so 1 and 2 address separate bits.
        /// </summary>
        private BitVector32 flags_;
        private MU3UIFooter footer_;
        private MU3UIOpenFlower mu3UIOpenFlower_ = null;
        /// <summary>
        /// Single card model reused for every print confirmation; dialogs display it, and endDialog
        /// hands it back to this object.
        /// </summary>
        private UI_CMN_CardData_00 printCardPreview_ = null;
        private MU3Dialog dialog_ = null;
        /// <summary>
        /// Print playlog request polled by Send_Proc; null means nothing is in flight.
        /// </summary>
        private Packet packet_ = null;
        private const int Flag_Kaika = 1 << 0;
        private const int Flag_ChoKaika = 1 << 1;
        /// <summary>
        /// Hold preview currently open; non-null blocks opening a second one until
        /// onFinishCardPreview or endDialog clears it.
        /// </summary>
        private MU3UICardPreview cardPreview_ = null;
        /// <summary>
        /// All valid user cards; only the first numFilteredCards_ entries pass the current filter
        /// and are shown, while the rest stay at the back so a later filter can bring them back.
        /// </summary>
        private MU3UICardList.Entry[] cards_ = null;
        /// <summary>
        /// Length of the filtered front part of cards_; every sort and the page setup use only this
        /// many entries.
        /// </summary>
        private int numFilteredCards_;
        /// <summary>
        /// Seconds accumulated by skipAwake; compared with InputWaitTime before a touch can skip
        /// the animation.
        /// </summary>
        private float time_;
        private const float InputWaitTime = 0.1f;
        
        /// <summary>
        /// The comparers below all return a difference of ints, so a negative result puts x0 first;
        /// ties on the main key fall back to SortOrder in the same direction.
        /// </summary>
        private struct CompareCardIdAscend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                return x0.card_.SortOrder - x1.card_.SortOrder;
            }
        }

        private struct CompareCardIdDescend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                return x1.card_.SortOrder - x0.card_.SortOrder;
            }
        }

        /// <summary>
        /// With this "Ascend" comparer a larger AwakeNo goes first: AwakeNo 2 vs 0 gives 0 - 2 =
        /// -2, so the card with 2 sorts ahead; among equal AwakeNo, a smaller SortOrder goes first.
        /// </summary>
        private struct CompareAwakeAscend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                if (x0.card_.AwakeNo != x1.card_.AwakeNo)
                {
                    return x1.card_.AwakeNo - x0.card_.AwakeNo;
                }
                return x0.card_.SortOrder - x1.card_.SortOrder;
            }
        }

        /// <summary>
        /// Mirror of CompareAwakeAscend: a smaller AwakeNo goes first, and ties put a larger
        /// SortOrder first.
        /// </summary>
        private struct CompareAwakeDescend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                if (x0.card_.AwakeNo != x1.card_.AwakeNo)
                {
                    return x0.card_.AwakeNo - x1.card_.AwakeNo;
                }
                return x1.card_.SortOrder - x0.card_.SortOrder;
            }
        }

        /// <summary>
        /// Ranks rarities through MU3Static.RarityToIndex instead of the raw enum value, so the
        /// order follows that table; the cast means the Rarity value must be a valid index into it.
        /// </summary>
        private struct CompareRarityAscend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                int index0 = MU3Static.RarityToIndex[(int)x0.card_.Rarity];
                int index1 = MU3Static.RarityToIndex[(int)x1.card_.Rarity];
                if (index0 != index1)
                {
                    return index0 - index1;
                }
                return x0.card_.SortOrder - x1.card_.SortOrder;
            }
        }

        private struct CompareRarityDescend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                int index0 = MU3Static.RarityToIndex[(int)x0.card_.Rarity];
                int index1 = MU3Static.RarityToIndex[(int)x1.card_.Rarity];
                if (index0 != index1)
                {
                    return index1 - index0;
                }
                return x1.card_.SortOrder - x0.card_.SortOrder;
            }
        }

        private struct ComparePowerAscend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                if (x0.card_.Power != x1.card_.Power)
                {
                    return x0.card_.Power - x1.card_.Power;
                }
                return x0.card_.SortOrder - x1.card_.SortOrder;
            }
        }

        private struct ComparePowerDescend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                if (x0.card_.Power != x1.card_.Power)
                {
                    return x1.card_.Power - x0.card_.Power;
                }
                return x1.card_.SortOrder - x0.card_.SortOrder;
            }
        }
        
        private struct CompareMaxPowerAscend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                if (x0.card_.MaxPower != x1.card_.MaxPower)
                {
                    return x0.card_.MaxPower - x1.card_.MaxPower;
                }
                return x0.card_.SortOrder - x1.card_.SortOrder;
            }
        }

        private struct CompareMaxPowerDescend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                if (x0.card_.MaxPower != x1.card_.MaxPower)
                {
                    return x1.card_.MaxPower - x0.card_.MaxPower;
                }
                return x1.card_.SortOrder - x0.card_.SortOrder;
            }
        }

        private struct CompareLevelAscend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                if (x0.card_.Level != x1.card_.Level)
                {
                    return x0.card_.Level - x1.card_.Level;
                }
                return x0.card_.SortOrder - x1.card_.SortOrder;
            }
        }

        private struct CompareLevelDescend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                if (x0.card_.Level != x1.card_.Level)
                {
                    return x1.card_.Level - x0.card_.Level;
                }
                return x1.card_.SortOrder - x0.card_.SortOrder;
            }
        }
        
        private struct CompareMaxLevelAscend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                if (x0.card_.MaxLevel != x1.card_.MaxLevel)
                {
                    return x0.card_.MaxLevel - x1.card_.MaxLevel;
                }
                return x0.card_.SortOrder - x1.card_.SortOrder;
            }
        }

        private struct CompareMaxLevelDescend : IComparer<MU3UICardList.Entry>
        {
            public int Compare(MU3UICardList.Entry x0, MU3UICardList.Entry x1)
            {
                if (x0.card_.MaxLevel != x1.card_.MaxLevel)
                {
                    return x1.card_.MaxLevel - x0.card_.MaxLevel;
                }
                return x1.card_.SortOrder - x0.card_.SortOrder;
            }
        }

        /// <summary>
        /// Builds cards_ in two passes over the user's cards: the first counts entries with
        /// HasValidData so the array is sized exactly, and the second fills it. Every user card has
        /// Selected cleared, even the ones that are skipped. The saved filter and sort are applied
        /// to the menu and to cards_, and the filter runs first because sorting uses the count it
        /// sets. The list stays disabled until Init_Proc, and the header timer starts with
        /// onTimeOutCardList as its expiry handler.
        /// </summary>
        private void Start()
        {
            Utility.unloadUnusedAssets();
            mode_ = new Mode<Scene_MU3CardList, State>(this);
            CommonContext context = CommonContext.Instance;
            context.playMusicAsBGM(Sound.SoundManager.Project.MU3, SoundID.MU3.BGM_2);
            ContextUI contextUI = context.ContextUI;
            contextUI.Background = ContextUI.BackType.No00;
            canvas_.worldCamera = contextUI.MainCamera;
            canvasBG_.worldCamera = contextUI.MainCamera;
            MU3DataManager dataManager = context.MU3DataManager;
            MU3Context mu3Context = MU3Context.Instance;
            mu3Context.UIHeader.DispGameOver = false;
            // ユーザーデータのカード一覧取得
            List<MU3UserCard> cards = MU3Context.Instance.User.Cards;
            int num = 0;
            for (int i = 0; i < cards.Count; i++)
            {
                if (cards[i].HasValidData)
                {
                    num++;
                }
            }
            cards_ = new MU3UICardList.Entry[num];
            // Placeholder until filterCards below sets the real count.
            numFilteredCards_ = cards_.Length;
            num = 0;
            for (int i = 0; i < cards.Count; i++)
            {
                cards[i].Selected = false;
                if (!cards[i].HasValidData)
                {
                    continue;
                }
                cards_[num] = new MU3UICardList.Entry(cards[i], cards[i].CardData);
                num++;
            }
            // カードList初期化
            filterSortMenu_.Filter = mu3Context.User.CardListFilter;
            filterSortMenu_.Sort = mu3Context.User.CardListSortType;
            filterSortMenu_.SortOrder = mu3Context.User.CardListSortOrder;
            filterCards(mu3Context.User.CardListFilter);
            sortCards(mu3Context.User.CardListSortType, mu3Context.User.CardListSortOrder);
            // Must run before initializePage, which hands the entries to the list.
            cardList_.initialize(MU3UIPageIndex.CardListBasePosition);
            initializePage();
            // 最初に選択カード決定
            initializeSelectedCard();
            // Input is locked during the opening animations; Init_Proc re-enables it.
            cardList_.Enable = false;
            // プリントするカードのモデル
            printCardPreview_ = Utility.Instantiate(prefabCard_, transform).GetComponent<UI_CMN_CardData_00>();
            // Kept hidden until createCardPreview fills it for a print dialog.
            printCardPreview_.gameObject.SetActive(false);
            // ボタン見た目設定
            MU3PrintQueue printQueue = mu3Context.PrintQueue;
            footer_ = mu3Context.UIFooter;
            MU3UIHeader header = mu3Context.UIHeader;
            header.Timer.start(TimerID.Print.getValue(), onTimeOutCardList, true, true);
        }

        /// <summary>
        /// Ticks the state machine first, then updates the shared timer state, but only while the
        /// screen is interactive.
        /// </summary>
        private void Update()
        {
            mode_.update();
            if (mode_.@get() == (int)State.Proc)
            {
                MU3Context mu3Context = MU3Context.Instance;
                mu3Context.updateTimerState();
            }
        }

        /// <summary>
        /// Removes the loading canvas if the common context still exists, then detaches callbacks
        /// with onDestroy set so cardList_ is left untouched.
        /// </summary>
        private void OnDestroy()
        {
            if (CommonContext.Exists)
            {
                CommonContext.Instance.ContextUI.removeCanvas(CommonStatic.CanvasLayer.Loading);
            }
            destroy(true);
        }

        /// <summary>
        /// Clears the context's selected card. Then, if the print queue has room, has no network
        /// error and at least one card passes the filter, it selects the first printable card in
        /// the current sorted order. If none of the filtered cards is printable, nothing new is
        /// selected.
        /// </summary>
        private void initializeSelectedCard()
        {
            MU3Context mu3Context = MU3Context.Instance;
            MU3PrintQueue printQueue = mu3Context.PrintQueue;
            // 最初は選択カード解除
            mu3Context.SelectedCard = null;
            // Skips auto-selection when reservations are full, the queue has had a network error,
            // or the filter left zero cards.
            if (!((!printQueue.IsMaxReserved && !printQueue.NetworkErrored) && 0 < numFilteredCards_))
            {
                return;
            }
            // 印刷可能なカード検索
            for (int i = 0; i < numFilteredCards_; i++)
            {
                if (!cards_[i].card_.IsPrintable)
                {
                    continue;
                }
                // 適当に先頭のカード初期選択
                selectCard(cards_[i].card_);
                break;
            }
        }

        private void initializePage()
        {
            // Rebuilds the pages from the filtered front of cards_ and wires click, double-click
            // and hold back to this scene.
            cardList_.initializePage(numFilteredCards_, cards_, onClickCard, onDoubleClickCard, onHoldCard);
        }

        private void onStateChangedFilterSort(int state)
        {
            // The card list accepts input only while no filter or sort dialog is open. Init_Proc
            // then leaves the list enabled.
            if (state == (int) MU3UIFilterSortMenu.State.DialogOpen)
            {
                cardList_.Enable = false;
            }
            else
            {
                cardList_.Enable = true;
            }
        }

        /// <summary>
        /// Saves the menu's filter, sort type and order to the user first, so they are restored by
        /// Start next time. A filter change re-partitions cards_, which scrambles order, so it must
        /// sort again. A sort or order change only re-sorts the existing filtered front. Both cases
        /// rebuild the pages and pick a new initial selection.
        /// </summary>
        private void onUpdateFilterSort(MU3UIFilterSortMenu mesh, MU3UIFilterSortMenu.Type type)
        {
            MU3User user = MU3Context.Instance.User;
            user.CardListFilter = filterSortMenu_.Filter;
            user.CardListSortType = filterSortMenu_.Sort;
            user.CardListSortOrder = filterSortMenu_.SortOrder;
            switch (type)
            {
                case MU3UIFilterSortMenu.Type.Filter:
                {
                    filterCards(filterSortMenu_.Filter);
                    sortCards(filterSortMenu_.Sort, filterSortMenu_.SortOrder);
                    initializePage();
                    initializeSelectedCard();
                    break;
                }
                case MU3UIFilterSortMenu.Type.Sort: // fall
                case MU3UIFilterSortMenu.Type.SortOrder:
                {
                    sortCards(filterSortMenu_.Sort, filterSortMenu_.SortOrder);
                    initializePage();
                    initializeSelectedCard();
                    break;
                }
            }
        }

        /// <summary>
        /// Moves entries whose school id equals filter to the front by swapping, and records how
        /// many there are. Example with schools [A,B,A] and filter A: i=0 swaps 0 with 0 (count 1),
        /// i=1 is skipped, i=2 swaps 2 with 1, giving [A,A,B] and a count of 2. The whole array is
        /// scanned each time, so cards hidden by an earlier filter are found again. ALL keeps the
        /// array as it is and shows every entry.
        /// </summary>
        private void filterCards(int filter)
        {
            if (filter != (int) MU3School.Type.ALL)
            {
                int schoolId = filter;
                int numFilteredCards = 0;
                for (int i = 0; i < cards_.Length; i++)
                {
                    if (cards_[i].card_.School.id != schoolId)
                    {
                        continue;
                    }
                    Utility.swap(cards_, i, numFilteredCards);
                    numFilteredCards++;
                }
                numFilteredCards_ = numFilteredCards;
            }
            else
            {
                numFilteredCards_ = cards_.Length;
            }
        }

        /// <summary>
        /// Sorts only cards_[0..numFilteredCards_) with the comparer for the sort type; any order
        /// value other than Order_Ascend sorts descending. An unknown sort type falls to the
        /// SortOrder comparers.
        /// </summary>
        private void sortCards(int sort, int sortOrder)
        {
            switch (sort)
            {
                case MU3Static.SortType_Awake:
                {
                    if (sortOrder == MU3Static.Order_Ascend)
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareAwakeAscend());
                    }
                    else
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareAwakeDescend());
                    }
                    break;
                }
                case MU3Static.SortType_Rarity:
                {
                    if (sortOrder == MU3Static.Order_Ascend)
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareRarityAscend());
                    }
                    else
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareRarityDescend());
                    }
                    break;
                }
                case MU3Static.SortType_Power:
                {
                    if (sortOrder == MU3Static.Order_Ascend)
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new ComparePowerAscend());
                    }
                    else
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new ComparePowerDescend());
                    }
                    break;
                }
                case MU3Static.SortType_MaxPower:
                {
                    if (sortOrder == MU3Static.Order_Ascend)
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareMaxPowerAscend());
                    }
                    else
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareMaxPowerDescend());
                    }
                    break;
                }
                case MU3Static.SortType_Level:
                {
                    if (sortOrder == MU3Static.Order_Ascend)
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareLevelAscend());
                    }
                    else
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareLevelDescend());
                    }
                    break;
                }
                case MU3Static.SortType_MaxLevel:
                {
                    if (sortOrder == MU3Static.Order_Ascend)
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareMaxLevelAscend());
                    }
                    else
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareMaxLevelDescend());
                    }
                    break;
                }
                default:
                {
                    if (sortOrder == MU3Static.Order_Ascend)
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareCardIdAscend());
                    }
                    else
                    {
                        Array.Sort(cards_, 0, numFilteredCards_, new CompareCardIdDescend());
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Marks only the entry holding selectedCard_ as Selected, checking every entry including
        /// filtered-out ones by reference, then asks the list to refresh its highlight.
        /// </summary>
        private void select()
        {
            for (int i = 0; i < cards_.Length; i++)
            {
                cards_[i].card_.Selected = selectedCard_ == cards_[i].card_;
            }
            cardList_.select();
        }

        /// <summary>
        /// Drives the selected and selecting animators. Enabling from no previous card plays In and
        /// Active and returns at once. Enabling a different card replays Active only. Disabling
        /// after a previous card plays Out, while disabling with prevNull only clears pending
        /// triggers. Opposite triggers are reset first so a queued In and Out cannot both fire. The
        /// footer print button is refreshed only in Proc.
        /// </summary>
        private void setSelected(bool enable, bool change, bool prevNull)
        {
            if (enable)
            {
                animSelecting_.ResetTrigger(MU3Static.AnimID_Out);
                animSelected_.ResetTrigger(MU3Static.AnimID_Out);
                MU3PrintQueue printQueue = MU3Context.Instance.PrintQueue;
                // This return also skips the footer refresh below.
                if (prevNull)
                {
                    animSelecting_.SetTrigger(MU3Static.AnimID_In);
                    animSelected_.SetTrigger(MU3Static.AnimID_In);
                    animSelected_.SetTrigger(MU3Static.AnimID_Active);
                    return;
                }
                else if (change)
                {
                    animSelected_.SetTrigger(MU3Static.AnimID_Active);
                }
            }
            else
            {
                animSelected_.ResetTrigger(MU3Static.AnimID_In);
                animSelected_.ResetTrigger(MU3Static.AnimID_Active);
                animSelecting_.ResetTrigger(MU3Static.AnimID_In);
                if (prevNull)
                {
                    return;
                }
                animSelected_.SetTrigger(MU3Static.AnimID_Out);
                animSelecting_.SetTrigger(MU3Static.AnimID_Out);
            }
            if (mode_.@get() == (int) State.Proc)
            {
                onPrintStateChanged();
            }
        }

        /// <summary>
        /// Ignores null or non-printable cards without changing the selection. Otherwise it records
        /// the card, finds its entry by ID, and loads the small card image only the first time. The
        /// entry is stored back so the loaded sprite is reused on later selections. If no image is
        /// found, the selection is dropped and the slot is shown as empty. The change sound plays
        /// only when switching from one card to another, not on the first pick.
        /// </summary>
        private void selectCard(MU3UserCard card)
        {
            // ボタン印刷ON/OFF
            bool prevNull = null == selectedCard_;
            // Worked out before the early return, from the selection before this call.
            bool change = prevNull || !ReferenceEquals(card, selectedCard_);

            if (card == null || !card.IsPrintable)
            {
                return;
            }
            // 先頭位置取得
            selectedCard_ = card;
            Sprite sprite = null;
            for (int i = 0; i < cards_.Length; i++)
            {
                if (card.ID != cards_[i].card_.ID)
                {
                    continue;
                }
                if (cards_[i].sprite_ == null)
                {
                    MU3UICardList.Entry entry = cards_[i];
                    entry.sprite_ = MU3ResourceManager.loadCharaCardImage(cards_[i].card_.ID, UiResourceKindID.Card, MU3ResourceManager.UIResourceSize.S);
                    cards_[i] = entry;
                    sprite = entry.sprite_;
                }
                else
                {
                    sprite = cards_[i].sprite_;
                }
                break;
            }
            Transform transform = base.transform;
            // 選択カード
            imageSelected_.sprite = sprite;
            if (sprite == null)
            {
                // Calls setSelected with prevNull set to true, so triggers are only reset and no
                // Out animation plays for a slot that never showed this card.
                selectedCard_ = null;
                setSelected(false, change, true);
                select();
                return;
            }
            if (change && !prevNull)
            {
                CommonContext.Instance.SoundManager.play(Sound.SoundManager.Project.MU3,
                    (int)SoundID.MU3.SE_Card_Change_C, 1.0f, false, Priority.SE);
            }
            setSelected(true, change, prevNull);
            select();
        }

        private void onClickCard(MU3UICard.CardData card)
        {
            if (mode_.@get() != (int)State.Proc)
            {
                return;
            }
            selectCard(card.userCard_);
        }

        /// <summary>
        /// Selects the card, then goes straight to printing; onClickButtonPrint receives null,
        /// which is what makes it play the print-open sound.
        /// </summary>
        private void onDoubleClickCard(MU3UICard.CardData card)
        {
            onClickCard(card);
            if (card.userCard_ == null || !card.userCard_.IsPrintable)
            {
                return;
            }
            onClickButtonPrint(null);
        }

        /// <summary>
        /// Opens a full preview of a held card on the dialog canvas, in Proc only and only when no
        /// preview is already open.
        /// </summary>
        private void onHoldCard(MU3UICard.CardData card)
        {
            if (mode_.@get() != (int)State.Proc)
            {
                return;
            }
            if (card.userCard_ == null)
            {
                return;
            }
            if (cardPreview_ != null)
            {
                return;
            }
            MU3UserCard userCard = card.userCard_;
            Canvas canvas = CommonContext.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
            cardPreview_ = Utility.Instantiate(prefabCardPreview_, canvas.transform).GetComponent<MU3UICardPreview>();
            cardPreview_.initialize(
                userCard.CardData,
                userCard.LocalOwnCount,
                userCard.IsKaika,
                userCard.IsChoKaika,
                onFinishCardPreview
            );
        }

        private void onFinishCardPreview()
        {
            cardPreview_ = null;
        }

        /// <summary>
        /// Plays the opening animations and shows the footer's OK button disabled until a card can
        /// be printed.
        /// </summary>
        private void Init_Init()
        {
            animBackground_.SetTrigger(MU3Static.AnimID_In);
            animHeader_.SetTrigger(MU3Static.AnimID_In);
            animCenter_.SetTrigger(MU3Static.AnimID_In);
            footer_.start();
            footer_.ShowButtonOK = true;
            footer_.EnableButtonOK = false;
        }

        /// <summary>
        /// Waits until the header animator reaches its loop state. Then it registers print-queue,
        /// game-end, timeout and filter-menu callbacks, starts the visible timer, enables the list
        /// and enters Proc. destroy removes the print-queue and header callbacks.
        /// </summary>
        private void Init_Proc()
        {
            if (animHeader_.GetCurrentAnimatorStateInfo(0).shortNameHash != MU3Static.AnimID_Loop)
            {
                return;
            }
            MU3Context mu3Context = MU3Context.Instance;
            MU3UIHeader mu3UIHeader = mu3Context.UIHeader;
            MU3PrintQueue printQueue = mu3UIHeader.PrintQueue;
            printQueue.addOnStateChanged(onPrintStateChanged);

            printQueue.addOnNetworkError(onNetworkError);
            footer_.setButtonPrint(onClickButtonPrint);
            // Syncs the print button with the current selection and queue state at once, instead
            // of waiting for the first queue event.
            onPrintStateChanged();
            mu3Context.UIHeader.OnGameEnd = onClickGameEnd;
            mu3Context.UIHeader.Timer.OnTimeOut = onTimeOutCardList;
            mu3Context.UIHeader.Timer.Pause = false;
            mu3Context.UIHeader.Timer.State = CommonTimer.State_Visible;
            mu3Context.UIHeader.DispGameOver = true;
            cardList_.Enable = true;
            filterSortMenu_.OnUpdate = onUpdateFilterSort;
            filterSortMenu_.OnState = onStateChangedFilterSort;
            CommonContext.Instance.SoundManager.play(Sound.SoundManager.Project.MU3,
                     (int)SoundID.MU3.SE_MU_Sortfilter_motion, 1.0f, false, Priority.SE);
            mode_.@set(State.Proc);
        }

        private void onClickNetError(MU3Dialog dialog, int selected)
        {
		    CommonContext context = CommonContext.Instance;

            context.loadScene(Scene.MU3End, LoadSceneMode.Additive, onLoadGameEnd);
            
        }

        /// <summary>
        /// Shows the network error dialog, detaches all callbacks and parks in SendError; choosing
        /// in that dialog loads the end scene through onClickNetError.
        /// </summary>
        private void toNetworkError()
        {
            MU3Context mu3Context = MU3Context.Instance;
            mu3Context.createNetworkErrorDialog(onClickNetError);
            destroy();
            mode_.@set(State.SendError);
        }

        /// <summary>
        /// Charges one credit after a successful send. With either awake flag set it goes through
        /// End first, which leads to the awake animation. Otherwise it loads the print customize
        /// scene additively, and onLoadNext moves to End once that load finishes.
        /// </summary>
        private void toSendNext()
        {
            consumeCredit();
            if (isAwakeOrMore())
            {
                mode_.@set(State.End);
                return;
            }
            CommonContext context = CommonContext.Instance;

           context.loadScene(Scene.MU3PrintCustomize, LoadSceneMode.Additive, onLoadNext);
        }

        /// <summary>
        /// Starts the print send for mu3Context.SelectedCard, which onClickConfirmDialog set. A
        /// card that is not yet IsKaika gets Flag_Kaika and a KaikaDate. An IsKaika card that
        /// IsEnableChoKaika gets Flag_ChoKaika and a ChoKaikaDate. A card in neither case sets no
        /// flag and skips the awake animation. The flags are set only here, so at most one of them
        /// is ever set.
        /// </summary>
        private void Send_Init()
        {
            MU3Context mu3Context = MU3Context.Instance;
            if (mu3Context.PrintQueue.NetworkErrored)
            {
                toNetworkError();
            }
            else
            {
                disableUI();
                MU3UserCard card = mu3Context.SelectedCard;

                if (!card.IsKaika)
                {
                    flags_[Flag_Kaika] = true;
                    card.KaikaDate = NetPacketUtil.LocalNow;
                    mu3Context.User.Data.setTutorialTipsFlag(UserTipsTutorialFlags.TipsTutorialKind.TipsPrintCard);
                    mu3Context.User.Data.setTutorialTipsFlag(UserTipsTutorialFlags.TipsTutorialKind.TipsKaika);
                }
                else if (card.IsEnableChoKaika)
                {
                    flags_[Flag_ChoKaika] = true;
                    card.ChoKaikaDate = NetPacketUtil.LocalNow;
                    mu3Context.User.Data.setTutorialTipsFlag(UserTipsTutorialFlags.TipsTutorialKind.TipsChoKaika);
                }
                mu3Context.User.Data.addEcoBonusAlmity(card.ID, 4);
                packet_ = new PacketUpsertUserPrintPlaylog(mu3Context.User, 1, 1);
            }
        }

        /// <summary>
        /// Polls the packet once per frame: Done goes to the next step, Error goes to the network
        /// error path, and any other state keeps waiting. Clearing packet_ first stops a second
        /// transition on the following frame.
        /// </summary>
        private void Send_Proc()
        {
            if (packet_ == null)
            {
                return;
            }
            switch (packet_.proc())
            {
                case PacketBase.State.Done:
                {
                    packet_ = null;
                    toSendNext();
                    break;
                }
                case PacketBase.State.Error:
                {
                    packet_ = null;
                    toNetworkError();
                    break;
                }
            }
        }

        /// <summary>
        /// Hides the footer and opens the awake animation on the loading canvas for the selected
        /// card, passing the ChoKaika flag. It also switches the timer to the printing state and
        /// stops the BGM; onFinishOpenFlower runs when the animation ends.
        /// </summary>
        private void createAwake(GameObject prefab)
        {
            footer_.ShowButtonOK = false;
            footer_.end();
            CommonContext context = CommonContext.Instance;
            Canvas canvas = context.ContextUI.getCanvas(CommonStatic.CanvasLayer.Loading, false);
            mu3UIOpenFlower_ = Utility.Instantiate(prefab, canvas.transform).GetComponent<MU3UIOpenFlower>();
            mu3UIOpenFlower_.initialize(selectedCard_.CardData, selectedCard_.LocalOwnCount, false, flags_[Flag_ChoKaika],
                onFinishOpenFlower);
            MU3Context mu3Context = MU3Context.Instance;
            mu3Context.UIHeader.Timer.State = CommonTimer.State_InPrinting;
            context.stopBGM();
        }

        /// <summary>
        /// Accumulates frame time and asks the animation to skip only after InputWaitTime has
        /// passed, a touch is present and the animation still exists. For example, at 60 fps that
        /// is about six frames. time_ is reset only when skip() reports success, so once the wait
        /// has passed, each later touch frame can try again.
        /// </summary>
        private void skipAwake()
        {
            time_ += Time.deltaTime;
            if (time_ < InputWaitTime || !MU3Static.IsTouch || mu3UIOpenFlower_ == null || !mu3UIOpenFlower_.skip())
            {
                return;
            }
            time_ = 0.0f;    
        }

        private void Awake_Init()
        {
            createAwake(prefabAwake_);
        }

        private void Awake_Proc()
        {
            skipAwake();
        }

        private void AwakeMore_Init()
        {
            createAwake(prefabAwakeMore_);
        }

        private void AwakeMore_Proc()
        {
            skipAwake();
        }

        /// <summary>
        /// Drops the animation reference and both overlay canvases, then loads the print customize
        /// scene as Single, which replaces this scene. It also restores the header's user data and
        /// logo that End_Init hid.
        /// </summary>
        private void onFinishOpenFlower()
        {
            mu3UIOpenFlower_ = null;
            CommonContext context = CommonContext.Instance;
            context.ContextUI.removeCanvas(CommonStatic.CanvasLayer.Dialog);
            context.ContextUI.removeCanvas(CommonStatic.CanvasLayer.Loading);
            context.loadScene(Scene.MU3PrintCustomize, LoadSceneMode.Single, null);//シーン再読み込み前にロードシーンを用いての遅延実行があるので一旦Single化　
            MU3UIHeader header = MU3Context.Instance.UIHeader;
            header.ShowUserData = true;
            header.ShowLogo = true;
        }

        private void disableUI()
        {
            cardList_.Enable = false;
            filterSortMenu_.disableUI();
        }

        /// <summary>
        /// Detaches everything Init_Proc attached and pauses the timer. It is safe to call more
        /// than once and does nothing if MU3Context is gone. cardList_ is disabled except when
        /// called from OnDestroy.
        /// </summary>
        private void destroy(bool onDestroy = false)
        {
            if (!MU3Context.Exists)
            {
                return;
            }
            MU3Context mu3Context = MU3Context.Instance;
            mu3Context.UIHeader.OnGameEnd = null;
            mu3Context.UIHeader.EnableGameOver = false;
            mu3Context.UIHeader.Timer.OnTimeOut = null;
            mu3Context.UIHeader.Timer.Pause = true;
            MU3PrintQueue printQueue = mu3Context.PrintQueue;
            printQueue.removeOnStateChanged(onPrintStateChanged);
            printQueue.removeOnNetworkError(onNetworkError);
            if (!onDestroy)
            {
                cardList_.Enable = false;
            }
        }

        /// <summary>
        /// Returns the print preview to this object and hides it, so closing the dialog that
        /// displayed it does not take it along, then ends any open dialog and hold preview.
        /// </summary>
        private void endDialog()
        {
            printCardPreview_.transform.SetParent(transform, false);
            printCardPreview_.gameObject.SetActive(false);
            if (dialog_ != null)
            {
                dialog_.end(true);
                dialog_ = null;
            }
            if (cardPreview_ != null)
            {
                cardPreview_.end(true);
                cardPreview_ = null;
            }
        }



        private bool consumeCredit()
        {
            return MU3Context.Instance.User.consumeCredit(1, MU3User.PayType.Print);
        }

        /// <summary>
        /// Scene-load callback for the print customize scene: on Start it enters Load so Proc-only
        /// input stops and the footer closes, and on End it moves to End, which plays the closing
        /// animations.
        /// </summary>
        private void onLoadNext(int state, Intent intent, AsyncOperation asyncOp)
        {
            switch (state)
            {
                case (int) SceneLoader.LoadState.Start:
                {
                    mode_.@set(State.Load);
                    footer_.end();
                    break;
                }
                case (int) SceneLoader.LoadState.End:
                {
                    mode_.@set(State.End);
                    break;
                }
            }
        }

        /// <summary>
        /// Same as onLoadNext for the end scene, but it finishes in GameEnd, which unloads this
        /// scene without the awake checks.
        /// </summary>
        private void onLoadGameEnd(int state, Intent intent, AsyncOperation asyncOp)
        {
            switch (state)
            {
                case (int) SceneLoader.LoadState.Start:
                {
                    mode_.@set(State.Load);
                    footer_.end();
                    break;
                }
                case (int) SceneLoader.LoadState.End:
                {
                    mode_.@set(State.GameEnd);
                    break;
                }
            }
            
        }

        /// <summary>
        /// Header game-end button: it opens a two-choice confirm only after every queued print has
        /// finished; otherwise the press is ignored.
        /// </summary>
        private void onClickGameEnd()
        {
            MU3Context mu3Context = MU3Context.Instance;
            MU3PrintQueue printQueue = mu3Context.PrintQueue;

            if (!printQueue.IsPrintAllEnd)
            {
                return;
            }

            endDialog();
            dialog_ = mu3Context.createDialog(CommonStatic.CanvasLayer.Dialog);
            dialog_.initialize(TextID.EndGame, MU3Dialog.Num2, onClickEndGameDialog, 0.0f);
        }

        /// <summary>
        /// Header timer expiry: like the game-end button, it is ignored while prints are still
        /// pending. Otherwise it cancels any open dialog with its cancel sound, detaches callbacks,
        /// restarts the timer with the game-end duration and shows a one-button dialog counting
        /// down the same time. It then enters TimeOut so Proc-only input stops.
        /// </summary>
        private void onTimeOutCardList(CommonTimer timer)
        {
            MU3Context mu3Context = MU3Context.Instance;
            MU3PrintQueue printQueue = mu3Context.PrintQueue;

            //プリント予約がなければタイムアップダイアログは表示しない
            if (!printQueue.IsPrintAllEnd)
            {
                return;
            }
            if (dialog_ !=null )
            {
                dialog_.playCancelClick();
            }
            endDialog();
            mu3Context.UIHeader.playGameEndClick();
            destroy();
            timer.start(TimerID.GameEnd.getValue());
            dialog_ = mu3Context.createDialog(CommonStatic.CanvasLayer.Dialog);
            dialog_.initialize(TextID.EndGameTime, MU3Dialog.Num1, onClickEndGameDialog, TimerID.GameEnd.getValue());
            mode_.@set(State.TimeOut);
        }

        /// <summary>
        /// Choice 0 leaves for the end scene; choice 1 closes the dialog and keeps the player on
        /// the list.
        /// </summary>
        private void onClickEndGameDialog(MU3Dialog dialog, int selected)
        {
            MU3Context mu3Context = MU3Context.Instance;
            switch (selected)
            {
                case 0:
                {
                    destroy();
                    CommonContext context = CommonContext.Instance;
                    context.loadScene(Scene.MU3End, LoadSceneMode.Additive, onLoadGameEnd);
                    break;
                }
                case 1:
                {
                    break;
                }
            }
        }

        private bool isAwakeOrMore()
        {
            if (flags_[Flag_Kaika] || flags_[Flag_ChoKaika])
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Plays the closing animations. If an awake animation will follow, it first switches the
        /// background and hides the header's user data, logo and game-over display;
        /// onFinishOpenFlower restores the user data and logo.
        /// </summary>
        private void End_Init()
        {
            if (isAwakeOrMore())
            {
                CommonContext context = CommonContext.Instance;
                context.ContextUI.Background = ContextUI.BackType.No01;
                MU3UIHeader header = MU3Context.Instance.UIHeader;
                header.ShowUserData = false;
                header.hideLogoImmediate();
                header.DispGameOver = false;
            }
            animBackground_.SetTrigger(MU3Static.AnimID_Out);
            animHeader_.SetTrigger(MU3Static.AnimID_Out);
            animCenter_.SetTrigger(MU3Static.AnimID_Out);
            animSelected_.SetTrigger(MU3Static.AnimID_Out);
            animSelecting_.SetTrigger(MU3Static.AnimID_Out);
        }

        /// <summary>
        /// Waits until the background animator is in its Out state with normalizedTime of at least
        /// 1, meaning one full play has completed. It then starts the matching awake animation, or
        /// unloads this scene when neither flag is set.
        /// </summary>
        private void End_Proc()
        {
            AnimatorStateInfo animStateInfo = animBackground_.GetCurrentAnimatorStateInfo(0);
            if (animStateInfo.shortNameHash != MU3Static.AnimID_Out || 1.0f > animStateInfo.normalizedTime)
            {
                return;
            }
            if (flags_[Flag_Kaika])
            {
                mode_.@set(State.Awake);
                animSelecting_.gameObject.SetActive(false);
            }
            else if (flags_[Flag_ChoKaika])
            {
                animSelecting_.gameObject.SetActive(false);
                mode_.@set(State.AwakeMore);
            }
            else
            {
                CommonContext context = CommonContext.Instance;
                context.unloadScene(Scene.MU3CardList);
            }
        }

        /// <summary>
        /// Removes any awake animation still on screen before playing the closing animations;
        /// GameEnd_Proc unloads the scene once they finish.
        /// </summary>
        private void GameEnd_Init()
        {
            Utility.destroyGameObject(ref mu3UIOpenFlower_);
            animBackground_.SetTrigger(MU3Static.AnimID_Out);
            animHeader_.SetTrigger(MU3Static.AnimID_Out);
            animCenter_.SetTrigger(MU3Static.AnimID_Out);
            animSelected_.SetTrigger(MU3Static.AnimID_Out);
            animSelecting_.SetTrigger(MU3Static.AnimID_Out);
        }

        private void GameEnd_Proc()
        {
            AnimatorStateInfo animStateInfo = animBackground_.GetCurrentAnimatorStateInfo(0);
        
            if (animStateInfo.shortNameHash != MU3Static.AnimID_Out || 1.0f > animStateInfo.normalizedTime)
            {
                return;
            }

            CommonContext context = CommonContext.Instance;
            context.unloadScene(Scene.MU3CardList);
        }

        /// <summary>
        /// Fills the print model from the selected card with holo off. The card shows awaken Level1
        /// when it is IsChoKaika or IsEnableChoKaika, and Level0 otherwise. The model stays active
        /// so the dialog can display it.
        /// </summary>
        private void createCardPreview()
        {
            UI_CMN_CardData_00.CardData cardData;
            cardData = new UI_CMN_CardData_00.CardData();
            cardData.data_ = selectedCard_.CardData;
            cardData.charaData_ = selectedCard_.CharaData;
            cardData.holo_ = false;
            cardData.rarity_ = selectedCard_.Rarity;
            cardData.attribute_ = selectedCard_.Attribute;
            cardData.ownCount_ = selectedCard_.LocalOwnCount;
            if (selectedCard_.IsEnableChoKaika || selectedCard_.IsChoKaika)
            {
                cardData.awaken_ = UI_CMN_CardData_00.Awaken.Level1;
            }
            else
            {
                cardData.awaken_ = UI_CMN_CardData_00.Awaken.Level0;
            }
            cardData.locationTest_ = false;
            printCardPreview_.set(cardData);
            printCardPreview_.CardMask = true;
            printCardPreview_.gameObject.SetActive(true);
            // ユーザーのカード消してるので、念のため
            Utility.unloadUnusedAssets();
        }

        /// <summary>
        /// Guards run in this order: the screen must be in Proc, the selected card must be
        /// printable, the reservation limit is checked (showing a limit dialog), the queue must be
        /// Acceptable, and the timer counter must not be below -0.99. Then it builds the preview
        /// and locks the list. With reserveCredit fixed at 1, it opens the confirm dialog when one
        /// credit is already available; otherwise it opens the credit dialog asking for one credit.
        /// </summary>
        private void onClickButtonPrint(MU3UIButton button)
        {
            if (mode_.@get() != (int)State.Proc)
            {
                return;
            }
            if (selectedCard_ == null || !selectedCard_.IsPrintable)
            {
                return;
            }

            CommonContext context = CommonContext.Instance;
            MU3Context mu3Context = MU3Context.Instance;
            MU3PrintQueue printQueue = mu3Context.PrintQueue;
            if (printQueue.IsMaxReserved)
            {
                endDialog();
                dialog_ = mu3Context.createDialog(CommonStatic.CanvasLayer.Dialog);
                dialog_.initialize(MU3Dialog.Type.PrintLimit, MU3Dialog.Num1, null, -1.0f);
                return;
            }
            if (!printQueue.Acceptable)
            {
                return;
            }
            if (mu3Context.UIHeader.Timer.Counter < -0.99f)
            {
                return;
            }
            if (button == null)
            {
                context.SoundManager.play(Sound.SoundManager.Project.MU3,
                     (int)SoundID.MU3.SE_Card_Print_Open, 1.0f, false, Priority.SE);
            }
            endDialog();
            int reserveCredit = 1;                              //4th MAINTE 集約したので値は直させていただきました
            createCardPreview();
            cardList_.Enable = false;
            dialog_ = mu3Context.createDialog(CommonStatic.CanvasLayer.Dialog);
            // 即課金スタイルに変更
            if (reserveCredit <= 0 || context.AMManager.Credit.isGameCostEnough(GameCost.Credit1, reserveCredit))
            {
                dialog_.initializeCard(0, printCardPreview_.gameObject, onClickConfirmDialog, 0.0f);
            }
            else
            {
                dialog_.initializeCard(reserveCredit, printCardPreview_.gameObject, onClickCreditDialog, 0.0f);
            }
        }

        /// <summary>
        /// Closes the dialog and re-enables the list. Yes commits only if the user has one credit:
        /// it stores the selection in the context, detaches callbacks, which also disables the list
        /// again, and enters Send. No, or Yes without credit, leaves the screen in Proc.
        /// </summary>
        private void onClickConfirmDialog(MU3Dialog dialog, int selected)
        {
            endDialog();
            cardList_.Enable = true;
            MU3Context mu3Context = MU3Context.Instance;
            switch (selected)
            {
                case MU3Dialog.Result_Yes:
                {
                    if (mu3Context.User.isEnoughCredit(1))
                    {
                        mu3Context.SelectedCard = selectedCard_;
                        destroy();
                        mode_.@set(State.Send);
                    }
                    break;
                }
                case MU3Dialog.Result_No:
                {
                    onPrintStateChanged();
                    break;
                }
            }            
        }

        /// <summary>
        /// OK repeats the print guards, because state may have changed while the dialog was open,
        /// and then reopens a dialog. reserveCredit is 0 when the queue holds no reservations,
        /// which goes straight to the confirm dialog. Otherwise it is 1: the confirm dialog opens
        /// if a credit is now available, and the credit dialog reopens if not. Example: NumReserved
        /// 0 gives reserveCredit 0, so the confirm dialog always follows.
        /// </summary>
        private void onClickCreditDialog(MU3Dialog dialog, int selected)
        {
            endDialog();
            cardList_.Enable = true;
            switch (selected)
            {
                case MU3Dialog.Result_OK:
                {
                    if (mode_.@get() != (int)State.Proc)
                    {
                        return;
                    }
                    if (selectedCard_ == null || !selectedCard_.IsPrintable)
                    {
                        return;
                    }
                    MU3Context mu3Context = MU3Context.Instance;
                    MU3PrintQueue printQueue = mu3Context.PrintQueue;
                    if (!printQueue.Acceptable)
                    {
                        return;
                    }
                    if (mu3Context.UIHeader.Timer.Counter < -0.99f)
                    {
                        return;
                    }
                    CommonContext context = CommonContext.Instance;
                    // 即課金スタイルに変更
                    int reserveCredit;      //4th MAINTE 集約したので値は直させていただきました
                    if (printQueue.NumReserved <= 0)
                    {
                        reserveCredit = 0;
                    }
                    else
                    {
                        reserveCredit = 1;
                    }
                    // The preview was hidden by endDialog above; it keeps the data from
                    // createCardPreview, so it only needs showing again.
                    printCardPreview_.gameObject.SetActive(true);
                    cardList_.Enable = false;
                    dialog_ = mu3Context.createDialog(CommonStatic.CanvasLayer.Dialog);
                    if (reserveCredit <= 0 || context.AMManager.Credit.isGameCostEnough(GameCost.Credit1, reserveCredit))
                    {
                        dialog_.initializeCard(0, printCardPreview_.gameObject, onClickConfirmDialog, 0.0f);
                    }
                    else
                    {
                        dialog_.initializeCard(reserveCredit, printCardPreview_.gameObject, onClickCreditDialog, 0.0f);
                    }
                    break;
                }
                case MU3Dialog.Result_No:
                {
                    onPrintStateChanged();
                    break;
                }
            }
        }

        private IEnumerator procSelectOut(Animator anim)
        {
            anim.SetTrigger(MU3Static.AnimID_Out);
            for (; ; )
            {
                AnimatorStateInfo animStateInfo = anim.GetCurrentAnimatorStateInfo(0);
                if (animStateInfo.shortNameHash == MU3Static.AnimID_Out && 1.0f <= animStateInfo.normalizedTime)
                {
                    break;
                }
                yield return null;
            }
            anim.transform.SetParent(transform, false);
            anim.gameObject.SetActive(false);
        }

        /// <summary>
        /// The print button and OK are active only while a card is selected and the print queue is
        /// Acceptable; otherwise the button loses its handler and OK is disabled.
        /// </summary>
        private void onPrintStateChanged()
        {
            MU3Context mu3Context = MU3Context.Instance;
            MU3PrintQueue printQueue = mu3Context.PrintQueue;

            if (selectedCard_ != null && printQueue.Acceptable)
            {
                footer_.setButtonPrint(onClickButtonPrint);
                footer_.EnableButtonOK = true;
            }
            else
            {
                footer_.setButtonPrint(null);
                footer_.EnableButtonOK = false;    
            }
        }

        /// <summary>
        /// A network error changes whether the queue accepts prints, so the footer is simply
        /// refreshed.
        /// </summary>
        private void onNetworkError()
        {
            onPrintStateChanged();
        }
    }
}
