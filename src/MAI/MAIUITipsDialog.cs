/*
 * A tips dialog that animates in on create and destroys itself once its closing animation ends.
 * create plays a sound effect and fires In, and close switches state_ to State_End and fires Out.
 * Update then checks each frame with AnimatorState.isEnd whether the Out animation has finished
 * before destroying the whole game object.
 */
using UnityEngine;


namespace CardMaker.MAI
{
	/// <summary>
	///	Tipsﾀﾞｲｱﾛｸﾞを表示するｸﾗｽ.
	/// </summary>
	public class MAIUITipsDialog : MonoBehaviour
	{
		//####################################################################################
		//	定数.
		//####################################################################################
		private const int				State_Proc		=	0;
		private const int				State_End		=	1;

		//####################################################################################
		//	InspectorUI用変数.
		//####################################################################################
		[SerializeField]
		private			Animator				animator_		=	null;

		//####################################################################################
		//	通常変数.
		//####################################################################################
		private			int						state_			=	State_Proc;

		public MAIUITipsDialog()
		{
		}



		//####################################################################
		//	作成.
		//####################################################################
		public void create()
		{
			MAIContext.playSE( 13 );
			animator_.SetTrigger( MAIStatic.AnimID_In );
		}



		//####################################################################
		//	閉じる.
		//####################################################################
		public void close()
		{
			// The state changes before Out is fired, so Update starts polling from the next frame
			// on.
			state_		=	State_End;
			animator_.SetTrigger( MAIStatic.AnimID_Out );
		}




		//####################################################################
		//******	非公開メソッド	******************************************
		//####################################################################
		void	Start()
		{
		}
		void	Update()
		{
			switch( state_ )
			{
			case State_Proc:
				break;
			case State_End:
				// Destroy removes this dialog's whole game object, so any reference held elsewhere
				// then points at a destroyed object.
				if( CardMaker.Common.AnimatorState.isEnd(animator_, MAIStatic.AnimID_Out, 1.0f ) )
				{
					Destroy( gameObject );
				}
				break;
			}
		}
	}
}
