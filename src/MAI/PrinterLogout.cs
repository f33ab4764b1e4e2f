/*
 * Tells the "CMLogoutApi" endpoint that a player's printing session has ended. The request sends
 * the player's last e-money credit and brand. PacketPrinterLogout copies the user ID and both
 * e-money values from the user into the request before create takes the query. When processing
 * reaches Done, proc stores the server's returnCode in result_, which callers read through Result.
 * The packet accepts every return code and never turns Done into Error itself.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MAI
{
    [Serializable]
    public struct PrinterLogoutResponse : ResponseBase
    {
        public int returnCode;

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static PrinterLogoutResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<PrinterLogoutResponse>(str);
        }
    }

    public class PrinterLogout : QueryBase
    {
        public const string URL_ = "CMLogoutApi";

        public PrinterLogoutRequest request_;
        public PrinterLogoutResponse response_;

        public override string URL { get { return URL_; } }
        /// <summary>
        /// The user ID is read from request_.userId, so it is 0 until the packet constructor fills
        /// it.
        /// </summary>
        public override long UserID { get { return request_.userId; } }

        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }

        /// <summary>
        /// An empty string signals an error and returns false without touching response_. Otherwise
        /// the reply is parsed and the method returns true.
        /// </summary>
        public override bool setResponse(string str)
        {
            // error response is returned as empty by NetCall.cs
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            response_ = PrinterLogoutResponse.deserialize(str);

            return true;
        }
    }

    /// <summary>
    /// 自分の印刷を終了する際に電子マネー情報をサーバに登録するためのパケットクラス
    /// </summary>
    public class PacketPrinterLogout : Packet
    {
        /// <summary>
        /// 印刷終了パケットを生成する
        /// </summary>
        /// <param name="user">印刷プレイヤー</param>
        public PacketPrinterLogout(
            CardMaker.MAI.MAIUser user)
        {
            var query = new PrinterLogout();
            // The user ID and the e-money values are copied from user.Data at construction time,
            // so later changes to the user do not reach this request.
            query.request_.userId = user.UserID;
            query.request_.cmLastEmoneyCredit = user.Data.LastEmoneyCredit;
            query.request_.cmLastEmoneyBrand = user.Data.LastEmoneyBrand;

            create(query);
        }

        /// <summary>
        /// result_ holds 0 until a Done state copies the server's returnCode into it. After Error
        /// it keeps its previous value.
        /// </summary>
        private int result_;
        public int Result { get { return result_; } }

        public override PacketBase.State proc()
        {
            switch (base.proc())
            {
                case CardMaker.Common.PacketBase.State.Done:
                    {
                        var query = query_ as PrinterLogout;
                        PrinterLogoutResponse response = query.response_;

                        // Every return code is stored as it arrives. The packet does not interpret
                        // it, so a caller must check Result to tell success from refusal.
                        result_ = response.returnCode;
                    }
                    break;
                case CardMaker.Common.PacketBase.State.Error:
                    break;
            }

            return this.state_;
        }
    }
}
