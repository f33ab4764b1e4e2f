/*
 * Loads a user's items for a list of item kinds, paging through each kind in turn, and stores the
 * combined list on the user. PacketGetUserItem starts at the index derived from the first kind. On
 * each Done in proc, it wraps the page's entries as MAIUserItem and follows a positive nextIndex
 * within the current kind. When a kind has no more pages, it advances kindIdx_ and restarts at the
 * next kind's start index. After the last kind, the accumulated list is assigned to the user's
 * HasItemList. One GetUserItem object is reused for every request.
 */
using System.Collections.Generic;
using CardMaker.Common;
using PacketItemKind = CardMaker.MAI.PacketDefine.ITEMKIND;

namespace CardMaker.MAI {
    [System.Serializable]
    public class UserItem {
        public int itemKind;
        public int itemId;
        public int stock;
        public bool isValid;

        public UserItem() {
        }

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static UserItem deserialize( string str ) {
            return NetPacketSerialize.fromJson<UserItem>( str );
        }

        public UserItem Clone() {
            return (UserItem)this.MemberwiseClone();
        }
    }

    [System.Serializable]
    public struct GetUserItemRequest : RequestBase {
        public long userId;
        public long nextIndex;
        public int maxCount;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserItemRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserItemRequest>( str );
        }
    }

    [System.Serializable]
    public struct GetUserItemResponse : ResponseBase {
        public long userId;
        public int length;
        public long nextIndex;
        public int itemKind;
        public UserItem[] userItemList;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserItemResponse deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserItemResponse>( str );
        }
    }

    public class GetUserItem : QueryBase {
        public const string URL_ = "CMGetUserItemApi";
        public GetUserItemRequest request_;
        public GetUserItemResponse response_;

        public GetUserItem() {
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

            this.response_ = GetUserItemResponse.deserialize( str );
            return true;
        }
    }

    public class PacketGetUserItem : Packet {
        public const int MaxCount = 50;

        private MAIUser user_;
        /// <summary>
        /// A private copy of the caller's array, so later changes to that array do not change which
        /// kinds are fetched.
        /// </summary>
        private PacketItemKind[] kindList_;
        /// <summary>
        /// Position in kindList_ of the kind currently being paged.
        /// </summary>
        private int kindIdx_;
        private List<MAIUserItem> itemBufList_ = new List<MAIUserItem>();

        public PacketGetUserItem( MAIUser user, PacketItemKind[] kindList ) {
            this.user_ = user;
            // Throws NullReferenceException if kindList is null; an empty array is accepted.
            this.kindList_ = (PacketItemKind[])kindList.Clone();
            this.kindIdx_ = 0;

            GetUserItem getItem = new GetUserItem();
            getItem.request_.userId = user.UserID;
            getItem.request_.maxCount = MaxCount;

            // With no kinds, the request starts from INVALID's index, and the first Done finds no
            // further kind and stores whatever came back.
            PacketItemKind kind = PacketItemKind.INVALID;
            if( 0 < kindList_.Length ) {
                kind = this.kindList_[0];
            }

            // The start index is the kind's numeric value times 10,000,000,000, computed as a
            // long; a kind whose value is 3 starts at 30,000,000,000.
            long index = (int)kind * (long)10000000000;
            this.StartNext( getItem, index );
        }

        public override State proc() {
            State state = base.proc();

            switch( state ) {
                case State.Done: {
                    GetUserItem item = this.query_ as GetUserItem;
                    GetUserItemResponse response = item.response_;

                    for( int i = 0; i < response.length; i++ ) {
                        MAIUserItem userItem = new MAIUserItem( response.userItemList[i] );
                        this.itemBufList_.Add( userItem );
                    }

                    if( 0 < response.nextIndex ) {
                        this.StartNext( item, response.nextIndex );
                    } else {
                        // Example with two kinds: after the first kind's last page, kindIdx_ goes
                        // from 0 to 1 and paging restarts at the second kind's index; after the
                        // second kind's last page, 1 + 1 < 2 is false and the list is stored.
                        if( this.kindIdx_ + 1 < this.kindList_.Length ) {
                            this.kindIdx_++;
                            this.StartNext( item,
                                (int)this.kindList_[this.kindIdx_] * (long)10000000000 );
                        } else {
                            this.user_.HasItemList = this.itemBufList_;
                        }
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
        /// Same reuse as the card loader: set the cursor, clear the previous reply's length and
        /// nextIndex, then send again through create.
        /// </summary>
        private void StartNext( GetUserItem getUserItem, long nextIndex ) {
            getUserItem.request_.nextIndex = nextIndex;
            getUserItem.response_.length = 0;
            getUserItem.response_.nextIndex = 0;
            this.create( getUserItem );
        }
    }
}
