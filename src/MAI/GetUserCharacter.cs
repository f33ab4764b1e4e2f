/*
 * Fetches a user's characters in a single request and stores them on the user object.
 * PacketGetUserCharacter sends a GetUserCharacter query with the user's ID. When proc sees Done,
 * it wraps each returned characterId in an MAIUserCharacter, collects them in characters_, and
 * assigns that list to the user's Characters. Unlike the card and item loaders, the request sends
 * no nextIndex or page size, so the whole list comes back in one reply.
 */
using System.Collections.Generic;
using CardMaker.Common;

namespace CardMaker.MAI {
    [System.Serializable]
    public struct GetUserCharacterRequest : RequestBase {
        public long userId;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserCharacterRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserCharacterRequest>( str );
        }
    }

    [System.Serializable]
    public struct GetUserCharacterResponse : ResponseBase {
        public int returnCode;
        public int length;
        public UserCharacter[] userCharacterList;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserCharacterResponse deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserCharacterResponse>( str );
        }
    }

    public class GetUserCharacter : QueryBase {
        public const string URL_ = "CMGetUserCharacterApi";
        public GetUserCharacterRequest request_;
        public GetUserCharacterResponse response_;

        public GetUserCharacter() {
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

            this.response_ = GetUserCharacterResponse.deserialize( str );
            return true;
        }
    }

    public class PacketGetUserCharacter : Packet {
        public const int MaxCount = 50;

        private MAIUser user_;
        /// <summary>
        /// Assigned by reference to the user's Characters, so the user holds this same list object.
        /// </summary>
        private List<MAIUserCharacter> characters_ = new List<MAIUserCharacter>();

        public PacketGetUserCharacter( MAIUser user ) {
            this.user_ = user;

            GetUserCharacter getCard = new GetUserCharacter();
            getCard.request_.userId = user.UserID;

            this.create( getCard );
        }

        public override State proc() {
            State state = base.proc();

            switch( state ) {
                case State.Done: {
                    GetUserCharacter character = this.query_ as GetUserCharacter;
                    GetUserCharacterResponse response = character.response_;

                    // Reads the first length entries of userCharacterList, so length must not
                    // exceed the array's size; a length of 0 leaves the list empty, but the list
                    // is still assigned.
                    for( int i = 0; i < response.length; i++ ) {
                        MAIUserCharacter userChar =
                            new MAIUserCharacter( (long)response.userCharacterList[i].characterId );
                        this.characters_.Add( userChar );
                    }

                    this.user_.Characters = this.characters_;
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
