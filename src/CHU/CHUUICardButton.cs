/*
 * Extends the UI Button with double-click and press-and-hold events. A click that arrives more
 * than 0.01 and less than 0.4 seconds after the previous one fires onDoubleClick in place of the
 * normal click. Holding the pointer down for 0.7 seconds fires onHold once per press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CardMaker.CHU;

public class CHUUICardButton : Button
{
	public const float DoubleClickThreshold = 0.4f;
	public const float HoldThreshold = 0.7f;

	private float lastClicked_ = 0;
	/// <summary>
	/// Hold timer in seconds; -1 means no press is in progress, and Update only advances it while
	/// it is zero or more.
	/// </summary>
	private float time_ = -1;

	protected CHUUICardButton()
	{
		onDoubleClick = new ButtonClickedEvent();
		onHold = new ButtonClickedEvent();
	}

	public ButtonClickedEvent onDoubleClick { get; set; }
	public ButtonClickedEvent onHold { get; set; }

	void Update()
	{
		if (0 <= time_)
		{
			time_ += Time.deltaTime;
			if (HoldThreshold <= time_)
			{
				onHold.Invoke();
				// Resetting to -1 makes the hold fire only once per press.
				time_ = -1;
			}
		}
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		// For example, clicks at 10.0 and 10.3 give 0.3, which counts as a double-click. Every
		// click updates lastClicked_, so a third click at 10.5 (a gap of 0.2) is another
		// double-click.
		float deltaTime = eventData.clickTime - lastClicked_;
		lastClicked_ = eventData.clickTime;
		if (0.01f < deltaTime && deltaTime < DoubleClickThreshold)
			onDoubleClick.Invoke();
		else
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
		// Releasing the pointer or leaving the button cancels a pending hold.
		time_ = -1;
	}
}
