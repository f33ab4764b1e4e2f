namespace CardMaker.MAI.MaiStudio.Serialize
{
	[System.Serializable]
	public class DataConfig : SerializeBase
	{
		public Version version;
		public Version cardMakerVersion;

		public DataConfig()
		{
			this.version = new Version();
			this.cardMakerVersion = new Version();
		}
		/// <summary>
		/// Builds a MaiStudio.DataConfig and fills it through Init from this serialized form.
		/// </summary>
		public static explicit operator CardMaker.MAI.MaiStudio.DataConfig(DataConfig sz)
		{
			CardMaker.MAI.MaiStudio.DataConfig root = new CardMaker.MAI.MaiStudio.DataConfig();
			root.Init(sz);
			return root;
		}

		/// <summary>
		/// Both versions get the same parentPath; a new Version field must be added here too.
		/// </summary>
		public override void AddPath(string parentPath)
		{
			this.version.AddPath(parentPath);
			this.cardMakerVersion.AddPath(parentPath);
		}
	}
}
