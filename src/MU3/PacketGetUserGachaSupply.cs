/*
 * Fetches the user's gacha supply data and records it on both the user and the context. On Done,
 * the supply id, card list and length become a new MU3User.Supply on the user. The context's
 * IsSupply flag is set only from the length.
 */
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketGetUserGachaSupply : Packet
    {
        private MU3Context mu3Context_;

        private MU3User user_;

        public PacketGetUserGachaSupply(MU3Context mu3Context)
        {
            mu3Context_ = mu3Context;
            user_ = mu3Context_.User;
            var query = new GetUserGachaSupply();
            query.request_.userId = user_.UserID;
            create(query);
        }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var res = (query_ as GetUserGachaSupply).response_;
                var id = res.supplyId;
                var ids = res.supplyCardList;
                var length = res.length;
                user_.SupplyData = new MU3User.Supply(id, length, ids);
                // IsSupply is true only for a positive length. A length of 0 still stores supply
                // data, but marks the context as having no supply.
                mu3Context_.IsSupply = 0 < length;
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
