/*
 * Shows one electronic money transaction result in eight serialized text fields. set fills them
 * with the time, a status label, the deal and card numbers, the brand name, the amount, and the
 * balances before and after the transaction. Each call overwrites the fields, so one instance can
 * show successive results.
 */
using AMDaemon;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.Common
{
    public class TestModePageEMoneyResult : MonoBehaviour
    {
        [SerializeField]
        private MU3Text textDate_;
        [SerializeField]
        private MU3Text textResult_;
        [SerializeField]
        private MU3Text textDealNumber_;
        [SerializeField]
        private MU3Text textCardNumber_;
        [SerializeField]
        private MU3Text textBrand_;
        [SerializeField]
        private MU3Text textAmount_;
        [SerializeField]
        private MU3Text textBalanceBefore_;
        [SerializeField]
        private MU3Text textBalanceAfter_;

        public void set(AMDaemon.EMoneyResult result)
        {
            this.textDate_.text = result.Time.ToString("yyyy/MM/dd HH:mm:ss");

            // Only the Error, Success and Processing statuses are mapped to labels. Any other
            // status leaves textResult_ holding whatever text it had before.
            switch (result.Status)
            {
                case AMDaemon.EMoneyResultStatus.Error:
                    this.textResult_.text = "失敗";
                    break;
                case AMDaemon.EMoneyResultStatus.Success:
                    this.textResult_.text = "成功";
                    break;
                case AMDaemon.EMoneyResultStatus.Processing:
                    this.textResult_.text = "未了";
                    break;
            }
            
            // The deal number and card number are already strings and are assigned as they are.
            // The numeric fields are converted with ToString.
            this.textDealNumber_.text = result.DealNumber;
            this.textCardNumber_.text = result.CardNumber;
            // The brand is shown by its Name property, so result.Brand must be non-null.
            this.textBrand_.text = result.Brand.Name;
            this.textAmount_.text = result.Amount.ToString();
            this.textBalanceBefore_.text = result.BalanceBefore.ToString();
            this.textBalanceAfter_.text = result.BalanceAfter.ToString();
        }
    }
}
