/*
 * Sends a printer logout for a user and exposes the server's return code. PrinterLogout is the
 * query that carries the request and parses the reply. PacketPrinterLogout builds that query from
 * a CHUUser, hands it to create, and reads returnCode once its base proc reports Done.
 */
using CardMaker.Common;
using UnityEngine;

namespace CardMaker.CHU
{
    public class PrinterLogout : QueryBase
    {
        public const string URL_ = "PrinterLogoutApi";

        public PrinterLogoutRequest request_;
        public PrinterLogoutResponse response_;

        public override string URL
        {
            get { return PrinterLogout.URL_; }
        }

        public override long UserID
        {
            get { return request_.userId; }
        }

        public override RequestBase Request
        {
            get { return request_; }
        }

        public override ResponseBase Response
        {
            get { return response_; }
        }

        /// <summary>
        /// A null or empty body returns false and leaves response_ untouched; any other body is
        /// deserialized and accepted.
        /// </summary>
        public override bool setResponse(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            response_ = PrinterLogoutResponse.deserialize(str);

            return true;
        }
    }

    // --------------------------------------------- //

    public class PacketPrinterLogout : Packet
    {
        private int result_;

        public int Result
        {
            get { return result_; }
        }

        public PacketPrinterLogout(CHUUser user)
        {
            PrinterLogout createLogoutQuery = new PrinterLogout();

            // The user's e-money value is sent along with the user id.
            createLogoutQuery.request_.userId = user.UserID;
            createLogoutQuery.request_.userEmoney = user.UserEmoney;

            create(createLogoutQuery);
        }

        public override PacketBase.State proc()
        {
            switch (base.proc())
            {
                case PacketBase.State.Done:
                    {
                        PrinterLogout logoutQuery = query_ as PrinterLogout;

                        // The return code is only recorded in Result; no code turns the state into
                        // Error here, unlike the other packets.
                        result_ = logoutQuery.response_.returnCode;
                    }
                    break;

                case PacketBase.State.Error:
                    break;
            }

            // state_ is returned rather than the base result, so whatever the base call left in
            // state_ is what the caller sees.
            return state_;
        }
    }
}
