/*
 * Shows the user's name and rating in the header. Start blanks both texts. Setting Show to true
 * copies the current user's name and rating from MAIContext and fires In, while false only fires
 * Out, so the texts keep their last values while hiding.
 */
using UnityEngine;

namespace CardMaker.MAI
{
	public class MAIUIUserData : MonoBehaviour
	{
		//####################################################################################
		//	InspectorUI用変数.
		//####################################################################################
		[SerializeField]
		private			Animator				animator_		=	null;
		[SerializeField]
		private			Common.MU3Text			textName_		=	null;
		[SerializeField]
		private			Common.MU3Text			textRating_		=	null;

		//****	非公開メソッド	******************************************
		void	Start()
		{
			//	ﾀﾞﾐｰ表示.
			textName_.text		=	string.Empty;
			textRating_.text	=	string.Empty;
		}


		//########################################################################
		/// <summary>
		///	表示切り替え.
		///	表示Onだとﾕｰｻﾞｰ情報も更新する.
		/// </summary>
		//########################################################################
		public bool Show
		{
			set
			{
				if( value )
				{
					MAIUserData	data	=	MAIContext.Instance.User.Data;

					textName_.text		=	data.UserName;
					textRating_.text	=	data.Rating.ToString();

					// In is set and Out is reset so that an Out still pending cannot immediately
					// hide the panel again.
					animator_.SetTrigger(MAIStatic.AnimID_In);
					animator_.ResetTrigger(MAIStatic.AnimID_Out);
				}
				else
				{
					animator_.SetTrigger(MAIStatic.AnimID_Out);
					animator_.ResetTrigger(MAIStatic.AnimID_In);
				}
			}
		}
	}
}
