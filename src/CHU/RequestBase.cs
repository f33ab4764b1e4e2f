/*
 * Contract for requests that turn themselves into a string through serialize.
 */
namespace CardMaker.CHU
{
    public interface RequestBase
    {
        string serialize();
    }
}
