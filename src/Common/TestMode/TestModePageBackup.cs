/*
 * Two test-mode pages. The first clears backup data when the item labelled 消去する is chosen: it
 * wipes the bookkeeping totals and the credit and sequence backups, then moves to the next page.
 * The second shows all-period statistics as a list in which each row's index matches an ItemEnum
 * value. onInitializeItem sets each row's layout once, and onUpdateItem fills the value text. Coin
 * counts come from AMDaemon.Credit.Bookkeeping and everything else from the backup's TotalLog.
 * Time rows go through formatTime, which reuses one StringBuilder field between calls.
 */
using AMDaemon.Allnet;
using CardMaker.Common.AM;
using UnityEngine;

namespace CardMaker.Common.TestMode
{
    //================================================================================
    /// <summary>
    /// バックアップデータ消去画面
    /// </summary>
    public class TestModePageBackupDataClear : TestModePage
    {
        //--------------------------------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TestModePageBackupDataClear() : base()
        {
            
        }
        //--------------------------------------------------------------------------------
        /// <summary>
        /// 項目が選択された
        /// </summary>
        /// <param name="item">選択された項目</param>
        /// <param name="index">選択された項目の番号。0オリジン</param>
        protected override void onSelectItem(Item item, int index)
        {
            // The case is picked by the label's displayed text, not by index, so renaming the
            // label in the page setup makes this case stop matching; any other label does nothing.
            switch (item.labelText.text)
            {
                case "消去する":
                    // All three stores are cleared before the page transition, so the next page
                    // never sees partly cleared totals; the page moves on only after every clear
                    // has been called.
                    ContextBase<CommonContext>.Instance.AMManager.Backup.Bookkeep.clearTotal();
                    AMDaemon.Credit.ClearBackup();
                    AMDaemon.Sequence.ClearBackup();
                    makeSiblingAndDie(_nextPagePrefab);
                    break;
            }
        }
    };

    //================================================================================
    /// <summary>
    /// 全期間統計画面
    /// </summary>
    public class TestModePageBookkeep : TestModePage
    {
        /// <summary>
        /// 勘定項目
        /// </summary>
        enum ItemEnum
        {
            /// <summary>
            /// Rows are matched by casting these values to int and comparing with the row index, so
            /// this order must stay the same as the row order on the page: Coin1 is row 0, Coin2
            /// row 1, and so on down to ShortestPlayTime as row 36.
            /// </summary>
            Coin1,                      /** コイン投入枚数1 */
            Coin2,                      /** コイン投入枚数2 */
            TotalCoin,                  /** コイン投入総合枚数 */
            EMoneyCoin,                 /** 電子マネー投入枚数 */
            CoinCredit,                 /** コインクレジット */
            EMoneyCredit,               /** 電子マネークレジット */
            ServiceCredit,              /** サービスクレジット */
            TotalCredit,                /** 全クレジット */
            CreditUse,                  /** クレジット使用枚数。以下ゲーム別 */
            OngekiCreditUse,
            ChunithmCreditUse,
            MaimaiCreditUse,
            PlayNum,                    /** プレイ数。以下ゲーム別 */
            OngeiPlayNum,
            ChunithmPlayNum,
            MaimaiPlayNum,
            EcoBonusNum,                /** エコボーナスプレイ数。以下ゲーム別 */
            OngekiEcoBonusNum,
            OngekiEcoBonusSupplyNum,
            ChunithmEcoBonusNum,
            MaimaiEcoBonusNum,
            PrintNum,                   /** プリント数。以下ゲーム別 */
            OngekiPrintNum,
            OngekiHoloPrintNum,
            OngekiNormalPrintNum,
            OngekiPrintSupplyNum,
            OngekiHoloPrintSupplyNum,
            OngekiNormalPrintSupplyNum,
            ChunithmPrintNum,
            MaimaiPrintNum,
            MaimaiHoloPrintNum,
            MaimaiNormalPrintNum,
            RunningTime,                /** 稼働時間 */
            TotalPlayTime,              /** プレイ時間合計 */
            AveragePlayTime,            /** 平均プレイ時間 */
            LongestPlayTime,            /** 最長プレイ時間 */
            ShortestPlayTime,           /** 最短プレイ時間 */
        }
        /// <summary>
        /// DaysはTimeSpanコンストラクタの第１引数intの範囲内。
        /// intに収まるようにする
        /// </summary>
        private static readonly int DayMax          = Mathf.Min(9999, System.TimeSpan.MaxValue.Days);
        /// <summary>
        /// 表示上の最大値
        /// 9999日23:59:59.999とする
        /// </summary>
        private static readonly System.TimeSpan DisplayTimeMax  = new System.TimeSpan(DayMax, 23, 59, 59, 999);
        /// <summary>
        /// 文字列フォーマット。UPDATE時に毎回newするのを避けるためメンバ変数にしておく
        /// </summary>
        private System.Text.StringBuilder   _stringBuilder  = new System.Text.StringBuilder();

        //--------------------------------------------------------------------------------
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TestModePageBookkeep() : base()
        {
            
        }
        //--------------------------------------------------------------------------------
        /// <summary>
        /// 項目の初期化
        /// </summary>
        /// <param name="item">選択された項目</param>
        /// <param name="index">選択された項目の番号。0オリジン</param>
        protected override void onInitializeItem(Item item, int index)
        {
            // The base setup runs first; the alignment and width changes below then adjust the
            // value text it prepared.
            base.onInitializeItem(item, index);
            item.valueText.alignment    = TextAnchor.UpperRight;

            switch (index)
            {
                // The five time rows keep their full width because the day format can reach
                // strings like 9999日23時間59分59秒 with doubled padding spaces.
                case (int)ItemEnum.RunningTime:
                case (int)ItemEnum.TotalPlayTime:
                case (int)ItemEnum.AveragePlayTime:
                case (int)ItemEnum.LongestPlayTime:
                case (int)ItemEnum.ShortestPlayTime:
                    // 時間表示は「9999日23:59:59.99」で結構いっぱい。
                    break;
                case (int)ItemEnum.MaimaiEcoBonusNum:
                    // This row is hidden, but onUpdateItem still has a case that writes its value.
                    item.setState(Item.State.InvisibleTemp);
                    break;
                default:
                    // 半分の幅に
                    RectTransform rectTransform = item.valueText.rectTransform;
                    Vector2 sizeDelta = rectTransform.sizeDelta;
                    sizeDelta.x *= 0.5f;
                    rectTransform.sizeDelta = sizeDelta;
                    break;
            }
        }
        //--------------------------------------------------------------------------------
        /// <summary>
        /// 項目の更新
        /// </summary>
        /// <param name="item">選択された項目</param>
        /// <param name="index">選択された項目の番号。0オリジン</param>
        protected override void onUpdateItem(Item item, int index)
        {
            base.onUpdateItem(item, index);

            // The log is fetched again on every call, so a clear made on the other page shows up
            // the next time the row updates.
            DailyLog totalLog   = ContextBase<CommonContext>.Instance.AMManager.Backup.Bookkeep.TotalLog;

            switch (index)
            {
                case (int)ItemEnum.Coin1:
                    // The four coin rows read the daemon's credit bookkeeping, with index 0 and 1
                    // of Coins as the two coin slots; every row from CoinCredit on reads TotalLog
                    // instead.
                    item.valueText.text = AMDaemon.Credit.Bookkeeping.Coins[0].ToString();
                    break;
                case (int)ItemEnum.Coin2:
                    item.valueText.text = AMDaemon.Credit.Bookkeeping.Coins[1].ToString();
                    break;
                case (int)ItemEnum.EMoneyCoin:
                    item.valueText.text = AMDaemon.Credit.Bookkeeping.EMoneyCoin.ToString();
                    break;
                case (int)ItemEnum.TotalCoin:
                    item.valueText.text = AMDaemon.Credit.Bookkeeping.TotalCoin.ToString();
                    break;
                case (int)ItemEnum.CoinCredit:
                    item.valueText.text = totalLog.coinCredit.ToString();
                    break;
                case (int)ItemEnum.EMoneyCredit:
                    item.valueText.text = totalLog.emoneyCredit.ToString();
                    break;
                case (int)ItemEnum.ServiceCredit:
                    item.valueText.text = totalLog.serviceCredit.ToString();
                    break;
                case (int)ItemEnum.TotalCredit:
                    item.valueText.text = totalLog.totalCredit.ToString();
                    break;
                case (int)ItemEnum.CreditUse:
                    item.valueText.text = totalLog.totalUseCredit.ToString();
                    break;
                case (int)ItemEnum.OngekiCreditUse:
                    // Per-title values come from the title sub-records of the same TotalLog, while
                    // the row above them holds the combined figure.
                    item.valueText.text = totalLog.titleDataOngeki.totalUseCredit.ToString();
                    break;
                case (int)ItemEnum.ChunithmCreditUse:
                    item.valueText.text = totalLog.titleDataChunithm.totalUseCredit.ToString();
                    break;
                case (int)ItemEnum.MaimaiCreditUse:
                    item.valueText.text = totalLog.titleDataMaimai.totalUseCredit.ToString();
                    break;
                case (int)ItemEnum.PlayNum:
                    item.valueText.text = totalLog.totalPlayNum.ToString();
                    break;
                case (int)ItemEnum.OngeiPlayNum:
                    item.valueText.text = totalLog.titleDataOngeki.totalPlayNum.ToString();
                    break;
                case (int)ItemEnum.ChunithmPlayNum:
                    item.valueText.text = totalLog.titleDataChunithm.totalPlayNum.ToString();
                    break;
                case (int)ItemEnum.MaimaiPlayNum:
                    item.valueText.text = totalLog.titleDataMaimai.totalPlayNum.ToString();
                    break;
                case (int)ItemEnum.EcoBonusNum:
                    item.valueText.text = totalLog.totalEcoBonusNum.ToString();
                    break;
                case (int)ItemEnum.OngekiEcoBonusNum:
                    item.valueText.text = totalLog.titleDataOngeki.totalEcoBonusNum.ToString();
                    break;
                case (int)ItemEnum.OngekiEcoBonusSupplyNum:
                    item.valueText.text = totalLog.titleDataOngeki.totalEcoBonusSupplyNum.ToString();
                    break;
                case (int)ItemEnum.ChunithmEcoBonusNum:
                    item.valueText.text = totalLog.titleDataChunithm.totalEcoBonusNum.ToString();
                    break;
                case (int)ItemEnum.MaimaiEcoBonusNum:
                    item.valueText.text = totalLog.titleDataMaimai.totalEcoBonusNum.ToString();
                    break;
                case (int)ItemEnum.PrintNum:
                    item.valueText.text = totalLog.totalPrintNum.ToString();
                    break;
                case (int)ItemEnum.OngekiPrintNum:
                    item.valueText.text = totalLog.titleDataOngeki.totalPrintNum.ToString();
                    break;
                case (int)ItemEnum.OngekiHoloPrintNum:
                    item.valueText.text = totalLog.titleDataOngeki.holoPrintNum.ToString();
                    break;
                case (int)ItemEnum.OngekiNormalPrintNum:
                    item.valueText.text = totalLog.titleDataOngeki.normalPrintNum.ToString();
                    break;
                case (int)ItemEnum.OngekiPrintSupplyNum:
                    item.valueText.text = totalLog.titleDataOngeki.totalPrintSupplyNum.ToString();
                    break;
                case (int)ItemEnum.OngekiHoloPrintSupplyNum:
                    item.valueText.text = totalLog.titleDataOngeki.holoPrintSupplyNum.ToString();
                    break;
                case (int)ItemEnum.OngekiNormalPrintSupplyNum:
                    item.valueText.text = totalLog.titleDataOngeki.normalPrintSupplyNum.ToString();
                    break;
                case (int)ItemEnum.ChunithmPrintNum:
                    item.valueText.text = totalLog.titleDataChunithm.totalPrintNum.ToString();
                    break;
                case (int)ItemEnum.MaimaiPrintNum:
                    item.valueText.text = totalLog.titleDataMaimai.totalPrintNum.ToString();
                    break;
                case (int)ItemEnum.MaimaiHoloPrintNum:
                    item.valueText.text = totalLog.titleDataMaimai.holoPrintNum.ToString();
                    break;
                case (int)ItemEnum.MaimaiNormalPrintNum:
                    item.valueText.text = totalLog.titleDataMaimai.normalPrintNum.ToString();
                    break;
                // 時間関係
                case (int)ItemEnum.RunningTime:
                    // Running time and total play time are shown with a day count and clamped to
                    // DisplayTimeMax.
                    item.valueText.text = formatTime(totalLog.totalRunningTime    , false);
                    break;
                case (int)ItemEnum.TotalPlayTime:
                    item.valueText.text = formatTime(totalLog.totalPlayTime       , false);
                    break;
                case (int)ItemEnum.AveragePlayTime:
                    // Average, longest and shortest play time use the hours-only format, in which
                    // days are folded into the hour count and nothing is clamped.
                    item.valueText.text = formatTime(totalLog.averagePlayTime     , true);
                    break;
                case (int)ItemEnum.LongestPlayTime:
                    item.valueText.text = formatTime(totalLog.longestPlayTime     , true);
                    break;
                case (int)ItemEnum.ShortestPlayTime:
                    item.valueText.text = formatTime(totalLog.shortestPlayTime    , true);
                    break;
            }
        }
        //--------------------------------------------------------------------------------
        /// <summary>
        /// 時間の文字列化
        /// </summary>
        private string formatTime(System.TimeSpan timeSpan, bool noDays)
        {
            // Setting Length to 0 empties the builder and keeps its capacity for the next call.
            _stringBuilder.Length   = 0;
            if (noDays)
            {
                // Days are added into hours. For example, 1 day 2:03:04 gives 26 hours, and the
                // padded fields give 26時間 3分 4秒. Hours past 99 simply grow wider than the
                // two-character field.
                _stringBuilder.AppendFormat("{0,2}時間{1,2}分{2,2}秒",
                    timeSpan.Hours + timeSpan.Days * 24,
                    timeSpan.Minutes,
                    timeSpan.Seconds);
            }
            else
            {
                // Only this branch clamps. For example, 12000 days is shown as 9999日23時間59分59秒.
                if (timeSpan > DisplayTimeMax)
                {
                    timeSpan    = DisplayTimeMax;
                }
                // The day count has no width, so it takes as many digits as it needs, up to four
                // after the clamp.
                _stringBuilder.AppendFormat("{0}日{1,2}時間{2,2}分{3,2}秒",
                    timeSpan.Days,
                    timeSpan.Hours,
                    timeSpan.Minutes,
                    timeSpan.Seconds);
            }
            // Each space, which can only come from the width padding, is doubled. For example, 5
            // minutes padded to " 5分" becomes "  5分", and 26時間 3分 4秒 becomes 26時間  3分  4秒.
            return _stringBuilder.ToString().Replace(" ", "  ");
        }
    };
};
