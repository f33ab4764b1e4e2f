/*
 * Builds and sends a gacha supply upsert for one user, then on success clears the change flags of
 * that user's cards and characters. The constructor copies the user's data and collects card and
 * character lists through PacketUpsertUserAll's helpers. It adds a supply log stamped with the
 * local time, the user's current supplyId_ and this location, then hands the request to create.
 * proc advances the exchange through procImpl and reads the server's return code once it is done.
 */
using System.Collections.Generic;
using CardMaker.Common;

namespace CardMaker
{
    namespace MU3
    {
        public class PacketUpsertUserGachaSupply : Packet
        {
            /// <summary>
            /// Kept so that proc can reach the same user's cards and characters after the response
            /// arrives.
            /// </summary>
            readonly MU3User user_;

            public PacketUpsertUserGachaSupply(MU3User user)
            {
                user_ = user;

                UserData userData = new UserData();
                // The request gets its own UserData filled from user_.Data rather than holding
                // user_.Data itself.
                user_.Data.copyTo(userData);

                CMUpsertUserGachaSupply sup = new CMUpsertUserGachaSupply();
                sup.userData = new UserData[] { userData };
                PacketUpsertUserAll.getUserCards(out sup.userCardList, out sup.isNewCardList, user_);
                PacketUpsertUserAll.getUserCharacters(out sup.userCharacterList, out sup.isNewCharacterList, user_);
                UserGachaSupplylog supLog = new UserGachaSupplylog();
                supLog.userSupplyDate = NetPacketUtil.toString(NetPacketUtil.LocalNow);
                supLog.supplyId = user_.SupplyData.supplyId_;
                supLog.placeId = (int)AMDaemon.Allnet.Auth.LocationId;
                sup.userGachaSupplylog = supLog;

                UpsertUserGachaSupply query = new UpsertUserGachaSupply();
                query.request_.regionId = AMDaemon.Allnet.Auth.RegionCode;
                query.request_.placeId = (int)AMDaemon.Allnet.Auth.LocationId;
                query.request_.clientId = AMDaemon.System.KeychipId.ShortValue;
                query.request_.userId = user_.UserID;
                query.request_.cmUpsertUserGachaSupply = sup;

                create(query);
            }

            public override PacketBase.State proc()
            {
                switch (procImpl())
                {
                    case State.Done:
                        {
                            UpsertUserGachaSupplyResponse resp = (query_ as UpsertUserGachaSupply).response_;
                            switch (resp.returnCode)
                            {
                                case 1://正常終了
                                    // Flags are cleared only after the server has accepted the
                                    // upsert; on any error they stay set.
                                    clearFlags();
                                    break;
                                // Code 120 ends in the same Error state as the default branch.
                                case 120://ユーザー不明エラー
                                    state_ = State.Error;
                                    break;
                                default://失敗
                                    state_ = State.Error;
                                    break;
                            }
                            break;
                        }
                    case State.Error:
                        break;
                }

                return state_;
            }

            /// <summary>
            /// Resets change tracking only on entries whose IsChanged is true and leaves the other
            /// entries untouched.
            /// </summary>
            void clearFlags()
            {
                List<MU3UserCard> cards = user_.Cards;
                for (int i = 0; i < cards.Count; ++i)
                {
                    if (cards[i].IsChanged)
                        cards[i].clearFlags();
                }

                List<MU3UserCharacter> characters = user_.Characters;
                for (int i = 0; i < characters.Count; ++i)
                {
                    if (characters[i].IsChanged)
                        characters[i].clearFlags();
                }
            }
        }
    }
}
