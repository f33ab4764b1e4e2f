/*
 * Coordinates the terminal's online operation once per frame through execute. A state machine
 * walks CheckAuth, GetGameSetting, UploadData and Idle, and after it the uploader, the four
 * downloaders, the maintenance timer and the closing manager are ticked. Server URIs and the game
 * setting flow from the common downloader into downloadData_ and from there into operationData_,
 * which the public getters read. Packet results reported through onPacketFinish set each
 * downloader's online state. The getters combine those states, the Aime database and the AMDaemon
 * flags into connection, reboot, login and coin decisions.
 */
using System;

using UnityEngine;

using Version = System.Version;

using CardMaker.Common;

namespace CardMaker.Common.Operation
{
public class OperationManager
{
    const string LANURI = "http://0.0.0.0";

    public enum State
    {
        CheckAuth,
        GetGameSetting,
        UploadData,
        Idle,
    };

    bool isAuthGood_;
    Mode<OperationManager, State> mode_;

    /// <summary>
    /// downloadData_ holds the latest downloaded setting, and operationData_ is what the getters
    /// serve. Server URIs reach both at once, but the game setting moves to operationData_ only in
    /// updateGamePeriod.
    /// </summary>
    OperationData downloadData_;
    OperationData operationData_;

    DataUploader dataUploader_;
    DataDownloaderCommon dataDownloaderCommon_;
    DataDownloaderMU3 dataDownloaderMU3_;
    DataDownloaderCHU dataDownloaderCHU_;
    DataDownloaderMAI dataDownloaderMAI_;

    MaintenanceTimer maintenanceTimer_;
    ClosingManager closingManager_;

    public OperationManager()
    {
        mode_ = new Mode<OperationManager, State>(this);

        downloadData_ = new OperationData();
        operationData_ = new OperationData();

        dataUploader_ = new DataUploader();
        dataDownloaderCommon_ = new DataDownloaderCommon();
        dataDownloaderMU3_ = new DataDownloaderMU3();
        dataDownloaderCHU_ = new DataDownloaderCHU();
        dataDownloaderMAI_ = new DataDownloaderMAI();

        maintenanceTimer_ = new MaintenanceTimer();
        closingManager_ = new ClosingManager();
    }

    public void initialize()
    {
        mode_.set(State.CheckAuth);
        maintenanceTimer_.initialize();
        closingManager_.initialize();
    }

    public void terminate()
    {
        maintenanceTimer_.terminate();
        closingManager_.terminate();
    }

    /// <summary>
    /// The state step runs before the workers, so a downloader started during the state step is
    /// ticked in the same frame.
    /// </summary>
    public void execute()
    {
        mode_.update();

        dataUploader_.execute();
        dataDownloaderCommon_.execute();
        dataDownloaderMU3_.execute();
        dataDownloaderCHU_.execute();
        dataDownloaderMAI_.execute();
        maintenanceTimer_.execute();
        closingManager_.execute();
    }

    /// <summary>
    /// Applies a pending downloaded game setting, and the watermark flag with it. Clearing the
    /// pending mark afterwards makes the copy happen once per download.
    /// </summary>
    public void updateGamePeriod()
    {
        if (this.downloadData_.isUpdate_)
        {
            this.operationData_.gameSetting_ = this.downloadData_.gameSetting_;

            // 透かし表示を切り替える
            PrintLib.WaterMark = this.operationData_.gameSetting_.watermark;

            this.downloadData_.isUpdate_ = false;
        }

    }

    public bool IsAuthGood { get => this.isAuthGood_; }
    public bool IsAliveAimeServer { get => AMDaemon.Aime.IsDBAlive; }
    public bool IsAliveCardMakerServer { get => this.dataDownloaderCommon_.IsOnline; }
    public bool WasDownloadSuccessOnce { get => this.dataDownloaderCommon_.WasDownloadSuccessOnce; }

    public bool IsAliveTitleAll
    {
        get => (this.IsAliveOngekiServer && this.IsAliveChunithmServer && this.IsAliveMaimaiServer);
    }

    public bool IsAliveTitleAny
    {
        get => (this.IsAliveOngekiServer || this.IsAliveChunithmServer || this.IsAliveMaimaiServer);
    }

    public bool IsAliveOngekiServer { get => this.dataDownloaderMU3_.IsOnline; }
    public bool IsAliveChunithmServer { get => this.dataDownloaderCHU_.IsOnline; }
    public bool IsAliveMaimaiServer { get => this.dataDownloaderMAI_.IsOnline; }

    /// <summary>
    /// Connect needs the Aime database and all three title servers. PoorConnect needs the Aime
    /// database and at least one title server. If the Aime database is down, the result is
    /// NotConnect even with every title server up.
    /// </summary>
    public CommonStatic.NetStatus NetStatus
    {
        get
        {
            CommonStatic.NetStatus netStatus;

            if (this.IsAliveAimeServer && this.IsAliveTitleAll)
            {
                netStatus = CommonStatic.NetStatus.Connect;
            }
            else if (this.IsAliveAimeServer && this.IsAliveTitleAny)
            {
                netStatus = CommonStatic.NetStatus.PoorConnect;
            }
            else
            {
                netStatus = CommonStatic.NetStatus.NotConnect;
            }

            return netStatus;
        }
    }

    public Version MU3CardMakerVersion { get => this.operationData_.gameSetting_.ongekiCmVersion; }
    public Version ChuniCardMakerVersion { get => this.operationData_.gameSetting_.chuniCmVersion; }
    public Version MaimaiCardMakerVersion { get => this.operationData_.gameSetting_.maimaiCmVersion; }

    /// <summary>
    /// OK and Error_DecodeResponse both count as online, and every other status marks the server
    /// offline. A server kind with no downloader is ignored.
    /// </summary>
    public void onPacketFinish(PacketBase.Status status, CommonStatic.Server serverKind)
    {
        DataDownloader downloader = this.getDownloader(serverKind);
        bool isOk;

        switch (status)
        {
        case PacketBase.Status.OK:
        case PacketBase.Status.Error_DecodeResponse:
            isOk = true;
            break;
        default:
            isOk = false;
            break;
        }

        if (downloader != null)
        {
            if (isOk)
            {
                downloader.notifyOnline();
            }
            else
            {
                downloader.notifyOffline();
            }

        }
    }

    /// <summary>
    /// Reads from operationData_, and CardMaker and any unlisted kind fall back to the common
    /// server URI. Before authentication and the first download, the title fields still hold their
    /// default values.
    /// </summary>
    public Uri getUri(CommonStatic.Server serverKind)
    {
        switch (serverKind)
        {
        case CommonStatic.Server.CardMaker:
        default:
            return this.operationData_.commonServerUri_;

        case CommonStatic.Server.Ongeki:
            return this.operationData_.ongekiServerUri_;

        case CommonStatic.Server.Chunithm:
            return this.operationData_.chunithmServerUri_;

        case CommonStatic.Server.Maimai:
            return this.operationData_.maimaiServerUri_;
        }
    }

    /// <summary>
    /// Does nothing until authentication has succeeded. It passes true to the downloader's start,
    /// while the game-setting flow passes false.
    /// </summary>
    public void startTest(CommonStatic.Server serverKind)
    {
        if (!this.isAuthGood_)
        {
            return;
        }

        DataDownloader downloader = this.getDownloader(serverKind);
        if (downloader != null)
        {
            downloader.start(true);
        }

    }

    /// <summary>
    /// isBusy and isAlive report false for a server kind with no downloader.
    /// </summary>
    public bool isBusy(CommonStatic.Server serverKind)
    {
        DataDownloader downloader = this.getDownloader(serverKind);

        if (downloader != null)
        {
            return downloader.IsBusy;
        }

        return false;
    }

    public bool isAlive(CommonStatic.Server serverKind)
    {
        DataDownloader downloader = this.getDownloader(serverKind);

        if (downloader != null)
        {
            return downloader.IsOnline;
        }

        return false;
    }

    public bool isUnderServerMaintenance()
    {
        if (this.maintenanceTimer_ == null)
        {
            return false;
        }
        return this.maintenanceTimer_.isUnderServerMaintenance();
    }

    public int getServerMaintenanceSec()
    {
        if (this.maintenanceTimer_ == null)
        {
            return 86400;
        }
        return this.maintenanceTimer_.getServerMaintenanceSec();
    }

    public int getAutoRebootSec()
    {
        if (this.maintenanceTimer_ == null)
        {
            return 86400;
        }
        return this.maintenanceTimer_.getAutoRebootSec();
    }

    public bool isAutoRebootNeeded()
    {
        if (this.maintenanceTimer_ == null)
        {
            return false;
        }
        return this.maintenanceTimer_.isAutoRebootNeeded();
    }

    public bool isMaintenanceShowRemainingMinutes()
    {
        if (this.maintenanceTimer_ == null)
        {
            return false;
        }
        return this.maintenanceTimer_.isShowRemainingMinutes();
    }

    public bool isMaintenanceClosed()
    {
        if (this.maintenanceTimer_ == null)
        {
            return false;
        }
        return this.maintenanceTimer_.isClosed();
    }

    public int getMaintenanceRemainingMinutes()
    {
        if (this.maintenanceTimer_ == null)
        {
            return 0;
        }
        return this.maintenanceTimer_.getRemainingMinutes();
    }

    /// <summary>
    /// True when the maintenance timer asks for an automatic reboot, or when AMDaemon reports that
    /// network delivery or LAN install needs an exit.
    /// </summary>
    public bool isRebootNeeded()
    {
        if (this.isAutoRebootNeeded() ||
            AMDaemon.NetDelivery.IsExitNeeded ||
            AMDaemon.LanInstall.IsExitNeeded)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Login is refused exactly when isRebootNeeded is true.
    /// </summary>
    public bool isLoginDisable()
    {
        if (this.isRebootNeeded())
        {
            return true;
        }
        return false;
    }

    public int getClosingRemainingMinutes()
    {
        return this.closingManager_.getRemainingMinutes();
    }

    public bool isShowClosingRemainingMinutes()
    {
        return this.closingManager_.isShowRemainingMinutes();
    }

    public bool isClosed()
    {
        return this.closingManager_.isClosed();
    }

    public bool isReporting()
    {
        return AMDaemon.Allnet.Accounting.IsAvailable && AMDaemon.Allnet.Accounting.IsReporting;
    }

    /// <summary>
    /// Coins are accepted only when both the maintenance timer and the closing manager allow them.
    /// A missing timer counts as allowing.
    /// </summary>
    public bool isCoinAcceptable()
    {
        return ((this.maintenanceTimer_ == null || this.maintenanceTimer_.isCoinAcceptable()) &&
            this.closingManager_.isCoinAcceptable());
    }

    /// <summary>
    /// Stays in this state, polled every frame, until AMDaemon is ready and Allnet authentication
    /// is good. The common server URI is then chosen in this order: an explicit ServerUri setting,
    /// the Allnet game server URI when UseAllnet is set, and otherwise LANURI.
    /// </summary>
    void CheckAuth_Proc()
    {
        if (AMDaemon.Core.IsReady && AMDaemon.Allnet.Auth.IsGood)
        {
            this.isAuthGood_ = true;

            if (!string.IsNullOrEmpty(CommonStatic.Settings.ServerUri))
            {
                this.downloadData_.commonServerUri_ = Uri.resolve(CommonStatic.Settings.ServerUri);
            }
            else if (CommonStatic.Settings.UseAllnet)
            {
                this.downloadData_.commonServerUri_ = Uri.resolve(AMDaemon.Allnet.Auth.GameServerUri);
            }
            else
            {
                this.downloadData_.commonServerUri_ = Uri.resolve(LANURI);
            }

            // operationData_ gets the same value at once, so getUri works for CardMaker before any
            // download.
            this.operationData_.commonServerUri_ = this.downloadData_.commonServerUri_;

            this.mode_.set(State.GetGameSetting);
        }
    }

    void GetGameSetting_Init()
    {
        this.dataDownloaderCommon_.start(false);
    }

    /// <summary>
    /// Stays here until the common downloader delivers its first setting. The title downloaders
    /// start only after that, once their server URIs have been copied in.
    /// </summary>
    void GetGameSetting_Proc()
    {
        if (this.checkUpdateDownloadData())
        {
            this.dataDownloaderMU3_.start(false);
            this.dataDownloaderCHU_.start(false);
            this.dataDownloaderMAI_.start(false);
            this.mode_.set(State.UploadData);
        }
    }

    /// <summary>
    /// If the uploader refuses to start because Allnet is off or a run is already active, the
    /// upload stage is skipped and the manager goes straight to Idle.
    /// </summary>
    void UploadData_Init()
    {
        if (!dataUploader_.start())
        {
            mode_.set(State.Idle);
        }
    }

    void UploadData_Proc()
    {
        if (dataUploader_.isFinished)
        {
            mode_.set(State.Idle);
        }
    }

    /// <summary>
    /// Keeps picking up later settings from the common downloader, so URIs and maintenance times
    /// stay current.
    /// </summary>
    void Idle_Proc()
    {
        this.checkUpdateDownloadData();
    }

    /// <summary>
    /// Returns true only when the common downloader flags a new setting. Title URIs go straight
    /// into operationData_ and the maintenance window is applied at once. The game setting waits in
    /// downloadData_ with isUpdate_ set until updateGamePeriod. The downloader is reset before its
    /// data is read.
    /// </summary>
    bool checkUpdateDownloadData()
    {
        bool isUpdate = false;
        if (this.dataDownloaderCommon_.OperationData.isUpdate_)
        {
            this.dataDownloaderCommon_.reset();

            this.downloadData_.ongekiServerUri_ = this.dataDownloaderCommon_.OperationData.ongekiServerUri_;
            this.downloadData_.chunithmServerUri_ = this.dataDownloaderCommon_.OperationData.chunithmServerUri_;
            this.downloadData_.maimaiServerUri_ = this.dataDownloaderCommon_.OperationData.maimaiServerUri_;
            this.downloadData_.gameSetting_ = this.dataDownloaderCommon_.OperationData.gameSetting_;
            this.downloadData_.isUpdate_ = true;

            this.operationData_.ongekiServerUri_ = this.dataDownloaderCommon_.OperationData.ongekiServerUri_;
            this.operationData_.chunithmServerUri_ = this.dataDownloaderCommon_.OperationData.chunithmServerUri_;
            this.operationData_.maimaiServerUri_ = this.dataDownloaderCommon_.OperationData.maimaiServerUri_;

            this.maintenanceTimer_.setMaintenanceTime(this.downloadData_.gameSetting_.rebootStartTime, this.downloadData_.gameSetting_.rebootEndTime);

            isUpdate = true;
        }

        return isUpdate;
    }

    /// <summary>
    /// Returns null for any server kind other than the four handled, and every caller checks for
    /// that.
    /// </summary>
    DataDownloader getDownloader(CommonStatic.Server serverKind)
    {
        DataDownloader downloader = null;

        switch (serverKind)
        {
        case CommonStatic.Server.CardMaker:
            downloader = this.dataDownloaderCommon_;
            break;
        case CommonStatic.Server.Ongeki:
            downloader = this.dataDownloaderMU3_;
            break;

        case CommonStatic.Server.Chunithm:
            downloader = this.dataDownloaderCHU_;
            break;

        case CommonStatic.Server.Maimai:
            downloader = this.dataDownloaderMAI_;
            break;
        }

        return downloader;
    }

}
}
