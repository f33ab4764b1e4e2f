using UnityEngine;
using UnityEngine.SceneManagement;
using CardMaker.Common;
using CardMaker.Common.Sound;
using CardMaker.CHU.DB;

namespace CardMaker.CHU
{
	/// <summary>
	/// Draw presentation: plays the draw, shows the cards drawn in the card-get dialog, then hands
	/// over to Scene_CHUGachaSelectPrint. The roll and the save are done by the draw page before
	/// this scene loads, so nothing here talks to the server.
	/// </summary>
	public class Scene_CHUGacha : MonoBehaviour
	{
		private enum State
		{
			Perform,
			CardGet,
			Out,
			End,
		}

		[SerializeField]
		private Canvas canvas_;
		[SerializeField]
		private Animator animatorPerform_;

		private Mode<Scene_CHUGacha, State> mode_;
		private CHUDialog dialog_;

		private void Start()
		{
			mode_ = new Mode<Scene_CHUGacha, State>(this);

			CommonContext commonContext = CommonContext.Instance;
			ContextUI ui = commonContext.ContextUI;
			canvas_.worldCamera = ui.MainCamera;
			ui.Background = ContextUI.BackType.None;

			CHUContext context = CHUContext.Instance;
			CHUUIHeader header = context.UIHeader;
			header.DispGameOver = false;
			header.ShowUserData = false;
			header.Timer.Pause = true;
			header.Timer.State = CHUStatic.TimerState.Hidden;

			context.UIFooter.end();
			context.playBGM(SoundID.CHU.BGM_DRAWING);
		}

		private void Update()
		{
			mode_.update();
		}

		//Perform////////////////////////////////////////////////////////////////////
		private void Perform_Init()
		{
			animatorPerform_.SetTrigger(CHUStatic.AnimID_In);
		}

		private void Perform_Proc()
		{
			// The performance plays once through; its sounds come from CHUPlaySE animation events.
			if (1f <= animatorPerform_.GetCurrentAnimatorStateInfo(0).normalizedTime)
			{
				mode_.set(State.CardGet);
			}
		}

		//CardGet////////////////////////////////////////////////////////////////////
		private void CardGet_Init()
		{
			CHUGachaRollInfo rollInfo = CHUContext.Instance.User.GachaRollInfo;

			SoundManager soundManager = CommonContext.Instance.SoundManager;
			soundManager.play(SoundManager.Project.CHU, SoundID.CHU.SE_RESULT_GET, 1.0f, false, Priority.SE);
			soundManager.play(SoundManager.Project.CHU, SoundID.CHU.VO_CM_RESULT_GET, 1.0f, false, Priority.SE);

			// The dialog's own timeout stands for OK, so the header timer stays hidden here.
			dialog_ = CHUContext.createCHUDialog(CommonStatic.CanvasLayer.Dialog);
			dialog_.initializeCardGet(rollInfo, onClickCardGet, TimerIDEnum.getValue(TimerID.GachaCardGetTimeout));
		}

		private void onClickCardGet(CHUDialog dialog, int selected)
		{
			dialog_ = null;
			mode_.set(State.Out);
		}

		//Out////////////////////////////////////////////////////////////////////////
		private void Out_Init()
		{
			CommonContext.Instance.loadScene(Scenes.Scene.CHUGachaSelectPrint, LoadSceneMode.Additive, onLoadNext);
		}

		private void onLoadNext(int state, Intent intent, AsyncOperation async)
		{
			// Only the loaded signal (2) ends this scene; the next one is then in place under it.
			if (state == 2)
			{
				mode_.set(State.End);
			}
		}

		//End////////////////////////////////////////////////////////////////////////
		private void End_Proc()
		{
			CommonContext.Instance.unloadScene(Scenes.Scene.CHUGacha);
		}
	}
}
