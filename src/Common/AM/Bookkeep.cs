using System;
using System.Collections.Generic;

namespace CardMaker.Common.AM
{
    /// <summary>
    /// Keeps a log per day (the last MaxDays days) and a total log since the last clear. Any change
    /// to a day's log marks it not reported again, so the uploader sends it once more.
    /// </summary>
    public class Bookkeep : IBackup
    {
        /// <summary>
        /// A day log is made only on the first change of that day. Idle days leave no entry, so the
        /// MaxDays logs can span more calendar days.
        /// </summary>
        public const int MaxDays = 30;

        private List<DailyLog> dailyLogs_ = new List<DailyLog>(MaxDays);
        private DailyLog totalLog_ = new DailyLog();
        /// <summary>
        /// Set at construction, so the first running time counts from power-on.
        /// </summary>
        private DateTime lastRunningTime_ = DateTime.Now;
        private CommonStatic.Game playGame_ = CommonStatic.Game.None;
        private DateTime playStartTime_;
        private bool dirty_;

        /// <summary>
        /// Today's log starts with the power-on.
        /// </summary>
        public Bookkeep()
        {
            change();
        }

        public DailyLog TotalLog
        {
            get { return totalLog_; }
        }

        /// <summary>
        /// Copies of the day logs, oldest first.
        /// </summary>
        public List<DailyLog> getDailyLogList(bool includeReported, bool includeToday)
        {
            DateTime today = DateTime.Now.Date;
            List<DailyLog> list = new List<DailyLog>(dailyLogs_.Count);
            foreach (DailyLog log in dailyLogs_)
            {
                // Logs hold midnight of their day, as change stores DateTime.Now.Date, so they
                // compare to today as a date.
                if ((includeReported || !log.reported) && (includeToday || log.dateTime != today))
                {
                    // Copies, so callers can read or change them without touching the record or
                    // its dirty flag.
                    list.Add(log.copy());
                }
            }
            return list;
        }

        public void setDailyLogReported(DateTime dateTime)
        {
            foreach (DailyLog log in dailyLogs_)
            {
                // Only the date part of the argument counts. A later change to that day clears
                // reported again.
                if (log.dateTime == dateTime.Date)
                {
                    log.reported = true;
                    dirty_ = true;
                }
            }
        }

        /// <summary>
        /// Every add below goes to today's log and to the total log alike.
        /// </summary>
        public void addCredit(uint coinCredit, uint emoneyCredit)
        {
            foreach (DailyLog log in change())
            {
                log.coinCredit += coinCredit;
                log.emoneyCredit += emoneyCredit;
                log.totalCredit += coinCredit + emoneyCredit;
            }
        }

        public void addUseCredit(CommonStatic.Game game, uint credit)
        {
            foreach (DailyLog log in change())
            {
                log.totalUseCredit += credit;
                // A game with no title slot still counts in the day and total sums.
                TitleDailyLog title = log.getTitleData(game);
                if (null != title)
                {
                    title.totalUseCredit += credit;
                }
            }
        }

        /// <summary>
        /// Each call keeps normal plus holo equal to the total per title, and the same holds for
        /// the supply counts.
        /// </summary>
        public void addPrintNum(CommonStatic.Game game, uint num, bool isHolo, bool isSupply)
        {
            foreach (DailyLog log in change())
            {
                log.totalPrintNum += num;
                TitleDailyLog title = log.getTitleData(game);
                if (null == title)
                {
                    continue;
                }
                title.totalPrintNum += num;
                if (isHolo)
                {
                    title.holoPrintNum += num;
                }
                else
                {
                    title.normalPrintNum += num;
                }
                if (isSupply)
                {
                    title.totalPrintSupplyNum += num;
                    if (isHolo)
                    {
                        title.holoPrintSupplyNum += num;
                    }
                    else
                    {
                        title.normalPrintSupplyNum += num;
                    }
                }
            }
        }

        /// <summary>
        /// Charge and nocharge split the total per title. The supply count has no split.
        /// </summary>
        public void addEcoBonusNum(CommonStatic.Game game, uint num, bool isCharge, bool isSupply)
        {
            foreach (DailyLog log in change())
            {
                log.totalEcoBonusNum += num;
                TitleDailyLog title = log.getTitleData(game);
                if (null == title)
                {
                    continue;
                }
                title.totalEcoBonusNum += num;
                if (isCharge)
                {
                    title.chargeEcoBonusNum += num;
                }
                else
                {
                    title.nochargeEcoBonusNum += num;
                }
                if (isSupply)
                {
                    title.totalEcoBonusSupplyNum += num;
                }
            }
        }

        public void startPlayTime(CommonStatic.Game game)
        {
            // A second start replaces the first without counting it.
            playGame_ = game;
            playStartTime_ = DateTime.Now;
        }

        /// <summary>
        /// Counts the play started by startPlayTime for the same title; without one it does nothing.
        /// </summary>
        public void endPlayTime(CommonStatic.Game game)
        {
            // Only one play is tracked at a time. An end for another title leaves that play
            // running.
            if (playGame_ != game)
            {
                return;
            }
            TimeSpan playTime = DateTime.Now - playStartTime_;
            playGame_ = CommonStatic.Game.None;
            foreach (DailyLog log in change())
            {
                log.addPlay(game, playTime);
            }
        }

        /// <summary>
        /// Drops a play under way without counting it.
        /// </summary>
        public void stopPlayTime()
        {
            playGame_ = CommonStatic.Game.None;
        }

        public void updateRunningTime()
        {
            DateTime now = DateTime.Now;
            // A clock set back gives zero or less. That interval is skipped, but the mark still
            // moves to now so the next one is measured from here.
            TimeSpan time = now - lastRunningTime_;
            lastRunningTime_ = now;
            if (time <= TimeSpan.Zero)
            {
                return;
            }
            foreach (DailyLog log in change())
            {
                // The whole interval goes to today's log, even when it spans midnight.
                log.addRunningTime(time);
            }
        }

        public void clearTotal()
        {
            // Only the total is reset. Day logs and any play under way are kept.
            totalLog_ = new DailyLog();
            dirty_ = true;
        }

        public void execute()
        {
            // Once a second is enough for the running time.
            if (1.0 <= (DateTime.Now - lastRunningTime_).TotalSeconds)
            {
                updateRunningTime();
            }
        }

        /// <summary>
        /// Today's log (made if missing, dropping the oldest beyond MaxDays) and the total log,
        /// marked changed.
        /// </summary>
        private DailyLog[] change()
        {
            DateTime today = DateTime.Now.Date;
            DailyLog todayLog = dailyLogs_.Find(log => log.dateTime == today);
            if (null == todayLog)
            {
                todayLog = new DailyLog(today);
                dailyLogs_.Add(todayLog);
                // With 30 logs, a 31st drops index 0, the first one added.
                if (MaxDays < dailyLogs_.Count)
                {
                    dailyLogs_.RemoveAt(0);
                }
            }
            todayLog.reported = false;
            dirty_ = true;
            return new DailyLog[] { todayLog, totalLog_ };
        }

        public object getRecord() { return dailyLogs_; }
        public bool getDirty() { return dirty_; }
        public void resetDirty() { dirty_ = false; }
        /// <summary>
        /// More than MaxDays logs fails the check and clears everything.
        /// </summary>
        public bool verify() { return dailyLogs_.Count <= MaxDays; }

        public void clear()
        {
            dailyLogs_.Clear();
            totalLog_ = new DailyLog();
            playGame_ = CommonStatic.Game.None;
            // Running time restarts from now, so time before the clear is not counted.
            lastRunningTime_ = DateTime.Now;
            dirty_ = true;
        }
    }
}
