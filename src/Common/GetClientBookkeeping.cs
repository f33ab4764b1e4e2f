/*
 * Describes one request and response exchange for the bookkeeping fetch endpoint: a packet asks
 * getRequest for the body to send and passes the reply text to setResponse, which fills response_.
 * The endpoint name is the fixed URL constant, Safix caches its scrambled form, and the query
 * always reports user ID 0 and asks for compression.
 */
namespace CardMaker.Common
{
    public class GetClientBookkeeping : CardMaker.Common.INetQuery, CardMaker.Common.IURLMangling
    {
        public GetClientBookkeeping()
        {
        }
        public GetClientBookkeepingRequest request_;
        public GetClientBookkeepingResponse response_;
        public string URL
        {
            get
            {
                return URL_;
            }
        }
        public string Safix
        {
            get
            {
                return Safix_;
            }
            set
            {
                Safix_ = value;
            }
        }
        public long UserID
        {
            get
            {
                return 0L;
            }
        }
        public bool Compress
        {
            get
            {
                return true;
            }
        }
        public string getRequest()
        {
            return this.request_.serialize();
        }
        public bool setResponse(string str)
        {
            // A null or empty reply returns false and leaves response_ as it was.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            this.response_ = CardMaker.Common.GetClientBookkeepingResponse.deserialize(str);
            return true;
        }
        private const string URL_ = "GetClientBookkeepingApi";
        /// <summary>
        /// Static, so every instance of this class shares one cached name; it stays empty until
        /// first set.
        /// </summary>
        private static string Safix_ = string.Empty;
    }
}
