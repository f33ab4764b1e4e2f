/*
 * Drives a footer with an animator and one button, which the OK and Print properties share. Start
 * creates the button, then hides both the footer and the button. start() shows the footer and
 * fires the In0 trigger. end() detaches and disables the button and fires Out, and isInEnd() polls
 * layer 0 for the Loop state. Both OK and Print write patterns into the same image changer, 0/1
 * and 2/3 respectively.
 */
using UnityEngine;
using CardMaker.Common;
using System;

namespace CardMaker.MU3
{
    //--------------------------------------------------------------------------------------------------------------------//
    public class MU3UIFooter : MonoBehaviour
    {
        //--------------------------------------------------------------------------------------------------------------------//
        public void start()
        {
            gameObject.SetActive( true );
            animator_.SetTrigger( MU3Static.AnimID_In0 );
            // Clears an Out trigger left over from an earlier end(), so it can't fire right after
            // the In0 transition.
            animator_.ResetTrigger( MU3Static.AnimID_Out );
        }

        public bool isInEnd()
        {
            // True once animator layer 0 is in the state whose short name hash equals AnimID_Loop.
            return MU3Static.AnimID_Loop == animator_.GetCurrentAnimatorStateInfo( 0 ).shortNameHash;
        }

        public void end()
        {
            // The callback is removed so a click arriving after end() does nothing.
            buttonPrint_.OnClick = null;
            buttonPrint_.Enable = false;
            animator_.ResetTrigger( MU3Static.AnimID_In0 );
            animator_.ResetTrigger( MU3Static.AnimID_In1 );
            animator_.SetTrigger( MU3Static.AnimID_Out );
        }

        /// <summary>
        /// ShowButtonOK and ShowButtonPrint both toggle the same button object.
        /// </summary>
        public bool ShowButtonOK { set { buttonPrint_.gameObject.SetActive(value); } }
        public bool EnableButtonOK
        {
            get { return buttonPrint_.Enable; }
            set
            {
                // OK uses pattern 0 when enabled and 1 when disabled. Unlike EnableButtonPrint,
                // this does not update looksEnabled_.
                var enable = value ? 0 : 1;
                imagePrint_.patternNumber = enable;
                buttonPrint_.Enable = value;
            }
        }
        public bool ShowButtonPrint { set { buttonPrint_.gameObject.SetActive( value ); } }
        public bool ButtonPrintInteractative
        {
            // Interactivity is gated by looksEnabled_. For example, after EnableButtonPrint =
            // false, setting this to true still leaves Enable false.
            set { buttonPrint_.Enable = looksEnabled_ && value; }
        }
        public bool EnableButtonPrint
        {
            get { return looksEnabled_; }
            set
            {
                looksEnabled_ = value;
                // Print uses pattern 2 when enabled and 3 when disabled.
                var enable = value ? 2 : 3;
                imagePrint_.patternNumber = enable;
                buttonPrint_.Enable = value;
            }
        }
        public bool ShowArrowLeft { set { arrowLeft_.SetActive( value ); } }
        public bool ShowArrowRight { set { arrowRight_.SetActive( value ); } }

        public void playClickButtonPrint()
        {
            buttonPrint_.playClick();
        }

        public void setButtonPrint(System.Action<MU3UIButton> onClick) { buttonPrint_.OnClick = onClick; }

        public void playAttention(){
            animator_.SetTrigger( MU3Static.AnimID_In1 );
        }

        //--------------------------------------------------------------------------------------------------------------------//
        void Start()
        {
            // Turns off the anchor's own image before the button is spawned under it.
            Utility.disableImageComponent( transButtonPrint_ );
            buttonPrint_ = Utility.Instantiate( prefabButton_, transButtonPrint_ ).GetComponent<MU3UIButton>();
            imagePrint_ = buttonPrint_.GetComponentInChildren<MU3UIImageChanger>();
            buttonPrint_.SEID = 215;
            // The footer stays hidden until start(), and the button until ShowButtonOK or
            // ShowButtonPrint is set.
            gameObject.SetActive( false );
            buttonPrint_.gameObject.SetActive( false );
        }

        [SerializeField] GameObject prefabButton_;
        [SerializeField] Animator animator_;
        [SerializeField] Transform transButtonPrint_;
        [SerializeField] GameObject arrowLeft_;
        [SerializeField] GameObject arrowRight_;
        MU3UIButton buttonPrint_;
        bool looksEnabled_;
        MU3UIImageChanger imagePrint_;
    }
}
