/*
 * Contract for a network query that gives a URL, a user ID and a compression flag, builds its
 * request string, and takes the response string back, returning a bool.
 */
namespace CardMaker.Common
{
    public interface INetQuery
    {
        string URL { get; }

        long UserID { get; }

        bool Compress { get; }

        string getRequest();

        bool setResponse(string str);
    }
}
