/*
 * Defines the call that records a card print. UserPrintReserve holds a reservation with an order
 * ID, a print date and a count. UserPrintDetail describes one printed card: order, counter, date,
 * serial, place, terminal, printer serial, card ID and type, holographic and autograph flags, and
 * ten option flags. UserPrintParameter holds a digital stock and two date strings for one order.
 * UpsertUserPrintRequest carries a user ID, an order ID and one reference to each of these
 * classes, and the UpsertUserPrint wrapper stamps a nonce, serializes it, reports its userId and
 * asks for compression. The reply adds an order ID and a serial ID to the usual return code and
 * API name.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
    /// <summary>
    /// orderId is Int64 here as in the other print tables, so the same order number fits in each of
    /// them.
    /// </summary>
    [Serializable]
    public class UserPrintReserve
    {
		
        /// <summary>
        /// 印刷ID
        /// </summary>
        public System.Int64 orderId;
		
        /// <summary>
        /// 印刷日時
        /// </summary>
        public System.String printDate;
		
        /// <summary>
        /// 予約数
        /// </summary>
        public System.Int32 reserveCount;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UserPrintReserve create()
        {
            // Sets orderId and reserveCount to 0 and printDate to null.
            var result = new UserPrintReserve();
            result.orderId = default(System.Int64);
            result.printDate = default(System.String);
            result.reserveCount = default(System.Int32);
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
        public static UserPrintReserve deserialize(string str)
        {
            UserPrintReserve o = NetPacketSerialize.fromJson<UserPrintReserve>(str);
            return o;
        }
    }

    /// <summary>
    /// One printed card. placeId is UInt32, as in the login request, and printDate and serialId are
    /// strings whose format this class does not check.
    /// </summary>
    [Serializable]
    public class UserPrintDetail
    {
		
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
        /// カードid
        /// </summary>
        public System.Int32 cardId;
		
        /// <summary>
        /// カードタイプ
        /// </summary>
        public System.Int32 cardType;
		
        /// <summary>
        /// ホログラフィック
        /// </summary>
        public System.Boolean isHolograph;
		
        /// <summary>
        /// サイン入り
        /// </summary>
        public System.Boolean isAutographed;
		
        /// <summary>
        /// プリント設定情報1
        /// </summary>
        public System.Boolean printOption1;
		
        /// <summary>
        /// プリント設定情報2
        /// </summary>
        public System.Boolean printOption2;
		
        /// <summary>
        /// プリント設定情報3
        /// </summary>
        public System.Boolean printOption3;
		
        /// <summary>
        /// プリント設定情報4
        /// </summary>
        public System.Boolean printOption4;
		
        /// <summary>
        /// プリント設定情報5
        /// </summary>
        public System.Boolean printOption5;
		
        /// <summary>
        /// プリント設定情報6
        /// </summary>
        public System.Boolean printOption6;
		
        /// <summary>
        /// プリント設定情報7
        /// </summary>
        public System.Boolean printOption7;
		
        /// <summary>
        /// プリント設定情報8
        /// </summary>
        public System.Boolean printOption8;
		
        /// <summary>
        /// プリント設定情報9
        /// </summary>
        public System.Boolean printOption9;
		
        /// <summary>
        /// プリント設定情報10
        /// </summary>
        public System.Boolean printOption10;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UserPrintDetail create()
        {
            // The following lines give all twenty-one fields their defaults: numbers 0, strings
            // null and every flag false, so a detail from create() has all ten printOption flags
            // off.
            var result = new UserPrintDetail();
            result.orderId = default(System.Int64);
            result.printNumber = default(System.Int32);
            result.printDate = default(System.String);
            result.serialId = default(System.String);
            result.placeId = default(System.UInt32);
            result.clientId = default(System.String);
            result.printerSerialId = default(System.String);
            result.cardId = default(System.Int32);
            result.cardType = default(System.Int32);
            result.isHolograph = default(System.Boolean);
            result.isAutographed = default(System.Boolean);
            result.printOption1 = default(System.Boolean);
            result.printOption2 = default(System.Boolean);
            result.printOption3 = default(System.Boolean);
            result.printOption4 = default(System.Boolean);
            result.printOption5 = default(System.Boolean);
            result.printOption6 = default(System.Boolean);
            result.printOption7 = default(System.Boolean);
            result.printOption8 = default(System.Boolean);
            result.printOption9 = default(System.Boolean);
            result.printOption10 = default(System.Boolean);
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
        public static UserPrintDetail deserialize(string str)
        {
            UserPrintDetail o = NetPacketSerialize.fromJson<UserPrintDetail>(str);
            return o;
        }
    }

    /// <summary>
    /// digitalStock is an Int32 count, while kaikaDate and choKaikaDate are plain strings with no
    /// format check.
    /// </summary>
    [Serializable]
    public class UserPrintParameter
    {
		
        /// <summary>
        /// 印刷ID
        /// </summary>
        public System.Int64 orderId;
		
        /// <summary>
        /// デジタル所持数
        /// </summary>
        public System.Int32 digitalStock;
		
        /// <summary>
        /// 開花日時
        /// </summary>
        public System.String kaikaDate;
		
        /// <summary>
        /// 超開花日時
        /// </summary>
        public System.String choKaikaDate;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UserPrintParameter create()
        {
            // Sets orderId and digitalStock to 0 and both date strings to null.
            var result = new UserPrintParameter();
            result.orderId = default(System.Int64);
            result.digitalStock = default(System.Int32);
            result.kaikaDate = default(System.String);
            result.choKaikaDate = default(System.String);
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
        public static UserPrintParameter deserialize(string str)
        {
            UserPrintParameter o = NetPacketSerialize.fromJson<UserPrintParameter>(str);
            return o;
        }
    }

    /// <summary>
    /// orderId appears both here and inside each of the three nested tables, and nothing in this
    /// struct keeps them equal, so each has to be set. The three nested fields are class references
    /// and are null from create().
    /// </summary>
    [Serializable]
    public struct UpsertUserPrintRequest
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
        /// 印刷ID
        /// </summary>
        public System.Int64 orderId;

        /// <summary>
        /// 印刷予約テーブル
        /// </summary>
        public global::CardMaker.MU3.UserPrintReserve userPrintReserve;

        /// <summary>
        /// ユーザ印刷データテーブル
        /// </summary>
        public global::CardMaker.MU3.UserPrintDetail userPrintDetail;

        /// <summary>
        /// ユーザ印刷予備パラメータテーブル
        /// </summary>
        public global::CardMaker.MU3.UserPrintParameter userPrintParameter;

        /// <summary>
        /// 変異インスタンス取得
        /// </summary>
        /// <returns></returns>
        public static UpsertUserPrintRequest create()
        {
            UpsertUserPrintRequest o = new UpsertUserPrintRequest();
            return o;
        }

        /// <summary>
        /// Json文字列にする
        /// </summary>
        /// <returns></returns>
        public string serialize()
        {
            // A fresh nonce is written into request_ before the request and its three nested
            // tables are serialized together.
            nonce_ = NetPacketSerialize.RandomInt;
            string str = NetPacketSerialize.toJson(this);
            return str;
        }

        /// <summary>
        /// Jsonから戻す
        /// </summary>
        /// <returns></returns>
        public static UpsertUserPrintRequest deserialize(string str)
        {
            UpsertUserPrintRequest o = NetPacketSerialize.fromJson<UpsertUserPrintRequest>(str);
            return o;
        }
    }


    /// <summary>
    /// orderId and serialId come back from the reply JSON; in a value from create() they are 0 and
    /// null until a reply sets them.
    /// </summary>
    [Serializable]
    public struct UpsertUserPrintResponse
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
        public static UpsertUserPrintResponse create()
        {
            UpsertUserPrintResponse o = new UpsertUserPrintResponse();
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
        public static UpsertUserPrintResponse deserialize(string str)
        {
            UpsertUserPrintResponse o = NetPacketSerialize.fromJson<UpsertUserPrintResponse>(str);
            return o;
        }
    }


    // ===============================================================
    //   サーバURL
    // ===============================================================
    public class UpsertUserPrint : INetQuery, IURLMangling
    {
        /// <summary>
        /// Static Safix, common to all UpsertUserPrint instances.
        /// </summary>
        static string Safix_ = string.Empty;

        //  for IURLMangling
        const string URL_ = "CMUpsertUserPrintApi";
        public string URL { get { return URL_; } }
        public string Safix { get { return Safix_; } set { Safix_ = value; } }
        // ここまで

        public UpsertUserPrintRequest request_;
        public UpsertUserPrintResponse response_;

        // for INetQuery

        public long UserID { get { return request_.userId; } }
        public bool Compress { get { return true; } }
        public string getRequest() { return request_.serialize(); }
        public bool setResponse(string str)
        {
            // Null or empty text returns false without parsing.
            if (String.IsNullOrEmpty(str) == true)
            {
                return false;
            }
            // After a true return, response_.orderId and serialId hold what the reply carried; the
            // request's own orderId is not changed.
            response_ = UpsertUserPrintResponse.deserialize(str);
            return true;
        }
        // ここまで
    }
}
