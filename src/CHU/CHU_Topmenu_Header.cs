/*
 * Drives the top-menu header strip. Assigning State fires one animator trigger, and IsLeft and
 * IsRight let callers poll until the animator has actually reached the left or right pose. Start
 * builds the return button from a prefab and routes its clicks to whatever OnClickReturn last
 * stored, so the callback can be set or swapped before or after the button exists.
 */
using UnityEngine;
using CardMaker.Common;

namespace CardMaker.CHU
{
    public class CHU_Topmenu_Header : MonoBehaviour
    {
        public const int State_Init = 0;
        public const int State_Top = 1;
        public const int State_Gacha = 2;
        public const int State_End = 3;

        [SerializeField]
        private GameObject prefabButtonReturn_;
        [SerializeField]
        private Animator animator_;
        [SerializeField]    
        private Transform transButtonReturn_;
        
        private System.Action onClickReturn_;

        private MU3UIButton buttonReturn_;
        /// <summary>
        /// -1 matches none of the State_ constants, so the first assignment of any of them always
        /// passes the equality check below.
        /// </summary>
        private int state_ = -1;

        public int State
        {
            get { return state_; }
            set
            {
                if (value == state_)
                {
                    return;
                }
                state_ = value;
                switch (state_)
                {
                    case State_Init:
                        this.animator_.SetTrigger(CHUStatic.AnimID_In);
                        // Init is never kept. After the In trigger, state_ becomes Top, so a
                        // following State = State_Top returns early and fires no Left trigger.
                        state_ = State_Top;
                        break;
                    case State_Top:
                        this.animator_.SetTrigger(CHUStatic.AnimID_Left);
                        break;
                    case State_Gacha:
                        this.animator_.SetTrigger(CHUStatic.AnimID_Right);
                        break;
                    case State_End:
                        this.animator_.SetTrigger(CHUStatic.AnimID_Out);
                        break;
                }

            }
        }

        /// <summary>
        /// Checks only layer 0's current state. During a transition this still reports the state
        /// being left, so it turns true only once the Left state has been entered.
        /// </summary>
        public bool IsLeft { get { return this.animator_.GetCurrentAnimatorStateInfo(0).shortNameHash == CHUStatic.AnimID_Left; } }
        public bool IsRight { get { return this.animator_.GetCurrentAnimatorStateInfo(0).shortNameHash == CHUStatic.AnimID_Right; } }

        public System.Action OnClickReturn
        {
            set
            {
                this.onClickReturn_ = value;
                if (null != this.buttonReturn_)
                {
                    // Before Start the button is null, so only the callback is stored. A null
                    // callback disables the button.
                    this.buttonReturn_.Enable = (null != value);
                }
            }
        }
        public bool Enable
        {
            set
            {
                if (null != this.buttonReturn_)
                {
                    this.buttonReturn_.Enable = value;
                }
            }
        }

        private void Start()
        {
            Utility.disableImageComponent(this.transButtonReturn_);
            this.buttonReturn_ = Utility.Instantiate(this.prefabButtonReturn_, this.transButtonReturn_).GetComponent<MU3UIButton>();
            this.buttonReturn_.OnClick = this.onClickReturn;
        }
        private void onClickReturn(MU3UIButton button)
        {
            if (null != this.onClickReturn_)
            {
                this.onClickReturn_.Invoke();
            }
        }
    }
}
