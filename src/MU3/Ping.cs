/*
 * Defines the ping exchange: the request carries only a random nonce and the response a single
 * result string. Unlike the user queries, the Ping wrapper reports a UserID of 0 and sends without
 * compression. As in the other wrappers, getRequest() stamps a new nonce before building JSON, and
 * setResponse() rejects null or empty text.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    [Serializable]
    public struct PingRequest
    {
		
        /// <summary>
        /// ノ
        /// </summary>
        public System.Int32 nonce_;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static PingRequest create()
        {
            PingRequest o = new PingRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // The nonce is the only field, so it is the only thing that differs between two
            // serialized pings.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static PingRequest deserialize(string str)
        {
            PingRequest o = NetPacketSerialize.fromJson<PingRequest>(str);
            return o;
        }
    }

    [Serializable]
    public struct PingResponse
    {
		
        /// <summary>
        /// 結果
        /// </summary>
        public System.String result;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static PingResponse create()
        {
            PingResponse o = new PingResponse();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static PingResponse deserialize(string str)
        {
            PingResponse o = NetPacketSerialize.fromJson<PingResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class Ping : INetQuery, IURLMangling
    {
        /// <summary>
        /// Static, so one Safix value serves every Ping instance.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "Ping";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public PingRequest request_;
        public PingResponse response_;

        // for INetQuery

        public long UserID { get { return 0; } }
        /// <summary>
        /// Compression is off here, where the other query wrappers in this namespace return true.
        /// </summary>
        public bool Compress { get { return false; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Null or empty text yields false and leaves the previous response_ in place.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // result is taken as the JSON gives it and is not inspected, so a true return only
            // means a non-empty reply arrived.
            response_ =PingResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
