/*
 * Sends one print play log for a user, made of a copy of the user data, the current local date as
 * a log string, the caller's kind value and the eco bonus count. proc marks the packet Error for
 * any return code other than 1.
 */
using CardMaker.Common;

namespace CardMaker
{
    namespace MU3
    {
        public class PacketUpsertUserPrintPlaylog : Packet
        {
            public PacketUpsertUserPrintPlaylog(MU3User user, int kind, int ecoBonusCount)
            {
                UserData userData = new UserData();
                // Copied into a fresh UserData so that the request does not hold user.Data itself.
                user.Data.copyTo(userData);

                UpsertUserPrintPlaylog query = new UpsertUserPrintPlaylog();
                query.request_.userId = user.UserID;
                query.request_.playDate = NetPacketUtil.toLogDateString(NetPacketUtil.LocalNow, 7);
                query.request_.kind = kind;
                // ecoBonusCount is passed through as given, with no range check here.
                query.request_.beforehandEcoCnt = ecoBonusCount;
                query.request_.userData = userData;

                create(query);
            }

            public override PacketBase.State proc()
            {
                switch (procImpl())
                {
                    case State.Done:
                        UpsertUserPrintPlaylogResponse resp = (query_ as UpsertUserPrintPlaylog).response_;
                        switch (resp.returnCode)
                        {
                            case 1:     //正常
                                break;
                            default:    //失敗
                                state_ = State.Error;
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
