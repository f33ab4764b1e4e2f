/*
 * Runs a query against a given host, port and path instead of the operation manager's URI. It uses
 * the CardMaker game ID (0) and no finish callback.
 */
namespace CardMaker.Common
{
    public class PacketRaw : PacketBase
    {
        public PacketRaw(INetQuery query, ushort port, string host, string hostPort, string basePath)
        {
            this.create(query, port, host, hostPort, basePath, null, CommonStatic.Server.CardMaker);
        }

        public override PacketBase.State proc()
        {
            return this.procImpl();
        }
    }
}
