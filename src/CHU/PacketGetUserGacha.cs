/*
 * Fetches the user's per-gacha counters and replaces the user's gacha list with them. The request
 * holds the user id and an isAllGacha flag. On Done, proc bounds the loop by both the reported
 * length and the real array length. It wraps each non-null entry in a CHUUserGacha keyed by its
 * gachaId and passes the new list to setUserGachaList.
 */
using CardMaker.Common;
using UnityEngine;
using System.Collections.Generic;

namespace CardMaker.CHU {

	[System.Serializable]
	public class UserGacha {

		public int	gachaId	;
		public int	totalGachaCnt	;
		public int	ceilingGachaCnt	;
		public int	dailyGachaCnt	;
		public int	fiveGachaCnt	;
		public int	elevenGachaCnt	;
		public string	dailyGachaDate	;

		public string serialize() { return NetPacketSerialize.toJson( this ); }
		public static UserGacha deserialize( string str ) { return NetPacketSerialize.fromJson<UserGacha>( str ); }
		/// <summary>
		/// Every field is a value type or a string, so the shallow clone behaves as an independent
		/// copy.
		/// </summary>
		public UserGacha Clone() { return (UserGacha)MemberwiseClone(); }
	}
	[System.Serializable]
	public struct GetUserGachaRequest : RequestBase {
		public long userId;
		public bool isAllGacha;
		public string serialize() { return NetPacketSerialize.toJson( this ); }
		public static GetUserGachaRequest deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserGachaRequest>( str ); }
	}

	[System.Serializable]
	public struct GetUserGachaResponse : ResponseBase {
		public long userId;
		public int length;
		public UserGacha[] userGachaList;
		public string serialize() { return NetPacketSerialize.toJson( this ); }
		public static GetUserGachaResponse deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserGachaResponse>( str ); }
	}

	public class GetUserGacha : QueryBase {

		public const string URL_ = "GetUserGachaApi";
		public GetUserGachaRequest request_;
		public GetUserGachaResponse response_;

		public GetUserGacha() {
		}

		public override string URL { get { return URL_; } }
		public override long UserID { get { return request_.userId; } }
		public override RequestBase Request { get { return request_; } }
		public override ResponseBase Response { get { return response_; } }
		public override bool setResponse( string str ) {
			if ( string.IsNullOrEmpty( str ) ) return false;
			response_ = GetUserGachaResponse.deserialize( str );
			return true;
		}
	}


	public class PacketGetUserGacha : Packet {
		
		private CHUUser user_ = null;	//	ユーザ情報

		public PacketGetUserGacha( CHUUser user, bool isAllGacha ) {
			user_ = user;

			// パケット作成
			var q = new GetUserGacha();
			q.request_.userId = user.UserID;
			q.request_.isAllGacha = isAllGacha;
			create( q );
		}
		
		public override State proc() {
			State state = base.proc();
			switch ( state ) {
			case State.Done:
				// 検索成功
				GetUserGachaResponse response
					= ( query_ as GetUserGacha ).response_;
				// 配列長で保障
				int i = 0;
				var wksrc = response.userGachaList;
				// A null array counts as 0 entries. For example, length 5 with a 3-element array
				// gives size 3, and a null array gives size 0.
				int size = (null != wksrc ? wksrc.Length : 0 );
				size = Mathf.Min( response.length, size );
				var wkdst = new List<CHUUserGacha>( size );
				for ( i = 0; i < size; ++i ) {
					// Null slots are skipped, so wkdst can hold fewer than size entries.
					if ( null == response.userGachaList[i] ) {
						continue;
					}
					int gid = response.userGachaList[i].gachaId;
					var e = new CHUUserGacha( gid );
					e.copyFrom( response.userGachaList[i] );
					wkdst.Add( e );
				}
				// Runs on every Done, even when the list is empty, so the user's previous list is
				// always replaced. On Error it is left alone.
				user_.setUserGachaList( wkdst );
				break;
			case State.Error:
				break;
			}
			return state_;
		}
	}


}
