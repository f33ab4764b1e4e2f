/*
 * Shows or hides the current user's name, level and last play date by firing the in and out
 * animator triggers.
 */
namespace CardMaker.MU3 {
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;
using CardMaker.MU3.DB;

public class MU3UIUserData : MonoBehaviour {

	[SerializeField]
	private Animator animator_;
	[SerializeField]
	private MU3Text textName_;
	[SerializeField]
	private MU3Text textLevel_;
	[SerializeField]
	private MU3Text textLastPlayDate_;

	public bool Show {
		set {
			// Each branch clears the opposite trigger, so a trigger left pending by an earlier
			// call cannot play after this one.
			if(value) {
				MU3UserData userData = MU3Context.Instance.User.Data;
				textName_.text = userData.UserName;
				textLevel_.text = userData.LevelString;
				// The date uses full-width slashes and a full-width space between the date and the
				// time.
				textLastPlayDate_.text =
					userData.LastPlayDate.ToString("yyyy／MM／dd　HH:mm");
				animator_.SetTrigger(MU3Static.AnimID_In);
				animator_.ResetTrigger(MU3Static.AnimID_Out);
			} else {
				animator_.SetTrigger(MU3Static.AnimID_Out);
				animator_.ResetTrigger(MU3Static.AnimID_In);
			}
		}
	}

	private void Start() {
		// Only the name is cleared; level and date keep their text until Show is set to true.
		textName_.text = string.Empty;
	}
}
} // namespace CardMaker.MU3
