/*
 * Loads the user's items of a single ItemType in pages of at most MaxCount entries and adds them
 * to the user. The first request starts at an index derived from the type. Each page keeps only
 * entries that are valid and of the requested kind. Later pages reuse the query with the server's
 * nextIndex, and the kept items are added to the user only after the last page.
 */
using System.Collections.Generic;
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketGetUserItem : Packet
    {
        public const int MaxCount = 50;

        private readonly MU3User user_;
        private readonly ItemType type_;
        private readonly List<MU3UserItem> items_ = new List<MU3UserItem>(8);

        public PacketGetUserItem(MU3User user, ItemType type)
        {
            user_ = user;
            type_ = type;
            var query = new GetUserItem();
            query.request_.userId = user_.UserID;
            // The long literal makes the multiplication 64-bit, so a type of 2 gives 20000000000
            // instead of overflowing int.
            query.request_.nextIndex = (int)type * 10000000000L;
            query.request_.maxCount = MaxCount;
            create(query);
        }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var res = (query_ as GetUserItem).response_;
                for (int i = 0; i < res.length; ++i)
                {
                    if (!res.userItemList[i].isValid)
                    {
                        continue;
                    }
                    // Entries of any other kind are dropped even if the server returns them, so
                    // only the constructor's type is collected.
                    if ((int)this.type_ != res.userItemList[i].itemKind)
                    {
                        continue;
                    }

                    var item = new MU3UserItem(this.type_);
                    item.copyFrom(res.userItemList[i]);
                    this.items_.Add(item);
                }
                if (0 < res.nextIndex)
                {
                    var getUserItem = query_ as GetUserItem;
                    getUserItem.request_.nextIndex = res.nextIndex;
                    getUserItem.response_.length = 0;
                    getUserItem.response_.nextIndex = 0;
                    create(query_);
                }
                else
                {
                    // addItems is called once with all pages' items. A failed page before the last
                    // one means nothing is added.
                    user_.addItems(this.items_);
                }
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
