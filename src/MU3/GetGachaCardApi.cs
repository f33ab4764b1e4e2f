/*
 * Describes the call that fetches the card contents of one gacha, chosen by gachaId. It is shaped
 * like the other MU3 queries. A caller sets request_, the transport sends getRequest's JSON to the
 * endpoint, and setResponse decodes the reply into response_. The response holds GachaCard entries
 * plus three string lists that are passed through as received.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3 {

	[Serializable]
	public class GachaCard
	{
		public int		gachaId;						// ガチャID
		public int		cardId;							// カードID
		public int		rarity;							// レアリティ種別  1=Normal/2=Rare/3=SRare/4=SSRare/
		/// <summary>
		/// Each card's chance is its weight divided by the sum of weights over the cards it is
		/// drawn against; for example, weights 1, 3 and 6 give 10%, 30% and 60%.
		/// </summary>
		public int		weight;							// 重み値他の値との足し算で抽選
		public bool		isPickup;
		public bool		isSelect;						// チケットでセレクト可能なカードならtrue

		public static GachaCard create()
		{
			var member					= new GachaCard();
			return member;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static GachaCard deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GachaCard>( str );
		}
	}

	[Serializable]
	public struct GetGachaCardRequest
	{
		public int		nonce_;			// 通信ごとに値を変える.

		public int				regionId;					// 開催地ID
		public uint				placeId;					// 店舗ID
		public string			clientId;					// 筐体ID

		public int				gachaId;					// ガチャID
		public bool				isDetail;
		public static GetGachaCardRequest create()
		{
			var request					= new GetGachaCardRequest();
			return request;
		}

		public string serialize()
		{
			// A fresh random nonce is written into request_ on every call, so re-sending the same
			// query yields a different body.
			nonce_						= NetPacketSerialize.RandomInt;
			return NetPacketSerialize.toJson( this );
		}

		public static GetGachaCardRequest deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetGachaCardRequest>( str );
		}
	} // class GetGachaCardRequest

	[Serializable]
	public struct GetGachaCardResponse
	{
		public int				gachaId;					// ガチャID
		public int				length;						// ガチャのカード数
		public bool				isPickup;
		public GachaCard[]		gameGachaCardList;			// ガチャ封入データ
		public string[]			emissionList;
		public string[]			afterCalcList;
		public string[]			ssrBookCalcList;

		public static GetGachaCardResponse create()
		{
			var response				= new GetGachaCardResponse();
			return response;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static GetGachaCardResponse deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetGachaCardResponse>( str );
		}
	} // class GetGachaCardResponse

	public class GetGachaCard : INetQuery, IURLMangling
	{
		private const	string				URL_		= "GetGameGachaCardByIdApi";
		/// <summary>
		/// Static, so every GetGachaCard instance shares this one suffix.
		/// </summary>
		private static	string				Safix_		= string.Empty;

		public	GetGachaCardRequest			request_;
		public	GetGachaCardResponse		response_;

		public string URL			{ get { return URL_; } }
		public string Safix			{ get { return Safix_; } set { Safix_ = value; } }

		/// <summary>
		/// Fixed at 0 because the request carries no user id.
		/// </summary>
		public long UserID			{ get { return 0; } }
		public bool Compress		{ get { return true; } }

		public string getRequest()
		{
			return ( request_.serialize() );
		}

		public bool  setResponse(string str)
		{
			// An empty reply is a failure and does not clear response_.
			if( string.IsNullOrEmpty( str ) )
				return false;

			response_ = GetGachaCardResponse.deserialize( str );
			return true;
		}

	} // class GetGachaCard

} // namespace CardMaker.MU3
