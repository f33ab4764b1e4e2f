namespace CardMaker.MU3.DataStudio.SkillCategoryIconName
{
	/// <summary>
	///　スキルカテゴリアイコン名称
	/// </summary>
	public enum Table
	{
		/// <summary>
		///　発動中
		/// </summary>
		Attack = 0,
		/// <summary>
		///　待機中
		/// </summary>
		Support = 1,
		/// <summary>
		///　ノーマル(待機中)
		/// </summary>
		Guard = 2,
	}
}
