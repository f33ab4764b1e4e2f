namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　キャラクター (chara/*/Chara.xml)。IDは Name の id
	/// </summary>
	public class CharaData : IIdentify
	{
		public StringID Name { get; set; }

		public CharaData()
		{
			Name = new StringID();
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
