/*
 * Common INetQuery base: subclasses supply the URL, user ID, request and response; getRequest
 * serializes the current request, and Compress is always true.
 */
using CardMaker.Common;

namespace CardMaker.MAI {
    public abstract class QueryBase : INetQuery {
        public abstract string URL { get; }
        public abstract long UserID { get; }
        public abstract RequestBase Request { get; }
        public abstract ResponseBase Response { get; }

        protected QueryBase() {
        }

        public bool Compress {
            get { return true; }
        }

        public string getRequest() {
            // Request boxes the request struct on each call, so the latest field values are
            // serialized.
            return this.Request.serialize();
        }

        public abstract bool setResponse( string str );
    }
}
