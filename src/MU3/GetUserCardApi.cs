/*
 * Describes the paged fetch of one player's cards. A caller sets userId, nextIndex and maxCount in
 * request_ and sends getRequest's JSON. After setResponse has filled response_, it copies
 * response_.nextIndex back into request_.nextIndex to ask for the next page. UserID exposes the
 * request's userId to the transport, unlike the user-independent queries, which report 0.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3 {

	[Serializable]
	public class UserCard {
		public int			cardId;							// カードID
		/// <summary>
		/// Digital and analog stock are counted separately.
		/// </summary>
		public int			digitalStock;					// デジタルストック枚数
		public int			analogStock;					// アナログストック枚数
		public int			level;							// Lv
		public int			maxLevel;						// 最大Lv
		public int			exp;							// 経験値
		public int			printCount;						// 印刷回数
		public int			useCount;						// 使用回数
		public bool			isNew;							// NEW表示 ( 未プリントのカード )
		public string		kaikaDate;						// 解花日時
		public string		choKaikaDate;					// 超解花日時
		public int			skillId;						// スキルID
		public bool			isAcquired;						// 獲得済み
		public string		created;						// 生成日時
		public static UserCard create()
		{
			var member					= new UserCard();
			return member;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static UserCard deserialize( string str )
		{
			return NetPacketSerialize.fromJson<UserCard>( str );
		}
	}

	[Serializable]
	public struct GetUserCardRequest
	{
		public int nonce_;			// 通信ごとに値を変える.
		public long		userId;
		/// <summary>
		/// Set this from the previous response's nextIndex when reading the pages after the first.
		/// </summary>
		public int		nextIndex;	// 0が指定された場合は先頭から取得.
		public int		maxCount;	// 指定された場合は、maxCountの数が返る.
		public static GetUserCardRequest create()
		{
			var request						= new GetUserCardRequest();
			return request;
		}

		public string serialize()
		{
			// The nonce is replaced on every call, even when the paging fields are unchanged.
			nonce_							= NetPacketSerialize.RandomInt;
			return NetPacketSerialize.toJson( this );
		}

		public static GetUserCardRequest deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetUserCardRequest>( str );
		}
	} // class GetUserCardRequest

	[Serializable]
	public struct GetUserCardResponse
	{
		public long userId;
		public int			length;					// カードの数
		public int			nextIndex;				// 続きから読み込みたいときに指定してやる
		public UserCard[]	userCardList;
		public static GetUserCardResponse create()
		{
			var response					= new GetUserCardResponse();
			return response;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static GetUserCardResponse deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetUserCardResponse>( str );
		}
	} // class GetUserCardResponse

	public class GetUserCard : INetQuery, IURLMangling
	{
		private const	string				URL_		= "CMGetUserCardApi";
		/// <summary>
		/// A static suffix shared across every GetUserCard instance.
		/// </summary>
		private static	string				Safix_		= string.Empty;

		public	GetUserCardRequest			request_;
		public	GetUserCardResponse			response_;

		public string URL			{ get { return URL_; } }
		public string Safix			{ get { return Safix_; } set { Safix_ = value; } }

		/// <summary>
		/// Read from the request, so it reports the user being fetched even before any response has
		/// arrived.
		/// </summary>
		public long UserID			{ get { return request_.userId; } }
		public bool Compress		{ get { return true; } }

		public string getRequest()
		{
			return ( request_.serialize() );
		}

		public bool  setResponse(string str)
		{
			// Returns false without touching response_ if the reply is null or empty, so the
			// caller's paging state is left as it was.
			if( string.IsNullOrEmpty( str ) )
				return false;

			response_ = GetUserCardResponse.deserialize( str );
			return true;
		}

	} // class GetUserCard

} // namespace CardMaker.MU3
