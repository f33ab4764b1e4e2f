/*
 * Defines the call that stores a print history row. UserPrintlog is one print record with its
 * order, counter, dates, serials, place, terminal, and an error flag with its log text; it also
 * declares the CardType enum. UpsertUserPrintlogRequest sends one such record with one UserData
 * and one UserCard for a user. The UpsertUserPrintlog wrapper stamps a fresh nonce, serializes the
 * request, reports its userId, asks for compression and decodes a return code, order ID, serial ID
 * and API name.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    /// <summary>
    /// A class, so the request holds a reference to it, and that reference is null in a request
    /// made by create().
    /// </summary>
    [Serializable]
    public class UserPrintlog
    {
        /// <summary>
        /// カード種別 (0:通常 1:枚数なし)
        /// </summary>
        public enum CardType
        {
            /// <summary>
            /// The values are explicit, so casting the Int32 0 or 1 gives Normal or WithoutCount;
            /// any other integer still casts but matches no named member.
            /// </summary>
            Normal = 0,
            WithoutCount = 1,
        }
		
        /// <summary>
        /// 印刷ID
        /// </summary>
        public System.Int64 orderId;
		
        /// <summary>
        /// 印刷カウンター
        /// </summary>
        public System.Int32 printNumber;
		
        /// <summary>
        /// 印刷日時
        /// </summary>
        public System.String printDate;
		
        /// <summary>
        /// シリアル番号
        /// </summary>
        public System.String serialId;
		
        /// <summary>
        /// 店舗ID
        /// </summary>
        public System.UInt32 placeId;
		
        /// <summary>
        /// クライアントID
        /// </summary>
        public System.String clientId;
		
        /// <summary>
        /// プリンターシリアル番号
        /// </summary>
        public System.String printerSerialId;
		
        /// <summary>
        /// 印刷開始日時
        /// </summary>
        public System.String startDate;
		
        /// <summary>
        /// 印刷終了日時
        /// </summary>
        public System.String endDate;
		
        /// <summary>
        /// 印刷エラーフラグ
        /// </summary>
        public System.Boolean isError;
		
        /// <summary>
        /// 印刷エラーログ
        /// </summary>
        public System.String errorLog;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UserPrintlog create()
        {
            // The next lines give all eleven fields their defaults: IDs and counter 0, every
            // string null and isError false.
            var result = new UserPrintlog();
            result.orderId = default(System.Int64);
            result.printNumber = default(System.Int32);
            result.printDate = default(System.String);
            result.serialId = default(System.String);
            result.placeId = default(System.UInt32);
            result.clientId = default(System.String);
            result.printerSerialId = default(System.String);
            result.startDate = default(System.String);
            result.endDate = default(System.String);
            result.isError = default(System.Boolean);
            result.errorLog = default(System.String);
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
        public static UserPrintlog deserialize(string str)
        {
            UserPrintlog o = NetPacketSerialize.fromJson<UserPrintlog>(str);
            return o;
        }
    }

    /// <summary>
    /// userPrintlog is a class reference and is null from create(), so it has to be assigned before
    /// its fields are set.
    /// </summary>
    [Serializable]
    public struct UpsertUserPrintlogRequest
    {
		
        /// <summary>
        /// ノ
        /// </summary>
        public System.Int32 nonce_;
		
        /// <summary>
        /// ユーザID
        /// </summary>
        public System.Int64 userId;

        /// <summary>
        /// 印刷履歴テーブル
        /// </summary>
        public global::CardMaker.MU3.UserPrintlog userPrintlog;

        /// <summary>
        /// ユーザデータ
        /// </summary>
        public global::CardMaker.MU3.UserData userData;

        /// <summary>
        /// カード情報
        /// </summary>
        public global::CardMaker.MU3.UserCard userCard;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UpsertUserPrintlogRequest create()
        {
            UpsertUserPrintlogRequest o = new UpsertUserPrintlogRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // A new random nonce is stored before toJson, so the JSON and request_ both carry it
            // afterwards.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static UpsertUserPrintlogRequest deserialize(string str)
        {
            UpsertUserPrintlogRequest o = NetPacketSerialize.fromJson<UpsertUserPrintlogRequest>(str);
            return o;
        }
    }

    /// <summary>
    /// The same four reply fields as the other print responses, each taken from the JSON.
    /// </summary>
    [Serializable]
    public struct UpsertUserPrintlogResponse
    {
		
        /// <summary>
        /// 正常応答か、異常応答か
        /// </summary>
        public System.Int32 returnCode;
		
        /// <summary>
        /// 印刷ID返却
        /// </summary>
        public System.Int64 orderId;
		
        /// <summary>
        /// シリアル情報返却
        /// </summary>
        public System.String serialId;
		
        /// <summary>
        /// 分割アップサートした場合、呼び出したアップサートのapiを返却
        /// </summary>
        public System.String apiName;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UpsertUserPrintlogResponse create()
        {
            UpsertUserPrintlogResponse o = new UpsertUserPrintlogResponse();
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
        public static UpsertUserPrintlogResponse deserialize(string str)
        {
            UpsertUserPrintlogResponse o = NetPacketSerialize.fromJson<UpsertUserPrintlogResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class UpsertUserPrintlog : INetQuery, IURLMangling
    {
        /// <summary>
        /// Static Safix shared by all UpsertUserPrintlog instances.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "CMUpsertUserPrintlogApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public UpsertUserPrintlogRequest request_;
        public UpsertUserPrintlogResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Null or empty text returns false and leaves response_ untouched.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // Only non-empty text is parsed; the result replaces response_ and the method reports
            // true.
            response_ = UpsertUserPrintlogResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
