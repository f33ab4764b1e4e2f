namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　ROM設定 (RomConfig.xml)
	/// </summary>
	public class RomConfig
	{
		/// <summary>
		///　オプションデータ (A???/MU3) を探すディレクトリ
		/// </summary>
		public string optDir { get; set; }

		public RomConfig()
		{
			optDir = string.Empty;
		}
	}
}
