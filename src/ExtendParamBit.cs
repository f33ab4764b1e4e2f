/// <summary>
/// The bit values 1, 2 and 4 combine by OR, so Master with Freedom gives 5.
/// </summary>
internal enum ExtendParamBit
{
	Master = 1,
	Rating = 2,
	Freedom = 4
}
