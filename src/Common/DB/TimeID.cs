/*
 * Numbers GameSelect as 0 and Error as 1, bounded by Begin and End at 2.
 */
namespace CardMaker.Common.DB
{
    public enum TimeID
    {
        GameSelect,

        Error,

        End,

        Begin = GameSelect,

        Invalid = -1
    }
}
