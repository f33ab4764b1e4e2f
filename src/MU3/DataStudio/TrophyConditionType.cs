namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	/// トロフィー実績に記録しておくプレイ条件の種別
	/// </summary>
	[System.Serializable]
	public enum TrophyConditionType
	{
		/// <summary>
		/// なし
		/// </summary>
		None,
		/// <summary>
		/// These members carry no comments. After None they take the values 1 to 4, and Max is 5.
		/// </summary>
		PlayResultReference,
		PlayStatusReference,
		HighScoreReference,
		TotalStatusReference,
		Max,
	}
}
