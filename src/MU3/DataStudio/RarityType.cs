namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　レアリティタイプ
	/// </summary>
	[System.Serializable]
	public enum RarityType
	{
		/// <summary>
		///　N
		/// </summary>
		N,
		/// <summary>
		///　ホワイト (N)
		/// </summary>
		white = N,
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
		/// <summary>
		///　SR+
		/// </summary>
		SRPlus = 12,
		/// <summary>
		/// SRPlus is pinned to 12, so Max follows it as 13 rather than 4. It is not a count of
		/// members, and a loop from 0 to Max also steps through the unnamed values 4 to 11.
		/// </summary>
		Max,
	}
}
