// Stand-in for AMDaemon.Network: the power-on and test-mode network tests, each a real TCP connect to the configured server address.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace AMDaemon
{
    public enum NetworkTestItem
    {
        Sntp,
        AllnetAuth,
        OnlineHealth,
        Tracert,
        Ping,
    }

    public enum TestResult
    {
        OK,
        NG,
        NA,
        Ignored,
    }

    public static class NetworkTestItemExtension
    {
        public static string ToText(this NetworkTestItem item)
        {
            switch (item) {
            case NetworkTestItem.AllnetAuth: return "ALL.NET AUTH";
            case NetworkTestItem.OnlineHealth: return "ONLINE HEALTH";
            default: return item.ToString().ToUpperInvariant();
            }
        }
    }

    /// <summary>
    /// One run of the tests. The stand-in has one item to try, AllnetAuth: it connects to the host
    /// and port of AMDAEMON_SERVER_URI and is OK when the connection is taken, NG otherwise.
    /// </summary>
    public sealed class NetworkTestInfo
    {
        const int ConnectTimeoutMSec = 3000;

        static readonly NetworkTestItem[] items_ = { NetworkTestItem.AllnetAuth };

        /// <summary>Null until the run is started.</summary>
        readonly Task<bool> connect_;

        internal NetworkTestInfo(bool start)
        {
            if (start) {
                Uri uri = Settings.ServerUri;
                connect_ = (null == uri) ? Task.FromResult(false) : tryConnect(uri);
            }
        }

        public NetworkTestItem[] AvailableItems { get { return items_; } }

        public int AvailableItemCount { get { return items_.Length; } }

        public bool IsCompleted { get { return null != connect_ && connect_.IsCompleted; } }

        /// <summary>A loopback connection takes no router.</summary>
        public int Hops { get { return 0; } }

        public bool IsBusy(NetworkTestItem item)
        {
            return null != connect_ && !connect_.IsCompleted;
        }

        public bool IsDone(NetworkTestItem item)
        {
            return IsCompleted;
        }

        public TestResult GetResult(NetworkTestItem item)
        {
            if (!IsCompleted) {
                return TestResult.NA;
            }
            return connect_.Result ? TestResult.OK : TestResult.NG;
        }

        static async Task<bool> tryConnect(Uri uri)
        {
            using (var client = new TcpClient()) {
                try {
                    Task connect = client.ConnectAsync(uri.Host, uri.Port);
                    return (connect == await Task.WhenAny(connect, Task.Delay(ConnectTimeoutMSec))) && client.Connected;
                } catch (SocketException) {
                    return false;
                }
            }
        }
    }

    public static class Network
    {
        static NetworkTestInfo powerOnTestInfo_;
        static NetworkTestInfo testInfo_ = new NetworkTestInfo(false);

        /// <summary>Started at its first reading, as the cabinet starts it at power-on.</summary>
        public static NetworkTestInfo PowerOnTestInfo
        {
            get
            {
                if (null == powerOnTestInfo_) {
                    powerOnTestInfo_ = new NetworkTestInfo(true);
                }
                return powerOnTestInfo_;
            }
        }

        /// <summary>The test-mode run; not started until StartTest.</summary>
        public static NetworkTestInfo TestInfo { get { return testInfo_; } }

        public static bool StartTest()
        {
            testInfo_ = new NetworkTestInfo(true);
            return true;
        }
    }
}
