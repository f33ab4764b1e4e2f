/*
 * Describes the gacha list call. GetGachaRequest asks for the gacha list, GetGachaResponse carries
 * the Gacha entries, and GetGacha ties both to the endpoint name for the transport. Each type
 * round-trips through NetPacketSerialize JSON. getRequest encodes request_, and setResponse
 * decodes the reply into response_. Gacha is a class, so a missing entry in the list decodes as
 * null rather than as a zeroed value.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3 {

	[Serializable]
	public class Gacha {
		public int		gachaId;						// ガチャID
		public string	gachaName;						// ガチャ名
		public int		type;							// 通常枠
		public int		kind;							// ガチャ種別
		public bool		isCeiling;
		public int		maxSelectPoint;					// UIで表示  このガチャで使える可能セレクトチケット数
		public int		ceilingCnt;						// ゲーム側はガチャのマスター定義として定義され入力値としては使用しない
		public int		changeRateCnt1;					// UIで表示  ○回揃うと必ずSSR以上を排出ってやつ
		public int		changeRateCnt2;					// UIで表示  ○回揃うと絶対ゲットの★３の数 例）11こそろうと★３×２
		public string	startDate;						// 公開開始日  ※）ハードウェアが起動中常に更新される日付はUTCじゃなくJSTなので注意
		public string	endDate;						// 公開終了日  ※）ハードウェアが起動中常に更新される日付はUTCじゃなくJSTなので注意
		public string	noticeStartDate;				// お知らせページ開始日  ※）ハードウェアが起動中常に更新される日付はUTCじゃなくJSTなので注意
		public string	noticeEndDate;					// お知らせページ終了日  ※）ハードウェアが起動中常に更新される日付はUTCじゃなくJSTなので注意
		public string	convertEndDate;					// チケット・セレクトポイント変換終了日  ※）ハードウェアが起動中常に更新される日付はUTCじゃなくJSTなので注意

		public static Gacha create()
		{
			var member						= new Gacha();
			return member;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static Gacha deserialize( string str )
		{
			return NetPacketSerialize.fromJson<Gacha>( str );
		}
	}

	[Serializable]
	public struct GetGachaRequest
	{
		public int nonce_;			// 通信ごとに値を変える.

		public bool isAllGacha;		// 全て終了したガチャを含めて取得する.

		public static GetGachaRequest create()
		{
			var request						= new GetGachaRequest();
			return request;
		}

		public string serialize()
		{
			nonce_							= NetPacketSerialize.RandomInt;
			return NetPacketSerialize.toJson( this );
		}

		public static GetGachaRequest deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetGachaRequest>( str );
		}
	} // class GetGachaRequest

	[Serializable]
	public struct GetGachaResponse
	{
		/// <summary>
		/// length is a separate field; nothing here checks it against gameGachaList.Length, so read
		/// the array's own length when iterating.
		/// </summary>
		public int		length;						// ガチャ数
		public Gacha[]	gameGachaList;				// ガチャデータ
		public int[]	registIdList;				// 登録IDリスト

		public static GetGachaResponse create()
		{
			var response					= new GetGachaResponse();
			return response;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static GetGachaResponse deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetGachaResponse>( str );
		}
	} // class GetGachaResponse

	public class GetGacha : INetQuery, IURLMangling
	{
		private const	string				URL_		= "GetGameGachaApi";
		/// <summary>
		/// Static, so one suffix value is shared by every GetGacha instance; setting it through any
		/// instance changes it for all of them.
		/// </summary>
		private static	string				Safix_		= string.Empty;

		public	GetGachaRequest				request_;
		public	GetGachaResponse			response_;

		public string URL			{ get { return URL_; } }
		public string Safix			{ get { return Safix_; } set { Safix_ = value; } }

		/// <summary>
		/// The gacha list is not tied to a player, so this query always reports user 0.
		/// </summary>
		public long UserID			{ get { return 0; } }
		public bool Compress		{ get { return true; } }

		public string getRequest()
		{
			// serialize is called on the field itself, so the nonce it writes stays stored in
			// request_ after the call.
			return ( request_.serialize() );
		}

		public bool  setResponse(string str)
		{
			// Returns false on a null or empty reply and leaves response_ as it was; otherwise the
			// decoded reply replaces response_ entirely.
			if( string.IsNullOrEmpty( str ) )
				return false;

			response_ = GetGachaResponse.deserialize( str );
			return true;
		}

	} // class GetGacha

} // namespace CardMaker.MU3
