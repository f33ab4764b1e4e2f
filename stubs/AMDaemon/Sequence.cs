// Stand-in for AMDaemon.Sequence: whether a play sequence (per player) or the test sequence is open.
namespace AMDaemon
{
    public static class Sequence
    {
        static readonly bool[] playing_ = new bool[1];

        public static bool IsTest { get; private set; }

        public static bool IsPlaying(int player)
        {
            return playing_[player];
        }

        public static bool BeginPlay(int player)
        {
            playing_[player] = true;
            return true;
        }

        public static bool EndPlay(int player)
        {
            playing_[player] = false;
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
