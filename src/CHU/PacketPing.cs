/*
 * Checks server reachability with an empty request to the Ping endpoint. proc adds nothing to the
 * base Packet processing; it just returns the resulting state.
 */
using CardMaker.Common;

namespace CardMaker.CHU {

    [System.Serializable]
    public struct PingRequest : RequestBase {
        /// <summary>
        /// The request has no fields, so only an empty body is sent.
        /// </summary>
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static PingRequest deserialize( string str ) { return NetPacketSerialize.fromJson<PingRequest>( str ); }
    }

    [System.Serializable]
    public struct PingResponse : ResponseBase {
        /// <summary>
        /// Not read by PacketPing. Only the transport outcome matters.
        /// </summary>
        public string result;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static PingResponse deserialize( string str ) { return NetPacketSerialize.fromJson<PingResponse>( str ); }
    }



    public class Ping : QueryBase {

        public const string URL_ = "Ping";
        public PingRequest request_;
        public PingResponse response_;

        public Ping() {
        }

        public override string URL { get { return URL_; } }
        /// <summary>
        /// Not tied to a user, so the id is 0.
        /// </summary>
        public override long UserID { get { return 0L; } }
        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }
        public override bool setResponse( string str ) {
            if ( string.IsNullOrEmpty( str ) ) return false;
            response_ = PingResponse.deserialize( str );
            return true;
        }

    }


    public class PacketPing : Packet {

        public PacketPing() {
            // パケット作成
            var param = new Ping();
            create( param );
        }

        /// <summary>
        /// Done and Error are both handled only by returning state_.
        /// </summary>
        public override State proc() {
            State state = base.proc();
            switch ( state ) {
            case State.Done:
                // 検索成功
                break;
            case State.Error:
                break;
            }
            return state_;
        }

    }

}
