/*
 * Lists ten profile voice slots; Max equals 10, the slot count.
 */
namespace CardMaker.MU3.DataStudio
{
	[System.Serializable]
	public enum ProfileVoiceNumber
	{
		Voice01,
		Voice02,
		Voice03,
		Voice04,
		Voice05,
		Voice06,
		Voice07,
		Voice08,
		Voice09,
		Voice10,
		Max,
	}
}
