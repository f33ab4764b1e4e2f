/*
 * Shows one image with an OK button and runs a callback once dismissed. Call initialize first: it
 * creates the button, sets the sprite and plays the In animation. A click, or destroy while still
 * open, sets state_ to 1 and triggers Out. Update then waits for that animation to finish before
 * calling onFinish_ and destroying the object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CardMaker.Common
{
    public class CommonInformationDialog : MonoBehaviour
    {
        [SerializeField]
        private Animator animator_;

        [SerializeField]
        private GameObject prefabButton_;

        [SerializeField]
        private Transform transButton_;

        [SerializeField]
        private Image image_;

        private Action onFinish_;

        private CommonDialogButton button_;

        /// <summary>
        /// 0 means open and 1 means closing. Update only acts on 1.
        /// </summary>
        private int state_;

        // ------------------------- public methods -------------------------
        public void initialize(Sprite sprite, Action onFinish)
        {
            onFinish_ = onFinish;
            button_ = Utility.Instantiate(prefabButton_, transButton_, null).GetComponent<CommonDialogButton>();
            button_.ButtonType = CommonDialogButton.Type.OK;
            button_.OnClick = onClick;

            image_.sprite = sprite;

            animator_.SetTrigger(CommonStatic.AnimID_In);
        }

        public void destroy()
        {
            // The state check keeps a second close from restarting the Out animation.
            if(state_ == 0)
                onClick(null);
        }

        // ------------------------- private methods -------------------------
        void Update()
        {
            int state = this.state_;

            if(state != 1)
                return;

            AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);

            if(stateInfo.shortNameHash == CommonStatic.AnimID_Out)
            {
                // normalizedTime reaches 1 when the Out clip has played through once. Only then do
                // the callback and destruction run.
                if(1.0f <= stateInfo.normalizedTime)
                {
                    if(onFinish_ != null)
                    {
                        onFinish_();
                    }

                    Destroy(gameObject);
                }
            }
        }

        void onClick(MU3UIButton button)
        {
            // button_ is null if destroy is called before initialize.
            if(null != button_)
                button_.Enable = false;

            this.state_ = 1;
            this.animator_.SetTrigger(CommonStatic.AnimID_Out);
        }
    }
}
