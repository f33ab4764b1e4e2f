/*
 * Single-row page that toggles the coin blocker while in test mode, mirroring the flag onto
 * AMManager's CoinBlocker. Opening and closing both force blocking on, so coins stay blocked
 * whenever the page is entered or left.
 */
namespace CardMaker.Common.TestMode
{
    public class TestModePageOutputTest : TestModePage
    {
        private enum MenuItem
        {
            CoinBlocker,
        }

        /// <summary>
        /// Local copy for display, written only through setCoinBlockerEnable so it matches the
        /// hardware flag.
        /// </summary>
        private bool _isCoinBlockerEnable;

        protected override void onCreate()
        {
            setCoinBlockerEnable( true );
        }

        protected override void onDestroy()
        {
            setCoinBlockerEnable( true );
        }

        protected override void onUpdateItem(Item item, int index)
        {
            switch( ( MenuItem )index )
            {
            case MenuItem.CoinBlocker:
                // ON means coins cannot be inserted; OFF means they can.
                item.setValueOnOff( _isCoinBlockerEnable , "ON（コイン投入不可）" , "OFF（コイン投入可）" );
                break;
            }
        }

        protected override void onSelectItem(Item item, int index)
        {
            switch( (MenuItem) index )
            {
            case MenuItem.CoinBlocker:
                toggleCoinBlocker();
                break;
            }
        }

        private void toggleCoinBlocker()
        {
            bool flag = ! _isCoinBlockerEnable;
            setCoinBlockerEnable( flag );
        }

        private void setCoinBlockerEnable( bool flag )
        {
            _isCoinBlockerEnable = flag;
            ContextBase<CommonContext>.Instance.AMManager.CoinBlocker.IsBlockedInTestMode = flag;
        }
    }
}
