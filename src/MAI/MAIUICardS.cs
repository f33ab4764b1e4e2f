/*
 * Displays one small card in a card list. It sets the character, background and frame-pattern
 * images from a card type and character id, shows or hides a hologram preview, a NEW mark and a
 * character name, and forwards button clicks, double clicks and holds to caller-supplied callbacks
 * along with the card's order id. Awake wires the button events once and builds the hologram
 * preview, giving its images their own material copies so that mask textures set later through
 * setHoloMask stay on this card. Both setupNewSprite and setupRefCopy pass through disableAll,
 * which clears the order id and callbacks and deactivates the object, and then through setup_sub,
 * which reactivates it. updateSelectState compares a selected order id with this card's own and
 * plays the matching animator trigger, using isSelected_ to remember the previous result.
 */
using UnityEngine;
using UnityEngine.UI;
using CardMaker.MAI.MaiStudio;
using CardMaker.MAI.DB;
using System.Collections.Generic;

namespace CardMaker.MAI
{
    public class MAIUICardS : MonoBehaviour
    {
		//###################################################################
		//	InspectorUI用変数.
		//###################################################################
		[SerializeField]
		private MAIUICardButton						button_						=	null;

		[SerializeField]
		private Image									imageBG_					=	null;
		[SerializeField]
		private Image									imageChara_					=	null;

		[SerializeField]
		private CardMaker.Common.MU3UIImageChanger	ptnFrame_					=	null;

		/// <summary>
		/// Receives the selection triggers from updateSelectState and the Loop and Out triggers
		/// from setHoloPreview.
		/// </summary>
		[SerializeField]
		private Animator								animator_					=	null;
		[SerializeField]
		private GameObject							prefabHoloPreviewS_			=	null;
		[SerializeField]
		private Transform								transHoloPreview_			=	null;

		/// <summary>
		/// Shown and hidden together with the preview in setHoloPreview.
		/// </summary>
		[SerializeField]
		private Transform								transHoloSmallEffect_		=	null;

		[SerializeField]
		private GameObject							prefabNewMark_				=	null;	// NEWﾏｰｸﾌﾟﾚﾌｧﾌﾞ.
		[SerializeField]
		private Transform								transNewMark_				=	null;

		[SerializeField]
		private CardMaker.Common.MU3Text				textCharaNameText_			=	null;	// ｷｬﾗ名.
		[SerializeField]
		private Transform								TransCharaNameBase_			=	null;	// ｷｬﾗ名.

		[SerializeField]
		private GameObject							rootBack_					=	null;
		[SerializeField]
		private GameObject							rootFront_					=	null;
		[SerializeField]
		private GameObject							rootHolo_					=	null;
		/// <summary>
		/// Assigned only for hologram card types. For other types it keeps whatever sprite it
		/// already held, and setupRefCopy copies that sprite as it is.
		/// </summary>
		[SerializeField]
		private Image									imageHoloCharaMask_			=	null;

		//###################################################################
		//	通常変数.
		//###################################################################
		private		int								orderId_		=	-1;
		private		int								charaId_		=	-1;
		/// <summary>
		/// BronzePass here is also the type whose frame pattern serves as the fallback in
		/// toCardTypeFramePtn.
		/// </summary>
		private		CardTypeName.Table				cardType_		=	CardTypeName.Table.BronzePass;

		/// <summary>
		/// Invoked with orderId_ by the matching Base handler. A null value means that event is
		/// ignored.
		/// </summary>
		private		System.Action<int>				onClick_		=	null;
		private		System.Action<int>				onDoubleClick_	=	null;
		private		System.Action<int>				onHold_			=	null;

		/// <summary>
		/// Instance of prefabHoloPreviewS_ whose X, Y and pattern images hold material copies made
		/// in Awake.
		/// </summary>
		private		GameObject						holoPreview_	=	null;

		/// <summary>
		/// Result of the previous updateSelectState call, used to choose between the In0 and In1
		/// triggers.
		/// </summary>
		private		bool							isSelected_		=	false;	// 選択中か.

		//###################################################################
		//	定数.
		//###################################################################
		private static readonly Dictionary<CardTypeName.Table, int> toFramePtn_ = new Dictionary<CardTypeName.Table, int>()
		{
			{ CardTypeName.Table.GoldPass,		0 },
			{ CardTypeName.Table.SilverPass,	1 },
			{ CardTypeName.Table.BronzePass,	2 },
			{ CardTypeName.Table.FreedomPass,	3 }
		};

		/// <summary>
		/// Only the keys matter here. isValidCard accepts a card id only when its kind is a key, so
		/// Pass is the only kind accepted.
		/// </summary>
		private static readonly Dictionary<CardKind, int> validTypesForPrefab = new Dictionary<CardKind, int>()
		{
			{ CardKind.Pass,	1 },
		};

		//###################################################################
		//	ﾌﾟﾛﾊﾟﾃｨ
		//###################################################################
		public					int						OrderId
		{
			get { return orderId_; }
		}

		public					int						CharaId
		{
			get { return charaId_; }
		}

		public					CardTypeName.Table		CardType
		{
			get { return cardType_; }
		}


		//#######################################################################
		//	初期化.
		//#######################################################################
		private void Awake()
		{
			// The order id and callbacks are cleared before the button events are hooked, so an
			// event arriving before any setup reaches no callback.
			orderId_			=	-1;
			onClick_			=	null;
			onDoubleClick_		=	null;
			onHold_				=	null;

			// Button events are registered only here. Later setups swap the stored callbacks and
			// do not touch the listeners.
			button_.onClick.AddListener( onClickBase );
			button_.onDoubleClick.AddListener( onDoubleClickBase );
			button_.onHold.AddListener( onHoldBase );

			CardMaker.Common.Utility.disableImageComponent( transNewMark_ );
			CardMaker.Common.Utility.Instantiate( prefabNewMark_, transNewMark_ );

			// Created in Awake so holoPreview_ is set as soon as the card exists. Start only
			// retries if it is still null.
			holoPreview_	=	CardMaker.Common.Utility.Instantiate( prefabHoloPreviewS_, transHoloPreview_ );

			//	ﾏﾃﾘｱﾙの色々を設定する.
			Transform	holoPreview			=	holoPreview_.transform;

			//	Image系ｺﾝﾎﾟｰﾈﾝﾄを集める.
			const string	objName_X			=	"Horoguramu_X";
			const string	objName_Y			=	"Horoguramu_Y";
			const string	objName_Pattern		=	"Horoguramu_Pattern";
			// Each child is found by name anywhere under the preview. A child that is not found
			// gives a falsy result, and its material is left unchanged.
			Image			imgComp_X			=	CardMaker.Common.Utility.findChildRecursive<Image>( holoPreview, objName_X );
			Image			imgComp_Y			=	CardMaker.Common.Utility.findChildRecursive<Image>( holoPreview, objName_Y );
			Image			imgComp_Pattern		=	CardMaker.Common.Utility.findChildRecursive<Image>( holoPreview, objName_Pattern );
			Material		workMat				=	null;

			//	ﾏﾃﾘｱﾙを複製して本ｵﾌﾞｼﾞｪｸﾄだけ他に影響しないようにしとく.
			if( imgComp_X )
			{
				// The X image receives a new copy of its material, and the Y image is then given
				// that same copy, so X and Y share one material instance that belongs to this card
				// alone.
				workMat				=	new Material( imgComp_X.material );
				imgComp_X.material	=	workMat;
			}
			if( imgComp_Y )
			{
				// If X was not found, Y receives a copy of its own material instead.
				if( workMat == null )
				{
					workMat				=	new Material( imgComp_Y.material );
				}
				imgComp_Y.material	=	workMat;
			}

			if( imgComp_Pattern )
			{
				// The pattern image always gets its own separate copy, not the one shared by X and
				// Y.
				workMat				=	new Material( imgComp_Pattern.material );
				imgComp_Pattern.material	=	workMat;
			}

		}


		private void Start()
		{
			// Application.isPlaying stops this fallback from instantiating outside play mode. In
			// normal play, Awake has already filled holoPreview_.
			if( null == holoPreview_ && Application.isPlaying )
			{
				holoPreview_	=	CardMaker.Common.Utility.Instantiate( prefabHoloPreviewS_, transHoloPreview_ );
			}
		}



		//#######################################################################
		//	ｶｰﾄﾞ絵を変更する.
		//#######################################################################

		/// <summary>
		///	ｶｰﾄﾞ絵を変更する.
		/// </summary>
		/// <param name="cardType">ｶｰﾄﾞﾀｲﾌﾟ</param>
		/// <param name="charaId">ｷｬﾗID</param>
		/// <param name="orderId">配置ID</param>
		/// <param name="onClick">ｸﾘｯｸ時</param>
		/// <param name="onDoubleClick">ﾀﾞﾌﾞﾙｸﾘｯｸ時</param>
		/// <param name="onHold">ﾎｰﾙﾄﾞ時</param>
		public void setupNewSprite( int charaId, CardTypeName.Table cardType, int orderId, System.Action<int> onClick, System.Action<int> onDoubleClick, System.Action<int> onHold )
		{
			// The order id and callbacks are set after the image setup because that overload runs
			// disableAll, which clears them. Swapping the order would lose the values passed in.
			setupNewSprite( cardType, charaId );
			setOrderId( orderId );
			setOnClick( onClick );
			setOnDoubleClick( onDoubleClick );
			setOnHold( onHold );
		}



		/// <summary>
		///	ｶｰﾄﾞ絵を変更する.
		/// </summary>
		/// <param name="cardType">ｶｰﾄﾞﾀｲﾌﾟ</param>
		/// <param name="charaId">ｷｬﾗID</param>
		public void setupNewSprite( CardTypeName.Table cardType, int charaId )
		{
			// Resets the order id and callbacks and deactivates the object first. setup_sub turns
			// it back on once the sprites are assigned.
			disableAll();

			charaId_			=	charaId;
			cardType_			=	cardType;

			// The character and background sprites are requested at size S for this card type and
			// character id. The hologram mask below is requested at size L.
			Sprite		spriteChara			=	MAIResourceManager.createSpriteWithCardTypeCharaId( UiResourceKindID.CardChara,	cardType, charaId, MAIResourceManager.UIResourceSize.S );
			Sprite		spriteBG			=	MAIResourceManager.createSpriteWithCardTypeCharaId( UiResourceKindID.Begin,			cardType, charaId, MAIResourceManager.UIResourceSize.S );
			// Example: GoldPass gives frame pattern 0 and FreedomPass gives 3. A type missing from
			// the table gives BronzePass's 2.
			int			patNum				=	toCardTypeFramePtn( cardType_ );
			// Stays null for non-hologram types, and setup_sub then leaves imageHoloCharaMask_
			// untouched.
			Sprite		spriteMask			=	null;
			if( MAIStudioHelper.isHolo( cardType ) )
			{
				spriteMask			=	MAIResourceManager.createSpriteWithCardTypeCharaId( UiResourceKindID.CardMask,		cardType, charaId, MAIResourceManager.UIResourceSize.L );
			}
			setup_sub( cardType, spriteChara, spriteBG, spriteMask, patNum );
		}



		//#######################################################################
		//	ｶｰﾄﾞ絵を変更する(他画像からのSpriteｺﾋﾟ).
		//#######################################################################
		public void setupRefCopy( MAIUICardS src )
		{
			// disableAll runs before the null check, so a null source still leaves this card
			// hidden with its callbacks cleared.
			disableAll();

			if( null == src )	return;

			// Reuses the source card's current sprites and frame pattern instead of loading them
			// again. The order id and callbacks are not copied, so they stay cleared until they
			// are set again.
			setup_sub( src.cardType_, src.imageChara_.sprite, src.imageBG_.sprite, src.imageHoloCharaMask_.sprite, (int)src.ptnFrame_.patternNumber );
		}



		//#######################################################################
		//	ｶｰﾄﾞ絵を変更する(内部用処理).
		//#######################################################################
		private void setup_sub( CardTypeName.Table cardType, Sprite spriteChara, Sprite spriteBG, Sprite spriteHoloCharaMask, int patternNum )
		{
			//	有効化し忘れると子の状態は反映されない.
			gameObject.SetActive( true );

			// The sprites and pattern are applied after the object is activated, as the note above
			// requires.
			imageChara_.sprite		=	spriteChara;
			imageBG_.sprite			=	spriteBG;
			ptnFrame_.patternNumber	=	patternNum;

			//	ﾎﾛｶｰﾄﾞの場合.
			if( MAIStudioHelper.isHolo( cardType ) )
			{
				imageHoloCharaMask_.sprite	=	spriteHoloCharaMask;
			}

			// Hologram types turn on the preview and its looping animation, and other types hide
			// both. The NEW mark and the name are hidden after every setup, so callers must show
			// them afterwards with setNewMark or setCharaName.
			setHoloPreview( MAIStudioHelper.isHolo( cardType ) );
			setNewMark( false );
			setCharaName( false );
		}



		//#####################################################################
		//	全無効化.
		//#####################################################################
		public void disableAll()
		{
			// Sets the order id to -1 and drops all three callbacks, so any leftover event calls
			// nothing.
			setOrderId( -1 );
			setOnClick( null );
			setOnDoubleClick( null );
			setOnHold( null );

			//	表示していないｵﾌﾞｼﾞｪｸﾄは非ｱｸﾃｨﾌﾞにしていないとMaskﾃｸｽﾁｬｰなどを切り替えられない.
			gameObject.SetActive( false );
		}



		//#####################################################################
		//	配置IDを設定.
		//#####################################################################
		public void setOrderId( int orderId )
		{
			orderId_		=	orderId;
		}



		//#####################################################################
		//	ｶｰﾄﾞ押下処理.
		//#####################################################################
		public void setOnClick( System.Action<int> onClick )
		{
			onClick_		=	onClick;
		}


		//#####################################################################
		//	ｶｰﾄﾞ2重押下処理.
		//#####################################################################
		public void setOnDoubleClick( System.Action<int> onDoubleClick )
		{
			onDoubleClick_	=	onDoubleClick;
		}



		//#####################################################################
		//	ｶｰﾄﾞ長押し処理.
		//#####################################################################
		public void setOnHold( System.Action<int> onHold )
		{
			onHold_			=	onHold;
		}



		//#####################################################################
		//	ﾎﾛﾏｽｸ用ﾃｸｽﾁｬｰを更新.
		//#####################################################################
		public void setHoloMask( Texture2D texture )
		{
			// If the preview is still missing while playing, it is created here under this card's
			// own transform.
			if( null == holoPreview_ && Application.isPlaying )
			{
				holoPreview_	=	CardMaker.Common.Utility.Instantiate( prefabHoloPreviewS_, transform );
			}

			// A null texture returns only after that creation step, and the current masks stay
			// unchanged.
			if( null == texture )
			{
				return;
			}

			if( null != holoPreview_ )
			{
				// Bilinear filtering is set on the passed texture object itself, so every other
				// user of that texture sees the change too.
				texture.filterMode = FilterMode.Bilinear;
				//	ﾏﾃﾘｱﾙの色々を設定する.
				Transform	holoPreview			=	holoPreview_.transform;

				//	Image系ｺﾝﾎﾟｰﾈﾝﾄを集める.
				const string	objName_X			=	"Horoguramu_X";
				const string	objName_Y			=	"Horoguramu_Y";
				const string	objName_Pattern		=	"Horoguramu_Pattern";
				Image			imgComp_X			=	CardMaker.Common.Utility.findChildRecursive<Image>( holoPreview, objName_X );
				Image			imgComp_Y			=	CardMaker.Common.Utility.findChildRecursive<Image>( holoPreview, objName_Y );
				Image			imgComp_Pattern		=	CardMaker.Common.Utility.findChildRecursive<Image>( holoPreview, objName_Pattern );

				//	ﾏﾃﾘｱﾙにあるﾏｽｸﾃｸｽﾁｬｰとして指定している箇所を切り替える.
				if( imgComp_X )
				{
					// When Awake found both X and Y, they share one material copy, so setting the
					// texture on X already changes Y. The pattern image has its own copy and needs
					// its own call.
					imgComp_X.material.SetTexture( MAIStatic.ShaderPropertyID_MaskTexture, texture );
				}

				if( imgComp_Y )
				{
					imgComp_Y.material.SetTexture( MAIStatic.ShaderPropertyID_MaskTexture, texture );
				}

				if( imgComp_Pattern )
				{
					imgComp_Pattern.material.SetTexture( MAIStatic.ShaderPropertyID_MaskTexture, texture );
				}

				// The preview is shown whenever a texture is applied, whatever the current card
				// type.
				holoPreview_.SetActive( true );
			}
		}



		//#####################################################################
		//	ﾎﾛ加工あり、なしの表示切り替え.
		//#####################################################################
		public void setMainHoloPreview( bool isActive )
		{
			const string	objName_All				=	"Add_Pattern_All";
			const string	objName_AE				=	"Add_Pattern_AE";
			// holoPreview_ is used without a null check, so the preview must already exist when
			// this is called.
			Transform		holoPreview				=	holoPreview_.transform;
			Transform		trans_All				=	CardMaker.Common.Utility.findChildRecursive( holoPreview, objName_All );
			Transform		trans_AE				=	CardMaker.Common.Utility.findChildRecursive( holoPreview, objName_AE );

			//	とりあえず両方のON/OFFを切り替える.
			if( null != trans_All )
			{
				// Both named pattern children get the same on or off state. A child that is not
				// found is skipped.
				trans_All.gameObject.SetActive( isActive );
			}
			if( null != trans_AE )
			{
				trans_AE.gameObject.SetActive( isActive );
			}
		}



		//#####################################################################
		//	ﾎﾛﾏｽｸ画像書き出し用.
		//#####################################################################
		public void setForHoloMaskRender()
		{
			// Leaves only the front layer visible and hides the back layer, the preview and the
			// hologram root.
			rootBack_.SetActive( false );
			rootFront_.SetActive( true );

			if( holoPreview_ )
			{
				holoPreview_.SetActive( false );
			}

			rootHolo_.SetActive( false );
		}


		//#####################################################################
		//	ﾎﾛｶｰﾄﾞ用.
		//#####################################################################
		public void setForHoloRender()
		{
			// The opposite layout: only the hologram root stays visible, and the back, front and
			// preview are hidden.
			rootBack_.SetActive( false );
			rootFront_.SetActive( false );

			rootHolo_.SetActive( true );

			if( holoPreview_ )
			{
				holoPreview_.SetActive( false );
			}
		}



		//#####################################################################
		//	選択中状態の更新処理.
		//#####################################################################
		public void updateSelectState( int orderId )
		{
			//	自身が選択状態中か.
			if( orderId == OrderId )
			{
				//	前処理が選択状態中の場合は、選択状態中のｱﾆﾒｰｼｮﾝを行わない.
				if( ! isSelected_ )
				{
					// The first selection plays In0. Repeating the same order id while already
					// selected plays In1 instead. Example: selecting order 3 twice plays In0 and
					// then In1 on card 3; selecting order 5 next plays Out on card 3.
					setAnimatorTrigger( MAIStatic.AnimID_In0 );
				}
				else
				{
					setAnimatorTrigger( MAIStatic.AnimID_In1 );
				}
				isSelected_	=	true;
			}
			else
			{
				// Every non-matching card plays Out on each call, even if it was not selected, and
				// clears its flag.
				setAnimatorTrigger( MAIStatic.AnimID_Out );
				isSelected_	=	false;
			}
		}



		//#####################################################################
		//	NEWﾏｰｸ表示.
		//#####################################################################
		public void setNewMark( bool isSet )
		{
			transNewMark_.gameObject.SetActive( isSet );
		}



		//#####################################################################
		//	ｷｬﾗ名表示.
		//#####################################################################
		public void setCharaName( bool isSet )
		{
			// The text and its backdrop are toggled together.
			textCharaNameText_.gameObject.SetActive( isSet );
			TransCharaNameBase_.gameObject.SetActive( isSet );

			if( isSet )
			{
				// The name is looked up from charaId_ each time it is shown. If no data exists for
				// that id, the text keeps whatever it showed before.
				CardCharaData	c	=	MAIDataManager.GetInstance().getCardChara( charaId_ );
				if( c != null )
				{
					textCharaNameText_.text		=	c.name.str;
				}
			}
		}



		//#####################################################################
		//	ﾎﾛｶｰﾄﾞ効果表示.
		//#####################################################################
		public void setHoloPreview( bool isSet )
		{
			if( isSet )
			{
				transHoloSmallEffect_.gameObject.SetActive( true );
				// When showing, Out is reset before Loop is set, and when hiding the reverse
				// happens, so a trigger still pending from the other state cannot fire afterwards.
				animator_.ResetTrigger( MAIStatic.AnimID_Out );
				animator_.SetTrigger( MAIStatic.AnimID_Loop );
				holoPreview_.SetActive( true );
			}
			else
			{
				animator_.ResetTrigger( MAIStatic.AnimID_Loop );
				animator_.SetTrigger( MAIStatic.AnimID_Out );
				holoPreview_.SetActive( false );
				transHoloSmallEffect_.gameObject.SetActive( false );
			}
		}



		//#####################################################################
		//	ｸﾘｯｸ時の処理.
		//#####################################################################
		public void onClickBase()
		{
			// Each handler passes orderId_, so one callback can serve many cards and still tell
			// them apart.
			if( null != onClick_ )
			{
				onClick_( orderId_ );
			}
		}

		//#####################################################################
		//	ﾀﾞﾌﾞﾙｸﾘｯｸ時の処理.
		//#####################################################################
		public void onDoubleClickBase()
		{
			if( null != onDoubleClick_ )
			{
				onDoubleClick_( orderId_ );
			}
		}

		//#####################################################################
		//	長押し ｸﾘｯｸ時の処理.
		//#####################################################################
		public void onHoldBase()
		{
			if( null != onHold_ )
			{
				onHold_( orderId_ );
			}
		}



		//#####################################################################
		//	ｶｰﾄﾞﾀｲﾌﾟからﾌﾚｰﾑﾊﾟﾀｰﾝを取得する.
		//#####################################################################
		private static int toCardTypeFramePtn( CardTypeName.Table cardType )
		{
			if( ! toFramePtn_.ContainsKey( cardType ) )
			{
				// Any type without an entry falls back to the BronzePass pattern, 2.
				return toFramePtn_[CardTypeName.Table.BronzePass];
			}
			return toFramePtn_[cardType];
		}



		//#####################################################################
		//	ｶｰﾄﾞの種類が未確定の場合は、ﾌﾟﾚﾌｧﾌﾞ置き場にHitしない.
		//#####################################################################
		private static bool isValidCard( int cardId )
		{
			// The card id is reduced to its kind by MAIStudioHelper.cardIdToKind, and that kind
			// decides the result.
			CardKind	kind	=	MAIStudioHelper.cardIdToKind( cardId );
			if( ! validTypesForPrefab.ContainsKey( kind ) )
			{
				return false;
			}
			return true;
		}




		//#####################################################################
		//	ｱﾆﾒｰﾀｰのﾄﾘｶﾞｰを起動.
		//#####################################################################
		private void setAnimatorTrigger( int id )
		{
			//	非表示状態ではｺﾝﾎﾟｰﾈﾝﾄにｱｸｾｽできないみたいなので表示中のみの処理.
			if( ! gameObject.activeSelf )
			{
				// Returns without setting the trigger while this object is inactive, so selection
				// changes on hidden cards are dropped, not queued.
				return;
			}

			animator_.SetTrigger( id );
		}
	}
}
