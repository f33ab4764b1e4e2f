using System;
using UnityEngine;

namespace CardMaker.Common
{
    /// <summary>
    /// JSON of the packets, by the engine's rules: public fields of serializable types, arrays and
    /// lists of them.
    /// </summary>
    public static class NetPacketSerialize
    {
        private static System.Random random_ = new System.Random();

        public static string toJson<T>(T obj)
        {
            return JsonUtility.ToJson(obj);
        }

        public static T fromJson<T>(string json)
        {
            return JsonUtility.FromJson<T>(json);
        }

        /// <summary>
        /// A fresh non-negative number on every read, for the nonce of a request.
        /// </summary>
        public static int RandomInt
        {
            get
            {
                lock (random_)
                {
                    return random_.Next();
                }
            }
        }
    }
}
