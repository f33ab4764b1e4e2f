/*
 * Downloads the ids of the cards the user has printed, MaxCount per request, and hands the full
 * set to the user. Each Done appends that page's ids to printedCards_. A positive nextIndex
 * resends the same query from that index. A reply with nextIndex 0 or below ends paging and calls
 * user_.SetHasPrintedCard with the collected list.
 */
using CardMaker.Common;
using System.Collections.Generic;

namespace CardMaker.CHU {


    [System.Serializable]
    public struct GetUserPrintedCardRequest : RequestBase {
        public long userId;
        public int nextIndex;
        public int maxCount;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserPrintedCardRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserPrintedCardRequest>( str ); 
        }
    }

    [System.Serializable]
    public struct GetUserPrintedCardResponse : ResponseBase {
        public long userId;
        public int length;
        public int nextIndex;
        public int[] userPrintedCardList;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserPrintedCardResponse deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserPrintedCardResponse>( str ); }
    }


    public class GetUserPrintedCard : QueryBase {

        public const string URL_ = "GetUserPrintedCardApi";
        public GetUserPrintedCardRequest request_;
        public GetUserPrintedCardResponse response_;

        public GetUserPrintedCard() {
        }

        public override string URL { get { return URL_; } }
        public override long UserID { get { return request_.userId; } }
        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }
        public override bool setResponse( string str ) {
            if ( string.IsNullOrEmpty( str ) ) return false;
            response_ = GetUserPrintedCardResponse.deserialize( str );
            return true;
        }

    }


    public class PacketGetUserPrintedCard : Packet {

        /// <summary>
        /// The page size sent as maxCount on every request.
        /// </summary>
        public const int MaxCount = 50;

        private CHUUser user_ = null;	//	ユーザ情報

        /// <summary>
        /// Gathers ids across all pages. The same list object is what SetHasPrintedCard receives.
        /// </summary>
        private List<int> printedCards_ = new List<int>();

        public PacketGetUserPrintedCard( CHUUser user ) {
            user_ = user;

            // パケット作成
            var param = new GetUserPrintedCard();
            param.request_.userId = user_.UserID;
            param.request_.nextIndex = 0;
            param.request_.maxCount = MaxCount;
            create( param );
        }

        public override State proc() {
            State state = base.proc();
            switch ( state ) {
            case State.Done:
                // 検索成功

                GetUserPrintedCardResponse response
                    = ( query_ as GetUserPrintedCard ).response_;

                // The loop stops at whichever is smaller, the reported length or the array length.
                // For example, length 50 with a 48-element array adds 48 ids.
                for ( int i = 0;i < response.length && i < response.userPrintedCardList.Length;i++ ) {
                    printedCards_.Add( response.userPrintedCardList[i] );
                }

                //次のnextIndexが送られてきたら
                if ( 0 < response.nextIndex ) {
                    //情報更新
                    var packet = query_ as GetUserPrintedCard;
                    // The response counters are zeroed before the resend, so the next page's
                    // values are the only ones read.
                    packet.request_.nextIndex = response.nextIndex;
                    packet.response_.length = 0;
                    packet.response_.nextIndex = 0;
                    //次のパケットスタート
                    create( packet );
                    // Leaving here skips the hand-off below until the final page.
                    break;
                }
                user_.SetHasPrintedCard( printedCards_ );
                break;
            case State.Error:
                break;
            }
            return state_;
        }

    }


}
