// Stand-in for the daemon's own configuration: the AMDAEMON_* environment variables, read at each use.
using System;

namespace AMDaemon
{
    internal static class Settings
    {
        public static string Get(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>The game server address, or null when unset or not on this machine.</summary>
        public static Uri ServerUri
        {
            get
            {
                Uri uri;
                if (!Uri.TryCreate(Get("AMDAEMON_SERVER_URI", string.Empty), UriKind.Absolute, out uri) || !uri.IsLoopback) {
                    return null;
                }
                return uri;
            }
        }

        /// <summary>The card presented at each scan, or null for none.</summary>
        public static string AccessCode { get { return Get("AMDAEMON_ACCESS_CODE", null); } }

        public static uint AimeId { get { return uint.Parse(Get("AMDAEMON_AIME_ID", "1")); } }
    }
}
