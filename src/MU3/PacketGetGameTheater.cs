/*
 * Fetches the theater list from the server and passes it to a gacha context. The isAllTheater flag
 * is sent as given. On Done, the returned theater list and registration id list go into the
 * context's set method. On Error, the context is left alone and the state is returned.
 */
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    /// <summary>
    /// 全劇場一覧を取得
    /// </summary>
    public class PacketGetGameTheater : Packet
    {
        private MU3GachaContext gachaContext_;

        public PacketGetGameTheater(MU3GachaContext gachaContext, bool isAllTheater)
        {
            gachaContext_ = gachaContext;
            var query = new GetGameTheater();
            query.request_.isAllTheater = isAllTheater;
            create(query);
        }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var res = (query_ as GetGameTheater).response_;
                gachaContext_.set(res.gameTheaterList, res.registIdList);
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
