using System;

using CardMaker.Common;

namespace CardMaker.Common.Operation
{
/// <summary>
/// Keeps the Ongeki server marked online with its ping.
/// </summary>
public class DataDownloaderMU3 : DataDownloader
{
    protected override PacketBase createPacket(bool isTest)
    {
        return new CardMaker.MU3.PacketPing();
    }
}

/// <summary>
/// Keeps the Chunithm server marked online with its ping.
/// </summary>
public class DataDownloaderCHU : DataDownloader
{
    protected override PacketBase createPacket(bool isTest)
    {
        return new CardMaker.CHU.PacketPing();
    }
}

/// <summary>
/// Keeps the maimai server marked online with its ping.
/// </summary>
public class DataDownloaderMAI : DataDownloader
{
    protected override PacketBase createPacket(bool isTest)
    {
        return new CardMaker.MAI.PacketPing();
    }
}
}
