namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　ガチャ (gacha/*/Gacha.xml)。IDは Name の id (サーバーの gachaId)
	/// </summary>
	public class GachaData : IIdentify
	{
		public StringID Name { get; set; }

		public GachaType Type { get; set; }

		public GachaData()
		{
			Name = new StringID();
			Type = GachaType.Normal;
		}

		public int GetID()
		{
			return Name.id;
		}

		public bool IsInvalid()
		{
			return !Name.IsValid();
		}
	}
}
