/*
 * Base for packets whose create sends queries to CommonStatic.Server.CardMaker.
 */
namespace CardMaker.Common {
    public abstract class CommonPacket : PacketBase {
		protected CommonPacket() { } 

        protected bool create(INetQuery query) {
            return create(CommonStatic.Server.CardMaker, query);
        }
    }
}
