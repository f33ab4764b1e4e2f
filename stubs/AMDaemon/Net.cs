// Stand-in for AMDaemon.NetConfig, NetDelivery and LanInstall: network settings the game writes and reads, and a cabinet that is its own install server.
namespace AMDaemon
{
    public static class NetConfig
    {
        public static int TimeOutInMSec = 5000;
        public static string ClientId = string.Empty;
        public static bool UseTLS;
        public static int MaxRetry = 3;
        public static float RetryWaitInSec = 1f;
    }

    public static class NetDelivery
    {
        /// <summary>No delivered update waits to be installed.</summary>
        public static bool IsExitNeeded { get { return false; } }
    }

    public static class LanInstall
    {
        /// <summary>A lone cabinet serves its own installs.</summary>
        public static bool IsServer { get { return true; } }

        public static int ServerCount { get { return 0; } }

        public static bool IsExitNeeded { get { return false; } }
    }
}
