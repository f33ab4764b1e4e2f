/*
 * Sends a print-result log to the "CMUpsertUserPrintlogApi" endpoint. UserPrintlog builds a
 * snapshot of a print query when it is constructed. The snapshot holds the order and serial IDs
 * stored during reservation, the current time, the location and keychip IDs, the printer serial,
 * the validity dates, the card, a recovery flag and the query's error state.
 * PacketUpsertUserPrintlog wraps this snapshot together with the given user's ID. Its proc reads
 * the returnCode but takes no action on any value, so the state stays as base processing left it.
 */
using System;
using CardMaker.Common;

using AMDaemon;

namespace CardMaker.MAI
{
    [Serializable]
    public class UserPrintlog
    {
        public long orderId;            // 注文番号（プリンターの注文番号、リトライの場合は初回が設定された注文番号を設定する）
        public int printNumber;         // 印刷番号
        public string printDate;        // 印刷日時
        public string serialId;         // クエリ連番
        public int placeId;             // ロケーションID
        public string clientId;         // クライアントID
        public string printerSerialId;  // プリンター連番
        public string startDate;        // 有効開始日 YYYYMMDD
        public string endDate;          // 有効期限日 YYYYMMDD
        public UserCard userCard;       // ユーザカード
        public bool isReprint;          // リトライ判断用
        public bool isError;            // エラー判断用（エラー状態で送信）
        public string errorLog;         // エラー状態のときのログ

        /// <summary>
        /// The private parameterless constructor keeps outside code from creating an empty log.
        /// Every public instance must be built from a print query.
        /// </summary>
        private UserPrintlog() { }

        public UserPrintlog(
            CardMaker.MAI.MAIPrintQueue.MAIQuery printQuery,
            string printerSerial)
        {
            // パケットの詰め込みとエラー判定
            orderId = printQuery.OrderId;
            printNumber = printQuery.ReserveNo;
            // Here printDate is the current time formatted by toLogTimeString. This differs from
            // the reservation's date-only PrintDate.
            printDate = NetPacketUtil.toLogTimeString(NetPacketUtil.LocalNow);
            serialId = printQuery.SerialId;
            placeId = (int)AMDaemon.Allnet.Auth.LocationId;
            clientId = AMDaemon.System.KeychipId.ShortValue;
            printerSerialId = printerSerial;
            // Both validity dates are formatted from the start and end times held by the query's
            // CmnQuery.
            startDate = NetPacketUtil.toString(printQuery.CmnQuery.startTime_);
            endDate = NetPacketUtil.toString(printQuery.CmnQuery.endTime_);
            userCard = printQuery.getPacketUserCard();

            // リトライ判断
            isReprint = printQuery.IsRecoverySeq;

            // エラー判断
            isError = false;
            errorLog = string.Empty;
            if (printQuery.hasSomeError())
            {
                isError = true;
                errorLog = printQuery.getPrintLogErrorLog();
            }
        }

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static UserPrintlog deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UserPrintlog>(str);
        }
    }

    [Serializable]
    public struct UpsertUserPrintlogRequest : RequestBase
    {
        public long userId;
        public UserPrintlog userPrintlog;

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static UpsertUserPrintlogRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintlogRequest>(str);
        }
    }

    [Serializable]
    public struct UpsertUserPrintlogResponse : ResponseBase
    {
        public int returnCode;
        public long orderId;    // <-有返ってくるが払い出しアプリケーション側では参照しない
        public string serialId; // <-有返ってくるが払い出しアプリケーション側では参照しない

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static UpsertUserPrintlogResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintlogResponse>(str);
        }
    }

    public class UpsertUserPrintlog : QueryBase
    {
        public const string URL_ = "CMUpsertUserPrintlogApi";

        public UpsertUserPrintlogRequest request_;
        public UpsertUserPrintlogResponse response_;

        public override string URL { get { return URL_; } }
        public override long UserID { get { return request_.userId; } }

        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }

        public override bool setResponse(string str)
        {
            // error response is returned as empty by NetCall.cs
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            response_ = UpsertUserPrintlogResponse.deserialize(str);

            return true;
        }
    }

    public class PacketUpsertUserPrintlog : Packet
    {
        public PacketUpsertUserPrintlog(
            CardMaker.MAI.MAIUser user,
            CardMaker.MAI.MAIPrintQueue.MAIQuery printQuery,
            string printerSerial)
        {
            var query = new UpsertUserPrintlog();
            // The user ID comes from the user parameter, not from MAIContext.
            query.request_.userId = user.UserID;
            query.request_.userPrintlog = new UserPrintlog(printQuery, printerSerial);

            create(query);
        }

        public override PacketBase.State proc()
        {
            switch (base.proc())
            {
                case CardMaker.Common.PacketBase.State.Done:
                    {
                        var query = query_ as UpsertUserPrintlog;
                        var response = query.response_;

                        int returnCode = response.returnCode;

                        // Both branches only break, so returnCode 1 and every other code have the
                        // same effect. state_ is never changed to Error here.
                        switch (returnCode)
                        {
                            case 1:
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case CardMaker.Common.PacketBase.State.Error:
                    break;
            }

            return this.state_;
        }
    }
}
