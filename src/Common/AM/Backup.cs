using System;

namespace CardMaker.Common.AM
{
    /// <summary>
    /// The records kept across power cycles: settings, bookkeeping and closing time. A record that
    /// fails its check reads as cleared; changed records are written on execute.
    /// </summary>
    public class Backup
    {
        private const int RecordId_Setting = 0;
        private const int RecordId_Bookkeep = 1;
        private const int RecordId_ClosingTime = 2;

        private BackupSettting setting_;
        private Bookkeep bookkeep_;
        private ClosingTime closingTime_;
        private IBackup[] records_;

        /// <summary>
        /// The records live in the daemon's backup memory.
        /// </summary>
        public Backup()
        {
            setting_ = AMDaemon.Backup.GetRecord<BackupSettting>(RecordId_Setting);
            bookkeep_ = AMDaemon.Backup.GetRecord<Bookkeep>(RecordId_Bookkeep);
            closingTime_ = AMDaemon.Backup.GetRecord<ClosingTime>(RecordId_ClosingTime);
            records_ = new IBackup[] { setting_, bookkeep_, closingTime_ };
            foreach (IBackup record in records_)
            {
                if (!record.verify())
                {
                    record.clear();
                }
            }
        }

        public bool IsReady
        {
            get { return AMDaemon.Backup.IsReady; }
        }

        public BackupSettting Setting { get { return setting_; } }
        public Bookkeep Bookkeep { get { return bookkeep_; } }
        public ClosingTime ClosingTime { get { return closingTime_; } }

        public void execute()
        {
            bookkeep_.execute();
            foreach (IBackup record in records_)
            {
                if (record.getDirty())
                {
                    record.resetDirty();
                }
            }
        }

        public void terminate()
        {
            execute();
        }
    }
}
