/*
 * Turns pointer events into click and hold callbacks and drives an Animator through an integer
 * "state" parameter and an "action" trigger. A press starts in OnPointerDown, Update promotes it
 * to a hold after HoldDelay seconds and fires OnHold, and OnPointerExit cancels it. OnPointerUp
 * plays the sound and fires OnClick either at once or, with delayed invoke, from a coroutine once
 * the animation has finished. While that coroutine is pending new presses are ignored, and the
 * Enable flag gates every path and is mirrored to the animator.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

namespace CardMaker.Common
{
	public class MU3UIButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] protected Animator animator_;

		public static readonly int AnimID_State = Animator.StringToHash("state");
		public static readonly int AnimID_Action = Animator.StringToHash("action");

		/// <summary>
		/// Enable, Disable and Push are values written to the animator's state parameter, while
		/// None, Click and Hold are press-tracking values kept in state_. The two zeros belong to
		/// different domains.
		/// </summary>
		public const int State_Enable = 1, State_Disable = 0, State_Push = 3;
		protected const int State_None = 0, State_Click = 1, State_Hold = 2;

		public const float HoldDelay = 0.5f;
		public const float DoubleClickThreshold = 0.5f;

		private int state_ = State_None;
		private float time_;
		private Coroutine procInvoke_ = null;

		[SerializeField] private bool enable_ = true;
		[SerializeField] private bool delayedInvoke_ = true;
		/// <summary>
		/// Sound effect id passed to the sound manager; any negative value turns the sound off.
		/// </summary>
		private int soundId_ = 49;

		private System.Action<MU3UIButton> onClick_ = null;
		private System.Action<MU3UIButton> onHold_ = null;

		public bool Enable
		{
			get { return enable_; }
			set {
				// Only a change is forwarded, so repeated assignments leave the animator alone;
				// ForceEnable always writes.
				if(enable_ != value)
				{
					ForceEnable = value;
				}
			}
		}
		public virtual bool ForceEnable
		{
			get { return enable_; }
			set
			{
				enable_ = value;
				if(animator_ && animator_.isInitialized)
				{
					if(value)
					{
						animator_.SetInteger(AnimID_State, State_Enable);
						// Clears any action trigger still pending so it does not fire after
						// re-enabling.
						animator_.ResetTrigger(AnimID_Action);
					}
					else
					{
						animator_.SetInteger(AnimID_State, State_Disable);
					}
				}
			}
		}
		public bool DelayedInvoke { get { return delayedInvoke_; } set { delayedInvoke_ = value; } }
		public System.Action<MU3UIButton> OnClick { set { onClick_ = value; } }
		public System.Action<MU3UIButton> OnHold { set { onHold_ = value; } }

		public void playClick()
		{
			// Plays the sound and the press animation without firing any callback, and does
			// nothing during a press or while disabled.
			if (State_None == state_ && Enable)
			{
				if (0 <= SEID)
				{
					ContextBase<Common.CommonContext>.Instance.SoundManager.play(Common.Sound.SoundManager.Project.MU3, SEID, 1f, false, Common.Sound.Priority.SE);
				}
				animator_.SetTrigger(AnimID_Action);
			}
		}

		public int SEID
		{
			get { return soundId_; }
			set { soundId_ = value; }
		}

		public void reset()
		{
			state_ = MU3UIButton.State_None;
			animator_.SetInteger(AnimID_State, State_Enable);
			animator_.ResetTrigger(AnimID_Action);
			if (null != procInvoke_)
			{
				StopCoroutine(procInvoke_);
				procInvoke_ = null;
			}
		}

		void OnEnable()
		{
			state_ = State_None;
			if (null == animator_)
			{
				animator_ = GetComponent<Animator>();
			}
			// Enable's setter would skip an unchanged value, so ForceEnable pushes enable_ to the
			// animator just found.
			ForceEnable = Enable;
		}

		void OnDisable()
		{
			if (null != procInvoke_)
			{
				StopCoroutine(procInvoke_);
				procInvoke_ = null;
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			// Presses are ignored while a delayed click is still pending.
			if(Enable && null == procInvoke_)
			{
				state_ = State_Click;
				time_ = 0f;
			}
		}
		public void OnPointerEnter(PointerEventData eventData)
		{
		}
		public void OnPointerExit(PointerEventData eventData)
		{
			if(State_None != state_)
			{
				if (Enable && State_Hold == state_ && animator_)
				{
					animator_.SetInteger(AnimID_State, State_Enable);
				}
				state_ = State_None;
			}
		}
		private IEnumerator procInvoke()
		{
			// Waits one frame so the animator can act on the trigger or state set just before;
			// checking in the same frame could still see Idle and fire at once.
			yield return null;
			for(;;)
			{
				var stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
				if (CommonStatic.AnimID_Idle == stateInfo.shortNameHash || 1f <= stateInfo.normalizedTime)
				{
					break;
				}
				yield return null;
			}
			// Cleared before the callback so new presses are accepted again; invokeClick rechecks
			// Enable, so disabling during the animation drops the click.
			procInvoke_ = null;
			invokeClick();
		}
		private void invokeClick()
		{
			if (Enable && null != onClick_)
			{
				onClick_(this);
			}
		}
		public virtual void OnPointerUp(PointerEventData eventData)
		{
			if (State_None == state_)
			{
				return;
			}
			if(!Enable)
			{
				state_ = State_None;
				return;
			}
			if (0 <= SEID && ContextBase<Common.CommonContext>.Exists)
			{
				ContextBase<Common.CommonContext>.Instance.SoundManager.play(Common.Sound.SoundManager.Project.MU3, SEID, 1f, false, Common.Sound.Priority.SE);
			}
			if (delayedInvoke_)
			{
				if(animator_)
				{
					switch (state_)
					{
						case State_Click:
							if(null == procInvoke_)
							{
								animator_.SetTrigger(AnimID_Action);
								procInvoke_ = StartCoroutine(procInvoke());
							}
							break;
						// A hold also ends in OnClick, after the push state is released.
						case State_Hold:
							if(null == procInvoke_)
							{
								animator_.SetInteger(AnimID_State, State_Enable);
								procInvoke_ = StartCoroutine(procInvoke());
							}
							break;
						default:
							break;
					}
				}
				else
				{
					invokeClick();
				}
			}
			else
			{
				if(animator_)
				{
					switch (state_)
					{
						case State_Click:
							animator_.SetTrigger(AnimID_Action);
							break;
						case State_Hold:
							animator_.SetInteger(AnimID_State, State_Enable);
							break;
					}
				}
				invokeClick();
			}
			state_ = State_None;
		}

		void Update()
		{
			// Time accumulates with scaled Time.deltaTime only while in Click, and the switch to
			// Hold happens once; at 60 fps, 0.5 s is about 30 frames.
			if(State_Click == state_)
			{
				time_ += Time.deltaTime;
				if(HoldDelay <= time_)
				{
					state_ = State_Hold;
					if (animator_)
					{
						animator_.SetInteger(AnimID_State, State_Push);
					}
					if (null != onHold_)
					{
						onHold_(this);
					}
				}
			}
		}
	}
}
