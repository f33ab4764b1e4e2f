using System;

namespace CardMaker.Common
{
    /// <summary>
    /// Buying credits with e-money through the daemon's terminal. A request (pay, balance) leaves
    /// Idle for Operating and is carried out by the next execute; the result of a deal is the
    /// daemon's. The chosen amount and brand are kept in Config.
    /// </summary>
    public class EMoney
    {
        public enum Status
        {
            Idle,
            Operating,
            Wating,
        }

        /// <summary>
        /// Brands as the game shows them; None is no brand.
        /// </summary>
        public enum BrandId
        {
            None,
            Nanaco,
            Edy,
            Id,
            Quicpay,
            Waon,
            Transport,
        }

        /// <summary>
        /// Credits that can be bought at once; Config.credits_ indexes them.
        /// </summary>
        public static readonly int[] Credits = { 1, 2, 3, 4, 5 };

        public struct EConfig
        {
            public int credits_;
            public bool valid_;
            public BrandId brand_;

            public EConfig(int credits, bool valid, BrandId brand)
            {
                credits_ = credits;
                valid_ = valid;
                brand_ = brand;
            }
        }

        enum Request
        {
            None,
            Pay,
            Balance,
        }

        Status status_ = Status.Idle;
        Request request_ = Request.None;
        bool isCanceling_;
        bool isCheckDisplay_;
        EConfig config_;

        public EMoney()
        {
        }

        public EConfig Config
        {
            get { return config_; }
            set { config_ = value; }
        }

        /// <summary>
        /// The terminal's service is up and authorised.
        /// </summary>
        public bool IsAvailable
        {
            get { return AMDaemon.EMoney.IsServiceAlive && AMDaemon.EMoney.IsAuthCompleted; }
        }

        public bool IsInOperating { get { return Status.Idle != status_; } }
        public bool IsInCanceling { get { return isCanceling_ && IsInOperating; } }

        /// <summary>
        /// A request can be cancelled until the terminal takes it up.
        /// </summary>
        public bool IsCancellable { get { return IsInOperating && !isCanceling_; } }

        public bool CanOperateDeal
        {
            get { return AMDaemon.EMoney.Operation.CanOperateDeal && !IsInOperating; }
        }

        public bool IsCheckDisplay { get { return isCheckDisplay_; } }

        public Status getStatus()
        {
            return status_;
        }

        public static int toDaemonBrandId(BrandId brand)
        {
            return (int)brand - 1;
        }

        /// <summary>
        /// A daemon id the game does not know reads as None.
        /// </summary>
        public static BrandId toGameBrandId(int daemonBrand)
        {
            int brand = daemonBrand + 1;
            return (0 < brand && Enum.IsDefined(typeof(BrandId), brand)) ? (BrandId)brand : BrandId.None;
        }

        /// <summary>
        /// The first amount and the first brand the terminal offers.
        /// </summary>
        public void initConfig()
        {
            BrandId brand = BrandId.None;
            if (0 < AMDaemon.EMoney.AvailableBrandCount)
            {
                brand = toGameBrandId(AMDaemon.EMoney.AvailableBrands[0].Id);
            }
            config_ = new EConfig(0, true, brand);
        }

        /// <summary>
        /// Forgets the choice of the last player; it is made again at the next use.
        /// </summary>
        public void resetDefault()
        {
            config_ = new EConfig(0, false, BrandId.None);
        }

        public void updateConfig(BrandId brand)
        {
            config_.brand_ = brand;
        }

        /// <summary>
        /// The given brand if the terminal offers it, else its first brand, else -1.
        /// </summary>
        public int checkDaemonBrandConfig(int daemonBrand)
        {
            if (0 <= findBrand(daemonBrand))
            {
                return daemonBrand;
            }
            return (0 < AMDaemon.EMoney.AvailableBrandCount) ? AMDaemon.EMoney.AvailableBrands[0].Id : -1;
        }

        public bool isAvalilable(int daemonBrand)
        {
            return IsAvailable && 0 <= findBrand(daemonBrand);
        }

        public bool isAvalilableBalance(int daemonBrand)
        {
            int index = findBrand(daemonBrand);
            return IsAvailable && 0 <= index && AMDaemon.EMoney.AvailableBrands[index].HasBalance;
        }

        static int findBrand(int daemonBrand)
        {
            for (int i = 0; i < AMDaemon.EMoney.AvailableBrandCount; ++i)
            {
                if (AMDaemon.EMoney.AvailableBrands[i].Id == daemonBrand)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Buys the credits of Config with its brand, as coins for player 0.
        /// </summary>
        public void pay()
        {
            start(Request.Pay);
        }

        public void requestBalance()
        {
            start(Request.Balance);
        }

        public void requestCancel()
        {
            if (IsInOperating)
            {
                isCanceling_ = true;
            }
        }

        public void requestCheckDisplay()
        {
            isCheckDisplay_ = true;
        }

        public void requestCancelCheckDisplay()
        {
            isCheckDisplay_ = false;
        }

        public void reset()
        {
            request_ = Request.None;
            status_ = Status.Idle;
            isCanceling_ = false;
            isCheckDisplay_ = false;
        }

        void start(Request request)
        {
            if (IsInOperating)
            {
                return;
            }
            request_ = request;
            isCanceling_ = false;
            status_ = Status.Operating;
        }

        public void execute()
        {
            if (Status.Idle == status_)
            {
                return;
            }
            if (!isCanceling_ && Request.Pay == request_)
            {
                int index = findBrand(toDaemonBrandId(config_.brand_));
                if (0 <= index)
                {
                    int credits = Credits[Math.Min(Math.Max(config_.credits_, 0), Credits.Length - 1)];
                    int coins = credits * AMDaemon.Credit.Config.CoinToCredit;
                    AMDaemon.EMoney.Operation.PayToCoin(index, coins);
                }
            }
            // A balance shows on the terminal's own display.
            request_ = Request.None;
            isCanceling_ = false;
            status_ = Status.Idle;
        }
    }
}
