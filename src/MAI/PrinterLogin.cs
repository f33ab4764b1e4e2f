/*
 * Logs the user in at this terminal and records the server's return code. PacketPrinterLogin's
 * constructor fills a PrinterLogin request with the user's ID and access code. It adds the
 * location ID, keychip short value and region code from AMDaemon, then starts the request through
 * create. When proc sees Done, returnCode becomes Result, and a code of 1 also makes the user's
 * Data run updatePlace. PrinterLogoutRequest, the JSON shape for logout with the last e-money
 * credit and brand, is declared here as well.
 */
using CardMaker.Common;

namespace CardMaker.MAI {
    [System.Serializable]
    public struct PrinterLoginRequest : RequestBase {
        public long userId;
        public int placeId;
        public string clientId;
        public int regionId;
        public string accessCode;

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
        public const string URL_ = "CMLoginApi";
        public PrinterLoginRequest request_;
        public PrinterLoginResponse response_;

        public PrinterLogin() {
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

            this.response_ = PrinterLoginResponse.deserialize( str );
            return true;
        }
    }

    public class PacketPrinterLogin : Packet {
        private MAIUser user_;
        /// <summary>
        /// Stays 0 until a Done reply arrives; after an Error it keeps its previous value.
        /// </summary>
        private int result_;

        public PacketPrinterLogin( MAIUser user ) {
            this.user_ = user;

            PrinterLogin login = new PrinterLogin();
            login.request_.userId = user.UserID;
            // Location and region are read from AMDaemon.Allnet.Auth when the packet is
            // constructed.
            login.request_.placeId = (int)AMDaemon.Allnet.Auth.LocationId;
            login.request_.clientId = AMDaemon.System.KeychipId.ShortValue;
            login.request_.regionId = AMDaemon.Allnet.Auth.RegionCode;
            login.request_.accessCode = user.AccessCode;
            this.create( login );
        }

        public int Result {
            get { return this.result_; }
        }

        public override State proc() {
            State state = base.proc();

            switch( state ) {
                case State.Done: {
                    this.result_ = ( this.query_ as PrinterLogin ).response_.returnCode;

                    // Only 1 is acted on; any other code is still stored in result_ for the caller
                    // to read through Result.
                    switch( this.result_ ) {
                        case 1: {
                            this.user_.Data.updatePlace();
                        }
                        break;
                    }
                }
                break;

                case State.Error: {
                }
                break;
            }

            return this.state_;
        }
    }

    [System.Serializable]
    public struct PrinterLogoutRequest : RequestBase {
        public long userId;
        /// <summary>
        /// Carries the last e-money credit and brand; UserData has fields with the same names.
        /// </summary>
        public int cmLastEmoneyCredit;
        public int cmLastEmoneyBrand;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static PrinterLogoutRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<PrinterLogoutRequest>( str );
        }
    }
}
