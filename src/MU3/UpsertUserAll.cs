/*
 * Defines the bulk user save call. UserAll bundles arrays of user data, activities, characters,
 * cards and items with three new-acquisition strings, and UpsertUserAllRequest wraps one UserAll
 * together with the shop, terminal, access code and user ID. The UpsertUserAll wrapper serializes
 * request_ with a fresh nonce, reports its userId, asks for compression and decodes a response
 * holding a return code and an API name. UserActivity and UserAll are classes, so the request
 * struct holds a reference to its UserAll, and copying the request does not copy the bundle.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    /// <summary>
    /// One activity entry: kind and id identify it, sortNumber orders it, and param1 to param4 are
    /// four Int32 slots with no meaning assigned in this file.
    /// </summary>
    [Serializable]
    public class UserActivity
    {
		
        /// <summary>
        /// アクティビティ種別
        /// </summary>
        public System.Int32 kind;

        /// <summary>
        /// アクティビティID
        /// </summary>
        public System.Int32 id;
		
        /// <summary>
        /// 並びの番号
        /// </summary>
        public System.Int32 sortNumber;
		
        /// <summary>
        /// パラメータ1
        /// </summary>
        public System.Int32 param1;
		
        /// <summary>
        /// パラメータ2
        /// </summary>
        public System.Int32 param2;
		
        /// <summary>
        /// パラメータ3
        /// </summary>
        public System.Int32 param3;
		
        /// <summary>
        /// パラメータ4
        /// </summary>
        public System.Int32 param4;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UserActivity create()
        {
            // The next seven lines set every field to 0, the same as a bare new UserActivity().
            var result = new UserActivity();
            result.kind = default(System.Int32);
            result.id = default(System.Int32);
            result.sortNumber = default(System.Int32);
            result.param1 = default(System.Int32);
            result.param2 = default(System.Int32);
            result.param3 = default(System.Int32);
            result.param4 = default(System.Int32);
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
        public static UserActivity deserialize(string str)
        {
            UserActivity o = NetPacketSerialize.fromJson<UserActivity>(str);
            return o;
        }
    }

    /// <summary>
    /// isNewCharacterList, isNewCardList and isNewItemList are single strings, not arrays, so
    /// whatever list they carry is encoded inside one string value.
    /// </summary>
    [Serializable]
    public class UserAll
    {
		
        /// <summary>
        /// ユーザーデータリスト
        /// </summary>
        public global::CardMaker.MU3.UserData[] userData;
		
        /// <summary>
        /// ユーザーアクティビティリスト
        /// </summary>
        public global::CardMaker.MU3.UserActivity[] userActivityList;
		
        /// <summary>
        /// ユーザキャラクターリスト。更新対象のみ設定
        /// </summary>
        public global::CardMaker.MU3.UserCharacter[] userCharacterList;
		
        /// <summary>
        /// ユーザカードリスト。更新対象のみ設定
        /// </summary>
        public global::CardMaker.MU3.UserCard[] userCardList;
		
        /// <summary>
        /// ユーザアイテムリスト。更新対象のみ設定
        /// </summary>
        public global::CardMaker.MU3.UserItem[] userItemList;
		
        /// <summary>
        /// 新規取得キャラクターリスト
        /// </summary>
        public System.String isNewCharacterList;
		
        /// <summary>
        /// 新規取得カードリスト
        /// </summary>
        public System.String isNewCardList;
		
        /// <summary>
        /// 新規取得アイテムリスト
        /// </summary>
        public System.String isNewItemList;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UserAll create()
        {
            // After create() every array and string field is null, so each list has to be assigned
            // before elements can be written into it.
            var result = new UserAll();
            result.userData = default(global::CardMaker.MU3.UserData[]);
            result.userActivityList = default(global::CardMaker.MU3.UserActivity[]);
            result.userCharacterList = default(global::CardMaker.MU3.UserCharacter[]);
            result.userCardList = default(global::CardMaker.MU3.UserCard[]);
            result.userItemList = default(global::CardMaker.MU3.UserItem[]);
            result.isNewCharacterList = default(System.String);
            result.isNewCardList = default(System.String);
            result.isNewItemList = default(System.String);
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
        public static UserAll deserialize(string str)
        {
            UserAll o = NetPacketSerialize.fromJson<UserAll>(str);
            return o;
        }
    }

    /// <summary>
    /// cmUpsertUserAll is a class reference: create() leaves it null, and a copied request shares
    /// the same UserAll object, so changes to the bundle after copying show through both copies.
    /// </summary>
    [Serializable]
    public struct UpsertUserAllRequest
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
        /// クライアントID。
        /// </summary>
        public System.String clientId;
		
        /// <summary>
        /// アクセスコード
        /// </summary>
        public System.String accessCode;
		
        /// <summary>
        /// ユーザーID
        /// </summary>
        public System.Int64 userId;

        /// <summary>
        /// CMユーザ全データ
        /// </summary>
        public global::CardMaker.MU3.UserAll cmUpsertUserAll;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UpsertUserAllRequest create()
        {
            UpsertUserAllRequest o = new UpsertUserAllRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // Only the top-level request gets a nonce; the nested UserAll is written into the same
            // JSON with no nonce of its own.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static UpsertUserAllRequest deserialize(string str)
        {
            UpsertUserAllRequest o = NetPacketSerialize.fromJson<UpsertUserAllRequest>(str);
            return o;
        }
    }

    /// <summary>
    /// returnCode is the Int32 status from the reply; apiName stays null unless the reply JSON sets
    /// it.
    /// </summary>
    [Serializable]
    public struct UpsertUserAllResponse
    {
		
        /// <summary>
        /// 正常応答か、異常応答か
        /// </summary>
        public System.Int32 returnCode;
		
        /// <summary>
        /// 分割アップサートした場合、呼び出したアップサートのapiを返却
        /// </summary>
        public System.String apiName;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UpsertUserAllResponse create()
        {
            UpsertUserAllResponse o = new UpsertUserAllResponse();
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
        public static UpsertUserAllResponse deserialize(string str)
        {
            UpsertUserAllResponse o = NetPacketSerialize.fromJson<UpsertUserAllResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class UpsertUserAll : INetQuery, IURLMangling
    {
        /// <summary>
        /// Static Safix shared across all UpsertUserAll instances.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "CMUpsertUserAllApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public UpsertUserAllRequest request_;
        public UpsertUserAllResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Null or empty text returns false before any parsing.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // Replaces response_ with the parsed value; true is returned whatever returnCode says.
            response_ = UpsertUserAllResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
