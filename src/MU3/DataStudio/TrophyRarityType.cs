namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	/// トロフィーの入手条件を緩く設定するときのランクで、DataBase.xml 内の各トロフィーの Rarity パラメータに記録する
	/// </summary>
	[System.Serializable]
	public enum TrophyRarityType
	{
		/// <summary>
		/// 通常／デフォルト
		/// </summary>
		Normal,
		/// <summary>
		/// The ranks run upward from Normal at 0 to Rainbow at 4. Max is 5.
		/// </summary>
		Silver,
		Gold,
		Platinum,
		Rainbow,
		Max,
	}
}
