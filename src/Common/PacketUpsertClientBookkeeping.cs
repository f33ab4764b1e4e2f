/*
 * Uploads one day's bookkeeping figures for this terminal. create copies a DailyLog's totals and
 * per-title data into a ClientBookkeeping, adds the terminal's place and client IDs, and starts
 * the exchange. proc then advances it and turns any server return code other than 1 into Error.
 */
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.Common
{
    public class PacketUpsertClientBookkeeping : CommonPacket
    {
        public PacketUpsertClientBookkeeping()
        {
        }

        public void create(CardMaker.Common.AM.DailyLog dailyLog)
        {
            UpsertClientBookkeeping query = new UpsertClientBookkeeping();

            ClientBookkeeping setting = new ClientBookkeeping();
            query.request_.clientBookkeeping = setting;
            setting.placeId = Auth.LocationId;
            setting.clientId = KeychipId.ShortValue;
            // The log's timestamp is sent as the text NetPacketUtil.toString makes of it.
            setting.updateDate = NetPacketUtil.toString(dailyLog.dateTime);
            setting.coinCredit = dailyLog.coinCredit;
            setting.emoneyCredit = dailyLog.emoneyCredit;
            setting.serviceCredit = dailyLog.serviceCredit;
            setting.totalCredit = dailyLog.totalCredit;
            setting.usedCreditOngeki = dailyLog.titleDataOngeki.totalUseCredit;
            setting.usedCreditChunithm = dailyLog.titleDataChunithm.totalUseCredit;
            setting.usedCreditMaimai = dailyLog.titleDataMaimai.totalUseCredit;
            setting.totalPlayNum = dailyLog.totalPlayNum;
            setting.totalPlayNumOngeki = dailyLog.titleDataOngeki.totalPlayNum;
            setting.totalPlayNumChunithm = dailyLog.titleDataChunithm.totalPlayNum;
            setting.totalPlayNumMaimai = dailyLog.titleDataMaimai.totalPlayNum;
            // Running and play times are sent as whole seconds, clamped at uint.MaxValue. The cast
            // drops fractions, so 90 minutes and 0.7 seconds becomes 5400.
            setting.totalRunningTime = (uint)System.Math.Min(uint.MaxValue, dailyLog.totalRunningTime.TotalSeconds);
            setting.totalPlayTime = (uint)System.Math.Min(uint.MaxValue, dailyLog.totalPlayTime.TotalSeconds);
            // Averages are also cut to whole seconds, but unlike the two totals they are cast
            // without a clamp.
            setting.averagePlayTime = (uint)dailyLog.averagePlayTime.TotalSeconds;
            setting.averagePlayTimeOngeki = (uint)dailyLog.titleDataOngeki.averagePlayTime.TotalSeconds;
            setting.averagePlayTimeChunithm = (uint)dailyLog.titleDataChunithm.averagePlayTime.TotalSeconds;
            setting.averagePlayTimeMaimai = (uint)dailyLog.titleDataMaimai.averagePlayTime.TotalSeconds;
            setting.playRatio = dailyLog.playRatio;
            setting.totalPrintNum = dailyLog.totalPrintNum;
            setting.totalPrintNumOngeki = dailyLog.titleDataOngeki.totalPrintNum;
            setting.totalPrintNumChunithm = dailyLog.titleDataChunithm.totalPrintNum;
            setting.totalPrintNumMaimai = dailyLog.titleDataMaimai.totalPrintNum;
            // Only Ongeki and Chunithm report eco-bonus counts, and only Ongeki reports print
            // supply counts.
            setting.chargeEcoBonusNumOngeki = dailyLog.titleDataOngeki.chargeEcoBonusNum;
            setting.nochargeEcoBonusNumOngeki = dailyLog.titleDataOngeki.nochargeEcoBonusNum;
            setting.chargeEcoBonusNumChunithm = dailyLog.titleDataChunithm.chargeEcoBonusNum;
            setting.normalPrintSupplyNumOngeki = dailyLog.titleDataOngeki.normalPrintSupplyNum;
            setting.holoPrintSupplyNumOngeki = dailyLog.titleDataOngeki.holoPrintSupplyNum;
            setting.totalEcoBonusSupplyNumOngeki = dailyLog.titleDataOngeki.totalEcoBonusSupplyNum;

            // The constructor starts nothing, so this call is what sets up the exchange before
            // proc is used.
            base.create(query);
        }
        public override PacketBase.State proc() 
        {
            PacketBase.State state = this.procImpl();
            switch (state)
            {
                case State.Done: {
                    UpsertClientBookkeeping query = query_ as UpsertClientBookkeeping;
                    // Return code 1 keeps Done; 120 and every other code turn it into Error.
                    // procImpl already fired the finish callback with OK on entering Done, so this
                    // change shows only in the returned state.
                    switch (query.response_.returnCode)
                    {
                        case 1: break;
                        case 120: { state_ = State.Error; break; }
                        default: { state_ = State.Error; break; }
                    }
                    break; }

                case State.Error: {
                    state_ = State.Error;
                    break; }
            }
            return state_;
        }
    }
}
