/*
 * Logs a user in at the printer. The request sends the user id, the Allnet location id and the
 * short keychip id as client id. On Done, the server's returnCode is kept in Result. A code of 1
 * also makes user_.Data update its place. Code 0 and any other value are only recorded.
 */
using CardMaker.Common;
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.CHU {
    [System.Serializable]
    public struct PrinterLoginRequest : RequestBase {
        public long userId; //ユーザーID
        public int placeId; // プレイス(店舗)ID
        public string clientId;	// クライアントID
        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }
        public static PrinterLoginRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<PrinterLoginRequest>( str );
        }
    }

    [System.Serializable]
    public struct PrinterLoginResponse : ResponseBase {

        public int returnCode;
        
        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }
        public static PrinterLoginResponse deserialize( string str ) {
            return NetPacketSerialize.fromJson<PrinterLoginResponse>( str );
        }

    }

    public class PrinterLogin : QueryBase {

        public const string URL_ = "PrinterLoginApi";
        public PrinterLoginRequest request_;
        public PrinterLoginResponse response_;

        public PrinterLogin() {
        }

        public override string URL { get { return URL_; } }
        public override long UserID { get {  return this.request_.userId; } }
        public override RequestBase Request { get { return this.request_; } }
        public override ResponseBase Response { get { return this.response_; } }
        public override bool setResponse( string str ) {
            if ( string.IsNullOrEmpty( str ) ) return false;
            this.response_ = PrinterLoginResponse.deserialize( str );
            return true;
        }

    }


    public class PacketPrinterLogin : Packet {

        private CHUUser user_ = null;	//	ユーザ情報
        /// <summary>
        /// Stays 0 until a Done reply arrives, so 0 also means "not answered yet".
        /// </summary>
        private int result_ = 0;

        public PacketPrinterLogin( CHUUser user ) {

            user_ = user;

            // パケット作成
            var param = new PrinterLogin();
            param.request_.userId = user.UserID;
            param.request_.placeId = (int)AMDaemon.Allnet.Auth.LocationId;
            // The short keychip id serves as the client id.
            param.request_.clientId = KeychipId.ShortValue;
            create( param );
        }
        /// <summary>
        /// Read after proc reaches Done to learn the server's return code.
        /// </summary>
        public int Result { get { return result_; } }

        public override State proc() {
            State state = base.proc();
            switch ( state ) {
            case State.Done:
                // 検索成功
                result_ = ( query_ as PrinterLogin ).response_.returnCode;
                // Values other than 0 and 1 fall through with no action, but they stay in result_.
                switch ( result_ ) {
                case 0:
                    break;
                case 1:
                    // OK
                    user_.Data.updatePlace();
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
