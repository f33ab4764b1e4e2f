/*
 * Shows a paged comic volume in a timed dialog that closes by itself. create loads page 0, builds
 * the OK button and the arrow buttons, sets up the page index and hooks up swiping. Update waits
 * for the In animation's loop clip before enabling OK, then counts time_ down and triggers Out on
 * timeout or a print-queue network error. After Out finishes it calls onEnd_ and destroys itself.
 * Arrow clicks and swipes go through createPage, which starts a coroutine that slides two page
 * images: slot 0 holds the incoming page and slot 1 the outgoing one. Sprites are loaded on first
 * use and cached in pages_.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CardMaker.Common;
using CardMaker.Common.Sound;

namespace CardMaker.MU3
{
    public class MU3UIComicDialog : MonoBehaviour
    {
        /// <summary>
        /// The three page-image slot positions; left and right sit one page width (1020) either
        /// side of centre, which the slide coroutines use as the distance between neighbouring
        /// pages.
        /// </summary>
        public static readonly Vector3 Position_Center = new Vector3(0.0f, 0.0f, 0.0f);
        public static readonly Vector3 Position_Left = new Vector3(-1020.0f, 0.0f, 0.0f);
        public static readonly Vector3 Position_Right = new Vector3(1020.0f, 0.0f, 0.0f);
        [SerializeField]
        private GameObject prefabButton_ = null;
        [SerializeField]
        private GameObject prefabArrow_ = null;
        [SerializeField]
        private Animator animator_ = null;
        [SerializeField]
        private Image[] pageImages_ = null;
        [SerializeField]
        private TextMeshProUGUI textVolume_ = null;
        [SerializeField]
        private MU3UIPageIndex pageIndex_ = null;
        [SerializeField]
        protected Swipe swipe_;
        [SerializeField]
        protected Transform transArrowLeft_ = null;
        [SerializeField]
        protected Transform transArrowRight_ = null;
        [SerializeField]
        private Transform transOK_ = null;

        private const int State_Init = 0;
        private const int State_Proc = 1;
        private const int State_End = 2;
        /// <summary>
        /// Length of one page slide in seconds; it is also the end time of both easing curves built
        /// in Start.
        /// </summary>
        public const float TransitionTime = 0.3f;
        /// <summary>
        /// Seconds left before the dialog closes by itself; it is counted down only in State_Proc.
        /// </summary>
        private float time_ = 0.0f;
        private int state_ = State_Init;
        private Action onEnd_ = null;
        private MU3UIButton button_ = null;
        private Button buttonArrowLeft_ = null;
        private Button buttonArrowRight_ = null;
        private MU3ComicVolume comicVolume_ = null;
        /// <summary>
        /// Per-page sprite cache indexed by page number; a null entry means that page has not been
        /// loaded yet.
        /// </summary>
        private Sprite[] pages_ = null;
        private int currentPage_ = 0;

        /// <summary>
        /// Both curves ease from 0 to ±1020 over TransitionTime and are built in Start, so a slide
        /// needs Start to have run.
        /// </summary>
        protected AnimationCurve animCurveToLeft_ = null;
        protected AnimationCurve animCurveToRight_ = null;

        /// <summary>
        /// Update dereferences button_ once the loop clip plays, so create has to have run by then;
        /// time is the display duration in seconds and onEnd is called just before destruction.
        /// </summary>
        public void create(MU3ComicVolume comicVolume, float time, Action onEnd)
        {
            Utility.disableImageComponent(transOK_);
            Utility.disableImageComponent(transArrowLeft_);
            Utility.disableImageComponent(transArrowRight_);
            comicVolume_ = comicVolume;
            onEnd_ = onEnd;
            button_ = Utility.Instantiate<MU3UIButton>(prefabButton_, transOK_);
            button_.OnClick = onClick;
            // OK stays disabled until Update sees the loop clip, so the dialog cannot be closed
            // during the In animation.
            button_.Enable = false;
            time_ = time;
            textVolume_.text = comicVolume_.Title;
            pageIndex_.initialize(0, comicVolume.NumPages, (bool selected, Image icon) =>
            {
                // The selected page's icon gets Pattern0 and every other icon gets Pattern1.
                icon.GetComponentInChildren<MU3UIImageChanger>().patternNumber = selected ? (int)MU3UIImageChanger.Patterns.Pattern0 : (int)MU3UIImageChanger.Patterns.Pattern1;
            }, true);

            pages_ = new Sprite[comicVolume.NumPages];
            buttonArrowLeft_ = Utility.Instantiate(prefabArrow_, transArrowLeft_).GetComponent<Button>();
            // One arrow prefab serves both sides; the left copy is rotated 180 degrees to point
            // the other way.
            buttonArrowLeft_.transform.localRotation = Quaternion.Euler(0, 0, 180.0f);
            buttonArrowRight_ = Utility.Instantiate(prefabArrow_, transArrowRight_).GetComponent<Button>();
            // Both arrows start non-interactable; setPageArrow enables them when the volume has
            // more than one page.
            buttonArrowLeft_.interactable = false;
            buttonArrowRight_.interactable = false;
            buttonArrowLeft_.onClick.AddListener(onClickLeftArrow);
            buttonArrowRight_.onClick.AddListener(onClickRightArrow);
            setPageArrow();

            pageImages_[0].sprite = load(0);
            // Slot 1 stays hidden until a page change needs it for the outgoing page.
            pageImages_[1].gameObject.SetActive(false);

            swipe_.onAction_ = onSwipe;
        }

        void Start()
        {
            animCurveToRight_ = AnimationCurve.EaseInOut(0, Position_Center.x, TransitionTime, Position_Right.x);
            animCurveToLeft_ = AnimationCurve.EaseInOut(0, Position_Center.x, TransitionTime, Position_Left.x);
            ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, 226, 1.0f, false, Priority.SE);
        }

        void Update()
        {
            switch (state_)
            {
                case State_Init:
                    {
                        if (AnimatorState.stateEquals(animator_, MU3Static.AnimID_Loop))
                        {
                            state_ = State_Proc;
                            button_.Enable = true;
                        }
                        break;
                    }
                case State_Proc:
                    {
                        time_ -= Time.deltaTime;
                        // Either timeout or a network error in the header's print queue starts the
                        // same close path as the OK button.
                        if (time_ <= 0.0f || MU3Context.Instance.UIHeader.PrintQueue.NetworkErrored)
                        {
                            state_ = State_End;
                            animator_.SetTrigger(MU3Static.AnimID_Out);
                        }
                        break;
                    }
                case State_End:
                    {
                        if (AnimatorState.isEnd(animator_, MU3Static.AnimID_Out, 1.0f))
                        {
                            if (onEnd_ != null)
                            {
                                onEnd_();
                            }
                            GameObject.Destroy(gameObject);
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// The request is passed through Utility.rotate with the page count. Nothing happens if the
        /// result equals the current page.
        /// </summary>
        private void createPage(int page)
        {
            int newPage = Utility.rotate(page, comicVolume_.NumPages);
            if (newPage == currentPage_)
            {
                return;
            }
            // The new page goes into slot 0 and the previous one into slot 1, matching what the
            // slide coroutines expect.
            int prevPage = currentPage_;
            currentPage_ = newPage;
            pageImages_[0].gameObject.SetActive(true);
            pageImages_[1].gameObject.SetActive(true);
            pageImages_[0].sprite = load(currentPage_);
            pageImages_[1].sprite = load(prevPage);
            // Stopping any running slide keeps two coroutines from moving the same images at once.
            StopAllCoroutines();
            // The direction comes from the requested, unrotated page, so a left press goes through
            // toLeftPage even when the rotated result is the last page.
            if (prevPage < page)
            {
                StartCoroutine(toRightPage());
            }
            else if (page < prevPage)
            {
                StartCoroutine(toLeftPage());
            }
            else
            {
                setPageArrow();
                pageImages_[0].transform.localPosition = Position_Center;
                pageImages_[1].gameObject.SetActive(false);
                pageIndex_.Page = currentPage_;
            }
        }

        /// <summary>
        /// Loads a page sprite through MU3ResourceManager on first request and reuses the cached
        /// sprite afterwards.
        /// </summary>
        private Sprite load(int page)
        {
            if (null != pages_[page])
            {
                return pages_[page];
            }
            pages_[page] = MU3ResourceManager.loadComicImage(comicVolume_.getPage(page).id_);
            return pages_[page];
        }

        /// <summary>
        /// Unlike the filter dialog, the arrows here do not depend on the current page: both are
        /// enabled when there is more than one page and disabled otherwise. The In trigger fires
        /// only when both end up interactable.
        /// </summary>
        private void setPageArrow()
        {
            var aLeft = buttonArrowLeft_.GetComponent<Animator>();
            var aRight = buttonArrowRight_.GetComponent<Animator>();
            if (pageIndex_.Total <= 1)
            {
                aLeft.SetInteger(MU3Static.AnimID_State, MU3UIButton.State_Disable);
                buttonArrowLeft_.interactable = false;
                aRight.SetInteger(MU3Static.AnimID_State, MU3UIButton.State_Disable);
                buttonArrowRight_.interactable = false;
            }
            else
            {
                aLeft.SetInteger(MU3Static.AnimID_State, MU3UIButton.State_Enable);
                buttonArrowLeft_.interactable = true;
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
        /// Slides the old page from centre to the left while the new page follows one width behind
        /// it. For example, at half of TransitionTime the curve gives -510, so the old page sits at
        /// -510 and the new one at 510.
        /// </summary>
        private IEnumerator toRightPage()
        {
            // Disabling the arrows blocks further clicks and swipes during the slide, since the
            // handlers check interactable.
            buttonArrowLeft_.interactable = false;
            buttonArrowRight_.interactable = false;

            Vector3 posNext = Position_Right;
            Vector3 posPrev = Position_Center;
            pageImages_[0].transform.localPosition = posNext;
            pageImages_[1].transform.localPosition = posPrev;
            float time = 0;
            // The last step can run past TransitionTime, so both images are snapped to their final
            // positions after the loop.
            while (time < TransitionTime)
            {
                time += Time.deltaTime;
                posPrev.x = animCurveToLeft_.Evaluate(time);
                posNext.x = posPrev.x + Position_Right.x;
                pageImages_[0].transform.localPosition = posNext;
                pageImages_[1].transform.localPosition = posPrev;
                yield return null;
            }
            pageImages_[0].transform.localPosition = Position_Center;
            pageImages_[1].transform.localPosition = Position_Left;
            // The arrows are re-enabled, slot 1 is hidden and the page index is updated only after
            // the slide ends.
            setPageArrow();
            pageImages_[1].gameObject.SetActive(false);
            pageIndex_.Page = currentPage_;
        }

        /// <summary>
        /// Mirror of toRightPage: the old page eases from centre to the right and the new page
        /// follows 1020 behind it, arriving at centre.
        /// </summary>
        private IEnumerator toLeftPage()
        {
            buttonArrowLeft_.interactable = false;
            buttonArrowRight_.interactable = false;

            Vector3 posNext = Position_Left;
            Vector3 posPrev = Position_Center;
            pageImages_[0].transform.localPosition = posNext;
            pageImages_[1].transform.localPosition = posPrev;
            float time = 0;
            while (time < TransitionTime)
            {
                time += Time.deltaTime;
                posPrev.x = animCurveToRight_.Evaluate(time);
                posNext.x = posPrev.x + Position_Left.x;
                pageImages_[0].transform.localPosition = posNext;
                pageImages_[1].transform.localPosition = posPrev;
                yield return null;
            }
            pageImages_[0].transform.localPosition = Position_Center;
            pageImages_[1].transform.localPosition = Position_Right;
            setPageArrow();
            pageImages_[1].gameObject.SetActive(false);
            pageIndex_.Page = currentPage_;
        }

        private void onClick(MU3UIButton button)
        {
            // The button is disabled before the state check, so it ends up disabled even if
            // closing had already started from a timeout.
            button.Enable = false;
            if (State_End == state_)
            {
                return;
            }

            animator_.SetTrigger(MU3Static.AnimID_Out);
            state_ = State_End;
        }

        private void onClickLeftArrow()
        {
            if (!buttonArrowLeft_.interactable)
            {
                return;
            }
            ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, SoundID.MU3.COMMON_PAGE_SWITCH, 1.0f, false, Priority.SE);
            createPage(currentPage_ - 1);
        }

        private void onClickRightArrow()
        {
            if (!buttonArrowRight_.interactable)
            {
                return;
            }
            ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, SoundID.MU3.COMMON_PAGE_SWITCH, 1.0f, false, Priority.SE);
            createPage(currentPage_ + 1);
        }

        private void onSwipe(Swipe.Axis axis, float distance)
        {
            if (axis != Swipe.Axis.Horizontal)
            {
                return;
            }
            // A positive distance goes to the previous page through the left arrow; zero or
            // negative goes to the next page. Each direction is taken only while its arrow is
            // interactable.
            if (0.0f < distance)
            {
                if (buttonArrowLeft_.interactable)
                {
                    onClickLeftArrow();
                }
            }
            else
            {
                if (buttonArrowRight_.interactable)
                {
                    onClickRightArrow();
                }
            }
        }
    }
}
