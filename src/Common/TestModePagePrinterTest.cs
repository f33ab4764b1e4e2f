/*
 * Test-print page showing printer counters, with Yes to print a sample and No to go back. state_
 * moves from Init to ReadyPrint when printInit builds the query and pauses error-log polling.
 * onUpdate submits the request until it is accepted, moving to Print. When the future is ready, a
 * success increments the holo print count and a failure is logged. PrintLib is then cleared,
 * polling resumes and state returns to Init. Yes and No are selectable only in Init, and Yes also
 * needs printer status 0.
 */
using UnityEngine;

namespace CardMaker.Common
{
    public class TestModePagePrinterTest : CardMaker.Common.TestMode.TestModePage
    {
        private enum ItemEnum
        {
            PrintCount0 = 0,
            PrintCount1  = 1,
            CutterCount  = 2,
            HeadCount    = 3,
            HoloHeadCount = 4,
            Yes = 9,
            No = 10,
        }
        
        /// <summary>
        /// 0 is idle; both the Yes/No rules and printInit test state_ against 0.
        /// </summary>
        private const int State_Init = 0;
        private const int State_ReadyPrint = 1;
        private const int State_Print = 2;
        private const float UpdateTime = 0.25f;

        private int state_ = 0;
        private Scene_TestMode scene_ = null;
        private PrintLib.PrintQuery query_ = null;
        private Future.Future<PrintLib.IQuery> future_;

        private void Start()
        {
            scene_ = GameObject.Find( "Scene_TestMode" ).GetComponent<Scene_TestMode>();
        }

        protected override void onCreate()
        {
            base.onCreate();

            clear();

            // Both buttons start unselectable, and onUpdateItem enables them once conditions
            // allow.
            _itemList[(int)ItemEnum.Yes].state = CardMaker.Common.TestMode.Item.State.UnselectableTemp;
            _itemList[(int)ItemEnum.No].state = CardMaker.Common.TestMode.Item.State.UnselectableTemp;
        }

        private void clear()
        {
            _itemList[(int)ItemEnum.PrintCount0].valueText.text = "0";
            _itemList[(int)ItemEnum.PrintCount1].valueText.text = "0";
            _itemList[(int)ItemEnum.CutterCount].valueText.text = "0";
            _itemList[(int)ItemEnum.HeadCount].valueText.text = "0";
            _itemList[(int)ItemEnum.HoloHeadCount].valueText.text = "0";
        }

        private void setCount(CardMaker.Common.TestMode.Item item, ItemEnum id)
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

        protected override void onUpdate()
        {
            switch(state_)
            {
                case State_ReadyPrint:
                    {
                        // A rejected request is retried on every frame; future_ is only trusted
                        // after Success.
                        var result = ContextBase<CommonContext>.Instance.PrintLib.addRequest(out future_, query_);
                        if (PrintLib.Result.Success == result)
                        {
                            state_ = State_Print;
                        }
                    }
                    break;

                case State_Print:
                    if (future_.IsReady)
                    {
                        var context = ContextBase<CommonContext>.Instance;
                        // Result 0 counts as a successful print and adds one holo print, lowering
                        // the gauge from TestModePagePrinter.getRemainHoloCount.
                        if (0 == query_.Result)
                        {
                            context.AMManager.Backup.Setting.incrementHoloPrintCount();
                        }
                        else
                        {
                            int mainCode;
                            int subCode;
                            string mainMessage;
                            string subMessage;
                            // Failures are converted to main and sub codes and sent as an
                            // error-log message.
                            PrintLib.convertToGameError(    out mainCode,
                                                            out subCode,
                                                            out mainMessage,
                                                            out subMessage,
                                                            query_.Result);
                            var sb = context.StringBuilder;
                            var errorLog = sb.AppendFormat( "Error in the test mode: main:{0} sub:{1} msg:{2}" ,
                                                            mainCode,
                                                            subCode,
                                                            mainMessage)
                                             .ToString();

                            CommonContext.putErrorLogToAbaas(errorLog);
                        }

                        var printer = context.PrintLib;
                        // The printer library is cleared before the query is dropped and the page
                        // goes idle.
                        printer.clear();

                        query_ = null;

                        // Resumes the error-log polling that printInit paused.
                        scene_.startGetPrinterErrorLog();
                        state_ = State_Init;
                    }
                    break;
            }
        }

        protected override void onUpdateItem(CardMaker.Common.TestMode.Item item, int index)
        {
            base.onUpdateItem(item, index);

            switch ((ItemEnum)index)
            {
            case ItemEnum.PrintCount0:
            case ItemEnum.PrintCount1:
            case ItemEnum.CutterCount:
            case ItemEnum.HeadCount:
            case ItemEnum.HoloHeadCount:
                setCount(item, (ItemEnum)index);
                break;
            case ItemEnum.Yes:
                // Yes is offered only once the scene is found, the printer reports status 0 and no
                // print is in progress.
                if (null != scene_ && ( 0 == scene_.PrinterInfo.status_ && 0 == state_))
                {
                    item.state = CardMaker.Common.TestMode.Item.State.Selectable;
                }
                else
                {
                    item.state = CardMaker.Common.TestMode.Item.State.UnselectableTemp;
                }
                break;
            case ItemEnum.No:
                if(0 == state_)
                {
                    item.state = CardMaker.Common.TestMode.Item.State.Selectable;
                }
                else
                {
                    item.state = CardMaker.Common.TestMode.Item.State.UnselectableTemp;
                }
                break;
            }
        }

        protected override void onSelectItem(CardMaker.Common.TestMode.Item item, int index)
        {
            switch((ItemEnum)index)
            {
                case ItemEnum.Yes:
                    // isSelectable reflects the state that onUpdateItem last set, so a busy print
                    // ignores presses.
                    if(item.isSelectable)
                    {
                        printInit();
                    }
                    break;
                case ItemEnum.No:
                    if(item.isSelectable)
                    {
                        finish(Result.GoBack);
                    }
                    break;
            }
        }

        private void printInit()
        {
            // Re-checks the same conditions as the Yes row, so a stale selection cannot start a
            // second print.
            if (null == scene_ || 0 != scene_.PrinterInfo.status_ || 0 != state_)
            { 
                return; 
            }

            query_ = new PrintLib.PrintQuery(true, false);

            // The sample holo and photo images are loaded from Resources and instantiated before
            // being handed to the query.
            var holo = UnityEngine.Object.Instantiate(Resources.Load<Texture2D>("Common/test_holo"));
            var photo = UnityEngine.Object.Instantiate(Resources.Load<Texture2D>("Common/test_image"));

            query_.copyTexture(photo);
            query_.copyTextureHolo(holo);

            // Polling stays paused until onUpdate sees the print finish and restarts it.
            scene_.stopGetPrinterErrorLog();

            // The next onUpdate submits the query.
            state_ = State_ReadyPrint;
        }
    }
}
