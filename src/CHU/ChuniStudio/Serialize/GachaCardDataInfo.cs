/*
 * Serializable gacha card entry; the explicit cast creates a ChuniStudio.GachaCardDataInfo and
 * fills it via Init, which in turn casts cardName to StringID.
 */
using System;

namespace CardMaker.CHU.ChuniStudio.Serialize
{
	[Serializable]
	public class GachaCardDataInfo
	{
		/// <summary> カード名称. </summary>
		public StringID cardName;

		/// <summary> ブロック毎の重み. </summary>
		public int weight;

		/// <summary> ブロック毎のピックアップにしているかどうか. </summary>
		public int pickup;

		public GachaCardDataInfo()
		{
			cardName = new StringID();
			weight = 0;
			pickup = 0;
		}

		public static explicit operator ChuniStudio.GachaCardDataInfo(CardMaker.CHU.ChuniStudio.Serialize.GachaCardDataInfo sz)
		{
			ChuniStudio.GachaCardDataInfo	ret = new ChuniStudio.GachaCardDataInfo();
			ret.Init( sz);
			return ret;
		}
	}
}
