/*
 * Defines the exchange that fetches one gacha's cards: serializable card entries, a request keyed
 * by gachaId with an isDetail switch, the response holding the card list and string lists, and the
 * query naming the endpoint.
 */
using System;
using System.Security.Cryptography;
using CardMaker.Common;

namespace CardMaker.CHU
{
	[Serializable]
	public class GameGachaCard
	{
		public int gachaId;
		public int cardId;
		public int rarity;
		public int weight;
		public bool isPickup;

		public GameGachaCard()
		{
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson<GameGachaCard>(this);
		}
		public static GameGachaCard deserialize(string str)
		{
			return NetPacketSerialize.fromJson<GameGachaCard>(str);
		}
		/// <summary>
		/// Every field is a value type, so MemberwiseClone gives a fully independent copy.
		/// </summary>
		public GameGachaCard Clone()
		{
			return (GameGachaCard)MemberwiseClone();
		}
	};

	#region リクエスト
	[Serializable]
	public struct GetGameGachaCardRequest : RequestBase
	{
		/// <summary>
		/// gachaId picks the gacha whose cards are requested.
		/// </summary>
		public int  	gachaId;
		public bool 	isDetail;

		public string serialize()
		{
			return CardMaker.Common.NetPacketSerialize.toJson<GetGameGachaCardRequest>(this);
		}
		public static GetGameGachaCardRequest deserialize(string str)
		{
			return CardMaker.Common.NetPacketSerialize.fromJson<GetGameGachaCardRequest>(str);
		}
	}
	#endregion

	#region レスポンス
	[System.Serializable]
	public struct GetGameGachaCardResponse : ResponseBase
	{
		public int				gachaId				;
		public int				length				;
		public bool				isPickup			;	//PICK UP対象ガチャ
		public GameGachaCard[]  gameGachaCardList   ;    //カード内容
		public string[]			emissionList		;	//排出確率
		public string[]			afterCalcList		;

		public string serialize()
		{
			return CardMaker.Common.NetPacketSerialize.toJson<GetGameGachaCardResponse>(this);
		}
		public static GetGameGachaCardResponse deserialize(string str)
		{
			return CardMaker.Common.NetPacketSerialize.fromJson<GetGameGachaCardResponse>(str);
		}
	}
	#endregion

	#region クエリー
	public class GetGameGachaCard : QueryBase
	{
		public const string URL_ = "GetGameGachaCardByIdApi";

		public GetGameGachaCardRequest request_;
		public GetGameGachaCardResponse response_;

		public override string URL { get { return URL_; } }

		/// <summary>
		/// This query always reports user ID 0.
		/// </summary>
		public override long UserID { get { return 0; } }

		public GetGameGachaCard()
			: base()
		{
		}

		public override RequestBase	Request		{get{ return request_; }}
		/// <summary>
		/// Returns a boxed copy of the response struct taken at read time.
		/// </summary>
		public override ResponseBase Response { get { return response_; } }

		/// <summary>
		/// Returns false only for null or empty text; any other text replaces the response with its
		/// JSON parse result.
		/// </summary>
		public override bool setResponse(string str)
		{
			if (String.IsNullOrEmpty(str))
			{
				return false;
			}
			response_ = GetGameGachaCardResponse.deserialize(str);
			return true;
		}
	}
	#endregion
}
