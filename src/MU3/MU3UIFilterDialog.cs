/*
 * Shows a paged list of school toggles for picking one filter value and reports the choice through
 * OnFinish after the Out animation. initialize copies the schools, making sure there is an entry
 * with id -1 as the no-filter option. It then builds two page objects, the page index, the cancel
 * button and the arrows, and fills page 0. Arrows and swipes call nextPage, which fills the spare
 * page, swaps the two references and slides them. Picking a toggle or cancelling calls end, which
 * triggers Out; Update then invokes OnFinish with the selection and destroys the dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;
using dataStudio = CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
    public class MU3UIFilterDialog : MonoBehaviour
    {
        /// <summary>
        /// Page positions one page width (1080) apart at the same height; pages slide between them.
        /// </summary>
        public static readonly Vector3 PagePositionLeft = new Vector3(-1080.0f, -24.7f, 0.0f);
        public static readonly Vector3 PagePositionCenter = new Vector3(0.0f, -24.7f, 0.0f);
        public static readonly Vector3 PagePositionRight = new Vector3(1080.0f, -24.7f, 0.0f);
        [SerializeField]
        private GameObject prefabContent_ = null;
        [SerializeField]
        private GameObject prefabArrow_ = null;
        [SerializeField]
        private GameObject prefabButton_ = null;
        [SerializeField]
        private GameObject prefabPageIndex_ = null;
        [SerializeField]
        private Transform transContent_ = null;
        [SerializeField]
        private Transform transArrowLeft_ = null;
        [SerializeField]
        private Transform transArrowRight_ = null;
        [SerializeField]
        private Transform transPageBase_ = null;
        [SerializeField]
        private Transform transCancelButton_ = null;

        public const float MoveTime = 0.25f;
        [SerializeField]
        private Animator animator_ = null;
        [SerializeField]
        private Swipe swipe_ = null;
        /// <summary>
        /// Working copy of the school list, which always contains an id -1 entry used as the
        /// no-filter option.
        /// </summary>
        private List<dataStudio.StringID> schools_ = null;
        /// <summary>
        /// page0_ is always the page on screen or arriving there, and page1_ is the spare; nextPage
        /// swaps them on every page change.
        /// </summary>
        private MU3UIToggleSetPage page0_ = null;
        private MU3UIToggleSetPage page1_ = null;
        private MU3UIPageIndex pageIndex_ = null;
        private CommonDialogButton buttonCancel_ = null;
        private Button buttonArrowLeft_ = null;
        private Button buttonArrowRight_ = null;
        /// <summary>
        /// initValue_ is the value passed in, restored by cancel; selectedValue_ is what OnFinish
        /// receives.
        /// </summary>
        private int initValue_ = 0;
        private int selectedValue_ = 0;
        private bool isEnd_ = false;
        /// <summary>
        /// Index of the page shown or being slid in; it changes at the start of a slide, not the
        /// end.
        /// </summary>
        private int nextPage_ = 0;

        public void initialize(int initValue, List<dataStudio.StringID> schools)
        {
            Utility.disableImageComponent(transArrowLeft_);
            Utility.disableImageComponent(transArrowRight_);
            Utility.disableImageComponent(transCancelButton_);
            {
                schools_ = new List<dataStudio.StringID>(schools.Count);
                var foundAllSchools = false;
                for (int i = 0; i < schools.Count; i++)
                {
                    schools_.Add(schools[i]);
                    // Every entry with an id of -1 or below is replaced by the no-filter entry;
                    // the no-filter entry is inserted at the front only when none was found.
                    if (schools_[i].id <= -1)
                    {
                        schools_[i] = new dataStudio.StringID(-1, "絞り込みなし");
                        foundAllSchools = true;
                    }
                }
                if (!foundAllSchools)
                {
                    schools_.Insert(0, new dataStudio.StringID(-1, "絞り込みなし"));
                }
            }
            initValue_ = selectedValue_ = initValue;

            page0_ = Utility.Instantiate(prefabContent_, transContent_).GetComponent<MU3UIToggleSetPage>();
            page0_.transform.localPosition = PagePositionCenter;
            page1_ = Utility.Instantiate(prefabContent_, transContent_).GetComponent<MU3UIToggleSetPage>();
            page1_.gameObject.SetActive(false);

            // This is a ceiling division: 10 schools with Capacity 4 give 2 full pages plus a
            // remainder of 2, so 3 pages.
            int numPages = schools_.Count / page0_.Capacity;
            int rest = schools_.Count - (numPages * page0_.Capacity);
            if (0 < rest)
            {
                ++numPages;
            }
            pageIndex_ = Utility.Instantiate(prefabPageIndex_, transPageBase_).GetComponent<MU3UIPageIndex>();
            pageIndex_.transform.localPosition = new Vector3(0.0f, -542.0f, 0.0f);
            pageIndex_.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
            pageIndex_.IconSize = 28;
            pageIndex_.initialize(0, numPages, null, false);

            buttonCancel_ = Utility.Instantiate(prefabButton_, transCancelButton_).GetComponent<CommonDialogButton>();
            buttonCancel_.ButtonType = CommonDialogButton.Type.Cancel;
            buttonCancel_.OnClick = onClickButtonCancel;
            buttonArrowLeft_ = Utility.Instantiate(prefabArrow_, transArrowLeft_).GetComponent<Button>();
            buttonArrowLeft_.transform.localRotation = Quaternion.Euler(0, 0, 180.0f);
            buttonArrowLeft_.onClick.AddListener(onClickButtonArrowLeft);
            buttonArrowRight_ = Utility.Instantiate(prefabArrow_, transArrowRight_).GetComponent<Button>();
            buttonArrowRight_.onClick.AddListener(onClickButtonArrowRight);

            nextPage_ = 0;
            // createPage disables both arrows, so setPageArrow is called at the end to set them
            // for page 0.
            createPage(page0_, nextPage_);
            swipe_.onAction_ = onSwipe;
            animator_.SetTrigger(MU3Static.AnimID_In);

            setPageArrow();
        }

        void Update()
        {
            if (isEnd_)
            {
                var state = animator_.GetCurrentAnimatorStateInfo(0);
                // OnFinish is invoked only after the Out clip has played through, then the dialog
                // is destroyed.
                if (MU3Static.AnimID_Out == state.shortNameHash && 1.0f <= state.normalizedTime)
                {
                    invoke();
                    GameObject.Destroy(gameObject);
                }
            }
        }

        public Action<int> OnFinish { get; set; }

        private void onClickButtonCancel(MU3UIButton button)
        {
            // Cancel reports the starting value, so the caller sees no change.
            selectedValue_ = initValue_;
            end();
        }

        private void onClickButtonArrowLeft()
        {
            // Paging stops at the first and last pages instead of wrapping.
            if (nextPage_ <= 0)
            {
                return;
            }
            nextPage(nextPage_ - 1, true);
        }

        private void onClickButtonArrowRight()
        {
            if ((pageIndex_.Total - 1) <= nextPage_)
            {
                return;
            }
            nextPage(nextPage_ + 1, false);
        }

        private void onSwipe(Swipe.Axis axis, float distance)
        {
            if (axis != Swipe.Axis.Horizontal)
            {
                return;
            }
            if (0.0f < distance)
            {
                if (null != buttonArrowLeft_ && buttonArrowLeft_.interactable)
                {
                    onClickButtonArrowLeft();
                }
            }
            else
            {
                if (null != buttonArrowRight_ && buttonArrowRight_.interactable)
                {
                    onClickButtonArrowRight();
                }
            }
        }

        /// <summary>
        /// Fills content with the schools for one page. With 10 schools, Capacity 4 and page 2,
        /// start is 8 and count is clipped to 2. Each button is switched on when its value equals
        /// selectedValue_. Both arrows are then disabled; setPageArrow or onFinishMove re-enables
        /// them.
        /// </summary>
        private void createPage(MU3UIToggleSetPage content, int page)
        {
            int start = page * page0_.Capacity;
            int count = page0_.Capacity;
            if (schools_.Count < (start + count))
            {
                count = schools_.Count - start;
            }
            content.initialize(schools_, start, count);
            var buttons = content.Buttons;
            for (int i = 0; i < count; ++i, ++start)
            {
                buttons[i].Label.text = schools_[start].str;
                var buttonValue = (int)buttons[i].Value;
                buttons[i].reset(selectedValue_ == buttonValue);
            }
            content.gameObject.SetActive(true);
            content.OnUpdate = onUpdate;

            buttonArrowLeft_.interactable = false;
            buttonArrowRight_.interactable = false;
        }

        private void setPageArrow()
        {
            var aLeft = buttonArrowLeft_.GetComponent<Animator>();
            var aRight = buttonArrowRight_.GetComponent<Animator>();
            // The left arrow is disabled on the first page and the right arrow on the last; both
            // are disabled when there is only one page.
            if ((nextPage_ <= 0) || (pageIndex_.Total <= 1))
            {
                aLeft.SetInteger(MU3Static.AnimID_State, MU3UIButton.State_Disable);
                buttonArrowLeft_.interactable = false;
            }
            else
            {
                aLeft.SetInteger(MU3Static.AnimID_State, MU3UIButton.State_Enable);
                buttonArrowLeft_.interactable = true;
            }

            int lastPage = pageIndex_.Total - 1;
            if ((lastPage <= nextPage_) || (pageIndex_.Total <= 1))
            {
                aRight.SetInteger(MU3Static.AnimID_State, MU3UIButton.State_Disable);
                buttonArrowRight_.interactable = false;
            }
            else
            {
                aRight.SetInteger(MU3Static.AnimID_State, MU3UIButton.State_Enable);
                buttonArrowRight_.interactable = true;
            }

            if (buttonArrowLeft_.interactable && buttonArrowRight_.interactable)
            {
                aLeft.SetTrigger(MU3Static.AnimID_In);
                aRight.SetTrigger(MU3Static.AnimID_In);
            }
        }

        /// <summary>
        /// left true means the new page comes in from the left while the old one leaves to the
        /// right; false is the reverse. Repeat requests for the current page and single-page lists
        /// are ignored.
        /// </summary>
        private void nextPage(int page, bool left)
        {
            if (pageIndex_.Total <= 1)
            {
                return;
            }
            if (nextPage_ == page)
            {
                return;
            }
            nextPage_ = page;
            createPage(page1_, nextPage_);
            // After the swap page0_ is the freshly filled incoming page, matching what
            // setPageArrow, end and onFinishMove expect.
            Utility.swap(ref page0_, ref page1_);
            // Cancel stays disabled until onFinishMove, so the dialog cannot close in mid-slide.
            buttonCancel_.Enable = false;
            ContextBase<CommonContext>.Instance.SoundManager.play(Common.Sound.SoundManager.Project.MU3, SoundID.MU3.COMMON_PAGE_SWITCH, 1.0f, false, Common.Sound.Priority.SE);
            if (left)
            {
                page0_.transform.localPosition = PagePositionLeft;
                // Only the incoming page gets onFinishMove, so arrows and the page index update
                // once per slide.
                page0_.moveHorizontal(PagePositionLeft.x, PagePositionCenter.x, MoveTime, false, onFinishMove);
                page1_.moveHorizontal(PagePositionCenter.x, PagePositionRight.x, MoveTime, true);
            }
            else
            {
                page0_.transform.localPosition = PagePositionRight;
                page0_.moveHorizontal(PagePositionRight.x, PagePositionCenter.x, MoveTime, false, onFinishMove);
                page1_.moveHorizontal(PagePositionCenter.x, PagePositionLeft.x, MoveTime, true);
            }
        }

        private void onFinishMove()
        {
            buttonCancel_.Enable = true;
            setPageArrow();
            pageIndex_.Page = nextPage_;
        }

        /// <summary>
        /// A toggle change records the value, switches off any other button on this page that is
        /// still on, then closes the dialog at once. The loop stops at the first null or inactive
        /// button.
        /// </summary>
        void onUpdate(MU3UIToggleSetPage content, int value)
        {
            selectedValue_ = value;
            var buttons = content.Buttons;
            for (int i = 0; i < buttons.Length; ++i)
            {
                if (null == buttons[i] || !buttons[i].gameObject.activeInHierarchy)
                {
                    break;
                }
                if (buttons[i].On)
                {
                    if (selectedValue_ != (int)buttons[i].Value)
                    {
                        buttons[i].set(false);
                    }
                }
            }
            end();
        }

        /// <summary>
        /// Sets the end flag for Update, starts Out and disables every control so no further input
        /// changes selectedValue_.
        /// </summary>
        private void end()
        {
            isEnd_ = true;
            animator_.SetTrigger(MU3Static.AnimID_Out);
            page0_.enableAll(false);
            buttonCancel_.Enable = false;
            buttonArrowLeft_.interactable = false;
            buttonArrowRight_.interactable = false;
        }

        /// <summary>
        /// Does nothing when no OnFinish handler is set.
        /// </summary>
        private void invoke()
        {
            if (null != OnFinish)
            {
                OnFinish(selectedValue_);
            }
        }
    }
}
