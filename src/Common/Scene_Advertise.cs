/*
 * Runs the attract screen, which loops between a splash logo and a title screen until a player
 * starts. Start resets shared context, assets and UI, then builds the start button and three logo
 * buttons. Each frame Update drives two Mode state machines: mode_ for the display (DorbetorLogo,
 * TitleLogoStart, TitleLogo, TitleLogoEnd and back, or End to load GameSelect, or Reboot) and
 * aimeMode_ for the card reader. Per-state work lives in methods named after each state with
 * _Init, _Proc or _Term suffixes, which are not called directly here. Both machines share time_.
 */
using UnityEngine;
using UnityEngine.UI;
using static CardMaker.Common.Scenes;

namespace CardMaker.Common
{
	public class Scene_Advertise : MonoBehaviour
	{
		// @note: プレハブ
		[SerializeField]
		private GameObject prefabContext_;
		[SerializeField]
		private GameObject prefabOngekiIntroduction_;
		[SerializeField]
		private GameObject prefabChunithmIntroduction_;
		[SerializeField]
		private GameObject prefabMaimaiIntroduction_;
		[SerializeField]
		private GameObject prefabButton_;

		// @note: CanvasLayer.Mainからパーツを取る
		[SerializeField]
		private Canvas canvas_;
		[SerializeField]
		private GameObject dorbetorLogo_;
		[SerializeField]
		private GameObject licenseLogo_;
		[SerializeField]
		private GameObject titleLogo_;
		[SerializeField]
		private GameObject dorbetorLogoTap_;
		[SerializeField]
		private Text textKeychipID_;
		[SerializeField]
		private Text textBoardID_;
		[SerializeField]
		private MU3UIButton buttonStart_;
		[SerializeField]
		private Transform[] transLogo_;

		// @note: CanvasLayer.Errorからパーツを取る
		[SerializeField]
		private CommonClosing commonClosing_;

		/// <summary>
		/// Seconds the title screen stays up before its exit animation starts; the count restarts
		/// when an intro dialog closes.
		/// </summary>
		public const float Time_Logo = 20.0f;
		/// <summary>
		/// Seconds the splash must be shown before a tap may skip it.
		/// </summary>
		public const float DorbetorLogoWaitTime = 1.0f;

		private enum State
		{
			DorbetorLogo,
			TitleLogoStart,
			TitleLogo,
			TitleLogoEnd,
			End,
			Reboot
		}
		private Mode<Scene_Advertise, State> mode_;

		private enum AimeState
		{
			InitAime,
			ScanAime,
			CancelEMoney,
			IdleAime,
			EndAime,
		}
		private Mode<Scene_Advertise, AimeState> aimeMode_;

		/// <summary>
		/// Shared per-state timer: display states reset it on entry, the reader scan reads it, and
		/// Reboot uses -1 as a done marker.
		/// </summary>
		private float time_;

		private Animator animDorbetorLogo_;
		private Animator animTitleLogo_;

		private CommonIntroDialog commonIntroDialog_;
		private CommonWarning commonWarning_;
		private MU3UIButton[] buttonLogo_;

		private const float RebootWaitTime = 5.0f;

		private void Start()
		{
			// Per-title bundles are dropped and only the common set is initialized before anything
			// is built.
			AssetBundleDB.terminate(AssetBundleDB.Title.MU3);
			AssetBundleDB.terminate(AssetBundleDB.Title.Chunithm);
			AssetBundleDB.terminate(AssetBundleDB.Title.Maimai);
			AssetBundleDB.initialize(AssetBundleDB.Title.Common);

			// @note: オブジェクトの破棄
			CommonContext commonContext = ContextBase<CommonContext>.Instance;
			commonContext.destroyAllGameObjects(transform, commonContext.transform, commonContext.SoundManager.CRIWARE, canvas_.transform);

			// @note: モードやリソース情報の初期化
			commonContext.clear();

			Utility.unloadUnusedAssets();

			// @note: プレハブよりContextUIの生成
			ContextUI contextUI = Utility.Instantiate(prefabContext_).GetComponent<ContextUI>();
			// DontDestroyOnLoad keeps the new ContextUI alive across the later scene load.
			DontDestroyOnLoad(contextUI.gameObject);

			// @note: ContextUIの登録
			commonContext.setContextUI(contextUI);

			// @note: 背景
			commonContext.ContextUI.Background = ContextUI.BackType.No00;

			// @note: BGMを止める
			commonContext.stopBGM();

			canvas_.worldCamera = contextUI.MainCamera;

			buttonStart_.OnClick = onClickStart;
			buttonStart_.SEID = 223;
			// transLogo_ needs at least three anchors; indices 0, 1 and 2 get the buttons for the
			// three games in the order set below, and each anchor's own image is disabled first.
			buttonLogo_ = new MU3UIButton[transLogo_.Length];
			for (int i = 0; i < transLogo_.Length; i++)
			{
				Utility.disableImageComponent(transLogo_[i]);
			}
			buttonLogo_[0] = Utility.Instantiate(prefabButton_, transLogo_[0]).GetComponentInChildren<MU3UIButton>();
			buttonLogo_[0].OnClick = onClickButtonLogo1;
			buttonLogo_[0].GetComponent<Image>().sprite = CommonResourceManager.loadLogo(CommonStatic.Game.Ongeki);

			buttonLogo_[1] = Utility.Instantiate(prefabButton_, transLogo_[1]).GetComponentInChildren<MU3UIButton>();
			buttonLogo_[1].OnClick = onClickButtonLogo2;
			buttonLogo_[1].GetComponent<Image>().sprite = CommonResourceManager.loadLogo(CommonStatic.Game.Chunithm);

			buttonLogo_[2] = Utility.Instantiate(prefabButton_, transLogo_[2]).GetComponentInChildren<MU3UIButton>();
			buttonLogo_[2].OnClick = onClickButtonLogo3;
			buttonLogo_[2].GetComponent<Image>().sprite = CommonResourceManager.loadLogo(CommonStatic.Game.Maimai);
			// Logo buttons stay disabled until TitleLogo_Init, so they can't be pressed during the
			// splash.
			enableLogoButtons(false);

			// @note: プロパティの取得
			animDorbetorLogo_ = dorbetorLogo_.GetComponent<Animator>();
			animTitleLogo_ = titleLogo_.GetComponent<Animator>();

			// @note: 非アクティブ化
			dorbetorLogo_.SetActive(false);
			licenseLogo_.SetActive(false);
			titleLogo_.SetActive(false);
			dorbetorLogoTap_.SetActive(false);
			buttonStart_.gameObject.SetActive(false);

			textKeychipID_.text = AMDaemon.System.KeychipId.Value;
			textBoardID_.text = AMDaemon.System.BoardId.Value;

			contextUI.Background = ContextUI.BackType.No00;

			commonWarning_ = contextUI.createCommonWarning(CommonStatic.CanvasLayer.Warning);
			commonWarning_.reset(CommonWarning.Mode.Advertise);

			// @note: EMoneyの挙動を初期状態に戻す
			commonContext.EMoney.resetDefault();

			mode_ = new Mode<Scene_Advertise, State>(this);
			aimeMode_ = new Mode<Scene_Advertise, AimeState>(this);
			// Both machines start here: display at the splash, reader at InitAime, which chooses
			// its first real state.
			mode_.set(State.DorbetorLogo);
			aimeMode_.set(AimeState.InitAime);

			commonContext.IntervalTimer.Initialize();
		}

		private void Update()
		{
			commonClosing_.update();

			// Once in Reboot only the display machine runs; the reader machine and the
			// start-button logic stop.
			if ((int)State.Reboot == mode_.get())
			{
				mode_.update();
				return;
			}

			// A reboot request overrides any other state, including End.
			if (ContextBase<CommonContext>.Instance.OperationManager.isRebootNeeded())
			{
				mode_.set(State.Reboot);
				return;
			}

			// While an intro dialog is open the display machine is frozen, so its timers don't
			// advance, but the reader machine still runs and can close the dialog.
			if(null == commonIntroDialog_)
			{
				mode_.update();
			}
			aimeMode_.update();

			// The start button follows the same two conditions as enableToStart, except after End,
			// when it stays disabled as onClickStart left it.
			if ((int)State.End != mode_.get())
			{
				if (CommonWarning.Error.All == commonWarning_.CurrentError)
				{
					enableStartButton(false);
				}
				else if (CommonClosing.State.Closed == commonClosing_.Current)
				{
					enableStartButton(false);
				}
				else
				{
					enableStartButton(true);
				}
			}
		}

		/// <summary>
		/// ロゴボタンの有効/無効を切り替えます
		/// </summary>
		private void enableLogoButtons(bool enable)
		{
			for(int i = 0; i < buttonLogo_.Length; i++)
			{
				if(buttonLogo_[i])
				{
					buttonLogo_[i].Enable = enable;
				}
			}
		}

		/// <summary>
		/// 広告デモダイアログを生成します
		/// </summary>
		/// <param name="prefab">生成するダイアログのプレハブ</param>
		/// <param name="game">ダイアログで紹介するゲーム</param>
		private void createIntroduction(GameObject prefab, CommonStatic.Game game)
		{
			// Only one dialog at a time; a second logo click while one is open does nothing.
			if(null != commonIntroDialog_)
			{
				return;
			}
			enableLogoButtons(false);

			commonIntroDialog_ = Utility.Instantiate(prefab, canvas_.transform).GetComponent<CommonIntroDialog>();
			commonIntroDialog_.onClick_ = onClickCommonIntro;
			commonIntroDialog_.initialize(game);

			// Moving the closing overlay to the last sibling keeps it drawn above the new dialog.
			commonClosing_.transform.SetAsLastSibling();
		}

		/// <summary>
		/// ボタン用の処理
		/// </summary>
		/// <param name="button"></param>
		private void onClickButtonLogo1(MU3UIButton button)
		{
			createIntroduction(prefabOngekiIntroduction_, CommonStatic.Game.Ongeki);
		}

		/// <summary>
		/// ボタン用の処理
		/// </summary>
		/// <param name="button"></param>
		private void onClickButtonLogo2(MU3UIButton button)
		{
			createIntroduction(prefabChunithmIntroduction_, CommonStatic.Game.Chunithm);
		}

		/// <summary>
		/// ボタン用の処理
		/// </summary>
		/// <param name="button"></param>
		private void onClickButtonLogo3(MU3UIButton button)
		{
			createIntroduction(prefabMaimaiIntroduction_, CommonStatic.Game.Maimai);
		}

		/// <summary>
		/// 広告デモダイアログのボタンが押されたあとの処理
		/// </summary>
		/// <param name="dialog"></param>
		private void onClickCommonIntro(CommonIntroDialog dialog)
		{
			endIntroDialog();
			// Resetting time_ gives the title screen a fresh 20 seconds after the dialog closes.
			time_ = 0.0f;
			enableLogoButtons(true);
		}

		private bool enableToStart()
		{
			// @note: Warningの状態でスタートできない
			if (CommonWarning.Error.All == commonWarning_.CurrentError)
			{
				return false;
			}
			if(CommonClosing.State.Closed == commonClosing_.Current)
			{
				return false;
			}
			return true;
		}

		private void onClickStart(MU3UIButton button)
		{
			if(!enableToStart())
			{
				return;
			}
			// Disabling the button blocks further clicks once End is chosen.
			button.Enable = false;
			mode_.set(State.End);
		}

		private void enableStartButton(bool enable)
		{
			// Skipping when unchanged avoids touching the button and its image every frame;
			// pattern 0 marks enabled, 1 disabled.
			if(buttonStart_.Enable == enable)
			{
				return;
			}
			buttonStart_.Enable = enable;

			var changer = buttonStart_.GetComponentInChildren<MU3UIImageChanger>();
			if (null == changer)
			{
				return;
			}
			changer.patternNumber = enable ? 0 : 1;
		}

		/// <summary>
		/// 広告デモダイアログ終了
		/// </summary>
		private void endIntroDialog()
		{
			if (null != commonIntroDialog_)
			{
				commonIntroDialog_.end();
				commonIntroDialog_ = null;
			}
		}

		#region 広告

		private void DorbetorLogo_Init()
		{
			CommonContext commonContext = ContextBase<CommonContext>.Instance;

			commonContext.ContextUI.UICredit.Show = true;

			dorbetorLogo_.SetActive(true);
			// The tap hint appears only when the closing state casts to 0.
			if(0 == (int)commonClosing_.Current)
			{
				dorbetorLogoTap_.SetActive(true);
			}
			else
			{
				dorbetorLogoTap_.SetActive(false);
			}
			time_ = 0.0f;

			updateGamePeriod();
		}

		private void DorbetorLogo_Proc()
		{
			AnimatorStateInfo stateInfo = animDorbetorLogo_.GetCurrentAnimatorStateInfo(0);
			// The splash ends when its animation reaches normalizedTime 1 or, after one second,
			// when the first touch ends; a touch released at 0.5 s is ignored.
			if (1.0f <= stateInfo.normalizedTime)
			{
				mode_.set(State.TitleLogoStart);
				return;
			}

			time_ += Time.deltaTime;
			if (DorbetorLogoWaitTime <= time_)
			{
				CommonContext commonContext = ContextBase<CommonContext>.Instance;
				var input = commonContext.ContextUI.getInput();
				if (0 < input.touchCount)
				{
					if (TouchPhase.Ended == input.getTouch(0).phase)
					{
						mode_.set(State.TitleLogoStart);
						return;
					}
				}
			}
		}

		private void DorbetorLogo_Term()
		{
			dorbetorLogo_.SetActive(false);
			dorbetorLogoTap_.SetActive(false);
		}

		private void TitleLogoStart_Init()
		{
			titleLogo_.SetActive(true);
			buttonStart_.gameObject.SetActive(true);
			time_ = 0.0f;
		}

		private void TitleLogoStart_Proc()
		{
			time_ += Time.deltaTime;
			// The title intro lasts just over 2 seconds before the timed title state.
			if (2.0f < time_)
			{
				mode_.set(State.TitleLogo);
			}
		}

		private void TitleLogo_Init()
		{
			if (!titleLogo_.activeSelf)
			{
				titleLogo_.SetActive(true);
			}
			time_ = 0.0f;
			// Logo buttons become clickable only here, once the title is fully shown.
			for(int i = 0; i < buttonLogo_.Length; i++)
			{
				if(buttonLogo_[i])
				{
					buttonLogo_[i].Enable = true;
				}
			}

			updateGamePeriod();
		}

		private void TitleLogo_Proc()
		{
			time_ += Time.deltaTime;
			if (Time_Logo < time_)
			{
				mode_.set(State.TitleLogoEnd);
				return;
			}
		}

		private void TitleLogoEnd_Init()
		{
			animTitleLogo_.SetTrigger(CommonStatic.AnimID_Out);
		}

		private void TitleLogoEnd_Proc()
		{
			AnimatorStateInfo stateInfo = animTitleLogo_.GetCurrentAnimatorStateInfo(0);
			// Waits until the Out animation itself is playing and finished before hiding the
			// title, which loops back to the splash.
			if (CommonStatic.AnimID_Out == stateInfo.shortNameHash && 1.0f <= stateInfo.normalizedTime)
			{
				titleLogo_.SetActive(false);
				buttonStart_.gameObject.SetActive(false);
				mode_.set(State.DorbetorLogo);
			}
		}

		private void End_Init()
		{
			// Any open dialog and the warning are closed, logos disabled and the reader machine
			// moved to EndAime before the title exit animation.
			endIntroDialog();
			if(commonWarning_)
			{
				commonWarning_.end();
			}
			enableLogoButtons(false);
			animTitleLogo_.SetTrigger(CommonStatic.AnimID_Out);
			aimeMode_.set(AimeState.EndAime);
		}

		private void End_Proc()
		{
			AnimatorStateInfo stateInfo = animTitleLogo_.GetCurrentAnimatorStateInfo(0);
			// The scene switch waits for the title's Out animation to finish.
			if (CommonStatic.AnimID_Out == stateInfo.shortNameHash && 1.0f <= stateInfo.normalizedTime)
			{
				CommonContext commonContext = ContextBase<CommonContext>.Instance;
				commonContext.loadScene(
					Scene.GameSelect,
					UnityEngine.SceneManagement.LoadSceneMode.Single,
					null);
			}
		}

		private void Reboot_Init()
		{
			buttonStart_.Enable = false;
			commonWarning_.setReboot();
			time_ = 0.0f;
		}

		private void Reboot_Proc()
		{
			// After the 5-second wait time_ becomes -1, so the reboot or kill request is issued
			// only once.
			if (0.0f <= time_)
			{
				time_ += Time.deltaTime;
				if (RebootWaitTime  <= time_)
				{
					time_ = -1.0f;
					var commonContext = ContextBase<CommonContext>.Instance;
					// Reboot is requested when auto reboot is needed, otherwise Kill with
					// NextProcess.Normal; Application.Quit follows either way.
					if (commonContext.OperationManager.isAutoRebootNeeded())
					{
						AMDaemon.Core.Reboot();
					}
					else
					{
						AMDaemon.Core.Kill(AMDaemon.NextProcess.Normal);
					}
					Application.Quit();
				}
			}
		}

		//------------------------------
		// Aime
		private void InitAime_Proc()
		{
			CommonContext commonContext = ContextBase<CommonContext>.Instance;
			// An EMoney operation in progress is cancelled first; otherwise the reader scans only
			// when starting is allowed.
			if (commonContext.EMoney.IsAvailable && commonContext.EMoney.IsInOperating)
			{
				aimeMode_.set(AimeState.CancelEMoney);
			}
			else if (enableToStart())
			{
				aimeMode_.set(AimeState.ScanAime);
			}
			else
			{
				aimeMode_.set(AimeState.IdleAime);
			}
		}

		private void ScanAime_Init()
		{
			Aime aime = ContextBase<CommonContext>.Instance.Aime;
			aime.BlinkScanLED = false;
			aime.startScan();
		}

		private void ScanAime_Proc()
		{
			Aime aime = ContextBase<CommonContext>.Instance.Aime;
			// Losing the start conditions drops the reader to idle, which cancels the scan.
			if (enableToStart() == false)
			{
				aimeMode_.set(AimeState.IdleAime);
			}
			else if (aime.IsError || aime.IsComfirm || aime.IsEnd)
			{
				// A reader result (error, confirm or end) closes any dialog and pushes the display
				// at most one step per frame toward End. From the splash it moves only after 0.25
				// s, from the intro it goes straight to the title, and from the title it goes to
				// End only when the title animator is active.
				endIntroDialog();

				switch ((State)mode_.get())
				{
				case State.DorbetorLogo:
					if(0.25f <= time_)
					{
						mode_.set(State.TitleLogoStart);
					}
					break;
				case State.TitleLogoStart:
					mode_.set(State.TitleLogo);
					break;
				case State.TitleLogo:
					if (animTitleLogo_.isActiveAndEnabled)
					{
						mode_.set(State.End);
					}
					break;
				}
			}
			else if (false == aime.IsScan)
			{
				// If the scan stopped without a result it is restarted.
				aime.startScan();
			}
		}

		private void CancelEMoney_Init()
		{
			CommonContext commonContext = ContextBase<CommonContext>.Instance;
			commonContext.EMoney.requestCancel();
		}

		private void CancelEMoney_Proc()
		{
			CommonContext commonContext = ContextBase<CommonContext>.Instance;
			// Waits for the cancel to finish, then scans only if starting is allowed and the
			// reader is ready.
			if (false == commonContext.EMoney.IsInCanceling)
			{
				Aime aime = ContextBase<CommonContext>.Instance.Aime;
				if (enableToStart() && aime.IsReady)
				{
					aimeMode_.set(AimeState.ScanAime);
				}
				else
				{
					aimeMode_.set(AimeState.IdleAime);
				}
			}
		}

		private void IdleAime_Init()
		{
			Aime aime = ContextBase<CommonContext>.Instance.Aime;
			aime.startCancel();
		}

		private void IdleAime_Proc()
		{
			Aime aime = ContextBase<CommonContext>.Instance.Aime;
			// Idle returns to scanning once both conditions hold; a scan found running is
			// cancelled again.
			if (enableToStart() && aime.IsReady)
			{
				aimeMode_.set(AimeState.ScanAime);
			}
			else if (aime.IsScan)
			{
				aime.startCancel();
			}
		}
		//------------------------------

		private void updateGamePeriod()
		{
			// Called on entering the splash and the title.
			CommonContext commonContext = ContextBase<CommonContext>.Instance;
			commonContext.OperationManager.updateGamePeriod();
		}
		#endregion
	}
}
