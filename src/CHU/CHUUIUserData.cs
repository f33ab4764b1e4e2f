/*
 * Header panel that shows the player's name, level and medal count. Setting Show to true reads
 * these from the current user in CHUContext and plays In, while false plays Out. Start fills in
 * placeholder values until the first Show.
 */
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;

namespace CardMaker.CHU;

public class CHUUIUserData : MonoBehaviour
{
    [SerializeField] Animator       animator_ = null;
	[SerializeField] MU3Text        textName_ = null;
	[SerializeField] MU3Text		textLevel_ = null;
	[SerializeField] MU3Text		textMedal_ = null;


    public bool Show {
        set {
            if (value){
				// Reads the user only when showing, so CHUContext.Instance and its User must exist
				// at that point.
				var user = CHUContext.Instance.User;
                textName_.text	 = user.Data.UserName;
				textLevel_.text  = user.Data.Level.ToString();
				textMedal_.text	 = user.Data.MedalDisp.ToString();
                animator_.SetTrigger(CHUStatic.AnimID_In);
                animator_.ResetTrigger(CHUStatic.AnimID_Out);
			}
            else{
                animator_.SetTrigger(CHUStatic.AnimID_Out);
                animator_.ResetTrigger(CHUStatic.AnimID_In);
            }
        }
    }

    private void Start()
    {
		textName_.text = string.Empty;
		textLevel_.text	 = "1";
		textMedal_.text	 = "0";
	}
}
