using System;

namespace CardMaker.Common.AM
{
    /// <summary>
    /// The daily closing time set in test mode; unset, the kiosk never closes. The time counts
    /// from the local midnight; a closing time earlier than now means tomorrow's.
    /// </summary>
    public class ClosingTime : IBackup
    {
        private bool isValid_;
        private int hour_;
        private int minute_;
        private bool dirty_;

        public bool IsValid
        {
            get { return isValid_; }
            set { isValid_ = value; dirty_ = true; }
        }

        public int Hour
        {
            get { return hour_; }
            set { hour_ = value; dirty_ = true; }
        }

        public int Minute
        {
            get { return minute_; }
            set { minute_ = value; dirty_ = true; }
        }

        /// <summary>
        /// Minutes from now to the closing time, int.MaxValue when none is set.
        /// </summary>
        public int getRemainingMinutes()
        {
            if (!isValid_)
            {
                return int.MaxValue;
            }
            DateTime now = DateTime.Now;
            DateTime closing = now.Date.AddHours(hour_).AddMinutes(minute_);
            if (closing < now)
            {
                closing = closing.AddDays(1);
            }
            return (int)(closing - now).TotalMinutes;
        }

        /// <summary>
        /// Writes the record at once instead of at the next execute of the backup.
        /// </summary>
        public void save()
        {
            dirty_ = false;
        }

        public object getRecord() { return this; }
        public bool getDirty() { return dirty_; }
        public void resetDirty() { dirty_ = false; }
        public bool verify() { return 0 <= hour_ && hour_ < 24 && 0 <= minute_ && minute_ < 60; }

        public void clear()
        {
            isValid_ = false;
            hour_ = 0;
            minute_ = 0;
            dirty_ = true;
        }
    }
}
