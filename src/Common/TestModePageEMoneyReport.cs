/*
 * Shows one electronic money report record by copying its time, outcome, count, amount, alarm
 * count and alarm amount into six serialized text fields.
 */
using UnityEngine;

namespace CardMaker.Common
{
    public class TestModePageEMoneyReport : MonoBehaviour
    {
        [SerializeField]
        private MU3Text textDate_;
        [SerializeField]
        private MU3Text textResult_;
        [SerializeField]
        private MU3Text textCount_;
        [SerializeField]
        private MU3Text textAmount_;
        [SerializeField]
        private MU3Text textAlarmCount_;
        [SerializeField]
        private MU3Text textAlarmAmount_;

        /// <summary>
        /// Each call overwrites every field, so the component can be reused for another report.
        /// </summary>
        public void set(AMDaemon.EMoneyReport report)
        {
            // The time is written as year/month/day followed by 24-hour hours:minutes:seconds.
            this.textDate_.text = report.Time.ToString("yyyy/MM/dd HH:mm:ss");
            // IsSucceeded picks between the two Japanese labels for success and failure.
            if (report.IsSucceeded)
            {
                this.textResult_.text = "成功";
            }
            else
            {
                this.textResult_.text = "失敗";
            }
            this.textCount_.text = report.Count.ToString();
            this.textAmount_.text = report.Amount.ToString();
            this.textAlarmCount_.text = report.AlarmCount.ToString();
            this.textAlarmAmount_.text = report.AlarmAmount.ToString();
        }

    }
}
