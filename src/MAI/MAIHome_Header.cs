/*
 * Drives the MAI home screen header: Start creates two return buttons from one prefab and forwards
 * their clicks as scene events to the injected event manager. Page transitions come in through the
 * public To… methods and go to changeState, which records the state and fires the matching
 * animator trigger. The polling methods read the animator's base layer so callers can wait until a
 * slide animation has settled into its loop state. setPlayEventMng must be called before either
 * button is clicked.
 */
namespace CardMaker.MAI
{
    /// <summary>
    /// MAIHomeのヘッダー
    /// </summary>
    public class MAIHome_Header : UnityEngine.MonoBehaviour
    {
        // ここからinspector項目
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject prefabButtonReturn_;
        [UnityEngine.SerializeField]
        private UnityEngine.Animator animator_;
        [UnityEngine.SerializeField]
        private UnityEngine.Transform transButtonReturnTop_;
        [UnityEngine.SerializeField]
        private UnityEngine.Transform transButtonReturnType_;
        /// <summary>
        /// Last requested header transition; changeState uses it only to drop repeated requests and
        /// to choose the animator trigger.
        /// </summary>
        private enum State
        {
            None, Init, Top, SelectTypeFromTop, SelectCharaFromType,
            SelectTypeFromChara, End
        };
        private State state_ = State.None;
        private Common.MU3UIButton btnReturnTop_ = null;
        private Common.MU3UIButton btnReturnType_ = null;

        public MAIHome_Header()
        {
        }


        // MAIPlayEventMngからイベントキューを入れてもらい、イベントブロードキャスト
        private MAIPlayEventMng<Scene_MAIHome.Event> playEventMng_;
        /// <summary>
        /// The click handlers call eventReq on this field without a null check, so it has to be set
        /// before any click.
        /// </summary>
        public void setPlayEventMng(MAIPlayEventMng<Scene_MAIHome.Event> playEventMng)
        {
            playEventMng_ = playEventMng;
        }

        void Start()
        {
            // The anchor's own image is turned off before the button is parented under it.
            Common.Utility.disableImageComponent(transButtonReturnTop_);
            // Both buttons come from the same prefab and differ only in image pattern number and
            // click handler.
            btnReturnTop_ = Common.Utility.Instantiate(prefabButtonReturn_, 
                transButtonReturnTop_, (string)null).GetComponent<Common.MU3UIButton>();
            btnReturnTop_.OnClick = new System.Action<Common.MU3UIButton>(onClickReturnTop);
            btnReturnTop_.GetComponentInChildren<Common.MU3UIImageChanger>().patternNumber = 0.0f;

            Common.Utility.disableImageComponent(transButtonReturnType_);
            btnReturnType_ = Common.Utility.Instantiate(prefabButtonReturn_,
                transButtonReturnType_, (string)null).GetComponent<Common.MU3UIButton>();
            btnReturnType_.OnClick = new System.Action<Common.MU3UIButton>(onClickReturnType);
            btnReturnType_.GetComponentInChildren<Common.MU3UIImageChanger>().patternNumber = 1.0f;

        }
        public bool isMoveRightFromTop()
        {
            return isMove_Sub(false);
        }
        public bool isMoveLeftFromType()
        {
            return isMove_Sub(true);
        }
        /// <summary>
        /// Same polling idea as isMove_Sub, but it waits for the animator to reach Loop_Right_02.
        /// </summary>
        public bool isMovingRightFromType()
        {
            var stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
            if (stateInfo.shortNameHash != AnimName_Right02)
            {
                return true;
            }
            return false;
        }
        public bool isMovingLeftFromChara()
        {
            var stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
            // This compares against the Loop_Right hash.
            if (stateInfo.shortNameHash != AnimName_Right)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads animator layer 0 and returns true while the current state is not the target loop
        /// (Loop_Left when toLeft, otherwise Loop_Right), so callers poll each frame until it
        /// returns false.
        /// </summary>
        public bool isMove_Sub(bool toLeft)
        {
            var stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
            if (toLeft)
            {
                if (stateInfo.shortNameHash != AnimName_Left)
                {
                    return true;
                }
            }
            else
            {
                if (stateInfo.shortNameHash != AnimName_Right)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Hashed once at class load so each poll compares ints rather than strings.
        /// </summary>
        static readonly int AnimName_Left = UnityEngine.Animator.StringToHash("Loop_Left");
        static readonly int AnimName_Right = UnityEngine.Animator.StringToHash("Loop_Right");
        static readonly int AnimName_Right02 = UnityEngine.Animator.StringToHash("Loop_Right_02");

        void Update()
        {
        }

        void onClickReturnTop(Common.MU3UIButton button)
        {
            // The click is not handled here but queued as a scene event for the manager to
            // broadcast.
            playEventMng_.eventReq(Scene_MAIHome.Event.PushGoBackToTop);
        }

        void onClickReturnType(Common.MU3UIButton button)
        {
            playEventMng_.eventReq(Scene_MAIHome.Event.PushGoBackToType);
        }

        public void Init()
        {
            changeState(State.Init);
        }
        public void ToSelectTypeFromTop()
        {
            changeState(State.SelectTypeFromTop);
        }
        public void ToTopPage()
        {
            changeState(State.Top);
        }
        public void ToSelectCharaFromType()
        {
            changeState(State.SelectCharaFromType);
        }
        public void ToSelectTypeFromChara()
        {
            changeState(State.SelectTypeFromChara);
        }
        public void End()
        {
            changeState(State.End);
        }
        private void changeState(State newState)
        {
            // A repeated request returns before setting any trigger, so the same animation is not
            // restarted.
            if (newState == state_)
            {
                return;
            }
            state_ = newState;
            int id = 0;
            switch (state_)
            {
                case State.Init:
                    id = MAIStatic.AnimID_In;
                    // Init plays the In trigger and then records Top right away. A following
                    // ToTopPage is therefore ignored as a duplicate. A second Init call still
                    // fires In again, because the stored state is Top, not Init.
                    state_ = State.Top;
                    break;
                case State.Top:
                    id = MAIStatic.AnimID_Left;
                    break;
                case State.SelectTypeFromTop:
                    id = MAIStatic.AnimID_Right;
                    break;
                case State.SelectCharaFromType:
                    id = MAIStatic.AnimID_In0;
                    break;
                case State.SelectTypeFromChara:
                    id = MAIStatic.AnimID_Out0;
                    break;
                case State.End:
                    id = MAIStatic.AnimID_Out;
                    break;
                default:
                    id = 0;
                    break;
            }
            // An id of 0 means no trigger is set, which is the case for None.
            if (id != 0)
            {
                animator_.SetTrigger(id);
            }
        }
    }
}
