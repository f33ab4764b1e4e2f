namespace CardMaker.CHU.ChuniStudio
{
	/// <summary>
	/// データコンフィグ.
	/// </summary>
	public class DataConfig : IIdentify
	{
		/// <summary>
		/// バージョン番号(CardStudioとの整合性チェック用).
		/// </summary>
		/// <value>The version.</value>
		public Version version { get; private set; }

		/// <summary>
		/// バージョン番号(CardMakerとの整合性チェック用).
		/// </summary>
		/// <value>The card maker version.</value>
		public Version cardMakerVersion { get; private set; }

		public DataConfig()
		{
			version			= new Version();
			cardMakerVersion	= new Version();
		}

		#region IIdentify

		/// <summary>
		/// A single config, so the id is always 0.
		/// </summary>
		public int GetID() { return 0; }
		public bool IsInvalid() { return false; }

		#endregion
	}
}
