/*
 * Contract for responses that turn themselves into a string through serialize.
 */
namespace CardMaker.CHU
{
    public interface ResponseBase
    {
        string serialize();
    }
}
