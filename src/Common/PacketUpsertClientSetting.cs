/*
 * Registers this terminal's identity and versions with the server. create builds a ClientSetting
 * from Allnet authentication data, the keychip and board IDs, and the given ROM and data versions,
 * then starts the exchange. proc treats any return code other than 1 as Error.
 */
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.Common
{
    public class PacketUpsertClientSetting : CommonPacket
    {
        public PacketUpsertClientSetting()
        {
        }
        public void create(string romVersion, string dataVersion)
        {
            // ClientSetting is a struct, so it is filled in full here before being copied into the
            // request. regionName takes the first entry of RegionNames, while allNetId and
            // dumpFileNum are always sent as 0.
            ClientSetting setting = new ClientSetting()
            {
                placeId = (int)Auth.LocationId,
                clientId = KeychipId.ShortValue,
                placeName = Auth.LocationName,
                regionId = Auth.RegionCode,
                regionName = Auth.RegionNames[0],
                allNetId = 0,
                bordId = BoardId.ShortValue,
                romVersion = romVersion,
                dataVersion = dataVersion,
                dumpFileNum = 0,
            };
            UpsertClientSetting query = new UpsertClientSetting();
            query.request_.clientSetting = setting;

            this.create(query);
        }
        public override State proc()
        {
            State state = this.procImpl();
            switch (state)
            {
                case State.Done: {
                    var query = query_ as UpsertClientSetting;
                    switch (query.response_.returnCode)
                    {
                        case 1: break;
                        case 120: { state_ = State.Error; break; }
                        default: { state_ = State.Error; break; }
                    }
                    break; }

                case State.Error: {
                    state_ = State.Error;
                    break; }
            }
            return state_;
        }
    }
}
