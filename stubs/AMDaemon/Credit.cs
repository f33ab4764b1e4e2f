// Stand-in for AMDaemon.Credit: coin configuration, coin blocker, credits of player 0 and coin bookkeeping. Starts with no credit and not free play; only a test's InsertCoin adds coins.
namespace AMDaemon
{
    public sealed class CreditConfig
    {
        /// <summary>Coins that make one credit.</summary>
        public int CoinToCredit { get { return 1; } }

        /// <summary>Money one coin stands for.</summary>
        public int CoinAmount { get { return 100; } }

        /// <summary>Most credits a player may hold.</summary>
        public int MaxCredit { get { return 24; } }

        public bool IsFreePlay { get { return false; } }
    }

    public sealed class CreditBookkeeping
    {
        /// <summary>Coins taken in by each coin slot.</summary>
        public uint[] Coins = new uint[2];

        /// <summary>Coins bought by e-money.</summary>
        public uint EMoneyCoin;

        public uint TotalCoin { get { return Coins[0] + Coins[1] + EMoneyCoin; } }
    }

    /// <summary>The coins one player has put in, counted as credits and the coins left towards the next one.</summary>
    public sealed class CreditUnit
    {
        internal int coins_;

        public int Credit { get { return coins_ / AMDaemon.Credit.Config.CoinToCredit; } }

        public int Remain { get { return coins_ % AMDaemon.Credit.Config.CoinToCredit; } }

        /// <summary>Coins that may still go in before MaxCredit is reached.</summary>
        public int AddableCoin
        {
            get { return (AMDaemon.Credit.Config.MaxCredit * AMDaemon.Credit.Config.CoinToCredit) - coins_; }
        }

        /// <summary>Whether count games costing <paramref name="cost"/> credits each can be paid.</summary>
        public bool IsGameCostEnough(int cost, int count)
        {
            return AMDaemon.Credit.Config.IsFreePlay || (cost * count <= Credit);
        }

        public bool PayGameCost(int cost, int count)
        {
            if (!IsGameCostEnough(cost, count)) {
                return false;
            }
            if (!AMDaemon.Credit.Config.IsFreePlay) {
                coins_ -= cost * count * AMDaemon.Credit.Config.CoinToCredit;
            }
            return true;
        }
    }

    public static class Credit
    {
        static readonly CreditConfig config_ = new CreditConfig();
        static readonly CreditUnit[] players_ = { new CreditUnit() };
        static CreditBookkeeping bookkeeping_ = new CreditBookkeeping();

        public static CreditConfig Config { get { return config_; } }

        public static CreditUnit[] Players { get { return players_; } }

        public static CreditBookkeeping Bookkeeping { get { return bookkeeping_; } }

        /// <summary>Whether the coin blocker shuts the coin slots.</summary>
        public static bool IsCoinBlocked { get; set; }

        /// <summary>A test's coins dropped into a coin slot (0 or 1) for player 0; none go in while blocked or past MaxCredit.</summary>
        public static bool InsertCoin(int slot, int count)
        {
            if (IsCoinBlocked || !addCoin(count)) {
                return false;
            }
            bookkeeping_.Coins[slot] += (uint)count;
            return true;
        }

        internal static bool addEMoneyCoin(int count)
        {
            if (!addCoin(count)) {
                return false;
            }
            bookkeeping_.EMoneyCoin += (uint)count;
            return true;
        }

        static bool addCoin(int count)
        {
            CreditUnit player = players_[0];
            if (count > player.AddableCoin) {
                return false;
            }
            player.coins_ += count;
            return true;
        }

        /// <summary>Clears the coin bookkeeping kept in backup.</summary>
        public static void ClearBackup()
        {
            bookkeeping_ = new CreditBookkeeping();
        }
    }
}
