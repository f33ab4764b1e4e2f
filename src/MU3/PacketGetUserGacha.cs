/*
 * Loads the user's gacha records and replaces user_.UserGachaList with them. The request sends the
 * user id and the isAllGacha switch. On Done, each non-null entry becomes an MU3UserGacha built
 * from its gacha id and then filled by copyFrom. The new list is assigned even when the server
 * sent no entries, so an empty reply clears the user's list.
 */
using System.Collections.Generic;
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketGetUserGacha : Packet
    {
        private MU3User user_;

        /// <param name="isAllGacha">
        /// 生ユーザ情報（確率やガチャカードは入っていない） <- true
        /// ゲーム内ユーザ情報 <- false
        /// </param>
        public PacketGetUserGacha(MU3User user, bool isAllGacha)
        {
            user_ = user;
            var query = new GetUserGacha();
            query.request_.userId = user.UserID;
            query.request_.isAllGacha = isAllGacha;
            create(query);
        }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var res = (query_ as GetUserGacha).response_;
                var count = 0;
                if (res.userGachaList != null)
                {
                    count = res.userGachaList.Length;
                }
                // The larger of the reported length and the array size is used only as the list's
                // starting capacity. For example, length 3 with a 5-entry array reserves room for
                // 5.
                count = Mathf.Max(res.length, count);
                var gachas = new List<MU3UserGacha>(count);
                if (res.userGachaList != null)
                {
                    for (int i = 0; i < res.userGachaList.Length; ++i)
                    {
                        // Null slots in the array are skipped, so the list can hold fewer entries
                        // than the count above.
                        if (res.userGachaList[i] == null)
                        {
                            continue;
                        }
                        var gacha = new MU3UserGacha(res.userGachaList[i].gachaId);
                        gacha.copyFrom(res.userGachaList[i]);
                        gachas.Add(gacha);
                    }
                }
                user_.UserGachaList = gachas;
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
