/*
 * Runs the exit screen. Start resets the header, plays the exit sounds and picks the first step. A
 * logged-in user with dirty data goes through UpsertUserData, then Logout, then End. A logged-in
 * user with clean data starts at Logout, and a user who is not logged in goes straight to End.
 * mode_ is updated every frame and drives the handlers named after each State. A network error
 * opens a dialog whose callback moves on to the next step, so a failure never blocks leaving. End
 * waits until TotalTime has passed before returning to the Advertise scene.
 */
using System;
using System.Linq;
using CardMaker.Common;
using CardMaker.Common.Sound;
using UnityEngine;
using UnityEngine.SceneManagement;
using CardMaker.MU3.DB;

namespace CardMaker.MU3
{
	/// <summary>
	/// MU3の終了画面
	/// </summary>
	public class Scene_MU3End : MonoBehaviour
	{
		private enum State
		{
			UpsertUserData,
			Logout,
			End,

			Error,
		}

		[SerializeField]
		Canvas canvas_;
		/// <summary>
		/// The minimum time the screen is shown. time_ keeps counting across all states from the
		/// start of the scene.
		/// </summary>
		public const float TotalTime = 6.0f;
		private float time_ = 0.0f;

		private Packet packet_;
		private Mode<Scene_MU3End, State> mode_;

		private bool isExitScene_ = false;

		private void Start()
		{
			CommonContext commonContext = CommonContext.Instance;
			commonContext.stopBGM();
			ContextUI contextUI = commonContext.ContextUI;
			canvas_.worldCamera = contextUI.MainCamera;

			MU3Context ctx = MU3Context.Instance;
			ctx.clearCardCount();

			ctx.UIHeader.DispGameOver = false;
			ctx.UIHeader.Timer.State = 0;
			ctx.UIHeader.ShowUserData = false;
			ctx.UIHeader.ShowLogo = false;
			mode_ = new Mode<Scene_MU3End, State>(this);
			if (ctx.User.IsLogined == true)
			{
				if (ctx.User.Data.IsDirty == true)
				{
					// ユーザーデータの更新を送る
					mode_.set(State.UpsertUserData);
				}
				else
				{
					// 経営ログを送る
					mode_.set(State.Logout);
				}
			}
			else
			{
				// ログインしていない
				mode_.set(State.End);
			}
			isExitScene_ = false;

			SoundManager soundManager = commonContext.SoundManager;
			soundManager.play(SoundManager.Project.MU3, (int)SoundID.MU3.UI_OUT, 1.0f, false, Priority.SE);
			soundManager.play(SoundManager.Project.MU3, (int)SoundID.MU3.SE_11_MU3_EXIT, 1.0f, false, Priority.SE);
		}

		private void Update()
		{
			mode_.update();
		}

		private void updateTime()
		{
			time_ += Time.deltaTime;
			// The clamp stops long network steps from building up time. For example, if the upsert
			// and logout take 8 s, time_ holds at 6, and the first End frame goes past it and
			// exits. If they take 1 s, End waits about 5 s more.
			if (TotalTime < time_)
			{
				time_ = TotalTime;
			}
		}

		private void UpsertUserData_Init()
		{
			MU3Context ctx = MU3Context.Instance;
			packet_ = new PacketUpsertUserAll(ctx.User);
		}

		private void UpsertUserData_Proc()
		{
			updateTime();

			PacketBase.State state = packet_.proc();
			switch (state)
			{
				case PacketBase.State.Done:
					mode_.set(State.Logout);
					break;
				case PacketBase.State.Error:
					// Once the dialog calls back, the flow moves on to Logout, so logout is still
					// tried after a failed upsert.
					MU3Context.Instance.createDialog(CommonStatic.CanvasLayer.Dialog)
					.initialize(TextID.ErrorNetServerShort, 1, onClickErrorUpsert, (float)TimerIDEnum.getValue(TimerID.ErrorShort), 3);
					mode_.set(State.Error);
					break;
			}
		}

		private void UpsertUserData_Term()
		{
			packet_ = null;
		}

		private void onClickErrorUpsert(MU3Dialog dialog, int result)
		{
			mode_.set(State.Logout);
		}

		private void Logout_Init()
		{
			MU3Context ctx = MU3Context.Instance;
			CommonContext commonContext = CommonContext.Instance;
			// The paid credit count is reported with the leave log before it is cleared.
			Aime.sendLogLeave(ctx.User.AimeID, commonContext.AMManager.Credit.Payed);
			commonContext.AMManager.Credit.clearPayed();
			packet_ = new PacketPrinterLogout(ctx.User);
		}

		private void Logout_Proc()
		{
			updateTime();

			PacketBase.State state = packet_.proc();
			switch (state)
			{
				case PacketBase.State.Done:
					mode_.set(State.End);
					break;

				case PacketBase.State.Error:
					MU3Context.Instance.createDialog(CommonStatic.CanvasLayer.Dialog)
					.initialize(TextID.ErrorNetServerShort, 1, onClickError, (float)TimerIDEnum.getValue(TimerID.ErrorShort), 3);
					mode_.set(State.Error);
					break;
			}
		}

		private void Logout_Term()
		{
			packet_ = null;
			// The Done path and the Error callback both leave this state, so login status is reset
			// whether or not the logout packet succeeded.
			MU3Context.Instance.User.LoginStatus = MU3Static.LoginStatus.None;
		}

		private void onClickError(MU3Dialog dialog, int result)
		{
			mode_.set(State.End);
		}

		private void End_Init()
		{
			isExitScene_ = false;
		}

		private void End_Proc()
		{
			time_ += Time.deltaTime;
			// isExitScene_ makes endPlay and loadScene run only once, although Update keeps
			// running until the scene unloads.
			if (TotalTime < time_ && isExitScene_ == false)
			{
				MU3Context.Instance.endPlay();
				CommonContext.Instance.loadScene(Scenes.Scene.Advertise, LoadSceneMode.Single);
				isExitScene_ = true;
			}
		}

		private void Error_Proc()
		{
			// Only the timer advances here. The dialog callback chooses the next state.
			updateTime();
		}
	}
}
