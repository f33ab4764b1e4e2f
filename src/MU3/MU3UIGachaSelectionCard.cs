/*
 * Shows one selectable card with an on/off toggle. initialize builds the card UI and starts it on
 * unless the card is expired; Start plays the intro animation for that state and hooks the button,
 * and each click flips IsOn. initialize must run before Start or any IsOn set, since both read
 * card_ and on_.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;
using CardMaker.Common.Sound;
namespace CardMaker.MU3 {
	public class MU3UIGachaSelectionCard : MonoBehaviour {
		[SerializeField]
		private GameObject prefabCard_ = null;
		[SerializeField]
		private Animator animator_ = null;
		[SerializeField]
		private TextMeshProUGUI textBonus_ = null;
		[SerializeField]
		private Button button_ = null;
		[SerializeField]
		private Transform transCard_ = null;
		private bool on_ = false;
		/// <summary>
		/// Expired cards are forced off. The animation and sound run only when the value changes,
		/// while the no-print cover is refreshed on every set.
		/// </summary>
		public bool IsOn {
			get { return on_; }
			set {
				bool on = value;
				if ( card_.UserCard.IsExpired) {
					on = false;
				}

				if (on != on_) {
					on_ = on;
					animator_.SetInteger(MU3Static.AnimID_State, (on_) ? 1 : 0);
					animator_.SetTrigger(MU3Static.AnimID_In);

					var context = CommonContext.Instance;
					context.SoundManager.play(SoundManager.Project.MU3, SoundID.MU3.SE_CMN046);
				}

				card_.setNoPrintCover(!on_);
			}
		}
		/// <summary>
		/// Sets the interactivity of both the button and the card.
		/// </summary>
		public bool Enable {  set {button_.interactable = value; card_.Enable = value;} }
		private MU3UICard card_ = null;
		public void initialize(MU3UserCard userCard, System.Action<MU3UICard.CardData> onClick, bool forceIsNew = false, bool forceIsNewValue = false) {
			on_ = !userCard.IsExpired;
			card_ = Utility.Instantiate(prefabCard_, transCard_).GetComponent<MU3UICard>();
			var sprite = MU3ResourceManager.loadCharaCardImage(userCard.ID, 
				DB.UiResourceKindID.Card, 
				MU3ResourceManager.UIResourceSize.S
			);
			card_.set(new MU3UICard.CardData(userCard.ID, userCard), sprite, forceIsNew, forceIsNewValue);
			card_.setPrintableCover(false);
			card_.setNoPrintCover(!on_);
			card_.setDelegates(onClick, null, null);
			card_.Scale = Vector3.one;
			// The bonus text always shows a count of 4.
			textBonus_.text = CommonContext.Instance.StringBuilder.AppendFormat("オールマイティジュエル　×{0}", 4).ToString();
		}

		/// <summary>
		/// Removes the button listener and the card delegates and disables the card so it no longer
		/// responds.
		/// </summary>
		public void clear() {
			button_.onClick.RemoveAllListeners();
			card_.Enable = false;
			card_.setDelegates(null, null, null);
		}

		private void Start() {
			Utility.disableImageComponent(transCard_);
			animator_.SetInteger(MU3Static.AnimID_State, (on_) ? 1 : 0);
			animator_.SetTrigger(MU3Static.AnimID_In);
			button_.onClick.AddListener(onClick);
		}

		private void onClick() {
			IsOn = !IsOn;
		}
	}
}
