/*
 * Describes the fetch of one player's gacha counters. GetUserGachaRequest names the player and
 * whether ended gachas are included. GetUserGachaResponse returns one UserGacha per gacha with
 * roll counts, select points and the daily counter. Both types encode and decode as JSON through
 * NetPacketSerialize.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3 {

	[Serializable]
	public class UserGacha
	{
		public int gachaId;					// ガチャID
		public int totalGachaCnt;				// 総ガチャ回数
		/// <summary>
		/// Unlike totalGachaCnt, this counter goes back to 0, so it is not a lifetime total.
		/// </summary>
		public int ceilingGachaCnt;			// ガチャの天井回数(オールマイティ獲得時や天井到達時に0になる)
		public int selectPoint;				// セレクトポイント
		/// <summary>
		/// Compare this with selectPoint to get what is left; for example, 8 against 3 leaves 5.
		/// </summary>
		public int useSelectPoint;			// このガチャですでに使用したセレクトポイント
		public int dailyGachaCnt;				// 1日の回数
		public int fiveGachaCnt;				// 5連回数
		public int elevenGachaCnt;				// 11連回数
		public string dailyGachaDate;			// ガチャ関連の回数をカウントする日時

		public static UserGacha create()
		{
			var member					= new UserGacha();
			return member;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static UserGacha deserialize( string str )
		{
			return NetPacketSerialize.fromJson<UserGacha>( str );
		}
	}

	[Serializable]
	public struct GetUserGachaRequest
	{
		public int nonce_;			// 通信ごとに値を変える.

		public long		userId;				// プレイヤーのユーザーID

		public bool		isAllGacha;			// 全て終了したガチャを含めて取得する.

		public static GetUserGachaRequest create()
		{
			var request						= new GetUserGachaRequest();
			return request;
		}

		public string serialize()
		{
			// The nonce is replaced each time serialize is called on this struct.
			nonce_							= NetPacketSerialize.RandomInt;
			return NetPacketSerialize.toJson( this );
		}

		public static GetUserGachaRequest deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetUserGachaRequest>( str );
		}
	} // class GetUserGachaRequest

	[Serializable]
	public struct GetUserGachaResponse
	{
		public long			userId;					// ユーザーID
		/// <summary>
		/// Sent separately and not checked against userGachaList.Length here.
		/// </summary>
		public int			length;				// リザルトで返却されるユーザーガチャ情報の要素数
		public UserGacha[]	userGachaList;		// ユーザーガチャ情報

		public static GetUserGachaResponse create()
		{
			var response					= new GetUserGachaResponse();
			return response;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static GetUserGachaResponse deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetUserGachaResponse>( str );
		}
	} // class GetUserGachaResponse

} // namespace CardMaker.MU3
