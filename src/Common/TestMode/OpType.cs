/*
 * Numbers eight test mode operation kinds, None at 0 through UpDownLeftRight at 7.
 */
namespace CardMaker.Common.TestMode
{
    public enum OpType
    {
        None,

        Select,

        TestExit,

        TestServiceExit,

        TestContinue,

        TestServiceAbort,

        UpDown,

        UpDownLeftRight
    }
}
