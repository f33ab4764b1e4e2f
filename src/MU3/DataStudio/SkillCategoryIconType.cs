namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　スキルカテゴリアイコンタイプ
	/// </summary>
	[System.Serializable]
	public enum SkillCategoryIconType
	{
		/// <summary>
		/// None is 0 and is the default for an unset field. The four plain categories take 1 to 4,
		/// their Danger counterparts take 5 to 8, and Max is 9.
		/// </summary>
		None,
		/// <summary>
		///　アタック
		/// </summary>
		Attack,
		/// <summary>
		///　ブースト
		/// </summary>
		Boost,
		/// <summary>
		///　ガード
		/// </summary>
		Guard,
		/// <summary>
		///　サポート
		/// </summary>
		Support,
		/// <summary>
		///　デンジャラスアタック
		/// </summary>
		DangerAttack,
		/// <summary>
		///　デンジャラスブースト
		/// </summary>
		DangerBoost,
		/// <summary>
		///　デンジャラスガード
		/// </summary>
		DangerGuard,
		/// <summary>
		///　デンジャラスサポート
		/// </summary>
		DangerSupport,
		Max,
	}
}
