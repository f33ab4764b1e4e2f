/*
 * Fetches the cards currently on sale and hands them to a selling-card context.
 * PacketGetSellingCard builds a GetGameSellingCard query that carries the isAllSelling flag and
 * starts it through create. Each proc call advances the exchange, and once the base reports Done
 * the parsed sellingCardList is passed to the context's set. GetGameSellingCard fits the request
 * and response structs to the QueryBase contract, and each serialize/deserialize pair converts its
 * type to and from JSON through NetPacketSerialize.
 */
using CardMaker.Common;

namespace CardMaker.MAI {
    [System.Serializable]
    public class GameSellingCard {
        public int cardId;
        public string startDate;
        public string endDate;
        public string noticeStartDate;
        public string noticeEndDate;

        public GameSellingCard() {
        }

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GameSellingCard deserialize( string str ) {
            return NetPacketSerialize.fromJson<GameSellingCard>( str );
        }

        /// <summary>
        /// Shallow copy, but every field is an int or an immutable string, so the copy shares
        /// nothing that can be changed in place.
        /// </summary>
        public GameSellingCard Clone() {
            return (GameSellingCard)this.MemberwiseClone();
        }
    }

    [System.Serializable]
    public struct GetGameSellingCardRequest : RequestBase {
        public bool isAllSelling;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetGameSellingCardRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetGameSellingCardRequest>( str );
        }
    }

    [System.Serializable]
    public struct GetGameSellingCardResponse : ResponseBase {
        public int length;
        public GameSellingCard[] sellingCardList;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetGameSellingCardResponse deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetGameSellingCardResponse>( str );
        }
    }

    public class GetGameSellingCard : QueryBase {
        public const string URL_ = "CMGetSellingCardApi";
        public GetGameSellingCardRequest request_;
        public GetGameSellingCardResponse response_;

        public GetGameSellingCard() {
        }

        public override string URL {
            get { return URL_; }
        }

        public override long UserID {
            // Always 0: this query is not tied to a user, unlike the per-user queries, which take
            // UserID from their request.
            get { return 0; }
        }

        public override RequestBase Request {
            get { return this.request_; }
        }

        public override ResponseBase Response {
            get { return this.response_; }
        }

        public override bool setResponse( string str ) {
            // An empty or null reply leaves response_ as it was and reports failure to the caller.
            if( string.IsNullOrEmpty( str ) ) {
                return false;
            }

            this.response_ = GetGameSellingCardResponse.deserialize( str );
            return true;
        }
    }

    public class PacketGetSellingCard : Packet {
        private MAISellingCardContext sellingCardContext_;

        public PacketGetSellingCard( MAISellingCardContext sellingCardContext, bool isAllSelling ) {
            this.sellingCardContext_ = sellingCardContext;

            GetGameSellingCard getCard = new GetGameSellingCard();
            // request_ is a public field of struct type, so this assignment changes the query's
            // own copy in place; if it were a property, the compiler would reject the assignment.
            getCard.request_.isAllSelling = isAllSelling;
            this.create( getCard );
        }

        public override State proc() {
            State state = base.proc();

            switch( state ) {
                case State.Done: {
                    // Cast back to the concrete query type to reach its parsed response_.
                    GetGameSellingCardResponse response = ( this.query_ as GetGameSellingCard ).response_;
                    this.sellingCardContext_.set( response.sellingCardList );
                }
                break;

                case State.Error: {
                }
                break;
            }

            // Returns the field state_ read after the switch, not the local copy, so the caller
            // sees any change made during this call.
            return this.state_;
        }
    }
}
