/*
 * Printer information page showing the serial, firmware versions, usage counters and up to 15
 * error-log rows. onCreate finds child objects log0 to log14 and resets every row to placeholders.
 * onUpdateItem then refreshes rows from PrintLib and from the PrinterInfo of the Scene_TestMode
 * object located in Start. Updating the ErrorLog row shows as many log rows as the scene reports
 * errors and hides the rest.
 */
using System.Text;
using UnityEngine;
using CardMaker.Common.TestMode;

namespace CardMaker.Common
{
    public class TestModePagePrinterInfo : TestModePage
    {
        /// <summary>
        /// Values are item-list indexes; gaps such as 1 and 6 are rows this page never writes.
        /// </summary>
        private enum ItemEnum
        {
            Serial  = 0,
            BootFirm = 2,
            MainFirm = 3,
            ParamTable = 4,
            RFIDAppFirm = 5,
            PrintCount0 = 7,
            PrintCount1 = 8,
            CutterCount = 9,
            HeadCount = 10,
            HoloHeadCount = 11,
            ErrorLog = 12,
        }

        private const int MaxErrorLog = 15;

        /// <summary>
        /// Placeholder for text fields, while Zero is used for counters.
        /// </summary>
        private const string Empty = "----";
        private const string Zero = "0";
        private Scene_TestMode scene_ = null;
        private TestModePagePrinterErrorLog[] errorLog_ = new TestModePagePrinterErrorLog[MaxErrorLog];

        private void Start()
        {
            scene_ = GameObject.Find("Scene_TestMode").GetComponent<Scene_TestMode>();
        }

        protected override void onCreate()
        {
            base.onCreate();

            var sb = new StringBuilder();

            for (int i = 0; i < MaxErrorLog; ++i)
            {
                // Resets the shared builder so each name is built fresh.
                sb.Length = 0;
                var path = sb.AppendFormat("log{0}", i).ToString();
                // Each child logN must exist; a missing one makes Find return null and
                // GetComponent throw.
                errorLog_[i] = transform.Find(path).GetComponent<TestModePagePrinterErrorLog>();
            }

            // clear runs after the lookup because it hides the rows just found.
            clear();
        }

        private void clear()
        {
            _itemList[(int)ItemEnum.Serial ].valueText.text = Empty;
            _itemList[(int)ItemEnum.BootFirm].valueText.text = Empty;
            _itemList[(int)ItemEnum.MainFirm].valueText.text = Empty;
            _itemList[(int)ItemEnum.ParamTable].valueText.text = Empty;
            _itemList[(int)ItemEnum.RFIDAppFirm].valueText.text = Empty;

            _itemList[(int)ItemEnum.PrintCount0].valueText.text = Zero;
            _itemList[(int)ItemEnum.PrintCount1].valueText.text = Zero;
            _itemList[(int)ItemEnum.CutterCount].valueText.text = Zero;
            _itemList[(int)ItemEnum.HeadCount].valueText.text = Zero;
            _itemList[(int)ItemEnum.HoloHeadCount].valueText.text = Zero;

            for (int i = 0; i < MaxErrorLog; ++i)
            {
                errorLog_[i].gameObject.SetActive(false);
            }
        }

        private void setCount(Item item, ItemEnum id)
        {
            PrintLib.PRINTCNT2 printInfo = scene_.PrinterInfo;

            switch(id)
            {
            case ItemEnum.PrintCount0:
                item.valueText.text = printInfo.printCounter0_.ToString();
                break;
            case ItemEnum.PrintCount1:
                item.valueText.text = printInfo.printCounter1_.ToString();
                break;
            case ItemEnum.CutterCount:
                item.valueText.text = printInfo.cutterCount_.ToString();
                break;
            case ItemEnum.HeadCount:
                item.valueText.text = printInfo.headCount_.ToString();
                break;
            case ItemEnum.HoloHeadCount:
                item.valueText.text = printInfo.holoHeadCount_.ToString();
                break;
            }
        }
        
        private void setErrorLog()
        {
            int i = 0;
            // Shows the first PrinterErrorNum rows, which must not exceed MaxErrorLog or the index
            // runs past the array.
            for (; i < scene_.PrinterErrorNum; ++i)
            {
                errorLog_[i].gameObject.SetActive(true);
                errorLog_[i].set(scene_.getPrinterErrorLog(i));
            }

            // Continues from where the first loop stopped; with 3 errors, log0 to log2 show and
            // log3 to log14 are hidden.
            for (; i < errorLog_.Length; ++i)
            {
                errorLog_[i].gameObject.SetActive(false);
            }
        }

        protected override void onUpdateItem(Item item , int index)
        {
            base.onUpdateItem(item , index);
            
            PrintLib.PRINTCNT2 printInfo = scene_.PrinterInfo;
            PrintLib printLib = ContextBase<CommonContext>.Instance.PrintLib;

            switch ((ItemEnum)index)
            {
            case ItemEnum.Serial:
                {
                    // Null or empty strings display as "----".
                    item.valueText.text = string.IsNullOrEmpty(printLib.Serial) ?
                        Empty :
                        printLib.Serial;
                }
                break;
            case ItemEnum.BootFirm:
                {
                    item.valueText.text = string.IsNullOrEmpty(printLib.BootFirmware) ?
                        Empty :
                        printLib.BootFirmware;
                }
                break;
            case ItemEnum.MainFirm:
                {
                    item.valueText.text = string.IsNullOrEmpty(printLib.MainFirmware) ?
                        Empty :
                        printLib.MainFirmware;
                }
                break;
            case ItemEnum.ParamTable:
                {
                    item.valueText.text = string.IsNullOrEmpty(printLib.PrintParameterTable) ?
                        Empty :
                        printLib.PrintParameterTable;
                }
                break;
            case ItemEnum.RFIDAppFirm:
                {
                    // Shown as lowercase hexadecimal with no placeholder, so a value of 0x1A2B
                    // reads "1a2b" and 0 reads "0".
                    item.valueText.text = System.Convert.ToString((long)printLib.RFIDAppFirmware, 16);
                }
                break;

            case ItemEnum.PrintCount0:
            case ItemEnum.PrintCount1:
            case ItemEnum.CutterCount:
            case ItemEnum.HeadCount:
            case ItemEnum.HoloHeadCount:
                setCount(item, (ItemEnum)index);
                break;

            case ItemEnum.ErrorLog:
                // The log rows refresh only when the ErrorLog row itself is updated.
                setErrorLog();
                break;
            }
        }
    }
}
