/*
 * Fills the name, level and last-play-time texts from the current user data once, when the
 * component starts; the time uses a year／month／day format with full-width separators.
 */
using UnityEngine;

using CardMaker.Common;




namespace CardMaker.MU3 {

	public class MU3ProfileUserData : MonoBehaviour {
		//--------------------------------------------------------
		// variable
		
		[SerializeField]
		MU3Text textName_;
		[SerializeField]
		MU3Text textLevel_;
		[SerializeField]
		MU3Text textLastPlayDate_;
		
		

		//--------------------------------------------------------
		// function
		
		void Start () {
			MU3UserData userData = MU3Context.Instance.User.Data;
			
			this.textName_.text         =  userData.UserName;
			this.textLevel_.text        =  userData.LevelString;
			this.textLastPlayDate_.text =  userData.LastPlayDate.ToString(@"yyyy／MM／dd　HH:mm");
		}
	}
}
