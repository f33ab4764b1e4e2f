/*
 * Loads every card a user owns, page by page, and hands the combined list to the user object.
 * PacketGetUserCard sends a GetUserCard query with the user's ID, a page size of MaxCount and a
 * start index of 0. Each time proc sees Done, it appends that page's cards to cardBufList_, and
 * while the reply's nextIndex is positive it sends the same query object again from that index.
 * When nextIndex is zero or negative, the accumulated list goes to setupHasCard. The request and
 * response structs are converted to and from JSON through NetPacketSerialize.
 */
using System.Collections.Generic;
using CardMaker.Common;

namespace CardMaker.MAI {
    [System.Serializable]
    public class UserCard {
        public int cardId;
        public int cardTypeId;
        public int charaId;
        public int mapId;
        public string startDate;
        public string endDate;

        public UserCard() {
        }

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static UserCard deserialize( string str ) {
            return NetPacketSerialize.fromJson<UserCard>( str );
        }

        public UserCard Clone() {
            return (UserCard)this.MemberwiseClone();
        }
    }

    [System.Serializable]
    public struct GetUserCardRequest : RequestBase {
        public long userId;
        public long nextIndex;
        public int maxCount;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserCardRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserCardRequest>( str );
        }
    }

    [System.Serializable]
    public struct GetUserCardResponse : ResponseBase {
        public int returnCode;
        public int length;
        public long nextIndex;
        public UserCard[] userCardList;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserCardResponse deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserCardResponse>( str );
        }
    }

    public class GetUserCard : QueryBase {
        public const string URL_ = "CMGetUserCardApi";
        public GetUserCardRequest request_;
        public GetUserCardResponse response_;

        public GetUserCard() {
        }

        public override string URL {
            get { return URL_; }
        }

        /// <summary>
        /// Taken from the request, so it reflects whatever userId was set before sending.
        /// </summary>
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

            this.response_ = GetUserCardResponse.deserialize( str );
            return true;
        }
    }

    public class PacketGetUserCard : Packet {
        /// <summary>
        /// Page size, sent as maxCount with every request.
        /// </summary>
        public const int MaxCount = 50;

        private MAIUser user_;
        /// <summary>
        /// Collects cards across all pages; the list itself is passed to setupHasCard, not a copy
        /// of it.
        /// </summary>
        private List<UserCard> cardBufList_ = new List<UserCard>();

        public PacketGetUserCard( MAIUser user ) {
            this.user_ = user;

            GetUserCard getCard = new GetUserCard();
            getCard.request_.userId = user.UserID;
            getCard.request_.maxCount = MaxCount;
            this.StartNext( getCard, 0 );
        }

        public override State proc() {
            State state = base.proc();

            switch( state ) {
                case PacketBase.State.Done: {
                    GetUserCard card = this.query_ as GetUserCard;
                    GetUserCardResponse response = card.response_;

                    // Bounded by length, so it relies on length not exceeding the size of
                    // userCardList; a length of 0 adds nothing.
                    for( int i = 0; i < response.length; i++ ) {
                        this.cardBufList_.Add( response.userCardList[i] );
                    }

                    // A positive nextIndex is the cursor for the next request; zero or a negative
                    // value ends the paging and hands over the list.
                    if( 0 < response.nextIndex ) {
                        this.StartNext( card, response.nextIndex );
                    } else {
                        this.user_.setupHasCard( this.cardBufList_ );
                    }
                }
                break;

                case State.Error: {
                }
                break;
            }

            return this.state_;
        }

        /// <summary>
        /// Reuses one query object for every page. It sets the cursor and clears the previous
        /// reply's length and nextIndex, so no earlier page's values remain in the query when
        /// create sends it again.
        /// </summary>
        private void StartNext( GetUserCard getUserCard, long nextIndex ) {
            getUserCard.request_.nextIndex = nextIndex;
            getUserCard.response_.length = 0;
            getUserCard.response_.nextIndex = 0;
            this.create( getUserCard );
        }
    }
}
