/*
 * A tab button for one gacha that shows the gacha's name, shows a limited badge for the two pickup
 * kinds, and switches to a selected look.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common;
using CardMaker.MU3;

namespace CardMaker.MU3
{
    public class MU3UIGachaTabButton : MU3UIButton
	{

		[SerializeField]
		private GameObject limited_ = null;
		[SerializeField]
		private MU3UIImageChanger imageButton_ = null;
		[SerializeField]
		private TextMeshProUGUI text_ = null;
		[SerializeField]
		private Image image_ = null;

		/// <summary>
		/// A selected tab uses pattern 1 and is disabled, so clicking the current tab again does
		/// nothing.
		/// </summary>
		public bool Selected
		{
			set
			{
				imageButton_.patternNumber = value ? 1 : 0;
				Enable = value ? false : true;
			}
		}

		/// <summary>
		/// Toggles only the image's raycast target; the button's Enable state is left unchanged.
		/// </summary>
		public bool Clickable
		{
			set
			{
				image_.raycastTarget = value;
			}
		}

        public void set(MU3Gacha gacha, bool selected)
		{
			text_.text = Utility.removeLineFeedEscape(MU3Context.StringBuilder, gacha.Name);
			limited_.SetActive(gacha.Kind == MU3Static.GachaKind.Pickup || gacha.Kind == MU3Static.GachaKind.PickupBonusRestored);
			Selected = selected;
		}
	}
}
