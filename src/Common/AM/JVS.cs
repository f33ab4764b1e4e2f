using AMDaemon;

namespace CardMaker.Common.AM
{
    /// <summary>
    /// The cabinet's Test and Service buttons, read once per execute so a press shows as a trigger
    /// for exactly one frame.
    /// </summary>
    public class JVS
    {
        public enum Button
        {
            Invalid = -1,
            Test,
            Service,
        }

        const int NumButtons = 2;

        bool[] on_ = new bool[NumButtons];
        bool[] trigger_ = new bool[NumButtons];

        public JVS()
        {
        }

        public void execute()
        {
            for (int i = 0; i < NumButtons; ++i)
            {
                bool on = Jvs.IsOn(toSwitch((Button)i));
                trigger_[i] = on && !on_[i];
                on_[i] = on;
            }
        }

        public void terminate()
        {
        }

        /// <summary>
        /// True on the frame the button went down.
        /// </summary>
        public bool getTriggerOn(Button button)
        {
            return (Button.Invalid != button) && trigger_[(int)button];
        }

        /// <summary>
        /// True while the button is held.
        /// </summary>
        public bool getRawState(Button button)
        {
            return (Button.Invalid != button) && on_[(int)button];
        }

        static JvsSwitch toSwitch(Button button)
        {
            return (Button.Service == button) ? JvsSwitch.Service : JvsSwitch.Test;
        }
    }
}
