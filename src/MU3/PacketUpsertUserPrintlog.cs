/*
 * Logs a finished card print on the server and stores the card's updated state. The constructor
 * reads the job's orderId_ and serialId_, which PacketUpsertUserPrint wrote. It also reads the
 * nested print job's start time, end time and result, and turns a nonzero result into an error
 * entry. When the job's options ask for it, it stamps the card's KaikaDate and ChoKaikaDate with
 * the local time. It then sends the log together with copies of the user data and that card.
 */
using System.Text;
using CardMaker.Common;

namespace CardMaker
{
    namespace MU3
    {
        public class PacketUpsertUserPrintlog : Packet
        {
            private MU3User user_;
            private MU3PrintQueue.MU3Query printQuery_;

            public PacketUpsertUserPrintlog(MU3User user, MU3PrintQueue.MU3Query query, string printerSerial)
            {
                user_ = user;
                printQuery_ = query;

                UserPrintlog userPrintlog = new UserPrintlog();
                userPrintlog.orderId = printQuery_.orderId_;
                userPrintlog.printNumber = printQuery_.reserveNo_;
                userPrintlog.serialId = printQuery_.serialId_;
                userPrintlog.placeId = AMDaemon.Allnet.Auth.LocationId;
                userPrintlog.clientId = AMDaemon.System.KeychipId.ShortValue;
                userPrintlog.printerSerialId = printerSerial;
                userPrintlog.printDate = NetPacketUtil.toLogTimeString(NetPacketUtil.LocalNow);
                userPrintlog.startDate = NetPacketUtil.toString(printQuery_.printQuery_.startTime_);
                userPrintlog.endDate = NetPacketUtil.toString(printQuery_.printQuery_.endTime_);
                // A result of 0 counts as success; any other value is converted to main and sub
                // error codes plus a message for the log.
                if (printQuery_.printQuery_.Result != 0)
                {
                    int main, sub;
                    string msg, msg_d;
                    PrintLib.convertToGameError(out main, out sub, out msg, out msg_d, printQuery_.printQuery_.Result);
                    userPrintlog.isError = true;
                    // When the conversion yields no codes and no message, a fixed busy message is
                    // logged instead of an empty one.
                    if (main == 0 && sub == 0 && string.IsNullOrEmpty(msg))
                        msg = "ビジー状態です。";
                    // This uses the shared StringBuilder from CommonContext, which comes back
                    // empty, so only this entry ends up in the error log.
                    StringBuilder builder = ContextBase<CommonContext>.Instance.StringBuilder;
                    // For example, main 3, sub 1 and msg "x" give "main:3 sub:1 msg:x"; msg_d is
                    // not logged.
                    userPrintlog.errorLog = builder.AppendFormat("main:{0} sub:{1} msg:{2}", main, sub, msg).ToString();
                }
                else
                {
                    userPrintlog.isError = false;
                    userPrintlog.errorLog = string.Empty;
                }

                MU3UserCard card = user_.getCard(printQuery_.cardId_, false);
                // The card object is changed in place before it is copied, so both the local card
                // and the request carry the new date.
                if (query.check((uint)MU3PrintQueue.PrintOption.KaikaDatePrint))
                    card.KaikaDate = NetPacketUtil.LocalNow;
                if (query.check((uint)MU3PrintQueue.PrintOption.ChoKaikaDatePrint))
                    card.ChoKaikaDate = NetPacketUtil.LocalNow;

                UserData userData = new UserData();
                user_.Data.copyTo(userData);

                UserCard userCard = new UserCard();
                card.copyTo(userCard);

                // This local hides the inherited query_ field only inside the constructor; proc
                // reads the field.
                UpsertUserPrintlog query_ = new UpsertUserPrintlog();
                query_.request_.userId = user_.UserID;
                query_.request_.userPrintlog = userPrintlog;
                query_.request_.userData = userData;
                query_.request_.userCard = userCard;
                create(query_);
            }

            public MU3PrintQueue.MU3Query PrintQuery
            {
                get { return printQuery_; }
            }

            public override PacketBase.State proc()
            {
                switch (procImpl())
                {
                    case State.Done:
                        UpsertUserPrintlogResponse resp = (query_ as UpsertUserPrintlog).response_;
                        switch (resp.returnCode)
                        {
                            // Unlike the other upsert packets, no return code sets Error here, and
                            // state_ is returned unchanged.
                            case 1:     //正常
                                break;
                            default:    //失敗
                                break;
                        }
                        break;
                    case State.Error:
                        break;
                }

                return state_;
            }
        }

    }
}
