/*
 * Asks the server to roll a gacha for the current context user and stores the drawn cards in the
 * user's GachaRollInfo. The constructor sends the roll parameters with the region, place and
 * client ids. On Done, proc takes at most 11 returned cards and keeps only those with card master
 * data. It writes them in order to GachaRollInfo, both as MU3GachaCard objects and as the raw
 * server cards.
 */
using System;
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketRollGacha : Packet
    {
        public PacketRollGacha(int gachaId, int times, bool changeRate, int bookId, int bookUseCount)
        {
            var query = new RollGacha();
            var mu3Context = MU3Context.Instance;
            query.request_.regionId = Auth.RegionCode;
            query.request_.placeId = Auth.LocationId;
            query.request_.clientId = KeychipId.ShortValue;
            query.request_.userId = mu3Context.User.UserID;
            query.request_.gachaId = gachaId;
            query.request_.times = times;
            query.request_.changeRate = changeRate;
            query.request_.bookId = bookId;
            query.request_.bookUseCount = bookUseCount;
            create(query);
        }

        /// <summary>
        /// Count and Cards read the unfiltered response list, so they can include cards that proc
        /// dropped for missing master data.
        /// </summary>
        public int Count
        {
            get
            {
                var cards = (query_ as RollGacha).response_.gameGachaCardList;
                return cards == null ? 0 : cards.Length;
            }
        }

        public GachaCard[] Cards { get { return (query_ as RollGacha).response_.gameGachaCardList; } }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var mu3DataManager = CommonContext.Instance.MU3DataManager;
                var res = (query_ as RollGacha).response_;
                // A reply with no cards or a non-positive length becomes an error before
                // GachaRollInfo is touched.
                if (res.length <= 0 || res.gameGachaCardList == null)
                {
                    state_ = State.Error;
                    break;
                }

                // The number of processed cards is capped at 11. For example, a length of 15 gives
                // 11 and a length of 5 gives 5.
                var numCards = Mathf.Min(11, res.length);
                var gachaRollInfo = MU3Context.Instance.User.GachaRollInfo;
                var rawCards = new GachaCard[numCards];
                gachaRollInfo.NumCards = numCards;
                var numActualCards = 0;
                for (int i = 0; i < numCards; ++i)
                {
                    var data = mu3DataManager.getCard(res.gameGachaCardList[i].cardId);
                    if (data == null)
                    {
                        // Cards with no master data are skipped without leaving a gap, because
                        // numActualCards advances only for kept cards.
                        continue;
                    }
                    var card = new MU3GachaCard();
                    card.copyFrom(res.gameGachaCardList[i], data.SortOrder);
                    gachaRollInfo.setGachaCard(numActualCards, card);
                    rawCards[numActualCards] = res.gameGachaCardList[i];
                    ++numActualCards;
                }
                // NumCards is first set to the capped count and then corrected here. For example,
                // 11 cards with 2 unknown ids end with NumCards 9 and rawCards trimmed to 9
                // entries.
                gachaRollInfo.NumCards = numActualCards;
                Array.Resize(ref rawCards, numActualCards);

                var rollReq = (query_ as RollGacha).request_;
                gachaRollInfo.setRawGachaCards(rawCards);

                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
