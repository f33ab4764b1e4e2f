/*
 * Describes a server ping as one request and response pair. The request struct has no fields, and
 * the response carries a single result string. The Ping query names the "Ping" endpoint and parses
 * the reply into response_. PacketPing builds that query and passes it to create, and its proc
 * reports the state left by base processing.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MAI
{
    [Serializable]
    public struct PingRequest : RequestBase
    {
        /// <summary>
        /// PingRequest declares no fields, so its JSON holds no request data.
        /// </summary>
        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static PingRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<PingRequest>(str);
        }
    }

    [Serializable]
    public struct PingResponse : ResponseBase
    {
        public string result;

        public string serialize()
        {
            return NetPacketSerialize.toJson(this);
        }

        public static PingResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<PingResponse>(str);
        }
    }

    public class Ping : QueryBase
    {
        public const string URL_ = "Ping";

        public PingRequest request_;
        public PingResponse response_;

        public override string URL { get { return URL_; } }
        /// <summary>
        /// A ping is not tied to any player, so the user ID is fixed at 0.
        /// </summary>
        public override long UserID { get { return 0; } }

        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }

        /// <summary>
        /// Null or empty input returns false and leaves response_ untouched. Any other text is
        /// parsed into response_, and the method returns true.
        /// </summary>
        public override bool setResponse(string str)
        {
            // error response is returned as empty by NetCall.cs
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            response_ = PingResponse.deserialize(str);

            return true;
        }
    }

    /// <summary>
    /// サーバへのPingパケット
    /// </summary>
    public class PacketPing : Packet
    {
        public PacketPing()
        {
            var query = new Ping();
            create(query);
        }

        public override PacketBase.State proc()
        {
            // Neither the Done branch nor the Error branch does any work. The method returns
            // state_ rather than the value base.proc produced.
            switch (base.proc())
            {
                case PacketBase.State.Done:
                    break;
                case PacketBase.State.Error:
                    break;
            }

            return this.state_;
        }
    }
}
