// Stand-in for AMDaemon.Allnet: network authentication (good once AMDAEMON_SERVER_URI names this machine) and sales accounting kept in memory.
using System.Collections.Generic;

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

        public static bool IsReporting { get { return Auth.IsGood; } }

        public static AccountingUnit[] Players { get { return players_; } }
    }

    public struct AccountingHandle
    {
        internal AccountingHandle(int index)
        {
            Index = index;
        }

        internal int Index { get; private set; }
    }

    /// <summary>One play as logged: begin kind/status, then end kind/status and count.</summary>
    public sealed class AccountingRecord
    {
        public int BeginKind;
        public int BeginStatus;
        public int EndKind;
        public int EndStatus;
        public int Count;
        public bool IsEnded;
    }

    public sealed class AccountingUnit
    {
        readonly List<AccountingRecord> records_ = new List<AccountingRecord>();

        public IReadOnlyList<AccountingRecord> Records { get { return records_; } }

        public AccountingHandle BeginPlay(int kindCode, int statusCode)
        {
            records_.Add(new AccountingRecord { BeginKind = kindCode, BeginStatus = statusCode });
            return new AccountingHandle(records_.Count - 1);
        }

        public bool EndPlay(AccountingHandle handle, int kindCode, int statusCode, int count)
        {
            AccountingRecord record = records_[handle.Index];
            if (record.IsEnded) {
                return false;
            }
            record.EndKind = kindCode;
            record.EndStatus = statusCode;
            record.Count = count;
            record.IsEnded = true;
            return true;
        }
    }
}
