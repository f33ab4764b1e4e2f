namespace CardMaker.MAI.MaiStudio
{
	/// <summary>
	/// One card of card/&lt;name&gt;/Card.xml. The setters are private; MAIXmlDeserializer fills them
	/// from the child elements of the same name.
	/// </summary>
	public class CardData : AccessorBase
	{
		/// <summary> カード識別子と名称. </summary>
		public StringID name { get; private set; }

		/// <summary> データ名称(シリアルに使用). </summary>
		public string dataName { get; private set; }

		/// <summary> カードタイプ(id は CardTypeName.Table). </summary>
		public StringID type { get; private set; }

		/// <summary> キャラパック(id は CardCharaPackData の識別子). </summary>
		public StringID chara { get; private set; }

		/// <summary> 有効バージョン. </summary>
		public StringID enableVersion { get; private set; }

		public CardData()
		{
			name = new StringID();
			dataName = string.Empty;
			type = new StringID();
			chara = new StringID();
			enableVersion = new StringID();
		}

		/// <summary>
		/// The card id, the key of MAIDataManager.CardDataAll.
		/// </summary>
		public override int GetID()
		{
			return name.id;
		}
	}
}
