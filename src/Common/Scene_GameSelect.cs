/*
 * Builds the game-select screen with one button per game, a back button and a countdown timer, and
 * turns each choice into a scene change. A game button records the game on CommonContext and maps
 * it to that game's initialize scene, while back, timeout and the Aime error dialog go to the
 * advertise scene. Every exit passes through loadScene(Scene), which disables the UI and, if an
 * Aime scan is still running, cancels it and parks the target in nextScene_ so Update can load it
 * once cancelling ends. If the Aime is confirming or in error when the screen opens, an error
 * dialog replaces the normal flow and no timer is created.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common.DB;

using AMDaemon;
using System.Collections;

namespace CardMaker.Common
{
	public class Scene_GameSelect : MonoBehaviour
	{
		#region UnityObject

		[SerializeField]
		private Canvas canvas_ = null;

		[SerializeField]
		private Animator animatorBackground_ = null;

		[SerializeField]
		private GameObject prefabTitleButton_ = null;

		[SerializeField]
		private GameObject prefabButton_ = null;

		[SerializeField]
		private GameObject prefabTimer_ = null;

		[SerializeField]
		private Transform transLeft_ = null;
		[SerializeField]
		private Transform transCenter_ = null;
		[SerializeField]
		private Transform transRight_ = null;
		[SerializeField]
		private Transform transBack_ = null;

		[SerializeField]
		private GameObject prefabAimeDialog_ = null;

		#endregion

		/// <summary>
		/// state_ holds one of these three values, and only State_Cancel makes Update do anything.
		/// </summary>
		private const int State_Proc = 0;
		private const int State_Cancel = 1;
		private const int State_Error = 2;
		private int state_ = State_Proc;

		private CommonTitleButton buttonOngeki_ = null;
		private CommonTitleButton buttonChunithm_ = null;
		private CommonTitleButton buttonMaimai_ = null;
		private MU3UIButton buttonBack_ = null;

		private CommonTimer timer_ = null;

		/// <summary>
		/// loadScene writes this before it sets State_Cancel, so Update never loads the default
		/// value.
		/// </summary>
		private Scenes.Scene nextScene_ = Scenes.Scene.Initialize;

		private IEnumerator Start()
		{
			var context = CommonContext.Instance;

			var contextUI = context.ContextUI;
			canvas_.worldCamera = contextUI.MainCamera;

			Utility.disableImageComponent(transLeft_);
			Utility.disableImageComponent(transCenter_);
			Utility.disableImageComponent(transRight_);

			animatorBackground_.SetTrigger(CommonStatic.AnimID_In);

			var operationManager = context.OperationManager;

			// Maimai goes on the left, Ongeki in the centre and Chunithm on the right. Each button
			// is given its server's alive flag from the operation manager and its own click
			// handler.
			buttonMaimai_ = Utility.Instantiate<CommonTitleButton>(prefabTitleButton_, transLeft_);
			buttonMaimai_.initialize(CommonStatic.Game.Maimai, operationManager.IsAliveMaimaiServer, onClickMaimai);
			buttonOngeki_ = Utility.Instantiate<CommonTitleButton>(prefabTitleButton_, transCenter_);
			buttonOngeki_.initialize(CommonStatic.Game.Ongeki, operationManager.IsAliveOngekiServer, onClickOngeki);
			buttonChunithm_ = Utility.Instantiate<CommonTitleButton>(prefabTitleButton_, transRight_);
			buttonChunithm_.initialize(CommonStatic.Game.Chunithm, operationManager.IsAliveChunithmServer, onClickChunithm);

			var buttonBack = Utility.Instantiate<CommonDialogButton>(prefabButton_, transBack_);
			buttonBack.ButtonType = CommonDialogButton.Type.Return;
			buttonBack.OnClick = onClickBack;
			buttonBack_ = buttonBack;

			context.playBGM(Sound.SoundManager.Project.Common, 0);

			// A confirming or failed Aime shows the error dialog and ends Start before the timer
			// exists, which is why enableUI checks timer_ for null.
			var aime = context.Aime;
			if (aime.IsComfirm || aime.IsError) {
				createAimeError();
				yield break;
			} else if (aime.IsScan) {
				aime.startCancel();
			}

			// The timer is created now, but it is started only after one yield return null, so the
			// start call comes a frame after it is instantiated.
			timer_ = Utility.Instantiate<CommonTimer>(prefabTimer_, canvas_.transform);
			yield return null;
			timer_.start(
				TimeIDEnum.getValue(TimeID.GameSelect),
				onTimeOut);
		}

		private void Update()
		{
			// Only State_Cancel does work here. It polls the Aime every frame and loads nextScene_
			// once IsCancelling turns false.
			switch (state_) {
				case State_Proc:
					break;
				case State_Cancel:
					var context = CommonContext.Instance;
					var aime = context.Aime;
					if (!aime.IsCancelling) {
						context.loadScene(nextScene_);
					}
					break;
				case State_Error:
					break;
			}
		}

		/// <summary>
		/// Both callers pass false. timer_ is null-checked because the Aime error path calls this
		/// method before Start has created the timer.
		/// </summary>
		private void enableUI(bool enable)
		{
			buttonOngeki_.Enable = enable;
			buttonChunithm_.Enable = enable;
			buttonMaimai_.Enable = enable;
			buttonBack_.Enable = enable;

			if (null != timer_) {
				timer_.Pause = true;
			}
		}

		private void onClickOngeki(MU3UIButton button)
		{
			loadScene(CommonStatic.Game.Ongeki);
		}
		private void onClickChunithm(MU3UIButton button)
		{
			loadScene(CommonStatic.Game.Chunithm);
		}
		private void onClickMaimai(MU3UIButton button)
		{
			loadScene(CommonStatic.Game.Maimai);
		}
		private void onClickBack(MU3UIButton button)
		{
			loadScene(Scenes.Scene.Advertise);
		}

		private void onTimeOut(CommonTimer timer)
		{
			loadScene(Scenes.Scene.Advertise);
		}

        private void createAimeError()
        {
			var context = CommonContext.Instance;
			var aime = context.Aime;
			var aimeErrorInfo = aime.AimeErrorInfo;

            TextID textID;
			CommonAimeDialog.Type type;
            // The category picks the text and the dialog layout. Reader and any unlisted category
            // use ErrorAimeRead with a multi-line dialog, and DBAccess has its own text. LibInit
            // gets a one-line dialog only while the Aime is confirming; otherwise it returns
            // without showing anything and without changing state_.
            switch (aimeErrorInfo.Category) {
			case AimeErrorCategory.LibInit:
				if (!aime.IsComfirm) {
					return;
				}
                textID = TextID.ErrorAime;
				type = CommonAimeDialog.Type.OneLineError;
                break;
			case AimeErrorCategory.Reader:
                textID = TextID.ErrorAimeRead;
                type = CommonAimeDialog.Type.MultiLineError;
                break;
			case AimeErrorCategory.DBAccess:
				textID = TextID.ErrorAimeDBAccess;
                type = CommonAimeDialog.Type.MultiLineError;
                break;
			default:
				textID = TextID.ErrorAimeRead;
				type = CommonAimeDialog.Type.MultiLineError;
				break;
            }

			// In State_Error, Update stays idle, so the dialog callback is the only way off this
			// screen.
			state_ = State_Error;

			enableUI(false);

			context.ContextUI.Loading = false;
            Canvas canvasError = context.ContextUI.getCanvas(CommonStatic.CanvasLayer.ErrorDialog);

			aime.pushErrorLED();

			CommonAimeDialog dialog = Utility.Instantiate<CommonAimeDialog>(prefabAimeDialog_, canvasError.transform);
            dialog.initialize(
				CommonStatic.Game.Ongeki,
				type,
				textID,
				1,
				onClickAimeError,
				TimeIDEnum.getValue(TimeID.Error),
				2);

			context.SoundManager.play(
				Sound.SoundManager.Project.MU3,
				244,
				1.0f,
				false,
				Sound.Priority.SE);
        }
		private void onClickAimeError(CommonAimeDialog dialog, int selected)
		{
			Utility.destroyGameObject(ref dialog);

			loadScene(Scenes.Scene.Advertise);
		}

		/// <summary>
		/// Ongeki maps to MU3Initialize and Chunithm to CHUInitialize. Maimai or any other value
		/// maps to MAIInitialize.
		/// </summary>
		private void loadScene(CommonStatic.Game game)
		{
			Scenes.Scene scene;
			switch (game) {
			case CommonStatic.Game.Ongeki:
				scene = Scenes.Scene.MU3Initialize;
				break;
			case CommonStatic.Game.Chunithm:
				scene = Scenes.Scene.CHUInitialize;
				break;
			default:
				scene = Scenes.Scene.MAIInitialize;
				break;
			}

			var context = CommonContext.Instance;
			context.Game = game;

			loadScene(scene);
		}

		/// <summary>
		/// This is the single exit point. If a scan is running, the load is deferred: the scan is
		/// cancelled, the target is stored and State_Cancel lets Update finish the load. Otherwise
		/// the scene loads at once.
		/// </summary>
		private void loadScene(Scenes.Scene scene)
		{
			enableUI(false);

			var context = CommonContext.Instance;
			
			var aime = context.Aime;
			if (aime.IsScan) {
				aime.startCancel();
				nextScene_ = scene;
				state_ = State_Cancel;
			} else {
				context.loadScene(scene);
			}
		}
	}
}
