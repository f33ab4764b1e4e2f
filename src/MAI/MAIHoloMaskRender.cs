/*
 * Renders a hologram mask for one card at a time. Awake creates a card from the prefab under the
 * render target and keeps it. startHoloRender first cancels any work in progress, then loads the
 * display info into that card and asks cardRenderer_ to render its mask. The renderer answers
 * through onFinishRenderHoloMask, which copies the pixel array into a texture, puts the texture on
 * the card and passes it to the caller with the stored order index. A card that is not holo gets a
 * null texture straight away, and no mask is rendered for it.
 */
using UnityEngine;

namespace CardMaker.MAI
{
	/// <summary>
	/// 簡易ホログラムマスクレンダー
	/// </summary>
	public class MAIHoloMaskRender : MonoBehaviour
	{
		//==============================================================
		// variable(SerializeField)
		//==============================================================

		[SerializeField]
		private GameObject	prefabCard_ = null;

		[SerializeField]
		private MAICardRenderer	cardRenderer_ = null;

		[SerializeField]
		private RectTransform		transCardForRender_ = null;		// カードのレンダリング先オブジェクト

		//==============================================================
		// variable
		//==============================================================

		private UI_CMA_CardData_00	cardForRender_			= null;

		/// <summary>
		/// Set by setup for holo cards only, then invoked from onFinishRenderHoloMask.
		/// </summary>
		private System.Action<Texture2D, int>	onFinishHoloMaskRender_	= null;

		private Texture2D		textureHoloMask_		= null;
		/// <summary>
		/// Echoed back to the caller, so it can match a finished texture to the request that
		/// produced it.
		/// </summary>
		private int orderIndex_;

		/// <summary>
		/// Unlike cancel, this leaves cardRenderer_'s coroutines running. It needs cardForRender_,
		/// so it must not run before Awake.
		/// </summary>
		public void reset()
		{
			textureHoloMask_	= null;

			// カードに設定されていたマスク情報は参照が残ったままなので書き換えが必要

			cardForRender_.reset(true);

			onFinishHoloMaskRender_	= null;
			orderIndex_ = 0;
		}

		/// <summary>
		/// Stops every coroutine started on cardRenderer_. A render driven by them then never
		/// reaches onFinishRenderHoloMask for the old card.
		/// </summary>
		public void	cancel()
		{
			textureHoloMask_	= null;
			cardForRender_.reset( true );

			cardRenderer_.StopAllCoroutines();

			orderIndex_ = 0;
		}

		public void startHoloRender( UI_CMA_CardData_00.DispInfo cardData, int orderIndex, System.Action<Texture2D, int> onFinishHoloMaskRender )
		{
			// Cancelling first drops the previous texture reference, so the texture handed to an
			// earlier caller is never overwritten by this request.
			cancel();
			setup( cardData, orderIndex, onFinishHoloMaskRender );
		}

		//--------------------------------------------------------------

		private void Awake()
		{
			Common.Utility.disableImageComponent( transCardForRender_ );

			// The card is made once here. reset, cancel and setup all use it, so they rely on
			// Awake having run.
			cardForRender_	= Common.Utility.Instantiate2D( prefabCard_, transCardForRender_ ).GetComponent<UI_CMA_CardData_00>();
		}


		private void OnDestroy()
		{
			destroy( ref textureHoloMask_ );
		}

		//--------------------------------------------------------------

		private void setup( UI_CMA_CardData_00.DispInfo cardData, int orderIndex, System.Action<Texture2D, int> onFinishHoloRender)
		{
			// A non-holo card reports null to the caller right away and no mask is rendered.
			if( cardData.isHolo() == false )
			{
				if( onFinishHoloRender != null )
				{
					onFinishHoloRender(null, orderIndex);
				}
				return;
			}

			orderIndex_ = orderIndex;
			onFinishHoloMaskRender_ = onFinishHoloRender;

			cardForRender_.set( cardData );
			cardForRender_.CardMask = true;
			cardForRender_.setImage();

			updateHoloMask();
		}


		//--------------------------------------------------------------

		private void updateHoloMask()
		{
			renderHoloMask( cardForRender_, onFinishRenderHoloMask );
		}

		//--------------------------------------------------------------

		private void renderHoloMask( UI_CMA_CardData_00 cardData, MAICardRenderer.OnFinishRender onFinish )
		{
			cardRenderer_.renderHoloMask( cardData, onFinish );
		}

		//--------------------------------------------------------------

		private void onFinishRenderHoloMask( int width, int height, Color32[] holoMask )
		{
			// On a null result nothing is built and the caller's callback is never invoked.
			if( holoMask == null )
			{
				return;
			}

			if( null == textureHoloMask_ )
			{
				// Built only when no texture is held. Since startHoloRender cancels first, each
				// request gets a new texture at the reported width and height.
				textureHoloMask_	= new Texture2D( width, height, TextureFormat.ARGB32, false, false );
				// Point filtering keeps mask texels unblended when sampled.
				textureHoloMask_.filterMode	= FilterMode.Point;
			}

			textureHoloMask_.SetPixels32( holoMask );
			// Uploads the pixels without generating mipmaps and keeps the texture readable.
			textureHoloMask_.Apply( false, false );

			cardForRender_.setHoloMask( textureHoloMask_ );

			if( onFinishHoloMaskRender_ != null )
			{
				onFinishHoloMaskRender_( textureHoloMask_, orderIndex_ );
			}
		}

		//--------------------------------------------------------------

		private void destroy( ref Texture2D texture )
		{
			// Only the texture referenced at the time is destroyed, and the field is cleared so a
			// second call does nothing.
			if( null != texture )
			{
				GameObject.Destroy( texture );
				texture	= null;
			}
		}

		//--------------------------------------------------------------

	}

}
