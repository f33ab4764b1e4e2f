/*
 * Sends a log entry for one print attempt. UserPrintlog copies the print query's order and serial
 * ids, reserve number, start and end times, card and gacha ids and error state, and adds the
 * location, keychip and printer serial. PacketUpsertUserPrintlog sends it through an
 * UpsertUserPrintlog query, and the packet's result does not depend on the server's return code.
 */
using AMDaemon;
using AMDaemon.Allnet;
using CardMaker.Common;

namespace CardMaker.CHU
{
    // --------------------------------------------- //

    [System.Serializable]
    public class UserPrintlog
    {
        public long orderId;
        public int printNumber;
        public string printDate;
        public string serialId;
        public int placeId;
        public string clientId;
        public string printerSerialId;
        public string startDate;
        public string endDate;
        public int cardId;
        public int gachaId;
        public bool isReprint;
        public bool isError;
        public string errorLog;

        /// <summary>
        /// The parameterless constructor is private, so code outside this class can only build a
        /// log from a print query.
        /// </summary>
        private UserPrintlog()
        {

        }

        public UserPrintlog(CHUPrintQueue.CHUQuery printQuery, string printerSerial)
        {
            // OrderId and SerialId are the values PacketUpsertUserPrint stored on the query after
            // a successful reply; if that step failed, they keep whatever the query held before.
            orderId = printQuery.OrderId;
            printNumber = printQuery.ReserveNo;
            // printDate is the time this log is built, formatted with toLogTimeString, not the
            // date stamped on the query when the print was reserved.
            printDate = NetPacketUtil.toLogTimeString(NetPacketUtil.LocalNow);
            serialId = printQuery.SerialId;
            placeId = (int)Auth.LocationId;
            clientId = AMDaemon.System.KeychipId.ShortValue;
            printerSerialId = printerSerial;
            startDate = NetPacketUtil.toString(printQuery.CmnQuery.startTime_);
            endDate = NetPacketUtil.toString(printQuery.CmnQuery.endTime_);
            cardId = printQuery.CardId;
            gachaId = printQuery.GachaId;
            // isReprint follows the query's recovery flag.
            isReprint = printQuery.IsRecoverySeq;
            isError = false;
            errorLog = string.Empty;

            // The error fields default to no error and are filled from the query only when it
            // reports an error.
            if (printQuery.hasSomeError())
            {
                isError = true;
                errorLog = printQuery.getPrintLogErrorLog();
            }
        }

        public string serialize()
        {
            return NetPacketSerialize.toJson<UserPrintlog>(this);
        }

        public static UserPrintlog deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UserPrintlog>(str);
        }
    }

    // --------------------------------------------- //

    [System.Serializable]
    public struct UpsertUserPrintlogRequest : RequestBase
    {
        public long userId;
        public UserPrintlog userPrintlog;

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserPrintlogRequest>(this);
        }

        public static UpsertUserPrintlogRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintlogRequest>(str);
        }
    }

    [System.Serializable]
    public struct UpsertUserPrintlogResponse : ResponseBase
    {
        public int returnCode;
        public long orderId;
        public string serialId;
        public string apiName;

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserPrintlogResponse>(this);
        }

        public static UpsertUserPrintlogResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintlogResponse>(str);
        }
    }

    // --------------------------------------------- //

    public class UpsertUserPrintlog : QueryBase
    {
        public const string URL_ = "CMUpsertUserPrintlogApi";

        public UpsertUserPrintlogRequest request_;
        public UpsertUserPrintlogResponse response_;

        public override string URL
        {
            get { return UpsertUserPrintlog.URL_; }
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

            response_ = UpsertUserPrintlogResponse.deserialize(str);

            return true;
        }
    }

    public class PacketUpsertUserPrintlog : Packet
    {
        public PacketUpsertUserPrintlog(CHUUser user, CHUPrintQueue.CHUQuery printQuery, string printerSerial)
        {
            UpsertUserPrintlog upsertUserPrintlog = new UpsertUserPrintlog();

            upsertUserPrintlog.request_.userId = user.UserID;
            // The log is built when the packet is constructed, so printDate and the error state
            // reflect that moment.
            upsertUserPrintlog.request_.userPrintlog = new UserPrintlog(printQuery, printerSerial);

            create(upsertUserPrintlog);
        }

        public override PacketBase.State proc()
        {
            switch (base.proc())
            {
                case PacketBase.State.Done:
                    {
                        UpsertUserPrintlogResponse response = (query_ as UpsertUserPrintlog).response_;

                        // Both branches do nothing: the return code and the returned order and
                        // serial ids are ignored, so only a failure in the base call makes this
                        // packet fail.
                        switch (response.returnCode)
                        {
                            case 1:
                                break;

                            default:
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
