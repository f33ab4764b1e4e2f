using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CardMaker.Common
{
	/// <summary>
	/// An on/off button: a click flips On, shows it through the animator's "state" (0 off, 1 on,
	/// 2 disabled) and then calls OnClick. Value is the caller's own tag for the button.
	/// </summary>
	public class MU3UIToggleButton : MonoBehaviour, IPointerClickHandler
	{
		public const int State_Off = 0, State_On = 1, State_Disable = 2;
		public static readonly int AnimID_State = Animator.StringToHash("state");

		[SerializeField] private Animator animator_ = null;
		[SerializeField] private TextMeshProUGUI label_ = null;

		private bool on_ = false;
		private bool enable_ = true;
		private int animatorState_ = State_Off;

		public Action<MU3UIToggleButton> OnClick { get; set; }
		public int? Value { get; set; }
		public TextMeshProUGUI Label { get { return label_; } }
		public bool On { get { return on_; } }

		public bool Enable
		{
			get { return enable_; }
			set
			{
				enable_ = value;
				updateAnimatorState();
			}
		}

		public int AnimatorState
		{
			get { return animatorState_; }
			set
			{
				animatorState_ = value;
				if (null != animator_)
				{
					animator_.SetInteger(AnimID_State, value);
				}
			}
		}

		/// <summary>
		/// Makes the button new: enabled, no Value, On as given.
		/// </summary>
		public void init(bool on)
		{
			Value = null;
			enable_ = true;
			set(on, false);
		}

		public void reset(bool on)
		{
			set(on, false);
		}

		public void set(bool on, bool notify = false)
		{
			on_ = on;
			updateAnimatorState();
			if (notify && null != OnClick)
			{
				OnClick(this);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (enable_)
			{
				set(!on_, true);
			}
		}

		void Awake()
		{
			if (null == animator_)
			{
				animator_ = GetComponent<Animator>();
			}
			if (null == label_)
			{
				label_ = GetComponentInChildren<TextMeshProUGUI>();
			}
		}

		private void updateAnimatorState()
		{
			AnimatorState = !enable_ ? State_Disable : (on_ ? State_On : State_Off);
		}
	}
}
