/*
 * Downloads the user's character list one page at a time and stores the full set on the user. The
 * first request starts at nextIndex 0 and asks for MaxCount entries. Each Done appends that page
 * to characters_. A positive nextIndex in the reply resends the same query object from that index.
 * Only a reply with nextIndex 0 or below assigns the gathered list to user_.Characters.
 */
using CardMaker.Common;

namespace CardMaker.CHU {

    [System.Serializable]
    public struct GetUserCharacterRequest : RequestBase {
        public long userId;
        public int nextIndex;
        public int maxCount;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserCharacterRequest deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserCharacterRequest>( str ); }
    }

    [System.Serializable]
    public struct GetUserCharacterResponse : ResponseBase {
        public long userId;
        public int length;
        public int nextIndex;
        public long[] userCharacterList;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserCharacterResponse deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserCharacterResponse>( str ); }
    }


    public class GetUserCharacter : QueryBase {

        public const string URL_ = "CMGetUserCharacterApi";
        public GetUserCharacterRequest request_;
        public GetUserCharacterResponse response_;

        public GetUserCharacter() {
        }

        public override string URL { get { return URL_; } }
        public override long UserID { get { return request_.userId; } }
        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }
        public override bool setResponse( string str ) {
            if ( string.IsNullOrEmpty( str ) ) return false;
            response_ = GetUserCharacterResponse.deserialize( str );
            return true;
        }

    }


    public class PacketGetUserCharacter : Packet {

        /// <summary>
        /// The page size sent as maxCount on every request.
        /// </summary>
        public const int MaxCount = 50;
        private CHUUser user_;	//	ユーザ情報

        /// <summary>
        /// Collects the entries across all pages, so it lives as long as the packet. Its contents
        /// grow page by page until the final assignment.
        /// </summary>
        private System.Collections.Generic.List<CHUUserCharacter>
            characters_ = new System.Collections.Generic.List<CHUUserCharacter>();

        public PacketGetUserCharacter( CHUUser user ) {
            user_ = user;

            // パケット作成
            var param = new GetUserCharacter();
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
                CHUDataManager dataManager = CommonContext.Instance.CHUDataManager;
                GetUserCharacterResponse response = ( query_ as GetUserCharacter ).response_;
                // Iterates response.length entries. This requires userCharacterList to hold at
                // least that many.
                for ( int i = 0;i < response.length;i++ ) {
                    var wrapper = new CHUUserCharacter( response.userCharacterList[i] );
					characters_.Add( wrapper );
                }

                //次のcharacterIdが送られてきたら
                if ( 0 < response.nextIndex ) {
                    //情報更新
                    var packet = query_ as GetUserCharacter;
                    // For example, a reply with nextIndex 50 makes the next request start at 50.
                    // The response counters are zeroed first, so the next page's values are the
                    // only ones read.
                    packet.request_.nextIndex = response.nextIndex;
                    packet.response_.length = 0;
                    packet.response_.nextIndex = 0;
                    //次のパケットスタート
                    create( query_ );
                    // Leaving the case here skips the assignment below. As a result,
                    // user_.Characters is set only after the last page arrives.
                    break;
                }


                user_.Characters = characters_;
                break;
            case State.Error:
                break;
            }
            return state_;
        }

    }



}
