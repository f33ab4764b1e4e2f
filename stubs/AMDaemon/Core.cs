// Stand-in for AMDaemon.Core: the daemon's life cycle, ready after a few Execute calls.
namespace AMDaemon
{
    public enum NextProcess
    {
        Normal,
    }

    public static class Core
    {
        const int ExecutesUntilReady = 3;

        static int executeCount_;

        public static bool IsReady { get { return ExecutesUntilReady <= executeCount_; } }

        /// <summary>One tick of the daemon: counts towards ready and lets the card reader units work.</summary>
        public static void Execute()
        {
            if (!IsReady) {
                executeCount_++;
                if (IsReady) {
                    global::System.Console.WriteLine("AMDaemon: ready");
                }
                return;
            }
            foreach (AimeUnit unit in Aime.Units) {
                unit.execute();
            }
        }

        /// <summary>The machine is not the stand-in's to restart; the game quits itself right after.</summary>
        public static void Reboot()
        {
        }

        /// <summary>No process follows here; the game quits itself right after.</summary>
        public static void Kill(NextProcess next)
        {
        }
    }
}
