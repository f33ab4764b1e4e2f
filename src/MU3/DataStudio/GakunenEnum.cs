/*
 * None is 0, so gakunen1 to gakunen3 take the values 1 to 3.
 */
namespace CardMaker.MU3.DataStudio
{
	public enum GakunenEnum
	{
		None,

		gakunen1,

		gakunen2,

		gakunen3
	}
}
