/*
 * Calls GetUserCardPrintErrorApi for the current user and loads the returned print states into the
 * user's recovery print info. The constructor reads the user id from CHUContext, the location id
 * from Allnet auth and a base date, then calls create. Once the base Packet reports Done,
 * setResponse has filled response_. proc then runs the list through
 * PacketUpsertUserGacha.NormalizePrintState and passes the result to
 * RecoveryPrintInfo.setPrintState. On Error nothing is stored.
 */
using CardMaker.Common;
using AMDaemon.Allnet;

namespace CardMaker.CHU {


 

    [System.Serializable]
    public struct GetUserCardPrintErrorRequest : RequestBase {
        public long userId;
        public int placeId;
        /// <summary>
        /// Filled by NetPacketUtil.toLogDateString from the local clock, so it reflects the moment
        /// the packet is constructed.
        /// </summary>
        public string baseDate; // base DateTime in String.
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserCardPrintErrorRequest deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserCardPrintErrorRequest>( str ); }
    }

    [System.Serializable]
    public struct GetUserCardPrintErrorResponse : ResponseBase {
        public long userId;
        public int length;
        public UserCardPrintState[] userCardPrintStateList;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserCardPrintErrorResponse deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserCardPrintErrorResponse>( str ); }
    }


    public class GetUserCardPrintError : QueryBase {

        public const string URL_ = "GetUserCardPrintErrorApi";
        public GetUserCardPrintErrorRequest request_;
        public GetUserCardPrintErrorResponse response_;

        public GetUserCardPrintError() {
        }

        public override string URL { get { return URL_; } }
        public override long UserID { get { return request_.userId; } }
        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }
        /// <summary>
        /// An empty or null body returns false and leaves response_ as it was. Otherwise the whole
        /// struct is replaced by the deserialized value.
        /// </summary>
        public override bool setResponse( string str ) {
            if ( string.IsNullOrEmpty( str ) ) return false;
            response_ = GetUserCardPrintErrorResponse.deserialize( str );
            return true;
        }

    }

    public class PacketGetUserCardPrintError : Packet {

        public PacketGetUserCardPrintError() {
            // パケット作成
            var param = new GetUserCardPrintError();
            // The user id is captured here, when the packet is built, not when it is sent.
            param.request_.userId = CHUContext.Instance.User.UserID;
            param.request_.placeId = (int)AMDaemon.Allnet.Auth.LocationId;
            param.request_.baseDate = NetPacketUtil.toLogDateString( NetPacketUtil.LocalNow, 7 );
            create( param );
        }

        public override State proc() {
            State state = base.proc();
            switch ( state ) {
            case State.Done:
                //// 検索成功
                GetUserCardPrintErrorResponse response
                    = ( query_ as GetUserCardPrintError ).response_;

                // The raw list is never used directly. Only the normalized array reaches the
                // recovery info.
                UserCardPrintState[] printStatesAll
                    = PacketUpsertUserGacha.NormalizePrintState( response.userCardPrintStateList );

                //システム的エラー処理はここで終わり
                CHUContext.Instance.User.RecoveryPrintInfo.setPrintState( printStatesAll );
                break;

            case State.Error:
                break;
            }
            return state_;
        }
    }

}
