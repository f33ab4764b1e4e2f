/*
 * Connects the program to the AMDaemon runtime and owns the wrappers for JVS, backup, credit, coin
 * blocker, accounting and delivery. initialize must be called first, because it creates the state
 * machine that execute uses. Each call to execute pumps AMDaemon.Core and then updates the mode.
 * In WaitAMDaemonReady_Proc the code polls until the daemon is ready, builds every wrapper once,
 * sets the network options, sets IsReady and switches to Run. Run_Proc then ticks each wrapper in
 * a fixed order. The wrapper properties stay null until IsReady is true, and terminate shuts down
 * only the wrappers that were created.
 */
using System;
using System.Runtime;
using AMDaemon;

namespace CardMaker.Common.AM
{
    public class AMManager
    {
        Mode<AMManager, State> _mode;

        Version romVersion_;
        JVS jvs_;
        Backup backup_;
        Credit credit_;
        CoinBlocker coinBlocker_;
        Accounting accounting_;
        Delivery delivery_;

        public bool IsReady { get; private set; }

        public Version RomVersion { get { return romVersion_; } }
        public JVS JVS { get { return jvs_;} }
        public Backup Backup {get { return backup_;} }
        public Credit Credit { get { return credit_; } }
        public CoinBlocker CoinBlocker { get { return coinBlocker_; } }
        public Accounting Accounting { get { return accounting_; } }
        public Delivery Delivery { get { return delivery_; } }

        public AMManager()
        {
        }

        public void initialize()
        {
            // _mode is only created here and not in the constructor, so calling execute before
            // initialize would throw a NullReferenceException on _mode.
            _mode = new Mode<AMManager, State>(this);
        }

        public void execute()
        {
            // The daemon is pumped before the mode update, so the readiness check and the wrapper
            // ticks run after this frame's daemon processing.
            AMDaemon.Core.Execute();   
            _mode.update();
        }

        public void terminate()
        {
            // Every wrapper is null-checked because terminate can run before the daemon became
            // ready, when none of them exist yet.
            if (jvs_ != null) {
                jvs_.terminate();
            }
            if (backup_ != null) { 
                backup_.terminate();
            }
            if (credit_ != null) {
                credit_.terminate();
            }
            if (coinBlocker_ != null) {
                coinBlocker_.terminate();
            }
            if (accounting_ != null) {
                accounting_.terminate();
            }
            if (delivery_ != null) {
                delivery_.terminate();
            }
        }

//----------------------------------------------------------------------------------------------------
        enum State
        { 
            WaitAMDaemonReady = 0,
            Run,
        }

        /// <summary>
        /// Leaves the state unchanged until Core.IsReady is true, so everything below runs exactly
        /// once, on the first ready frame.
        /// </summary>
        void WaitAMDaemonReady_Proc()
        {
            if (false == AMDaemon.Core.IsReady) {
                return;
            }

            // Ends sequence play on index 0 and any active test sequence before the wrappers are
            // created.
            if (AMDaemon.Sequence.IsPlaying(0)) {
                AMDaemon.Sequence.EndPlay(0);
            }
            if (AMDaemon.Sequence.IsTest) {
                AMDaemon.Sequence.EndTest();
            }

            AMDaemon.Version v = AMDaemon.AppImage.CurrentVersion;
            romVersion_ = new Version(v.Major, v.Minor, v.Patch);

            jvs_ = new JVS();
            backup_ = new Backup();
            // Credit receives backup_.Bookkeep, so backup_ has to be constructed before this line.
            credit_ = new Credit(backup_.Bookkeep);
            coinBlocker_ = new CoinBlocker();
            accounting_ = new Accounting();
            delivery_ = new Delivery();

            // Network requests time out after 5000 ms, the client id comes from the keychip's
            // short value, and TLS follows the common settings.
            AMDaemon.NetConfig.TimeOutInMSec = 5000;
            AMDaemon.NetConfig.ClientId = AMDaemon.System.KeychipId.ShortValue;
            AMDaemon.NetConfig.UseTLS = CommonStatic.Settings.UseTLS;

            // IsReady turns true only after every wrapper property is assigned, so a caller that
            // sees it can use them.
            IsReady = true;
            _mode.set(State.Run);
        }

        void Run_Proc()
        {
            jvs_.execute();
            backup_.execute();
            credit_.execute();
            coinBlocker_.execute();
            accounting_.execute();
            delivery_.execute();
        }
    }
}
