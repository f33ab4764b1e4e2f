/*
 * Lays out a page of toggle buttons at fixed positions and forwards each click as an integer value
 * to OnUpdate. initialize() fills the first num positions from a list starting at start, creating
 * buttons on first use and reusing them afterwards. disableRedandant() then clears and hides the
 * unused positions. moveHorizontal() slides the page along X with its buttons disabled, can
 * deactivate the page afterwards, and then calls a finish callback.
 */
namespace CardMaker.MU3 {

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using System;

public class MU3UIToggleSetPage : MonoBehaviour {
	[SerializeField]
	private GameObject prefabToggle_;
	[SerializeField]
	private Transform[] positions_;

	private MU3UIToggleButton[] buttons_;
	private int count_;

	public int Capacity { get { return positions_.Length; } }
	public MU3UIToggleButton[] Buttons { get { return buttons_; } }
	public Action<MU3UIToggleSetPage, int> OnUpdate { set; get; }

	/// <summary>
	/// Activates the page and allocates button slots only on the first call, so the buttons survive
	/// reinitialization.
	/// </summary>
	private void initInternal(int num) {
		if( ! gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
		num = Mathf.Min(num, Capacity);
		if(null == buttons_) {
			buttons_ = new MU3UIToggleButton[positions_.Length];
		}
	}

	/// <summary>
	/// values must hold start + num entries; count_ ends equal to num and marks how many slots are
	/// filled.
	/// </summary>
	public void initialize(List<int> values, int start, int num) {
		initInternal(num);
		for(count_ = 0; count_ < num; ++count_) {
			if( ! positions_[count_].gameObject.activeSelf) {
				positions_[count_].gameObject.SetActive(true);
			}
			if(null == buttons_[count_]) {
				Utility.disableImageComponent(positions_[count_]);
				buttons_[count_] = Utility
					.Instantiate(prefabToggle_, positions_[count_])
					.GetComponent<MU3UIToggleButton>();
			}
			buttons_[count_].init(false);
			buttons_[count_].Value = values[start + count_];
			buttons_[count_].OnClick = onClick;
		}

		disableRedandant();
	}

	public void initialize(List<StringID> schools, int start, int num) {
		initInternal(num);
		for(count_ = 0; count_ < num; ++count_) {
			if( ! positions_[count_].gameObject.activeSelf) {
				positions_[count_].gameObject.SetActive(true);
			}
			if(null == buttons_[count_]) {
				Utility.disableImageComponent(positions_[count_]);
				buttons_[count_] = Utility.Instantiate(prefabToggle_, positions_[count_])
					.GetComponent<MU3UIToggleButton>();
			}
			buttons_[count_].Label.text = schools[start + count_].str;
			buttons_[count_].init(false);
			buttons_[count_].Value = schools[start + count_].id;
			buttons_[count_].OnClick = onClick;
		}

		disableRedandant();
	}

	/// <summary>
	/// Clearing Value makes onClick ignore these buttons.
	/// </summary>
	private void disableRedandant() {
		for(int i = count_; i < Capacity; ++i) {
			if(null != buttons_[i]) {
				buttons_[i].Value = null;
				buttons_[i].OnClick = null;
			}
			positions_[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// StopAllCoroutines ends any slide in progress; its buttons stay disabled until the new slide
	/// finishes.
	/// </summary>
	public void moveHorizontal(float from, float to, float time, bool disableAfter, Action onFinish = null) {
		if(!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
		StopAllCoroutines();
		StartCoroutine(procMoveHorizontal(from, to, time, disableAfter, onFinish));
	}

	public void enableAll(bool enable) {
		for(int i = 0; i < count_; ++i) {
			buttons_[i].Enable = enable;
		}
	}

	/// <summary>
	/// Only non-null values are forwarded, and the stored value is cast to int for OnUpdate.
	/// </summary>
	private void onClick(MU3UIToggleButton toggle) {
		if(null != toggle.Value) {
			OnUpdate(this, (int)toggle.Value);
		}
	}

	private IEnumerator procMoveHorizontal(float from, float to, float time, bool disableAfter, Action onFinish) {
		enableAll(false);
		Transform trans = transform;
		var curve = AnimationCurve.EaseInOut(0, from, time, to);
		float t = 0;
		// t grows only after the yield, so the first frame places the page at from; the block
		// after the loop sets it exactly at to.
		while(t < time) {
			Vector3 position = trans.localPosition;
			position.x = curve.Evaluate(t);
			trans.localPosition = position;
			yield return null;
			t += Time.deltaTime;
		}
		{
			Vector3 position = trans.localPosition;
			position.x = to;
			trans.localPosition = position;
		}
		enableAll(true);

		if(disableAfter) {
			gameObject.SetActive(false);
		}

		if(null != onFinish) {
			onFinish();
		}
	}
}

} // namespace CardMaker.MU3
