using System;
using System.Diagnostics;

namespace CardMaker.Common
{
    /// <summary>
    /// Measures the time since a player logged in: StartTimer starts it at login and Initialize
    /// stops it back at zero when the play ends or the kiosk returns to the attract loop.
    /// </summary>
    public class IntervalTimer
    {
        private Stopwatch stopwatch_ = new Stopwatch();

        public IntervalTimer()
        {
        }

        public void Initialize()
        {
            stopwatch_.Reset();
        }

        public void StartTimer()
        {
            stopwatch_.Reset();
            stopwatch_.Start();
        }

        public bool IsRunning { get { return stopwatch_.IsRunning; } }
        public TimeSpan Elapsed { get { return stopwatch_.Elapsed; } }
    }
}
