/*
 * Defines the exchange that fetches a server address for each title. GetGameConnect holds a
 * request struct and a response struct. The request's serialize stamps a fresh random nonce before
 * JSON encoding. The response holds a count and a list of GameConnect entries, each with a model
 * kind, a type and a title URI. A packet calls getRequest to get the body, then hands the reply
 * text to setResponse, which decodes it into response_.
 */
using System;

namespace CardMaker.Common
{
    [Serializable]
    public class GameConnect
    {
        public GameConnect() { }
        public static GameConnect create()
        {
            GameConnect instance = new GameConnect();
            return instance;
        }
        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }
        public static GameConnect deserialize(string str)
        {
            return NetPacketSerialize.fromJson<GameConnect>(str);
        }
        public int modelKind;
        public int type;
        public string titleUri;
    }
    [Serializable]
    public struct GetGameConnectRequest
    {
        public static GetGameConnectRequest create()
        {
            GetGameConnectRequest instance = default(GetGameConnectRequest);
            return instance;
        }
        public string serialize()
        {
            // The nonce is written into this struct before encoding, so each call sends a
            // different value, including a retry that calls getRequest again. Because request_ is
            // a field of the query, the new nonce stays there.
            nonce_ = NetPacketSerialize.RandomInt;
            return NetPacketSerialize.toJson(this);
        }
        public static GetGameConnectRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<GetGameConnectRequest>(str);
        }
        public int nonce_;
        public int type;
        public int version;
    }
    [Serializable]
    public struct GetGameConnectResponse
    {
        public static GetGameConnectResponse create()
        {
            GetGameConnectResponse instance = default(GetGameConnectResponse);
            return instance;
        }
        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }
        public static GetGameConnectResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<GetGameConnectResponse>(str);
        }
        /// <summary>
        /// The count of entries the reader walks; it is read apart from the array's own length.
        /// </summary>
        public int length;
        public GameConnect[] gameConnectList;
    }
    public class GetGameConnect : CardMaker.Common.INetQuery, CardMaker.Common.IURLMangling
    {
        private const string URL_ = "GetGameConnectApi";
        /// <summary>
        /// Static, so the scrambled name is worked out once and shared by every GetGameConnect.
        /// </summary>
        private static string Safix_ = string.Empty;
        public GetGameConnectRequest request_;
        public GetGameConnectResponse response_;

        public GetGameConnect()
        {
        }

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
            // Null or empty text returns false without touching response_, and the packet turns
            // that into a decode error.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            response_ = GetGameConnectResponse.deserialize(str);
            return true;
        }
    }
}
