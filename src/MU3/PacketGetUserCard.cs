/*
 * Loads a user's cards in pages and stores the filtered result on the user. Each request asks for
 * at most MaxCount entries, starting at nextIndex. While the server returns a positive nextIndex,
 * proc reuses the same query for the next page and rebuilds the client with create. The list is
 * assigned to user_.Cards only after the last page arrives.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketGetUserCard : Packet
    {
        public const int MaxCount = 50;

        private MU3User user_;
        /// <summary>
        /// Collects the kept cards across every page, so it must outlive each single response.
        /// </summary>
        private List<MU3UserCard> cards_ = new List<MU3UserCard>(64);

        public PacketGetUserCard(MU3User user)
        {
            user_ = user;
            var query = new GetUserCard();
            query.request_.userId = user_.UserID;
            query.request_.nextIndex = 0;
            query.request_.maxCount = MaxCount;
            create(query);
        }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var res = (query_ as GetUserCard).response_;
                for (int i = 0; i < res.length; ++i)
                {
                    var card = new MU3UserCard();
                    card.copyFrom(res.userCardList[i]);
                    // A card is kept only when both its card name and its character name are valid
                    // and the card is not digital.
                    if (!card.CardData.Name.IsValid())
                    {
                        continue;
                    }
                    if (!card.CharaData.Name.IsValid())
                    {
                        continue;
                    }
                    if (card.CardData.IsDigital)
                    {
                        continue;
                    }
                    this.cards_.Add(card);
                }
                if (0 < res.nextIndex)
                {
                    var getUserCard = query_ as GetUserCard;
                    getUserCard.request_.nextIndex = res.nextIndex;
                    // The previous page's length and nextIndex are reset before the query is
                    // re-created, so they are not left in place for the next round.
                    getUserCard.response_.length = 0;
                    getUserCard.response_.nextIndex = 0;
                    create(query_);
                }
                else
                {
                    user_.Cards = this.cards_;
                }
                break;
            case State.Error:
                break;
            }
            return state_;
        }

        [Conditional("LOCATION_TEST")]
        private void compensation()
        {
        }
    }
}
