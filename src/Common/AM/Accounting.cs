/*
 * Records play and sales events with the AMDaemon Allnet accounting service. Each public log
 * method picks a begin and end item code and hands it, with a count, to logItemCode. logItemCode
 * splits each code into a kind (code / 100) and a status (code % 100). It then opens a play on
 * player unit 0 with the begin pair and at once closes it with the end pair and the count. Nothing
 * is logged when accounting is unavailable or the unit is null. execute and terminate do nothing.
 */
using AMDaemon;
using AMDaemon.Allnet;

namespace CardMaker.Common.AM
{
    public class Accounting
    {
        /// <summary>
        /// Every code's last two digits are its status and the rest its kind, so 10100 splits into
        /// kind 101 and status 0. In each Begin/End pair the kind is the same and the End status is
        /// one more than the Begin status.
        /// </summary>
        const int ItemCode_Gacha_Begin = 10000;
        const int ItemCode_Gacha_End = 10001;
        const int ItemCode_Print_Begin = 10100;
        const int ItemCode_Print_End = 10101;
        const int ItemCode_EchBonus_Begin = 10200;
        const int ItemCode_EchBonus_End = 10201;
        const int ItemCode_EchBonusNoCharge_Begin = 10204;
        const int ItemCode_EchBonusNoCharge_End = 10205;
        const int ItemCode_PrintHolo_Begin = 10300;
        const int ItemCode_PrintHolo_End = 10301;
        const int ItemCode_PrintRefund_Begin = 10400;
        const int ItemCode_PrintRefund_End = 10401;
        const int ItemCode_PrintIPBase_Begin = 13000;
        const int ItemCode_PrintIPBase_End = 13001;
        /// <summary>
        /// Highest ipId that logPrintIP accepts. With two kind slots per id starting at kind 130,
        /// id 85 holographic reaches kind 130 + 84*2 + 1 = 299.
        /// </summary>
        const int IpRange = 85;

        const int ItemCode_Gacha_Chuni_Begin = 11000;
        const int ItemCode_Gacha_Chuni_End = 11001;
        const int ItemCode_EchBonus_Chuni_Begin = 11200;
        const int ItemCode_EchBonus_Chuni_End = 11201;

        const int ItemCode_Bronze_Mai_Begin = 12000;
        const int ItemCode_Bronze_Mai_End = 12001;
        const int ItemCode_Silver_Mai_Begin = 12100;
        const int ItemCode_Silver_Mai_End = 12101;
        const int ItemCode_Gold_Mai_Begin = 12400;
        const int ItemCode_Gold_Mai_End = 12401;
        const int ItemCode_Freedom_Mai_Begin = 12300;
        const int ItemCode_Freedom_Mai_End = 12301;

        public Accounting()
        { 
        }

        public void execute()
        {
        }

        public void terminate()
        { 
        }

        public void logGacha(int credit) 
        {
            logItemCode(ItemCode_Gacha_Begin, ItemCode_Gacha_End, credit);
        }

        public void logPrint(int credit)
        {
            logItemCode(ItemCode_Print_Begin, ItemCode_Print_End, credit);
        }

        /// <summary>
        /// isCharge chooses between the 10200/10201 pair and the 10204/10205 pair, which share kind
        /// 102 but use statuses 0/1 versus 4/5.
        /// </summary>
        public void logEcoBonus(bool isCharge, int count)
        {
            if (isCharge) {
                logItemCode(ItemCode_EchBonus_Begin, ItemCode_EchBonus_End, count);
            } else {
                logItemCode(ItemCode_EchBonusNoCharge_Begin, ItemCode_EchBonusNoCharge_End, count);
            }
        }

        /// <summary>
        /// An ipId of 0 or less logs the generic holo code with credit. A positive id logs the
        /// per-IP code with printCount, and credit is then ignored.
        /// </summary>
        public void logPrintHolo(int ipId, int credit, int printCount)
        {
            if (0 >= ipId) {
                logItemCode(ItemCode_PrintHolo_Begin, ItemCode_PrintHolo_End, credit);
            } else {
                logPrintIP(ipId, true, printCount);
            }
        }

        /// <summary>
        /// Only positive ids produce a log here, as non-holo per-IP entries. An ipId of 0 or less
        /// does nothing.
        /// </summary>
        public void logPrintStart(int ipId, int printCount)
        {
            if (0 < ipId) {
                logPrintIP(ipId, false, printCount);
            }
        }

        public void logPrintRefund(int printCount)
        {
            logItemCode(ItemCode_PrintRefund_Begin, ItemCode_PrintRefund_End, printCount);
        }

        public void logGachaChuni(int credit)
        {
            logItemCode(ItemCode_Gacha_Chuni_Begin, ItemCode_Gacha_Chuni_End, credit);
        }

        public void logEcoBonusChuni(int count)
        {
            logItemCode(ItemCode_EchBonus_Chuni_Begin, ItemCode_EchBonus_Chuni_End, count);
        }


        public void logBronzeMai(int count)
        {
            logItemCode(ItemCode_Bronze_Mai_Begin, ItemCode_Bronze_Mai_End, count);
        }

        public void logSilverMai(int count)
        {
            logItemCode(ItemCode_Silver_Mai_Begin, ItemCode_Silver_Mai_End, count);
        }

        public void logGoldMai(int count)
        {
            logItemCode(ItemCode_Gold_Mai_Begin, ItemCode_Gold_Mai_End, count);
        }

        public void logFreedomMai(int count)
        {
            logItemCode(ItemCode_Freedom_Mai_Begin, ItemCode_Freedom_Mai_End, count);
        }

        /// <summary>
        /// Builds per-IP codes from the 13000/13001 base. For example, ipId 3 with isHolo becomes
        /// index 2, offset 4 and t 1, so kind 130 becomes 135. That gives begin 13500 and end
        /// 13501, while the non-holo codes for the same id are 13400/13401.
        /// </summary>
        void logPrintIP(int ipId, bool isHolo, int printCount)
        {
            // Ids outside 1..IpRange return silently, with nothing logged.
            if (0 >= ipId || IpRange < ipId) {
                return;
            }

            // Turns the 1-based id into a zero-based index, so id 1 uses offset 0.
            ipId--;
            int offset = ipId * 2;
            int t = isHolo ? 1 : 0;

            int kind, status;
            divideItemCode(ItemCode_PrintIPBase_Begin, out kind, out status);
            int begin = mergeItemCode(kind+offset+t, status);
            divideItemCode(ItemCode_PrintIPBase_End, out kind, out status);
            int end = mergeItemCode(kind + offset + t, status);
            logItemCode(begin, end, printCount);
        }

        /// <summary>
        /// divideItemCode and mergeItemCode are inverses for non-negative codes: 13001 divides into
        /// 130 and 1, and merges back to 13001.
        /// </summary>
        void divideItemCode(int itemCode, out int kindCode, out int statusCode)
        { 
            kindCode = itemCode / 100;
            statusCode = itemCode % 100;
        }

        int mergeItemCode(int kindCode, int statusCode)
        { 
            return kindCode * 100 + statusCode;
        }

        void logItemCode(int itemCodeBegin, int itemCodeEnd, int itemCount)
        {
            // Begin and end are sent back to back, so each call records one instantaneous play and
            // itemCount is attached only to the end.
            if (AMDaemon.Allnet.Accounting.IsAvailable) {
                AccountingUnit unit = AMDaemon.Allnet.Accounting.Players[0];
                if (null != unit) {
                    int code, sub_code;
                    divideItemCode(itemCodeBegin, out code, out sub_code);
                    AccountingHandle handle = unit.BeginPlay(code, sub_code);

                    divideItemCode(itemCodeEnd, out code, out sub_code);
                    unit.EndPlay(handle, code, sub_code, itemCount);
                }
            }
        }
    }
}
