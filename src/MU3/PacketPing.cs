/*
 * Sends a request with no parameters and stores nothing from the reply. Callers learn whether the
 * server answered only from the state that proc returns.
 */
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketPing : Packet
    {
        public PacketPing()
        {
            var query = new Ping();
            create(query);
        }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
