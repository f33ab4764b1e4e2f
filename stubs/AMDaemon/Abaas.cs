// Stand-in for AMDaemon.Abaas.Log: error messages the game uploads, kept in memory.
using System.Collections.Generic;

namespace AMDaemon.Abaas
{
    public static class Log
    {
        static readonly List<string> messages_ = new List<string>();

        public static bool IsAvailable { get { return Core.IsReady; } }

        public static IReadOnlyList<string> Messages { get { return messages_; } }

        public static bool PutErrorMessage(string message)
        {
            messages_.Add(message);
            return true;
        }
    }
}
