// Stand-in for the cabinet's JVS input board as AMDaemon reports it: no switch is on unless a test sets one.
namespace AMDaemon
{
    public enum JvsSwitch
    {
        Test,
        Service,
    }

    public static class Jvs
    {
        static readonly bool[] on_ = new bool[2];

        public static bool IsOn(JvsSwitch sw)
        {
            return on_[(int)sw];
        }

        /// <summary>A test's hand on a switch.</summary>
        public static void SetSwitch(JvsSwitch sw, bool on)
        {
            on_[(int)sw] = on;
        }
    }
}
