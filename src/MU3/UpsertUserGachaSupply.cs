/*
 * Defines the save call for gacha supply results. UserGachaSupplylog records one supply event with
 * a date string, a supply ID and a place ID. CMUpsertUserGachaSupply bundles updated user data,
 * characters and cards with that single log and two new-acquisition strings, and
 * UpsertUserGachaSupplyRequest wraps the bundle with the shop, terminal and user. The
 * UpsertUserGachaSupply wrapper stamps a fresh nonce when building JSON, reports request_.userId,
 * asks for compression and decodes a return code and an API name. The bundle and the log are
 * classes, so the request struct holds references to them.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    /// <summary>
    /// A class, so the bundle's userGachaSupplylog is a single reference that can be null; placeId
    /// here is a signed Int32.
    /// </summary>
    [Serializable]
    public class UserGachaSupplylog
    {
		
        /// <summary>
        /// 該当日付
        /// </summary>
        public System.String userSupplyDate;
		
        /// <summary>
        /// ガチャサプライID
        /// </summary>
        public System.Int32 supplyId;
		
        /// <summary>
        /// 店舗ID
        /// </summary>
        public System.Int32 placeId;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UserGachaSupplylog create()
        {
            // After create() the date string is null and both IDs are 0.
            var result = new UserGachaSupplylog();
            result.userSupplyDate = default(System.String);
            result.supplyId = default(System.Int32);
            result.placeId = default(System.Int32);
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
        public static UserGachaSupplylog deserialize(string str)
        {
            UserGachaSupplylog o = NetPacketSerialize.fromJson<UserGachaSupplylog>(str);
            return o;
        }
    }

    /// <summary>
    /// Unlike the gacha bundle this one is a class, has no item list and no item new-acquisition
    /// string, and holds one log object rather than an array.
    /// </summary>
    [Serializable]
    public class CMUpsertUserGachaSupply
    {
		
        /// <summary>
        /// ユーザーデータリスト
        /// </summary>
        public global::CardMaker.MU3.UserData[] userData;

        /// <summary>
        /// ユーザキャラクターリスト。更新対象のみ設定
        /// </summary>
        public global::CardMaker.MU3.UserCharacter[] userCharacterList;

        /// <summary>
        /// ユーザカードリスト。更新対象のみ設定
        /// </summary>
        public global::CardMaker.MU3.UserCard[] userCardList;

        /// <summary>
        /// ユーザガチャ提供ログ
        /// </summary>
        public global::CardMaker.MU3.UserGachaSupplylog userGachaSupplylog;
		
        /// <summary>
        /// 新規取得キャラクターリスト
        /// </summary>
        public System.String isNewCharacterList;
		
        /// <summary>
        /// 新規取得カードリスト
        /// </summary>
        public System.String isNewCardList;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static CMUpsertUserGachaSupply create()
        {
            // Every field, the log reference included, is null after create(), so a
            // UserGachaSupplylog has to be created and assigned before its fields can be written.
            var result = new CMUpsertUserGachaSupply();
            result.userData = default(global::CardMaker.MU3.UserData[]);
            result.userCharacterList = default(global::CardMaker.MU3.UserCharacter[]);
            result.userCardList = default(global::CardMaker.MU3.UserCard[]);
            result.userGachaSupplylog = default(global::CardMaker.MU3.UserGachaSupplylog);
            result.isNewCharacterList = default(System.String);
            result.isNewCardList = default(System.String);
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
        public static CMUpsertUserGachaSupply deserialize(string str)
        {
            CMUpsertUserGachaSupply o = NetPacketSerialize.fromJson<CMUpsertUserGachaSupply>(str);
            return o;
        }
    }

    /// <summary>
    /// placeId is a signed Int32 in this request, so it holds values up to 2147483647;
    /// cmUpsertUserGachaSupply is a class reference that is null from create().
    /// </summary>
    [Serializable]
    public struct UpsertUserGachaSupplyRequest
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
        public System.Int32 placeId;
		
        /// <summary>
        /// クライアントID
        /// </summary>
        public System.String clientId;
		
        /// <summary>
        /// ユーザID
        /// </summary>
        public System.Int64 userId;

        /// <summary>
        /// CMユーザガチャ提供
        /// </summary>
        public global::CardMaker.MU3.CMUpsertUserGachaSupply cmUpsertUserGachaSupply;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UpsertUserGachaSupplyRequest create()
        {
            UpsertUserGachaSupplyRequest o = new UpsertUserGachaSupplyRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // Stamped just before toJson, so the nested bundle and log are serialized in the same
            // call under this top-level nonce.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static UpsertUserGachaSupplyRequest deserialize(string str)
        {
            UpsertUserGachaSupplyRequest o = NetPacketSerialize.fromJson<UpsertUserGachaSupplyRequest>(str);
            return o;
        }
    }

    /// <summary>
    /// Status code plus an optional API name, both read from the reply JSON.
    /// </summary>
    [Serializable]
    public struct UpsertUserGachaSupplyResponse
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
        public static UpsertUserGachaSupplyResponse create()
        {
            UpsertUserGachaSupplyResponse o = new UpsertUserGachaSupplyResponse();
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
        public static UpsertUserGachaSupplyResponse deserialize(string str)
        {
            UpsertUserGachaSupplyResponse o = NetPacketSerialize.fromJson<UpsertUserGachaSupplyResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class UpsertUserGachaSupply : INetQuery, IURLMangling
    {
        /// <summary>
        /// One Safix value shared by all UpsertUserGachaSupply instances.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "CMUpsertUserGachaSupplyApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public UpsertUserGachaSupplyRequest request_;
        public UpsertUserGachaSupplyResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Null or empty reply text returns false, and the earlier response_ is kept.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // The parsed value replaces response_; the method does not look at returnCode.
            response_ = UpsertUserGachaSupplyResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
