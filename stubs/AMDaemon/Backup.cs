// Stand-in for AMDaemon.Backup: the cabinet's backup memory, here records kept in memory for the run.
using System.Collections.Generic;

namespace AMDaemon
{
    public static class Backup
    {
        static readonly Dictionary<int, object> records_ = new Dictionary<int, object>();

        /// <summary>Backup memory is there once the daemon is ready.</summary>
        public static bool IsReady { get { return Core.IsReady; } }

        /// <summary>The record kept under id, made new at its first use.</summary>
        public static T GetRecord<T>(int id) where T : class, new()
        {
            object record;
            if (!records_.TryGetValue(id, out record)) {
                record = new T();
                records_.Add(id, record);
            }
            return (T)record;
        }

        /// <summary>A test's call: forgets the record kept under id, as a fresh run finds it.</summary>
        public static void ClearRecord(int id)
        {
            records_.Remove(id);
        }
    }
}
