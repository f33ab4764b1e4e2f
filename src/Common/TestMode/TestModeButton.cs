/*
 * Numbers five test mode buttons, Test at 0 through TestDecision at 4.
 */
namespace CardMaker.Common.TestMode
{
    public enum TestModeButton
    {
        Test,

        Service,

        TestForward,

        TestBackward,

        TestDecision
    }
}
