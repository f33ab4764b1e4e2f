/*
 * Defines the exchange that fetches terminal settings from the server. The request carries a place
 * ID and a client ID, plus a random nonce set at serialize time. The response wraps a GameSetting
 * along with two flags. GetGameSetting is the query object a packet drives: getRequest produces
 * the JSON body and setResponse decodes the reply into response_. GameSetting.correctInvalid lets
 * the caller normalize three string fields before use.
 */
using System;

namespace CardMaker.Common
{
    [Serializable]
    public class GameSetting
    {
        public GameSetting() { }
        public static GameSetting create()
        {
            GameSetting instance = new GameSetting();
            return instance;
        }
        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }
        public static GameSetting deserialize(string str)
        {
            return NetPacketSerialize.fromJson<GameSetting>(str);
        }
        /// <summary>
        /// Only dataVersion and the two reboot times pass through NetPacketUtil.correct. The other
        /// titles' version strings and all numeric and flag fields are left as decoded.
        /// </summary>
        public void correctInvalid()
        {
            dataVersion = NetPacketUtil.correct(dataVersion);
            rebootStartTime = NetPacketUtil.correct(rebootStartTime);
            rebootEndTime = NetPacketUtil.correct(rebootEndTime);
        }
        public string dataVersion;
        public string ongekiCmVersion;
        public string chuniCmVersion;
        public string maimaiCmVersion;
        public bool isMaintenance;
        public int requestInterval;
        public string rebootStartTime;
        public string rebootEndTime;
        public bool isBackgroundDistribute;
        public int maxCountCharacter;
        public int maxCountItem;
        public int maxCountCard;
        public bool watermark;
    }
    [Serializable]
    public struct GetGameSettingRequest
    {
        public static GetGameSettingRequest create()
        {
            GetGameSettingRequest instance = default(GetGameSettingRequest);
            return instance;
        }
        public string serialize()
        {
            // A new random nonce is stored in the struct before encoding, so every send carries a
            // different one, including a retry that calls getRequest again.
            nonce_ = NetPacketSerialize.RandomInt;
            return NetPacketSerialize.toJson(this);
        }
        public static GetGameSettingRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<GetGameSettingRequest>(str);
        }
        public int nonce_;
        public int placeId;
        public string clientId;
    }
    [Serializable]
    public struct GetGameSettingResponse
    {
        public static GetGameSettingResponse create()
        {
            GetGameSettingResponse instance = default(GetGameSettingResponse);
            return instance;
        }
        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }
        public static GetGameSettingResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<GetGameSettingResponse>(str);
        }
        /// <summary>
        /// A class reference inside a struct. Copying the response copies only the reference, so a
        /// change made through either copy, such as correctInvalid, shows in both.
        /// </summary>
        public GameSetting gameSetting;
        public bool isDumpUpload;
        public bool isAou;
    }
    public class GetGameSetting : CardMaker.Common.INetQuery, CardMaker.Common.IURLMangling
    {
        private const string URL_ = "GetGameSettingApi";
        /// <summary>
        /// Static: all GetGameSetting instances share one scrambled endpoint name, and it starts
        /// empty.
        /// </summary>
        private static string Safix_ = string.Empty;
        public GetGameSettingRequest request_;
        public GetGameSettingResponse response_;

        public GetGameSetting()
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
            // Returns false on null or empty text and keeps the previous response_.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            response_ = GetGameSettingResponse.deserialize(str);
            return true;
        }
    }
}
