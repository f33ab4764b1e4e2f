/*
 * A packet that sends nothing: proc keeps returning the Done or Error state set by the
 * constructor, and no finish callback fires.
 */
namespace CardMaker.Common
{
    public class PacketDummyPing : CommonPacket
    {
        public PacketDummyPing(bool success = true)
        {
            state_ = success ? PacketBase.State.Done : PacketBase.State.Error;
        }
        public override PacketBase.State proc()
        {
            return this.procImpl();
        }
    }
}
