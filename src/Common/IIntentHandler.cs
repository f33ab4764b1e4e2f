/*
 * Contract for handlers that take an Intent through recieve.
 */
namespace CardMaker.Common
{
    public interface IIntentHandler
    {
        void recieve(Intent intent);
    }
}
