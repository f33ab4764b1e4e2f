// Stand-in for AMDaemon.Allnet: network authentication (good once AMDAEMON_SERVER_URI names this machine) and sales accounting by begin/end handles.
namespace AMDaemon.Allnet
{
    public static class Auth
    {
        public static bool IsGood { get { return null != Settings.ServerUri; } }

        public static string GameServerUri { get { return IsGood ? Settings.ServerUri.ToString() : string.Empty; } }

        public static uint LocationId { get { return uint.Parse(Settings.Get("AMDAEMON_LOCATION_ID", "1")); } }

        public static string LocationName { get { return "Local"; } }

        public static int RegionCode { get { return 1; } }

        public static string[] RegionNames { get { return new string[] { "Local" }; } }
    }

    public static class Accounting
    {
        static readonly AccountingUnit[] players_ = { new AccountingUnit() };

        public static bool IsAvailable { get { return Auth.IsGood; } }

        public static bool IsReporting { get { return false; } }

        public static AccountingUnit[] Players { get { return players_; } }
    }

    /// <summary>One begun play; the default value is no play.</summary>
    public struct AccountingHandle
    {
        internal AccountingHandle(int kindCode)
        {
            IsValid = true;
            KindCode = kindCode;
        }

        internal bool IsValid { get; private set; }

        internal int KindCode { get; private set; }
    }

    /// <summary>Sales go to no accounting server here, so a play is only checked to end as it began.</summary>
    public sealed class AccountingUnit
    {
        public AccountingHandle BeginPlay(int kindCode, int statusCode)
        {
            return new AccountingHandle(kindCode);
        }

        public bool EndPlay(AccountingHandle handle, int kindCode, int statusCode, int count)
        {
            return handle.IsValid && handle.KindCode == kindCode;
        }
    }
}
