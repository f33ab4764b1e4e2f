/*
 * Printer status page plus static helpers that the top page also uses. The helpers format the
 * printer status, the colour ribbon remainder and the holo ribbon gauge. The gauge is built from
 * the backed-up holo print count. Row values come from the PrinterInfo of the Scene_TestMode
 * object located in Start.
 */
using UnityEngine;
namespace CardMaker.Common.TestMode
{
    public class TestModePagePrinter : TestModePage
    {
        /// <summary>
        /// Values are row indexes; row 1 has no entry and is not updated.
        /// </summary>
        private enum ItemEnum
        {
            PrinterStatus  = 0,
            ColorInkRibbon = 2,
            HoloInkRibbon  = 3,
        }
        /// <summary>
        /// Prints represented by one gauge block; MaxBlocks is the gauge width.
        /// </summary>
        public const int NumBlock = 50;
        public const int MaxBlocks = 4;
        public const int FontSize = 21;
        private Scene_TestMode scene_;

        public static int getRemainHoloCount()
        {
            var backupSetting = ContextBase<CommonContext>.Instance.AMManager.Backup.Setting;
            // Holo capacity is fixed at HoloRibbonPrintCount prints. A negative stored count is treated as 0, and
            // the result is clamped so it never goes below 0.
            int remainingCount = Mathf.Max(CommonStatic.HoloRibbonPrintCount -
                                           Mathf.Max(backupSetting.HoloPrintCount, 0), 0);

            return remainingCount;
        }

        public static int getRemainHoloRibbon()
        {
            // Returns 0 when the shared context has not been created yet.
            if (!ContextBase<CommonContext>.Exists)
            {
                return 0;
            }

            int remainingCount = getRemainHoloCount();
            // Integer division plus one rounds up to a block, capped at four. For example, 120
            // remaining gives 3 blocks, 1 gives 1, 200 gives 4, and 0 gives 0.
            int remainingRibbon = (0 < remainingCount) ?
                Mathf.Min(remainingCount / NumBlock + 1, MaxBlocks) :
                0;

            return remainingRibbon;
        }

        public static void setPrinterStatus(Item item, PrintLib.PRINTCNT2 printCount)
        {
            item.valueText.fontSize = FontSize;

            // Status 0 is good; other values map to a main and sub code, and the sub code is shown
            // only when positive, such as "BAD 5-2" or "BAD 5".
            if (0 == printCount.status_)
            {
                item.valueText.text = "GOOD";
            }
            else
            {
                PrintLib.convertToGameError(out int mainCode,
                                            out int subCode,
                                            out string mainMessage,
                                            out string subMessage,
                                            printCount.status_);

                if (0 < subCode)
                {
                    item.valueText.text = string.Format("BAD {0}-{1}", mainCode, subCode);
                }
                else
                {
                    item.valueText.text = string.Format("BAD {0}", mainCode);
                }
            }
        }

        public static void setColorRibbonStatus(Item item, PrintLib.PRINTCNT2 printCount)
        {
            item.valueText.fontSize = FontSize;

            item.valueText.text = string.Format("残量 {0}", printCount.ribbonRemain_);
        }

        public static void setHoloRibbonStatus(Item item, int status)
        {
            item.valueText.fontSize = FontSize;

            // While the printer reports a nonzero status, the holo row is left blank.
            if (0 != status)
            {
                item.valueText.text = string.Empty;
            }
            else
            {
                int remainingRibbon = getRemainHoloRibbon();
                char[] ribbon = new char[] { '■', '■', '■', '■' };

                // Slots from remainingRibbon upward are blanked; 2 remaining gives two filled
                // blocks and two spaces.
                for (int i = remainingRibbon; i < TestModePagePrinter.MaxBlocks; i++)
                {
                    ribbon[i] = ' ';
                }

                item.valueText.text = new string(ribbon);
            }
        }

        private void Awake()
        {
            base.Awake();

            // Here the input is assigned after base.Awake, so test-mode buttons are read through
            // the JVS mapping in KariTestModeInput.
            input = new KariTestModeInput();
        }

        private void Start()
        {
            scene_ = GameObject.Find( "Scene_TestMode" ).GetComponent<Scene_TestMode>();
        }

        protected override void onUpdateItem( Item item , int index )
        {
            switch( (ItemEnum)index )
            {
            case ItemEnum.PrinterStatus:
                setPrinterStatus( item , scene_.PrinterInfo );
                break;
            case ItemEnum.ColorInkRibbon:
                setColorRibbonStatus( item , scene_.PrinterInfo );
                break;
            case ItemEnum.HoloInkRibbon:
                setHoloRibbonStatus( item , scene_.PrinterInfo.status_ );
                break;
            }
        }

        public override void onFinishChild( Result result )
        {
            base.onFinishChild( result );

            if( Result.GoToSystemTest == result )
            {
                return;
            }
        }
    }
}
