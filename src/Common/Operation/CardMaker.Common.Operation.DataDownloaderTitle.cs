using System;

using CardMaker.Common;

namespace CardMaker.Common.Operation
{
/// <summary>
/// Keeps the MU3 server marked online with its ping.
/// </summary>
public class DataDownloaderMU3 : DataDownloader
{
    protected override PacketBase createPacket(bool isTest)
    {
        return new CardMaker.MU3.PacketPing();
    }
}

/// <summary>
/// Keeps the CHU server marked online with its ping.
/// </summary>
public class DataDownloaderCHU : DataDownloader
{
    protected override PacketBase createPacket(bool isTest)
    {
        return new CardMaker.CHU.PacketPing();
    }
}

/// <summary>
/// Keeps the MAI server marked online with its ping.
/// </summary>
public class DataDownloaderMAI : DataDownloader
{
    protected override PacketBase createPacket(bool isTest)
    {
        return new CardMaker.MAI.PacketPing();
    }
}
}
