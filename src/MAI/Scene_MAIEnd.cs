/*
 * Runs the end-of-play screen. It stops the music and hides header info, and for a logged-in user
 * sends a leave log and a printer logout. Once time_ passes TotalTime, it ends the play and loads
 * the advertise scene. time_ keeps counting across Logout, Error and End, and the first two cap it
 * at TotalTime. For example, a 2 s logout leaves End 3 s to wait, while a 7 s logout lets End
 * finish on its first frame.
 */
using UnityEngine;
using CardMaker.Common;

namespace CardMaker.MAI
{
	public class Scene_MAIEnd : MonoBehaviour
	{
		#region Delegate members

		/// <summary>
		/// シーン.
		/// </summary>
		private enum State
		{
			Logout,			//!< プリンターログアウト
			End,			//!< 終了演出
			Error,			//!< エラー
		}

		/// <summary>
		/// A failed logout still ends normally once the dialog button is pressed.
		/// </summary>
		private void onClickError(MAIDialog dialog, int result)
		{
			mode_.set(State.End);
		}

		/// <summary>
		/// プレイ終了の後のタイマー
		/// </summary>
		public const float TotalTime = 5.0f;

		/// <summary>
		/// 発出するフレームのタイマー
		/// </summary>
		private float time_;

		private const float WaitTimeGameEndVoicePlay = 1.5f;

		[SerializeField]
		private Canvas canvas_;
		private float voicePlayTimer_;
		private bool isVoicePlayed_;

		/// <summary>
		/// 開始.
		/// </summary>
		private void Start()
		{
			voicePlayTimer_ = 0.0f;
			isVoicePlayed_ = false;

			CommonContext context = CommonContext.Instance;
			ContextUI cxt = context.ContextUI;
			canvas_.worldCamera = cxt.MainCamera;

			MAIContext mContext = MAIContext.Instance;

			MAIContext.stopBGM();
			mContext.UIHeader.DispGameOver = false;
			mContext.UIHeader.Timer.State = 0;
			mContext.UIHeader.ShowUserData = false;
			mContext.UIHeader.ShowLogo = false;

			// Delegate
			mode_ = new Mode<Scene_MAIEnd, State>(this);
			if (mContext.User.IsLogined)
			{
				// ログインしていたらネットワークログに終了記録送信
				Aime.sendLogLeave(mContext.User.AimeID, context.AMManager.Credit.Payed);
				mode_.set(State.Logout);
			}
			else
			{
				mode_.set(State.End);
			}
			// Cleared only after sendLogLeave has read the paid amount.
			context.AMManager.Credit.clearPayed();
			MAIContext.playSE(12);
		}

		private void Update()
		{
			mode_.update();

			// Counts independently of the state: sound 7 plays once, on the first frame the count
			// passes 1.5 s.
			if (!isVoicePlayed_)
			{
				voicePlayTimer_ += Time.deltaTime;
				if (WaitTimeGameEndVoicePlay < voicePlayTimer_)
				{
					MAIContext.playSE(7);
					isVoicePlayed_ = true;
				}
			}
		}
		#endregion

		#region Logout

		private MAI.Packet packet_ = null;

		private void Logout_Init()
		{
			MAIContext context = MAIContext.Instance;
			packet_ = new PacketPrinterLogout(context.User);
		}

		private void Logout_Proc()
		{
			time_ += Time.deltaTime;
			if(TotalTime < time_)
			{
				time_ = TotalTime;//5秒で固定しておく
			}

			switch (packet_.proc())
			{
				case Packet.State.Done:
					mode_.set(State.End);
					break;
				case Packet.State.Error:
					CommonContext context = CommonContext.Instance;
					MAIDialog dialog = MAIContext.createDialog(CommonStatic.CanvasLayer.Dialog);
					// While this dialog waits for its button, Error_Proc keeps time_ capped, so
					// End can finish right after the press.
					dialog.initialize(MAI.DB.TextID.ErrorNetServerShort, 1, (dlg,result) => { onClickError(dlg,result); }, MAI.DB.TimerIDEnum.getValue(MAI.DB.TimerID.ErrorShort), 3, null);
					mode_.set(State.Error); 
					break;
			}

		}

		private void Logout_Term()
		{
			// Resets LoginStatus when leaving Logout, whether the logout succeeded or failed.
			packet_ = null;
			MAIContext.Instance.User.LoginStatus = MAIStatic.LoginStatus.None;
		}
		#endregion

		#region End

		private void End_Proc()
		{
			time_ += Time.deltaTime;
			if(TotalTime < time_)
			{
				MAIContext.Instance.endPlay();
				CommonContext context = CommonContext.Instance;
				context.loadScene(CardMaker.Common.Scenes.Scene.Advertise, UnityEngine.SceneManagement.LoadSceneMode.Single, null);
			}
		}
		#endregion

		#region Error

		private void Error_Proc()
		{
			time_ += Time.deltaTime;
			if(TotalTime < time_)
			{
				time_ = TotalTime;//5秒で固定しておく
			}
		}
		#endregion

		/// <summary>
		/// モード.
		/// </summary>
		private Mode<Scene_MAIEnd, State> mode_ = null;
	}
}
