/*
 * Names ten skill definitions numbered 1 to 10.
 */
namespace CardMaker.MU3.DataStudio.SkillDefinitionName
{
	public enum Table
	{
		/// <summary>
		/// Numbering starts at 1, so default(Table), 0, matches no member.
		/// </summary>
		SkillDef_000001 = 1,
		SkillDef_000002 = 2,
		SkillDef_000003 = 3,
		SkillDef_000004 = 4,
		SkillDef_000005 = 5,
		SkillDef_000006 = 6,
		SkillDef_000007 = 7,
		SkillDef_000008 = 8,
		SkillDef_000009 = 9,
		SkillDef_000010 = 10,
	}
}
