/*
 * Extends Button with a double-click event, fired for two clicks less than DoubleClickThreshold
 * apart, and a hold event, fired after a press lasts HoldThreshold.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace CardMaker.MU3
{
	public class MU3UICardButton : Button
	{
		public const float DoubleClickThreshold = 0.4f;
		public const float HoldThreshold = 0.7f;

		private float lastClicked_ = 0.0f;
		/// <summary>
		/// Seconds held since the press, or -1 when no press is timed, so the hold event fires at
		/// most once per press.
		/// </summary>
		private float time_ = -1f;

		protected MU3UICardButton()
		{
			this.onDoubleClick = new ButtonClickedEvent();
			this.onHold = new ButtonClickedEvent();
		}

		public ButtonClickedEvent onDoubleClick { get; set; }

		public ButtonClickedEvent onHold { get; set; }

		void Update () {
			if(0f <= time_) {
				time_ += Time.deltaTime;

				if(HoldThreshold <= time_) {
					onHold.Invoke();
					time_ = -1f;
				}
			}
		}

		public override void OnPointerClick ( PointerEventData eventData )
		{
			float diff = eventData.clickTime - lastClicked_;
			lastClicked_ = eventData.clickTime;
			// Clicks at 2.00 and 2.25 give diff 0.25, so the second click fires onDoubleClick
			// instead of onClick.
			if ( IsActive() && IsInteractable() && 0.01f < diff && diff < MU3UICardButton.DoubleClickThreshold )
			{
				this.onDoubleClick.Invoke ();
				return;
			}
			base.OnPointerClick ( eventData );
		}

		public override void OnPointerDown ( PointerEventData eventData )
		{
			base.OnPointerDown ( eventData );
			if ( IsActive() && IsInteractable() )
				time_ = 0f;
		}

		public override void OnPointerUp ( PointerEventData eventData )
		{
			base.OnPointerUp ( eventData );
			time_ = -1f;
		}

		public override void OnPointerExit ( PointerEventData eventData )
		{
			base.OnPointerExit ( eventData );
			time_ = -1f;
		}
	}
}
