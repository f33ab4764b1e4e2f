/*
 * Shows the available gacha entries as pages of banners and turns a press of the draw button into
 * onEnd_(Result.ToGacha). Start copies the gacha list once from CommonContext's CHUGachaContext,
 * works out the page count and builds the draw and arrow buttons. The arrows page through the list
 * with wraparound, redrawing it each time through setBannerPage. mode_ holds the In, Proc and Out
 * states, whose _Init and _Proc methods drive animatorGatcha_. The draw button stays disabled
 * whenever the copied list is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;
using CardMaker.Common;
using CardMaker.Common.Sound;

namespace CardMaker.CHU
{
    public class CHU_Topmenu_Top : MonoBehaviour
    {
        public enum Result
        {
            ToGacha,
        }
        private enum State
        {
            Idle,
            In,
            Proc,
            Out
        }
        /// <summary>
        /// Pattern numbers of the draw button artwork.
        /// </summary>
        private enum PrintButtonState
        {
            ToPrintGacha,
            NoGacha,
        }

        [System.Serializable]
        struct Banner
        {
            public GameObject base_;
            public Image image_;
            public TextMeshProUGUI textData_;
        }

        [SerializeField]
        private GameObject prefabButtonPrint_;
        [SerializeField]
        private GameObject prefabButtonArrow_;
        [SerializeField]
        private Transform transButtonGacha_;
        [SerializeField]
        private Transform transArrowLeft_;
        [SerializeField]
        private Transform transArrowRight_;
        [SerializeField]
        private Transform transGachaOff_;
        [SerializeField]
        private Animator animatorGatcha_;
        [SerializeField]
        private Banner[] banners_;
        [SerializeField]
        private CHUUIPageIndex2 pageIndex_;

        /// <summary>
        /// Set by the owning scene; while it is null, draw presses do nothing.
        /// </summary>
        public System.Action<Result> onEnd_;

        private MU3UIButton buttonGatcha_;
        private Mode<CHU_Topmenu_Top, State> mode_;
        private Button buttonLeft_;
        private Button buttonRight_;



        /// <summary>
        /// Checked before onEnd_ is raised and closed by endDialog; while it is non-null, draw
        /// presses are ignored.
        /// </summary>
        private CHUDialog dialog_;
        private CHUGameGacha[] gachaList_;

        #region public function
        public void In()
        {
            this.mode_.set(State.In);
        }
        public void Out()
        {
            // Closes any dialog and locks the draw button before the Out animation starts, so
            // nothing can be pressed while the page slides out.
            this.endDialog();
            this.buttonGatcha_.Enable = false;
            this.mode_.set(State.Out);
        }
        public void setAllButtonEnable(bool toEnable)
        {
            // The draw button is enabled only when both the request is true and the list is
            // non-empty; otherwise it is disabled and any open dialog is closed. The arrows only
            // toggle their Button component, so the visibility set by setBannerPage is left
            // untouched.
            if (toEnable == true && isExistValidGacha() == true)
            {
                this.buttonGatcha_.Enable = true;
            }
            else
            {
                this.buttonGatcha_.Enable = false;
                this.endDialog();
            }
            this.buttonLeft_.enabled = toEnable;
            this.buttonRight_.enabled = toEnable;
        }
        #endregion

        #region unity function
        private void Start()
        {
            var uiContext = CommonContext.Instance.ContextUI;
            var context = CommonContext.Instance;
            Utility.disableImageComponent(this.transButtonGacha_);
            this.buttonGatcha_ = Utility.Instantiate(this.prefabButtonPrint_, this.transButtonGacha_).GetComponent<MU3UIButton>();
            // The artwork starts on the draw pattern and the button starts disabled; In_Proc
            // enables it once the In animation has reached its loop.
            buttonGatcha_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = (int)PrintButtonState.ToPrintGacha;
            this.buttonGatcha_.Enable = false;
            this.buttonGatcha_.OnClick = this.onClickGatcha;

            // バナー切り替わり
            Utility.disableImageComponent(this.transArrowRight_);
            Utility.disableImageComponent(this.transArrowLeft_);
            this.buttonRight_ = Utility.Instantiate(this.prefabButtonArrow_, this.transArrowRight_).GetComponent<Button>();
            this.buttonLeft_ = Utility.Instantiate(this.prefabButtonArrow_, this.transArrowLeft_).GetComponent<Button>();
            // Both arrows come from one prefab, and the left one is turned 180 degrees to point
            // the other way. Both stay hidden until setBannerPage finds more than one page.
            this.buttonLeft_.transform.localRotation = Quaternion.Euler(0, 0, 180);
            this.buttonRight_.gameObject.SetActive(false);
            this.buttonLeft_.gameObject.SetActive(false);

            // ガチャ設定
            CHUGachaContext gachaContext = context.CHUGachaContext;
            List<CHUGameGacha> gachaList = gachaContext.GachaList;
            // This is a snapshot taken at Start; later changes to the context's list do not reach
            // the banners.
            this.gachaList_ = gachaList.ToArray();

            // ガチャ
            if (isExistValidGacha() == true)
            {
                this.transGachaOff_.gameObject.SetActive(false);

                // バナー切り替わり
                int num = this.gachaList_.Length / this.banners_.Length;
                if (num * this.banners_.Length < this.gachaList_.Length || num <= 0)
                {
                    num++;
                }
                this.pageIndex_.initialize(0, num);
                // Arrow listeners are added only in this branch, so with an empty list the arrows
                // never get handlers.
                this.buttonLeft_.onClick.AddListener(() => { onClickGachaBannerLeft(); });
                this.buttonRight_.onClick.AddListener(() => { onClickGachaBannerRight(); });
                setBannerPage();
            }
            else
            {
                this.transGachaOff_.gameObject.SetActive(true);
                this.pageIndex_.gameObject.SetActive(false);
                buttonGatcha_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = (int)PrintButtonState.NoGacha;
            }

            this.mode_ = new Mode<CHU_Topmenu_Top, State>(this);
        }
        private void Update()
        {
            mode_.update();
        }
        #endregion

        #region state function
        private void In_Init()
        {
            this.animatorGatcha_.SetTrigger(CHUStatic.AnimID_In);
            // Enables the draw button at once when the list is non-empty; In_Proc sets it again
            // once the animation settles.
            this.setAllButtonEnable(true);
        }
        private void In_Proc()
        {
            // Waits on layer 0 until the In animation has handed over to its Loop state, then
            // moves to Proc.
            if (this.animatorGatcha_.GetCurrentAnimatorStateInfo(0).shortNameHash == CHUStatic.AnimID_Loop)
            {
                if (isExistValidGacha() == true)
                {
                    this.buttonGatcha_.Enable = true;
                }
                else
                {
                    this.buttonGatcha_.Enable = false;
                }
                this.mode_.set(State.Proc);
            }
        }
        private void Proc_Init() { }
        private void Proc_Proc() { }
        private void Out_Init()
        {
            this.animatorGatcha_.SetTrigger(CHUStatic.AnimID_Out);
        }
        private void Out_Proc() { }
        #endregion

        public void endDialog()
        {
            if (null != this.dialog_)
            {
                this.dialog_.end(true);
                this.dialog_ = null;
            }
        }

        private void onClickGatcha(MU3UIButton button)
        {
            if (null != this.dialog_)
            {
                return;
            }
            if (null != this.onEnd_)
            {
                this.onEnd_.Invoke(Result.ToGacha);
            }
        }

        private void setBannerPage()
        {
            int page = this.pageIndex_.Page;
            // Fills the banner slots from this page's slice of the list and hides the remaining
            // slots. With 3 slots and 7 entries, page 2 gives start 6 and end min(9, 7) = 7, so
            // slot 0 shows entry 6 and slots 1 and 2 are hidden.
            int start = page * banners_.Length;
            int end = Mathf.Min(start + banners_.Length, this.gachaList_.Length);
            int count = 0;
            for (int i = start; i < end; i++)
            {
                Sprite bannerImage = CHUResourceManager.loadGachaBannerImage(this.gachaList_[i].ID, CHUResourceManager.UIResourceSize.S);

                this.banners_[count].base_.SetActive(true);
                this.banners_[count].image_.sprite = bannerImage;
                this.banners_[count].textData_.text = this.gachaList_[i].ToTermString();
                count++;
            }
            for (; count < this.banners_.Length; count++)
            {
                this.banners_[count].base_.SetActive(false);
            }
            // The arrows appear only with two or more pages, and each page change replays their In
            // animation.
            if (this.pageIndex_.Total <= 1)
            {
                this.buttonLeft_.gameObject.SetActive(false);
                this.buttonRight_.gameObject.SetActive(false);
            }
            else
            {
                this.buttonLeft_.gameObject.SetActive(true);
                this.buttonRight_.gameObject.SetActive(true);
                this.buttonLeft_.GetComponent<Animator>().SetTrigger(CHUStatic.AnimID_In);
                this.buttonRight_.GetComponent<Animator>().SetTrigger(CHUStatic.AnimID_In);
            }
        }
        private void onClickGachaBannerLeft()
        {
            this.onClickGachaBanner_sub(false);
        }
        private void onClickGachaBannerRight()
        {
            this.onClickGachaBanner_sub(true);
        }
        private void onClickGachaBanner_sub(bool isMoveRight)
        {
            SoundManager soundManager = CommonContext.Instance.SoundManager;
            soundManager.play(SoundManager.Project.CHU, (int)ButtonSound.Change, 1f, false, Priority.SE);

            // Moves one page and wraps at both ends. With 3 pages, left from page 0 gives -1 and
            // becomes 2; right from page 2 gives 3 and becomes 0.
            int targetPageNum = isMoveRight ? this.pageIndex_.Page + 1 : this.pageIndex_.Page - 1;

            if (targetPageNum < 0)
            {
                targetPageNum = this.pageIndex_.Total - 1;
            }
            if (this.pageIndex_.Total <= targetPageNum)
            {
                targetPageNum = 0;
            }

            this.pageIndex_.Page = targetPageNum;
            this.setBannerPage();
        }

        private bool isExistValidGacha()
        {
            // A null list, as before Start has copied it, counts the same as an empty one.
            if (this.gachaList_ == null || this.gachaList_.Length <= 0) {
                return false;
            }

            return true;
        }
    }
}
