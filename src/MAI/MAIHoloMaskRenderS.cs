/*
 * Renders hologram masks for a queue of requests, one at a time and in enqueue order.
 * renderHoloReq only enqueues a request. Update advances a two-state Mode over Idle and MakeHolo.
 * In the Idle handler, the head request is peeked, the card sprite is rebuilt from its character
 * id and type, cardRenderer_ is asked for the mask, and the state moves to MakeHolo. MakeHolo does
 * nothing and waits for onFinishRenderHoloMask. That callback fills the texture, hands it to the
 * head request's callback with that request's order index, dequeues the request and returns to
 * Idle. A request therefore stays at the head of the queue until its own mask has finished.
 */
using UnityEngine;
using System.Collections.Generic;

using CardMaker.Common;

using CardMaker.MAI;
using CardMaker.MAI.MaiStudio;

namespace CardMaker.MAI
{
	/// <summary>
	/// 簡易ホログラムマスクレンダー
	/// </summary>
	public class MAIHoloMaskRenderS : MonoBehaviour
	{
		//==============================================================
		// variable(SerializeField)
		//==============================================================

		[SerializeField]
		private GameObject	prefabCardS_ = null;

		[SerializeField]
		private MAICardRendererS	cardRenderer_ = null;

		[SerializeField]
		private RectTransform		transCardForRender_ = null;		// カードのレンダリング先オブジェクト

		/// <summary>
		/// One queued request. The private parameterless constructor means every instance must be
		/// built with all four values.
		/// </summary>
		private class ReqInfo
		{
			private ReqInfo(){}

			public ReqInfo(int charaId, CardTypeName.Table type, int orderIndex, System.Action<Texture2D, int> onFinishHoloMaskRender)
			{
				charaId_ = charaId;
				type_ = type;
				orderIndex_ = orderIndex;
				onFinishHoloMaskRender_ = onFinishHoloMaskRender;
			}

			public int charaId_;
			public CardTypeName.Table type_;
			public int orderIndex_;
			public System.Action<Texture2D, int> onFinishHoloMaskRender_;
		}

		//==============================================================
		// variable
		//==============================================================

		private enum State
		{
			Idle,
			MakeHolo,
		}
		private Mode<MAIHoloMaskRenderS, State>	mode_;


		/// <summary>
		/// The head is the request being rendered. It is peeked while in use and dequeued only
		/// after its callback has run.
		/// </summary>
		private Queue<ReqInfo> reqQueue_	= new Queue<ReqInfo>();

		private MAIUICardS	cardForRender_			= null;

		/// <summary>
		/// Callback of the head request. It is cleared once invoked so it cannot fire a second
		/// time.
		/// </summary>
		private System.Action<Texture2D, int>	onFinishHoloMaskRender_	= null;

		private Texture2D		textureHoloMask_		= null;

		/// <summary>
		/// The queue is left untouched, so requests still waiting remain queued.
		/// </summary>
		public void reset()
		{
			textureHoloMask_	= null;

			// カードに設定されていたマスク情報は参照が残ったままなので書き換えが必要

			mode_.set(State.Idle);

			onFinishHoloMaskRender_	= null;
		}

		/// <summary>
		/// Stops coroutines on cardRenderer_ and returns to Idle, but does not dequeue. prepareNext
		/// also calls this before each setup.
		/// </summary>
		public void	cancel()
		{
			textureHoloMask_	= null;
			mode_.set(State.Idle);

			cardRenderer_.StopAllCoroutines();
		}

		/// <summary>
		/// Requests may be added in any state. They are only started from Idle, in arrival order.
		/// </summary>
		public void	renderHoloReq( int charaId, CardTypeName.Table type, int orderIndex, System.Action<Texture2D, int> onFinishHoloMaskRender )
		{
			reqQueue_.Enqueue(new ReqInfo(charaId, type, orderIndex, onFinishHoloMaskRender));
		}

		/// <summary>
		/// Returns the last texture built, or null before any mask has finished or after reset or
		/// cancel.
		/// </summary>
		public Texture2D	GetHoloMask()
		{
			return textureHoloMask_;
		}

		//--------------------------------------------------------------

		void Update()
		{
			mode_.update();
		}

		private void Awake()
		{
			Common.Utility.disableImageComponent( transCardForRender_ );

			// The single card used for every request, created before mode_ starts in Idle.
			cardForRender_	= Common.Utility.Instantiate2D( prefabCardS_, transCardForRender_ ).GetComponent<MAIUICardS>();

			mode_	= new Mode<MAIHoloMaskRenderS, State>(this);
			mode_.set(State.Idle);
		}


		//--------------------------------------------------------------

		private void setup( int charaId, CardTypeName.Table type, System.Action<Texture2D, int> onFinishHoloRender )
		{
			// The card's sprite must match the request before rendering, because the renderer
			// draws the mask from this card.
			cardForRender_.setupNewSprite( type, charaId );

			onFinishHoloMaskRender_ = onFinishHoloRender;

			updateHoloMask();
		}


		//--------------------------------------------------------------
		//--------------------------------------------------------------

		private void Idle_Init()
		{
		}
		private void Idle_Proc()
		{
			// Peeks without dequeuing, so the same request is still at the head when its render
			// finishes.
			var req = getCurrentPrintReq();
			if(req != null)
			{
				prepareNext(req);
				mode_.set(State.MakeHolo);
			}
		}
		/// <summary>
		/// cancel clears the previous texture reference, so onFinishRenderHoloMask builds a new
		/// texture for this request instead of overwriting one already handed out.
		/// </summary>
		private void prepareNext(ReqInfo requestInformation)
		{
			this.cancel();
			setup(requestInformation.charaId_, requestInformation.type_, requestInformation.onFinishHoloMaskRender_);
		}
		//-------

		private void MakeHolo_Init()
		{
		}
		/// <summary>
		/// Intentionally idle: leaving MakeHolo happens only in onFinishRenderHoloMask.
		/// </summary>
		private void MakeHolo_Proc()
		{
		}
		//--------------------------------------------------------------
		//--------------------------------------------------------------

		private void updateHoloMask()
		{
			renderHoloMask( cardForRender_, onFinishRenderHoloMask );
		}

		//--------------------------------------------------------------

		private void renderHoloMask( MAIUICardS cardData, MAICardRendererS.OnFinishRender onFinish )
		{
			cardRenderer_.renderHoloMask( cardData, onFinish );
		}

		//--------------------------------------------------------------

		private void onFinishRenderHoloMask( int width, int height, Color32[] holoMask )
		{
			// A null result returns with the state, the callback and the queue unchanged.
			if( holoMask == null )
			{
				return;
			}

			if( null == textureHoloMask_ )
			{
				textureHoloMask_	= new Texture2D( width, height, TextureFormat.ARGB32, false, false );
				textureHoloMask_.filterMode	= FilterMode.Point;
			}

			textureHoloMask_.SetPixels32( holoMask );
			textureHoloMask_.Apply( false, false );

			// The finished mask belongs to the head request, so its order index is taken from
			// there and not from stored state.
			var req = getCurrentPrintReq();
			if(req == null)
			{
				// With an empty queue there is no one to report to, and the texture is kept but
				// never delivered.
				mode_.set(State.Idle);
				return;
			}

			cardForRender_.setHoloMask( textureHoloMask_ );

			if( onFinishHoloMaskRender_ != null )
			{
				onFinishHoloMaskRender_( textureHoloMask_, req.orderIndex_ );
			}

			onFinishHoloMaskRender_	= null;
			// Dequeued only after the callback, so the Idle handler then picks up the following
			// request.
			goNextPrintReq();

			mode_.set(State.Idle);
		}

		//--------------------------------------------------------------
		//--------------------------------------------------------------
		private ReqInfo getCurrentPrintReq()
		{
			// Peek throws on an empty queue, so an empty queue is reported as null instead.
			if(reqQueue_.Count <= 0)
			{
				return null;
			}

			return reqQueue_.Peek();
		}

		private void goNextPrintReq()
		{
			if(reqQueue_.Count <= 0)
			{
				return;
			}

			reqQueue_.Dequeue();
		}

		//--------------------------------------------------------------
	}

}
