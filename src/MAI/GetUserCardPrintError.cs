/*
 * Asks the server for the current user's print error records and hands them to the user's recovery
 * print info. The constructor fills the request from shared singletons: the user ID from
 * MAIContext, the place and client IDs from AMDaemon, and the printer serial from CommonContext.
 * It adds a fixed card ROM version and a date string built from the local time, then starts the
 * request through create. When proc sees Done, the reply's length and userPrintDetailList are
 * passed together to setRecoveryCard.
 */
using CardMaker.Common;

namespace CardMaker.MAI {
    [System.Serializable]
    public struct GetUserCardPrintErrorRequest : RequestBase {
        public long userId;
        public int placeId;
        public string clientId;
        public string printerSerialId;
        public int cardRomVersion;
        public string baseDate;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserCardPrintErrorRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserCardPrintErrorRequest>( str );
        }
    }

    [System.Serializable]
    public struct GetUserCardPrintErrorResponse : ResponseBase {
        public int length;
        public UserPrintDetail[] userPrintDetailList;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserCardPrintErrorResponse deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserCardPrintErrorResponse>( str );
        }
    }

    public class GetUserCardPrintError : QueryBase {
        public const string URL_ = "CMGetUserCardPrintErrorApi";
        public GetUserCardPrintErrorRequest request_;
        public GetUserCardPrintErrorResponse response_;

        public GetUserCardPrintError() {
        }

        public override string URL {
            get { return URL_; }
        }

        public override long UserID {
            get { return this.request_.userId; }
        }

        public override RequestBase Request {
            get { return this.request_; }
        }

        public override ResponseBase Response {
            get { return this.response_; }
        }

        public override bool setResponse( string str ) {
            if( string.IsNullOrEmpty( str ) ) {
                return false;
            }

            // A successful parse replaces the whole response_ struct, both length and the detail
            // list.
            this.response_ = GetUserCardPrintErrorResponse.deserialize( str );
            return true;
        }
    }

    public class PacketGetUserCardPrintError : Packet {
        public PacketGetUserCardPrintError() {
            GetUserCardPrintError getUserCardPrintError = new GetUserCardPrintError();
            // Read while the packet is being constructed, so a user must already be set on
            // MAIContext at that point.
            getUserCardPrintError.request_.userId = MAIContext.Instance.User.UserID;
            getUserCardPrintError.request_.placeId = (int)AMDaemon.Allnet.Auth.LocationId;
            getUserCardPrintError.request_.clientId = AMDaemon.System.KeychipId.ShortValue;
            getUserCardPrintError.request_.printerSerialId = CommonContext.Instance.PrintLib.Serial;
            getUserCardPrintError.request_.cardRomVersion = 5;
            // Built by NetPacketUtil from the local clock, and captured when the packet is
            // constructed.
            getUserCardPrintError.request_.baseDate =
                NetPacketUtil.toLogDateString( NetPacketUtil.LocalNow, 7 );

            create( getUserCardPrintError );
        }

        public override State proc() {
            State state = base.proc();

            switch( state ) {
                case State.Done: {
                    GetUserCardPrintErrorResponse response =
                        ( this.query_ as GetUserCardPrintError ).response_;
                    // Length and list are passed on as received; they are not checked against each
                    // other here.
                    MAIContext.Instance.User.RecoveryPrintInfo.setRecoveryCard( response.length,
                        response.userPrintDetailList );
                }
                break;

                case State.Error: {
                }
                break;
            }

            return this.state_;
        }
    }
}
