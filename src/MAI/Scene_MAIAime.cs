/*
 * Runs the card-login screen as a state machine: Update forwards each frame to mode_, and
 * transitions happen only through mode_.set. A card read goes from scan start through reading to
 * cancelling the reader. The read ID, key and access code are then copied into the user, and a
 * chain of server packets is run, one per state, each polled every frame. Success loads the
 * recovery or home scene. Errors show the single shared aimeDialog_, and its button, like the
 * header countdown expiring, leads back to the advertise scene, logging a logged-in user out
 * first.
 */
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;
using CardMaker.MAI.DB;

namespace CardMaker.MAI
{
	/// <summary>
	/// MAIエイミー処理.
	/// </summary>
	public class Scene_MAIAime : MonoBehaviour
	{
		#region Delegate members

		/// <summary>
		/// シーン.
		/// </summary>
		private enum State
		{
			AimeInit,				//!< [AIME]AIME初期化
			AimeStart,				//!< [AIME]AIME開示待ち
			AimeScan,				//!< [AIME]AIME読取中
			AimeWarn,				//!< [AIME]AIME警告
			AimeError,				//!< [AIME]AIMEエラー
			AimeEnd,				//!< [AIME]AIME終了
			AimeCancelling,			//!< [AIME]取消中
			UserPreview,			//!< [ユーザー]プレビュー取得
			Profile,				//!< [ユーザー]プロフィール
			ErrorLogout,			//!< [ユーザー]強制ログアウト
			Login,					//!< [ユーザー]ログイン
			GameSellingCard,		//!< [ユーザー]ゲーム販促カード情報取得
			UserData,				//!< [ユーザー]ユーザーデータ情報取得
			UserCard,				//!< [ユーザー]ユーザーカード情報取得
			UserItem,				//!< [ユーザー]ユーザーアイテム情報取得
			UserCharacter,			//!< [ユーザー]ユーザーキャラクター情報取得
			UserCardPrintError,		//!< [ユーザー]ユーザーカードプリントエラー情報取得
			NormalizeData,			//!< [ユーザー]取得データ整形
			End,					//!< [ユーザー]ユーザデータ取得完了
			AimeReturnCancel,		//!< [AIME]AIME読取中復帰
			Return,					//!< [AIME]復帰
			ErrorAime,				//!< [AIME]AIMEエラー
			Error,					//!< [ユーザー]エラー
		}

		/// <summary>
		/// Button handler for network and login error dialogs. Dropping the reference before
		/// AimeReturnCancel means Return_Init later finds no dialog and loads the advertise scene
		/// directly instead of waiting for this dialog to close.
		/// </summary>
		private void onClickError(CommonAimeDialog dialog, int selected)
		{
			aimeDialog_ = null;
			mode_.set(State.AimeReturnCancel);
		}

		/// <summary>
		/// Shows a network-style error and wires its single button to onClickError. It does not
		/// change state itself, so every caller sets State.Error right after.
		/// </summary>
		private void createError(TextID text)
		{
			CommonContext context = CommonContext.Instance;
			context.ContextUI.Loading = false;
			// Only one dialog is kept in aimeDialog_: any existing one is destroyed before the
			// replacement is created, so scan and error dialogs never stack.
			if (null != aimeDialog_)
			{
				aimeDialog_.destroy();
			}
			aimeDialog_ = context.ContextUI.createCommonAimeDialog(CommonStatic.CanvasLayer.Dialog);
			aimeDialog_.initialize(CommonStatic.Game.Maimai, TextIDEnum.getText(text), 1, ((CommonAimeDialog aDialog, int aSelected) => { onClickError(aDialog, aSelected); }), (float)MAI.DB.TimerIDEnum.getValue(MAI.DB.TimerID.Error), 1, null);
		}

		/// <summary>
		/// Both the fatal and the non-fatal reader error buttons lead to Return; the fatal flag in
		/// createAimeError only picks which of the two handlers is attached.
		/// </summary>
		private void onClickAimeError(CommonAimeDialog dialog, int selected)
		{
			mode_.set(State.Return);
		}

		private void onClickAimeFatalError(CommonAimeDialog dialog, int selected)
		{
			mode_.set(State.Return);
		}

		/// <param name="type"></param>
		/// <param name="textId"></param>
		/// <param name="fatal"></param>
		private void createAimeError(CommonAimeDialog.Type type, TextID textId, bool fatal)
		{
			// Resolves the game's own text ID and forwards to the string overload; the next
			// overload does the same for the common text table.
			createAimeError(type, TextIDEnum.getText(textId), fatal);
		}

		/// <param name="type"></param>
		/// <param name="textId"></param>
		/// <param name="fatal"></param>
		private void createAimeError(CommonAimeDialog.Type type, CardMaker.Common.DB.TextID textId, bool fatal)
		{
			createAimeError(type, CardMaker.Common.DB.TextIDEnum.getText(textId), fatal);
		}

		/// <param name="type"></param>
		/// <param name="message"></param>
		/// <param name="fatal"></param>
		private void createAimeError(CommonAimeDialog.Type type, string message, bool fatal)
		{
			// The state is set to ErrorAime before the dialog is built, and the loading indicator
			// is hidden so it does not sit over the error.
			mode_.set(State.ErrorAime);

			CommonContext context = CommonContext.Instance;
			context.ContextUI.Loading = false;
			if (null != aimeDialog_)
			{
				aimeDialog_.destroy();
			}
			aimeDialog_ = context.ContextUI.createCommonAimeDialog(CommonStatic.CanvasLayer.Dialog);
			int timer = MAI.DB.TimerIDEnum.getValue(MAI.DB.TimerID.Error);
			if (fatal)
			{
				aimeDialog_.initialize(CommonStatic.Game.Maimai, type, message, 1, ((CommonAimeDialog aDialog, int aSelected) => { onClickAimeFatalError(aDialog, aSelected); }), (float)timer, 2);
			}
			else
			{
				aimeDialog_.initialize(CommonStatic.Game.Maimai, type, message, 1, ((CommonAimeDialog aDialog, int aSelected) => { onClickAimeError(aDialog, aSelected); }), (float)timer, 2);
			}
			MAIContext.playCommonSE(6);
		}

		/// <param name="type"></param>
		/// <param name="textId"></param>
		private void createLoginError(CommonAimeDialog.Type type, TextID textId)
		{
			// Used for refusals from the server after the card was read. Unlike createAimeError,
			// its button goes to onClickError, which cancels the reader and logs out a logged-in
			// user before returning.
			mode_.set(State.ErrorAime);

			CommonContext context = CommonContext.Instance;
			context.ContextUI.Loading = false;
			if (null != aimeDialog_)
			{
				aimeDialog_.destroy();
			}
			aimeDialog_ = context.ContextUI.createCommonAimeDialog(CommonStatic.CanvasLayer.Dialog);
			aimeDialog_.initialize(CommonStatic.Game.Maimai, type, MAI.DB.TextIDEnum.getText(textId), 1, ((CommonAimeDialog aDialog, int aSelected) => { onClickError(aDialog, aSelected); }), (float)MAI.DB.TimerIDEnum.getValue(MAI.DB.TimerID.Error), 2);
		}

		/// <summary>
		/// カード所持確認ダイアログ
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		private MAIDialog createIsExistSellingCardDialog(UnityEngine.Events.UnityAction action)
		{
			MAIDialog dialog = null;

			return dialog;
		}

		/// <summary>
		/// プロフィールプレファブ.
		/// </summary>
		[SerializeField]
		private GameObject prefabProfile_ = null;

		/// <summary>
		/// Instantiates the profile prefab and hooks its finish callback, so onFinishProfile
		/// decides between Login and Return.
		/// </summary>
		private void createPrefabProfile()
		{
			GameObject obj = GameObject.Instantiate(prefabProfile_);
			MAIProfile profile = obj.GetComponent<MAIProfile>();
			profile.onFinish_ = onFinishProfile;
		}

		/// <summary>
		/// AIME取り止め.
		/// </summary>
		/// <param name="dialog"></param>
		/// <param name="selected"></param>
		private void onClickAimeScan(CommonAimeDialog dialog, int selected)
		{
			// Cancel button of the scan dialog; takes the same route as a countdown timeout.
			mode_.set(State.AimeReturnCancel);
		}

		/// <summary>
		/// Stops the reader and freezes the header countdown. The header is touched only when
		/// MAIContext.Exists, so the call also works from OnDestroy when no context instance is
		/// present.
		/// </summary>
		private void destroyAime()
		{
			ContextBase<CommonContext>.Instance.Aime.startCancel();
			if (MAIContext.Exists)
			{
				MAIUIHeader header = MAIContext.Instance.UIHeader;
				header.Timer.Pause = true;
			}
		}

		/// <summary>
		/// Clearing OnTimeOut first makes the timeout act once even if the timer reports expiry
		/// again.
		/// </summary>
		private void onTimeOutAimeScan(CommonTimer timer)
		{
			timer.OnTimeOut = null;
			mode_.set(State.AimeReturnCancel);
		}
		#endregion

		#region AimeInit

		/// <summary>
		/// Entered from Start when the reader already reports end, confirmation or error. It resets
		/// the user, starts the countdown and routes by the same checks AimeScan_Proc uses; if none
		/// holds, the state is left unchanged.
		/// </summary>
		private void AimeInit_Init()
		{
			MAIContext context = MAIContext.Instance;
			MAIUIHeader header = context.UIHeader;

			context.User.clear();

			header.ShowUserData = false;
			header.ShowLogo = false;

			CommonContext commonContext = CommonContext.Instance;
			Aime aime = commonContext.Aime;

			// Expiry of this countdown calls onTimeOutAimeScan, which leads to AimeReturnCancel.
			header.Timer.start(MAI.DB.TimerIDEnum.getValue(MAI.DB.TimerID.Aime), onTimeOutAimeScan);

			if (aime.IsEnd)
			{
				mode_.set(State.AimeEnd);
			}
			else if (aime.IsComfirm)
			{
				mode_.set(State.AimeWarn);
			}
			else if (aime.IsError)
			{
				mode_.set(State.AimeError);
			}
		}
		#endregion

		#region AimeStart

		/// <summary>
		/// Starts a fresh scan with a blinking LED and a new countdown. It is reached from Start,
		/// from AimeError with category None, and from endAime when the reader gave neither a
		/// result nor an error.
		/// </summary>
		private void AimeStart_Init()
		{
			MAIContext context = MAIContext.Instance;
			MAIUIHeader header = context.UIHeader;

			context.User.clear();

			header.ShowUserData = false;
			header.ShowLogo = false;
			CommonContext commonContext = CommonContext.Instance;
			Aime aime = commonContext.Aime;
			MAIContext.playSE(2);
			aime.BlinkScanLED = true;
			aime.startScan();
			header.Timer.start(MAI.DB.TimerIDEnum.getValue(MAI.DB.TimerID.Aime), onTimeOutAimeScan);
		}

		private void AimeStart_Proc()
		{
			CommonContext context = CommonContext.Instance;

			// The scan dialog is shown only once the reader reports it is scanning.
			if (context.Aime.IsScan)
			{
				mode_.set(State.AimeScan);
			}
		}
		#endregion

		#region AimeScan

		private void AimeScan_Init()
		{
			MAIContext context = MAIContext.Instance;
			MAIUIHeader header = context.UIHeader;

			// The countdown runs only while the scan dialog is up; AimeScan_Term and destroyAime
			// pause it again.
			header.Timer.Pause = false;

			CommonContext commonContext = CommonContext.Instance;
			commonContext.ContextUI.Loading = false;
			// An existing dialog is reinitialised as the scan prompt rather than recreated; its
			// button cancels the scan.
			if (null == aimeDialog_)
			{
				aimeDialog_ = commonContext.ContextUI.createCommonAimeDialog(CommonStatic.CanvasLayer.Dialog);
			}
			aimeDialog_.initialize(CommonStatic.Game.Maimai, CommonAimeDialog.Type.Aime, 0, ((CommonAimeDialog aDialog, int aSelected) => { onClickAimeScan(aDialog, aSelected); }), 0.0f, 2);
		}

		private void AimeScan_Proc()
		{
			Aime aime = CommonContext.Instance.Aime;

			// Checks run in priority order: a finished read wins over a confirmation request,
			// which wins over an error.
			if (aime.IsEnd)
			{
				mode_.set(State.AimeEnd);
			}
			else if (aime.IsComfirm)
			{
				mode_.set(State.AimeWarn);
			}
			else if (aime.IsError)
			{
				mode_.set(State.AimeError);
			}
		}

		private void AimeScan_Term()
		{
			MAIContext context = MAIContext.Instance;
			MAIUIHeader header = context.UIHeader;

			// Pausing the countdown and detaching the dialog's callbacks keep a late timeout or
			// button press from sending the screen to AimeReturnCancel after scanning has ended.
			header.Timer.Pause = true;

			if (null != aimeDialog_)
			{
				aimeDialog_.clearDelegate();
			}
		}
		#endregion

		#region AimeWarn

		/// <summary>
		/// Reached when the reader asks for confirmation or when a read produced an invalid ID. It
		/// shows a one-line, non-fatal error whose button returns to the advertise scene.
		/// </summary>
		private void AimeWarn_Init()
		{
			Aime aime = CommonContext.Instance.Aime;
			aime.pushErrorLED();
			createAimeError(CommonAimeDialog.Type.OneLineError, TextID.ErrorAime, false);
		}
		#endregion

		#region AimeError

		private void AimeError_Init()
		{
			Aime aime = CommonContext.Instance.Aime;
			// A None category means no actual error, so scanning simply restarts. Only a DBAccess
			// failure is marked fatal, and unknown categories are handled like a read error.
			switch (aime.AimeErrorInfo.Category)
			{
				case AMDaemon.AimeErrorCategory.None:
					mode_.set(State.AimeStart);
					break;
				case AMDaemon.AimeErrorCategory.Reader:
					aime.pushErrorLED();
					createAimeError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorAimeRead, false);
					break;
				case AMDaemon.AimeErrorCategory.DBAccess:
					aime.pushErrorLED();
					createAimeError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorAimeDBAccess, true);
					break;
				default:
					aime.pushErrorLED();
					createAimeError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorAimeRead, false);
					break;
			}
		}
		#endregion

		#region AimeEnd

		/// <summary>
		/// Closes the scan dialog and begins cancelling the reader; the read result is collected in
		/// endAime, only after the cancel finishes.
		/// </summary>
		private void AimeEnd_Init()
		{
			if (null != aimeDialog_ && !aimeDialog_.IsEnd)
			{
				aimeDialog_.end(false);
			}
			Aime aime = CommonContext.Instance.Aime;
			aime.startCancel();
		}

		/// <summary>
		/// The dialog is destroyed on the frame it reports IsEnd. AimeCancelling is entered on a
		/// later frame, once aimeDialog_ is null, so the dialog is fully gone before the user flow
		/// continues.
		/// </summary>
		private void AimeEnd_Proc()
		{
			if (null != aimeDialog_)
			{
				if (aimeDialog_.IsEnd)
				{
					aimeDialog_.destroy();
					aimeDialog_ = null;
				}
				else
				{
					return;
				}
			}
			else
			{
				mode_.set(State.AimeCancelling);
			}
		}
		#endregion

		#region AimeCancelling

		/// <summary>
		/// If the reader is no longer valid, the read cannot be completed: a logged-in user is
		/// logged out first, and others go straight back. Otherwise AimeCancelling_Proc waits for
		/// the cancel begun in AimeEnd_Init.
		/// </summary>
		private void AimeCancelling_Init()
		{
			bool aValid = CommonContext.Instance.Aime.IsValid;

			if (!aValid)
			{
				if (MAIContext.Instance.User.IsLogined)
				{
					mode_.set(State.ErrorLogout);
				}
				else
				{
					mode_.set(State.Return);
				}
			}
		}

		private void AimeCancelling_Proc()
		{
			Aime aime = CommonContext.Instance.Aime;
			if (!aime.IsCancelling)
			{
				endAime();
			}
		}
		#endregion

		/// <summary>
		/// AIME終了.
		/// </summary>
		private void endAime()
		{
			// Runs once the reader has stopped. A result with a valid ID is copied into the user
			// and the server fetches begin, and a result with an invalid ID becomes a warning.
			// Without a result the reader status decides, and with no status at all scanning
			// restarts.
			CommonContext context = CommonContext.Instance;
			context.ContextUI.Loading = false;
			Aime aime = CommonContext.Instance.Aime;
			if (null != aime.AimeResult)
			{
				if (aime.AimeResult.AimeId.IsValid)
				{
					MAIContext.Instance.User.UserID = aime.AimeResult.AimeId.Value;
					MAIContext.Instance.User.DorbetorIdAuthKey = aime.AimeResult.DorbetorIdAuthKey;
					// The access code is stored as its string form.
					MAIContext.Instance.User.AccessCode = aime.AimeResult.AccessCode.ToString();
					// destroyAime cancels again and pauses the countdown, so the header timer
					// cannot expire during the server requests that follow.
					destroyAime();

					mode_.set(State.UserPreview);
				}
				else
				{
					mode_.set(State.AimeWarn);
				}
			}
			else
			{
				if (aime.IsComfirm)
				{
					mode_.set(State.AimeWarn);
				}
				else if (aime.IsError)
				{
					mode_.set(State.AimeError);
				}
				else
				{
					mode_.set(State.AimeStart);
				}
			}
		}

		#region UserPreview

		private void UserPreview_Init()
		{
			MAIUser user = MAIContext.Instance.User;
			// waittime
			time_ = 0.0f;
			packet_ = new PacketGetUserPreview(user);
		}

		private void UserPreview_Proc()
		{
			time_ += Time.deltaTime;
			// The loading indicator appears only after LoadingWaitTime seconds. At 3.0 s and about
			// 60 frames a second that is roughly 180 frames, so quick replies never show it.
			if (LoadingWaitTime <= time_)
			{
				CommonContext.Instance.ContextUI.Loading = true;
			}

			switch (packet_.proc())
			{
				case Packet.State.Done:
					// Checks run in order: the user exists, the user version is not blocked, and
					// the preview does not report the user as logged in. Only a user passing all
					// three reaches Profile.
					if ((packet_ as PacketGetUserPreview).IsExistUser)
					{
						if (MAIContext.Instance.isBlockLoginForPreviewUserVersion())
						{
							// The message depends on whether the user's version is newer than this
							// program's.
							TextID ID = MAIContext.Instance.isNewUserVersionThanCardmaker() ? TextID.ErrorVersionUserNew : TextID.ErrorVersionUserOld;
							createLoginError(CommonAimeDialog.Type.MultiLineError, ID);
						}
						else if (MAIContext.Instance.User.Preview.IsLogin)
						{
							createLoginError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorLogin);
						}
						else
						{
							mode_.set(State.Profile);
						}
					}
					else
					{
						createLoginError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorPlayerData);
					}
					break;
				// A network failure uses createError, whose button returns through
				// AimeReturnCancel.
				case Packet.State.Error:
					createError(TextID.ErrorNetMAIServer);
					mode_.set(State.Error);
					break;
			}
		}

		private void UserPreview_Term()
		{
			// Clears the indicator that UserPreview_Proc may have raised.
			CommonContext.Instance.ContextUI.Loading = false;
		}
		#endregion

		#region Profile

		private void onFinishProfile(int result)
		{
			// Result 1 continues to the printer login; any other value returns to the advertise
			// scene without logging in.
			if (result == 1)
			{
				mode_.set(State.Login);
			}
			else
			{
				mode_.set(State.Return);
			}
		}

		private void Profile_Init()
		{
			CommonContext context = CommonContext.Instance;
			Aime aime = context.Aime;
			// Confirms the read with a sound and the success LED.
			MAIContext.playCommonSE(5);
			aime.pushSuccessLED();
			
			// When createIsExistSellingCardDialog returns null, the profile is shown at once. A
			// returned dialog is kept in dialogNoSellingCard_ and destroyed in End_Proc or
			// Return_Proc.
			dialogNoSellingCard_ = createIsExistSellingCardDialog(createPrefabProfile);
			if (dialogNoSellingCard_ == null)
			{
				createPrefabProfile();
			}
		}
		#endregion

		#region Login

		private void Login_Init()
		{
			MAIUser user = MAIContext.Instance.User;
			packet_ = new PacketPrinterLogin(user);
			time_ = 0.0f;
		}

		private void Login_Proc()
		{
			switch (packet_.proc())
			{
				case Packet.State.Done:
					// Result 1 marks the login as successful and starts the data fetches. 100 and
					// 101 get their own messages, and any other code is handled as a server error.
					switch ((packet_ as PacketPrinterLogin).Result)
					{
						case 1:
							MAIContext.Instance.User.LoginStatus = MAIStatic.LoginStatus.Success;
							mode_.set(State.GameSellingCard);
							break;
						case 100:		//ログイン不可
							createLoginError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorLogin);
							break;
						case 101:	//プレイヤーデータ不正
							createLoginError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorPlayerData);
							break;
						default:
							createError(TextID.ErrorNetMAIServer);
							mode_.set(State.Error);
							break;
					}
					break;
				case Packet.State.Error:
					createError(TextID.ErrorNetMAIServer);
					mode_.set(State.Error);
					break;
			}
		}
		#endregion

		#region ErrorLogout

		/// <summary>
		/// Logs a logged-in user out of the printer before returning.
		/// </summary>
		private void ErrorLogout_Init()
		{
			MAIUser user = MAIContext.Instance.User;
			packet_ = new PacketPrinterLogout(user);
		}

		private void ErrorLogout_Proc()
		{
			switch (packet_.proc())
			{
				// Done and Error both reset LoginStatus to None and go to Return, so a failed
				// logout does not block the way back.
				case Packet.State.Done:
					MAIContext.Instance.User.LoginStatus = MAIStatic.LoginStatus.None;
					int result = (packet_ as PacketPrinterLogout).Result;
					switch (result)
					{
						case 1:
							mode_.set(State.Return);
							break;
						default:
							mode_.set(State.Return);
							break;
					}
					break;
				case Packet.State.Error:
					MAIContext.Instance.User.LoginStatus = MAIStatic.LoginStatus.None;
					mode_.set(State.Return);
					break;
			}
		}
		#endregion

		#region GameSellingCard

		/// <summary>
		/// First of the sequential fetches. Each following state builds its packet in Init and
		/// advances to the next state on Done, while any Error shows the network dialog and enters
		/// State.Error.
		/// </summary>
		private void GameSellingCard_Init()
		{
			MAISellingCardContext context = MAIContext.Instance.SellingCardContext;
			packet_ = new PacketGetSellingCard(context, false);
		}

		private void GameSellingCard_Proc()
		{
			switch (packet_.proc())
			{
				case Packet.State.Done:
					mode_.set(State.UserData);
					break;
				case Packet.State.Error:
					createError(TextID.ErrorNetMAIServer);
					mode_.set(State.Error);
					break;
			}
		}
		#endregion

		#region UserData

		private void UserData_Init()
		{
			MAIUser user = MAIContext.Instance.User;
			// waittime
			time_ = 0.0f;
			packet_ = new PacketGetUserData(user);
		}

		private void UserData_Proc()
		{
			time_ += Time.deltaTime;
			if (LoadingWaitTime <= time_)
			{
				CommonContext.Instance.ContextUI.Loading = true;
			}

			switch (packet_.proc())
			{
				case Packet.State.Done:
					// A response without the user is treated as invalid player data rather than as
					// a network error.
					if ((packet_ as PacketGetUserData).IsExistUser)
					{
						mode_.set(State.UserCard);
					}
					else
					{
						createLoginError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorPlayerData);
					}
					break;
				case Packet.State.Error:
					createError(TextID.ErrorNetMAIServer);
					mode_.set(State.Error);
					break;
			}
		}
		#endregion

		#region UserCard

		private void UserCard_Init()
		{
			MAIUser user = MAIContext.Instance.User;
			packet_ = new PacketGetUserCard(user);
		}

		private void UserCard_Proc()
		{
			switch (packet_.proc())
			{
				case Packet.State.Done:
					mode_.set(State.UserItem);
					break;
				case Packet.State.Error:
					createError(TextID.ErrorNetMAIServer);
					mode_.set(State.Error);
					break;
			}
		}
		#endregion

		#region UserItem

		private void UserItem_Init()
		{
			MAIUser user = MAIContext.Instance.User;
			// Only music items are requested.
			PacketDefine.ITEMKIND[] aKind = new PacketDefine.ITEMKIND[]{PacketDefine.ITEMKIND.MUSIC};
			packet_ = new PacketGetUserItem(user, aKind);
		}

		private void UserItem_Proc()
		{
			switch (packet_.proc())
			{
				case Packet.State.Done:
					mode_.set(State.UserCharacter);
					break;
				case Packet.State.Error:
					createError(TextID.ErrorNetMAIServer);
					mode_.set(State.Error);
					break;
			}
		}
		#endregion

		#region UserCharacter


		private void UserCharacter_Init()
		{
			MAIUser user = MAIContext.Instance.User;
			packet_ = new PacketGetUserCharacter(user);
		}

		private void UserCharacter_Proc()
		{
			switch (packet_.proc())
			{
				case Packet.State.Done:
					mode_.set(State.UserCardPrintError);
					break;
				case Packet.State.Error:
					createError(TextID.ErrorNetMAIServer);
					mode_.set(State.Error);
					break;
			}
		}
		#endregion

		#region UserCardPrintError

		private void UserCardPrintError_Init()
		{
			packet_ = new PacketGetUserCardPrintError();
		}

		private void UserCardPrintError_Proc()
		{
			switch (packet_.proc())
			{
				case Packet.State.Done:
					mode_.set(State.NormalizeData);
					break;
				case Packet.State.Error:
					createError(TextID.ErrorNetMAIServer);
					mode_.set(State.Error);
					break;
			}
		}
		#endregion

		#region NormalizeData

		/// <summary>
		/// All fetched data is in place here. Normalization needs no request, so it runs in Init
		/// and moves straight to End.
		/// </summary>
		private void NormalizeData_Init()
		{
			MAISellingCardContext sellingCardContext = MAIContext.Instance.SellingCardContext;
			MAIUser user = MAIContext.Instance.User;
			sellingCardContext.normalizeSellingCardId();

			sellingCardContext.setupCharaListNewMark();

			user.normalizeHasUserCard();
			user.normalizeRecoveryUserCard();
			mode_.set(State.End);
		}
		#endregion

		#region End

		/// <summary>
		/// If a dialog is still open, it is closed first, and End_Proc re-enters End_Init after
		/// destroying it. With no dialog, the timeout is disabled, the paid credit is cleared and
		/// an enter log is sent for a logged-in user. The recovery scene is then loaded when a
		/// recovery print exists, otherwise the home scene.
		/// </summary>
		private void End_Init()
		{
			CommonContext context = CommonContext.Instance;
			context.ContextUI.Loading = false;
			if (null == aimeDialog_)
			{
				CommonTimer timer = MAIContext.Instance.UIHeader.Timer;
				// Removing the callback keeps onTimeOutAimeScan from changing state while the next
				// scene loads.
				timer.OnTimeOut = null;
				timer.State = 0;
				context.AMManager.Credit.clearPayed();
				MAIContext context2 = MAIContext.Instance;
				if (context2.User.IsLogined)
				{
					Aime.sendLogEnter(context2.User.AimeID);
				}

				if (MAIContext.Instance.User.ExistsRecoveryPrint())
				{
					context.loadScene(CardMaker.Common.Scenes.Scene.MAIRecovery, UnityEngine.SceneManagement.LoadSceneMode.Single, null);
				}
				else
				{
					context.loadScene(CardMaker.Common.Scenes.Scene.MAIHome, UnityEngine.SceneManagement.LoadSceneMode.Single, null);
				}

			}
			else
			{
				aimeDialog_.end(false);
			}
		}

		private void End_Proc()
		{
			if (null == aimeDialog_)
			{
				return;
			}
			// Both dialogs are destroyed before End_Init runs again; it now finds aimeDialog_ null
			// and loads the next scene.
			if (aimeDialog_.IsEnd)
			{
				aimeDialog_.destroy();
				aimeDialog_ = null;

				// カード所持確認ダイアログ処理追加
				if (null != dialogNoSellingCard_)
				{
					dialogNoSellingCard_.destroy();
					dialogNoSellingCard_ = null;
				}

				End_Init();
			}
		}
		#endregion

		#region AimeReturnCancel

		private void AimeReturnCancel_Init()
		{
			// Shared cancel path for the scan button, the countdown and the error dialogs. With an
			// invalid reader it decides at once; otherwise it starts cancelling, and
			// AimeReturnCancel_Proc waits.
			Aime aime = CommonContext.Instance.Aime;
			bool aValid = aime.IsValid;
			if (!aValid)
			{
				if (MAIContext.Instance.User.IsLogined)
				{
					mode_.set(State.ErrorLogout);
				}
				else
				{
					mode_.set(State.Return);
				}
			}
			else
			{
				aime.startCancel();
			}
		}

		private void AimeReturnCancel_Proc()
		{
			Aime aime = CommonContext.Instance.Aime;
			// After the cancel completes, the reader and timer are shut down, and a logged-in user
			// is logged out before returning.
			if (!aime.IsCancelling)
			{
				destroyAime();
				if (MAIContext.Instance.User.IsLogined)
				{
					mode_.set(State.ErrorLogout);
				}
				else
				{
					mode_.set(State.Return);
				}
			}
		}
		#endregion

		#region Return

		private void Return_Init()
		{
			// Same two-step pattern as End_Init, but the dialog is ended with true and the
			// advertise scene is loaded.
			if (null == aimeDialog_)
			{
				CommonTimer timer = MAIContext.Instance.UIHeader.Timer;
				timer.OnTimeOut = null;
				timer.State = 0;

				CommonContext context = CommonContext.Instance;
				context.loadScene(CardMaker.Common.Scenes.Scene.Advertise, UnityEngine.SceneManagement.LoadSceneMode.Single, null);
			}
			else
			{
				aimeDialog_.end(true);
			}
		}

		private void Return_Proc()
		{
			if (null == aimeDialog_)
			{
				return;
			}
			if (aimeDialog_.IsEnd)
			{
				aimeDialog_.destroy();
				aimeDialog_ = null;
	
				// カード所持確認ダイアログ処理追加
				if (null != dialogNoSellingCard_)
				{
					dialogNoSellingCard_.destroy();
					dialogNoSellingCard_ = null;
				}

				Return_Init();
			}
		}
		#endregion

		/// <summary>
		/// AIME待ち時間.
		/// </summary>
		public const float AimeErrorWaitTime = 0.25f;

		/// <summary>
		/// ロード待ち時間.
		/// </summary>
		public const float LoadingWaitTime = 3.00f;

		/// <summary>
		/// モード.
		/// </summary>
		private Mode<Scene_MAIAime, State> mode_ = null;

		/// <summary>
		/// エラーダイアログ.
		/// </summary>
		private CommonAimeDialog aimeDialog_ = null;

		/// <summary>
		/// プレイヤーカード所有ダイアログ
		/// </summary>
		private MAIDialog dialogNoSellingCard_ = null;

		/// <summary>
		/// パケット
		/// </summary>
		private Packet packet_ = null;

		/// <summary>
		/// タイマー.
		/// </summary>
		private float time_ = 0.0f;

		/// <summary>
		/// 開始.
		/// </summary>
		private void Start()
		{
			// Resets the shared UI and the user, then picks the first state. A reader that already
			// reports end, confirmation or error is handled by AimeInit; otherwise a fresh scan
			// starts.
			CommonContext context = CommonContext.Instance;
			MAIContext mContext = MAIContext.Instance;

			context.ContextUI.destroyCommonWarning(CommonStatic.CanvasLayer.Warning);

			MAIContext.playBGM(0);

			mContext.UIHeader.DispGameOver = false;
			mContext.User.clear();

			// Delegate
			mode_ = new Mode<Scene_MAIAime,State>(this);

			// mode_ is built just above; it must exist before set is called here and before Update
			// runs.
			Aime aime = context.Aime;
			if (aime.IsEnd || aime.IsComfirm || aime.IsError)
			{
				mode_.set(State.AimeInit);
			}
			else
			{
				mode_.set(State.AimeStart);
			}
		}

		private void Update()
		{
			mode_.update();
		}

		private void OnDestroy()
		{
			// Leaving the scene by any route cancels the reader and pauses the header countdown.
			destroyAime();
		}
	}
}
