namespace CardMaker.MAI.MaiStudio
{
	/// <summary>
	/// One character of cardChara/&lt;name&gt;/CardChara.xml, keyed by its character id.
	/// </summary>
	public class CardCharaData : AccessorBase
	{
		/// <summary> キャラクター識別子と名称. </summary>
		public StringID name { get; private set; }

		/// <summary> ユニーク識別子. </summary>
		public int uniqueId { get; private set; }

		/// <summary> マップ(カード背景に使用). </summary>
		public StringID mapId { get; private set; }

		public CardCharaData()
		{
			name = new StringID();
			uniqueId = 0;
			mapId = new StringID();
		}

		public override int GetID()
		{
			return name.id;
		}
	}
}
