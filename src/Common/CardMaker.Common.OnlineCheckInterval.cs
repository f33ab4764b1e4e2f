/*
 * Paces reachability checks for one server: isNeedCheck turns true once the stopwatch passes the
 * current interval, notifyOnline sets a 30-minute interval, and notifyOffline backs off by failure
 * count. After reset the stopwatch is stopped at zero against a zero interval, so isNeedCheck
 * stays false until a notify call restarts it.
 */
using System;
using System.Diagnostics;

using UnityEngine;

namespace CardMaker.Common
{
public class OnlineCheckInterval
{
    int retryCount_;
    TimeSpan retryInterval_;

    Stopwatch counter_;

    public OnlineCheckInterval()
    {
        retryInterval_ = TimeSpan.Zero;
        counter_ = new Stopwatch();
    }

    public void reset()
    {
        this.retryCount_ = 0;

        this.retryInterval_ = TimeSpan.Zero;

        this.counter_.Reset();
        this.counter_.Stop();
    }

    public bool isNeedCheck()
    {
        return (this.counter_.Elapsed > this.retryInterval_);
    }

    public void notifyOnline()
    {
        this.retryCount_ = 0;

        this.retryInterval_ = new TimeSpan(0, 30, 0);

        this.counter_.Reset();
        this.counter_.Start();
    }

    /// <summary>
    /// Backoff by failures already counted: the first gives a zero interval, the next seven 10
    /// seconds, the next 59 one minute, and all later ones 10 minutes.
    /// </summary>
    public void notifyOffline()
    {
        if (this.retryCount_ == 0)
        {
            this.retryInterval_ = TimeSpan.Zero;
        }
        else if (this.retryCount_ <= 7)
        {
            this.retryInterval_ = new TimeSpan(0, 0, 10);
        }
        else if (this.retryCount_ <= 66)
        {
            this.retryInterval_ = new TimeSpan(0, 1, 0);
        }
        else
        {
            this.retryInterval_ = new TimeSpan(0, 10, 0);
        }

        this.retryCount_++;

        this.counter_.Reset();
        this.counter_.Start();
    }

    public int RetryCount { get => this.retryCount_; }
}
}
