/*
 * Uploads the result of a gacha roll together with the user's changed cards, characters and items.
 * On a return code of 1, it clears change flags and updates the gacha's counters. The request
 * carries the gacha id and roll count, the gacha's select points, the play log date and the drawn
 * cards. The card, character and item lists come from the PacketUpsertUserAll helpers, so each
 * list carries one flag character per entry. Any other return code turns a Done reply into an
 * error and changes nothing.
 */
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketUpsertUserGacha : Packet
    {
        private MU3User user_;

        private MU3UserGacha userGacha_;

        private int gachaCount_;

        public PacketUpsertUserGacha(MU3User user, MU3UserGacha gacha, int gachaCount, GachaCard[] gachaCards)
        {
            user_ = user;
            this.userGacha_ = gacha;
            gachaCount_ = gachaCount;
            // A null card array is replaced with an empty one, so the request always carries a
            // card list.
            if (gachaCards == null)
            {
                gachaCards = new GachaCard[] { };
            }

            var userDatum = new UserData();
            user_.Data.copyTo(userDatum);

            var gacha1 = new CMUpsertUserGacha();
            gacha1.userData = new UserData[] { userDatum };
            gacha1.gameGachaCardList = gachaCards;
            // These lists are taken when the packet is constructed. The clearFlags here runs
            // later, on the response.
            PacketUpsertUserAll.getUserCards(out gacha1.userCardList, out gacha1.isNewCardList, user_);
            PacketUpsertUserAll.getUserCharacters(out gacha1.userCharacterList, out gacha1.isNewCharacterList, user_);
            PacketUpsertUserAll.getUserItems(out gacha1.userItemList, out gacha1.isNewItemList, user_);

            var query = new UpsertUserGacha();
            query.request_.regionId = Auth.RegionCode;
            query.request_.placeId = Auth.LocationId;
            query.request_.clientId = KeychipId.ShortValue;
            query.request_.userId = user_.UserID;
            query.request_.gachaId = userGacha_.ID;
            query.request_.gachaCnt = gachaCount_;
            query.request_.selectPoint = userGacha_.SelectPoint;
            query.request_.playDate = user.PlayLogDateString;
            query.request_.cmUpsertUserGacha = gacha1;

            create(query);
        }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var res = (query_ as UpsertUserGacha).response_;
                switch (res.returnCode)
                {
                case 1:
                    this.clearFlags();
                    // The roll count is compared in turn with the three entries of
                    // MU3Static.GachaRollCounts, and the first match picks which counter grows. A
                    // match with the second entry also sets DailyGachaDate to the user's play log
                    // date. A count that matches none of them still adds to TotalGachaCount.
                    if (MU3Static.GachaRollCounts[0] == this.gachaCount_)
                    {
                        userGacha_.DailyGachaCount += this.gachaCount_;
                    }
                    else if (MU3Static.GachaRollCounts[1] == this.gachaCount_)
                    {
                        userGacha_.DailyGachaDate = user_.PlayLogDate;
                        userGacha_.FiveGachaCount += this.gachaCount_;
                    }
                    else if (MU3Static.GachaRollCounts[2] == this.gachaCount_)
                    {
                        userGacha_.ElevenGachaCount += this.gachaCount_;
                    }
                    // Every successful upload adds the roll count to the total, whichever branch
                    // ran above.
                    userGacha_.TotalGachaCount += this.gachaCount_;
                    break;
                default:
                    state_ = State.Error;
                    break;
                }
                break;
            case State.Error:
                break;
            }
            return state_;
        }

        /// <summary>
        /// Clears the flags on every card, character and item that is still flagged when the
        /// response arrives, not only those in the request. PacketUpsertUserAll does this
        /// differently.
        /// </summary>
        private void clearFlags()
        {
            var cards = user_.Cards;
            for (int i = 0; i < cards.Count; ++i)
            {
                if (cards[i].IsChanged)
                {
                    cards[i].clearFlags();
                }
            }
            var characters = user_.Characters;
            for (int i = 0; i < characters.Count; ++i)
            {
                if (characters[i].IsChanged)
                {
                    characters[i].clearFlags();
                }
            }
            var items = user_.Items;
            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].IsChanged)
                {
                    items[i].clearFlags();
                }
            }
        }
    }
}
