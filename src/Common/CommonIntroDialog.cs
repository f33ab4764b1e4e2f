/*
 * Shows a timed intro panel with a logo chosen by game and a close button, run as a three-step
 * state machine in state_. After the opening animation it enables input, and a close press, a back
 * press or WaitTime seconds without input invokes onClick_ once. end() starts the out animations,
 * and Update destroys the object once the out clip has finished. initialize must run before Start,
 * because Start triggers the logo animator that initialize stores.
 */
namespace CardMaker.Common
{
    using UnityEngine;
    using UnityEngine.UI;

    public class CommonIntroDialog : MonoBehaviour
    {
        #region SerializedMembarValues

        [SerializeField] private GameObject prefabButton_;
        [SerializeField] private Animator animator_;

        [SerializeField] private GameObject prefabLogo_;
        [SerializeField] private Transform transLogo_;
        [SerializeField] private Transform transButton_;
        [SerializeField] private Button buttonBack_;

        #endregion SerializedMembarValues

        public const float InTime = 0.5f;
        public const float WaitTime = 20.0f;

        /// <summary>
        /// Receives this dialog on close; it is invoked at most once, because onClickButton clears
        /// it after the call.
        /// </summary>
        public System.Action<CommonIntroDialog> onClick_;

        private const int State_Init = 0;
        private const int State_Proc = 1;
        private const int State_End = 2;
        /// <summary>
        /// Starts at State_Init (0) as an unassigned int field; only end() moves it to State_End.
        /// </summary>
        private int state_;

        private CommonDialogButton button_;

        private Animator animLogo_;

        /// <summary>
        /// Seconds spent in the current state; it is reset on entering State_Proc, so the WaitTime
        /// countdown starts only once input is enabled.
        /// </summary>
        private float time_ = 0.0f;

        public void initialize(CommonStatic.Game game)
        {
            /* ロゴ生成 */
            GameObject objLogo = Utility.Instantiate(prefabLogo_, transLogo_ );
            Image imageLogo = Utility.findChildRecursive<Image>(objLogo.transform, "Logo");
            // Any value other than the two named cases falls back to the default logo.
            switch ( game )
            {
            case CommonStatic.Game.Ongeki:
                imageLogo.sprite = CommonResourceManager.loadLogo(CommonStatic.Game.Ongeki);
                break;
            case CommonStatic.Game.Chunithm:
                imageLogo.sprite = CommonResourceManager.loadLogo(CommonStatic.Game.Chunithm);
                break;
            default:
                imageLogo.sprite = CommonResourceManager.loadLogo(CommonStatic.Game.Maimai);
                break;
            }
            // Stays null until this runs, and both Start and end() use it.
            animLogo_ = objLogo.GetComponent<Animator>();
        }

        public void end()
        {
            // Repeated calls are ignored, so each out trigger is set only once.
            if ( State_End == state_ ){
                return;
            }
            state_ = State_End;
            animator_.SetTrigger(CommonStatic.AnimID_Out);
            animLogo_.SetTrigger(CommonStatic.AnimID_Out0);
        }

        private void Start()
        {
            Utility.disableImageComponent(transLogo_);
            Utility.disableImageComponent(transButton_);

            animLogo_.SetTrigger(CommonStatic.AnimID_In);

            /* ボタン生成 */
            button_ = Utility.Instantiate(prefabButton_, transButton_ )
                .GetComponent<CommonDialogButton>();
            button_.ButtonType = CommonDialogButton.Type.Close;
            button_.OnClick = onClickButton;
            // The button starts disabled and fully transparent; Update enables it when the intro
            // finishes.
            button_.Enable = false;
            button_.GetComponentInChildren<MU3UICanvasGroupColor>().color = new Color(1, 1, 1, 0);

            // Back is not interactable either, so no input can fire before State_Proc.
            buttonBack_.interactable = false;
            buttonBack_.onClick.AddListener(onClickBack);
        }

        // Update is called once per frame
        private void Update()
        {
            switch ( state_ )
            {
            case State_Init:
                time_ += Time.deltaTime;
                // Leaves the intro when layer 0 reaches the loop state or after InTime (0.5 s),
                // whichever comes first, so a stalled animation cannot block input.
                if ( CommonStatic.AnimID_Loop == animator_.GetCurrentAnimatorStateInfo(0).shortNameHash || InTime < time_ )
                {
                    state_ = State_Proc;
                    time_ = 0.0f;
                    button_.Enable = true;
                    buttonBack_.interactable = true;
                }
                break;
            case State_Proc:
                time_ += Time.deltaTime;
                // time_ keeps growing after this fires, but onClick_ is already null, so the
                // callback does not repeat; state_ stays State_Proc until end() is called.
                if ( WaitTime <= time_ )
                {
                    /* 自動で閉じる */
                    ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 43, 1.0f, false, Sound.Priority.SE);
                    onClickButton(null);
                }
                break;
            case State_End:
            {
                AnimatorStateInfo animStateInfo = animator_.GetCurrentAnimatorStateInfo(0);
                // Destroys only once the out state itself has played through; a normalizedTime of
                // 1.0 is one full pass of the clip.
                if ( CommonStatic.AnimID_Out == animStateInfo.shortNameHash && 1.0f <= animStateInfo.normalizedTime )
                {
                    Destroy(gameObject);
                }
                break;
            }
            default:
                break;
            }
        }

        private void onClickButton(MU3UIButton button)
        {
            // A null button means the call came from the timeout or the back button, which have no
            // button to disable.
            if ( null != button )
            {
                button.Enable = false;
            }
            if ( null != onClick_ )
            {
                onClick_(this);
                onClick_ = null;
            }
        }

        private void onClickBack()
        {
            // The sound plays only while the close button is active, so a second back press is
            // silent, and by then onClickButton has nothing left to call.
            if (button_.Enable)
            {
                ContextBase<CommonContext>.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 43, 1.0f, false, Sound.Priority.SE);
                button_.Enable = false;
            }
            onClickButton(null);
        }
    }
}
