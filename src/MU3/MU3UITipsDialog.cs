/*
 * Shows a tips dialog that closes when its timer runs out, when the print queue reports a network
 * error, or when its button is pressed. It then runs the end callback and destroys itself.
 * create() sets up the button, the timer and the callback. Update moves once from State_Proc to
 * State_End by triggering the out animation, then waits in State_End until that animation
 * finishes.
 */
namespace CardMaker.MU3 {
using System;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.MU3.DB;
using CardMaker.Common;
using CardMaker.Common.Sound;

public class MU3UITipsDialog : MonoBehaviour {
	[SerializeField]
	private GameObject prefabButton_;
	[SerializeField]
	private Animator animator_;
	[SerializeField]
	private Transform transOK_;
	[SerializeField]
	private MU3UIImageChanger imageChanger_;

	private float time_;
	private const int State_Proc = 0;
	private const int State_End = 1;
	private int state_;
	private Action onEnd_;
	private CommonDialogButton button_;

	/// <summary>
	/// When isSupply is true, the dialog uses the OK face with the button disabled, the print timer
	/// and image pattern 1. Otherwise it uses a Close button, the tips timer and pattern 0.
	/// </summary>
	public void create(Action onEnd, bool isSupply = false) {
		Utility.disableImageComponent(transOK_);
		onEnd_ = onEnd;
		button_ = Utility.Instantiate<CommonDialogButton>(prefabButton_, transOK_);
		button_.OnClick = onClick;
		button_.ButtonType = (isSupply) ? CommonDialogButton.Type.OK : CommonDialogButton.Type.Close;
		time_ = isSupply ? TimerIDEnum.getValue(TimerID.Print) : TimerIDEnum.getValue(TimerID.Tips);
		imageChanger_.patternNumber = isSupply ? 1 : 0;

		if(isSupply) {
			button_.Enable = false;
		}
	}

	public void forceEnd() {
		onClick(button_);
	}

	public void setTime(int time) {
		time_ = time;
	}

	private void Start() {
		ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MU3, SoundID.MU3.SE_SYS_CARDCOVER, 1.0f, false, Priority.SE);
		animator_.SetTrigger(MU3Static.AnimID_In);
	}

	private void Update() {
		switch(state_) {
		case State_Proc:
			// The countdown pauses while the context reports supply.
			if( ! MU3Context.Instance.IsSupply ) {
				time_ -= Time.deltaTime;
			}
			if(time_ <= 0 || MU3Context.Instance.UIHeader.PrintQueue.NetworkErrored) {
				state_ = State_End;
				animator_.SetTrigger(MU3Static.AnimID_Out);
			}
			break;
		case State_End:
			if(AnimatorState.isEnd(animator_, MU3Static.AnimID_Out)) {
				if(null != onEnd_) {
					onEnd_();
				}
				Destroy(gameObject);
			}
			break;
		}
	}

	/// <summary>
	/// The button is disabled even on a repeat call, and the state check keeps a second call from
	/// triggering the out animation again.
	/// </summary>
	private void onClick(MU3UIButton button) {
		button.Enable = false;
		if(state_ == State_End) { return; }
		animator_.SetTrigger(MU3Static.AnimID_Out);
		state_ = State_End;
	}
}

} // namespace CardMaker.MU3
