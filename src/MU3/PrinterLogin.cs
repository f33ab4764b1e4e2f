/*
 * Defines the printer login call. The request carries the shop region and place IDs, the terminal
 * client ID, an access code and the user ID, and the response carries a single return code. The
 * PrinterLogin wrapper turns request_ into JSON with a fresh nonce, reports request_.userId as its
 * UserID, asks for compression and stores the parsed reply. A true result from setResponse() does
 * not mean the login succeeded; that outcome is carried in response_.returnCode.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    /// <summary>
    /// placeId is unsigned (UInt32), so it holds 0 to 4294967295; clientId and accessCode are
    /// strings and stay null in a value from create().
    /// </summary>
    [Serializable]
    public struct PrinterLoginRequest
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
        /// アクセスコード
        /// </summary>
        public System.String accessCode;
		
        /// <summary>
        /// ユーザID
        /// </summary>
        public System.Int64 userId;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static PrinterLoginRequest create()
        {
            PrinterLoginRequest o = new PrinterLoginRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // The nonce is refreshed just before toJson, so the JSON always carries the new value.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static PrinterLoginRequest deserialize(string str)
        {
            PrinterLoginRequest o = NetPacketSerialize.fromJson<PrinterLoginRequest>(str);
            return o;
        }
    }

    /// <summary>
    /// returnCode is an Int32 read from the reply JSON; nothing in this file interprets its value.
    /// </summary>
    [Serializable]
    public struct PrinterLoginResponse
    {
		
        /// <summary>
        /// 正常応答か、異常応答か
        /// </summary>
        public System.Int32 returnCode;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static PrinterLoginResponse create()
        {
            PrinterLoginResponse o = new PrinterLoginResponse();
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
        public static PrinterLoginResponse deserialize(string str)
        {
            PrinterLoginResponse o = NetPacketSerialize.fromJson<PrinterLoginResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class PrinterLogin : INetQuery, IURLMangling
    {
        /// <summary>
        /// Static Safix storage shared by all PrinterLogin instances.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "PrinterLoginApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public PrinterLoginRequest request_;
        public PrinterLoginResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Empty or null reply text is refused here, and response_ keeps its earlier value.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // Runs only for non-empty text; the parsed value replaces the whole of response_.
            response_ = PrinterLoginResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
