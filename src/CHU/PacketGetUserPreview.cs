/*
 * Fetches a short summary of a user with the user id and the user's DorbetorIdAuthKey. The summary
 * holds name, level, medal, last data version and a login flag. On Done, a non-empty userName
 * marks the user as existing and copies the reply into user_.Preview. Otherwise the preview is
 * left unchanged and IsExistUser stays false.
 */
using CardMaker.Common;

namespace CardMaker.CHU {

    [System.Serializable]
    public struct GetUserPreviewRequest : RequestBase {
        public long userId;
        public string dorbetorIdAuthKey;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserPreviewRequest deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserPreviewRequest>( str ); }
    }

    [System.Serializable]
    public struct GetUserPreviewResponse : ResponseBase {
        public string userName;
        public int level;
        public int medal;
        public string lastDataVersion;
        public bool isLogin;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserPreviewResponse deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserPreviewResponse>( str ); }
    }


    public class GetUserPreview : QueryBase {

        public const string URL_ = "CMGetUserPreviewApi";
        public GetUserPreviewRequest request_;
        public GetUserPreviewResponse response_;

        public GetUserPreview() {
        }

        public override string URL { get { return URL_; } }
        public override long UserID { get { return request_.userId; } }
        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }
        public override bool setResponse( string str ) {
            if ( string.IsNullOrEmpty( str ) ) return false;
            response_ = GetUserPreviewResponse.deserialize( str );
            return true;
        }

    }


    public class PacketGetUserPreview : Packet {

        private CHUUser user_; //	ユーザ情報

        public PacketGetUserPreview( CHUUser user ) {
            user_ = user;
            // パラメータ作成
            var param = new GetUserPreview();
            param.request_.userId = user_.UserID;
            // The key is read from the user when the packet is built.
            param.request_.dorbetorIdAuthKey = user_.DorbetorIdAuthKey;

            // フラグ初期化
            IsExistUser = false;
            // パケット作成
            create( param );
        }

        /// <summary>
        /// Meaningful only after proc has reached Done. Before that, and after any Error, it stays
        /// false.
        /// </summary>
        public bool IsExistUser { get; set; }

        public override State proc() {
            State state = base.proc();
            switch ( state ) {
            case State.Done:
                // 検索成功
                CHUUserPreview preview = user_.Preview;
                GetUserPreviewResponse response
                    = ( query_ as GetUserPreview ).response_;

                // A null or empty userName is treated as "no such user". In that case nothing is
                // copied.
                if ( !string.IsNullOrEmpty( response.userName ) ) {
                    IsExistUser = true;
                    preview.copyFrom( response );
                }

                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }

}
