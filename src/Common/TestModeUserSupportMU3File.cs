/*
 * Declares a test-mode page that adds no members to TestModePage.
 */
namespace CardMaker.Common
{
    public class TestModeUserSupportMU3File : TestMode.TestModePage
    {
    }
}
