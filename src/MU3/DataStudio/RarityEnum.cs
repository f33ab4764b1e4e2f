namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	/// Same four members and values as RarityType, but without SRPlus or Max, so the two enums only
	/// agree for N, R, SR and SSR.
	/// </summary>
	public enum RarityEnum
	{
		/// <summary>
		///　N
		/// </summary>
		N,
		/// <summary>
		///　R
		/// </summary>
		R,
		/// <summary>
		///　SR
		/// </summary>
		SR,
		/// <summary>
		///　SSR
		/// </summary>
		SSR,
	}
}
