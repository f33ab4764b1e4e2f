/*
 * Describes the theater list call. GetGameTheaterRequest selects whether ended theaters are
 * included. GetGameTheaterResponse returns GameTheater entries, each with its own array of
 * GameSubTheater. GetGameTheater binds the pair to its endpoint for the transport. Encoding and
 * decoding go through NetPacketSerialize JSON, and the nonce is renewed on every send.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3 {

	[Serializable]
	public struct GameSubTheater
	{
		public int theaterId;				// 劇場ID
		public int id;						// 劇場内サブ劇場ID
		public int no;						// なんかの順番(ゲーム内で使用)

		public static GameSubTheater create()
		{
			var member						= new GameSubTheater();
			return member;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static GameSubTheater deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GameSubTheater>( str );
		}
	}

	[Serializable]
	public class GameTheater {
		public int theaterId;				// 劇場ID
		public string theaterName;			// 劇場名
		public string startDate;			// 公開開始日  ※）ハードウェアが起動中常に更新される日付はUTCじゃなくJSTなので注意
		public string endDate;				// 公開終了日  ※）ハードウェアが起動中常に更新される日付はUTCじゃなくJSTなので注意
		/// <summary>
		/// An array of structs, so a missing element has no null state and shows up only through
		/// the array's length.
		/// </summary>
		public GameSubTheater[] gameSubTheaterList;

		public static GameTheater create()
		{
			var member						= new GameTheater();
			return member;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static GameTheater deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GameTheater>( str );
		}
	}

	[Serializable]
	public struct GetGameTheaterRequest
	{
		public int nonce_;			// 通信ごとに値を変える.

		public bool isAllTheater;	// すべて終了したものも含めて取得する.

		public static GetGameTheaterRequest create()
		{
			var request						= new GetGameTheaterRequest();
			return request;
		}

		public string serialize()
		{
			// The nonce is overwritten on each serialize, so its value before the call does not
			// matter.
			nonce_							= NetPacketSerialize.RandomInt;
			return NetPacketSerialize.toJson( this );
		}

		public static GetGameTheaterRequest deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetGameTheaterRequest>( str );
		}
	} // class GetGameTheaterRequest

	[Serializable]
	public struct GetGameTheaterResponse
	{
		/// <summary>
		/// Sent alongside gameTheaterList and not checked against the array's length here.
		/// </summary>
		public int				length;						// 劇場数
		public GameTheater[]	gameTheaterList;			// 劇場データリスト
		public int[]			registIdList;				// 登録IDリスト

		public static GetGameTheaterResponse create()
		{
			var response					= new GetGameTheaterResponse();
			return response;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static GetGameTheaterResponse deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetGameTheaterResponse>( str );
		}
	} // class GetGameTheaterResponse

	public class GetGameTheater : INetQuery, IURLMangling
	{
		private const	string				URL_		= "GetGameTheaterApi";
		/// <summary>
		/// One static suffix is shared by all GetGameTheater instances.
		/// </summary>
		private static	string				Safix_		= string.Empty;

		public	GetGameTheaterRequest		request_;
		public	GetGameTheaterResponse		response_;

		public string URL			{ get { return URL_; } }
		public string Safix			{ get { return Safix_; } set { Safix_ = value; } }

		/// <summary>
		/// Always 0 because the theater list is not per player.
		/// </summary>
		public long UserID			{ get { return 0; } }
		public bool Compress		{ get { return true; } }

		public string getRequest()
		{
			return ( request_.serialize() );
		}

		public bool  setResponse(string str)
		{
			// A null or empty reply returns false, and response_ keeps any earlier data.
			if( string.IsNullOrEmpty( str ) )
				return false;

			response_ = GetGameTheaterResponse.deserialize( str );
			return true;
		}

	} // class GetGameTheater

} // namespace CardMaker.MU3
