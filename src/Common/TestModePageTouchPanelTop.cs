/*
 * A touch panel test-mode menu page that draws lines with the input test page's LineDrawer. The
 * drawer is created in Start, updated in onUpdate, drawn in OnRenderObject and destroyed in
 * onDestroy. Item selection goes only through the base handling.
 */
using UnityEngine;


namespace CardMaker.Common
{
    public class TestModePageTouchPanelTop : TestMode.TestModePage
    {
        public enum ItemEnum { 
            Adjust,
            InitToDefault,
            Exit
        }

        TestMode.TestModePageInputTest.LineDrawer lineDrawer_;

        void Start()
        {
            lineDrawer_ = new TestMode.TestModePageInputTest.LineDrawer(transform);
        }

        protected override void onDestroy()
        {
            base.onDestroy();

            // The null check lets onDestroy run safely after the drawer has already been released.
            if (lineDrawer_ != null) {
                lineDrawer_.destroy();
                lineDrawer_ = null;
            }
        }

        protected override void onUpdate()
        {
            base.onUpdate();
            lineDrawer_.update();
        }

        protected override void onSelectItem(TestMode.Item item, int index)
        {
            base.onSelectItem(item, index);
        }

        void OnRenderObject()
        {
            lineDrawer_.draw(transform);
        }
    }
}
