/*
 * Holds the request and response shapes for a printer logout call. The request carries the user id
 * plus that user's UserEmoney settings. The reply carries only a return code.
 */
using CardMaker.Common;
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.CHU {
    [System.Serializable]
    public struct PrinterLogoutRequest : RequestBase {
        public long userId; //ユーザーID

        /// <summary>
        /// A class-typed field, so it is null unless the caller assigns one.
        /// </summary>
        public UserEmoney  userEmoney;
        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }
        public static PrinterLogoutRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<PrinterLogoutRequest>( str );
        }
    }

    [System.Serializable]
    public struct PrinterLogoutResponse : ResponseBase {

        /// <summary>
        /// Comes back as a bare int, just like the login reply.
        /// </summary>
        public int returnCode;
        
        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }
        public static PrinterLogoutResponse deserialize( string str ) {
            return NetPacketSerialize.fromJson<PrinterLogoutResponse>( str );
        }

    }
}
