/*
 * Drives the footer bar through its animator. start activates the bar and fires In0, playAttention
 * fires In1, end clears both In triggers and fires Out, and isInEnd reports whether layer 0 is in
 * the loop state. The component's own Start disables the print button's image component and
 * deactivates the bar, so the bar stays hidden until start is called. The left and right arrows
 * are toggled through write-only properties.
 */
using UnityEngine;

namespace CardMaker.MAI
{
	public class MAIUIFooter : MonoBehaviour
	{
		//####################################################################################
		//	InspectorUI用変数.
		//####################################################################################
		[SerializeField]
		private			Animator				animator_			=	null;
		[SerializeField]
		private			Transform				transButtonPrint_	=	null;

		[SerializeField]
		private			GameObject				arrowLeft_			=	null;
		[SerializeField]
		private			GameObject				arrowRight_			=	null;

		public MAIUIFooter()
		{
		}


		//########################################################################
		//	初期化.
		//########################################################################
		public void start()
		{
			//	本ｵﾌﾞｼﾞｪｸﾄも非ｱｸﾃｨﾌﾞにできないので、一度起動しとく.
			gameObject.SetActive( true );

			animator_.SetTrigger( MAIStatic.AnimID_In0 );
			// Out is reset after In0 is set so that an Out still pending from an earlier end
			// cannot hide the bar again right away.
			animator_.ResetTrigger( MAIStatic.AnimID_Out );
		}

		public bool isInEnd()
		{
			// Compares only the short name hash of the current state on layer 0 with the loop
			// state.
			int	ID	=	animator_.GetCurrentAnimatorStateInfo( 0 ).shortNameHash;
			return	( MAIStatic.AnimStateName_Loop == ID );
		}

		public void end()
		{
			animator_.ResetTrigger( MAIStatic.AnimID_In0 );
			animator_.ResetTrigger( MAIStatic.AnimID_In1 );
			animator_.SetTrigger( MAIStatic.AnimID_Out );
		}
		public bool ShowArrowLeft
		{
			set{ arrowLeft_.SetActive( value ); }
		}
		public bool ShowArrowRight
		{
			set{ arrowRight_.SetActive( value ); }
		}

		public void playAttention()
		{
			animator_.SetTrigger( MAIStatic.AnimID_In1 );
		}


		void	Start()
		{
			//	※独自ｱｸﾃｨﾌﾞ切り替えだと以下処理必要.
			CardMaker.Common.Utility.disableImageComponent( transButtonPrint_ );
			gameObject.SetActive( false );
		}
	}
}
