/*
 * Defines the exchange that uploads a ClientBookkeeping record. The request struct carries the
 * record and a nonce that serialize renews before JSON encoding; the response carries a return
 * code and an API name. UpsertClientBookkeeping is the query a packet drives: getRequest supplies
 * the body and setResponse decodes the reply. The endpoint name is fixed, and its scrambled form
 * is cached in Safix.
 */
using System;

namespace CardMaker.Common
{
    [Serializable]
    public struct UpsertClientBookkeepingRequest
    {
        public static UpsertClientBookkeepingRequest create()
        {
            UpsertClientBookkeepingRequest instance = default(UpsertClientBookkeepingRequest);
            return instance;
        }
        public string serialize()
        {
            // Stores a new random nonce in this struct before encoding, so every send differs,
            // including a retry. Because request_ is a field of the query, the value stays there.
            nonce_ = NetPacketSerialize.RandomInt;
            return NetPacketSerialize.toJson(this);
        }
        public static UpsertClientBookkeepingRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertClientBookkeepingRequest>(str);
        }
        public int nonce_;
        public ClientBookkeeping clientBookkeeping;
    }
    [Serializable]
    public struct UpsertClientBookkeepingResponse
    {
        public static UpsertClientBookkeepingResponse create()
        {
            UpsertClientBookkeepingResponse instance = default(UpsertClientBookkeepingResponse);
            return instance;
        }
        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }
        public static UpsertClientBookkeepingResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertClientBookkeepingResponse>(str);
        }
        /// <summary>
        /// PacketUpsertClientBookkeeping counts only 1 as success.
        /// </summary>
        public int returnCode;
        public string apiName;
    }

    public class UpsertClientBookkeeping : CardMaker.Common.INetQuery, CardMaker.Common.IURLMangling
    {
        public UpsertClientBookkeeping()
        {
        }
        private const string URL_ = "UpsertClientBookkeepingApi";
        /// <summary>
        /// Static, so all instances share one cached scrambled name. It starts empty, so the first
        /// packet that uses scrambling computes it.
        /// </summary>
        private static string Safix_ = string.Empty;
        public UpsertClientBookkeepingRequest request_;
        public UpsertClientBookkeepingResponse response_;

        public string URL
        {
            get
            {
                return URL_;
            }
        }
        public string Safix
        {
            get
            {
                return Safix_;
            }
            set
            {
                Safix_ = value;
            }
        }
        public long UserID
        {
            get
            {
                return 0L;
            }
        }
        public bool Compress
        {
            get
            {
                return true;
            }
        }
        public string getRequest()
        {
            return request_.serialize();
        }
        public bool setResponse(string str)
        {
            // Null or empty text returns false and leaves response_ unchanged.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            response_ = UpsertClientBookkeepingResponse.deserialize(str);
            return true;
        }
    }
}
