/*
 * Defines the gacha list exchange with the server: a request carrying isAllGacha, a JSON response
 * holding gacha definitions, the query naming the endpoint, and a packet that sends it. Once the
 * packet is done, it hands the list to a CHUGachaContext.
 */
using System;
using System.Security.Cryptography;
using CardMaker.Common;

namespace CardMaker.CHU
{
	[Serializable]
	public class GameGacha
	{
		public int    gachaId;           //ガチャId
		public string gachaName;          //ガチャ名称
		public int    type;               //ガチャ種別
		public int    kind;               //ガチャ種類
		public bool   isCeiling;          //天井有無
		public int    ceilingCnt;         //天井回数
		public int    changeRateCnt1;
		public int    changeRateCnt2;
		public string startDate;          //表示開始日時
		public string endDate;            //表示終了日時
		public string noticeStartDate;    //告知開始日時
		public string noticeEndDate;      //告知終了日時

		public GameGacha()
		{
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson<GameGacha>(this);
		}
		public static GameGacha deserialize(string str)
		{
			return NetPacketSerialize.fromJson<GameGacha>(str);
		}

		/// <summary>
		/// The copy is shallow, so string fields are shared with the source.
		/// </summary>
		public GameGacha Clone()
		{
			return(GameGacha)MemberwiseClone();
		}
	};

	#region リクエスト
	[Serializable]
	public struct GetGameGachaRequest : RequestBase
	{
		public bool isAllGacha;

		public string serialize()
		{
			return CardMaker.Common.NetPacketSerialize.toJson<GetGameGachaRequest>(this);
		}
		public static GetGameGachaRequest deserialize(string str)
		{
			return CardMaker.Common.NetPacketSerialize.fromJson<GetGameGachaRequest>(str);
		}
	}
	#endregion

	#region レスポンス
	[System.Serializable]
	public struct GetGameGachaResponse : ResponseBase
	{
		public int length;
		public GameGacha[]  gameGachaList;  //ゲーム設定ガチャレスポンスデータ
		public int[]   registIdList;    //固定排出カードIdリスト

		public string serialize()
		{
			return CardMaker.Common.NetPacketSerialize.toJson<GetGameGachaResponse>(this);
		}
		public static GetGameGachaResponse deserialize(string str)
		{
			return CardMaker.Common.NetPacketSerialize.fromJson<GetGameGachaResponse>(str);
		}
	}
	#endregion

	#region クエリー
	public class GetGameGacha : QueryBase
	{
		public const string URL_ = "GetGameGachaApi";

		public	GetGameGachaRequest		request_;
		public	GetGameGachaResponse	response_;

		public override string URL { get { return URL_; } }

		/// <summary>
		/// This query always reports user ID 0.
		/// </summary>
		public override long UserID { get { return 0; } }

		public GetGameGacha()
			: base()
		{
		}

		public override RequestBase Request { get { return request_; } }
		/// <summary>
		/// Returns a boxed copy of the struct, so a later setResponse does not change a value read
		/// earlier.
		/// </summary>
		public override ResponseBase Response { get { return response_; } }

		/// <summary>
		/// Returns false only for null or empty text. Otherwise the response is replaced by the
		/// JSON parse result and true is returned.
		/// </summary>
		public override bool setResponse(string str)
		{
			if (String.IsNullOrEmpty(str))
			{
				return false;
			}
			response_ = GetGameGachaResponse.deserialize(str);
			return true;
		}
	}
	#endregion

	#region パケット

	public class PacketGetGacha : Packet
	{
		private CHUGachaContext gachaContext_;
		public PacketGetGacha(CHUGachaContext gachaContext, bool isAllGacha)
		{
			gachaContext_ = gachaContext;

			GetGameGacha query = new GetGameGacha();
			// The request is filled before create so the query is complete when the server binding
			// is made.
			query.request_.isAllGacha = isAllGacha;
			create(query);
		}

		public override State proc()
		{
			// On Done, the parsed gacha list is passed to the context's set. On Error nothing
			// happens, and the state from base.proc is returned either way.
			switch (base.proc())
			{
				case State.Done:
					{
						GetGameGachaResponse response = (query_ as GetGameGacha).response_;
						gachaContext_.set(response.gameGachaList);
					}
					break;

				case State.Error:
					break;
			}
			return state_;
		}
	}
	#endregion
}
