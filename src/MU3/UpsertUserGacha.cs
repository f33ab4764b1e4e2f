/*
 * Defines the save call that follows a gacha draw. CMUpsertUserGacha bundles updated user data,
 * characters, cards and items with the drawn GachaCard list and three new-acquisition strings.
 * UpsertUserGachaRequest adds the shop, terminal, user, gacha ID, draw count, play date and
 * selected point. The UpsertUserGacha wrapper stamps a fresh nonce, serializes the request with
 * the bundle inline, reports its userId, asks for compression and decodes a return code and an API
 * name. Here the bundle is a struct, so it is copied along with the request, though the arrays it
 * holds stay shared.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    /// <summary>
    /// A struct, unlike UserAll, so assigning it copies all eight fields; the arrays themselves are
    /// references and are shared between copies.
    /// </summary>
    [Serializable]
    public struct CMUpsertUserGacha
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
        /// ガチャカードリスト
        /// </summary>
        public global::CardMaker.MU3.GachaCard[] gameGachaCardList;
		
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
        public static CMUpsertUserGacha create()
        {
            // All eight fields are set to null here, the same state as new CMUpsertUserGacha().
            var result = new CMUpsertUserGacha();
            result.userData = default(global::CardMaker.MU3.UserData[]);
            result.userCharacterList = default(global::CardMaker.MU3.UserCharacter[]);
            result.userCardList = default(global::CardMaker.MU3.UserCard[]);
            result.gameGachaCardList = default(global::CardMaker.MU3.GachaCard[]);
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
        public static CMUpsertUserGacha deserialize(string str)
        {
            CMUpsertUserGacha o = NetPacketSerialize.fromJson<CMUpsertUserGacha>(str);
            return o;
        }
    }

    /// <summary>
    /// cmUpsertUserGacha is embedded by value, so changing fields on a copy taken out of request_
    /// does not change request_ itself; write through request_.cmUpsertUserGacha or assign the copy
    /// back. playDate is a string whose format is not checked here.
    /// </summary>
    [Serializable]
    public struct UpsertUserGachaRequest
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
        /// クライアントID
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
        /// ガチャ回した枚数
        /// </summary>
        public System.Int32 gachaCnt;
		
        /// <summary>
        /// プレイ日付
        /// </summary>
        public System.String playDate;
		
        /// <summary>
        /// 選択ポイント
        /// </summary>
        public System.Int32 selectPoint;
		
        /// <summary>
        /// CMユーザガチャ
        /// </summary>
        public global::CardMaker.MU3.CMUpsertUserGacha cmUpsertUserGacha;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UpsertUserGachaRequest create()
        {
            UpsertUserGachaRequest o = new UpsertUserGachaRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // The nonce is set on the outer request only, then the whole request, bundle included,
            // goes through one toJson call.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static UpsertUserGachaRequest deserialize(string str)
        {
            UpsertUserGachaRequest o = NetPacketSerialize.fromJson<UpsertUserGachaRequest>(str);
            return o;
        }
    }

    /// <summary>
    /// Carries the Int32 status and, if the reply sets it, the API name; the same shape as the
    /// other upsert responses.
    /// </summary>
    [Serializable]
    public struct UpsertUserGachaResponse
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
        public static UpsertUserGachaResponse create()
        {
            // A bare new sets returnCode to 0 and apiName to null.
            UpsertUserGachaResponse o = new UpsertUserGachaResponse();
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
        public static UpsertUserGachaResponse deserialize(string str)
        {
            UpsertUserGachaResponse o = NetPacketSerialize.fromJson<UpsertUserGachaResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class UpsertUserGacha : INetQuery, IURLMangling
    {
        /// <summary>
        /// Static, shared by every UpsertUserGacha instance.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "CMUpsertUserGachaApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public UpsertUserGachaRequest request_;
        public UpsertUserGachaResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Refuses null or empty reply text, leaving response_ unchanged.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // Reached only with non-empty text; the parsed struct fully replaces response_.
            response_ = UpsertUserGachaResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
