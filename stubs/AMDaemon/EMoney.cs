// Stand-in for AMDaemon.EMoney: the e-money terminal. Its service is not available, so no payment goes through; only a test's Open changes that.
using System;
using System.Collections.Generic;

namespace AMDaemon
{
    public enum EMoneyResultStatus
    {
        Success,
        Error,
        Processing,
    }

    public sealed class EMoneyBrand
    {
        public EMoneyBrand(int id, string name, bool hasBalance)
        {
            Id = id;
            Name = name;
            HasBalance = hasBalance;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }

        public bool HasBalance { get; private set; }
    }

    /// <summary>The outcome of one deal.</summary>
    public sealed class EMoneyResult
    {
        public DateTime Time;
        public EMoneyResultStatus Status;
        public string DealNumber = string.Empty;
        public string CardNumber = string.Empty;
        public EMoneyBrand Brand;
        public int Amount;
        public int BalanceBefore;
        public int BalanceAfter;
    }

    /// <summary>A day's sum of deals.</summary>
    public sealed class EMoneyReport
    {
        public DateTime Time;
        public bool IsSucceeded;
        public int Count;
        public int Amount;
        public int AlarmCount;
        public int AlarmAmount;
    }

    public sealed class EMoneyOperation
    {
        public bool CanOperateDeal { get { return EMoney.IsServiceAlive && EMoney.IsAuthCompleted; } }

        /// <summary>
        /// Buys coins for player 0 with the brand at <paramref name="brandIndex"/> of AvailableBrands.
        /// Refused (false, nothing paid) while the service is not available.
        /// </summary>
        public bool PayToCoin(int brandIndex, int coins)
        {
            return CanOperateDeal && Credit.addEMoneyCoin(coins);
        }
    }

    public static class EMoney
    {
        static List<EMoneyBrand> brands_ = new List<EMoneyBrand>();
        static readonly EMoneyOperation operation_ = new EMoneyOperation();

        public static bool IsServiceAlive { get; private set; }

        public static bool IsAuthCompleted { get; private set; }

        public static int AvailableBrandCount { get { return brands_.Count; } }

        public static IReadOnlyList<EMoneyBrand> AvailableBrands { get { return brands_; } }

        public static EMoneyOperation Operation { get { return operation_; } }

        /// <summary>A test's call: the service comes up, authorised, with these brands.</summary>
        public static void Open(params EMoneyBrand[] brands)
        {
            brands_ = new List<EMoneyBrand>(brands);
            IsServiceAlive = true;
            IsAuthCompleted = true;
        }

        /// <summary>Back to no service.</summary>
        public static void Close()
        {
            brands_ = new List<EMoneyBrand>();
            IsServiceAlive = false;
            IsAuthCompleted = false;
        }
    }
}
