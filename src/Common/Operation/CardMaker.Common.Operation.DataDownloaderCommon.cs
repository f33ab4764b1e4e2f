using System;

using CardMaker.Common;

namespace CardMaker.Common.Operation
{
/// <summary>
/// Downloads from the card maker server the game setting, then the address of each title's server.
/// When both arrive OperationData holds them with isUpdate_ set, until reset.
/// </summary>
public class DataDownloaderCommon : DataDownloader
{
    OperationData operationData_;
    GameSetting gameSetting_;
    bool wasDownloadSuccessOnce_;

    public OperationData OperationData { get { return operationData_; } }
    public bool WasDownloadSuccessOnce { get { return wasDownloadSuccessOnce_; } }

    public override void reset()
    {
        operationData_.isUpdate_ = false;
    }

    protected override PacketBase createPacket(bool isTest)
    {
        return new PacketGetGameSetting();
    }

    protected override PacketBase onDone(PacketBase packet)
    {
        PacketGetGameSetting packetGameSetting = packet as PacketGetGameSetting;
        if (null != packetGameSetting)
        {
            gameSetting_ = packetGameSetting.gameSetting;
            return new PacketGetGameConnect();
        }

        TitleServersUri titleServersUri = (packet as PacketGetGameConnect).titleServersUri;
        operationData_.ongekiServerUri_ = Uri.resolve(titleServersUri.ongekiServerUri);
        operationData_.chunithmServerUri_ = Uri.resolve(titleServersUri.chunithmServerUri);
        operationData_.maimaiServerUri_ = Uri.resolve(titleServersUri.maimaiServerUri);
        operationData_.gameSetting_ = gameSetting_;
        operationData_.isUpdate_ = true;
        wasDownloadSuccessOnce_ = true;
        return null;
    }
}
}
