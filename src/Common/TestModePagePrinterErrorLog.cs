/*
 * Fills one printer error-log row with its error code, timestamp and total print count.
 */
using UnityEngine;

namespace CardMaker.Common
{
    public class TestModePagePrinterErrorLog : MonoBehaviour
    {
        [SerializeField]
        private MU3Text textCode_;
        [SerializeField]
        private MU3Text textDate_;
        [SerializeField]
        private MU3Text textPrintCount_;

        public void set( PrintLib.ErrorLog errorLog )
        {
            // Both codes are right-aligned to width 2.
            textCode_.text = $"{errorLog.errorCode0_,2}-{errorLog.errorCode1_,2}";

            // The two-digit year is prefixed with "20"; each field is zero-padded to two digits.
            textDate_.text = $"20{errorLog.year_:D2}-{errorLog.month_:D2}-{errorLog.day_:D2} {errorLog.hour_:D2}:{errorLog.miniute_:D2}:{errorLog.second_:D2}";

            // Right-aligned to width 4.
            textPrintCount_.text = $"{errorLog.totalPrinted_,4}";
        }
    }
}
