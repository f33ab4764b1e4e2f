/*
 * Extends Button with double-click and hold events. OnPointerClick measures the gap since the
 * previous click, and a gap between 0.01 and 0.4 seconds raises onDoubleClick instead of the
 * normal click. Pointer down starts a timer that Update advances each frame. At 0.7 seconds onHold
 * fires once, while pointer up or exit stops the timer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CardMaker.MAI
{
	/// <summary>
	/// カードオブジェクト
	/// </summary>
	public class MAIUICardButton : Button
	{
		public Button.ButtonClickedEvent onDoubleClick		{ get; set; }
		public Button.ButtonClickedEvent onHold				{ get; set; }

		public const float DoubleClickThreshold = 0.4f; //!< ダブルクリック判定を行う時間
		public const float HoldThreshold        = 0.7f; //!< ホールドクリック判定を行う時間

		private float lastClicked_ = 0f;					//!< 最後にクリックした時間
		/// <summary>
		/// Seconds held since pointer down, or -1 when no hold is being timed.
		/// </summary>
		private float time_ = -1f;

		//--------------------------------------------------------------

		protected MAIUICardButton()
		{
			onDoubleClick	= new Button.ButtonClickedEvent();
			onHold			= new Button.ButtonClickedEvent();
		}

		void Update()
		{
			if (0f <= time_)
			{
				time_ += Time.deltaTime;
				if (HoldThreshold <= time_)
				{
					onHold.Invoke();
					// Reset to -1 so onHold fires once per press.
					time_ = -1f;
				}
			}
			
		}
		public override void OnPointerClick(PointerEventData eventData)
		{
			float time = eventData.clickTime - lastClicked_;
			lastClicked_ = eventData.clickTime;

			// Clicks at 1.0 and 1.3 give 0.3, so the second is a double click and the first has
			// already raised onClick. A third click at 1.5 gives 0.2 and is another double click,
			// because lastClicked_ moves on every click.
			if (0.01f < time && time < DoubleClickThreshold)
			{
				onDoubleClick.Invoke();
				return;
			}

			base.OnPointerClick(eventData);
		}

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);

			time_ = 0;
		}

		public override void OnPointerUp(PointerEventData eventData)
		{
			base.OnPointerUp(eventData);

			time_ = -1;
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);

			time_ = -1;
		}
	}

}
