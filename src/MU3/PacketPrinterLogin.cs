/*
 * Logs a user in to the printer service and records the server's return code. The request carries
 * the region, place and client ids, the access code and the user id. On Done, the return code is
 * kept in Result, and a code of 1 updates the place in the user's data.
 */
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketPrinterLogin : Packet
    {
        private MU3User user_;

        /// <summary>
        /// Stays 0 until a Done response arrives, so after an error Result reads 0.
        /// </summary>
        private int result_;

        public PacketPrinterLogin(MU3User user)
        {
            user_ = user;
            var query = new PrinterLogin();
            query.request_.regionId = Auth.RegionCode;
            query.request_.placeId = Auth.LocationId;
            query.request_.clientId = KeychipId.ShortValue;
            query.request_.accessCode = user.AccessCode;
            query.request_.userId = user.UserID;
            create(query);
        }

        public int Result { get { return result_; } }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                result_ = (query_ as PrinterLogin).response_.returnCode;
                switch (result_)
                {
                // Only return code 1 changes the user's data. Every other code is just stored in
                // Result.
                case 1:
                    user_.Data.updatePlace();
                    break;
                default:
                    break;
                }
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
