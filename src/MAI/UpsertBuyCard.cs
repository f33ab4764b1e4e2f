/*
 * Records a card purchase through the "CMUpsertBuyCardApi" endpoint. The request sends the user
 * ID, the location ID from AMDaemon's Allnet auth, the keychip short ID as the client ID, and a
 * serial ID supplied by the caller. PacketUpsertBuyCard keeps a reference to the purchased user
 * card. After a Done state with returnCode 1, it calls clearNew on that card. Any other return
 * code turns the packet's state into Error.
 */
using System;
using CardMaker.Common;

using AMDaemon;

namespace CardMaker.MAI
{
    [Serializable]
    public struct UpsertBuyCardRequest : RequestBase
    {
        public long userId;
        public int placeId;
        public string clientId;
        public string serialId;

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static UpsertBuyCardRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertBuyCardRequest>(str);
        }
    }

    [Serializable]
    public struct UpsertBuyCardResponse : ResponseBase
    {
        public int returnCode;

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static UpsertBuyCardResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertBuyCardResponse>(str);
        }
    }

    public class UpsertBuyCard : QueryBase
    {
        public const string URL_ = "CMUpsertBuyCardApi";

        public UpsertBuyCardRequest request_;
        public UpsertBuyCardResponse response_;

        public override string URL { get { return URL_; } }
        /// <summary>
        /// The user ID comes from the request, so it is 0 until the constructor fills
        /// request_.userId.
        /// </summary>
        public override long UserID { get { return request_.userId; } }

        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }

        public override bool setResponse(string str)
        {
            // error response is returned as empty by NetCall.cs
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            response_ = UpsertBuyCardResponse.deserialize(str);

            return true;
        }
    }

    public class PacketUpsertBuyCard
        : Packet
    {
        private MAIUserCard userCardRef;

        public PacketUpsertBuyCard(MAIUser user, MAIUserCard userCard, string serialId)
        {
            // If either argument is null, the constructor returns before create runs. No query is
            // set up, and userCardRef stays null.
            if (user == null || userCard == null)
            {
                return;
            }

            var query = new UpsertBuyCard();
            query.request_.userId = user.UserID;
            // LocationId is cast to int because placeId is declared as int.
            query.request_.placeId = (int)AMDaemon.Allnet.Auth.LocationId;
            query.request_.clientId = AMDaemon.System.KeychipId.ShortValue;
            query.request_.serialId = serialId;

            // The card is kept so that proc can clear its new flag once the server confirms the
            // purchase.
            userCardRef = userCard;

            create(query);
        }

        public override PacketBase.State proc()
        {
            switch (base.proc())
            {
                case CardMaker.Common.PacketBase.State.Done:
                    {
                        var query = query_ as UpsertBuyCard;
                        var response = query.response_;
                        // Only returnCode 1 counts as success. Any other code, for example 0 or 2,
                        // replaces Done with Error, so callers see a failure even though the call
                        // itself completed.
                        switch (response.returnCode)
                        {
                            case 1:
                                // The null check guards the clearNew call whenever userCardRef was
                                // never assigned.
                                if (userCardRef != null)
                                {
                                    userCardRef.clearNew();
                                }
                                break;
                            default:
                                state_ = PacketBase.State.Error;
                                break;
                        }
                    }
                    break;
                case CardMaker.Common.PacketBase.State.Error:
                    break;
            }

            return this.state_;
        }
    }
}
