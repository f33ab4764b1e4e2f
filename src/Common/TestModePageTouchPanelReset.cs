/*
 * A test-mode page with Yes and No items. Yes resets the touch calibration in Input, copies the
 * resulting axes into the backup settings and moves to the next page. No gets only the base
 * handling.
 */
using CardMaker.Common.AM;

namespace CardMaker.Common
{
    public class TestModePageTouchPanelReset : TestMode.TestModePage
    {
        public enum ItemEnum { 
            Yes,
            No
        }
        protected override void onSelectItem(TestMode.Item item, int index)
        {
            base.onSelectItem(item, index);
            switch (index) { 
                // Indexes are compared with the enum values, so the item order must match Yes = 0
                // and No = 1.
                case (int)ItemEnum.Yes:
                    Input.reset();
                    BackupSettting bs = ContextBase<CommonContext>.Instance.AMManager.Backup.Setting;
                    bs.TouchPanelAxisX = Input.getXX();
                    bs.TouchPanelAxisY = Input.getXY();
                    makeSiblingAndDie(_nextPagePrefab);
                    break;
            }
        }
    }
}
