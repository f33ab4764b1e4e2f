using UnityEngine;
using CardMaker.Common;

namespace CardMaker.CHU
{
    public class CHUProfileUserData : MonoBehaviour
    {
        [SerializeField]
        private CardMaker.Common.MU3Text textName_;
        [SerializeField]
        private CardMaker.Common.MU3Text textLevel_;
        [SerializeField]
        private CardMaker.Common.MU3Text textMedal;

        // Use this for initialization
        void Start()
        {
            // Values are read once at start; later changes to the preview are not reflected.
            CHUUserPreview preview = CHUContext.Instance.User.Preview;
            this.textName_.text = preview.UserName;
            this.textLevel_.text = preview.Level.ToString();
            // Shows MedalDisp, the display value, rather than a raw medal count.
            this.textMedal.text = preview.MedalDisp.ToString();
        }
    }

}
