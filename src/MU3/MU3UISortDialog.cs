/*
 * Runs the sort-selection dialog. Seven sort values are split into pages of
 * MU3UIToggleSetPage.Capacity. Two page objects alternate: page0_ is the one shown, while page1_
 * is rebuilt for the target page, swapped in and slid across as the old one slides out. Arrow
 * buttons and horizontal swipes change pages, and the UI is disabled during each slide. Choosing a
 * value or cancelling calls end, which plays Out. Update then waits for Out to finish, passes the
 * selected value (or the initial value on cancel) to OnFinish, and destroys the dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using CardMaker.Common;

namespace CardMaker.MU3
{
  /// <summary>
  /// ソートダイアログ
  /// </summary>
  public class MU3UISortDialog : MonoBehaviour
  {
    /// <summary>
    /// Left and right positions are one 1080-unit step either side of the centre, where pages slide
    /// in from and out to.
    /// </summary>
    public static readonly Vector3 PagePositionLeft = new Vector3(-1080.0f, -252.0f, 0.0f);
    public static readonly Vector3 PagePositionCenter = new Vector3(0.0f, -252.0f, 0.0f);
    public static readonly Vector3 PagePositionRight = new Vector3(1080.0f, -252.0f, 0.0f);

    /// <summary>
    /// Duration passed to moveHorizontal for each page slide.
    /// </summary>
    public const float MoveTime = 0.25f;

    [SerializeField] private GameObject prefabContent_ = null;
    [SerializeField] private GameObject prefabArrow_ = null;
    [SerializeField] private GameObject prefabButton_ = null;
    [SerializeField] private GameObject prefabPageIndex_ = null;
    [SerializeField] private Transform transContent_ = null;
    [SerializeField] private Transform transArrowLeft_ = null;
    [SerializeField] private Transform transArrowRight_ = null;
    [SerializeField] private Transform transPageBase_ = null;
    [SerializeField] private Transform transCancelButton_ = null;
    [SerializeField] private Animator animator_ = null;
    [SerializeField] private Swipe swipe_ = null;

    /// <summary>
    /// Holds sort values 0–6, which also index MU3Static.SortType_Names.
    /// </summary>
    private List<int> sorts_ = null;
    private MU3UIToggleSetPage page0_ = null;
    private MU3UIToggleSetPage page1_ = null;
    private MU3UIPageIndex pageIndex_ = null;
    private CommonDialogButton buttonCancel_ = null;
    private UnityEngine.UI.Button buttonArrowLeft_ = null;
    private UnityEngine.UI.Button buttonArrowRight_ = null;
    /// <summary>
    /// initValue_ is restored on cancel; selectedValue_ is what OnFinish receives.
    /// </summary>
    private int initValue_ = 0;
    private int selectedValue_ = 0;
    private bool isEnd_ = false;
    /// <summary>
    /// The page being shown or moved to. pageIndex_ is updated only when the slide finishes.
    /// </summary>
    private int nextPage_ = 0;

    public Action<int> OnFinish
    {
      get;
      set;
    }

    public void initialize(int initValue)
    {
      Utility.disableImageComponent(this.transArrowLeft_);
      Utility.disableImageComponent(this.transArrowRight_);
      Utility.disableImageComponent(this.transCancelButton_);

      // The list is created with capacity 7 and then filled to that capacity, giving values 0 to
      // 6.
      this.sorts_ = new List<int>(7);
      for (int loop = 0; loop < this.sorts_.Capacity; ++loop) {
        this.sorts_.Add(loop);
      }

      selectedValue_ = this.initValue_ = initValue;
      // Side:Center
      this.page0_ = Utility.Instantiate(this.prefabContent_, this.transContent_).GetComponent<MU3UIToggleSetPage>();
      page0_.transform.localPosition = PagePositionCenter;
      // Side:Right, Left
      this.page1_ = Utility.Instantiate(this.prefabContent_, this.transContent_).GetComponent<MU3UIToggleSetPage>();
      page1_.gameObject.SetActive(false);
      // Page count rounds up. For example, with a page capacity of 4: 7/4=1, remainder 3, so 2
      // pages.
      int count = this.sorts_.Count / page0_.Capacity;
      int mod = this.sorts_.Count - (count * page0_.Capacity);
      if (0 < mod) {
        ++count;
      }
      this.pageIndex_ = Utility.Instantiate(this.prefabPageIndex_, this.transPageBase_).GetComponent<MU3UIPageIndex>();
      this.pageIndex_.transform.localPosition = new Vector3(0, -542.0f, 0);
      this.pageIndex_.transform.localScale = new Vector3(1.1f, 1.1f, 1);
      this.pageIndex_.IconSize = 28.0f;
      // Passing false for drawing icons means the page index shows only its text label.
      this.pageIndex_.initialize(0, count, null, false);

      this.buttonCancel_ = Utility.Instantiate(this.prefabButton_, this.transCancelButton_).GetComponent<CommonDialogButton>();
      this.buttonCancel_.ButtonType = CommonDialogButton.Type.Cancel;
      this.buttonCancel_.OnClick = onClickButtonCancel;

      // Arrows are created only for more than one page. The left arrow starts hidden because page
      // 0 is shown first.
      if (1 < this.pageIndex_.Total) {
        this.buttonArrowLeft_ = Utility.Instantiate(this.prefabArrow_, this.transArrowLeft_).GetComponent<UnityEngine.UI.Button>();
        // A 180° turn makes the same arrow prefab point left.
        this.buttonArrowLeft_.transform.localRotation = Quaternion.Euler(0, 0, 180.0f);
        this.buttonArrowLeft_.onClick.AddListener(onClickButtonArrowLeft);
        this.buttonArrowLeft_.gameObject.SetActive(false);
        this.buttonArrowRight_ = Utility.Instantiate(this.prefabArrow_, this.transArrowRight_).GetComponent<UnityEngine.UI.Button>();
        this.buttonArrowRight_.onClick.AddListener(onClickButtonArrowRight);
      }

      this.nextPage_ = 0;
      createPage(page0_, 0);

      this.swipe_.onAction_ = onSwipe;

      this.animator_.SetTrigger(MU3Static.AnimID_In);
    }

    private void Update()
    {
      // 終了待ち
      if (this.isEnd_) {
        AnimatorStateInfo stateInfo = this.animator_.GetCurrentAnimatorStateInfo(0);
        // Waits until the Out state completes before reporting and self-destructing.
        if (MU3Static.AnimID_Out == stateInfo.shortNameHash && 1.0f <= stateInfo.normalizedTime) {
          invoke();
          Destroy(this.gameObject);
        }
      }
    }

    #region "OnEvent"
    private void onClickButtonCancel(MU3UIButton button)
    {
      this.selectedValue_ = this.initValue_;
      end();
    }

    private void onClickButtonArrowLeft()
    {
      // Already on the first page, so there is nothing to go back to.
      if (this.nextPage_ <= 0) {
        return;
      }
      nextPage(this.nextPage_ - 1, true);
    }

    private void onClickButtonArrowRight()
    {
      if ((pageIndex_.Total - 1) <= this.nextPage_) {
        return;
      }
      nextPage(this.nextPage_ + 1, false);
    }

    private void onSwipe(Swipe.Axis axis, float distance)
    {
      if (Swipe.Axis.Horizontal != axis) {
        return;
      }
      // A positive distance goes to the previous page. Checking interactable ignores swipes while
      // a slide has the UI disabled.
      if (0.0f < distance) {
        if (null != this.buttonArrowLeft_ && this.buttonArrowLeft_.interactable) {
          onClickButtonArrowLeft();
        }
      }
      else {
        if (null != this.buttonArrowRight_ && this.buttonArrowRight_.interactable) {
          onClickButtonArrowRight();
        }
      }
    }
    #endregion

    private void createPage(MU3UIToggleSetPage content, int page)
    {
      // First sort index on the page; count is trimmed on the last page. For example, with
      // capacity 4, page 1 gives index 4 and count 3.
      int index = page * this.page0_.Capacity;
      int count = page0_.Capacity;
      if (sorts_.Count < (index + count)) {
        count = this.sorts_.Count - index;
      }
      content.initialize(this.sorts_, index, count);

      MU3UIToggleButton[] buttons = content.Buttons;
      for (int assign = 0; assign < count; ++assign) {
        // The label comes from the sort value, while the toggle's value is read back after
        // content.initialize assigns it.
        buttons[assign].Label.text = MU3Static.SortType_Names[this.sorts_[index]];
        int value = (int)buttons[assign].Value;
        // Toggles start on only for the selected value, so the selection stays visible across page
        // changes.
        buttons[assign].reset(this.selectedValue_ == value);
        ++index;
      }
      content.gameObject.SetActive(true);
      content.OnUpdate = onUpdate;
    }

    private void nextPage(int page, bool left)
    {
      // With one page the arrows were never created, so this return keeps them from being touched.
      if (this.pageIndex_.Total <= 1) {
        return;
      }
      if (this.nextPage_ == page) {
        return;
      }
      this.nextPage_ = page;
      if (this.nextPage_ <= 0) {
        buttonArrowLeft_.gameObject.SetActive(false);
      }
      else {
        buttonArrowLeft_.gameObject.SetActive(true);
      }

      if (pageIndex_.Total - 1 <= this.nextPage_) {
        buttonArrowRight_.gameObject.SetActive(false);
      }
      else {
        buttonArrowRight_.gameObject.SetActive(true);
      }

      // The off-screen page is rebuilt and then swapped, so page0_ is always the page moving to or
      // sitting at the centre.
      createPage(page1_, this.nextPage_);
      Utility.swap(ref page0_, ref page1_);
      enableUI(false);
      // With left set, the new page enters from the right and the old one leaves to the left;
      // otherwise the reverse. Only the incoming move gets onFinishMove.
      if (left) {
        page0_.transform.localPosition = PagePositionRight;
        page0_.moveHorizontal(PagePositionRight.x, PagePositionCenter.x, MoveTime, false, onFinishMove);
        page1_.moveHorizontal(PagePositionCenter.x, PagePositionLeft.x, MoveTime, true);
      }
      else {
        page0_.transform.localPosition = PagePositionLeft;
        page0_.moveHorizontal(PagePositionLeft.x, PagePositionCenter.x, MoveTime, false, onFinishMove);
        page1_.moveHorizontal(PagePositionCenter.x, PagePositionRight.x, MoveTime, true);
      }
    }

    private void onFinishMove()
    {
      enableUI(true);
      // The indicator changes only once the slide has ended.
      pageIndex_.Page = this.nextPage_;
    }

    /// <summary>
    /// Picking any toggle records it, turns other lit toggles on this page off, and closes the
    /// dialog.
    /// </summary>
    private void onUpdate(MU3UIToggleSetPage content, int value)
    {
      selectedValue_ = value;
      MU3UIToggleButton[] buttons = content.Buttons;
      foreach (MU3UIToggleButton button in buttons) {
        // The scan stops at the first missing or inactive button.
        if (null == button || !button.gameObject.activeSelf) {
          break;
        }
        if (button.On && this.selectedValue_ != (int)button.Value) {
          button.set(false, false);
        }
      }
      end();
    }

    private void enableUI(bool enable)
    {
      // The cancel button is always present, but the arrows exist only for multi-page dialogs.
      buttonCancel_.Enable = enable;
      if (null != this.buttonArrowLeft_) {
        this.buttonArrowLeft_.interactable = enable;
      }
      if (null != this.buttonArrowRight_) {
        this.buttonArrowRight_.interactable = enable;
      }
    }

    private void end()
    {
      // isEnd_ makes Update watch for Out. Disabling the page and buttons blocks a second choice
      // during the closing animation.
      this.isEnd_ = true;
      this.animator_.SetTrigger(MU3Static.AnimID_Out);
      this.page0_.enableAll(false);
      enableUI(false);
    }

    private void invoke()
    {
      // OnFinish is optional; when it is unset the dialog just closes.
      if (this.OnFinish != null) {
        OnFinish(this.selectedValue_);
      }
    }
  }
}
