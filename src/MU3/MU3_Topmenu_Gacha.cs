/*
 * Runs a top-menu gacha screen. It filters and sorts the available gachas into tabs, builds three
 * roll slots with plain or book buttons and free-ticket variants, and redraws them whenever the
 * tab changes. Clicks open a confirm, credit, book or free-ticket dialog, or a card picker for a
 * select print. A confirmed choice moves mode_, which Update ticks, into SendRoll, SendSelect or
 * SendSupply. Those steps fill the user's shared GachaRollInfo, apply the result to local user
 * data and send an upsert packet, then either log a free play or consume credit and report End
 * through onEnd_. initialize must run after Awake and before Enable is set, because the setter
 * uses the buttons it creates.
 */
using CardMaker.Common;
using CardMaker.Common.AM;
using CardMaker.MU3.DataStudio;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.MU3
{
  public class MU3_Topmenu_Gacha : MonoBehaviour
  {
    [SerializeField]
    private GameObject prefabButtonGacha_;
    [SerializeField]
    private GameObject prefabButtonGachaFree_;
    [SerializeField]
    private GameObject prefabButtonGachaBook_;
    [SerializeField]
    private GameObject prefabGachaCardListDialog_;
    [SerializeField]
    private GameObject prefabButtonDetail_;
    [SerializeField]
    private GameObject prefabFreeGachaPop_;
    /// <summary>
    /// selectPoint_ may be left unassigned. UpdateSelectPoint and UpdateSelectGachaButton both
    /// return early when it is null, which leaves the gauge and the select button untouched.
    /// </summary>
    [SerializeField]
    private MU3UIGachaSelectPoint selectPoint_;
    [SerializeField]
    private MU3UIImageChanger imageChangerGachaPop_;
    [SerializeField]
    private MU3UICounterInt textGachaTicketNum_;
    /// <summary>
    /// Holds one parent per roll-count slot. createGachaButtons indexes it from 0 to 2, so it needs
    /// at least NumGachaButtons entries. Slot 1 also hosts the select-print button.
    /// </summary>
    [SerializeField]
    private Transform[] transButtonGacha_;
    [SerializeField]
    private Transform transButtonDetail_;
    [SerializeField]
    private MU3UITabBar tabBar_;
    [SerializeField]
    private Animator animatorGacha_;
    [SerializeField]
    private Image imageBanner_;
    [SerializeField]
    private TextMeshProUGUI textTitle_;
    [SerializeField]
    private TextMeshProUGUI textDate_;
    /// <summary>
    /// Receives Send when a request starts, End when a run finishes, and GameEnd when the network
    /// error dialog is closed. invokeOnEnd skips the call when nothing is attached.
    /// </summary>
    public Action<MU3_Topmenu_Gacha.Result> onEnd_;
    /// <summary>
    /// Sizes the three parallel button and book arrays. Slot i matches MU3Static.GachaRollCounts[i]
    /// and the other per-count tables that are indexed by selectedRollCountIndex_.
    /// </summary>
    private const int NumGachaButtons = 3;
    /// <summary>
    /// Created in Awake and ticked in Update. mode_.set is the only way this class moves between
    /// State values.
    /// </summary>
    private Mode<MU3_Topmenu_Gacha, MU3_Topmenu_Gacha.State> mode_;
    private MU3_Topmenu_Header topMenuHeader_;
    /// <summary>
    /// Holds only the gachas that were enabled when initialize ran, sorted by
    /// MU3GachaContext.CompareGacha. selectedGachaIndex_ and the tab bar both index into it.
    /// </summary>
    private List<MU3Gacha> gachaList_;
    private MU3UIGachaButton[] gachaButtons_ = new MU3UIGachaButton[NumGachaButtons];
    private MU3UIGachaFreeButton[] gachaFreeButtons_ = new MU3UIGachaFreeButton[NumGachaButtons];
    /// <summary>
    /// Only slot 2 is assigned in this class, by findBook with BookType.FixSSR.
    /// </summary>
    private MU3User.Book[] books_ = new MU3User.Book[NumGachaButtons];
    private MU3UIGachaBookButton selectGachaButton_;
    private MU3UIButton buttonDetail_;
    /// <summary>
    /// Index into gachaList_ of the open tab. A value at or past the end of the list, such as 0
    /// with an empty list, makes every click handler return early and hides the slots.
    /// </summary>
    private int selectedGachaIndex_;
    /// <summary>
    /// Holds 0 to 2 once a roll is chosen. It picks the roll count, credit cost, almity bonus,
    /// select-point bonus, ticket cost and book slot from the static tables.
    /// </summary>
    private int selectedRollCountIndex_;
    /// <summary>
    /// -1 means no book. It holds the slot index only after a checked book button with stock opens
    /// the book dialog, and createGachaDialog reads it to show book use.
    /// </summary>
    private int usedBook_ = -1;
    /// <summary>
    /// While this is non-null, every click handler returns, so only one dialog or card list is open
    /// at a time.
    /// </summary>
    private GameObject dialog_;
    private Packet packet_;
    /// <summary>
    /// True only between a confirmed card choice and the end of that run. It routes initGachaInfo,
    /// updateUserData and UpsertUserData_Init to their select-print variants.
    /// </summary>
    private bool isSelectPrint_;
    /// <summary>
    /// Set by the select button so that createGachaDialog and onClickGachaDetail switch to
    /// select-print behaviour. It is cleared when that flow is cancelled.
    /// </summary>
    private bool isClickedSelectGachaButton_;
    private int selectCardID_;
    /// <summary>
    /// Set by toNetworkError so that End_Init does not add cards to NumRollCard.
    /// </summary>
    private bool isError_;

    public bool Enable
    {
      // Requires initialize to have run, because the setter dereferences tabBar_, buttonDetail_,
      // every slot button and selectGachaButton_. Enabling leaves each button's state to
      // updateGachaButtons. Disabling turns every button off and destroys any open dialog.
      set
      {
        this.tabBar_.Enable = value;
        this.buttonDetail_.Enable = value;
        if (value)
        {
          this.updateGachaButtons();
        }
        else
        {
          for (int index = 0; index < this.gachaButtons_.Length; ++index)
          {
            this.gachaButtons_[index].Enable = false;
            MU3UIGachaBookButton gachaButton = this.gachaButtons_[index] as MU3UIGachaBookButton;
            if (null != gachaButton)
              gachaButton.EnableUseButton = this.gachaButtons_[index].Enable;
            this.gachaFreeButtons_[index].Enable = false;
          }
          this.selectGachaButton_.Enable = false;
          Utility.destroyGameObject(ref this.dialog_);
        }
      }
    }

    public bool Visible
    {
      set
      {
        // Fires only the In or Out trigger on animatorGacha_ and does not change Enable.
        if (value)
          this.animatorGacha_.SetTrigger(MU3Static.AnimID_In);
        else
          this.animatorGacha_.SetTrigger(MU3Static.AnimID_Out);
      }
    }

    public void initialize(MU3_Topmenu_Header topMenuHeader)
    {
      // Order matters here. The list must exist before the buttons are updated and before the tab
      // bar receives it, and the buttons must exist before updateGachaButtons reads them.
      this.topMenuHeader_ = topMenuHeader;
      this.createGachaList();
      this.createGachaButtons();
      this.updateGachaButtons();
      this.tabBar_.initialize(this.gachaList_, new Action<int>(this.onClickTabBar));
    }

    public void end()
    {
      // Disables input first, which also destroys any dialog, then plays the Out animation and
      // sets the End state.
      this.Enable = false;
      this.Visible = false;
      this.mode_.set(MU3_Topmenu_Gacha.State.End);
    }

    public static bool isFreeGacha(GachaData gachaData)
    {
      // A null gachaData counts as not free, so callers can pass the result of getGacha for an
      // unknown id straight in.
      return gachaData != null && MU3Static.isFreeGacha(gachaData);
    }

    public void SupplyGacha()
    {
      MU3Context instance = MU3Context.Instance;
      int length = instance.User.SupplyData.length_;
      // Picks the slot from the supply card count: more than 5 cards gives slot 2, 2 to 5 cards
      // give slot 1, and 0 or 1 card gives slot 0. For example, a length of 3 gives num 1, and
      // because 3 > 1 the index is 1. toEnd later charges the credit cost of this slot.
      int num = length > 5 ? 2 : 1;
      int index = length > 1 ? num : 0;
      this.selectedRollCountIndex_ = index;
      this.mode_.set(MU3_Topmenu_Gacha.State.SendSupply);
    }

    private void Awake()
    {
      // The state machine exists from Awake on, so Update can tick it before initialize is called.
      this.mode_ = new Mode<MU3_Topmenu_Gacha, MU3_Topmenu_Gacha.State>(this);
    }

    private void Update()
    {
      this.mode_.update();
    }

    private void createGachaList()
    {
      CommonContext commonContext = ContextBase<CommonContext>.Instance;
      MU3DataManager dataManager = commonContext.MU3DataManager;
      MU3User user = MU3Context.Instance.User;
      // One local timestamp is taken for the whole loop, so every gacha is judged against the same
      // instant.
      DateTime localNow = NetPacketUtil.LocalNow;
      List<MU3Gacha> gachaList = commonContext.MU3GachaContext.GachaList;
      this.gachaList_ = new List<MU3Gacha>(gachaList.Count);
      for (int index = 0; index < gachaList.Count; ++index)
      {
        // A gacha is kept only if its Enabled check passes for that time, its master data and the
        // user. In this class the list is built only from initialize, so a tab stays listed while
        // the screen is open.
        if (gachaList[index].Enabled(localNow, dataManager.getGacha(gachaList[index].ID), user))
          this.gachaList_.Add(gachaList[index]);
      }
      this.gachaList_.Sort(new Comparison<MU3Gacha>(MU3GachaContext.CompareGacha));
    }

    private void createGachaButtons()
    {
      MU3User user = MU3Context.Instance.User;
      // Only the FixSSR book is looked up. If the user holds at least one, every slot gets a book
      // button instead of a plain one.
      user.findBook(out this.books_[2], BookType.FixSSR);
      bool hasFixSSRBook = this.books_[2].item_ != null && 0 < this.books_[2].item_.Stock;
      for (int index = 0; index < NumGachaButtons; ++index)
      {
        // The null checks let existing buttons be reused instead of instantiated again. All
        // buttons are still reset below to disabled, and the free buttons are hidden.
        if (null == this.gachaButtons_[index])
        {
          Utility.disableImageComponent(this.transButtonGacha_[index]);
          Action<MU3UIButton> action;
          if (hasFixSSRBook)
          {
            MU3UIGachaBookButton bookButton = Utility.Instantiate<MU3UIGachaBookButton>(this.prefabButtonGachaBook_, this.transButtonGacha_[index]);
            bookButton.initialize(index, this.books_[index], false);
            this.gachaButtons_[index] = bookButton;
            action = new Action<MU3UIButton>(this.onClickGachaButton);
          }
          else
          {
            this.gachaButtons_[index] = Utility.Instantiate<MU3UIGachaButton>(this.prefabButtonGacha_, this.transButtonGacha_[index]);
            this.gachaButtons_[index].initialize(index);
            action = new Action<MU3UIButton>(this.onClickGachaButton);
          }
          this.gachaButtons_[index].OnClick = action;
        }
        if (null == this.gachaFreeButtons_[index])
        {
          this.gachaFreeButtons_[index] = Utility.Instantiate<MU3UIGachaFreeButton>(this.prefabButtonGachaFree_, this.transButtonGacha_[index]);
          this.gachaFreeButtons_[index].OnClick = new Action<MU3UIButton>(this.onClickGachaButton);
        }
        this.gachaButtons_[index].Enable = false;
        this.gachaFreeButtons_[index].Enable = false;
        this.gachaFreeButtons_[index].initialize(index);
        this.gachaFreeButtons_[index].gameObject.SetActive(false);
      }
      // The select button always sits in the middle slot and starts hidden.
      // UpdateSelectGachaButton shows it only when the gauge is full.
      this.selectGachaButton_ = Utility.Instantiate<MU3UIGachaBookButton>(this.prefabButtonGachaBook_, this.transButtonGacha_[1]);
      this.selectGachaButton_.initialize(0, this.books_[0], true);
      this.selectGachaButton_.OnClick = new Action<MU3UIButton>(this.onClickSelectGachaButton);
      this.selectGachaButton_.gameObject.SetActive(false);
      Utility.disableImageComponent(this.transButtonDetail_);
      this.buttonDetail_ = Utility.Instantiate<MU3UIButton>(this.prefabButtonDetail_, this.transButtonDetail_);
      this.buttonDetail_.OnClick = new Action<MU3UIButton>(this.onClickGachaDetail);
    }

    /// <summary>
    /// Scans the user's items in order and returns the first gacha ticket whose master data matches
    /// both the shot count and the gacha id. It returns null when none matches or when the ticket
    /// data is missing.
    /// </summary>
    private MU3UserItem findOwnedGachaTicket(int gachaId, int rollCount)
    {
      MU3DataManager dataManager = ContextBase<CommonContext>.Instance.MU3DataManager;
      MU3User user = MU3Context.Instance.User;
      List<MU3UserItem> items = user.Items;
      for (int index = 0; index < items.Count; ++index)
      {
        if (items[index].Type == ItemType.GachaTicket)
        {
          GachaTicketData gachaTicket = dataManager.getGachaTicket(items[index].ID);
          if (gachaTicket != null && gachaTicket.GachaShotCount == rollCount && gachaTicket.GachaName.GetID() == gachaId)
            return items[index];
        }
      }
      return null;
    }

    private void updateGachaButtons()
    {
      // An empty list or an out-of-range index hides all three slots and disables the detail
      // button, and leaves the banner, title and date as they were.
      if (this.gachaList_.Count <= this.selectedGachaIndex_)
      {
        foreach (Transform tran in this.transButtonGacha_)
          tran.gameObject.SetActive(false);
        this.buttonDetail_.Enable = false;
      }
      else
      {
        MU3Context mu3Context = MU3Context.Instance;
        MU3Gacha gacha = this.gachaList_[this.selectedGachaIndex_];
        MU3UserGacha userGacha = mu3Context.User.getUserGacha(gacha.ID, false);
        GachaData gachaData = ContextBase<CommonContext>.Instance.MU3DataManager.getGacha(gacha.ID);
        int ticketStock = 0;
        // A free gacha swaps each slot to its free-ticket button and shows the free pop. Other
        // gachas show the normal buttons and hide the pop.
        if (MU3_Topmenu_Gacha.isFreeGacha(gachaData))
        {
          for (int index = 0; index < NumGachaButtons; ++index)
          {
            if (!(null == this.gachaFreeButtons_[index]))
            {
              if (null != this.gachaButtons_[index])
                this.gachaButtons_[index].gameObject.SetActive(false);
              this.gachaFreeButtons_[index].gameObject.SetActive(true);
              this.transButtonGacha_[index].gameObject.SetActive(true);
              // Every free slot looks up the same single-roll ticket. ticketStock therefore ends
              // as that ticket's stock, or 0 when none is owned.
              MU3UserItem ownedGachaTicket = this.findOwnedGachaTicket(gacha.ID, MU3Static.GachaRollCounts[0]);
              ticketStock = ownedGachaTicket != null ? ownedGachaTicket.Stock : 0;
              int gachaRollCount = MU3Static.GachaRollCounts[index];
              // isNGRoll marks a roll count the context does not allow right now. The button is
              // still shown and only receives the flag.
              bool isNGRoll = !mu3Context.IsRollGacha(gachaRollCount);
              this.gachaFreeButtons_[index].update(gacha, userGacha, ownedGachaTicket, isNGRoll, gachaRollCount);
            }
          }
          this.prefabFreeGachaPop_.SetActive(true);
          this.changeGachaPopPattern(gacha.GachaDataType);
          this.textGachaTicketNum_.Counter = ticketStock;
        }
        else
        {
          for (int index = 0; index < NumGachaButtons; ++index)
          {
            if (!(null == this.gachaButtons_[index]))
            {
              this.gachaButtons_[index].gameObject.SetActive(true);
              if (null != this.gachaFreeButtons_[index])
                this.gachaFreeButtons_[index].gameObject.SetActive(false);
              int gachaRollCount = MU3Static.GachaRollCounts[index];
              // Normal buttons also receive a print check for the same roll count.
              bool isNGPrint = !mu3Context.IsPrintCard(gachaRollCount);
              bool isNGRoll = !mu3Context.IsRollGacha(gachaRollCount);
              this.transButtonGacha_[index].gameObject.SetActive(true);
              this.gachaButtons_[index].update(gacha, userGacha, isNGPrint, isNGRoll);
            }
          }
          this.prefabFreeGachaPop_.SetActive(false);
        }
        // UpdateSelectPoint must run first. It reinitialises the gauge that
        // UpdateSelectGachaButton then checks with IsFull, and a full gauge can make that call
        // hide every slot except the middle one.
        this.UpdateSelectPoint(gacha, userGacha);
        this.UpdateSelectGachaButton(gacha, userGacha, gachaData);
        this.buttonDetail_.Enable = true;
        this.imageBanner_.sprite = MU3ResourceManager.loadGachaBannerImage(gacha.ID, MU3ResourceManager.UIResourceSize.L);
        this.textTitle_.text = Utility.removeEscapedLineFeed(ContextBase<CommonContext>.Instance.StringBuilder, gacha.Name);
        // An end date at or past GachaMaxDate shows the fixed invalid-date string instead of a
        // formatted date.
        this.textDate_.text = gacha.EndDate < MU3Static.GachaMaxDate ? gacha.EndDate.ToString(MU3Static.GachaDateFormatString) : MU3Static.GachaDateInvalidString;
      }
    }

    private void UpdateSelectGachaButton(
      MU3Gacha gacha,
      MU3UserGacha userGacha,
      GachaData gachaData)
    {
      if (null == this.selectPoint_)
        return;
      bool isFull = this.selectPoint_.IsFull();
      bool usedSelectPoint = userGacha != null && userGacha.UseSelectPoint > 0;
      // The select button is shown only when the gauge is full and no points were spent yet.
      int showSelectButton = !(usedSelectPoint || !isFull) ? 1 : 0;
      if (showSelectButton == 0)
      {
        this.selectGachaButton_.Enable = false;
        this.selectGachaButton_.gameObject.SetActive(false);
      }
      else
      {
        // When shown, the select button hides the free pop, every free and normal button, and
        // every slot parent except slot 1, which holds it. Its print and roll checks use the
        // single-roll count, because a select print always yields one card in initGachaInfo.
        this.selectGachaButton_.gameObject.SetActive(true);
        this.selectGachaButton_.Enable = true;
        this.prefabFreeGachaPop_.SetActive(false);
        for (int index = 0; index < NumGachaButtons; ++index)
        {
          this.gachaFreeButtons_[index].gameObject.SetActive(false);
          this.gachaButtons_[index].gameObject.SetActive(false);
          this.transButtonGacha_[index].gameObject.SetActive(index == 1);
        }
        MU3Context instance = MU3Context.Instance;
        int gachaRollCount = MU3Static.GachaRollCounts[0];
        bool isNGPrint = !instance.IsPrintCard(gachaRollCount);
        bool isNGRoll = !instance.IsRollGacha(gachaRollCount);
        this.selectGachaButton_.update(gacha, userGacha, isNGPrint, isNGRoll);
      }
    }

    private void UpdateSelectPoint(MU3Gacha gacha, MU3UserGacha userGacha)
    {
      if (null == this.selectPoint_)
        return;
      int noUserGacha = userGacha == null ? 1 : 0;
      bool usedSelectPoint = noUserGacha == 0 && userGacha.UseSelectPoint > 0;
      bool isDisplayed = gacha.IsCeiling && !usedSelectPoint;
      MU3UIGachaSelectPoint.State ceilingState = isDisplayed ? MU3UIGachaSelectPoint.State.Display : MU3UIGachaSelectPoint.State.Hide;
      // Limit means points were already used. Otherwise the state is Display for a
      // ceiling draw and Hide for any other.
      MU3UIGachaSelectPoint.State state = usedSelectPoint ? MU3UIGachaSelectPoint.State.Limit : ceilingState;
      // With no user record for this gacha, the gauge shows 0 points and can never reach Limit.
      // For example, a ceiling gacha with SelectPoint 40 and UseSelectPoint 0 shows Display with
      // 40 of MaxSelectPoint.
      int currentSelectPoint = noUserGacha != 0 ? 0 : userGacha.SelectPoint;
      int maxSelectPoint = gacha.MaxSelectPoint;
      MU3UIGachaSelectPoint.SelectPoint selectPoint = new MU3UIGachaSelectPoint.SelectPoint(state, currentSelectPoint, maxSelectPoint);
      this.selectPoint_.Initialize(selectPoint);
      // A full gauge plays Max_Loop, and anything else plays Loop.
      MU3UIGachaSelectPoint.AnimState animState = this.selectPoint_.IsFull() ? MU3UIGachaSelectPoint.AnimState.Max_Loop : MU3UIGachaSelectPoint.AnimState.Loop;
      this.selectPoint_.PlayAnimation(animState);
    }

    private void changeGachaPopPattern(GachaType type)
    {
      // Only Free and FreeSR set a pattern. Any other type leaves the previous pattern in place.
      switch (type)
      {
        case GachaType.Free:
          this.imageChangerGachaPop_.patternNumber = 0.0f;
          break;
        case GachaType.FreeSR:
          this.imageChangerGachaPop_.patternNumber = 1f;
          break;
      }
    }

    private void invokeOnEnd(MU3_Topmenu_Gacha.Result result)
    {
      if (this.onEnd_ == null)
        return;
      this.onEnd_(result);
    }

    private void endDialog()
    {
      // Asks the MU3Dialog on the stored object to end with true, then forgets the reference. An
      // object without that component is only forgotten.
      if (!(null != this.dialog_))
        return;
      MU3Dialog component = this.dialog_.GetComponent<MU3Dialog>();
      if (null != component)
        component.end(true);
      this.dialog_ = null;
    }

    private void toEnd()
    {
      MU3Context instance = MU3Context.Instance;
      // A free run takes an extra SendFreeLog step and consumes no credit. A paid run consumes the
      // credit cost of the current slot, so a select print uses slot 0 and a supply run uses the
      // slot chosen in SupplyGacha.
      if (instance.User.GachaRollInfo.FreeGacha)
      {
        this.mode_.set(MU3_Topmenu_Gacha.State.SendFreeLog);
      }
      else
      {
        instance.User.consumeCredit(MU3Static.GachaCreditCosts[this.selectedRollCountIndex_], MU3User.PayType.Gacha);
        this.invokeOnEnd(MU3_Topmenu_Gacha.Result.End);
        this.mode_.set(MU3_Topmenu_Gacha.State.End);
      }
    }

    private void onClickNetError(MU3Dialog dialog, int selected)
    {
      // Whichever button is pressed, the error dialog ends the flow with GameEnd.
      this.invokeOnEnd(MU3_Topmenu_Gacha.Result.GameEnd);
    }

    private void toNetworkError()
    {
      MU3Context instance = MU3Context.Instance;
      instance.createNetworkErrorDialog(new Action<MU3Dialog, int>(this.onClickNetError));
      // isError_ is set before the switch to Error, so End_Init skips counting if it is reached
      // later.
      this.isError_ = true;
      this.mode_.set(MU3_Topmenu_Gacha.State.Error);
    }

    private void closeUI()
    {
      // Every send step calls this first. It disables this screen and the header, detaches the
      // header's game-end and timeout callbacks, and pauses the timer for the rest of the flow.
      this.Enable = false;
      this.topMenuHeader_.Enable = false;
      MU3UIHeader uiHeader = MU3Context.Instance.UIHeader;
      uiHeader.OnGameEnd = null;
      uiHeader.EnableGameOver = false;
      uiHeader.Timer.OnTimeOut = null;
      uiHeader.Timer.Pause = true;
    }

    private void initGachaInfo()
    {
      // Resets the shared GachaRollInfo for a new run and records the jewel, money and
      // select-point values from before the roll. A supply run uses gacha id 0 and no ceiling. A
      // select print holds one paid card. Other runs take their card count from the chosen slot
      // and count as free when the open gacha is free.
      MU3Context instance = MU3Context.Instance;
      MU3User user = instance.User;
      MU3GachaRollInfo gachaRollInfo = user.GachaRollInfo;
      MU3Gacha gacha = this.gachaList_[this.selectedGachaIndex_];
      MU3UserGacha userGacha = user.getUserGacha(gacha.ID, false);
      bool isSupply = instance.IsSupply;
      gachaRollInfo.PrevAlmityJewel = user.Data.AlmityJewel;
      gachaRollInfo.PrevMoney = user.Data.Money;
      gachaRollInfo.Roll5SRBonus = false;
      gachaRollInfo.GachaId = isSupply ? 0 : gacha.ID;
      gachaRollInfo.SSRBox = false;
      gachaRollInfo.SelectPrint = this.isSelectPrint_;
      gachaRollInfo.setRawGachaCards(null);
      gachaRollInfo.IsCeiling = isSupply ? false : gacha.IsCeiling;
      gachaRollInfo.PrevSelectPoints = userGacha != null ? userGacha.SelectPoint : 0;
      if (this.isSelectPrint_)
      {
        gachaRollInfo.NumCards = 1;
        gachaRollInfo.FreeGacha = false;
      }
      else
      {
        gachaRollInfo.NumCards = MU3Static.GachaRollCounts[this.selectedRollCountIndex_];
        gachaRollInfo.FreeGacha = this.getFreeGachaData() != null;
      }
    }

    private void SendRoll_Init()
    {
      // Send is reported first. The UI is then locked and GachaRollInfo filled, and the checks
      // below depend on its FreeGacha and NumCards values.
      this.invokeOnEnd(MU3_Topmenu_Gacha.Result.Send);
      this.closeUI();
      this.initGachaInfo();
      MU3Context instance = MU3Context.Instance;
      MU3GachaRollInfo gachaRollInfo = instance.User.GachaRollInfo;
      MU3Gacha mu3Gacha = this.gachaList_[this.selectedGachaIndex_];
      MU3UIGachaBookButton gachaButton = this.gachaButtons_[this.selectedRollCountIndex_] as MU3UIGachaBookButton;
      int book = 0;
      int useNum = 0;
      // A book is spent only on a paid roll from a checked book button whose slot has a book item.
      // In that case SSRBox is set, and updateUserData later takes one from that book's stock.
      if (!gachaRollInfo.FreeGacha && null != gachaButton && this.books_[this.selectedRollCountIndex_].item_ != null && gachaButton.Checked)
      {
        gachaRollInfo.SSRBox = true;
        book = this.books_[this.selectedRollCountIndex_].item_.ID;
        useNum = 1;
      }
      // changeRate depends on the card count. For the count of slot 1 it follows hasRoll5SRBonus
      // and is also stored as Roll5SRBonus. For the count of slot 2 it is set for any paid roll.
      // For other counts it stays false, and a free roll never sets it.
      bool changeRate = false;
      if (MU3Static.GachaRollCounts[1] == gachaRollInfo.NumCards)
      {
        changeRate = !gachaRollInfo.FreeGacha && instance.hasRoll5SRBonus(gachaRollInfo.GachaId);
        gachaRollInfo.Roll5SRBonus = changeRate;
      }
      else if (MU3Static.GachaRollCounts[2] == gachaRollInfo.NumCards)
        changeRate = !gachaRollInfo.FreeGacha;
      // The packet is only built here. SendRoll_Proc polls it and SendRoll_Term drops it.
      this.packet_ = new PacketRollGacha(mu3Gacha.ID, gachaRollInfo.NumCards, changeRate, book, useNum);
    }

    private void SendRoll_Proc()
    {
      // Any result other than Done or Error leaves the mode unchanged, so the next call polls
      // again.
      switch (this.packet_.proc())
      {
        case PacketBase.State.Done:
          this.mode_.set(MU3_Topmenu_Gacha.State.UpsertUserData);
          break;
        case PacketBase.State.Error:
          this.toNetworkError();
          break;
      }
    }

    private void SendRoll_Term()
    {
      this.packet_ = null;
    }

    private void SendSelect_Init()
    {
      // A select print sends no roll request. The chosen card is written locally as the single
      // result with weight 1, and the flow goes straight to the upsert. An id with no card data is
      // treated as a network error.
      this.invokeOnEnd(MU3_Topmenu_Gacha.Result.Send);
      this.closeUI();
      this.initGachaInfo();
      MU3Context instance = MU3Context.Instance;
      MU3GachaRollInfo gachaRollInfo = instance.User.GachaRollInfo;
      MU3DataManager dataManager = ContextBase<CommonContext>.Instance.MU3DataManager;
      gachaRollInfo.NumCards = 1;
      CardData card = dataManager.getCard(this.selectCardID_);
      if (card == null)
      {
        this.toNetworkError();
        return;
      }
      gachaRollInfo.setGachaCard(0, new MU3GachaCard()
      {
        gachaId_ = gachaRollInfo.GachaId,
        cardId_ = this.selectCardID_,
        rarity_ = (int) card.Rarity,
        weight_ = 1,
        isPickup_ = false
      });
      this.mode_.set(MU3_Topmenu_Gacha.State.UpsertUserData);
    }

    private void SendSupply_Init()
    {
      // Supply cards come from the user's supply data rather than from a roll. NumCards is the
      // list length capped at MaxGachaRollCount, so cards past the cap are left out. An empty list
      // gives 0 cards, and End_Init then adds nothing.
      this.invokeOnEnd(MU3_Topmenu_Gacha.Result.Send);
      this.closeUI();
      this.initGachaInfo();
      MU3Context instance = MU3Context.Instance;
      MU3GachaRollInfo gachaRollInfo = instance.User.GachaRollInfo;
      MU3DataManager dataManager = ContextBase<CommonContext>.Instance.MU3DataManager;
      int[] supplyCardList = MU3Context.Instance.User.SupplyData.supplyCardList_;
      gachaRollInfo.NumCards = Mathf.Min(supplyCardList.Length, MU3Static.MaxGachaRollCount);
      for (int index = 0; index < gachaRollInfo.NumCards; ++index)
      {
        int cardID = supplyCardList[index];
        CardData card = dataManager.getCard(cardID);
        if (card == null)
        {
          this.toNetworkError();
          // On an unknown card this moves to Error and stops here, so no upsert follows.
          return;
        }
        gachaRollInfo.setGachaCard(index, new MU3GachaCard()
        {
          gachaId_ = gachaRollInfo.GachaId,
          cardId_ = cardID,
          rarity_ = (int) card.Rarity,
          weight_ = 1,
          isPickup_ = false
        });
      }
      this.mode_.set(MU3_Topmenu_Gacha.State.UpsertUserData);
    }

    private void UpsertUserData_Init()
    {
      MU3Context instance = MU3Context.Instance;
      MU3User user = instance.User;
      MU3GachaRollInfo gachaRollInfo = user.GachaRollInfo;
      // This lookup passes true where the other lookups pass false. updateUserData then applies
      // the result to local user data before the packet is built from that data.
      MU3UserGacha userGacha = user.getUserGacha(gachaRollInfo.GachaId, true);
      this.updateUserData();
      // The request type follows the run, checked in order: select print first, then supply, then
      // a normal roll with its raw cards.
      if (this.isSelectPrint_)
        this.packet_ = new PacketUpsertUserSelectGacha(user, userGacha, this.selectCardID_);
      else if (instance.IsSupply)
        this.packet_ = new PacketUpsertUserGachaSupply(user);
      else
        this.packet_ = new PacketUpsertUserGacha(user, userGacha, gachaRollInfo.NumCards, gachaRollInfo.RawGachaCards);
    }

    private void UpsertUserData_Proc()
    {
      // Done continues to toEnd. Any result other than Done or Error keeps the state so the packet
      // is polled again.
      switch (this.packet_.proc())
      {
        case PacketBase.State.Done:
          this.toEnd();
          break;
        case PacketBase.State.Error:
          this.toNetworkError();
          break;
      }
    }

    private void UpsertUpdaData_Term()
    {
      this.packet_ = null;
    }

    private void updateUserData()
    {
      MU3Context instance = MU3Context.Instance;
      MU3User user = instance.User;
      MU3GachaRollInfo gachaRollInfo = user.GachaRollInfo;
      MU3Gacha mu3Gacha = this.gachaList_[this.selectedGachaIndex_];
      MU3UserGacha userGacha = user.getUserGacha(gachaRollInfo.GachaId, false);
      int firstTimeCount = 0;
      for (int index = 0; index < gachaRollInfo.NumCards; ++index)
      {
        int cardId = gachaRollInfo.getGachaCard(index).cardId_;
        MU3UserCard userCard = user.getCard(cardId, false);
        bool isNewCard = userCard == null;
        if (isNewCard)
          userCard = user.getCard(cardId, true);
        // localOwnCount is the count before this card is added. It is stored with the result and
        // compared with the new count below.
        int localOwnCount = userCard.LocalOwnCount;
        userCard.addLocalOwnCount(1);
        userCard.addOwnCount(1);
        userCard.addLocalPrintableCount(1);
        userCard.addPrintableCount(1);
        userCard.Selected = false;
        if (isNewCard)
        {
          // New cards are recorded in the order they appear. A card drawn twice in one run counts
          // once, because the second draw finds the card created on the first.
          gachaRollInfo.SetFirstTimeKaikaCardID(firstTimeCount, userCard.ID);
          ++firstTimeCount;
        }
        gachaRollInfo.setUserCard(index, userCard, localOwnCount);
        // A card that is not yet IsKaika gets its KaikaDate. Otherwise, a card where
        // IsEnableChoKaika holds gets its ChoKaikaDate. Each case sets its tutorial tip flags.
        if (!userCard.IsKaika)
        {
          userCard.KaikaDate = NetPacketUtil.LocalNow;
          instance.User.Data.setTutorialTipsFlag(UserTipsTutorialFlags.TipsTutorialKind.TipsPrintCard);
          instance.User.Data.setTutorialTipsFlag(UserTipsTutorialFlags.TipsTutorialKind.TipsKaika);
        }
        else if (userCard.IsEnableChoKaika)
        {
          userCard.ChoKaikaDate = NetPacketUtil.LocalNow;
          instance.User.Data.setTutorialTipsFlag(UserTipsTutorialFlags.TipsTutorialKind.TipsChoKaika);
        }
        // If adding one did not raise LocalOwnCount above its old value, the limit-break-over
        // bonus for the card's rarity is added as gacha bonus money.
        if (userCard.LocalOwnCount <= localOwnCount)
        {
          int limitBreakOverBonus = MU3Static.getLimitBreakOverBonus(userCard.Rarity);
          instance.User.Data.addGachaBonusMoney(limitBreakOverBonus);
        }
      }
      MU3UserItem ticket = null;
      // A free run skips select points, almity, books and time extension, and only spends tickets.
      if (!gachaRollInfo.FreeGacha)
      {
        if (this.isSelectPrint_)
        {
          // A select print moves the whole gauge into UseSelectPoint and empties it.
          // UpdateSelectPoint then shows Limit, and the select button stays hidden.
          userGacha.UseSelectPoint = userGacha.SelectPoint;
          userGacha.SelectPoint = 0;
        }
        else if (mu3Gacha.IsCeiling)
          userGacha.SelectPoint = Mathf.Min(userGacha.SelectPoint + MU3Static.GachaSelectPointBonus[this.selectedRollCountIndex_], mu3Gacha.MaxSelectPoint);
        // Almity is granted per card in the run, and an eco bonus is granted per card with the
        // argument 4.
        user.Data.addGachaBonusAlmity(gachaRollInfo.NumCards);
        for (int index = 0; index < gachaRollInfo.NumCards; ++index)
          user.Data.addEcoBonusAlmity(gachaRollInfo.getUserCard(index).ID, 4);
        if (gachaRollInfo.SSRBox)
          this.books_[this.selectedRollCountIndex_].item_.subtractStock(1);
        instance.TimeExtendOnMenu = true;
      }
      else if (this.isGachaTicketsEnough(out ticket))
      {
        // The ticket check is repeated here, and nothing is subtracted when it fails.
        ticket.subtractStock(MU3Static.GachaTicketCost[this.selectedRollCountIndex_]);
        instance.User.Data.setTutorialTipsFlag(UserTipsTutorialFlags.TipsTutorialKind.TipsFreeTicket);
      }
    }

    private void toEndFreeGacha()
    {
      // Reached only after the free log succeeds. Unlike the paid branch of toEnd, it consumes no
      // credit.
      this.invokeOnEnd(MU3_Topmenu_Gacha.Result.End);
      this.mode_.set(MU3_Topmenu_Gacha.State.End);
    }

    private void SendFreeLog_Init()
    {
      // Sent only for free runs, after the user data upsert has succeeded.
      this.packet_ = new PacketUpsertUserPrintPlaylog(MU3Context.Instance.User, 2, 0);
    }

    private void SendFreeLog_Proc()
    {
      switch (this.packet_.proc())
      {
        case PacketBase.State.Done:
          this.toEndFreeGacha();
          break;
        case PacketBase.State.Error:
          this.toNetworkError();
          break;
      }
    }

    private void SendFreeLog_Term()
    {
      this.packet_ = null;
    }

    private void End_Init()
    {
      // Adds the run's card count to NumRollCard, unless a network error occurred or the run
      // recorded no cards.
      if (this.isError_)
        return;
      MU3Context instance = MU3Context.Instance;
      MU3User user = instance.User;
      MU3GachaRollInfo gachaRollInfo = user.GachaRollInfo;
      int numCards = gachaRollInfo.NumCards;
      if (0 >= numCards)
        return;
      instance.NumRollCard += numCards;
    }

    private int findGachaButtonIndex(MU3UIButton button)
    {
      // Book buttons are stored in gachaButtons_ and take this branch. Any other type, null
      // included, is looked up among the free buttons. -1 means the button is in neither array.
      if (button is MU3UIGachaButton)
      {
        for (int index = 0; index < this.gachaButtons_.Length; ++index)
        {
          if (button == this.gachaButtons_[index])
            return index;
        }
      }
      else
      {
        for (int index = 0; index < this.gachaFreeButtons_.Length; ++index)
        {
          if (button == this.gachaFreeButtons_[index])
            return index;
        }
      }
      return -1;
    }

    private bool isGachaTicketsEnough(out MU3UserItem ticket)
    {
      // Only single-roll tickets are checked, and the cost comes from GachaTicketCost for the
      // chosen slot. For example, a stock of 5 against a cost of 10 fails the check.
      ticket = this.findOwnedGachaTicket(this.gachaList_[this.selectedGachaIndex_].ID, MU3Static.GachaRollCounts[0]);
      return ticket != null && MU3Static.GachaTicketCost[this.selectedRollCountIndex_] <= ticket.Stock;
    }

    private GachaData getFreeGachaData()
    {
      // Returns the master data only when the open gacha is free, and null otherwise.
      GachaData gacha = ContextBase<CommonContext>.Instance.MU3DataManager.getGacha(this.gachaList_[this.selectedGachaIndex_].ID);
      return MU3_Topmenu_Gacha.isFreeGacha(gacha) ? gacha : null;
    }

    private void onClickGachaButton(MU3UIButton button)
    {
      // The handler ignores clicks when there is no open gacha or a dialog is already showing.
      if (this.gachaList_.Count <= this.selectedGachaIndex_ || null != this.dialog_)
        return;
      this.selectedRollCountIndex_ = this.findGachaButtonIndex(button);
      if (this.selectedRollCountIndex_ < 0)
        return;
      // A roll count the context does not allow is ignored without a dialog.
      if (!MU3Context.Instance.IsRollGacha(MU3Static.GachaRollCounts[this.selectedRollCountIndex_]))
        return;
      this.isSelectPrint_ = false;
      this.selectCardID_ = 0;
      // From here on, the screen and header stay disabled until a dialog callback enables them
      // again.
      this.topMenuHeader_.Enable = false;
      this.Enable = false;
      MU3Dialog mu3Dialog = MU3Context.Instance.createDialog(CommonStatic.CanvasLayer.Dialog);
      this.dialog_ = mu3Dialog.gameObject;
      MU3UIGachaBookButton gachaBookButton = button as MU3UIGachaBookButton;
      GachaData freeGachaData = this.getFreeGachaData();
      if (freeGachaData != null)
      {
        MU3UserItem ticket;
        if (!this.isGachaTicketsEnough(out ticket))
        {
          // Without enough tickets, the dialog just created is destroyed and no other dialog
          // opens.
          Utility.destroyGameObject(ref this.dialog_);
        }
        else
        {
          this.usedBook_ = -1;
          mu3Dialog.initializeFreeGachaDialog(this.selectedRollCountIndex_, ticket, freeGachaData, new Action<MU3Dialog, int>(this.onClickGachaDialog), -1f, 3);
        }
      }
      else if (null != gachaBookButton && gachaBookButton.Checked && (this.books_[this.selectedRollCountIndex_].item_ != null && 0 < this.books_[this.selectedRollCountIndex_].item_.Stock))
      {
        // usedBook_ records the slot so that createGachaDialog later shows book use.
        this.usedBook_ = this.selectedRollCountIndex_;
        int gachaAlmityBonus = MU3Static.GachaAlmityBonus[this.selectedRollCountIndex_];
        Sprite sprite = MU3ResourceManager.loadGachaBannerImage(this.gachaList_[this.selectedGachaIndex_].ID, MU3ResourceManager.UIResourceSize.S);
        mu3Dialog.initializeBookGachaDialog(this.selectedRollCountIndex_, gachaAlmityBonus, this.books_[this.selectedRollCountIndex_], sprite, new Action<MU3Dialog, int>(this.onClickBookGachaDialog), -1f, 3);
      }
      else
      {
        this.usedBook_ = -1;
        this.createGachaDialog(mu3Dialog);
      }
    }

    private void createGachaDialog(MU3Dialog commonDialog)
    {
      CommonContext commonContext = ContextBase<CommonContext>.Instance;
      // A select print always costs the single-roll slot, so the index is forced to 0.
      this.selectedRollCountIndex_ = this.isClickedSelectGachaButton_ ? 0 : this.selectedRollCountIndex_;
      int gachaCreditCost = MU3Static.GachaCreditCosts[this.selectedRollCountIndex_];
      int gachaAlmityBonus = MU3Static.GachaAlmityBonus[this.selectedRollCountIndex_];
      bool isCreditEnough = commonContext.AMManager.Credit.isGameCostEnough(Credit.GameCost.Credit1, gachaCreditCost);
      Sprite sprite = MU3ResourceManager.loadGachaBannerImage(this.gachaList_[this.selectedGachaIndex_].ID, MU3ResourceManager.UIResourceSize.S);
      bool isBookUse = 0 <= this.usedBook_;
      // Both dialog kinds come in two forms. With enough credit, the confirm dialog (a roll passes
      // its cost as 0) calls the real handler. Otherwise, the credit dialog calls
      // onClickCreditDialog, which can rebuild this dialog and check the credit again.
      if (this.isClickedSelectGachaButton_)
      {
        if (isCreditEnough)
        {
          commonDialog.initializeGachaSelectPrintDialog(new Action<MU3Dialog, int>(this.onClickSelectGachaConfirmDialog));
        }
        else
        {
          commonDialog.initializeCredit(gachaCreditCost, new Action<MU3Dialog, int>(this.onClickCreditDialog), false);
        }
      }
      else if (isCreditEnough)
        commonDialog.initializeGachaDialog(0, gachaAlmityBonus, this.selectedRollCountIndex_, sprite, isBookUse, new Action<MU3Dialog, int>(this.onClickGachaDialog), -1f, 3);
      else
        commonDialog.initializeGachaDialog(gachaCreditCost, gachaAlmityBonus, this.selectedRollCountIndex_, sprite, isBookUse, new Action<MU3Dialog, int>(this.onClickCreditDialog), -1f, 3);
    }

    private void onClickTabBar(int selected)
    {
      // Clicks are ignored while the tab bar is disabled or when the tab is already open.
      if (!this.tabBar_.Enable || selected == this.selectedGachaIndex_)
        return;
      this.selectedGachaIndex_ = selected;
      this.updateGachaButtons();
    }

    private void onClickGachaDetail(MU3UIButton button)
    {
      if (this.gachaList_.Count <= this.selectedGachaIndex_ || null != this.dialog_)
        return;
      Canvas canvas = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
      this.dialog_ = Utility.Instantiate(this.prefabGachaCardListDialog_, canvas.transform);
      MU3UIGachaCardListDialog component = this.dialog_.GetComponent<MU3UIGachaCardListDialog>();
      // In select mode, the list becomes a card picker whose close callback starts the select
      // print. Otherwise, closing the list only moves the tab.
      Action<int, int> callbackOnEnd = this.isClickedSelectGachaButton_ ? new Action<int, int>(this.onCloseSelectGachaDialog) : new Action<int, int>(this.onCloseCardList);
      component.initializePage(this.gachaList_, this.selectedGachaIndex_, this.tabBar_.LeftIndex, callbackOnEnd, this.isClickedSelectGachaButton_);
    }

    private void onClickSelectGachaButton(MU3UIButton button)
    {
      if (this.gachaList_.Count <= this.selectedGachaIndex_ || null != this.dialog_)
        return;
      // This flag must be set before createGachaDialog runs, because that method uses it to pick
      // the select-print dialog.
      this.isClickedSelectGachaButton_ = true;
      this.topMenuHeader_.Enable = false;
      this.Enable = false;
      MU3Dialog mu3Dialog = MU3Context.Instance.createDialog(CommonStatic.CanvasLayer.Dialog);
      this.dialog_ = mu3Dialog.gameObject;
      this.createGachaDialog(mu3Dialog);
    }

    private void SetupSelectGachaDetail()
    {
      this.selectGachaButton_.Enable = false;
      // onClickGachaDetail does not read its button, so null is passed. The caller has already run
      // endDialog, so dialog_ is null and the guard passes.
      this.onClickGachaDetail(null);
    }

    private void onClickSelectGachaConfirmDialog(MU3Dialog dialog, int selected)
    {
      this.endDialog();
      // Choice 0 opens the card list, but only when onEnd_ is attached. Choice 1 leaves select
      // mode and enables the screen again.
      switch (selected)
      {
        case 0:
          if (this.onEnd_ == null)
            break;
          this.SetupSelectGachaDetail();
          break;
        case 1:
          this.topMenuHeader_.Enable = true;
          this.isClickedSelectGachaButton_ = false;
          this.Enable = true;
          break;
      }
    }

    private void onCloseCardList(int selected, int leftIndex)
    {
      // The list may have moved to another gacha, so the tab bar, the index and the buttons are
      // synced to it. dialog_ is cleared here without endDialog.
      this.tabBar_.set(selected, leftIndex);
      this.selectedGachaIndex_ = selected;
      this.dialog_ = null;
      this.updateGachaButtons();
    }

    private void onCloseSelectGachaDialog(int selectedCardID, int selectedUserCardID)
    {
      // Fixes the cost slot at 0 first, then ends the card list. It then checks, in order, that a
      // gacha is open, that the header timer counter is above -0.99, that one-card prints and
      // rolls are allowed, and that the single-roll credit is available. Only after that does it
      // store the chosen card and start SendSelect.
      this.selectedRollCountIndex_ = 0;
      this.endDialog();
      if (this.gachaList_.Count <= this.selectedGachaIndex_)
        return;
      MU3Context mu3Context = MU3Context.Instance;
      if (mu3Context.UIHeader.Timer.Counter <= -0.99f || !mu3Context.IsPrintCard(1) || (!mu3Context.IsRollGacha(1) || !ContextBase<CommonContext>.Instance.AMManager.Credit.isGameCostEnough(Credit.GameCost.Credit1, MU3Static.GachaCreditCosts[this.selectedRollCountIndex_])))
        return;
      this.isSelectPrint_ = true;
      this.selectCardID_ = selectedCardID;
      this.topMenuHeader_.Enable = false;
      this.selectGachaButton_.Enable = false;
      this.Enable = false;
      this.usedBook_ = -1;
      this.mode_.set(MU3_Topmenu_Gacha.State.SendSelect);
    }

    private void onClickCreditDialog(MU3Dialog dialog, int selected)
    {
      this.endDialog();
      // Nothing happens when the timer counter is at or below -0.99. Choice 0 opens a fresh gacha
      // dialog, which checks the credit again. Choice 1 leaves select mode and enables the screen
      // again.
      if (MU3Context.Instance.UIHeader.Timer.Counter <= -0.99f)
        return;
      switch (selected)
      {
        case 0:
          MU3Context instance = MU3Context.Instance;
          MU3Dialog mu3Dialog = instance.createDialog(CommonStatic.CanvasLayer.Dialog);
          this.dialog_ = mu3Dialog.gameObject;
          this.createGachaDialog(mu3Dialog);
          break;
        case 1:
          this.isClickedSelectGachaButton_ = false;
          this.topMenuHeader_.Enable = true;
          this.Enable = true;
          break;
      }
    }

    private void onClickBookGachaDialog(MU3Dialog dialog, int selected)
    {
      this.endDialog();
      MU3Context instance = MU3Context.Instance;
      if (instance.UIHeader.Timer.Counter <= -0.99f)
        return;
      // Choice 0 continues to the normal confirm or credit dialog, with usedBook_ still set so
      // that dialog shows book use. Choice 1 enables the screen again.
      switch (selected)
      {
        case 0:
          MU3Dialog mu3Dialog = instance.createDialog(CommonStatic.CanvasLayer.Dialog);
          this.dialog_ = mu3Dialog.gameObject;
          this.createGachaDialog(mu3Dialog);
          break;
        case 1:
          this.topMenuHeader_.Enable = true;
          this.Enable = true;
          break;
      }
    }

    private void onClickGachaDialog(MU3Dialog dialog, int selected)
    {
      this.endDialog();
      MU3Context instance = MU3Context.Instance;
      if (instance.UIHeader.Timer.Counter <= -0.99f)
        return;
      // Choice 0 checks tickets again for a free gacha, or credit for a paid one, before starting
      // SendRoll. When that check fails, and for choice 1, the screen is enabled again.
      switch (selected)
      {
        case 0:
          GachaData freeGachaData = this.getFreeGachaData();
          if (freeGachaData != null)
          {
            MU3UserItem ticket;
            if (this.isGachaTicketsEnough(out ticket))
            {
              this.mode_.set(MU3_Topmenu_Gacha.State.SendRoll);
            }
            else
            {
              this.topMenuHeader_.Enable = true;
              this.Enable = true;
            }
          }
          else if (ContextBase<CommonContext>.Instance.AMManager.Credit.isGameCostEnough(Credit.GameCost.Credit1, MU3Static.GachaCreditCosts[this.selectedRollCountIndex_]))
          {
            this.mode_.set(MU3_Topmenu_Gacha.State.SendRoll);
          }
          else
          {
            this.topMenuHeader_.Enable = true;
            this.Enable = true;
          }
          break;
        case 1:
          this.topMenuHeader_.Enable = true;
          this.Enable = true;
          break;
      }
    }

    public enum Result
    {
      End,
      ToTop,
      Send,
      GameEnd,
    }

    /// <summary>
    /// The network states pair with the methods named after them, such as SendRoll_Init,
    /// SendRoll_Proc and SendRoll_Term.
    /// </summary>
    private enum State
    {
      Proc,
      SendRoll,
      SendSelect,
      SendSupply,
      UpsertUserData,
      SendFreeLog,
      End,
      Error,
    }
  }
}
