/*
 * Defines the exchange that registers a terminal's settings. ClientSetting holds the place,
 * client, region and board identifiers along with the ROM and data versions. The request wraps it
 * with a nonce set on each serialize, and the response returns a code and an API name.
 * UpsertClientSetting is the query object a packet drives through getRequest and setResponse; its
 * endpoint name is fixed and the scrambled form is cached in the static Safix.
 */
using System;

namespace CardMaker.Common
{
    /// <summary>
    /// A value type: assigning it to a request copies it, so later edits to the original do not
    /// reach the request.
    /// </summary>
    [Serializable]
    public struct ClientSetting
    {
        public static ClientSetting create()
        {
            ClientSetting instance = default(ClientSetting);
            return instance;
        }
        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }
        public static ClientSetting deserialize(string str)
        {
            return NetPacketSerialize.fromJson<ClientSetting>(str);
        }
        public int placeId;
        public string clientId;
        public string placeName;
        public int regionId;
        public string regionName;
        public int allNetId;
        public string bordId;
        public string romVersion;
        public string dataVersion;
        public int dumpFileNum;
    }
    [Serializable]
    public struct UpsertClientSettingRequest
    {
        public static UpsertClientSettingRequest create()
        {
            UpsertClientSettingRequest instance = default(UpsertClientSettingRequest);
            return instance;
        }
        public string serialize()
        {
            // A new random nonce is written before encoding, so a retry that calls getRequest
            // again sends a different value, and the field keeps the latest one.
            nonce_ = NetPacketSerialize.RandomInt;
            return NetPacketSerialize.toJson(this);
        }
        public static UpsertClientSettingRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertClientSettingRequest>(str);
        }
        public int nonce_;
        public ClientSetting clientSetting;
    }
    [Serializable]
    public struct UpsertClientSettingResponse
    {
        public static UpsertClientSettingResponse create()
        {
            UpsertClientSettingResponse instance = default(UpsertClientSettingResponse);
            return instance;
        }
        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }
        public static UpsertClientSettingResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertClientSettingResponse>(str);
        }
        /// <summary>
        /// PacketUpsertClientSetting accepts only 1; any other value makes it report Error.
        /// </summary>
        public int returnCode;
        public string apiName;
    }
    public class UpsertClientSetting : CardMaker.Common.INetQuery, CardMaker.Common.IURLMangling
    {
        public UpsertClientSetting()
        {
        }
        private const string URL_ = "UpsertClientSettingApi";
        /// <summary>
        /// Shared by all instances and empty at the start, so the first packet that uses scrambling
        /// for this endpoint computes it.
        /// </summary>
        private static string Safix_ = string.Empty;
        public UpsertClientSettingRequest request_;
        public UpsertClientSettingResponse response_;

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
            // Null or empty text returns false, which the packet reports as a decode error.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            response_ = UpsertClientSettingResponse.deserialize(str);
            return true;
        }
    }
}
