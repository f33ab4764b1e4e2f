/*
 * Describes the paged fetch of a player's characters. It follows the same request and response
 * cycle as the card fetch. Set userId and nextIndex in request_, send getRequest, and after
 * setResponse feed response_.nextIndex into the next request to continue. Each UserCharacter
 * tracks play count and the intimacy progress counters.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3 {

	[Serializable]
	public class UserCharacter
	{
		public int			characterId;					// キャラクターID
		public int			playCount;						// プレイ回数
		public int			intimateLevel;					// 親密度レベル
		public int			intimateCount;					// 親密度回数
		/// <summary>
		/// Compare this with intimateCount to tell how many intimacy steps have not yet been
		/// rewarded; for example, 7 against 5 leaves 2.
		/// </summary>
		public int			intimateCountRewarded;			// 報酬を受け取った親密度回数
		public string		intimateCountDate;				// 親密度回数の最終取得日時
		public bool			isNew;							// NEW表示
		public static UserCharacter create()
		{
			var member					= new UserCharacter();
			return member;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static UserCharacter deserialize( string str )
		{
			return NetPacketSerialize.fromJson<UserCharacter>( str );
		}
	}

	[Serializable]
	public struct GetUserCharacterRequest
	{
		public int nonce_;			// 通信ごとに値を変える.
		public long		userId;
		public int		nextIndex;	// 0が指定された場合は先頭から取得.
		public int		maxCount;	// 指定された場合は、maxCountの数が返る.
		public static GetUserCharacterRequest create()
		{
			var request						= new GetUserCharacterRequest();
			return request;
		}

		public string serialize()
		{
			// Writes a new random nonce into this struct before encoding it.
			nonce_							= NetPacketSerialize.RandomInt;
			return NetPacketSerialize.toJson( this );
		}

		public static GetUserCharacterRequest deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetUserCharacterRequest>( str );
		}
	} // class GetUserCharacterRequest

	[Serializable]
	public struct GetUserCharacterResponse
	{
		public long				userId;
		/// <summary>
		/// Counts the entries actually returned in this page.
		/// </summary>
		public int				length;					// 取得した数
		public int				nextIndex;				// 続きから読み込みたいときに指定してやる
		public UserCharacter[]	userCharacterList;
		public static GetUserCharacterResponse create()
		{
			var response					= new GetUserCharacterResponse();
			return response;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static GetUserCharacterResponse deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetUserCharacterResponse>( str );
		}
	} // class GetUserCharacterResponse

	public class GetUserCharacter : INetQuery, IURLMangling
	{
		private const	string				URL_		= "CMGetUserCharacterApi";
		/// <summary>
		/// Static, so every GetUserCharacter instance shares it.
		/// </summary>
		private static	string				Safix_		= string.Empty;

		public	GetUserCharacterRequest		request_;
		public	GetUserCharacterResponse	response_;

		public string URL			{ get { return URL_; } }
		public string Safix			{ get { return Safix_; } set { Safix_ = value; } }

		/// <summary>
		/// Taken from the request's userId, so the transport can attribute the call to that player.
		/// </summary>
		public long UserID			{ get { return request_.userId; } }
		public bool Compress		{ get { return true; } }

		public string getRequest()
		{
			return ( request_.serialize() );
		}

		public bool  setResponse(string str)
		{
			// A null or empty reply fails without changing response_.
			if( string.IsNullOrEmpty( str ) )
				return false;

			response_ = GetUserCharacterResponse.deserialize( str );
			return true;
		}

	} // class GetUserCharacter

} // namespace CardMaker.MU3
