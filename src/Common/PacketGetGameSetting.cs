/*
 * Fetches the terminal's settings for its place and client ID, then turns the reply into the
 * operation-layer GameSetting.
 */
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.Common
{
    public class PacketGetGameSetting : CommonPacket
    {
        private CardMaker.Common.Operation.GameSetting _gameSetting;
        public PacketGetGameSetting()
        {
            GetGameSetting query = new GetGameSetting();
            // The Allnet location ID is cast to int for the request.
            query.request_.placeId = (int)Auth.LocationId;
            query.request_.clientId = KeychipId.ShortValue;
            this.create(query);
        }
        public override PacketBase.State proc() 
        {
            PacketBase.State state = this.procImpl();
            switch (state)
            {
                case State.Done: {
                    GetGameSetting query = query_ as GetGameSetting;
                    GameSetting setting = query.response_.gameSetting;
                    // correctInvalid changes the decoded object in place. Its values are then
                    // copied, with the two response flags, into a new operation GameSetting, which
                    // is rebuilt on every Done call.
                    setting.correctInvalid();
                    _gameSetting = default(CardMaker.Common.Operation.GameSetting);
                    _gameSetting.copyFrom(
                        setting,
                        query.response_.isDumpUpload,
                        query.response_.isAou
                        );
                    break; }

                case State.Error: {
                    break; }
            }
            return state;
        }
        public CardMaker.Common.Operation.GameSetting gameSetting
        {
            get { return _gameSetting; }
        }
    }
}
