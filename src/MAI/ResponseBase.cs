/*
 * Contract for responses that turn themselves into a string through serialize.
 */
namespace CardMaker.MAI
{
    public interface ResponseBase
    {
        string serialize();
    }
}
