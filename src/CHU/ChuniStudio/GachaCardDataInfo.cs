/*
 * Holds one card entry of a gacha block, with its card name, weight and pickup value, all copied
 * from the serialized form in Init.
 */
namespace CardMaker.CHU.ChuniStudio
{
	/// <summary>
	/// ガチャブロックカードデータ(GachaConfig直下の各ブロックのカードデータ).
	/// </summary>
	public class GachaCardDataInfo : AccessorBase
	{
		/// <summary> カード名称. </summary>
		public StringID cardName { get; private set; }

		/// <summary> ブロック毎の重み. </summary>
		public int weight { get; private set; }

		/// <summary> ブロック毎のピックアップにしているかどうか. </summary>
		public int pickup { get; private set; }

		public GachaCardDataInfo()
		{
			cardName = new StringID();
			weight = 0;
			pickup = 0;
		}

		public void Init(CardMaker.CHU.ChuniStudio.Serialize.GachaCardDataInfo sz)
		{
			cardName = (StringID)sz.cardName;
			weight = sz.weight;
			pickup = sz.pickup;
		}

		#region AccessorBase

		/// <summary>
		/// Only cardName carries a path; weight and pickup are left as they are.
		/// </summary>
		public override void AddPath(string parentPath)
		{
			cardName.AddPath( parentPath);
		}

		#endregion
	}
}
