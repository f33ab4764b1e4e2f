/*
 * Shows a warning banner for network or maintenance problems. reset picks a mode: Advertise
 * re-checks the status continuously, while OneTime shows the result for DispTime seconds and then
 * ends. setError checks OperationManager in a fixed order, and the first failure sets both the
 * text and the severity. End waits for the Out animation, calls onFinish and destroys the object.
 */
using System;
using TMPro;
using UnityEngine;

namespace CardMaker.Common {
	public class CommonWarning : MonoBehaviour {
		public const string Text_AllNetNotConnected = "ネットワークに接続されていません\n現在、ご利用いただけません";
		public const string Text_SomeTitleServersNotConnected = "一部のゲームサーバーとの通信に失敗しました\n現在、ご利用いただけないコンテンツがあります";
		public const string Text_Maintenance = "メンテナンスのため\nプレイ受付は終了しています";
		public const float StepTime = 0f;
		public const float CheckTime = 1f;
		public const float DispTime = 5f;
		public enum Mode {
			Advertise,
			OneTime,
		}
		public enum Status {
			None,
			ErrorAllNet,
			ErrorTitleServer,
			Maintenance,
			LoginDisable,
		}

		[SerializeField] private Animator animator_;
		[SerializeField] private MU3Text text_;
		Mode warningMode_;
		Mode<CommonWarning, State> mode_;
		float time_;
		Action onFinish_;
		public enum Error {
			None,
			Any,
			All,
		}
		Error error_;
		public Error CurrentError { get { return error_; } }

		enum State {
			None,
			Advertise,
			OneTime,
			Reboot,
			End,
		}

		public void reset(Mode mode, Action onFinish = null) {
			warningMode_ = mode;
			onFinish_ = onFinish;
			switch (warningMode_) {
			case Mode.Advertise:
				mode_.set(State.Advertise);
				break;

			case Mode.OneTime:
				mode_.set(State.OneTime);
				break;
			}
		}

		public void end() {
			// With no error, end() is ignored, and the banner keeps running in its current mode.
			if (Error.None != error_) {
				mode_.set(State.End);
			}
		}

		public void setReboot() {
			mode_.set(State.Reboot);
			animator_.SetInteger(CommonStatic.AnimID_State, 0);
		}

		void Awake() {
			mode_ = new Mode<CommonWarning, State>(this);
		}

		// Update is called once per frame
		void Update() {
			mode_.update();
		}

		void setError() {
			error_ = Error.None;
			CommonContext context = ContextBase<CommonContext>.Instance;
			Operation.OperationManager operationManager = context.OperationManager;
			// Checks run in order and stop at the first failure. Lost authentication, lost core
			// connection or no title server alive counts as All. Any one of the three title
			// servers being down counts as Any. Maintenance, checked only after all servers
			// respond, counts as All.
			if (!operationManager.IsAuthGood || !operationManager.IsAliveAimeServer) {
				text_.text = Text_AllNetNotConnected;
				error_ = Error.All;
				return;
			}

			if (!operationManager.IsAliveTitleAny) {
				text_.text = Text_AllNetNotConnected;
				error_ = Error.All;
				return;
			}

			if (!operationManager.IsAliveOngekiServer) {
				text_.text = Text_SomeTitleServersNotConnected;
				error_ = Error.Any;
				return;
			}

			if (!operationManager.IsAliveChunithmServer) {
				text_.text = Text_SomeTitleServersNotConnected;
				error_ = Error.Any;
				return;
			}

			if (!operationManager.IsAliveMaimaiServer) {
				text_.text = Text_SomeTitleServersNotConnected;
				error_ = Error.Any;
				return;
			}

			if (operationManager.isUnderServerMaintenance()) {
				text_.text = Text_Maintenance;
				error_ = Error.All;
				return;
			}
		}

		void setEnable(bool enable) {
			if (gameObject.activeSelf != enable) {
				gameObject.SetActive(enable);
			}
		}

		void Advertise_Init() {
			setError();
			// The animator shows the banner (state 1) only while an error exists.
			int animationIndex = (Error.None != error_) ? 1 : 0;
			animator_.SetInteger(CommonStatic.AnimID_State, animationIndex);
		}

		void Advertise_Proc() {
			time_ += Time.deltaTime;
			// StepTime is 0, so the check and the animator state are refreshed every frame.
			if (StepTime <= time_) {
				time_ = (time_ - StepTime);
				Advertise_Init();
			}
		}

		void OneTime_Init() {
			time_ = 0;
			setError();

			animator_.SetTrigger(CommonStatic.AnimID_Idle);
			animator_.SetInteger(CommonStatic.AnimID_State, 1);
			// With no error, OneTime ends at once. Otherwise the banner stays up for 5 seconds.
			if (Error.None == error_) {
				mode_.set(State.End);
			}
		}

		void OneTime_Proc() {
			time_ += Time.deltaTime;
			if (DispTime <= time_) {
				mode_.set(State.End);
			}
		}

		void Reboot_Init() {

		}

		void End_Init() {
			animator_.SetInteger(CommonStatic.AnimID_State, 0);
		}

		void End_Proc() {
			AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
			// onFinish runs only after the Out animation has played through once, and then the
			// object is destroyed.
			if (stateInfo.shortNameHash == CommonStatic.AnimID_Out && 1 <= stateInfo.normalizedTime) {
				if (onFinish_ != null) {
					onFinish_();
				}
				Destroy(gameObject);
			}
		}
	}
}
