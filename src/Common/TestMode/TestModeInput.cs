/*
 * Contract reporting, for each button, a trigger and an on-state, each as a bool.
 */
namespace CardMaker.Common.TestMode
{
    public interface TestModeInput
    {
        bool getTriggerOn(TestModeButton button);

        bool getStateOn(TestModeButton button);
    }
}
