/*
 * Reads a user's main data record from the server and reports whether that user exists.
 * IsExistUser starts false in the constructor. It becomes true only when a Done response carries a
 * non-empty user name, and in that case the response is copied into user_.Data.
 */
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketGetUserData : Packet
    {
        private MU3User user_;

        public PacketGetUserData(MU3User user)
        {
            user_ = user;
            var query = new GetUserData();
            query.request_.userId = user_.UserID;
            this.IsExistUser = false;
            create(query);
        }

        public bool IsExistUser { get; set; }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var data = user_.Data;
                var res = (query_ as GetUserData).response_;
                var userData = res.userData;
                // An empty or missing name counts as no user. For example, a reply with userName
                // "" leaves IsExistUser false and the user's data unchanged.
                if (!string.IsNullOrEmpty(userData.userName))
                {
                    this.IsExistUser = true;
                    data.copyFrom(userData);
                }
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
