/*
 * Confirmation page: Yes clears the stored holo print count, which resets the remaining-ribbon
 * gauge computed from it, and goes back. No goes back unchanged. The label rows do nothing.
 */
namespace CardMaker.Common.TestMode
{
    public class TestModePagePrinterResetHolo : CardMaker.Common.TestMode.TestModePage
    {
        private enum ItemEnum
        {
            Label0 = 0,
            Label1 = 1,
            Yes = 2,
            No = 3,
        }

        protected override void onSelectItem(Item item, int index)
        {
            switch ((ItemEnum)index)
            {
                case ItemEnum.Yes:
                    ContextBase<CommonContext>.Instance.AMManager.Backup.Setting.clearHoloPrintCount();
                    finish(Result.GoBack);
                    break;

                case ItemEnum.No:
                    finish(Result.GoBack);
                    break;
            }
        }
    }
}
