/*
 * Defines the gacha draw call. RollGachaRequest names the shop, terminal, user and gacha, the
 * number of draws, a rate-change flag, and a book ID with a use count. RollGachaResponse returns a
 * length and an array of GachaCard values. The RollGacha wrapper works like the other queries:
 * getRequest() stamps a fresh nonce and serializes request_, setResponse() fills response_ from
 * non-empty JSON, and UserID and compression come from the wrapper.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    /// <summary>
    /// From create() every number is 0, changeRate is false and clientId is null, so times must be
    /// set by the caller; nothing here checks that times, bookId or bookUseCount are positive.
    /// </summary>
    [Serializable]
    public struct RollGachaRequest
    {
		
        /// <summary>
        /// ノ
        /// </summary>
        public System.Int32 nonce_;
		
        /// <summary>
        /// 店舗地域ID
        /// </summary>
        public System.Int32 regionId;
		
        /// <summary>
        /// 店舗ID
        /// </summary>
        public System.UInt32 placeId;
		
        /// <summary>
        /// ターミナルID
        /// </summary>
        public System.String clientId;
		
        /// <summary>
        /// ユーザID
        /// </summary>
        public System.Int64 userId;
		
        /// <summary>
        /// ガチャID
        /// </summary>
        public System.Int32 gachaId;
		
        /// <summary>
        /// 排出回数
        /// </summary>
        public System.Int32 times;
		
        /// <summary>
        /// 排出率変更フラグ
        /// </summary>
        public System.Boolean changeRate;
		
        /// <summary>
        /// ブックガチャブックID
        /// </summary>
        public System.Int32 bookId;
		
        /// <summary>
        /// ブックガチャ使用枚数
        /// </summary>
        public System.Int32 bookUseCount;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static RollGachaRequest create()
        {
            RollGachaRequest o = new RollGachaRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // A new nonce goes into the struct on each call, before the JSON is built.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static RollGachaRequest deserialize(string str)
        {
            RollGachaRequest o = NetPacketSerialize.fromJson<RollGachaRequest>(str);
            return o;
        }
    }

    /// <summary>
    /// length is a separate Int32 from the JSON and is not computed from gameGachaCardList, so
    /// nothing here guarantees the two agree.
    /// </summary>
    [Serializable]
    public struct RollGachaResponse
    {
		
        /// <summary>
        /// リストの長さ
        /// </summary>
        public System.Int32 length;
        /// <summary>
        /// ガチャ抽選カードリスト
        /// </summary>
        public global::CardMaker.MU3.GachaCard[] gameGachaCardList;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static RollGachaResponse create()
        {
            RollGachaResponse o = new RollGachaResponse();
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
        public static RollGachaResponse deserialize(string str)
        {
            RollGachaResponse o = NetPacketSerialize.fromJson<RollGachaResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class RollGacha : INetQuery, IURLMangling
    {
        /// <summary>
        /// Shared static Safix for every RollGacha instance.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "RollGachaApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public RollGachaRequest request_;
        public RollGachaResponse response_;

        /// <summary>
        /// The INetQuery members are the same as in the other wrappers even without the marker
        /// comments: user ID from the request, compression on.
        /// </summary>
        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // An empty or null reply returns false and keeps the old response_.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // The struct copy shares the gameGachaCardList array with the parsed value.
            response_ = RollGachaResponse.deserialize(str);
            return true;
        }
    }
}
