/*
 * Fetches the gacha list from the server and passes it to a gacha context. The constructor sends
 * the request with the isAllGacha switch. When proc sees Done, it hands the returned gacha list
 * and registration id list to the context. An error leaves the context untouched and only returns
 * the state.
 */
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketGetGacha : Packet
    {
        private MU3GachaContext gachaContext_;

        public PacketGetGacha(MU3GachaContext gachaContext, bool isAllGacha)
        {
            gachaContext_ = gachaContext;
            var query = new GetGacha();
            query.request_.isAllGacha = isAllGacha;
            create(query);
        }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var res = (query_ as GetGacha).response_;
                gachaContext_.set(res.gameGachaList, res.registIdList);
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
