/*
 * Defines the JSON request and response shapes for the lock-time extension call, and a query
 * object that carries them. A caller fills request_, the transport calls getRequest to get the
 * body, then passes the reply text to setResponse, which fills response_. URL, Safix, UserID and
 * Compress are what the transport reads to build and send the call. Safix_ is static, so every
 * ExtendLockTime instance reads and writes one shared value.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3 {

	[Serializable]
	public struct ExtendLockTimeRequest
	{
		public int	nonce_;		// 通信ごとに値を変える.

		public int		regionId;		// 開催地ID
		public uint		placeId;		// 店舗ID
		public string	clientId;		// 筐体ID
		public string	accessCode;		// アクセスコード
		public long		userId;			// プレイヤーのユーザーID
		public int		extendTime;		// 延長時間[分]

		public static ExtendLockTimeRequest create()
		{
			var request						= new ExtendLockTimeRequest();
			return request;
		}

		public string serialize()
		{
			// Stores a new value from NetPacketSerialize.RandomInt before encoding, so two sends
			// of the same fields still produce different bodies.
			nonce_							= NetPacketSerialize.RandomInt;
			return NetPacketSerialize.toJson( this );
		}

		public static ExtendLockTimeRequest deserialize( string str )
		{
			return NetPacketSerialize.fromJson<ExtendLockTimeRequest>( str );
		}
	} // class ExtendLockTimeRequest

	[Serializable]
	public struct ExtendLockTimeResponse
	{
		public int		returnCode;


		public static ExtendLockTimeResponse create()
		{
			var response						= new ExtendLockTimeResponse();
			return response;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static ExtendLockTimeResponse deserialize( string str )
		{
			return NetPacketSerialize.fromJson<ExtendLockTimeResponse>( str );
		}
	} // class ExtendLockTimeResponse

	public class ExtendLockTime : INetQuery, IURLMangling
	{
		private const	string	URL_	= "ExtendLockTimeApi";
		private static	string	Safix_	= string.Empty;

		public	ExtendLockTimeRequest	request_;
		public	ExtendLockTimeResponse	response_;

		public string URL			{ get { return URL_; } }
		public string Safix			{ get { return Safix_; } set { Safix_ = value; } }

		public long UserID			{ get { return 0; } }
		public bool Compress		{ get { return true; } }

		public string getRequest()
		{
			return ( request_.serialize() );
		}

		public bool  setResponse(string str)
		{
			// On a null or empty reply, response_ keeps its previous contents and false is
			// returned.
			if( string.IsNullOrEmpty( str ) )
				return false;

			response_ = ExtendLockTimeResponse.deserialize( str );
			return true;
		}

	} // class ExtendLockTime

} // namespace CardMaker.MU3
