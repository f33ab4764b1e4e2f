/*
 * Fills the name and rating texts from the current user's preview when the component starts.
 */
using UnityEngine;
using CardMaker.Common;

namespace CardMaker.MAI {
    public class MAIProfileUserData : MonoBehaviour {

        [SerializeField]
        private MU3Text textName_;
        [SerializeField]
        private MU3Text textRating_;

        private void Start() {
            var preview = MAIContext.Instance.User.Preview;
            textName_.text = preview.UserName;
            textRating_.text = preview.Rating.ToString();
        }
    }
}
