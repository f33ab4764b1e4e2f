namespace CardMaker.MAI.MaiStudio
{
	/// <summary>
	/// One character pack of cardCharaPack/&lt;name&gt;/CardCharaPack.xml: the characters a card
	/// can carry, keyed by the pack id that CardData.chara names.
	/// </summary>
	public class CardCharaPackData : AccessorBase
	{
		/// <summary> パック識別子と名称. </summary>
		public StringID name { get; private set; }

		/// <summary> キャラクター識別子の一覧. </summary>
		public StringsCollection CardCharaIds { get; private set; }

		public CardCharaPackData()
		{
			name = new StringID();
			CardCharaIds = new StringsCollection();
		}

		public override int GetID()
		{
			return name.id;
		}
	}
}
