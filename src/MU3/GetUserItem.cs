/*
 * Defines the paged user-item query. UserItem is one owned item with its kind, ID, stock and a
 * validity flag. GetUserItemRequest asks for up to maxCount rows starting at nextIndex, and
 * GetUserItemResponse returns a batch of UserItem objects together with the next starting row. The
 * GetUserItem wrapper serializes request_ with a fresh nonce, reports its userId, asks for
 * compression and stores the parsed reply in response_. UserItem is a class, so array entries are
 * references, while the request and response are structs that are copied on assignment.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    /// <summary>
    /// A reference type, unlike the request and response structs, so entries in userItemList can be
    /// null, and editing an element through any copy of a response changes the same object.
    /// </summary>
    [Serializable]
    public class UserItem
    {
		
        /// <summary>
        /// アイテム種別
        /// </summary>
        public System.Int32 itemKind;
		
        /// <summary>
        /// アイテムID
        /// </summary>
        public System.Int32 itemId;
		
        /// <summary>
        /// 所持数
        /// </summary>
        public System.Int32 stock;
		
        /// <summary>
        /// 有効フラグ
        /// </summary>
        public System.Boolean isValid;


        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UserItem create()
        {
            // Each field is then set to its default: itemKind, itemId and stock to 0 and isValid
            // to false, the same values a bare new UserItem() already has.
            var result = new UserItem();
            result.itemKind = default(System.Int32);
            result.itemId = default(System.Int32);
            result.stock = default(System.Int32);
            result.isValid = default(System.Boolean);
            return result;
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
        public static UserItem deserialize(string str)
        {
            UserItem o = NetPacketSerialize.fromJson<UserItem>(str);
            return o;
        }
    }

    /// <summary>
    /// nextIndex is Int64 and maxCount is Int32; a request made by create() starts at row 0 with
    /// maxCount 0 until the caller sets them.
    /// </summary>
    [Serializable]
    public struct GetUserItemRequest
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
        /// 取得範囲開始行
        /// </summary>
        public System.Int64 nextIndex;
		
        /// <summary>
        /// 最大取得数
        /// </summary>
        public System.Int32 maxCount;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static GetUserItemRequest create()
        {
            GetUserItemRequest o = new GetUserItemRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // A fresh random nonce goes into this struct before the JSON is built, so every
            // serialization carries a new one.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static GetUserItemRequest deserialize(string str)
        {
            GetUserItemRequest o = NetPacketSerialize.fromJson<GetUserItemRequest>(str);
            return o;
        }
    }

    /// <summary>
    /// nextIndex has the same Int64 type as the request's nextIndex, so it can be copied straight
    /// into the next request; length and itemKind are plain values from the JSON and are not
    /// derived from userItemList.
    /// </summary>
    [Serializable]
    public struct GetUserItemResponse
    {
		
        /// <summary>
        /// ログインID
        /// </summary>
        public System.Int64 userId;
		
        /// <summary>
        /// リストの長さ
        /// </summary>
        public System.Int32 length;
		
        /// <summary>
        /// 次の取得開始行
        /// </summary>
        public System.Int64 nextIndex;
		
        /// <summary>
        /// アイテム種別
        /// </summary>
        public System.Int32 itemKind;
		
        /// <summary>
        /// ユーザアイテムリスト
        /// </summary>
        public global::CardMaker.MU3.UserItem[] userItemList;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static GetUserItemResponse create()
        {
            GetUserItemResponse o = new GetUserItemResponse();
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
        public static GetUserItemResponse deserialize(string str)
        {
            GetUserItemResponse o = NetPacketSerialize.fromJson<GetUserItemResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class GetUserItem : INetQuery, IURLMangling
    {
        /// <summary>
        /// Static and shared by all GetUserItem instances, empty until set through Safix.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "CMGetUserItemApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public GetUserItemRequest request_;
        public GetUserItemResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Rejects null or empty reply text without touching response_.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // The struct copy into response_ shares the userItemList array and its UserItem
            // objects with the deserialized value.
            response_ = GetUserItemResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
