namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　データ設定 (各バージョンの DataConfig.xml)
	/// </summary>
	public class DataConfig
	{
		/// <summary>
		///　データのバージョン
		/// </summary>
		public Version version { get; set; }

		/// <summary>
		///　このデータを扱えるカードメーカーのバージョン
		/// </summary>
		public Version cardMakerVersion { get; set; }

		public DataConfig()
		{
			version = new Version();
			cardMakerVersion = new Version();
		}
	}
}
