/*
 * Cancels one or more card print orders on the server. PacketUpsertUserPrintCancel takes a single
 * order id or an array of them and sends them with the current user and location through an
 * UpsertUserPrintCancel query. Only return code 1 counts as success.
 */
using System;
using AMDaemon;
using AMDaemon.Allnet;
using CardMaker.Common;

namespace CardMaker.CHU
{
    // --------------------------------------------- //

    [Serializable]
    public struct UpsertUserPrintCancelRequest : RequestBase
    {
        public long userId;
        public int placeId;
        public int[] orderIdList;

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserPrintCancelRequest>(this);
        }

        public static UpsertUserPrintCancelRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintCancelRequest>(str);
        }
    }

    [Serializable]
    public struct UpsertUserPrintCancelResponse : ResponseBase
    {
        public int returnCode;
        public string apiName;

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserPrintCancelResponse>(this);
        }

        public static UpsertUserPrintCancelResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserPrintCancelResponse>(str);
        }
    }

    // --------------------------------------------- //

    public class UpsertUserPrintCancel : QueryBase
    {
        public const string URL_ = "CMUpsertUserPrintCancelApi";

        public UpsertUserPrintCancelRequest request_;
        public UpsertUserPrintCancelResponse response_;

        public override string URL
        {
            get { return UpsertUserPrintCancel.URL_; }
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
        /// A null or empty body is refused with false; otherwise the body is deserialized into
        /// response_.
        /// </summary>
        public override bool setResponse(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            response_ = UpsertUserPrintCancelResponse.deserialize(str);

            return true;
        }
    }

    public class PacketUpsertUserPrintCancel : Packet
    {
        /// <summary>
        /// A single order id is wrapped in a one-element array and handled by the array
        /// constructor.
        /// </summary>
        public PacketUpsertUserPrintCancel(int noPrintCardOrder)
            : this(new int[] { noPrintCardOrder })
        {

        }

        public PacketUpsertUserPrintCancel(int[] noPrintCardOrderList)
        {
            UpsertUserPrintCancel upsertUserPrintCancel = new UpsertUserPrintCancel();

            // The user id comes from CHUContext, so a user must be set there when the packet is
            // built.
            upsertUserPrintCancel.request_.userId = CHUContext.Instance.User.UserID;
            upsertUserPrintCancel.request_.placeId = (int)Auth.LocationId;
            // The array is cloned so that later changes the caller makes to its own array do not
            // alter the request.
            upsertUserPrintCancel.request_.orderIdList = (int[])noPrintCardOrderList.Clone();

            create(upsertUserPrintCancel);
        }

        public override PacketBase.State proc()
        {
            switch (base.proc())
            {
                case PacketBase.State.Done:
                    {
                        UpsertUserPrintCancelResponse response = (query_ as UpsertUserPrintCancel).response_;

                        // Code 1 is the only success; 120, 0 and every other code set Error. The
                        // response carries no other data, so success changes nothing else.
                        switch (response.returnCode)
                        {
                            case 1:
                                break;

                            case 120:
                            case 0:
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
    }
}
