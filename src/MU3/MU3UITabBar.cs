/*
 * Displays a scrolling row of gacha tabs with left and right arrow buttons, using five tab
 * instances placed under one base transform. reset() fills slots 1 to 4 from gachaList_ starting
 * at leftIndex_, and slot 0 is used only as the entry that slides in from the left. An arrow click
 * draws the incoming entry, turns input off and starts a coroutine that eases the base sideways.
 * When the coroutine ends, setting Enable calls reset(), which snaps the base back and redraws
 * every slot from the shifted leftIndex_. Tab clicks update selected_ and pass the chosen list
 * index to the callback.
 */
namespace CardMaker.MU3 {

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;

/**
 * [<] [,] [o] [o] [o] [,] [>]を表示する。
 */
public class MU3UITabBar : MonoBehaviour {

	[SerializeField]
	private GameObject prefabTab_;
	[SerializeField]
	private GameObject prefabArrow_;
	[SerializeField]
	private Transform transBase_;
	[SerializeField]
	private Transform[] transTabs_;
	[SerializeField]
	private Transform transLeftArrow_;
	[SerializeField]
	private Transform transRightArrow_;

	/// <summary>
	/// MoveTime is in seconds, and the two X values are where the base ends a slide before reset()
	/// returns it to BasePosition.
	/// </summary>
	private const float MoveTime = 0.1f;
	private const float LeftPositionX = -288;
	private const float RightPositionX = +288;
	private readonly static Vector3 BasePosition = new Vector3(0, 60, 0);
	private const int NumTabs = 5;

	private MU3UIGachaTabButton[] tabs_;
	private CommonArrowButton leftArrowButton_, rightArrowButton_;

	private List<MU3Gacha> gachaList_;
	/// <summary>
	/// selected_ and leftIndex_ index gachaList_, not tab slots; after reset(), slot i shows
	/// gachaList_[leftIndex_ + i - 1].
	/// </summary>
	private int selected_;
	private int leftIndex_;
	private Action<int> onClick_;

	/// <summary>
	/// This is non-null while a slide runs, and arrow clicks are ignored until it is cleared.
	/// </summary>
	private Coroutine procMove_;
	public int Selected { get { return selected_; } }
	public int LeftIndex { get { return leftIndex_; } }

	/// <summary>
	/// initialize() must have run first, because reset() uses tabs_, gachaList_ and both arrow
	/// buttons.
	/// </summary>
	public void set(int selected, int leftIndex) {
		selected_ = selected;
		leftIndex_ = leftIndex;
		reset();
	}

	public void initialize(List<MU3Gacha> gachaes, Action<int> onClick) {
		initialize(gachaes, 0, 0, onClick);
	}

	/// <summary>
	/// Only slots 1 to 3 get a click handler. The enable field starts false, so tab clicks do
	/// nothing until Enable is set to true.
	/// </summary>
	public void initialize(List<MU3Gacha> gachaes, int selected, int leftIndex, Action<int> onClick) {
		selected_ = selected;
		leftIndex_ = leftIndex;
		gachaList_ = gachaes;
		onClick_ = onClick;
		tabs_ = new MU3UIGachaTabButton[NumTabs];
		for(int i = 0; i < NumTabs; ++i) {
			tabs_[i] = Utility.Instantiate<MU3UIGachaTabButton>(prefabTab_, transTabs_[i]);
		}
		for(int i = 1; i < NumTabs - 1; ++i) {
			tabs_[i].OnClick = onClickTab;
		}
		tabs_[0].Clickable = false;
		tabs_[4].Clickable = false;

		leftArrowButton_ = Utility.Instantiate<CommonArrowButton>(prefabArrow_, transLeftArrow_);
		rightArrowButton_ = Utility.Instantiate<CommonArrowButton>(prefabArrow_, transRightArrow_);
		reset();
	}

	private bool enable;
	/// <summary>
	/// Setting either value cancels a running slide and redraws from the current indices; false
	/// also disables both arrow buttons.
	/// </summary>
	public bool Enable {
		get { return enable; }
		set {
			if(null != procMove_) {
				StopCoroutine(procMove_);
				procMove_ = null;
			}
			reset();
			for(int i = 0; i < NumTabs; ++i) {
				tabs_[i].Clickable = value;
			}
			if(!value) {
				leftArrowButton_.Enable = false;
				rightArrowButton_.Enable = false;
			}
			enable = value;
		}
	}

	private void Awake() {
		for(int i = 0; i < transTabs_.Length; ++i) {
			Utility.disableImageComponent(transTabs_[i]);
		}
		Utility.disableImageComponent(transLeftArrow_);
		Utility.disableImageComponent(transRightArrow_);
	}

	/// <summary>
	/// Example: with five entries and leftIndex_ 2, slots 1 to 3 show entries 2, 3 and 4, and slot
	/// 4 is hidden because the list runs out first.
	/// </summary>
	private void reset() {

		transBase_.transform.localPosition = BasePosition;
		tabs_[0].gameObject.SetActive(false);
		int i = 1;
		for(int j = leftIndex_; j < gachaList_.Count && i < NumTabs; ++i, ++j) {
			if(!tabs_[i].gameObject.activeSelf) {
				tabs_[i].gameObject.SetActive(true);
			}
			tabs_[i].set(gachaList_[j], selected_ == j);
		}
		for(; i < NumTabs; ++i) {
			tabs_[i].gameObject.SetActive(false);
		}

		// Three or fewer entries cannot scroll. Otherwise left needs leftIndex_ above 0, and right
		// needs an entry beyond the three starting at leftIndex_.
		if(gachaList_.Count <= 3) {
			leftArrowButton_.Type = CommonArrowButton.FaceType.LeftDisabled;
			leftArrowButton_.OnClick = null;
			rightArrowButton_.Type = CommonArrowButton.FaceType.RightDisabled;
			rightArrowButton_.OnClick = null;
		} else {
			if(0 < leftIndex_) {
				leftArrowButton_.Type = CommonArrowButton.FaceType.Left;
				leftArrowButton_.OnClick = onClickLeft;
			} else {
				leftArrowButton_.Type = CommonArrowButton.FaceType.LeftDisabled;
				leftArrowButton_.OnClick = null;
			}
			if(leftIndex_ + 3 < gachaList_.Count) {
				rightArrowButton_.Type = CommonArrowButton.FaceType.Right;
				rightArrowButton_.OnClick = onClickRight;
			} else {
				rightArrowButton_.Type = CommonArrowButton.FaceType.RightDisabled;
				rightArrowButton_.OnClick = null;
			}
		}
	}

	private IEnumerator moveLeft() {
		var animation = AnimationCurve.EaseInOut(0, BasePosition.x, MoveTime, LeftPositionX);
		Vector3 position = BasePosition;
		float time = 0;
		while(time < MoveTime) {
			time += Time.deltaTime;
			position.x = animation.Evaluate(time);
			transBase_.localPosition = position;
			yield return null;
		}
		// The loop can stop short of MoveTime or overshoot it, so the base is snapped back; Enable
		// then calls reset() to draw the shifted contents at the original position.
		transBase_.localPosition = BasePosition;
		// This is cleared before Enable is set, so the setter does not stop this coroutine.
		procMove_ = null;
		Enable = true;
	}

	private IEnumerator moveRight() {
		var animation = AnimationCurve.EaseInOut(0, BasePosition.x, MoveTime, RightPositionX);
		Vector3 position = BasePosition;
		float time = 0;
		while(time < MoveTime) {
			time += Time.deltaTime;
			position.x = animation.Evaluate(time);
			transBase_.localPosition = position;
			yield return null;
		}
		transBase_.localPosition = BasePosition;
		procMove_ = null;
		Enable = true;
	}

	private void onClickTab(MU3UIButton button) {
		int previousSelected = selected_;
		int i = 1;
		// Clicks are ignored while disabled, which covers the whole of a slide.
		if( ! enable ) { return; }
		// Uses the same slot-to-index mapping as reset() to find the list index of the clicked
		// slot.
		for(int j = leftIndex_; j < gachaList_.Count && i < NumTabs; ++i, ++j) {
			if(tabs_[i] == button) {
				selected_ = j;
				tabs_[i].Selected = true;
			} else {
				tabs_[i].Selected = false;
			}
		}
		// Selectedが以前から変わっていて、コールバックが指定されていたら
		if(previousSelected != selected_ && null != onClick_) {
			onClick_(selected_);
		}
	}

	private void onClickLeft(MU3UIButton button) {
		if(leftIndex_ <= 0) { return; }
		if(null != procMove_) { return; }

		// Input is disabled first to block tab clicks during the slide; the new leftmost entry
		// goes into slot 0 so it comes into view as the base moves right.
		Enable = false;
		leftIndex_--;
		tabs_[0].gameObject.SetActive(true);
		tabs_[0].set(gachaList_[leftIndex_], selected_ == leftIndex_);
		procMove_ = StartCoroutine(moveRight());
	}

	private void onClickRight(MU3UIButton button) {
		if(gachaList_.Count <= 0) { return; }
		// 右にタブは、あとなんこ残っているか
		int leftSide = gachaList_.Count - leftIndex_ - 1;
		// オフセットを-1して、タブは現在何番目を表示しているか
		int currentIndex = leftIndex_ + Mathf.Min(2, leftSide);
		// Example: six entries with leftIndex_ 2 give leftSide 3 and currentIndex 4, so entry 5 is
		// drawn in slot 4 and leftIndex_ becomes 3. With leftIndex_ 3, currentIndex is 5 and the
		// click is ignored.
		if(gachaList_.Count - 1 <= currentIndex) {
			return;
		}
		if(null != procMove_) { return; }

		Enable = false;
		currentIndex++;
		tabs_[4].gameObject.SetActive(true);
		tabs_[4].set(gachaList_[currentIndex], selected_ == currentIndex);
		++leftIndex_;
		procMove_ = StartCoroutine(moveLeft());
	}
}
} // namespace CardMaker.MU3
