using System;

using CardMaker.Common;

namespace CardMaker.Common.Operation
{
/// <summary>
/// The server's daily maintenance window, from the game setting's reboot start and end times (their
/// time of day counts; the window may run past midnight). Play closes MaintenanceSeconds before the
/// window, the remaining minutes show from ClosingWarningMinutes before that, and a window that
/// began after the start of this run asks for an automatic reboot.
/// </summary>
public class MaintenanceTimer
{
    const int DaySeconds = 86400;

    bool hasTime_;
    TimeSpan startTime_;
    TimeSpan endTime_;
    DateTime bootTime_;
    DateTime now_;

    public MaintenanceTimer()
    {
    }

    public void initialize()
    {
        hasTime_ = false;
        bootTime_ = DateTime.Now;
        now_ = bootTime_;
    }

    public void terminate()
    {
    }

    public void execute()
    {
        now_ = DateTime.Now;
    }

    /// <summary>
    /// A time the server did not give (MinValue) or an empty window means no maintenance.
    /// </summary>
    public void setMaintenanceTime(DateTime startTime, DateTime endTime)
    {
        hasTime_ = (DateTime.MinValue != startTime && DateTime.MinValue != endTime && startTime.TimeOfDay != endTime.TimeOfDay);
        startTime_ = startTime.TimeOfDay;
        endTime_ = endTime.TimeOfDay;
    }

    /// <summary>
    /// Start of the window now running, or of the last one when none runs.
    /// </summary>
    DateTime getLastWindowStart()
    {
        DateTime start = now_.Date + startTime_;
        if (now_ < start)
        {
            start = start.AddDays(-1);
        }
        return start;
    }

    TimeSpan getWindowLength()
    {
        TimeSpan length = endTime_ - startTime_;
        if (length < TimeSpan.Zero)
        {
            length += TimeSpan.FromDays(1);
        }
        return length;
    }

    public bool isUnderServerMaintenance()
    {
        if (!hasTime_)
        {
            return false;
        }
        return (now_ < getLastWindowStart() + getWindowLength());
    }

    /// <summary>
    /// Seconds until the next window begins; 0 inside a window, one day without a window.
    /// </summary>
    public int getServerMaintenanceSec()
    {
        if (!hasTime_)
        {
            return DaySeconds;
        }
        if (isUnderServerMaintenance())
        {
            return 0;
        }
        DateTime next = getLastWindowStart().AddDays(1);
        return (int)Math.Ceiling((next - now_).TotalSeconds);
    }

    /// <summary>
    /// The reboot comes at the start of the window.
    /// </summary>
    public int getAutoRebootSec()
    {
        return getServerMaintenanceSec();
    }

    /// <summary>
    /// Only a window that began while this run was up asks for the reboot, so the run started by
    /// that reboot does not reboot again.
    /// </summary>
    public bool isAutoRebootNeeded()
    {
        return isUnderServerMaintenance() && bootTime_ < getLastWindowStart();
    }

    public bool isShowRemainingMinutes()
    {
        return getServerMaintenanceSec() <= CommonStatic.MaintenanceSeconds + CommonStatic.ClosingWarningMinutes * 60;
    }

    public bool isClosed()
    {
        return getServerMaintenanceSec() <= CommonStatic.MaintenanceSeconds;
    }

    /// <summary>
    /// Minutes until play closes, rounded up.
    /// </summary>
    public int getRemainingMinutes()
    {
        int sec = getServerMaintenanceSec() - CommonStatic.MaintenanceSeconds;
        return Math.Max(0, (sec + 59) / 60);
    }

    public bool isCoinAcceptable()
    {
        return !isClosed();
    }
}
}
