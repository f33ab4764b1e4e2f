/*
 * Downloads the card list of one gacha and stores it on the MU3Gacha object given to the
 * constructor. The request carries the region, place and client ids, the gacha id and the detail
 * flag. When the response arrives, each returned card is matched against the card master data in
 * the shared data manager. Only matched cards become MU3GachaCard entries, which the constructor's
 * gacha object then holds.
 */
using System.Collections.Generic;
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketGetGachaCard : Packet
    {
        private MU3Gacha gacha_;

        /// <param name="isDetail">
        /// 確率あり <- true
        /// 確率なし <- false
        /// </param>
        public PacketGetGachaCard(MU3Gacha gacha, int gachaId, bool isDetail)
        {
            gacha_ = gacha;
            var query = new GetGachaCard();
            query.request_.regionId = Auth.RegionCode;
            query.request_.placeId = Auth.LocationId;
            query.request_.clientId = KeychipId.ShortValue;
            query.request_.gachaId = gachaId;
            query.request_.isDetail = isDetail;
            create(query);
        }

        public MU3Gacha Gacha { get { return gacha_; } }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var dataManager = CommonContext.Instance.MU3DataManager;
                var res = (query_ as GetGachaCard).response_;
                if (res.gameGachaCardList != null)
                {
                    var cards = res.gameGachaCardList;
                    // The gacha's existing list is reused when there is one: it is cleared and
                    // resized rather than replaced, so anything else holding that list sees the
                    // new contents.
                    var gachaCards = gacha_.Cards;
                    if (gachaCards == null)
                    {
                        gachaCards = new List<MU3GachaCard>(cards.Length);
                    }
                    else
                    {
                        gachaCards.Clear();
                        // Setting Capacity is allowed here because Clear has just made Count zero,
                        // and a capacity below Count would throw.
                        gachaCards.Capacity = cards.Length;
                    }
                    for (int i = 0; i < cards.Length; ++i)
                    {
                        // Null entries and cards with no master data are dropped. For example, 10
                        // returned cards with one null and one unknown id leave 8 in the list.
                        if (cards[i] == null)
                        {
                            continue;
                        }
                        var data = dataManager.getCard(cards[i].cardId);
                        if (data == null)
                        {
                            continue;
                        }
                        var card = new MU3GachaCard();
                        card.copyFrom(cards[i], data.SortOrder);
                        gachaCards.Add(card);
                    }
                    gacha_.Cards = gachaCards;
                }
                else
                {
                    // A Done reply with no card list at all is turned into an error, and the
                    // gacha's cards are left as they were.
                    state_ = State.Error;
                }
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
