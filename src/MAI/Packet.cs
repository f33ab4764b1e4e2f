/*
 * Base for these packets: create sends a query to the server entry CommonStatic.Server.Maimai,
 * proc advances it one step through procImpl, and dispose releases the client.
 */
using CardMaker.Common;

namespace CardMaker.MAI {
    public abstract class Packet : PacketBase {
        protected Packet() {
        }

        protected void dispose() {
            if( this.client_ != null ) {
                this.client_.Dispose();
            }
        }

        protected bool create( INetQuery query ) {
            return this.create( CommonStatic.Server.Maimai, query );
        }

        public override State proc() {
            this.procImpl();
            return this.state_;
        }
    }
}
