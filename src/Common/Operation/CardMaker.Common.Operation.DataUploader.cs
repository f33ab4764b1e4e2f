/*
 * Runs a one-shot upload as a state machine advanced by execute. start snapshots the daily
 * bookkeeping logs into a queue and moves to UploadMU3Setting, which sends the ROM and data
 * versions once. UploadBookkeep then sends each queued log in turn, returns to Idle and raises
 * isFinished. Only one packet is in flight at a time, and each is polled with proc until it
 * reports Done or Error.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Version = System.Version;

using CardMaker.Common;
using CardMaker.Common.AM;

namespace CardMaker.Common.Operation
{
public class DataUploader
{
    public enum State
    {
        Idle,
        UploadMU3Setting,
        UploadBookkeep,
    };

    Mode<DataUploader, State> _mode;
    Queue<DailyLog> _dailyLogQueue;

    bool _isFinished;

    PacketUpsertClientBookkeeping _packetUpsertClientBookkeeping;
    PacketBase _packetUpsertClientSetting;

    public DataUploader()
    {
        _mode = new Mode<DataUploader, State>(this);
    }

    public void execute()
    {
        _mode.update();
    }

    /// <summary>
    /// Refuses when Allnet is off or a run is still active, so a caller can try again later.
    /// isFinished is cleared only on an accepted start.
    /// </summary>
    public bool start()
    {
        if (!CommonStatic.Settings.UseAllnet)
        {
            return false;
        }

        if (_mode.get() != State.Idle)
        {
            return false;
        }

        CommonContext context = ContextBase<CommonContext>.Instance;

        _dailyLogQueue = new Queue<CardMaker.Common.AM.DailyLog>(context.AMManager.Backup.Bookkeep.getDailyLogList(false, true));
        _mode.set(State.UploadMU3Setting);

        _isFinished = false;

        return true;
    }

    public bool isFinished
    {
        get { return _isFinished; }
    }

    void Idle_Proc()
    {
    }

    void UploadMU3Setting_Init()
    {
        CommonContext context = ContextBase<CommonContext>.Instance;

        Config mu3Config = context.MU3Config;


        PacketUpsertClientSetting packetUpsertClientSetting = new PacketUpsertClientSetting();
        packetUpsertClientSetting.create(context.AMManager.RomVersion.ToString(), mu3Config.DataVersion.ToString());

        _packetUpsertClientSetting = packetUpsertClientSetting;
    }

    void UploadMU3Setting_Proc()
    {
        // An error does not stop the run: the bookkeeping stage follows either way.
        switch (_packetUpsertClientSetting.proc())
        {
        case PacketBase.State.Done:
        case PacketBase.State.Error:
            _packetUpsertClientSetting = null;
            _mode.set(State.UploadBookkeep);
            break;
        }
    }

    void UploadBookkeep_Init()
    {
        if (_dailyLogQueue.Count == 0)
        {
            _packetUpsertClientBookkeeping = null;
        }
        else
        {
            startSend();
        }
    }

    void UploadBookkeep_Proc()
    {
        // A null packet here means the queue was empty from the start or is now drained, which
        // ends the run below.
        if (_packetUpsertClientBookkeeping != null)
        {
            PacketBase.State state = _packetUpsertClientBookkeeping.proc();

            switch (state)
            {
            case PacketBase.State.Done:
            case PacketBase.State.Error:
                // The head stays queued while its packet is in flight, so Peek still returns the
                // log just sent. Only Done marks it reported; an Error drops it from this run
                // without marking it.
                DailyLog dailyLog = _dailyLogQueue.Peek();
                if (state == PacketBase.State.Done)
                {
                    ContextBase<CommonContext>.Instance.AMManager.Backup.Bookkeep.setDailyLogReported(dailyLog.dateTime);
                }

                _dailyLogQueue.Dequeue();

                if (_dailyLogQueue.Count == 0)
                {
                    _packetUpsertClientBookkeeping = null;
                }
                else
                {
                    startSend();
                }
                break;
            }
        }

        if (_packetUpsertClientBookkeeping == null)
        {
            _isFinished = true;
            _mode.set(State.Idle);
        }
    }

    void startSend()
    {
        _packetUpsertClientBookkeeping = new PacketUpsertClientBookkeeping();
        _packetUpsertClientBookkeeping.create(_dailyLogQueue.Peek());
    }

}
}
