/*
 * Shows a card preview with in and out animations, then removes itself. Awake creates the card
 * from the prefab, scales it and routes the button to onClick. initializeCard shows the card,
 * starts the in animation and stores the finish callback. It fills the card from the ids, user
 * data and an optional holo mask only when the common context exists and the card id passes
 * canSetNoChara. Update waits for the Loop state, and a click or end() starts the out animation.
 * When the Out state has played through, the callback runs and the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common.Sound;
using Common = CardMaker.Common;

namespace CardMaker.MAI
{
	/// <summary>
	/// カードプレビュー
	/// </summary>
	public class MAIUICardPreview : MonoBehaviour
	{
		//==============================================================
		// const
		//==============================================================

		private static readonly Vector2 CardScale = new Vector2( 0.85833335f, 0.8366337f );

		/// <summary>
		/// Init waits for the in animation to reach Loop, Proc waits for a click, and End waits for
		/// the out animation to finish.
		/// </summary>
		private const int	State_Init	= 0;
		private const int	State_Proc	= 1;
		private const int	State_End	= 2;


		//==============================================================
		// variable(SerializeField)
		//==============================================================

		[SerializeField]
		private Animator	animator_		= null;	// カード演出

		[SerializeField]
		private GameObject	prefabCardData_	= null;

		[SerializeField]
		private Transform	transCard_		= null;

		[SerializeField]
		private Button		button_			= null;

		//==============================================================
		// variable
		//==============================================================

		private System.Action	onFinish_	= null;

		private int		state_				= State_Init;


		private UI_CMA_CardData_00				cardData_				= null;

		//==============================================================
		// method
		//==============================================================

		public void initializeCard(int cardID, int charaID, Texture2D textureHoloMask, System.Action onFinish)
		{
			// Activation, the in trigger and the callback come before the early returns. If the
			// card data cannot be set, the preview still animates and still finishes.
			cardData_.gameObject.SetActive( true );
			Common.Utility.disableImageComponent( transCard_ );

			//--------
			animator_.SetTrigger( MAIStatic.AnimID_In );

			onFinish_ = onFinish;

			//--------
			if( Common.ContextBase<Common.CommonContext>.Exists == false )
			{
				return;
			}

			//--------
			if( UI_CMA_CardData_00.DispInfo.canSetNoChara( cardID ) == false )
			{
				return;
			}

			var	cardInfo	= new UI_CMA_CardData_00.DispInfo();
			cardInfo.setupWithCharaId(cardID, charaID, MAIContext.Instance.User.Data);

			cardData_.set( cardInfo );
			cardData_.setImage();

			// The holo mask is optional, and a null texture leaves the card without one.
			if (textureHoloMask != null)
			{
				cardData_.setHoloMask(textureHoloMask);
			}

			//--------
			var	commonContext	= Common.CommonContext.Instance;
			if( commonContext )
			{	//--------
				commonContext.SoundManager.play( SoundManager.Project.MAI, 8, 1.0f, false, Priority.SE );
			}	//--------
		}

		//--------

		public void setHoloMask(Texture2D texture)
		{
			// cardData_ exists only after Awake, so an earlier call does nothing.
			if(cardData_ != null)
			{
				cardData_.setHoloMask(texture);
			}
		}

		//--------

		public void	end( bool clearCallback )
		{
			// Passing true closes the preview without notifying the caller. Closing goes through
			// onClick, so a call after closing has already begun does nothing.
			if( clearCallback )
			{
				onFinish_	= null;
			}

			onClick();
		}

		//==============================================================
		//==============================================================

		private void Awake()
		{
			Common.Utility.disableImageComponent( transCard_ );

			//--------

			cardData_	= Common.Utility.Instantiate( prefabCardData_, transCard_ ).GetComponentInChildren<UI_CMA_CardData_00>();
			// Scales the created card's RectTransform by CardScale to fit the preview.
			setCardScale( cardData_.gameObject );

			// A button click and end() share onClick, so the close logic lives in one place.
			button_.onClick.AddListener( onClick );

			//--------

			if( Common.ContextBase<Common.CommonContext>.Exists == false )
			{
				return;
			}
		}

		//--------

		private void Update()
		{
			switch( state_ )
			{
			case State_Init:
				var	currentStateInfo	= animator_.GetCurrentAnimatorStateInfo( 0 );

				// There is no case for Proc, so the preview sits there until onClick moves it to
				// End. A click during Init also goes straight to End.
				if( MAIStatic.AnimStateName_Loop == currentStateInfo.shortNameHash )
				{
					state_	= State_Proc;
				}
				break;
			case State_End:
				{
					currentStateInfo	= animator_.GetCurrentAnimatorStateInfo( 0 );

					// A normalizedTime of 1 or more means the Out animation has completed at least
					// one pass. Checking the state name first ignores the previous state while the
					// transition is still starting.
					if( MAIStatic.AnimStateName_Out == currentStateInfo.shortNameHash &&
						1.0f <= currentStateInfo.normalizedTime )
					{
						if( onFinish_ != null )
						{
							// The callback runs before Destroy, while the preview object still
							// exists.
							onFinish_();
						}

						Destroy( gameObject );
					}
				}
				break;
			}
		}

		//--------

		private void onClick()
		{
			// Without this guard, a second click would retrigger Out and play the close sound
			// again.
			if( state_ == State_End )
				return;

			animator_.SetTrigger( MAIStatic.AnimID_Out );
			state_	= State_End;

			//--------
			Common.CommonContext	commonContext	= Common.CommonContext.Instance;
			if( commonContext )
			{	//--------
				Common.ContextBase<Common.CommonContext>.Instance.SoundManager.play( SoundManager.Project.MAI, 9, 1.0f, false, Priority.SE );
			}	//--------
		}

		//--------

		private void setCardScale( GameObject childObj )
		{
			// Without a RectTransform the child keeps its prefab scale.
			RectTransform rectChild	= childObj.GetComponent<RectTransform>();
			if( rectChild == null )
			{
				return;
			}

			rectChild.localScale	= new Vector3( CardScale.x, CardScale.y, rectChild.localScale.y );
		}

		//--------------------------------------------------------------
	}
}
