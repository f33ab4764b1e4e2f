/*
 * Defines two query wrappers and the structs for the gacha supply query. Each wrapper pairs a
 * request with a response under a fixed endpoint name. A caller fills request_ and calls
 * getRequest(), which serializes it to JSON and first stamps a fresh random nonce_ into it. The
 * caller then passes the reply text to setResponse(), which fills response_. Each wrapper takes
 * UserID from its request and asks for compression, and its Safix value is static, so every
 * instance of the same class shares it.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class GetUserGacha : INetQuery, IURLMangling
    {
        /// <summary>
        /// Static, so a value set through Safix on any GetUserGacha instance is seen by every other
        /// instance; it starts as an empty string.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "GetUserGachaApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public GetUserGachaRequest request_;
        public GetUserGachaResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Null or empty text returns false before any parsing and leaves response_ holding
            // whatever it held before.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // Any non-empty text reaches this line and the method then returns true, so true only
            // means that a reply was present, not that its contents were checked.
            response_ = GetUserGachaResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
    /// <summary>
    /// Request body for the supply query; besides the nonce it carries only userId, which the
    /// GetUserGachaSupply wrapper reads for its UserID.
    /// </summary>
    [Serializable]
    public struct GetUserGachaSupplyRequest
    {
		
        /// <summary>
        /// ノ
        /// </summary>
        public System.Int32 nonce_;
		
        /// <summary>
        /// ログインID
        /// </summary>
        public System.Int64 userId;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static GetUserGachaSupplyRequest create()
        {
            GetUserGachaSupplyRequest o = new GetUserGachaSupplyRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // The nonce is overwritten on every call, so two serializations of the same request
            // differ; because request_ is a field, the new nonce stays stored in the wrapper after
            // getRequest().
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static GetUserGachaSupplyRequest deserialize(string str)
        {
            GetUserGachaSupplyRequest o = NetPacketSerialize.fromJson<GetUserGachaSupplyRequest>(str);
            return o;
        }
    }

    /// <summary>
    /// Reply body holding supplyId and an Int32 array of card values; length is a separate field
    /// read from the JSON, and nothing here ties it to supplyCardList.Length.
    /// </summary>
    [Serializable]
    public struct GetUserGachaSupplyResponse
    {
		
        /// <summary>
        /// ガチャサプライID
        /// </summary>
        public System.Int32 supplyId;
		
        /// <summary>
        /// リストの長さ
        /// </summary>
        public System.Int32 length;
		
        /// <summary>
        /// サプライカードリスト
        /// </summary>
        public System.Int32[] supplyCardList;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static GetUserGachaSupplyResponse create()
        {
            GetUserGachaSupplyResponse o = new GetUserGachaSupplyResponse();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // No nonce is stamped here; unlike the request, the response serializes exactly what
            // it holds.
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static GetUserGachaSupplyResponse deserialize(string str)
        {
            GetUserGachaSupplyResponse o = NetPacketSerialize.fromJson<GetUserGachaSupplyResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class GetUserGachaSupply : INetQuery, IURLMangling
    {
        /// <summary>
        /// A separate static from the one in GetUserGacha, because each class has its own, but
        /// still shared by all GetUserGachaSupply instances.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "CMGetUserGachaSupplyApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public GetUserGachaSupplyRequest request_;
        public GetUserGachaSupplyResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // Assigning the struct copies its fields, but the supplyCardList array reference is
            // shared with the deserialized value rather than duplicated.
            response_ = GetUserGachaSupplyResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
