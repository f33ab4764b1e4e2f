/*
 * Numbers two game point kinds as 0 and 1, bounded by Begin and End.
 */
namespace CardMaker.CHU.DB
{
    public enum GamePointID
    {
        MaxMedal,

        MaxSoul,

        End,

        Begin = MaxMedal,

        Invalid = -1
    }
}
