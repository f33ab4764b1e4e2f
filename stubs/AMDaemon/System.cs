// Stand-in for AMDaemon.System: the cabinet's game id, keychip id and board id (AMDAEMON_GAME_ID, _KEYCHIP_ID, _BOARD_ID).
namespace AMDaemon
{
    public static class System
    {
        public static string GameId { get { return Settings.Get("AMDAEMON_GAME_ID", "SXXX"); } }

        public static SerialId KeychipId { get { return new SerialId(Settings.Get("AMDAEMON_KEYCHIP_ID", "A000-01000000001")); } }

        public static SerialId BoardId { get { return new SerialId(Settings.Get("AMDAEMON_BOARD_ID", "B000-01000000001")); } }
    }

    /// <summary>A hardware id as printed (Value) and without its dashes (ShortValue).</summary>
    public sealed class SerialId
    {
        public SerialId(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        public string ShortValue { get { return Value.Replace("-", string.Empty); } }
    }
}
