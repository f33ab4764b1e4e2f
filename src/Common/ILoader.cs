/*
 * Contract for a loader advanced by moveNext, which returns a bool, and carrying an error flag.
 */
namespace CardMaker.Common
{
    public interface ILoader
    {
        bool IsErrorOccurred { get; }

        bool moveNext();
    }
}
