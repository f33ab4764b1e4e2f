/*
 * Ties the shared packet and query plumbing to this game's server. Packet subclasses build a
 * query, pass it to create and poll proc, while QueryBase supplies request serialization and
 * always asks for compression.
 */
using System.Security.Cryptography;
using CardMaker.Common;

namespace CardMaker.CHU
{
	public abstract class Packet : PacketBase
	{
		protected Packet()
		{
		}
		protected void dispose()
		{
			if (null != client_)
			{
				// client_ is only set once create has run, so the null test covers packets that
				// never connected.
				client_.Dispose();
			}
		}

		protected bool create(INetQuery query)
		{
			return create(CommonStatic.Server.Chunithm, query);
		}

		public override State proc()
		{
			// One procImpl step runs per call, and the resulting state is returned for the
			// caller's polling loop.
			procImpl();
			return state_;
		}
	}

	public abstract class QueryBase : INetQuery
	{
		public abstract string URL { get; }
		public abstract long UserID { get; }
		public abstract RequestBase Request { get; }
		public abstract ResponseBase Response { get; }

		protected QueryBase()
		{
		}

		public abstract bool setResponse(string str);

		public bool Compress
		{
			get { return true; }
		}

		public string getRequest()
		{
			return Request.serialize();
		}
	}
}
