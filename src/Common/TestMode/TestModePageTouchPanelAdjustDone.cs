/*
 * Declares a test-mode page that adds nothing to TestModePage.
 */
namespace CardMaker.Common.TestMode
{
    public class TestModePageTouchPanelAdjustDone : TestModePage
    {
    }
}
