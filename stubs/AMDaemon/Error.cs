// Stand-in for AMDaemon.Error: the cabinet's error state, keeping the number set and when.
using System;

namespace AMDaemon
{
    public sealed class ErrorInfo
    {
        public ErrorInfo(int number, DateTime time)
        {
            Number = number;
            Time = time;
        }

        public int Number { get; private set; }

        /// <summary>The stand-in has no message table.</summary>
        public string Message { get { return string.Empty; } }

        public DateTime Time { get; private set; }
    }

    public static class Error
    {
        static ErrorInfo info_;

        public static bool IsOccurred { get { return null != info_; } }

        public static int Number { get { return IsOccurred ? info_.Number : 0; } }

        public static ErrorInfo Info { get { return info_; } }

        public static void Set(int number)
        {
            info_ = new ErrorInfo(number, DateTime.Now);
        }
    }
}
