namespace CardMaker.MAI.MaiStudio
{
	/// <summary>
	/// One card type of cardType/&lt;name&gt;/CardType.xml, keyed by its CardTypeName.Table value.
	/// </summary>
	public class CardTypeData : AccessorBase
	{
		/// <summary> カードタイプ識別子(CardTypeName.Table)と名称. </summary>
		public StringID name { get; private set; }

		/// <summary> 表示名. </summary>
		public string title { get; private set; }

		/// <summary> カードの種類. </summary>
		public CardKind kind { get; private set; }

		/// <summary> 拡張効果ビット(0x01 マスター, 0x02 レーティング楽曲, 0x04 フリーダム). </summary>
		public int extendBitParameter { get; private set; }

		/// <summary> マップボーナス. </summary>
		public CardMapBonus mapBonus { get; private set; }

		/// <summary> パラメータ識別子(MAIStatic.LevelUpParamId でレベルボーナス). </summary>
		public int paramId { get; private set; }

		public CardTypeData()
		{
			name = new StringID();
			title = string.Empty;
			kind = CardKind.Pass;
			extendBitParameter = 0;
			mapBonus = CardMapBonus.None;
			paramId = 0;
		}

		public override int GetID()
		{
			return name.id;
		}
	}
}
