/*
 * Asks the server for each title's server address and collects them into a TitleServersUri. The
 * constructor fills the request with the connection type and ROM version and hands the query to
 * create. Each proc call advances the exchange and, once Done, copies the URIs from the reply.
 */
namespace CardMaker.Common
{
    public class PacketGetGameConnect : CommonPacket
    {
        public enum ModelKind
        {
            Chunithm,
            Maimai,
            Ongeki
        }
        public enum ConnectType
        {
            LAN,
            WAN
        }
        private CardMaker.Common.Operation.TitleServersUri _titleServersUri;
        public PacketGetGameConnect()
        {
            _titleServersUri = default(CardMaker.Common.Operation.TitleServersUri);

            GetGameConnect query = new GetGameConnect();
            // WAN (1) when Allnet is used, otherwise LAN (0).
            query.request_.type = CommonStatic.Settings.UseAllnet ? (int)ConnectType.WAN : (int)ConnectType.LAN;
            query.request_.version = (int)ContextBase<CommonContext>.Instance.AMManager.RomVersion.Code;
            this.create(query);
        }
        public override PacketBase.State proc() 
        {
            PacketBase.State state = this.procImpl();
            switch (state)
            {
                case State.Done:
                    {
                        GetGameConnectResponse response = (query_ as GetGameConnect).response_;
                        // Walks response.length entries of the list. Kinds 0, 1 and 2 fill the
                        // Chunithm, Maimai and Ongeki slots, other kinds are skipped, and a later
                        // entry of the same kind overwrites an earlier one. This runs on every
                        // call that returns Done.
                        for (int i = 0; i < response.length; i++)
                        {
                            GameConnect connect = response.gameConnectList[i];
                            switch ((ModelKind)connect.modelKind)
                            {
                                case ModelKind.Chunithm: _titleServersUri.chunithmServerUri = connect.titleUri; break;
                                case ModelKind.Maimai: _titleServersUri.maimaiServerUri = connect.titleUri; break;
                                case ModelKind.Ongeki: _titleServersUri.ongekiServerUri = connect.titleUri; break;
                            }
                        }
                        break;
                    }

                case State.Error:
                    {
                        break;
                    }
            }
            return state_;
        }
        public CardMaker.Common.Operation.TitleServersUri titleServersUri
        {
            get { return _titleServersUri; }
        }
    }
}
