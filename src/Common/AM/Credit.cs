using AMDaemon;

namespace CardMaker.Common.AM
{
    /// <summary>
    /// Player 0's credits as the daemon counts them, and what this session has paid.
    /// </summary>
    public class Credit
    {
        /// <summary>
        /// The price of one game, in credits.
        /// </summary>
        public enum GameCost
        {
            Credit1 = 1,
        }

        int payed_;
        Bookkeep bookkeep_;
        uint coinCredit_;
        uint emoneyCredit_;

        /// <summary>
        /// Credits the daemon takes in from now on are counted into the bookkeeping.
        /// </summary>
        public Credit(Bookkeep bookkeep)
        {
            bookkeep_ = bookkeep;
            coinCredit_ = CoinCredit;
            emoneyCredit_ = EMoneyCredit;
        }

        /// <summary>
        /// Counts the credits taken in since the last frame; after the daemon's coin counts are
        /// cleared, they count from zero again.
        /// </summary>
        public void execute()
        {
            uint coin = CoinCredit;
            uint emoney = EMoneyCredit;
            uint newCoin = (coinCredit_ <= coin) ? coin - coinCredit_ : coin;
            uint newEMoney = (emoneyCredit_ <= emoney) ? emoney - emoneyCredit_ : emoney;
            coinCredit_ = coin;
            emoneyCredit_ = emoney;
            if (0 < newCoin || 0 < newEMoney)
            {
                bookkeep_.addCredit(newCoin, newEMoney);
            }
        }

        static uint CoinCredit
        {
            get { return (AMDaemon.Credit.Bookkeeping.Coins[0] + AMDaemon.Credit.Bookkeeping.Coins[1]) / (uint)AMDaemon.Credit.Config.CoinToCredit; }
        }

        static uint EMoneyCredit
        {
            get { return AMDaemon.Credit.Bookkeeping.EMoneyCoin / (uint)AMDaemon.Credit.Config.CoinToCredit; }
        }

        public void terminate()
        {
        }

        static CreditUnit Player { get { return AMDaemon.Credit.Players[0]; } }

        public int Count { get { return Player.Credit; } }

        /// <summary>
        /// Coins put in towards the next credit.
        /// </summary>
        public int Remain { get { return Player.Remain; } }

        /// <summary>
        /// Credits paid since the last clearPayed.
        /// </summary>
        public int Payed { get { return payed_; } }

        public int CoinsPerCredit { get { return AMDaemon.Credit.Config.CoinToCredit; } }

        /// <summary>
        /// Money one coin stands for.
        /// </summary>
        public int CoinAmount { get { return AMDaemon.Credit.Config.CoinAmount; } }

        public int AddableCoin { get { return Player.AddableCoin; } }

        public bool isGameCostEnough(GameCost cost, int count)
        {
            return Player.IsGameCostEnough((int)cost, count);
        }

        public bool payGameCost(GameCost cost, int count)
        {
            if (!Player.PayGameCost((int)cost, count))
            {
                return false;
            }
            payed_ += (int)cost * count;
            return true;
        }

        public void clearPayed()
        {
            payed_ = 0;
        }
    }
}
