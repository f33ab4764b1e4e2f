/*
 * Sends one card print state and the user's soul item to the server, and on success clears the
 * soul item's changed mark. PacketUpsertUserPrintSubtract builds the request from a CHUUser and a
 * UserCardPrintState, and keeps the user so the mark can be cleared later. It sends the request
 * through an UpsertUserPrintSubtract query, and any return code other than 1 makes the packet
 * fail.
 */
using System;

using AMDaemon;
using AMDaemon.Allnet;
using CardMaker.Common;

namespace CardMaker.CHU
{
    // --------------------------------------------- //

    [Serializable]
    public struct UpsertUserPrintSubtractRequest : RequestBase
    {
        public long userId;
        public int placeId;
        public UserCardPrintState userCardPrintState;
        public UserItem[] userItemList;

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserPrintSubtractRequest>(this);
        }

        public static UpsertUserPrintSubtractRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintSubtractRequest>(str);
        }
    }

    [Serializable]
    public struct UpsertUserPrintSubtractResponse : ResponseBase
    {
        public int returnCode;
        public string apiName;

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserPrintSubtractResponse>(this);
        }

        public static UpsertUserPrintSubtractResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintSubtractResponse>(str);
        }
    }

    // --------------------------------------------- //

    public class UpsertUserPrintSubtract : QueryBase
    {
        public const string URL_ = "CMUpsertUserPrintSubtractApi";

        public UpsertUserPrintSubtractRequest request_;
        public UpsertUserPrintSubtractResponse response_;

        public override string URL
        {
            get { return UpsertUserPrintSubtract.URL_; }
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
        /// A null or empty body is refused with false and leaves response_ as it was.
        /// </summary>
        public override bool setResponse(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            response_ = UpsertUserPrintSubtractResponse.deserialize(str);

            return true;
        }
    }

    public class PacketUpsertUserPrintSubtract : Packet
    {
        /// <summary>
        /// Held so proc can reach the soul item again when the reply comes.
        /// </summary>
        private CHUUser user_;

        public PacketUpsertUserPrintSubtract(CHUUser user, UserCardPrintState printState)
        {
            user_ = user;

            UpsertUserPrintSubtract upsertUserPrintSubtract = new UpsertUserPrintSubtract();

            upsertUserPrintSubtract.request_.userId = user_.UserID;
            upsertUserPrintSubtract.request_.placeId = (int)Auth.LocationId;
            // The print state is cloned, so later changes to the caller's object do not reach the
            // request; the clone is shallow, but every field is a value or a string.
            upsertUserPrintSubtract.request_.userCardPrintState = printState.Clone();
            // Only the soul item is sent, as a one-element list, using a Clone of its packet form.
            upsertUserPrintSubtract.request_.userItemList = new UserItem[] { user_.getUserItemSoul().getPacketUserItem().Clone() };

            create(upsertUserPrintSubtract);
        }

        public override PacketBase.State proc()
        {
            switch (base.proc())
            {
                case PacketBase.State.Done:
                    {
                        UpsertUserPrintSubtractResponse response = (query_ as UpsertUserPrintSubtract).response_;

                        // Code 1 clears the mark; 120 and any other code set Error and leave the
                        // mark set, so the item still counts as changed.
                        switch (response.returnCode)
                        {
                            case 1:
                                clearChangedMark();
                                break;
                                
                            case 120:
                                state_ = PacketBase.State.Error;
                                break;

                            default:
                                state_ = PacketBase.State.Error;
                                break;
                        }
                    }

                    break;

                case PacketBase.State.Error:
                    break;
            }

            return state_;
        }

        /// <summary>
        /// The soul item is looked up again through the user when the reply arrives, not kept from
        /// construction.
        /// </summary>
        private void clearChangedMark()
        {
            user_.getUserItemSoul().clearChanged();
        }
    }
}
