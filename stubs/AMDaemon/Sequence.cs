// Stand-in for AMDaemon.Sequence: whether a play sequence (per player) or the test sequence is open.
namespace AMDaemon
{
    public static class Sequence
    {
        public static bool IsTest { get; private set; }

        /// <summary>Nothing here begins a play sequence.</summary>
        public static bool IsPlaying(int player)
        {
            return false;
        }

        public static bool EndPlay(int player)
        {
            return true;
        }

        public static bool BeginTest()
        {
            IsTest = true;
            return true;
        }

        public static bool EndTest()
        {
            IsTest = false;
            return true;
        }

        /// <summary>No sequence counts are kept, so there is nothing to clear.</summary>
        public static void ClearBackup()
        {
        }
    }
}
