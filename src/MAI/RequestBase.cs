/*
 * Contract for requests that turn themselves into a string through serialize.
 */
namespace CardMaker.MAI
{
    public interface RequestBase
    {
        string serialize();
    }
}
