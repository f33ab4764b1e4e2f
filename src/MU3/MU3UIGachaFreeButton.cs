/*
 * Drives a free-draw button for a gacha with three draw sizes, whose enum values equal their draw
 * counts. initialize maps a position number to a type and a title pattern. update decides, from
 * ticket stock and an NG flag, whether the button can be used and which notice pattern to show.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common;
using CardMaker.MU3;

namespace CardMaker.MU3
{
    public class MU3UIGachaFreeButton : MU3UIButton
	{
		public enum Type
        {
			DrawOne = 1,
			DrawFive = 5,
			DrawEleven = 11
		}

		[SerializeField]
		private MU3UIImageChanger imageTitle_ = null;
		[SerializeField]
		private Image imageTicket_ = null;
		[SerializeField]
		private MU3UIImageChanger disabledNotice_ = null;

		private Type type_ = Type.DrawOne;

		/// <summary>
		/// Maps 0 to DrawOne and 1 to DrawFive; every other value, negatives included, maps to
		/// DrawEleven.
		/// </summary>
		public static Type toType(int number)
		{
			switch (number)
			{
				case 0:
					return Type.DrawOne;
				case 1:
					return Type.DrawFive;
				case 2:
				default:
					return Type.DrawEleven;
			}
		}

		public static int toDrawCount(Type type)
        {
			return (int)type;
        }

		/// <summary>
		/// Shows the disabled notice and switches the animator state; the animator is optional.
		/// </summary>
		public bool Disable
		{
			set
			{
				disabledNotice_.gameObject.SetActive(value);
				if (null != animator_)
				{
					animator_.SetInteger(CommonStatic.AnimID_State, value ? State_Disable : State_Enable);
				}
			}
		}

		public void initialize(int number)
		{
			type_ = toType(number);
			imageTitle_.patternNumber = number;
			disabledNotice_.patternNumber = 0;
		}

		public void update(MU3Gacha gacha, MU3UserGacha userGacha, MU3UserItem ticket, bool isNGRoll, int rollCount)
		{
			bool enable = true;

			// A missing ticket or too little stock disables the button. For example, stock 3 with
			// rollCount 5 disables it and shows the gacha's own ticket image, or no image if none
			// is found.
			if (ticket == null || ticket.Stock < rollCount)
			{
				var dataManager = ContextBase<CommonContext>.Instance.MU3DataManager;
				var gachaTicket = dataManager.findGachaTicket(gacha.ID, 1);
				imageTicket_.sprite = (gachaTicket != null) ? MU3ResourceManager.loadGachaTicketImage(gachaTicket.GetID()) : null;
				disabledNotice_.patternNumber = 0;
				enable = false;
			}
			else
            {
				imageTicket_.sprite = MU3ResourceManager.loadGachaTicketImage(ticket.ID);
				if(isNGRoll == true)
                {
					// The ticket is usable, but an NG roll still disables the button with notice
					// pattern 2.
					disabledNotice_.patternNumber = 2;
					enable = false;
				}
			}
			// ForceEnable and Disable are always set together from the same flag.
			ForceEnable = enable;
			Disable = (enable == false);
		}
	}

}
