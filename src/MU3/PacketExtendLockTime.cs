/*
 * Provides the common base for the server packets in this namespace and a packet that asks the
 * server to extend a user's lock time. Each subclass builds its request in its constructor and
 * passes it to create, and its proc runs procImpl and reports the resulting state. The lock-time
 * request carries the user's id and access code, the region, place and client ids, and the number
 * passed as extendTime.
 */
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public abstract class Packet : PacketBase
    {
        protected Packet() : base()
        { }

        protected void dispose()
        {
            // The client may not exist yet, so it is disposed only when one was created.
            if (client_ != null)
            {
                client_.Dispose();
            }
        }

        protected bool create(INetQuery query)
        {
            // Every packet here goes through this overload, so all their requests are aimed at the
            // Ongeki server entry.
            return create(CommonStatic.Server.Ongeki, query);
        }
    }

    public class PacketExtendLockTime : Packet
    {
        public PacketExtendLockTime(int extendTime, MU3User user)
        {
            ExtendLockTime query = new ExtendLockTime();
            query.request_.userId = user.UserID;
            query.request_.regionId = Auth.RegionCode;
            query.request_.placeId = Auth.LocationId;
            query.request_.clientId = KeychipId.ShortValue;
            query.request_.accessCode = user.AccessCode;
            query.request_.extendTime = extendTime;
            create(query);
        }

        public override State proc()
        {
            return procImpl();
        }
    }
}
