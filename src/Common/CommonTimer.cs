/*
 * Runs a visible countdown that ticks down in Update while it is shown and not paused, and drives
 * a counter display and an Animator from its whole-second value. Every change goes through the
 * private Counter setter, which compares the new value with the previous one to fire status
 * triggers, per-second triggers and a tick sound. At -1 it starts a coroutine that waits for any
 * EMoney operation to finish. It then either plays a time-up effect before invoking the OnTimeOut
 * callback or invokes the callback directly. A base object created in Start follows the same
 * visibility state, so both animators move together.
 */
using System.Collections;
using System.Collections.Specialized;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

using CardMaker.Common.Sound;

namespace CardMaker.Common {
	public class CommonTimer : MonoBehaviour {
		[SerializeField] private Animator animator_;
		[SerializeField] private MU3UICounter uiCounter_;
		[SerializeField] private float counter_;
		[SerializeField] private GameObject prefabBase_;
		[SerializeField] private GameObject prefabTimeup_;

		public const int Status_Normal = 0;
		public const int Status_Timeup = 1;
		public const int Flag_Pause = 1 << 0;
		public const int Flag_Pause2 = 1 << 1;
		public const int Flag_WaitAtTimeout = 1 << 2;
		public const int CountDownThreshold = 10;
		public const int State_Hide = 0;
		public const int State_Visible = 1;
		public const int State_InPrinting = 2;

		float threshold_ = 10;
		int status_;
		float prevCounter_;
		BitVector32 flags_ = new BitVector32();
		Animator animatorBase_;
		UnityAction<CommonTimer> onTimeOut_;
		bool timeupEffect_;
		Coroutine procTimeOut_;
		int state_;
		float maxCount_;
		Animator animatorTimeUp_;

		public float Counter {
			get { return counter_; }
			private set {
				// Below the threshold (10 by default) the timer is in time-up status. count is the
				// displayed whole seconds rounded up, so 9.2 shows 10, and anything at or below 0
				// shows 0.
				int status = (threshold_ <= value) ? Status_Normal : Status_Timeup;
				int count = (0 < value) ? Mathf.CeilToInt(value) : 0;
				// A status flip fires only In or Out. Otherwise, a change in the displayed second
				// plays the tick sound when the count is 10 or less, plus a Push trigger in
				// time-up status. Going from 10.01 to 9.99 flips status with no sound; going from
				// 9.01 to 8.99 (10 to 9) plays the sound.
				if (status != status_) {
					status_ = status;
					setTrigger(true);
				} else {
					float prev = Mathf.Max(prevCounter_, 0);
					if (count != Mathf.CeilToInt(prev)) {
						if (count <= CountDownThreshold) {
							ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, 248, 1, false, Priority.SE);
						}
						setTrigger(false);
					}
				}
				// Update writes counter_ before calling this setter, so prevCounter_ ends up
				// holding this frame's value for the next comparison.
				prevCounter_ = counter_;
				counter_ = value;

				switch (status_) {
				case Status_Normal:
					uiCounter_.CounterAsInt = count;
					break;

				case Status_Timeup:
					uiCounter_.CounterAsInt = count;
					break;
				}

				if (counter_ <= -1) {
					counter_ = -1;

					// The wait coroutine starts only when WaitAtTimeout is clear and no earlier
					// one is still pending.
					if (!flags_[Flag_WaitAtTimeout] && procTimeOut_ == null) {
						procTimeOut_ = StartCoroutine(procWaitEMoneyCancel());
					}
				}
			}
		}
		public float Threshold {
			get { return threshold_; }
			set { threshold_ = value; }
		}
		public bool Pause {
			get { return flags_[Flag_Pause]; }
			set { flags_[Flag_Pause] = value; }
		}
		public bool Pause2 {
			get { return flags_[Flag_Pause2]; }
			set { flags_[Flag_Pause2] = value; }
		}
		public bool WaitAtTimeout {
			get { return flags_[Flag_WaitAtTimeout]; }
			set { flags_[Flag_WaitAtTimeout] = value; }
		}
		public bool IsHide {
			get { return State_Hide == animator_.GetInteger(CommonStatic.AnimID_State); }
		}
		public bool IsTimeOut {
			// True while the timer is shown with one second or less left, which is before the -1
			// that actually starts timeout handling.
			get { return (!IsHide && counter_ <= 1); }
		}
		public int State {
			get { return state_; }
			set {
				// Hide and InPrinting apply only on change. Visible is accepted only from Hide or
				// InPrinting, and only while Pause2 is clear, so a Visible request while already
				// Visible does nothing. InPrinting sets this animator to 2 but hides the base.
				switch (value) {
				case State_Hide:
					if (value != state_) {
						state_ = value;
						animator_.SetInteger(CommonStatic.AnimID_State, 0);
						animatorBase_.SetInteger(CommonStatic.AnimID_State, 0);
					}
					break;
				case State_Visible:
					switch (state_) {
					case State_Hide:
						if (!Pause2) {
							state_ = value;
							animator_.SetInteger(CommonStatic.AnimID_State, 1);
							animatorBase_.SetInteger(CommonStatic.AnimID_State, 1);
						}
						break;

					case State_InPrinting:
						if (!Pause2) {
							state_ = value;
							animator_.SetInteger(CommonStatic.AnimID_State, 1);
							animatorBase_.SetInteger(CommonStatic.AnimID_State, 1);
						}
						break;
					}
					break;
				case State_InPrinting:
					if (value != state_) {
						state_ = value;
						animator_.SetInteger(CommonStatic.AnimID_State, 2);
						animatorBase_.SetInteger(CommonStatic.AnimID_State, 0);
					}
					break;
				}
			}
		}
		public UnityAction<CommonTimer> OnTimeOut {
			set { onTimeOut_ = value; }
		}
		public bool EnableTimeupEffect {
			get { return timeupEffect_; }
			set { timeupEffect_ = value; }
		}

		public void start(int count, UnityAction<CommonTimer> onTimeOut = null, bool pause = false, bool timeupEffect = false, bool clearEffect = false) {
			start(count, count, onTimeOut, pause, timeupEffect, clearEffect);
		}
		public void start(int maxCount, int count, UnityAction<CommonTimer> onTimeOut = null, bool pause = false, bool timeupEffect = false, bool clearEffect = false) {
			// Stops a pending timeout and removes any time-up effect, so an earlier timeout cannot
			// call back later.
			if (clearEffect) {
				StopAllCoroutines();
				procTimeOut_ = null;
				Utility.destroyGameObject(ref animatorTimeUp_);
			}
			onTimeOut_ = onTimeOut;
			Counter = count;
			maxCount_ = maxCount;
			State = State_Visible;
			Pause = pause;
			timeupEffect_ = timeupEffect;
		}
		public void addCount(int count) {
			// Capped at the maxCount passed to start: with a max of 60 and 55 left, adding 10
			// gives 60.
			Counter = Mathf.Min(maxCount_, Counter + count);
		}
		public void clear() {
			flags_ = new BitVector32();
			onTimeOut_ = null;
			StopAllCoroutines();
			procTimeOut_ = null;
			Utility.destroyGameObject(ref animatorTimeUp_);
			// Flags were just reset, so Pause is set again to keep Update idle until the next
			// start.
			Pause = true;
			State = 0;
		}

		void Awake() {
			state_ = State_Hide;
		}

		void Start() {
			// The base object goes first among the siblings. State changes need animatorBase_, so
			// they must come after Start.
			GameObject baseObj = Utility.Instantiate(prefabBase_, transform.parent);
			baseObj.transform.SetAsFirstSibling();
			animatorBase_ = baseObj.GetComponent<Animator>();
		}

		void Update() {
			if (flags_[Flag_Pause] || flags_[Flag_Pause2] || State != State_Visible) {
				return;
			}
			counter_ -= Time.deltaTime;
			counter_ = Mathf.Max(counter_, -1);
			Counter = counter_;
		}

		void setTrigger(bool changed) {
			if (!animator_.isInitialized) {
				return;
			}
			if (status_ == Status_Normal) {
				if (changed) {
					animator_.SetTrigger(CommonStatic.AnimID_In);
				}
			} else {
				if (changed) {
					animator_.SetTrigger(CommonStatic.AnimID_Out);
				} else {
					animator_.SetTrigger(CommonStatic.AnimID_Push);
				}
			}
		}

		IEnumerator procWaitEMoneyCancel() {
			CommonContext context = ContextBase<CommonContext>.Instance;
			while (context.EMoney.IsInOperating) {
				yield return null;
			}

			// A counter raised above -1 during the wait (for example by addCount) drops the
			// timeout.
			if (-1 < counter_) {
				procTimeOut_ = null;
				yield break;
			}

			context.ContextUI.UICredit.EnableEMoneyMenu = false;
			context.ContextUI.UICredit.VisibleEMoneyMenu = false;
			procTimeOut_ = null;
			if (timeupEffect_) {
				procTimeOut_ = StartCoroutine(procTimeout());
				yield return procTimeOut_;
			} else {
				if (onTimeOut_ != null) {
					onTimeOut_.Invoke(this);
				}
			}
		}

		IEnumerator procTimeout() {
			CommonContext context = ContextBase<CommonContext>.Instance;
			Canvas canvas = context.ContextUI.getCanvas(CommonStatic.CanvasLayer.Timer);
			// The effect is placed on the timer canvas layer and watched until its Out state has
			// played through once; the callback runs before the effect is destroyed.
			animatorTimeUp_ = Utility.Instantiate(prefabTimeup_, canvas.transform).GetComponent<Animator>();
			context.SoundManager.play(SoundManager.Project.MU3, 247, 1, false, Priority.SE);
			while (true) {
				AnimatorStateInfo stateInfo = animatorTimeUp_.GetCurrentAnimatorStateInfo(0);
				if (stateInfo.shortNameHash == CommonStatic.AnimID_Out && 1 <= stateInfo.normalizedTime) {
					break;
				}
				yield return null;
			}
			if (onTimeOut_ != null) {
				onTimeOut_.Invoke(this);
			}

			Utility.destroyGameObject(ref animatorTimeUp_);
			procTimeOut_ = null;
		}
	}
}
