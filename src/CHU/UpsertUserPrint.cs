/*
 * Registers one card print with the server before printing. PacketUpsertUserPrint stamps the print
 * query with the current time, builds a reserve record and a detail record from it, and sends them
 * through an UpsertUserPrint query with order id 0. When the server answers with code 1, the
 * returned order id and serial id are written back into the same print query, where UserPrintlog
 * later reads them. Any other code makes the packet fail.
 */
using AMDaemon;
using AMDaemon.Allnet;
using CardMaker.Common;

namespace CardMaker.CHU
{
    // --------------------------------------------- //

    [System.Serializable]
    public class UserPrintReserve
    {
        public long orderId;
        public string printDate;
        public int reserveCount;

        /// <summary>
        /// This is a single reservation for one card: the order id starts at 0 and the count at 1,
        /// and only the print date comes from the query.
        /// </summary>
        public UserPrintReserve(CHUPrintQueue.CHUQuery printQuery)
        {
            orderId = 0;
            printDate = printQuery.PrintDate;
            reserveCount = 1;
        }

        public string serialize()
        {
            return NetPacketSerialize.toJson<UserPrintReserve>(this);
        }

        public static UserPrintReserve deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UserPrintReserve>(str);
        }
    }

    [System.Serializable]
    public class UserPrintDetail
    {
        public long orderId;
        public int printNumber;
        public string printDate;
        public string serialId;
        public int placeId;
        public string clientId;
        public string printerSerialId;
        public int cardId;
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
        public string created;

        /// <summary>
        /// printQuery.PrintDate must already be set, which PacketUpsertUserPrint does before
        /// building this.
        /// </summary>
        public UserPrintDetail(CHUPrintQueue.CHUQuery printQuery)
        {
            orderId = 0;
            printNumber = printQuery.ReserveNo;
            printDate = printQuery.PrintDate;
            // serialId and created are sent empty; the serial id the server assigns comes back in
            // the response and is stored on the query, not here.
            serialId = string.Empty;
            placeId = (int)Auth.LocationId;
            clientId = AMDaemon.System.KeychipId.ShortValue;
            cardId = printQuery.CardId;
            // The printer serial is read from PrintLib at the moment this detail is built.
            printerSerialId = CommonContext.Instance.PrintLib.Serial;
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
            created = string.Empty;
        }

        public string serialize()
        {
            return NetPacketSerialize.toJson<UserPrintDetail>(this);
        }

        public static UserPrintDetail deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UserPrintDetail>(str);
        }
    }

    // --------------------------------------------- //

    [System.Serializable]
    public struct UpsertUserPrintRequest : RequestBase
    {
        public long userId;
        public long orderId;
        public UserPrintReserve userPrintReserve;
        public UserPrintDetail userPrintDetail;

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserPrintRequest>(this);
        }

        public static UpsertUserPrintRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintRequest>(str);
        }
    }

    [System.Serializable]
    public struct UpsertUserPrintResponse : ResponseBase
    {
        public int returnCode;
        public long orderId;
        public string serialId;
        public string apiName;

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserPrintResponse>(this);
        }

        public static UpsertUserPrintResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintResponse>(str);
        }
    }

    // --------------------------------------------- //

    public class UpsertUserPrint : QueryBase
    {
        public const string URL_ = "CMUpsertUserPrintApi";

        public UpsertUserPrintRequest request_;
        public UpsertUserPrintResponse response_;

        public override string URL
        {
            get { return UpsertUserPrint.URL_; }
        }

        public override long UserID
        {
            get { return request_.userId; }
        }

        public override RequestBase Request
        {
            get { return request_; }
        }

        public override ResponseBase Response
        {
            get { return response_; }
        }

        public override bool setResponse(string str)
        {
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
        /// <summary>
        /// Kept so proc can write the order and serial ids returned by the server back into the
        /// query.
        /// </summary>
        private CHUPrintQueue.CHUQuery printQuery_;

        public PacketUpsertUserPrint(CHUPrintQueue.CHUQuery printQuery)
        {
            printQuery_ = printQuery;

            // The time is stamped on the query before the reserve and detail records are built,
            // because both read PrintDate from it; building them first would send the old date.
            System.DateTime now = NetPacketUtil.LocalNow;
            printQuery.ReservedTime = now;
            printQuery.PrintDate = NetPacketUtil.toLogDateString(now, 7);

            UpsertUserPrint upsertUserPrint = new UpsertUserPrint();

            upsertUserPrint.request_.userId = CHUContext.Instance.User.UserID;
            // Order id 0 is sent here and in the reserve and detail records; the id the server
            // assigns is taken from the response.
            upsertUserPrint.request_.orderId = 0;
            upsertUserPrint.request_.userPrintReserve = new UserPrintReserve(printQuery);
            upsertUserPrint.request_.userPrintDetail = new UserPrintDetail(printQuery);

            create(upsertUserPrint);
        }

        public override PacketBase.State proc()
        {
            switch (base.proc())
            {
                case PacketBase.State.Done:
                    {
                        UpsertUserPrintResponse response = (query_ as UpsertUserPrint).response_;

                        // Only code 1 succeeds; 0, 190, 212 and any other code end in Error and
                        // leave the query's ids unchanged.
                        switch (response.returnCode)
                        {
                            case 1:
                                {
                                    printQuery_.OrderId = response.orderId;
                                    printQuery_.SerialId = response.serialId;
                                }
                                break;

                            case 0:
                            case 190:
                            case 212:
                            default:
                                state_ = PacketBase.State.Error;
                                break;
                        }
                    }

                    break;

                case PacketBase.State.Error:
                    break;
            }

            return state_;
        }
    }
}
