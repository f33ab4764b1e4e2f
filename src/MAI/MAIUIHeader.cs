/*
 * Builds and manages the screen header. initialize instantiates the timer and print queue under
 * the timer canvas, the user-data panel and game-over button under the system canvas, and the logo
 * under the logo canvas, and keeps references to their components. The class is not a
 * MonoBehaviour and fills these fields only in initialize, so initialize must run before any
 * property that touches them. The print queue's state-change and network-error events both lead to
 * onStateChanged, which enables the game-over button only once every print has ended. Clicking
 * that button calls the OnGameEnd delegate if one is set.
 */
using UnityEngine;
using UnityEngine.UI;
using CardMaker;
using CardMaker.Common;
using CardMaker.MAI;
using CardMaker.MAI.MaiStudio;

namespace CardMaker.MAI
{
	public class MAIUIHeader
	{
		/// <summary>
		/// Fixed local position and scale applied to the logo right after it is instantiated.
		/// </summary>
		public static readonly Vector3 LogoPosition		=	new Vector3( 0.0f, 285.8f, 0.0f );
		public static readonly Vector3 LogoScale		=	new Vector3( 1.0f, 1.0f, 1.0f );

		//################################################################################
		//	非ｲﾝｽﾍﾟｸﾀｰ.
		//################################################################################
		private		GameObject				logo_				=	null;

		private		MAIPrintQueue			printQueue_			=	null;
		private		MAIUIUserData			userData_			=	null;

		private		CommonTimer				timer_				=	null;

		private		MU3UIButton				buttonGameOver_		=	null;

		private		System.Action			onGameEnd_			=	null;

		private		Image					buttonImage0_		=	null;
		private		Image					buttonImage1_		=	null;



		//################################################################################
		//	ﾌﾟﾛﾊﾟﾃｨ.
		//################################################################################
		public		MAIPrintQueue		PrintQueue
		{
			get{ return printQueue_; }
		}
		/// <summary>
		/// Controls visibility only, by toggling the two images found in initialize; the getter
		/// reads the first one. Whether the button responds is set separately through
		/// EnableGameOver.
		/// </summary>
		public		bool				DispGameOver
		{
			get{ return buttonImage0_.enabled; }
			set{ buttonImage0_.enabled = value; buttonImage1_.enabled = value; }
		}
		public		bool				EnableGameOver
		{
			get{ return buttonGameOver_.ForceEnable; }
			set{ buttonGameOver_.ForceEnable = value; }
		}
		public				System.Action		OnGameEnd
		{
			set{ onGameEnd_ = value; }
		}



		public void playGameEndClick()
		{
			// The click effect plays only while the button object itself is active.
			if( buttonGameOver_.gameObject.activeSelf )
			{
				buttonGameOver_.playClick();
			}
		}



		//################################################################################
		//	画面上部ﾍｯﾀﾞ初期化.
		//################################################################################
		public void initialize( GameObject prefabLogo, GameObject prefabUserData, GameObject prefabTimer, GameObject prefabGameOver, GameObject prefabPrinting )
		{
			//	制限時間.
			Canvas				canvasTimer		=	CardMaker.Common.ContextBase<CommonContext>.Instance.ContextUI.getCanvas( CommonStatic.CanvasLayer.Timer, true );
			// The timer canvas is requested first because both the timer and the print queue are
			// placed under it.
			Transform			parentTimer		=	canvasTimer.transform;
			var					timer			=	Utility.Instantiate( prefabTimer, parentTimer );
			timer_		=	timer.GetComponent< CommonTimer >();

			Canvas				canvasSystem	=	CardMaker.Common.ContextBase<CommonContext>.Instance.ContextUI.getCanvas( CommonStatic.CanvasLayer.System, true );
			Transform			parentSystem	=	canvasSystem.transform;

			//	ﾕｰｻﾞｰ名とﾚｰﾃｨﾝｸﾞ.
			var					userData			=	Utility.Instantiate( prefabUserData, parentSystem );
			userData_	=	userData.GetComponent< MAIUIUserData >();

			//	ｹﾞｰﾑｵｰﾊﾞｰ.
			var					gameOver		=	Utility.Instantiate( prefabGameOver, parentSystem );
			buttonGameOver_		=	gameOver.GetComponent< MU3UIButton >();
			// Game-over clicks go to onClickGameOver, which forwards them to the OnGameEnd
			// delegate.
			buttonGameOver_.OnClick			=	onClickGameOver;

			//	ｶｰﾄﾞ印刷.
			var					printing		=	Utility.Instantiate( prefabPrinting, parentTimer );
			printQueue_	=	printing.GetComponent< MAIPrintQueue >();

			//	左上ﾛｺﾞ.
			Canvas				canvasLogo		=	CardMaker.Common.ContextBase<CommonContext>.Instance.ContextUI.getCanvas( CommonStatic.CanvasLayer.Logo, true );
			logo_	=	Utility.Instantiate( prefabLogo, canvasLogo.transform );

			// The Logo child's sprite is replaced at runtime with the one
			// CommonResourceManager.loadLogo returns.
			Image				image			=	Utility.findChildRecursive< Image >( logo_.transform, "Logo" );
			image.sprite	=	CommonResourceManager.loadLogo( CommonStatic.Game.Maimai );

			var					t				=	logo_.transform;
			// As the last sibling, the logo is drawn above the other children of the logo canvas.
			t.SetAsLastSibling();

			t.localPosition	=	LogoPosition;
			t.localScale	=	LogoScale;

			//ｲﾍﾞﾝﾄ用ﾃﾞﾘｹﾞｰﾄ設定.
			printQueue_.addOnStateChanged( onStateChanged );
			printQueue_.addOnNetworkError( onStateChanged );
			//	ﾌﾗｸﾞ初期値設定.
			buttonImage0_		=	Utility.findChildRecursive<Image>( buttonGameOver_.transform, "Bt_01" );
			buttonImage1_		=	Utility.findChildRecursive<Image>( buttonGameOver_.transform, "Eff_Bt" );
			DispGameOver		=	false	;
		}



		//################################################################################
		//	ﾕｰｻﾞｰ情報表示.
		//################################################################################
		public bool ShowUserData
		{
			set
			{
				userData_.Show	=	value;
			}
		}



		//################################################################################
		//	ﾛｺﾞ表示.
		//################################################################################
		public bool ShowLogo
		{
			set
			{
				// The Animator is fetched from the logo on each set. Showing fires In and hiding
				// fires Out0, and the other two triggers are reset so that only one stays pending.
				Animator	logoAnimator	=	logo_.GetComponent<Animator>();

				if( value )
				{
					logoAnimator.SetTrigger( MAIStatic.AnimID_In );
					logoAnimator.ResetTrigger( MAIStatic.AnimID_Out0 );
					logoAnimator.ResetTrigger( MAIStatic.AnimID_Out1 );
				}
				else
				{
					logoAnimator.SetTrigger( MAIStatic.AnimID_Out0 );
					logoAnimator.ResetTrigger( MAIStatic.AnimID_In );
					logoAnimator.ResetTrigger( MAIStatic.AnimID_Out1 );
				}
			}
		}



		//################################################################################
		//	ﾛｺﾞ即座に非表示.
		//################################################################################
		public bool ShowLogoFastHide
		{
			set
			{
				// Behaves like ShowLogo except that hiding fires Out1 instead of Out0.
				Animator	logoAnimator	=	logo_.GetComponent<Animator>();

				if( value )
				{
					logoAnimator.SetTrigger( MAIStatic.AnimID_In );
					logoAnimator.ResetTrigger( MAIStatic.AnimID_Out0 );
					logoAnimator.ResetTrigger( MAIStatic.AnimID_Out1 );
				}
				else
				{
					logoAnimator.SetTrigger( MAIStatic.AnimID_Out1 );
					logoAnimator.ResetTrigger( MAIStatic.AnimID_In );
					logoAnimator.ResetTrigger( MAIStatic.AnimID_Out0 );
				}
			}
		}



		//################################################################################
		//	取得.
		//################################################################################
		public CommonTimer		Timer
		{
			get{ return timer_; }
		}



		//################################################################################
		//	状態変化によるﾌﾗｸﾞ設定.
		//################################################################################
		private void	onStateChanged()
		{
			//	印刷待機からｹﾞｰﾑｵｰﾊﾞｰの応答のｾｯﾄに変更.
			bool			isEnd	=	printQueue_.IsPrintAllEnd;
			// IsPrintAllEnd drives ForceEnable directly, so the button is disabled again if the
			// queue later reports prints that have not ended.
			buttonGameOver_.ForceEnable	=	isEnd;
		}



		//################################################################################
		//	ｹﾞｰﾑｵｰﾊﾞｰ選択時のｲﾍﾞﾝﾄを追加.
		//################################################################################
		private void onClickGameOver( MU3UIButton button )
		{
			// Does nothing when no OnGameEnd delegate has been set.
			if( null != onGameEnd_ )
			{
				onGameEnd_();
			}
		}
	}
}
