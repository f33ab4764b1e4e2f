/*
 * Defines the printer logout call. It sends only a random nonce and the user ID and gets back a
 * return code. It follows the same request, wrapper and response pattern as the login call:
 * getRequest() serializes request_ after stamping a new nonce, setResponse() rejects null or empty
 * text and otherwise replaces response_, and UserID comes from request_.userId.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    /// <summary>
    /// Only two fields, so a request from create() carries userId 0 until the caller sets it.
    /// </summary>
    [Serializable]
    public struct PrinterLogoutRequest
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
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static PrinterLogoutRequest create()
        {
            PrinterLogoutRequest o = new PrinterLogoutRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // Stamps a new random nonce into this struct before serializing it.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static PrinterLogoutRequest deserialize(string str)
        {
            PrinterLogoutRequest o = NetPacketSerialize.fromJson<PrinterLogoutRequest>(str);
            return o;
        }
    }

    /// <summary>
    /// The same single returnCode as the login response, decoded from the reply JSON.
    /// </summary>
    [Serializable]
    public struct PrinterLogoutResponse
    {
		
        /// <summary>
        /// 正常応答か、異常応答か
        /// </summary>
        public System.Int32 returnCode;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static PrinterLogoutResponse create()
        {
            PrinterLogoutResponse o = new PrinterLogoutResponse();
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
        public static PrinterLogoutResponse deserialize(string str)
        {
            PrinterLogoutResponse o = NetPacketSerialize.fromJson<PrinterLogoutResponse>(str);
            return o;
        }
    }

    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class PrinterLogout : INetQuery, IURLMangling
    {
        /// <summary>
        /// Static, so setting Safix on one PrinterLogout changes it for all of them.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "PrinterLogoutApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public PrinterLogoutRequest request_;
        public PrinterLogoutResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Null or empty input returns false without parsing.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // Parsing happens only after the emptiness check; the method then reports true
            // whatever returnCode holds.
            response_ = PrinterLogoutResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
