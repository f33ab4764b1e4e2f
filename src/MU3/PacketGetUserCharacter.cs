/*
 * Loads a user's characters in pages of at most MaxCount entries and stores them on the user. Each
 * character id is checked against the shared data manager's master data. Pages are chained by
 * reusing the query with the nextIndex the server returns. The collected list replaces
 * user_.Characters only when a page arrives with no further index.
 */
using System.Collections.Generic;
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketGetUserCharacter : Packet
    {
        public const int MaxCount = 50;

        private MU3User user_;
        private List<MU3UserCharacter> characters_ = new List<MU3UserCharacter>(16);

        public PacketGetUserCharacter(MU3User user)
        {
            user_ = user;
            var query = new GetUserCharacter();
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
                var dataManager = CommonContext.Instance.MU3DataManager;
                var res = (query_ as GetUserCharacter).response_;
                for (int i = 0; i < res.length; ++i)
                {
                    // Characters whose id has no master data are skipped and never reach the
                    // user's list.
                    var data = dataManager.getChara(res.userCharacterList[i].characterId);
                    if (data == null)
                    {
                        continue;
                    }
                    var chara = new MU3UserCharacter();
                    chara.copyFrom(res.userCharacterList[i]);
                    this.characters_.Add(chara);
                }
                if (0 < res.nextIndex)
                {
                    var getUserCharacter = query_ as GetUserCharacter;
                    getUserCharacter.request_.nextIndex = res.nextIndex;
                    // Length and nextIndex are zeroed before the query is re-created, so this
                    // page's values are not left in place for the next response.
                    getUserCharacter.response_.length = 0;
                    getUserCharacter.response_.nextIndex = 0;
                    create(query_);
                }
                else
                {
                    // This runs only on the final page, so a failed middle page leaves the user's
                    // previous character list in place.
                    user_.Characters = this.characters_;
                }
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
