/*
 * Numbers MaxCurrency as 0 and MaxAlmighty as 1, bounded by Begin and End at 2.
 */
namespace CardMaker.MU3.DB
{
    public enum GamePointID
    {
        MaxCurrency,
        MaxAlmighty,
        End,
        Begin = MaxCurrency,
        Invalid = -1
    }
}
