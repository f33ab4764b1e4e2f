namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　学校名
	/// </summary>
	public enum SchoolEnum
	{
		/// <summary>
		///　ヨミウリ
		/// </summary>
		ID_000,
		/// <summary>
		///　シヅオカ
		/// </summary>
		ID_001,
	}
}
