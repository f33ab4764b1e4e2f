/*
 * Defines the call that logs a print play. The request carries the user ID, a play date string, a
 * play kind, a count taken before the play and one UserData value. The reply carries a return
 * code, an order ID, a serial ID and an API name. The UpsertUserPrintPlaylog wrapper follows the
 * usual path: getRequest() stamps a fresh nonce and serializes request_, and setResponse() rejects
 * null or empty text and otherwise replaces response_.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    /// <summary>
    /// userData is a single UserData, not an array as in the bulk bundles; kind and
    /// beforehandEcoCnt are plain Int32 values with no range check here.
    /// </summary>
    [Serializable]
    public struct UpsertUserPrintPlaylogRequest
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
        /// プレイ日付
        /// </summary>
        public System.String playDate;
		
        /// <summary>
        /// プレイタイプ
        /// </summary>
        public System.Int32 kind;
		
        /// <summary>
        /// プレイ以前のエコ枚数
        /// </summary>
        public System.Int32 beforehandEcoCnt;

        /// <summary>
        /// ユーザデータ
        /// </summary>
        public global::CardMaker.MU3.UserData userData;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UpsertUserPrintPlaylogRequest create()
        {
            UpsertUserPrintPlaylogRequest o = new UpsertUserPrintPlaylogRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // The nonce changes on each call, so resending the same request produces different
            // JSON.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static UpsertUserPrintPlaylogRequest deserialize(string str)
        {
            UpsertUserPrintPlaylogRequest o = NetPacketSerialize.fromJson<UpsertUserPrintPlaylogRequest>(str);
            return o;
        }
    }

    /// <summary>
    /// Same four fields as the print response: status, order ID, serial ID and an optional API
    /// name.
    /// </summary>
    [Serializable]
    public struct UpsertUserPrintPlaylogResponse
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
        public static UpsertUserPrintPlaylogResponse create()
        {
            UpsertUserPrintPlaylogResponse o = new UpsertUserPrintPlaylogResponse();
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
        public static UpsertUserPrintPlaylogResponse deserialize(string str)
        {
            UpsertUserPrintPlaylogResponse o = NetPacketSerialize.fromJson<UpsertUserPrintPlaylogResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class UpsertUserPrintPlaylog : INetQuery, IURLMangling
    {
        /// <summary>
        /// Static and shared by every UpsertUserPrintPlaylog instance.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "CMUpsertUserPrintPlaylogApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public UpsertUserPrintPlaylogRequest request_;
        public UpsertUserPrintPlaylogResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Empty or null reply text is refused, keeping response_ as it was.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // The parsed struct replaces response_ whole, and true follows without checking
            // returnCode.
            response_ = UpsertUserPrintPlaylogResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
