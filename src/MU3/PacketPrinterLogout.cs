/*
 * Logs a user out of the printer service by user id and keeps the server's return code. proc
 * copies the code from a Done response into Result.
 */
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketPrinterLogout : Packet
    {
        private int result_;

        public PacketPrinterLogout(MU3User user)
        {
            var query = new PrinterLogout();
            query.request_.userId = user.UserID;
            create(query);
        }

        /// <summary>
        /// Holds the last Done response's code, or 0 when none has arrived.
        /// </summary>
        public int Result { get { return result_; } }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                result_ = (query_ as PrinterLogout).response_.returnCode;
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
