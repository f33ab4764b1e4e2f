/*
 * Requests a short preview of a user and copies it into the user's Preview object.
 * PacketGetUserPreview clears IsExistUser and then sends the user's ID and DorbetorIdAuthKey. When
 * proc sees Done and the reply has a non-empty userName, IsExistUser is set and the whole response
 * is passed to Preview's copyFrom. A reply without a name leaves Preview as it was.
 */
using CardMaker.Common;

namespace CardMaker.MAI {
    [System.Serializable]
    public struct GetUserPreviewRequest : RequestBase {
        public long userId;
        public string dorbetorIdAuthKey;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserPreviewRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserPreviewRequest>( str );
        }
    }

    [System.Serializable]
    public struct GetUserPreviewResponse : ResponseBase {
        public string userName;
        public int rating;
        public string lastDataVersion;
        public bool isLogin;
        public bool isExistSellingCard;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserPreviewResponse deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserPreviewResponse>( str );
        }
    }

    public class GetUserPreview : QueryBase {
        public const string URL_ = "CMGetUserPreviewApi";
        public GetUserPreviewRequest request_;
        public GetUserPreviewResponse response_;

        public GetUserPreview() {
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

            this.response_ = GetUserPreviewResponse.deserialize( str );
            return true;
        }
    }

    public class PacketGetUserPreview : Packet {
        private MAIUser user_;

        public PacketGetUserPreview( MAIUser user ) {
            this.user_ = user;

            GetUserPreview getPreview = new GetUserPreview();
            getPreview.request_.userId = this.user_.UserID;
            // Sent with the ID; the key is read from the user object when the packet is
            // constructed.
            getPreview.request_.dorbetorIdAuthKey = this.user_.DorbetorIdAuthKey;
            // Set to false before sending, so an Error result, or a reply without a name, reports
            // no user.
            this.IsExistUser = false;
            this.create( getPreview );
        }

        public bool IsExistUser { get; set; }

        public override State proc() {
            State state = base.proc();

            switch( state ) {
                case State.Done: {
                    // Fetched before the name check, but it is only written to when a name came
                    // back.
                    MAIUserPreview preview = this.user_.Preview;
                    GetUserPreviewResponse response = ( this.query_ as GetUserPreview ).response_;

                    // An empty or null userName is treated as no such user, and the other reply
                    // fields (rating, isLogin, isExistSellingCard) are then ignored.
                    if( !string.IsNullOrEmpty( response.userName ) ) {
                        this.IsExistUser = true;
                        preview.copyFrom( response );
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
}
