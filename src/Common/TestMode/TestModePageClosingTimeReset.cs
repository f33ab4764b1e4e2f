/*
 * Handles the confirm step for resetting the closing time. Selecting the "はい" item clears and
 * saves the closing time held in the AM manager's backup, tells the parent closing-time page to
 * reload its data, and then replaces this page with the next page prefab.
 */
using UnityEngine;

namespace CardMaker.Common.TestMode
{
    /// <summary>
    /// 決算時間初期化
    /// </summary>
    public class TestModePageClosingTimeReset : TestModePage
    {
        public TestModePageClosingTimeReset()
        {
        }

        protected override void onSelectItem(Item item, int index)
        {
            base.onSelectItem(item, index);

            // Items are matched by their displayed label text, not by index, so renaming the label
            // stops the reset from running.
            switch (item.labelText.text)
            {
                case "はい":
                    if (this.parent != null)
                    {
                        // The reset runs only when this page was opened from a
                        // TestModePageClosingTime; with any other parent, selecting the item does
                        // nothing.
                        var parent = this.parent as TestModePageClosingTime;
                        if (parent != null)
                        {
                            var backup = ContextBase<CommonContext>.Instance.AMManager.Backup;
                            if (backup != null)
                            {
                                backup.ClosingTime.clear();
                                // Saving right after clearing writes the cleared value to the
                                // backup.
                                backup.ClosingTime.save();

                                // The parent reloads only after the save, so it shows the reset
                                // value when this page is replaced.
                                parent.initData();
                                this.makeSiblingAndDie(_nextPagePrefab);
                            }
                        }
                    }
                    break;
            }
        }
    }
}
