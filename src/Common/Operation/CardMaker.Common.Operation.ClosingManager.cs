/*
 * Tracks the minutes left until the closing time read from backup on each execute, shifted 20
 * minutes earlier. At 50 minutes raw, getRemainingMinutes gives 30. The countdown shows from 40
 * raw (20 shown), and from 20 raw the machine counts as closed and refuses coins. The int.MaxValue
 * start means open until the first execute.
 */
using UnityEngine;

using CardMaker.Common;

namespace CardMaker.Common.Operation
{
public class ClosingManager
{
    const int ClosingReviseMinutes = 20;

    int remainingMinutes_;

    public ClosingManager()
    {
        remainingMinutes_ = int.MaxValue;
    }

    public void initialize()
    {
        remainingMinutes_ = int.MaxValue;
    }

    public void terminate()
    {
    }

    public void execute()
    {
        remainingMinutes_ = ContextBase<CommonContext>.Instance.AMManager.Backup.ClosingTime.getRemainingMinutes();
    }

    public int getRemainingMinutes()
    {
        return Mathf.Max(0, remainingMinutes_ - ClosingReviseMinutes);
    }

    public bool isShowRemainingMinutes()
    {
        return remainingMinutes_ <= 40;
    }

    public bool isClosed()
    {
        return (remainingMinutes_ <= ClosingReviseMinutes);
    }

    public bool isCoinAcceptable()
    {
        return !isClosed();
    }
}
}
