/*
 * Reserves a card print with the server through the "CMUpsertUserPrintApi" endpoint. The
 * PacketUpsertUserPrint constructor stamps the print query with the current local time and a print
 * date. It then builds the request from two snapshots of that query: UserPrintReserve, which
 * carries the reservation count and date, and UserPrintDetail, which carries the card, location,
 * printer and option data. When the server answers with returnCode 1, procAtReceived writes the
 * returned order ID and serial ID back into the query. It also updates the matching user card's
 * start and end dates and recomputes the query's end date. Any other return code marks the packet
 * as Error.
 */
using System;
using CardMaker.Common;

using AMDaemon;

namespace CardMaker.MAI
{
    /// <summary>
    /// This reservation payload describes a single reservation. orderId starts at 0, and the print
    /// date is copied from the query.
    /// </summary>
    [Serializable]
    public class UserPrintReserve
    {
        public long orderId;
        public string printDate;    // is YYYYMMDD format
        public int reserveCount;

        /// <summary>
        /// PrintDate must already be set on printQuery, because the constructor copies it directly.
        /// </summary>
        public UserPrintReserve(MAIPrintQueue.MAIQuery printQuery)
        {
            orderId = 0;
            printDate = printQuery.PrintDate;
            reserveCount = 1;
        }

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static UserPrintReserve deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UserPrintReserve>(str);
        }
    }

    /// <summary>
    /// Card and print details for one reservation. Fields the server fills in are sent empty.
    /// </summary>
    [Serializable]
    public class UserPrintDetail
    {
        public long orderId;
        public int printNumber;
        public string printDate;    // is YYYYMMDD format
        public string serialId;
        public int placeId;
        public string clientId;
        public string printerSerialId;
        public UserCard userCard;
        public int cardRomVersion;
        public bool isHolograph;
        public bool printOption1;
        public bool printOption2;
        public bool printOption3;
        public bool printOption4;
        public bool printOption5;
        public bool printOption6;
        public bool printOption7;
        public bool printOption8;
        public bool printOption9;
        public bool printOption10;
        public string created;      // is YYYY-MM-DD HH:MM:SS format

        public UserPrintDetail(MAIPrintQueue.MAIQuery printQuery)
        {
            orderId = 0;
            // printNumber takes the query's ReserveNo.
            printNumber = printQuery.ReserveNo;
            printDate = printQuery.PrintDate;

            // serialIdはサーバで取得してくため初期値は空欄で良い
            serialId = string.Empty;

            placeId = (int)AMDaemon.Allnet.Auth.LocationId;
            clientId = AMDaemon.System.KeychipId.ShortValue;

            // The card payload comes from the query. The ROM version and the holograph flag are
            // both derived from the query's CardId through MAIStudioHelper.
            userCard = printQuery.getPacketUserCard();
            cardRomVersion = MAIStudioHelper.cardIdToVersionId(printQuery.CardId);
            isHolograph = MAIStudioHelper.isHolo(printQuery.CardId);

            // The printer serial is read from the shared print library when the object is created.
            printerSerialId = CommonContext.Instance.PrintLib.Serial;

            // 印刷オプションは今回は全部FALSEを送る
            printOption1 = false;
            printOption2 = false;
            printOption3 = false;
            printOption4 = false;
            printOption5 = false;
            printOption6 = false;
            printOption7 = false;
            printOption8 = false;
            printOption9 = false;
            printOption10 = false;

            // createdはサーバ側で生成するためここは空欄で良い
            created = string.Empty;
        }

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static UserPrintDetail deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UserPrintDetail>(str);
        }
    }

    [Serializable]
    public struct UpsertUserPrintRequest : RequestBase
    {
        public long userId;
        public long orderId;
        public UserPrintReserve userPrintReserve;
        public UserPrintDetail userPrintDetail;

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static UpsertUserPrintRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintRequest>(str);
        }
    }

    /// <summary>
    /// orderId and serialId from this response are written back into the print query. startDate and
    /// endDate update the user's card.
    /// </summary>
    [Serializable]
    public struct UpsertUserPrintResponse : ResponseBase
    {
        public int returnCode;
        public long orderId;
        public string serialId;
        public string startDate;    // is YYYYMMDD format
        public string endDate;      // is YYYYMMDD format

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static UpsertUserPrintResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintResponse>(str);
        }
    }

    public class UpsertUserPrint : QueryBase
    {
        public const string URL_ = "CMUpsertUserPrintApi";

        public UpsertUserPrintRequest request_;
        public UpsertUserPrintResponse response_;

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

            response_ = UpsertUserPrintResponse.deserialize(str);

            return true;
        }
    }

    public class PacketUpsertUserPrint : Packet
    {
        private CardMaker.MAI.MAIPrintQueue.MAIQuery printQuery_;

        public PacketUpsertUserPrint(
            CardMaker.MAI.MAIPrintQueue.MAIQuery printQuery)
        {
            printQuery_ = printQuery;

            // 印刷予約日付時刻を決定する
            var toDate = NetPacketUtil.LocalNow;
            // The constructor changes the caller's query. ReservedTime and PrintDate are set here,
            // before the payload objects are built, because both constructors copy PrintDate.
            printQuery.ReservedTime = toDate;
            // The date string comes from NetPacketUtil.toLogDateString, called with the argument 7
            // as given.
            printQuery.PrintDate = NetPacketUtil.toLogDateString(toDate, 7);

            var query = new UpsertUserPrint();
            // The user ID is taken from the current MAIContext user, not from a parameter.
            query.request_.userId = MAIContext.Instance.User.UserID;
            // The request goes out with orderId 0. The orderId in the response is the value
            // procAtReceived stores on the query.
            query.request_.orderId = 0;
            query.request_.userPrintReserve = new UserPrintReserve(printQuery);
            query.request_.userPrintDetail = new UserPrintDetail(printQuery);

            create(query);
        }

        public override  PacketBase.State proc()
        {
            switch (base.proc())
            {
                case CardMaker.Common.PacketBase.State.Done:
                    {
                        var query = query_ as UpsertUserPrint;
                        var response = query.response_;
                        int returnCode = response.returnCode;

                        // Only code 1 applies the response to the query. Any other code leaves the
                        // query unchanged and replaces Done with Error.
                        switch (returnCode)
                        {
                            case 1:   // 正常
                                procAtReceived(printQuery_,
                                    response.orderId, response.serialId,
                                    response.startDate, response.endDate);
                                break;
                            default:
                                state_ = PacketBase.State.Error;
                                break;
                        }
                    }
                    break;
                case CardMaker.Common.PacketBase.State.Error:
                    break;
            }

            return this.state_;
        }

        /// <summary>
        /// This static method depends only on its arguments and the current MAIContext user. A null
        /// query returns without any change.
        /// </summary>
        public static void procAtReceived(
            CardMaker.MAI.MAIPrintQueue.MAIQuery printQuery,
            long orderId, string serialId,
            string startDate, string endDate)
        {
            if (printQuery == null)
            {
                return;
            }

            // クエリの取得したデータセット
            printQuery.OrderId = orderId;
            printQuery.SerialId = serialId;

            // スタートエンド日付の更新
            var user = MAIContext.Instance.User;
            // The card is looked up by the query's CardType. If the user has no such card, the
            // date update is skipped, but updateEndDate still runs.
            var userCard = user.getUserCard(printQuery.CardType);
            if (userCard != null)
            {
                userCard.updateStartEnd(startDate, endDate);
            }

            // updateEndDate runs after the card's start and end dates are updated.
            printQuery.updateEndDate();
        }
    }
}
