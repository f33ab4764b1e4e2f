using System;
using UnityEngine;

namespace CardMaker.Common.AM
{
    /// <summary>
    /// The settings record of the backup: the touch panel calibration axes and the number of holo
    /// prints made on the current holo ribbon.
    /// </summary>
    public class BackupSettting : IBackup
    {
        private Vector3 touchPanelAxisX_;
        private Vector3 touchPanelAxisY_;
        private int holoPrintCount_;
        private bool dirty_;

        public Vector3 TouchPanelAxisX
        {
            get { return touchPanelAxisX_; }
            set { touchPanelAxisX_ = value; dirty_ = true; }
        }

        public Vector3 TouchPanelAxisY
        {
            get { return touchPanelAxisY_; }
            set { touchPanelAxisY_ = value; dirty_ = true; }
        }

        public int HoloPrintCount
        {
            get { return holoPrintCount_; }
        }

        public void incrementHoloPrintCount()
        {
            ++holoPrintCount_;
            dirty_ = true;
        }

        public void clearHoloPrintCount()
        {
            holoPrintCount_ = 0;
            dirty_ = true;
        }

        public object getRecord() { return this; }
        public bool getDirty() { return dirty_; }
        public void resetDirty() { dirty_ = false; }
        public bool verify() { return 0 <= holoPrintCount_; }

        /// <summary>
        /// A zero axis reads as "not calibrated" at power-on.
        /// </summary>
        public void clear()
        {
            touchPanelAxisX_ = Vector3.zero;
            touchPanelAxisY_ = Vector3.zero;
            holoPrintCount_ = 0;
            dirty_ = true;
        }
    }

    /// <summary>
    /// Levels of the attract sound the game setting page offers; each step lowers it by a quarter.
    /// </summary>
    public class BackupSetting1
    {
        public enum SoundLevel
        {
            Level100,
            Level75,
            Level50,
            Level25,
            Off,
        }
    }
}
