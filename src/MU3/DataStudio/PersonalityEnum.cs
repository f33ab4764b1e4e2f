/*
 * Numbers six personalities, Passionate at 0 through Glass at 5, with no Max member.
 */
namespace CardMaker.MU3.DataStudio
{
	public enum PersonalityEnum
	{
		Passionate,

		HotBlood,

		Soft,

		Cool,

		Uniform,

		Glass
	}
}
