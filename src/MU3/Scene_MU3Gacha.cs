/*
 * Runs the gacha scene. Start hides both canvases and quiets the shared header, footer and music,
 * and a cutscene then hands control back through onEndCutscene, which shows the card-open UI and
 * the background. Each UI piece reports completion through a callback that destroys it and chooses
 * the next step: card selection, or loading another scene additively. mode_ tracks the current
 * State throughout. Once the loaded scene reports state 2, the background plays Out, and Wait_Proc
 * unloads this scene when that animation finishes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CardMaker.MU3
{
    public class Scene_MU3Gacha : MonoBehaviour
    {
        [SerializeField]
        private GameObject prefabGachaCutscene_ = null;
        [SerializeField]
        private GameObject prefabGachaCardOpen_ = null;
        [SerializeField]
        private GameObject prefabGachaCardSelection_ = null;
        [SerializeField]
        private GameObject prefabBackground_ = null;
        [SerializeField]
        private Animator animatorScreenEffect_ = null;
        [SerializeField]
        private Canvas canvasMain_ = null;
        [SerializeField]
        private Canvas canvasBackground_ = null;

        /// <summary>
        /// State machine for this component, stepped once per frame from Update; the callbacks
        /// switch it with mode_.set.
        /// </summary>
        private Common.Mode<Scene_MU3Gacha, State> mode_;
        /// <summary>
        /// Created in onEndCutscene. onLoad and Wait_Proc use it, and those are reached only after
        /// card open, so it is set by then.
        /// </summary>
        private Animator animatorBackground_;
        private MU3UIGachaOpenCard cardOpen_;
        private MU3UIGachaCardSelection cardSelection_;

        /////////////////////////////////////////////////////////////////////////////////
        // private proc list

        private void Start()
        {
            mode_ = new Common.Mode<Scene_MU3Gacha, State>(this);

            // initialize
            var contextCommon = Common.CommonContext.Instance;
            Common.ContextUI contextUI = contextCommon.ContextUI;
            contextUI.Background = Common.ContextUI.BackType.None;

            var contextMU3 = MU3Context.Instance;
            MU3UIHeader header = contextMU3.UIHeader;
            header.DispGameOver = false;
            header.ShowUserData = false;
            header.hideLogoImmediate();
            header.Timer.Pause = true;
            header.Timer.State = 0;

            canvasMain_.worldCamera = contextUI.MainCamera;
            canvasBackground_.worldCamera = contextUI.MainCamera;
            // Both canvases stay hidden during the cutscene; onEndCutscene turns them back on.
            canvasMain_.gameObject.SetActive(false);
            canvasBackground_.gameObject.SetActive(false);

            contextMU3.UIFooter.end();
            contextCommon.stopBGM();
        }

        private void Update()
        {
            mode_.update();
        }

        private void onEndCutscene()
        {
            canvasMain_.gameObject.SetActive(true);
            canvasBackground_.gameObject.SetActive(true);

            // Parented under the main canvas that was just activated; its OnEnd callback continues
            // the flow in onEndCardOpen.
            cardOpen_ = Common.Utility.Instantiate<MU3UIGachaOpenCard>(prefabGachaCardOpen_, canvasMain_.transform);
            cardOpen_.OnEnd = onEndCardOpen;

            animatorScreenEffect_.gameObject.SetActive(false);

            // Music starts only after the cutscene, since Start stopped it.
            Common.ContextBase<Common.CommonContext>.Instance.playBGM(Common.Sound.SoundManager.Project.MU3, 375);

            // The background is built here rather than in Start and gets its In trigger
            // immediately; its Out trigger later marks the scene's exit.
            animatorBackground_ = Common.Utility.Instantiate<Animator>(prefabBackground_, canvasBackground_.transform);
            animatorBackground_.SetTrigger(MU3Static.AnimID_In);

            mode_.set(State.Open);
        }

        private void Cutscene_Init()
        {
            MU3UIGachaCutscene cutscene = Common.Utility.Instantiate<MU3UIGachaCutscene>(prefabGachaCutscene_, transform);
            // As first sibling it is drawn before, and so behind, the other children of this
            // object.
            cutscene.transform.SetAsFirstSibling();

            // The screen-effect animator is handed to the cutscene and is deactivated in
            // onEndCutscene once the cutscene reports completion.
            cutscene.initialize(animatorScreenEffect_, onEndCutscene);
        }


        private void onEndCardOpen()
        {
            Common.Utility.destroyGameObject(ref cardOpen_);

            var contextCommon = Common.CommonContext.Instance;

            MU3GachaRollInfo rollInfo = MU3Context.Instance.User.GachaRollInfo;

            // A free roll skips card selection and returns straight to Home.
            if (rollInfo.FreeGacha)
            {
                contextCommon.loadScene(Common.Scenes.Scene.MU3Home, LoadSceneMode.Additive, onLoadHome);
            }
            else
            {
                cardSelection_ = Common.Utility.Instantiate<MU3UIGachaCardSelection>(prefabGachaCardSelection_, canvasMain_.transform);
                cardSelection_.OnEnd = onEndCardSelection;

                mode_.set(State.Select);
            }
        }

        private void onEndCardSelection(int numPrints)
        {
            Common.Utility.destroyGameObject(ref cardSelection_);

            // Negative goes to Error, positive loads print customize and zero returns Home; for
            // example, numPrints 2 loads MU3PrintCustomize.
            if (numPrints < 0)
            {
                mode_.set(State.Error);
                return;
            }

            var contextCommon = Common.CommonContext.Instance;

            if (0 < numPrints)
            {
                contextCommon.loadScene(Common.Scenes.Scene.MU3PrintCustomize, LoadSceneMode.Additive, onLoad);
            }
            else
            {
                contextCommon.loadScene(Common.Scenes.Scene.MU3Home, LoadSceneMode.Additive, onLoadHome);
            }
        }

        private void Wait_Proc()
        {
            const float endTime = 1.0f;
            // Waits for the background's Out animation, started in onLoad, to reach end time 1.0
            // before this scene unloads itself.
            if (Common.AnimatorState.isEnd(animatorBackground_, MU3Static.AnimID_Out, endTime))
            {
                Common.ContextBase<Common.CommonContext>.Instance.unloadScene(Common.Scenes.Scene.MU3Gacha);
            }
        }


        /// <summary>
        /// Unlike the other exits, MU3End is loaded with no additive mode or callback, so the
        /// background's Out animation and the Wait unload are not used on this path.
        /// </summary>
        private void Error_Init()
        {
            // 直接EndPopへ飛ばす
            Common.ContextBase<Common.CommonContext>.Instance.loadScene(Common.Scenes.Scene.MU3End);
        }

        private void onLoad(int state, Common.Intent intent, AsyncOperation asyncOp)
        {
            // Any state other than 2 is ignored. On 2 the background starts Out, and Wait_Proc
            // then waits for it to finish before unloading this scene.
            if (state == 2)
            {
                animatorBackground_.SetTrigger(MU3Static.AnimID_Out);
                mode_.set(State.Wait);
            }
        }
        private void onLoadHome(int state, Common.Intent intent, AsyncOperation asyncOp)
        {
            if (state == 2)
            {
                // Home adds its own music first, then shares the exit in onLoad, which repeats the
                // state check.
                Common.ContextBase<Common.CommonContext>.Instance.playBGM(Common.Sound.SoundManager.Project.MU3, 233);
                onLoad(state, intent, asyncOp);
            }
        }


        private enum State
        {
            Cutscene,
            Open,
            Select,
            Wait,
            End,
            Error,
        }
    }
}
