using System;

namespace CardMaker.Common.AM
{
    /// <summary>
    /// One title's share of a day's totals.
    /// </summary>
    [Serializable]
    public class TitleDailyLog
    {
        public uint totalUseCredit;
        public uint totalPlayNum;
        public uint totalPrintNum;
        public uint normalPrintNum;
        public uint holoPrintNum;
        public uint totalPrintSupplyNum;
        public uint normalPrintSupplyNum;
        public uint holoPrintSupplyNum;
        public uint totalEcoBonusNum;
        public uint chargeEcoBonusNum;
        public uint nochargeEcoBonusNum;
        public uint totalEcoBonusSupplyNum;
        public TimeSpan totalPlayTime;
        public TimeSpan averagePlayTime;

        public TitleDailyLog copy()
        {
            // Every field is a value type, so the shallow clone is a full copy.
            return (TitleDailyLog)MemberwiseClone();
        }
    }

    /// <summary>
    /// The totals of one day (or, as the total log, of all days since the last clear). Play times
    /// count from startPlayTime to endPlayTime; the play ratio is play time per running time in
    /// percent.
    /// </summary>
    [Serializable]
    public class DailyLog
    {
        /// <summary>
        /// Midnight of the day. The total log keeps the default.
        /// </summary>
        public DateTime dateTime;
        public bool reported;

        public uint coinCredit;
        public uint emoneyCredit;
        public uint serviceCredit;
        public uint totalCredit;
        public uint totalUseCredit;
        public uint totalPlayNum;
        public uint totalPrintNum;
        public uint totalEcoBonusNum;
        /// <summary>
        /// Play time per running time in percent, capped at 100.
        /// </summary>
        public uint playRatio;

        public TimeSpan totalRunningTime;
        public TimeSpan totalPlayTime;
        public TimeSpan averagePlayTime;
        public TimeSpan longestPlayTime;
        public TimeSpan shortestPlayTime;

        /// <summary>
        /// Each title slot is made with the log, so getTitleData returns non-null for these three
        /// titles.
        /// </summary>
        public TitleDailyLog titleDataOngeki = new TitleDailyLog();
        public TitleDailyLog titleDataChunithm = new TitleDailyLog();
        public TitleDailyLog titleDataMaimai = new TitleDailyLog();

        public DailyLog()
        {
        }

        public DailyLog(DateTime date)
        {
            dateTime = date;
        }

        public TitleDailyLog getTitleData(CommonStatic.Game game)
        {
            switch (game)
            {
            case CommonStatic.Game.Ongeki:
                return titleDataOngeki;
            case CommonStatic.Game.Chunithm:
                return titleDataChunithm;
            case CommonStatic.Game.Maimai:
                return titleDataMaimai;
            default:
                // Any other game returns null, and callers skip the title part.
                return null;
            }
        }

        public DailyLog copy()
        {
            // The title logs are classes, so each gets its own copy; otherwise the copy would
            // share them with the record.
            DailyLog log = (DailyLog)MemberwiseClone();
            log.titleDataOngeki = titleDataOngeki.copy();
            log.titleDataChunithm = titleDataChunithm.copy();
            log.titleDataMaimai = titleDataMaimai.copy();
            return log;
        }

        /// <summary>
        /// Adds one finished play of the given length.
        /// </summary>
        public void addPlay(CommonStatic.Game game, TimeSpan playTime)
        {
            ++totalPlayNum;
            totalPlayTime += playTime;
            // totalPlayNum has just been raised, so it is at least 1 here.
            averagePlayTime = TimeSpan.FromTicks(totalPlayTime.Ticks / totalPlayNum);
            if (longestPlayTime < playTime)
            {
                longestPlayTime = playTime;
            }
            // The first play sets the shortest time, since the default of zero would otherwise
            // stay the minimum.
            if (1 == totalPlayNum || playTime < shortestPlayTime)
            {
                shortestPlayTime = playTime;
            }
            TitleDailyLog title = getTitleData(game);
            if (null != title)
            {
                ++title.totalPlayNum;
                title.totalPlayTime += playTime;
                title.averagePlayTime = TimeSpan.FromTicks(title.totalPlayTime.Ticks / title.totalPlayNum);
            }
            updatePlayRatio();
        }

        public void addRunningTime(TimeSpan time)
        {
            totalRunningTime += time;
            updatePlayRatio();
        }

        void updatePlayRatio()
        {
            // 2 h of play in 8 h of running gives 25. Integer division drops the fraction.
            playRatio = (0 < totalRunningTime.Ticks) ? (uint)Math.Min(100, totalPlayTime.Ticks * 100 / totalRunningTime.Ticks) : 0;
        }
    }
}
