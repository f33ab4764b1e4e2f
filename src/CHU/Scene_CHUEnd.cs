using UnityEngine;
using UnityEngine.SceneManagement;
using CardMaker.Common;
using CardMaker.Common.Sound;
using CardMaker.CHU.DB;

namespace CardMaker.CHU
{
	/// <summary>
	/// End screen: logs the player out and goes back to the Advertise scene. Draws are saved by
	/// the draw page as they happen (UpsertUserGacha), so nothing is left to upsert here.
	/// </summary>
	public class Scene_CHUEnd : MonoBehaviour
	{
		/// <summary>
		/// Logout, then End. Error waits for the dialog callback, which moves on to End.
		/// </summary>
		private enum State
		{
			Logout,
			End,

			Error,
		}

		[SerializeField]
		private Canvas canvas_;

		/// <summary>
		/// Seconds the end screen stays up before the Advertise scene loads. Time spent logging out
		/// counts toward it.
		/// </summary>
		public const float TotalTime = 6.0f;
		private float time_ = 0.0f;

		private Packet packet_;
		private Mode<Scene_CHUEnd, State> mode_;

		private bool isExitScene_ = false;

		private void Start()
		{
			CommonContext commonContext = CommonContext.Instance;
			commonContext.stopBGM();
			canvas_.worldCamera = commonContext.ContextUI.MainCamera;

			CHUContext context = CHUContext.Instance;
			context.UIHeader.DispGameOver = false;
			context.UIHeader.Timer.State = CHUStatic.TimerState.Hidden;
			context.UIHeader.ShowUserData = false;
			context.UIHeader.ShowLogo = false;

			mode_ = new Mode<Scene_CHUEnd, State>(this);
			if (context.User.IsLogined)
			{
				// The leave log takes the paid credit before clearPayed resets it.
				Aime.sendLogLeave(context.User.AimeID, commonContext.AMManager.Credit.Payed);
				mode_.set(State.Logout);
			}
			else
			{
				mode_.set(State.End);
			}
			commonContext.AMManager.Credit.clearPayed();
			isExitScene_ = false;

			SoundManager soundManager = commonContext.SoundManager;
			soundManager.play(SoundManager.Project.CHU, SoundID.CHU.SE_SYSTEM_LOGOUT, 1.0f, false, Priority.SE);
			soundManager.play(SoundManager.Project.CHU, SoundID.CHU.VO_CM_SYSTEM_LOGOUT, 1.0f, false, Priority.SE);
		}

		private void Update()
		{
			mode_.update();
		}

		private void updateTime()
		{
			time_ += Time.deltaTime;
			if (TotalTime < time_)
			{
				time_ = TotalTime;
			}
		}

		private void Logout_Init()
		{
			packet_ = new PacketPrinterLogout(CHUContext.Instance.User);
		}

		private void Logout_Proc()
		{
			updateTime();

			switch (packet_.proc())
			{
				case PacketBase.State.Done:
					mode_.set(State.End);
					break;

				case PacketBase.State.Error:
					CHUContext.createCHUDialog(CommonStatic.CanvasLayer.Dialog)
					.initialize(TextID.ErrorNetServerShort, 1, onClickError, (float)TimerIDEnum.getValue(TimerID.ErrorShort), 3);
					mode_.set(State.Error);
					break;
			}
		}

		/// <summary>
		/// Runs on success and on error, so the login status is cleared whichever way logout ends.
		/// </summary>
		private void Logout_Term()
		{
			packet_ = null;
			CHUContext.Instance.User.LoginStatus = CHUStatic.LoginStatus.None;
		}

		private void onClickError(CHUDialog dialog, int result)
		{
			mode_.set(State.End);
		}

		private void End_Proc()
		{
			time_ += Time.deltaTime;
			if (TotalTime < time_ && isExitScene_ == false)
			{
				CHUContext.Instance.endPlay();
				CommonContext.Instance.loadScene(Scenes.Scene.Advertise, LoadSceneMode.Single);
				isExitScene_ = true;
			}
		}

		private void Error_Proc()
		{
			updateTime();
		}
	}
}
