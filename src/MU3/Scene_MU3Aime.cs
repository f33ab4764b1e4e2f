/*
 * Runs the card-reader login screen as a state machine that advances once per frame. It waits for
 * an Aime card scan and turns a valid scan into a user ID. It then downloads user data, asks for
 * profile confirmation, logs in, and fetches cards, characters, gacha, items and gacha card lists
 * one network packet at a time before loading the home scene. States are handled by methods named
 * State_Init, State_Proc and State_Term, and the fields packet_, dialog_ and time_ are shared
 * between those states. Most failures end in a dialog whose button leads to a reader cancel, a
 * logout if the user is logged in, and the advertise scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CardMaker.Common;
using CardMaker.MU3.DB;
using CardMaker.MU3.DataStudio;

using DialogType = CardMaker.MU3.MU3Dialog.Type;
using Sound = CardMaker.Common.Sound;
using Version = CardMaker.Common.Version;

namespace CardMaker.MU3 {
    public class Scene_MU3Aime : MonoBehaviour {
        public const float AimeErrorWaitTime = 0.25f;
        /// <summary>
        /// Seconds that UserData_Proc lets pass before it turns on the shared loading indicator, so
        /// a quick reply never flashes it.
        /// </summary>
        public const float LoadingWaitTime = 3.0f;

        /// <summary>
        /// The normal path runs AimeStart, AimeScan, AimeEnd, AimeCancelling, UserData, Profile,
        /// Login, then the download states from UserCard to GachaCard, then End. The states after
        /// End are the cancel and error exits.
        /// </summary>
        enum State {
            AimeInit,
            AimeStart,
            AimeScan,
            AimeWarn,
            AimeError,
            AimeEnd,
            AimeCancelling,

            UserData,
            Profile,
            ErrorLogout,
            Login,
            UserCard,
            UserCharacter,
            UserGacha,
            UserItem,
            UserGatchaTicket,
            UserBook,
            UserGachaSupply,
            Gacha,
            Comic,
            GachaCard,
            End,

            AimeReturnCancel,
            Return,
            ErrorDialog,
            Error,
        }

        [SerializeField]
        GameObject prefabProfile_;

        /// <summary>
        /// Created in Start with this instance as its owner and advanced by Update. Every state
        /// change in this class goes through set on this object.
        /// </summary>
        Mode<Scene_MU3Aime, State> mode_;
        /// <summary>
        /// The one dialog this scene keeps open. Every creator destroys any existing dialog before
        /// making a new one, and End and Return wait for it to finish before they leave the scene.
        /// </summary>
        MU3Dialog dialog_;
        /// <summary>
        /// The request of the current network state. Each _Init replaces it and the matching _Proc
        /// polls proc until it reports Done or Error.
        /// </summary>
        Packet packet_;
        /// <summary>
        /// Elapsed seconds, reset in UserData_Init and Login_Init. Only UserData_Proc compares it
        /// with LoadingWaitTime.
        /// </summary>
        float time_;

        /// <summary>
        /// Walks the gacha list so GachaCard can send one card request per gacha, across several
        /// frames.
        /// </summary>
        private struct GetGachaCard {
            private IEnumerator<MU3Gacha> enumerator_;

            public GetGachaCard(List<MU3Gacha> gachaList) {
                this.enumerator_ = gachaList.GetEnumerator();
            }

            public MU3Gacha Current {
                get {
                    return this.enumerator_.Current;
                }
            }

            /// <summary>
            /// Must return true before Current is read. It returns false at once for an empty list.
            /// </summary>
            public bool moveNext() {
                return this.enumerator_.MoveNext();
            }
        }

        /// <summary>
        /// Stored in a non-readonly field so moveNext advances the stored copy rather than a
        /// temporary one.
        /// </summary>
        GetGachaCard getGachaCard_;

        /// <summary>
        /// Clears any earlier user data and warning, starts the scene music and resets the interval
        /// timer before choosing the first state.
        /// </summary>
        void Start() {
            var context = CommonContext.Instance;
            var mu3Context = MU3Context.Instance;

            context.ContextUI.destroyCommonWarning(CommonStatic.CanvasLayer.Warning);

            context.playBGM(Sound.SoundManager.Project.MU3, 233);
            mu3Context.UIHeader.DispGameOver = false;
            mu3Context.User.Data.clear();

            this.mode_ = new Mode<Scene_MU3Aime, State>(this);

            context.IntervalTimer.Initialize();

            var aime = context.Aime;
            // If the reader already holds a finished, confirm or error result from before,
            // AimeInit takes over that result instead of starting a new scan.
            if (aime.IsEnd || aime.IsComfirm || aime.IsError) {
                this.mode_.set(State.AimeInit);
            } else {
                this.mode_.set(State.AimeStart);
            }
        }

        void Update() {
            this.mode_.update();
        }

        /// <summary>
        /// Cancels the reader and pauses the header timer even when the scene is torn down in the
        /// middle of a scan.
        /// </summary>
        void OnDestroy() {
            this.destroyAime();
        }

        /// <summary>
        /// Used by network and login error dialogs. It drops the dialog reference and goes through
        /// AimeReturnCancel, which logs out a logged-in user before returning.
        /// </summary>
        void onClickError(MU3Dialog dialog, int selected) {
            this.dialog_ = null;
            this.mode_.set(State.AimeReturnCancel);
        }

        /// <summary>
        /// Leaves the state unchanged, so each caller sets State.Error right after it.
        /// </summary>
        void createError(TextID text) {
            var context = CommonContext.Instance;
            context.ContextUI.Loading = false;
            if (null != this.dialog_) {
                this.dialog_.destroy();
            }
            this.dialog_ = MU3Context.Instance.createDialog(CommonStatic.CanvasLayer.Dialog);
            this.dialog_.initialize(text, 1, this.onClickError, TimerIDEnum.getValue(TimerID.Error), 3);
        }

        void onClickAimeError(MU3Dialog dialog, int selected) {
            this.mode_.set(State.Return);
        }

        void onClickAimeFatalError(MU3Dialog dialog, int selected) {
            this.mode_.set(State.Return);
        }

        /// <summary>
        /// Moves to ErrorDialog before building the dialog so the scan states stop polling the
        /// reader. Both the fatal and non-fatal click handlers move to Return.
        /// </summary>
        void createAimeError(DialogType type, TextID textId, bool fatal) {
            this.mode_.set(State.ErrorDialog);

            var context = CommonContext.Instance;
            context.ContextUI.Loading = false;
            if (null != this.dialog_) {
                this.dialog_.destroy();
            }
            this.dialog_ = MU3Context.Instance.createDialog(CommonStatic.CanvasLayer.Dialog);
            int buttonType = TimerIDEnum.getValue(TimerID.Error);
            if (fatal) {
                this.dialog_.initialize(type, textId, 1, this.onClickAimeFatalError, buttonType, 2);
            } else {
                this.dialog_.initialize(type, textId, 1, this.onClickAimeError, buttonType, 2);
            }
            context.SoundManager.play(Sound.SoundManager.Project.MU3, 244, 1.0f, false, Sound.Priority.SE);
        }

        /// <summary>
        /// Like createAimeError but plays no sound, and its button leads to AimeReturnCancel, so a
        /// logged-in session is logged out first.
        /// </summary>
        void createLoginError(DialogType type, TextID textId) {
            this.mode_.set(State.ErrorDialog);

            var context = CommonContext.Instance;
            context.ContextUI.Loading = false;
            if (null != this.dialog_) {
                this.dialog_.destroy();
            }
            this.dialog_ = MU3Context.Instance.createDialog(CommonStatic.CanvasLayer.Dialog);
            this.dialog_.initialize(type, textId, 1, this.onClickError, TimerIDEnum.getValue(TimerID.Error), 2);
        }

        void onClickAimeScan(MU3Dialog dialog, int selected) {
            this.mode_.set(State.AimeReturnCancel);
        }

        /// <summary>
        /// Called once a user ID is taken and again from OnDestroy. MU3Context.Exists is checked
        /// because that context may be gone during teardown.
        /// </summary>
        void destroyAime() {
            CommonContext.Instance.Aime.startCancel();
            if (MU3Context.Exists) {
                var uiHeader = MU3Context.Instance.UIHeader;
                uiHeader.Timer.Pause = true;
            }
        }

        /// <summary>
        /// Clears the callback so the timeout cancels the scan only once.
        /// </summary>
        void onTimeOutAimeScan(CommonTimer timer) {
            timer.OnTimeOut = null;
            this.mode_.set(State.AimeReturnCancel);
        }

        /// <summary>
        /// Resets the user ID and header, restarts the scan timer, then routes to the same states
        /// AimeScan_Proc would choose for the reader's current flags.
        /// </summary>
        void AimeInit_Init() {
            var mu3Context = MU3Context.Instance;
            var uiHeader = mu3Context.UIHeader;
            mu3Context.User.UserID = 0;
            uiHeader.ShowUserData = false;
            uiHeader.ShowLogo = false;

            var context = CommonContext.Instance;
            var aime = context.Aime;
            // The timer starts here, but AimeScan_Init is what unpauses it.
            uiHeader.Timer.start(TimerIDEnum.getValue(TimerID.Aime), this.onTimeOutAimeScan, true, false, false);
            if (aime.IsEnd) {
                this.mode_.set(State.AimeEnd);
            } else if (aime.IsComfirm) {
                this.mode_.set(State.AimeWarn);
            } else if (aime.IsError) {
                this.mode_.set(State.AimeError);
            }
        }

        /// <summary>
        /// Same reset as AimeInit_Init, but it also plays the prompt sound, blinks the scan LED and
        /// starts a fresh reader scan.
        /// </summary>
        void AimeStart_Init() {
            var mu3Context = MU3Context.Instance;
            var uiHeader = mu3Context.UIHeader;
            mu3Context.User.UserID = 0;
            uiHeader.ShowUserData = false;
            uiHeader.ShowLogo = false;

            var context = CommonContext.Instance;
            var aime = context.Aime;
            context.SoundManager.play(Sound.SoundManager.Project.MU3, 252, 1.0f, false, Sound.Priority.SE);
            aime.BlinkScanLED = true;
            aime.startScan();
            uiHeader.Timer.start(TimerIDEnum.getValue(TimerID.Aime), this.onTimeOutAimeScan, true, false, false);
        }

        /// <summary>
        /// Waits until the reader reports that scanning has begun, then shows the scan dialog.
        /// </summary>
        void AimeStart_Proc() {
            var context = CommonContext.Instance;
            var aime = context.Aime;
            if (aime.IsScan) {
                this.mode_.set(State.AimeScan);
            }
        }

        /// <summary>
        /// Reuses a dialog left open from an earlier pass, or creates one. Its button cancels the
        /// scan through onClickAimeScan.
        /// </summary>
        void AimeScan_Init() {
            var mu3Context = MU3Context.Instance;
            var uiHeader = mu3Context.UIHeader;
            uiHeader.Timer.Pause = false;

            var context = CommonContext.Instance;
            context.ContextUI.Loading = false;
            if (null == this.dialog_) {
                this.dialog_ = MU3Context.Instance.createDialog(CommonStatic.CanvasLayer.Dialog);
            }
            this.dialog_.initialize(DialogType.Aime, 0, this.onClickAimeScan, 0, 2);
        }

        /// <summary>
        /// Polled each frame. A finished read goes to AimeEnd, a confirm flag to AimeWarn and a
        /// reader error to AimeError.
        /// </summary>
        void AimeScan_Proc() {
            var context = CommonContext.Instance;
            var aime = context.Aime;
            if (aime.IsEnd) {
                this.mode_.set(State.AimeEnd);
            } else if (aime.IsComfirm) {
                this.mode_.set(State.AimeWarn);
            } else if (aime.IsError) {
                this.mode_.set(State.AimeError);
            }
        }

        /// <summary>
        /// Pauses the timer and clears the dialog callbacks so a late cancel press cannot change
        /// the state after the scan has ended.
        /// </summary>
        void AimeScan_Term() {
            MU3Context.Instance.UIHeader.Timer.Pause = true;
            if (null != this.dialog_) {
                this.dialog_.clearDelegate();
            }
        }

        /// <summary>
        /// Lights the error LED and shows a one-line reader warning. Clicking it leads to Return.
        /// </summary>
        void AimeWarn_Init() {
            var context = CommonContext.Instance;
            var aime = context.Aime;
            aime.pushErrorLED();
            this.createAimeError(DialogType.OneLineError, TextID.ErrorAime, false);
        }

        /// <summary>
        /// Chooses the dialog from the reader's error category. None means no real error, so the
        /// scan simply restarts.
        /// </summary>
        void AimeError_Init() {
            var context = CommonContext.Instance;
            var aime = context.Aime;
            switch (aime.AimeErrorInfo.Category) {
            case AMDaemon.AimeErrorCategory.None: {
                    this.mode_.set(State.AimeStart);
                }
                break;
            case AMDaemon.AimeErrorCategory.Reader: {
                    aime.pushErrorLED();
                    this.createAimeError(DialogType.MultiLineError, TextID.ErrorAimeRead, false);
                }
                break;
            // A database access failure is the only case flagged as fatal.
            case AMDaemon.AimeErrorCategory.DBAccess: {
                    aime.pushErrorLED();
                    this.createAimeError(DialogType.MultiLineError, TextID.ErrorAimeDBAccess, true);
                }
                break;
            default: {
                    aime.pushErrorLED();
                    this.createAimeError(DialogType.MultiLineError, TextID.ErrorAimeRead, false);
                }
                break;
            }
        }

        /// <summary>
        /// Closes the scan dialog and asks the reader to cancel, so it stops before the result is
        /// read in AimeCancelling.
        /// </summary>
        void AimeEnd_Init() {
            if (null != this.dialog_ && !this.dialog_.IsEnd) {
                this.dialog_.end();
            }

            var context = CommonContext.Instance;
            var aime = context.Aime;
            aime.startCancel();
        }

        /// <summary>
        /// Waits for the dialog to finish closing and destroys it. Only a frame later, with dialog_
        /// null, does it move on.
        /// </summary>
        void AimeEnd_Proc() {
            if (null != this.dialog_) {
                if (this.dialog_.IsEnd) {
                    this.dialog_.destroy();
                    this.dialog_ = null;
                }
                else {
                    return;
                }
            } else {
                this.mode_.set(State.AimeCancelling);
            }
        }

        /// <summary>
        /// If the reader is no longer valid, the result cannot be read, so this leaves at once,
        /// through logout if the user was logged in.
        /// </summary>
        void AimeCancelling_Init() {
            var context = CommonContext.Instance;
            var aime = context.Aime;

            if (!aime.IsValid) {
                if (MU3Context.Instance.User.IsLogined) {
                    this.mode_.set(State.ErrorLogout);
                } else {
                    this.mode_.set(State.Return);
                }
            }
        }

        /// <summary>
        /// Waits for the cancel that AimeEnd_Init started to finish before reading the result.
        /// </summary>
        void AimeCancelling_Proc() {
            var context = CommonContext.Instance;
            var aime = context.Aime;
            if (aime.IsCancelling) {
                return;
            }
            this.endAime();
        }

        /// <summary>
        /// Works out where a finished scan leads. Only a result with a valid Aime ID becomes the
        /// user ID and starts the data download.
        /// </summary>
        void endAime() {
            var context = CommonContext.Instance;
            context.ContextUI.Loading = false;
            var aime = context.Aime;
            // A result with an invalid ID is treated as a warning. With no result, the reader's
            // confirm and error flags decide, and otherwise the scan restarts.
            if (null != aime.AimeResult) {
                if (aime.AimeResult.AimeId.IsValid) {
                    var user = MU3Context.Instance.User;
                    user.UserID = aime.AimeResult.AimeId.Value;
                    this.destroyAime();
                    this.mode_.set(State.UserData);
                } else {
                    this.mode_.set(State.AimeWarn);
                }
            } else if (aime.IsComfirm) {
                this.mode_.set(State.AimeWarn);
            } else if (aime.IsError) {
                this.mode_.set(State.AimeError);
            } else {
                this.mode_.set(State.AimeStart);
            }
        }

        /// <summary>
        /// Starts the user data request and the timer that delays the loading indicator.
        /// </summary>
        void UserData_Init() {
            var user = MU3Context.Instance.User;
            this.time_ = 0.0f;
            this.packet_ = new PacketGetUserData(user);
        }

        void UserData_Proc() {
            this.time_ += Time.deltaTime;
            // For example, at 60 frames per second the indicator appears after about 180 frames
            // without a reply.
            if (LoadingWaitTime <= this.time_) {
                CommonContext.Instance.ContextUI.Loading = true;
            }
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    var realPacket = this.packet_ as PacketGetUserData;
                    if (realPacket.IsExistUser) {
                        // カードメーカーバージョン
                        var currentVersion = CommonContext.Instance.MU3DataManager.DataConfig.CardMakerVersion;
                        var cardVersion = MU3Context.Instance.User.CardMakerVersion;
                        // A card saved by another card maker version is rejected with a login
                        // error rather than loaded.
                        if (!Version.equals(currentVersion, cardVersion)) {
                            TextID textId;
                            // ErrorVersion0 means the card's version is higher than the running
                            // one, and ErrorVersion1 means it is lower.
                            if (currentVersion < cardVersion) {
                                textId = TextID.ErrorVersion0;
                            } else {
                                textId = TextID.ErrorVersion1;
                            }
                            this.createLoginError(DialogType.MultiLineError, textId);
                        } else {
                            this.mode_.set(State.Profile);
                        }
                    } else {
                        // The server had no user for this ID.
                        this.createLoginError(DialogType.MultiLineError, TextID.ErrorPlayerData);
                    }
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        /// <summary>
        /// Hides the loading indicator whichever way UserData ends.
        /// </summary>
        void UserData_Term() {
            CommonContext.Instance.ContextUI.Loading = false;
        }

        /// <summary>
        /// The profile object calls this. Only a result of 1 continues to login, and any other
        /// value returns to the advertise scene.
        /// </summary>
        void onFinishProfile(int result) {
            if (result == 1) {
                this.mode_.set(State.Login);
            } else {
                this.mode_.set(State.Return);
            }
        }

        /// <summary>
        /// Plays the success sound and LED, then stores the access code. AimeResult is non-null
        /// here because UserData is reached only from endAime after it checks the result.
        /// </summary>
        void Profile_Init() {
            var context = CommonContext.Instance;
            var aime = context.Aime;
            context.SoundManager.play(Sound.SoundManager.Project.MU3, 243, 1.0f, false, Sound.Priority.SE);
            aime.pushSuccessLED();

            var user = MU3Context.Instance.User;
            user.AccessCode = aime.AimeResult.AccessCode.ToString();

            var profile = GameObject.Instantiate(this.prefabProfile_).GetComponent<MU3Profile>();
            profile.onFinish_ = this.onFinishProfile;
        }

        /// <summary>
        /// Sends the printer login request for the user chosen in the profile step.
        /// </summary>
        void Login_Init() {
            var user = MU3Context.Instance.User;
            this.packet_ = new PacketPrinterLogin(user);
            this.time_ = 0.0f;
        }

        void Login_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    var realPacket = this.packet_ as PacketPrinterLogin;
                    // Code 1 marks the user as logged in and starts the downloads. 100, 101 and
                    // 200 each show their own login error, and any other code counts as a server
                    // error.
                    switch (realPacket.Result) {
                    case 1: {
                            var mu3Context = MU3Context.Instance;
                            var user = mu3Context.User;
                            user.LoginStatus = MU3Static.LoginStatus.Success;
                            user.updatePlayDate();
                            this.mode_.set(State.UserCard);
                        }
                        break;

                    case 100: {
                            this.createLoginError(DialogType.MultiLineError, TextID.ErrorLogin);
                        }
                        break;

                    case 101: {
                            this.createLoginError(DialogType.MultiLineError, TextID.ErrorPlayerData);
                        }
                        break;

                    case 200: {
                            this.createLoginError(DialogType.MultiLineError, TextID.ErrorBan);
                        }
                        break;

                    // Covers any result code not listed above.
                    default: {
                            this.createError(TextID.ErrorNetMU3Server);
                            this.mode_.set(State.Error);
                        }
                        break;
                    }
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        /// <summary>
        /// Reached from cancel and error paths while the user is logged in, so the server session
        /// is closed before leaving.
        /// </summary>
        void ErrorLogout_Init() {
            var user = MU3Context.Instance.User;
            this.packet_ = new PacketPrinterLogout(user);
        }

        /// <summary>
        /// Both a reply and a network failure set the status to None and go to Return, so a failed
        /// logout still leaves the scene.
        /// </summary>
        void ErrorLogout_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    MU3Context.Instance.User.LoginStatus = MU3Static.LoginStatus.None;
                    var realPacket = this.packet_ as PacketPrinterLogout;
                    var result = realPacket.Result;
                    switch (result) {
                        default: {
                                this.mode_.set(State.Return);
                            } break;
                    }
                }
                break;

            case Packet.State.Error: {
                    MU3Context.Instance.User.LoginStatus = MU3Static.LoginStatus.None;
                    this.mode_.set(State.Return);
                }
                break;
            }
        }

        /// <summary>
        /// From here, each state sends one request and moves to the next state only on Done. Any
        /// Error shows the network dialog and stops in State.Error.
        /// </summary>
        void UserCard_Init() {
            var user = MU3Context.Instance.User;
            this.packet_ = new PacketGetUserCard(user);
        }

        void UserCard_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    this.mode_.set(State.UserCharacter);
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        void UserCharacter_Init() {
            var user = MU3Context.Instance.User;
            this.packet_ = new PacketGetUserCharacter(user);
        }

        void UserCharacter_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    this.mode_.set(State.UserGacha);
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        void UserGacha_Init() {
            var user = MU3Context.Instance.User;
            this.packet_ = new PacketGetUserGacha(user, false);
        }

        void UserGacha_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    this.mode_.set(State.UserGatchaTicket);
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        /// <summary>
        /// beginAddItems opens an item batch that spans this ticket request and the book request.
        /// UserBook_Proc closes it with endAddItems.
        /// </summary>
        void UserGatchaTicket_Init() {
            var user = MU3Context.Instance.User;
            user.beginAddItems();
            this.packet_ = new PacketGetUserItem(user, ItemType.GachaTicket);
        }

        void UserGatchaTicket_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    this.mode_.set(State.UserBook);
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        void UserBook_Init() {
            var user = MU3Context.Instance.User;
            this.packet_ = new PacketGetUserItem(user, ItemType.BookItem);
        }

        void UserBook_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    // Closes the item batch only once both item requests have succeeded.
                    MU3Context.Instance.User.endAddItems();
                    this.mode_.set(State.UserGachaSupply);
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        /// <summary>
        /// This request takes the whole MU3 context rather than only the user.
        /// </summary>
        void UserGachaSupply_Init() {
            var mu3Context = MU3Context.Instance;
            var user = mu3Context.User;
            this.packet_ = new PacketGetUserGachaSupply(mu3Context);
        }

        void UserGachaSupply_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    this.mode_.set(State.Gacha);
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        void UserGachaSupply_Term() {
        }

        void Gacha_Init() {
            var context = CommonContext.Instance;
            var mu3GachaContext = context.MU3GachaContext;
            // Fetches the gacha list and comic only when the stored update time has passed.
            if (mu3GachaContext.NextGachaUpdate <= NetPacketUtil.LocalNow) {
                this.packet_ = new PacketGetGacha(mu3GachaContext, false);
            } else {
                // Until then the cached gacha list is kept, and the flow goes straight to fetching
                // its cards, skipping Comic.
                this.mode_.set(State.GachaCard);
            }
        }

        void Gacha_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    this.mode_.set(State.Comic);
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        /// <summary>
        /// Loads the theater content after a fresh gacha list. The flow then goes to GachaCard.
        /// </summary>
        void Comic_Init() {
            var context = CommonContext.Instance;
            var mu3GachaContext = context.MU3GachaContext;
            this.packet_ = new PacketGetGameTheater(mu3GachaContext, false);
        }

        void Comic_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    this.mode_.set(State.GachaCard);
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        /// <summary>
        /// Starts one card request per gacha, in list order. For example, with three gachas, three
        /// requests run one after another.
        /// </summary>
        void GachaCard_Init() {
            var context = CommonContext.Instance;
            var gachaContext = context.MU3GachaContext;
            this.getGachaCard_ = new GetGachaCard(gachaContext.GachaList);
            // An empty list goes straight to End, and removeEmptyGacha is not called.
            if (!this.getGachaCard_.moveNext()) {
                this.mode_.set(State.End);
                return;
            }
            this.packet_ = new PacketGetGachaCard(
                this.getGachaCard_.Current, 
                this.getGachaCard_.Current.ID, 
                false);
        }

        /// <summary>
        /// Each Done either starts the request for the next gacha or, after the last one, moves to
        /// End.
        /// </summary>
        void GachaCard_Proc() {
            switch (this.packet_.proc()) {
            case Packet.State.Done: {
                    if (this.getGachaCard_.moveNext()) {
                        this.packet_ = new PacketGetGachaCard(
                            this.getGachaCard_.Current, 
                            this.getGachaCard_.Current.ID, 
                            false);
                    } else {
                        var context = CommonContext.Instance;
                        var gachaContext = context.MU3GachaContext;
                        // Runs only after every card list has loaded, so gachas left with no cards
                        // are dropped.
                        gachaContext.removeEmptyGacha();
                        this.mode_.set(State.End);
                    }
                }
                break;

            case Packet.State.Error: {
                    this.createError(TextID.ErrorNetMU3Server);
                    this.mode_.set(State.Error);
                }
                break;
            }
        }

        /// <summary>
        /// Any open dialog is closed first. End_Proc then calls this again with dialog_ null to do
        /// the real exit.
        /// </summary>
        void End_Init() {
            var context = CommonContext.Instance;
            context.ContextUI.Loading = false;
            // Stops the scan timer and starts the interval timer. It clears paid credit, logs the
            // entry for a logged-in user, refreshes the home date and time, then loads the home
            // scene.
            if (null == this.dialog_) {
                var uiHeader = MU3Context.Instance.UIHeader;
                var timer = uiHeader.Timer;
                timer.OnTimeOut = null;
                timer.State = 0;

                CommonContext.Instance.IntervalTimer.StartTimer();

                context.AMManager.Credit.clearPayed();
                var mu3Context = MU3Context.Instance;
                if (mu3Context.User.IsLogined) {
                    Aime.sendLogEnter(mu3Context.User.AimeID);
                }
                mu3Context.updateHomeDateTime();
                context.SoundManager.play(Sound.SoundManager.Project.MU3, 221, 1.0f, false, Sound.Priority.SE);
                context.loadScene(Scenes.Scene.MU3Home);
            } else {
                this.dialog_.end();
            }
        }

        /// <summary>
        /// Does nothing once the exit has run, since dialog_ is then null.
        /// </summary>
        void End_Proc() {
            if (null == this.dialog_) {
                return;
            }

            if (this.dialog_.IsEnd) {
                this.dialog_.destroy();
                this.dialog_ = null;
                // Runs End_Init a second time, now taking the exit branch.
                this.End_Init();
            }
        }

        /// <summary>
        /// A valid reader is told to cancel, and AimeReturnCancel_Proc waits for that cancel. An
        /// invalid reader skips the wait.
        /// </summary>
        void AimeReturnCancel_Init() {
            var context = CommonContext.Instance;
            var aime = context.Aime;
            if (!aime.IsValid) {
                if (MU3Context.Instance.User.IsLogined) {
                    this.mode_.set(State.ErrorLogout);
                } else {
                    this.mode_.set(State.Return);
                }
            } else {
                aime.startCancel();
            }
        }

        /// <summary>
        /// Once the cancel is done, the reader is released and the timer paused, then the user is
        /// logged out if needed before returning.
        /// </summary>
        void AimeReturnCancel_Proc() {
            var context = CommonContext.Instance;
            var aime = context.Aime;
            if (!aime.IsCancelling) {
                this.destroyAime();
                if (MU3Context.Instance.User.IsLogined) {
                    this.mode_.set(State.ErrorLogout);
                } else {
                    this.mode_.set(State.Return);
                }
            }
        }

        /// <summary>
        /// Mirrors End_Init, but it sends the player back to the advertise scene. Passing true to
        /// end is what differs from the End path.
        /// </summary>
        void Return_Init() {
            if (null == this.dialog_) {
                var uiHeader = MU3Context.Instance.UIHeader;
                var timer = uiHeader.Timer;
                timer.OnTimeOut = null;
                timer.State = 0;
                var context = CommonContext.Instance;
                context.loadScene(Scenes.Scene.Advertise);
            }
            else {
                this.dialog_.end(true);
            }
        }

        /// <summary>
        /// Waits for the dialog to close, then runs Return_Init again to load the scene.
        /// </summary>
        void Return_Proc() {
            if (null == this.dialog_) {
                return;
            }

            if (this.dialog_.IsEnd) {
                this.dialog_.destroy();
                this.dialog_ = null;
                this.Return_Init();
            }
        }
    }
}
