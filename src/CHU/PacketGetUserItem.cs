/*
 * Loads the user's items across a sequence of item kinds, paging within each kind. Each kind's
 * first request starts at nextIndex = kind × 10000000000. Every Done appends the page to
 * itemBufList_. A positive nextIndex from the server fetches the next page of the same kind.
 * Otherwise the next kind in kindList_ starts. After the last kind is exhausted, the buffer is
 * assigned to user_.HasItemList. StartNext prepares and resends the one query object for every
 * follow-up request.
 */
using UnityEngine;
using System.Collections.Generic;
using CardMaker.Common;

namespace CardMaker.CHU {

    [System.Serializable]
    public class UserItem {

        public int itemKind;
        public int itemId;
        public int stock;
        public bool isValid;

        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static UserItem deserialize( string str ) { return NetPacketSerialize.fromJson<UserItem>( str ); }
        public UserItem Clone() { return (UserItem)MemberwiseClone(); }
    }

    [System.Serializable]
    public struct GetUserItemRequest : RequestBase {
        public long userId;
        public long nextIndex;
        public int maxCount;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserItemRequest deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserItemRequest>( str ); }
    }

    [System.Serializable]
    public struct GetUserItemResponse : ResponseBase {
        public long userId;
        public int length;
        public long nextIndex;
        public int itemKind;
        public UserItem[] userItemList;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserItemResponse deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserItemResponse>( str ); }
    }

    public class GetUserItem : QueryBase {

        public const string URL_ = "CMGetUserItemApi";
        public GetUserItemRequest request_;
        public GetUserItemResponse response_;

        public GetUserItem() {
        }

        public override string URL { get { return URL_; } }
        public override long UserID { get { return request_.userId; } }
        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }
        public override bool setResponse( string str ) {
            if ( string.IsNullOrEmpty( str ) ) return false;
            response_ = GetUserItemResponse.deserialize( str );
            return true;
        }
    }


    public class PacketGetUserItem : Packet {
    
        /// <summary>
        /// The page size sent as maxCount on each request.
        /// </summary>
        public const int MaxCount = 50;
        private CHUUser user_ = null;	//	ユーザ情報

        /// <summary>
        /// Collects items from every page of every kind until the final assignment.
        /// </summary>
        private List<CHUUserItem>
            itemBufList_ = new List<CHUUserItem>();
        /// <summary>
        /// A copy of the caller's array. Changing that array after construction does not alter the
        /// fetch order.
        /// </summary>
        private PacketDefine.ITEMKIND[] kindList_ = null;
        /// <summary>
        /// The position in kindList_ of the kind currently being paged.
        /// </summary>
        private int kindIdx_ = 0;

        public PacketGetUserItem( CHUUser user, PacketDefine.ITEMKIND[] kindList ) {
            user_ = user;

            kindList_ = (PacketDefine.ITEMKIND[])kindList.Clone();
            this.kindIdx_ = 0;

            // パケット作成
            var param = new GetUserItem();
            param.request_.userId = user.UserID;
            param.request_.maxCount = MaxCount;
            // With an empty kind list, the first request uses ITEMKIND.INVALID, and only that one
            // kind is fetched.
            var wkKind = PacketDefine.ITEMKIND.INVALID;
            if ( 0 < kindList_.Length ) {
                wkKind = kindList_[0];
            }
            // The long literal makes the product a long. For example, kind 3 starts at
            // 30000000000, a value that would not fit in an int.
            StartNext( param, (int)wkKind * 10000000000L );
        }

        public override State proc() {
            State state = base.proc();
            switch ( state ) {
            case State.Done:
                GetUserItem getUserItem = query_ as GetUserItem;

                // 検索成功
                GetUserItemResponse response = getUserItem.response_;
                // Reads response.length entries. This requires userItemList to hold at least that
                // many.
                for ( int i = 0;i < response.length;i++ ) {
                    var wrapper = new CHUUserItem( response.userItemList[i] );
                    itemBufList_.Add( wrapper );
                }

                //次のnextIndexが送られてきたら
                if ( 0L < response.nextIndex ) {
                    //情報更新
                    StartNext( getUserItem, response.nextIndex );
                    break;
                } else if ( kindIdx_ + 1 < kindList_.Length ) {
                    kindIdx_++;
                    StartNext( getUserItem, (int)kindList_[kindIdx_] * 10000000000L );
                    break;
                }

                // Reached once, after the last page of the last kind.
                user_.HasItemList = itemBufList_;
                break;
            case State.Error:
                break;
            }
            return state_;
        }

        /// <summary>
        /// Sets the start index and zeroes the response counters so only the next reply's values
        /// are read. It then re-creates the packet with the same query object.
        /// </summary>
        private void StartNext( GetUserItem getUserItem, long nextIndex ) {
            //情報更新

            getUserItem.request_.nextIndex = nextIndex;
            getUserItem.response_.length = 0;
            getUserItem.response_.nextIndex = 0L;
            //次のパケットスタート
            create( getUserItem );
        }
    }


}
