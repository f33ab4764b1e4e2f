namespace CardMaker.Common.AM
{
    /// <summary>
    /// Whether the coin slots take coins: not while test mode asks them shut, nor while the
    /// operation refuses coins (closing or maintenance).
    /// </summary>
    public class CoinBlocker
    {
        public CoinBlocker()
        {
        }

        public bool IsBlockedInTestMode { get; set; }

        public bool IsBlocked { get; private set; }

        public void execute()
        {
            CommonContext context = ContextBase<CommonContext>.Instance;
            bool acceptable = (null == context || null == context.OperationManager || context.OperationManager.isCoinAcceptable());
            IsBlocked = IsBlockedInTestMode || !acceptable;
            AMDaemon.Credit.IsCoinBlocked = IsBlocked;
        }

        public void terminate()
        {
        }
    }
}
