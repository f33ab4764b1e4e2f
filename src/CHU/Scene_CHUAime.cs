/*
 * Runs the card-reader login scene as a per-frame state machine. It waits for a card scan, turns
 * the scan result into a user ID, then walks a fixed chain of server requests before loading the
 * next scene. mode_ is ticked from Update, and each State is served by methods named after it with
 * _Init, _Proc and _Term suffixes. Each network state creates one request in packet_ and polls it
 * every frame: Done moves along the chain and Error shows a dialog. A single aimeDialog_ is shared
 * by the scan prompt, warnings and errors. Error dialogs lead to Return, which loads the advertise
 * scene, either directly or through a cancel and logout step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CardMaker.Common;
using CardMaker.Common.DB;
using static CardMaker.Common.Scenes;
using CardMaker.Common.Sound;
using AMDaemon;

namespace CardMaker.CHU
{
    using CardMaker.CHU.DB;

    public class Scene_CHUAime : MonoBehaviour
    {
        /// <summary>
        /// Profile view instantiated in Profile_Init; the result it passes to onFinish_ decides
        /// between Login and Return.
        /// </summary>
        [SerializeField]
        private GameObject prefabProfile_;

        /// <summary>
        /// Drives the states below. It is built in Start over this component and updated once per
        /// frame from Update, so it must exist before the first Update.
        /// </summary>
        private Mode<Scene_CHUAime, State> mode_;

        /// <summary>
        /// The one dialog on screen at a time. Each creator destroys any previous dialog first, and
        /// End and Return wait for it to report IsEnd before destroying it and changing scene.
        /// </summary>
        private CommonAimeDialog aimeDialog_ = null;

        /// <summary>
        /// Request in flight for the current network state. Each _Init replaces it, and the
        /// matching _Proc polls proc() every frame and casts it back to its concrete type to read
        /// results.
        /// </summary>
        private Packet packet_ = null;

        /// <summary>
        /// Seconds since UserPreview or UserData started its request. Once it reaches 3 the loading
        /// indicator is shown, so quick replies never flash it.
        /// </summary>
        private float time_ = 0f;

        /// <summary>
        /// Reader states come first, then the login and data-loading chain in the order it runs
        /// (Login through NormalizeData, then End). ErrorAime and Error are parking states where
        /// the scene waits for a dialog callback to choose the next state.
        /// </summary>
        enum State
        {
            AimeInit,
            AimeStart,
            AimeScan,
            AimeWarn,
            AimeError,
            AimeEnd,
            AimeCancelling,
            UserPreview,
            Profile,
            ErrorLogout,
            Login,
            GameGacha,
            GameGachaCard,
            UserData,
            UserCharacter,
            UserPrintedCard,
            UserItem,
            UserGacha,
            UserCardPrintError,
            NormalizeData,
            End,
            AimeReturnCancel,
            Return,

            ErrorAime,
            Error
        }

        // Use this for initialization
        void Start()
        {
            var common = CommonContext.Instance;
            var chu = CHUContext.Instance;

            common.ContextUI.destroyCommonWarning(CommonStatic.CanvasLayer.Warning);

            chu.playBGM(0);

            chu.UIHeader.DispGameOver = false;

            // Clears the previous user before this login begins.
            chu.User.clear();

            mode_ = new Mode<Scene_CHUAime, State>(this);

            var aime = common.Aime;
            // If the reader already holds a finished, confirm or error status, AimeInit routes on
            // that status without starting a new scan; otherwise a fresh scan starts.
            if (aime.IsEnd
            || aime.IsComfirm
            || aime.IsError
            ) {
                mode_.set(State.AimeInit);
            }
            else {
                mode_.set(State.AimeStart);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // All scene work happens inside the state handlers reached through this call.
            mode_.update();
        }

        void OnDestroy()
        {
            // Cancels the reader and pauses the header timer even when the scene is left mid-scan.
            destroyAime();
        }

        /// <summary>
        /// Callback for createError and createLoginError dialogs. It drops the dialog reference and
        /// goes through AimeReturnCancel, which logs out first when the user is already logged in.
        /// </summary>
        private void onClickError(CommonAimeDialog dialog, int selected)
        {
            // 閉じる
            aimeDialog_ = null;
            mode_.set(State.AimeReturnCancel);
        }

        /// <summary>
        /// Shows a server-error dialog with one Yes button and the Error timeout. It does not
        /// change state; every caller sets State.Error right after, so the scene parks until
        /// onClickError fires.
        /// </summary>
        private void createError(TextID text)
        {
            var common = CommonContext.Instance;
            common.ContextUI.Loading = false;

            if (null != aimeDialog_) {
                aimeDialog_.destroy();
            }

            aimeDialog_ = common.ContextUI.createCommonAimeDialog(CommonStatic.CanvasLayer.Dialog);
            aimeDialog_.initialize(
                CommonStatic.Game.Chunithm,
                TextIDEnum.getText(text),
                (int)CommonAimeDialog.Button.Yes,
                onClickError,
                (float)TimerIDEnum.getValue(TimerID.Error),
                (int)CommonAimeDialog.Button.Yes
            );
        }

        /// <summary>
        /// Both the non-fatal and the fatal reader-error callbacks go straight to Return, skipping
        /// the logout check.
        /// </summary>
        private void onClickAimeError(CommonAimeDialog dialog, int selected)
        {
            mode_.set(State.Return);
        }

        private void onClickAimeFatalError(CommonAimeDialog dialog, int selected)
        {
            mode_.set(State.Return);
        }

        /// <summary>
        /// These overloads accept a text ID from either text table, turn it into its string and
        /// defer to the string version.
        /// </summary>
        private void createAimeError(CommonAimeDialog.Type type, TextID textId, bool fatal)
        {
            createAimeError(type, TextIDEnum.getText(textId), fatal);
        }

        private void createAimeError(CommonAimeDialog.Type type, Common.DB.TextID textId, bool fatal)
        {
            createAimeError(type, Common.DB.TextIDEnum.getText(textId), fatal);
        }

        /// <summary>
        /// Parks the scene in ErrorAime before building the dialog, so the previous state's polling
        /// stops acting on the reader. Fatal and non-fatal dialogs differ only in the wired
        /// callback, and both callbacks set Return.
        /// </summary>
        private void createAimeError(CommonAimeDialog.Type type, string message, bool fatal)
        {
            mode_.set(State.ErrorAime);

            var common = CommonContext.Instance;

            common.ContextUI.Loading = false;

            if (null != aimeDialog_) {
                aimeDialog_.destroy();
            }

            aimeDialog_ = common.ContextUI.createCommonAimeDialog(CommonStatic.CanvasLayer.Dialog);

            // The same error timeout applies to both dialog kinds.
            int timeOutSec = TimerIDEnum.getValue(TimerID.Error);
            if (fatal) {
                aimeDialog_.initialize(
                    CommonStatic.Game.Chunithm,
                    type,
                    message,
                    (int)CommonAimeDialog.Button.Yes,
                    onClickAimeFatalError,
                    (float)timeOutSec,
                    (int)CommonAimeDialog.Button.Cancel
               );
            }
            else {
                aimeDialog_.initialize(
                    CommonStatic.Game.Chunithm,
                    type,
                    message,
                    (int)CommonAimeDialog.Button.Yes,
                    onClickAimeError,
                    (float)timeOutSec,
                    (int)CommonAimeDialog.Button.Cancel
               );
            }

            // The error sound plays for every reader error dialog, including the one-line confirm
            // warning.
            common.SoundManager.play(SoundManager.Project.MU3, (int)SoundDefine.MU1_CMN.SYSTEM_ERROR, 1f, false, Priority.SE);
        }

        /// <summary>
        /// Like createAimeError but for login-side problems. It parks in ErrorAime and wires
        /// onClickError, so closing leads through AimeReturnCancel and its logout check rather than
        /// straight to Return.
        /// </summary>
        private void createLoginError(CommonAimeDialog.Type type, TextID textId)
        {
            mode_.set(State.ErrorAime);

            var common = CommonContext.Instance;

            common.ContextUI.Loading = false;

            if (null != aimeDialog_) {
                aimeDialog_.destroy();
            }

            aimeDialog_ = common.ContextUI.createCommonAimeDialog(CommonStatic.CanvasLayer.Dialog);

            int timeOutSec = TimerIDEnum.getValue(TimerID.Error);
            aimeDialog_.initialize(
                CommonStatic.Game.Chunithm,
                type,
                TextIDEnum.getText(textId),
                (int)CommonAimeDialog.Button.Yes,
                onClickError,
                (float)timeOutSec,
                (int)CommonAimeDialog.Button.Cancel
            );
        }

        /// <summary>
        /// Cancel on the scan prompt gives up the scan through the cancel path.
        /// </summary>
        private void onClickAimeScan(CommonAimeDialog dialog, int selected)
        {
            mode_.set(State.AimeReturnCancel);
        }

        /// <summary>
        /// Stops the reader and freezes the header countdown. The header is reached only while
        /// CHUContext.Exists is true, which keeps the OnDestroy call from touching it otherwise.
        /// </summary>
        private void destroyAime()
        {
            var common = CommonContext.Instance;
            common.Aime.startCancel();

            if (CHUContext.Exists) {
                var chu = CHUContext.Instance;
                var uiHeader = chu.UIHeader;
                var timer = uiHeader.Timer;
                timer.Pause = true;
            }
        }

        /// <summary>
        /// Clearing OnTimeOut first makes the timeout act only once.
        /// </summary>
        private void onTimeOutAimeScan(CommonTimer timer)
        {
            timer.OnTimeOut = null;
            mode_.set(State.AimeReturnCancel);
        }

        /// <summary>
        /// Entered when Start found a reader result already waiting. It restarts the countdown and
        /// forwards to the state matching that result without calling startScan.
        /// </summary>
        private void AimeInit_Init()
        {
            var chu = CHUContext.Instance;
            var uiHeader = chu.UIHeader;
            var user = chu.User;

            user.UserID = 0;

            uiHeader.ShowUserData = false;
            uiHeader.ShowLogo = false;

            var common = CommonContext.Instance;
            var aime = common.Aime;

            uiHeader.Timer.start(TimerIDEnum.getValue(TimerID.Aime), onTimeOutAimeScan, true, false, false);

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

        /// <summary>
        /// Starts a fresh scan. It resets the user ID, blinks the reader LED, and restarts the
        /// countdown whose timeout cancels the scan.
        /// </summary>
        private void AimeStart_Init()
        {
            var chu = CHUContext.Instance;
            var uiHeader = chu.UIHeader;
            var user = chu.User;

            user.UserID = 0;

            uiHeader.ShowUserData = false;
            uiHeader.ShowLogo = false;

            var common = CommonContext.Instance;

            var aime = common.Aime;

            common.SoundManager.play(SoundManager.Project.CHU, (int)SoundDefine.CHU_CMN.SYSTEM_DEFINE, 1f, false, Priority.SE);

            aime.BlinkScanLED = true;
            aime.startScan();

            uiHeader.Timer.start(TimerIDEnum.getValue(TimerID.Aime), onTimeOutAimeScan, true, false, false);
        }

        /// <summary>
        /// Waits until the reader reports that it is scanning before the scan prompt is shown.
        /// </summary>
        private void AimeStart_Proc()
        {
            var aime = CommonContext.Instance.Aime;
            if (aime.IsScan)
            {
                mode_.set(State.AimeScan);
            }
        }

        /// <summary>
        /// Resumes the countdown that the previous AimeScan_Term paused, and reuses an existing
        /// dialog if there is one. The dialog gets Button.None and a 0 timeout; the wait is bounded
        /// by the header timer started in AimeStart_Init or AimeInit_Init.
        /// </summary>
        private void AimeScan_Init()
        {
            var chu = CHUContext.Instance;
            var uiHeader = chu.UIHeader;
            uiHeader.Timer.Pause = false;

            var common = CommonContext.Instance;
            common.ContextUI.Loading = false;

            if (null == aimeDialog_) {
                aimeDialog_ = common.ContextUI.createCommonAimeDialog(CommonStatic.CanvasLayer.Dialog);
            }
            aimeDialog_.initialize(
                CommonStatic.Game.Chunithm,
                CommonAimeDialog.Type.Aime,
                (int)CommonAimeDialog.Button.None,
                onClickAimeScan,
                0f,
                (int)CommonAimeDialog.Button.Cancel
            );
        }

        /// <summary>
        /// Polls the reader each frame, checking a finished scan first, then a confirm warning,
        /// then an error.
        /// </summary>
        private void AimeScan_Proc()
        {
            var common = CommonContext.Instance;
            var aime = common.Aime;
            if (aime.IsEnd)
            {
                mode_.set(State.AimeEnd);
                return;
            }
            else if (aime.IsComfirm)
            {
                mode_.set(State.AimeWarn);
                return;
            }
            else if (aime.IsError)
            {
                mode_.set(State.AimeError);
                return;
            }
        }

        /// <summary>
        /// Pausing the timer and clearing the dialog's delegate on exit keeps a late Cancel press
        /// or timeout from sending the scene to AimeReturnCancel after the scan state is left.
        /// </summary>
        private void AimeScan_Term()
        {
            var chu = CHUContext.Instance;
            var uiHeader = chu.UIHeader;
            uiHeader.Timer.Pause = true;

            if (null != aimeDialog_) {
                aimeDialog_.clearDelegate();
            }
        }

        /// <summary>
        /// The reader asked for confirmation. This lights the error LED and shows a one-line
        /// non-fatal warning whose button leads to Return.
        /// </summary>
        private void AimeWarn_Init()
        {
            var common = CommonContext.Instance;
            var aime = common.Aime;
            aime.pushErrorLED();

            createAimeError(CommonAimeDialog.Type.OneLineError, TextID.ErrorAime, false);
        }
        
        private void AimeError_Init()
        {
            var common = CommonContext.Instance;
            var aime = common.Aime;
            
            // エラー分類
            switch(aime.AimeErrorInfo.Category) {
            // No error category restarts scanning silently with no dialog; read errors can be
            // retried, while a database access error is fatal.
            case AimeErrorCategory.None: {
                mode_.set(State.AimeStart);
                break;
            }
            case AimeErrorCategory.Reader: {
                aime.pushErrorLED();

                createAimeError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorAimeRead, false);
                break;
            }
            case AimeErrorCategory.DBAccess: {
                aime.pushErrorLED();

                createAimeError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorAimeDBAccess, true);
                break;
            }
            // Any other category is shown as a non-fatal read error, the same as Reader.
            default: {
                aime.pushErrorLED();

                createAimeError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorAimeRead, false);
                break;
            }
            }
            
        }

        /// <summary>
        /// A scan finished. This starts closing the scan dialog unless it is already ending, then
        /// asks the reader to cancel so that endAime reads a settled result.
        /// </summary>
        private void AimeEnd_Init()
        {
            if (null != aimeDialog_) {
                if (!aimeDialog_.IsEnd) {
                    aimeDialog_.end(false);
                }
            }

            var common = CommonContext.Instance;
            common.Aime.startCancel();
        }

        /// <summary>
        /// After the dialog closes this takes two frames: the first destroys it and clears the
        /// field, and the next sees null and moves to AimeCancelling.
        /// </summary>
        private void AimeEnd_Proc()
        {
            if (null != aimeDialog_) {
                if (aimeDialog_.IsEnd) {
                    aimeDialog_.destroy();
                    aimeDialog_ = null;
                } else {
                    return;
                }
            } else {
                mode_.set(State.AimeCancelling);
            }
        }

        /// <summary>
        /// If the reader is no longer valid there is nothing to wait for, so the scene leaves at
        /// once, logging out a logged-in user first.
        /// </summary>
        private void AimeCancelling_Init()
        {
            var common = CommonContext.Instance;
            if (!common.Aime.IsValid) {
                if (CHUContext.Instance.User.IsLogined) {
                    mode_.set(State.ErrorLogout);
                } else {
                    mode_.set(State.Return);
                }
            }
        }

        /// <summary>
        /// Waits out the startCancel from AimeEnd_Init before reading the result.
        /// </summary>
        private void AimeCancelling_Proc()
        {
            var common = CommonContext.Instance;
            var aime = common.Aime;
            if (aime.IsCancelling) {
                return;
            }

            endAime();
        }

        /// <summary>
        /// Turns the reader's outcome into the next state. A result with a valid AimeId stores the
        /// ID and auth key on the user and heads for UserPreview, while a result with an invalid ID
        /// shows the warning. With no result, confirm and error statuses get their dialogs and
        /// anything else starts a new scan.
        /// </summary>
        private void endAime()
        {
            var common = CommonContext.Instance;
            common.ContextUI.Loading = false;

            var aime = common.Aime;
            if (null != aime.AimeResult) {
                if (aime.AimeResult.AimeId.IsValid) {
                    CHUContext.Instance.User.UserID = aime.AimeResult.AimeId.Value;
                    CHUContext.Instance.User.DorbetorIdAuthKey = aime.AimeResult.DorbetorIdAuthKey;

                    // Stops the reader and pauses the countdown once the card has given a valid
                    // ID.
                    destroyAime();

                    mode_.set(State.UserPreview);
                } else {
                    mode_.set(State.AimeWarn);
                }
            }
            else if (aime.IsComfirm)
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

        /// <summary>
        /// Resets the loading delay counter and requests the preview for the stored user ID.
        /// </summary>
        private void UserPreview_Init()
        {
            var user = CHUContext.Instance.User;

            time_ = 0f;
            packet_ = new PacketGetUserPreview(user);
        }

        private void UserPreview_Proc()
        {
            // Example: at 60 frames per second, the indicator turns on after about 180 frames
            // without an answer.
            time_ += Time.deltaTime;
            if (3f <= time_) {
                CommonContext.Instance.ContextUI.Loading = true;
            }

            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                if ((packet_ as PacketGetUserPreview).IsExistUser)
                {
                    // The version check comes before the already-logged-in flag. The newer-version
                    // text is used when isNewUserVersionThanCardmaker is true, and the
                    // older-version text otherwise.
                    var blockedLoginForPreviewUserVersion = CHUContext.Instance.isBlockLoginForPreviewUserVersion();
                    if (blockedLoginForPreviewUserVersion) {
                        TextID textId = CHUContext.Instance.isNewUserVersionThanCardmaker() ? TextID.ErrorVersionUserNew : TextID.ErrorVersionUserOld;
                        createLoginError(CommonAimeDialog.Type.MultiLineError, textId);
                    } else {
                        if (CHUContext.Instance.User.Preview.IsLogin) {
                            createLoginError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorLogin);
                        } else {
                            mode_.set(State.Profile);
                        }
                    }
                }
                else
                {
                    // The server reported no user for this card.
                    createLoginError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorPlayerData);
                }
                break;
            case PacketBase.State.Error:
                // A network or server failure; closing the dialog goes through AimeReturnCancel.
                createError(TextID.ErrorNetCHUServer);
                mode_.set(State.Error);
                break;
            }
        }

        /// <summary>
        /// Hides the indicator however the state is left, since Proc may have turned it on.
        /// </summary>
        private void UserPreview_Term()
        {
            CommonContext.Instance.ContextUI.Loading = false;
        }

        /// <summary>
        /// Profile screen result: 1 continues to login, and any other value returns without logging
        /// in.
        /// </summary>
        private void onFinishProfile(int result)
        {
            if (result == 1) {
                mode_.set(State.Login);
            } else {
                mode_.set(State.Return);
            }
        }

        /// <summary>
        /// The card was accepted. This plays a confirm sound, lights the success LED and hands over
        /// to the profile prefab, which calls back onFinishProfile.
        /// </summary>
        private void Profile_Init()
        {
            var common = CommonContext.Instance;
            var aime = common.Aime;
            common.SoundManager.play(SoundManager.Project.MU3, (int)SoundDefine.MU1_CMN.POP, 1f, false, Priority.SE);
            aime.pushSuccessLED();

            var profile = Instantiate(prefabProfile_).GetComponent<CHUProfile>();
            profile.onFinish_ = onFinishProfile;
        }

        private void Login_Init()
        {
            var user = CHUContext.Instance.User;

            packet_ = new PacketPrinterLogin(user);

            time_ = 0f;
        }

        /// <summary>
        /// Result 1 marks the user logged in and moves on. 100 and 101 map to the ErrorLogin and
        /// ErrorPlayerData dialogs, and any other code is handled as a server error.
        /// </summary>
        private void Login_Proc()
        {
            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                switch ((packet_ as PacketPrinterLogin).Result)
                {
                case 1: {
                    CHUContext.Instance.User.LoginStatus = CHUStatic.LoginStatus.Success;
                    mode_.set(State.GameGacha);
                    break;
                }
                case 100:
                    createLoginError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorLogin);
                    break;
                case 101:
                    createLoginError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorPlayerData);
                    break;
                default:
                    createError(TextID.ErrorNetCHUServer);
                    mode_.set(State.Error);
                    break;
                }
                break;
            case PacketBase.State.Error:
                createError(TextID.ErrorNetCHUServer);
                mode_.set(State.Error);
                break;
            }
        }

        /// <summary>
        /// Logs the user out before leaving. It is reached from AimeCancelling and AimeReturnCancel
        /// when IsLogined is true.
        /// </summary>
        private void ErrorLogout_Init()
        {
            var user = CHUContext.Instance.User;

            packet_ = new PacketPrinterLogout(user);
        }

        /// <summary>
        /// Each outcome resets LoginStatus to None and goes to Return; the logout result does not
        /// change the path.
        /// </summary>
        private void ErrorLogout_Proc()
        {
            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                CHUContext.Instance.User.LoginStatus = CHUStatic.LoginStatus.None;

                var result = (packet_ as PacketPrinterLogout).Result ;
                if (1 == result) {
                    mode_.set(State.Return);
                } else {
                    mode_.set(State.Return);
                }
                break;
            case PacketBase.State.Error:
                CHUContext.Instance.User.LoginStatus = CHUStatic.LoginStatus.None;

                mode_.set(State.Return);
                break;
            }
        }

        /// <summary>
        /// Loads the gacha list into the shared CHUGachaContext, which GameGachaCard then walks.
        /// </summary>
        private void GameGacha_Init()
        {
            var common = CommonContext.Instance;
            var user = CHUContext.Instance.User;
            var chuContext = common.CHUGachaContext;

            packet_ = new PacketGetGacha(chuContext, false);
        }

        private void GameGacha_Proc()
        {
            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                mode_.set(State.GameGachaCard);
                break;

            case PacketBase.State.Error:
                createError(TextID.ErrorNetCHUServer);
                mode_.set(State.Error);
                break;
            }
        }

        /// <summary>
        /// Walks the gacha list one entry per request across frames. It holds the list enumerator
        /// as an IEnumerator, so the boxed enumerator keeps its position even if the struct is
        /// copied. The list must not change during the walk; NormalizeData prunes it only after the
        /// walk ends.
        /// </summary>
        struct GetGameGachaCard
        {
            private IEnumerator<CHUGameGacha> enumerator_;

            public GetGameGachaCard(List<CHUGameGacha> gachaList)
            {
                enumerator_ = gachaList.GetEnumerator();
            }

            public CHUGameGacha Current
            {
                get { return enumerator_.Current; }
            }

            public bool moveNext()
            {
                return enumerator_.MoveNext();
            }
        }
        /// <summary>
        /// Current position in the gacha walk. Calls go through the field itself, so moveNext
        /// advances the stored enumerator.
        /// </summary>
        private GetGameGachaCard getGameGachaCard_;

        /// <summary>
        /// An empty list skips straight to UserData; otherwise the first gacha's cards are
        /// requested.
        /// </summary>
        private void GameGachaCard_Init()
        {
            var common = CommonContext.Instance;
            var chuContext = common.CHUGachaContext;

            getGameGachaCard_ = new GetGameGachaCard(chuContext.GachaList);
            if (!getGameGachaCard_.moveNext()) {
                mode_.set(State.UserData);
                return;
            }

            packet_ = new PacketGetGameGachaCard(getGameGachaCard_.Current, getGameGachaCard_.Current.ID, false);
        }

        /// <summary>
        /// Requests run one gacha at a time, in sequence. With three gachas, three Done results are
        /// seen, and the third moves on to UserData.
        /// </summary>
        private void GameGachaCard_Proc()
        {
            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                if (getGameGachaCard_.moveNext()) {
                    packet_ = new PacketGetGameGachaCard(getGameGachaCard_.Current, getGameGachaCard_.Current.ID, false);
                } else {
                    mode_.set(State.UserData);
                }
                break;

            case PacketBase.State.Error:
                createError(TextID.ErrorNetCHUServer);
                mode_.set(State.Error);
                break;
            }
        }

        private void UserData_Init()
        {
            var user = CHUContext.Instance.User;

            time_ = 0f;
            packet_ = new PacketGetUserData(user);
        }

        /// <summary>
        /// Uses the same 3-second loading delay as UserPreview. A missing user here is shown as
        /// missing player data and leads through AimeReturnCancel.
        /// </summary>
        private void UserData_Proc()
        {
            time_ += Time.deltaTime;
            if (3f <= time_) {
                CommonContext.Instance.ContextUI.Loading = true;
            }
            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                if ((packet_ as PacketGetUserData).IsExistUser)
                {
                    mode_.set(State.UserCharacter);
                }
                else
                {
                    createLoginError(CommonAimeDialog.Type.MultiLineError, TextID.ErrorPlayerData);
                }
                break;
            case PacketBase.State.Error:
                createError(TextID.ErrorNetCHUServer);
                mode_.set(State.Error);
                break;
            }
        }

        /// <summary>
        /// Characters, then printed cards, items, gacha state and card print errors are fetched in
        /// turn. Each Done moves to the next, and any Error parks in Error behind a server-error
        /// dialog.
        /// </summary>
        private void UserCharacter_Init()
        {
            var user = CHUContext.Instance.User;

            packet_ = new PacketGetUserCharacter(user);
        }

        private void UserCharacter_Proc()
        {
            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                mode_.set(State.UserPrintedCard);
                break;

            case PacketBase.State.Error:
                createError(TextID.ErrorNetCHUServer);
                mode_.set(State.Error);
                break;
            }
        }

        private void UserPrintedCard_Init()
        {
            var user = CHUContext.Instance.User;

            packet_ = new PacketGetUserPrintedCard(user);
        }

        private void UserPrintedCard_Proc()
        {
            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                mode_.set(State.UserItem);
                break;

            case PacketBase.State.Error:
                createError(TextID.ErrorNetCHUServer);
                mode_.set(State.Error);
                break;
            }
        }

        /// <summary>
        /// Only ticket and present items are requested.
        /// </summary>
        private void UserItem_Init()
        {
            var user = CHUContext.Instance.User;

            var kindList = new PacketDefine.ITEMKIND[] {
                PacketDefine.ITEMKIND.TICKET,
                PacketDefine.ITEMKIND.PRESENT
            };

            packet_ = new PacketGetUserItem(user, kindList);
        }

        private void UserItem_Proc()
        {
            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                mode_.set(State.UserGacha);
                break;

            case PacketBase.State.Error:
                createError(TextID.ErrorNetCHUServer);
                mode_.set(State.Error);
                break;
            }
        }

        private void UserGacha_Init()
        {
            var user = CHUContext.Instance.User;

            packet_ = new PacketGetUserGacha(user, false);
        }

        private void UserGacha_Proc()
        {
            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                mode_.set(State.UserCardPrintError);
                break;

            case PacketBase.State.Error:
                createError(TextID.ErrorNetCHUServer);
                mode_.set(State.Error);
                break;
            }
        }

        /// <summary>
        /// This request takes no user argument.
        /// </summary>
        private void UserCardPrintError_Init()
        {
            packet_ = new PacketGetUserCardPrintError();
        }

        private void UserCardPrintError_Proc()
        {
            switch (packet_.proc())
            {
            case PacketBase.State.Done:
                mode_.set(State.NormalizeData);
                break;

            case PacketBase.State.Error:
                createError(TextID.ErrorNetCHUServer);
                mode_.set(State.Error);
                break;
            }
        }

        /// <summary>
        /// Prunes gachas that cannot be shown. Example: a gacha whose cards are A and B is removed
        /// when the data manager has no entry for B, and so is any gacha with no cards.
        /// </summary>
        private void NormalizeData_Init()
        {
            var dataMgr = CommonContext.Instance.CHUDataManager;
            var chuGachaContext = CommonContext.Instance.CHUGachaContext;

            // カードがひとつでもない or 存在しないカードデータがある ガチャを除去
            chuGachaContext.GachaList.RemoveAll(
                (CHUGameGacha gacha) => {
                    return (
                        !gacha.HasCards ||
                        gacha.Cards.Any(
                            (CHUGameGachaCard card) => dataMgr.getCard(card.CardId) == null
                        )
                    );
                }
            );

            mode_.set(State.End);
        }

        /// <summary>
        /// Leaves for the next scene once no dialog is open. If a dialog is open, this asks it to
        /// close, and End_Proc calls this method again after destroying it, so the scene change
        /// happens on that second pass.
        /// </summary>
        private void End_Init()
        {
            var common = CommonContext.Instance;
            common.ContextUI.Loading = false;

            if (null == aimeDialog_) {
                var timer = CHUContext.Instance.UIHeader.Timer;
                timer.OnTimeOut = null;
                timer.State = 0;

                // Paid credit is cleared before the scene changes.
                common.AMManager.Credit.clearPayed();

                var chu = CHUContext.Instance;
                if (chu.User.IsLogined) {
                    Common.Aime.sendLogEnter(chu.User.AimeID);
                }

                // A pending recovery print sends the user to the recovery scene instead of home.
                if (CHUContext.Instance.User.ExistsRecoveryPrint()) {
                    common.loadScene(Scene.CHURecovery);
                } else {
                    common.loadScene(Scene.CHUHome);
                }
            } else {
                aimeDialog_.end(false);
            }
        }

        /// <summary>
        /// Waits for the closing dialog, then repeats End_Init with the field cleared.
        /// </summary>
        private void End_Proc()
        {
            if (null == aimeDialog_) {
                return;
            }
            if (aimeDialog_.IsEnd) {
                aimeDialog_.destroy();
                aimeDialog_ = null;

                End_Init();
            }
        }

        /// <summary>
        /// Shared exit for the cancel, timeout and error dialogs. With no valid reader it leaves at
        /// once; otherwise it starts the cancel and waits for it in Proc.
        /// </summary>
        private void AimeReturnCancel_Init()
        {
            var common = CommonContext.Instance;
            var aime = common.Aime;
            if (!aime.IsValid) {
                if (CHUContext.Instance.User.IsLogined) {
                    mode_.set(State.ErrorLogout);
                } else {
                    mode_.set(State.Return);
                }
            } else {
                aime.startCancel();
            }
        }

        /// <summary>
        /// Once cancelling stops, this frees the reader and chooses between logout and a plain
        /// Return by login state.
        /// </summary>
        private void AimeReturnCancel_Proc()
        {
            var aime = CommonContext.Instance.Aime;
            if (!aime.IsCancelling) {
                destroyAime();
                if (CHUContext.Instance.User.IsLogined) {
                    mode_.set(State.ErrorLogout);
                } else {
                    mode_.set(State.Return);
                }
            }
        }

        /// <summary>
        /// Uses the same two-pass pattern as End_Init. With no dialog it clears the header timer
        /// and loads the advertise scene; otherwise it first closes the open dialog with end(true)
        /// and lets Return_Proc call back.
        /// </summary>
        private void Return_Init()
        {
            if (null == aimeDialog_) {
                var timer = CHUContext.Instance.UIHeader.Timer;
                timer.OnTimeOut = null;
                timer.State = 0;

                var common = CommonContext.Instance;
                common.loadScene(Scene.Advertise);
            } else {
                aimeDialog_.end(true);
            }
        }

        private void Return_Proc()
        {
            if (null == aimeDialog_) {
                return;
            }
            if (aimeDialog_.IsEnd) {
                aimeDialog_.destroy();
                aimeDialog_ = null;

                Return_Init();
            }
        }
    }
}
