/*
 * Runs the network check in three phases: the AMDaemon network test, then the title servers one at
 * a time, then Done, which switches to the test-exit operation. _mode steps between the states
 * whose Init and Proc methods follow. onUpdateItem fills rows from the daemon's available test
 * items first and the title servers after them. Title-server rows read _currentServer as a
 * progress marker: it is -1 before that phase, the index under test during it, and the array
 * length once done. _timer drives the blinking CHECK text.
 */
using System.Diagnostics;

namespace CardMaker.Common.TestMode
{
    public class TestModePageNetwork : TestModePage
    {
        private enum State
        {
            TestAMDaemon,
            TestTitleServers,
            Done,
        }

        /// <summary>
        /// This order sets both the test sequence and the row order after the daemon rows.
        /// </summary>
        private readonly CommonStatic.Server[] _titleServers =
        {
            CommonStatic.Server.CardMaker,
            CommonStatic.Server.Ongeki,
            CommonStatic.Server.Chunithm,
            CommonStatic.Server.Maimai,
        };

        private Mode<TestModePageNetwork, State> _mode;
        private Stopwatch _timer = new Stopwatch();
        private int _currentServer;

        protected override void onCreate()
        {
            base.onCreate();

            _mode = new Mode<TestModePageNetwork, State>(this);
            // -1 makes every title-server row look not yet reached, so they stay blank.
            _currentServer = -1;
        }

        protected override void onUpdate()
        {
            base.onUpdate();

            _mode.update();
        }

        protected override void onUpdateItem(Item item, int index)
        {
            base.onUpdateItem(item, index);

            AMDaemon.NetworkTestInfo testInfo = AMDaemon.Network.TestInfo;

            // Rows past AvailableItemCount plus the server count are left unchanged.
            if( index < testInfo.AvailableItemCount )
            {
                string d = string.Empty;
                AMDaemon.NetworkTestItem t = testInfo.AvailableItems[ index ];
                if( ! testInfo.IsBusy( t ) && ! testInfo.IsDone( t ) )
                {
                    d = string.Empty;
                }
                else if( testInfo.IsBusy( t ) )
                {
                    // An item still running blinks CHECK using the timer started in
                    // TestAMDaemon_Init.
                    d = Utility.isBlinkDisp(_timer) ? "CHECK" : string.Empty;
                }
                else if( ! testInfo.IsBusy( t ) && testInfo.IsDone( t ) )
                {
                    switch( testInfo.GetResult( t ) )
                    {
                    case AMDaemon.TestResult.OK:
                        // A successful Ping shows the hop count rather than GOOD.
                        d = ( t == AMDaemon.NetworkTestItem.Ping ) ? testInfo.Hops.ToString() : "GOOD";
                        break;
                    case AMDaemon.TestResult.Ignored:
                        d = "N/A";
                        break;
                    case AMDaemon.TestResult.NG:
                        d = "BAD";
                        break;
                    }
                }

                item.labelText.text = AMDaemon.NetworkTestItemExtension.ToText( t );
                item.valueText.text = d;
            }
            else if( index < testInfo.AvailableItemCount + _titleServers.Length )
            {
                // Example: with 5 daemon items, index 6 gives testTitleServer 1, the Ongeki row.
                int testTitleServer = index - testInfo.AvailableItemCount;
                int t = _currentServer;
                CommonStatic.Server server = _titleServers[ testTitleServer ];
                string l = string.Empty;
                string d = string.Empty;
                switch( server )
                {
                case CommonStatic.Server.CardMaker:
                    l = "カードメイカーサーバー";
                    break;

                case CommonStatic.Server.Ongeki:
                    l = "オンゲキサーバー";
                    break;

                case CommonStatic.Server.Chunithm:
                    l = "チュウニズムサーバー";
                    break;

                case CommonStatic.Server.Maimai:
                    l = "マイマイサーバー";
                    break;
                }

                // Rows after the current server are blank, the current one blinks, and earlier
                // ones show a result. With _currentServer 2, rows 0-1 show results, row 2 blinks
                // and row 3 is blank.
                if( t < testTitleServer )
                {
                    d = string.Empty;
                }
                else if( t == testTitleServer )
                {
                    d = Utility.isBlinkDisp(_timer) ? "CHECK" : string.Empty;
                }
                else if( !AMDaemon.Allnet.Auth.IsGood )
                {
                    d = "N/A";
                }
                else if( ContextBase<CommonContext>.Instance.OperationManager.isAlive( server ) )
                {
                    d = "GOOD";
                }
                else
                {
                    d = "BAD";
                }

                item.labelText.text = l;
                item.valueText.text = d;
            }
        }

        #region Test AMDaemon

        private void TestAMDaemon_Init()
        {
            AMDaemon.Network.StartTest();

            // Restarting the timer resets the blink phase for this test run.
            _timer.Reset();
            _timer.Start();
        }

        private void TestAMDaemon_Proc()
        {
            AMDaemon.NetworkTestInfo testInfo = AMDaemon.Network.TestInfo;

            // Title servers are only tested when auth is good; otherwise the page goes straight to
            // Done.
            if( testInfo.IsCompleted )
            {
                if( AMDaemon.Allnet.Auth.IsGood )
                {
                    _mode.set(State.TestTitleServers);
                }
                else
                {
                    _mode.set(State.Done);
                }
            }
        }

        #endregion

        #region Test TitleServers

        private void TestTitleServers_Init()
        {
            _currentServer = 0;

            ContextBase<CommonContext>.Instance.OperationManager.startTest(_titleServers[_currentServer]);
        }

        private void TestTitleServers_Proc()
        {
            // Each server is tested in turn, and the next one starts in the same frame the
            // previous stops being busy.
            if (!ContextBase<CommonContext>.Instance.OperationManager.isBusy(
                                                                _titleServers[_currentServer]))
            {
                ++_currentServer;

                if (_currentServer < _titleServers.Length)
                {
                    ContextBase<CommonContext>.Instance.OperationManager.startTest(
                                                                 _titleServers[_currentServer]);
                }
                else
                {
                    _mode.set(State.Done);
                }
            }
        }

        #endregion

        #region Done

        private void Done_Init()
        {
            // Setting the length puts every server row into the result branch of onUpdateItem,
            // even when the title-server phase was skipped.
            _currentServer = _titleServers.Length;

            changeOpType(OpType.TestExit);
        }

        #endregion
    }
}
