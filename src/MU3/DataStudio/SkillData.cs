namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　スキル (skill/*/Skill.xml)。IDは Name の id
	/// </summary>
	public class SkillData : IIdentify
	{
		public StringID Name { get; set; }

		/// <summary>
		///　スキルの説明 (str を表示する)
		/// </summary>
		public StringID Info { get; set; }

		public SkillCategoryIconType CategoryIcon { get; set; }

		public SkillData()
		{
			Name = new StringID();
			Info = new StringID();
			CategoryIcon = SkillCategoryIconType.None;
		}

		public int GetID()
		{
			return Name.id;
		}

		public bool IsInvalid()
		{
			return !Name.IsValid();
		}
	}
}
