/*
 * Drives the top-menu header's animator from a small integer state and hosts a return button that
 * Start builds. Setting State fires one animator trigger for each change of state. IsLeft and
 * IsRight read back which state layer 0 is showing. The return button forwards each click to the
 * Action most recently assigned to OnClickReturn.
 */
using System;
using UnityEngine;
using CardMaker.Common;

namespace CardMaker.MU3
{
	public class MU3_Topmenu_Header : MonoBehaviour
	{
		[SerializeField]
		private GameObject prefabButtonReturn_ = null;
		[SerializeField]
		private Animator animator_ = null;
		[SerializeField]
		private Transform transButtonReturn_ = null;

		private Action onClickReturn_ = null;
		private MU3UIButton buttonReturn_ = null;

		public int State
		{
			get
			{
				return this.state_;
			}

			set
			{
				// Setting the current value again is ignored, so triggers fire only on a change;
				// state_ starts at -1, so the first assignment of any constant takes effect.
				if (value == this.state_)
					return;

				this.state_ = value;

				switch (this.state_)
				{
					case State_Init:
						animator_.SetTrigger(MU3Static.AnimID_In);
						// Init plays In and then records Top without firing Left, so a following
						// State = State_Top is ignored as a repeat; for example, Init then Gacha
						// fires In and then Right.
						this.state_ = State_Top;
						break;
					case State_Top:
						animator_.SetTrigger(MU3Static.AnimID_Left);
						break;
					case State_Gacha:
						animator_.SetTrigger(MU3Static.AnimID_Right);
						break;
					case State_End:
						animator_.SetTrigger(MU3Static.AnimID_Out);
						break;
					case State_EndImmediate:
						animator_.SetTrigger(MU3Static.AnimID_Out);
						animator_.speed = 2.50f;
						break;
					default:
						break;
				}
			}
		}

		public bool IsLeft
		{
			get
			{
				// True only while layer 0's current state has the same short-name hash as the Left
				// trigger ID.
				return (MU3Static.AnimID_Left == animator_.GetCurrentAnimatorStateInfo(0).shortNameHash);
			}
		}

		public bool IsRight
		{
			get
			{
				return (MU3Static.AnimID_Right == animator_.GetCurrentAnimatorStateInfo(0).shortNameHash);
			}
		}

		public Action OnClickReturn
		{
			set
			{
				this.onClickReturn_ = value;
				// A null handler disables the button; buttonReturn_ is created only in Start, so
				// this setter and Enable need Start to have run.
				this.buttonReturn_.Enable = (null != value);
			}
		}

		public bool Enable
		{
			set
			{
				this.buttonReturn_.Enable = value;
			}
		}

		private int state_ = -1;
		public const int State_Init = 0;
		public const int State_Top = 1;
		public const int State_Gacha = 2;
		public const int State_End = 3;
		public const int State_EndImmediate = 4;

		private void Start()
		{
			transButtonReturn_.disableImageComponent();
			GameObject buttonObject = (GameObject)Utility.Instantiate(prefabButtonReturn_, transButtonReturn_);
			buttonReturn_ = buttonObject.GetComponent<MU3UIButton>();
			buttonReturn_.OnClick = onClickReturn;
		}

		private void onClickReturn(MU3UIButton button)
		{
			if (null != onClickReturn_)
				onClickReturn_();
		}
	}
}
