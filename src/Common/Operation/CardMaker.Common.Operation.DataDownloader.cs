using System;

using CardMaker.Common;

namespace CardMaker.Common.Operation
{
/// <summary>
/// Keeps one server's liveness: start sends a check, every finished packet to the server reports
/// online or offline, and once started the check is sent again as OnlineCheckInterval spaces it
/// (soon while offline, every 30 minutes while online).
/// </summary>
public abstract class DataDownloader
{
    bool isStarted_;
    bool isOnline_;
    PacketBase packet_;
    OnlineCheckInterval interval_ = new OnlineCheckInterval();

    public bool IsBusy { get { return (null != packet_); } }
    public bool IsOnline { get { return isOnline_; } }

    /// <summary>
    /// A check already under way is not restarted.
    /// </summary>
    public void start(bool isTest)
    {
        isStarted_ = true;
        if (IsBusy)
        {
            return;
        }
        send(createPacket(isTest));
    }

    public virtual void reset()
    {
    }

    public void execute()
    {
        if (null != packet_)
        {
            PacketBase packet = packet_;
            switch (packet.proc())
            {
            case PacketBase.State.Done:
                packet_ = null;
                send(onDone(packet));
                break;
            case PacketBase.State.Error:
                packet_ = null;
                onError(packet);
                break;
            }
        }
        else if (isStarted_ && interval_.isNeedCheck())
        {
            start(false);
        }
    }

    public void notifyOnline()
    {
        isOnline_ = true;
        interval_.notifyOnline();
    }

    public void notifyOffline()
    {
        isOnline_ = false;
        interval_.notifyOffline();
    }

    /// <summary>
    /// A packet that could not even be built (no address yet) never reaches the finish callback,
    /// so it is reported offline here.
    /// </summary>
    void send(PacketBase packet)
    {
        if (null == packet)
        {
            return;
        }
        if (PacketBase.State.Error == packet.state)
        {
            onError(packet);
            notifyOffline();
            return;
        }
        packet_ = packet;
    }

    protected abstract PacketBase createPacket(bool isTest);

    /// <summary>
    /// Returns the next packet of the check, or null when it is complete.
    /// </summary>
    protected virtual PacketBase onDone(PacketBase packet)
    {
        return null;
    }

    protected virtual void onError(PacketBase packet)
    {
    }
}
}
