
/*
 * A test-mode page that asks EMoney to start a display check when it is created and to cancel that
 * request when it is destroyed. It replaces its input with a KariTestModeInput after base Awake.
 */
namespace CardMaker.Common.TestMode
{
    public class TestModePageVFD : TestModePage
    {
        private void Awake()
        {
            base.Awake();
            input = new KariTestModeInput();
        }

        protected override void onCreate()
        {
            ContextBase<CommonContext>.Instance.EMoney.requestCheckDisplay();
        }

        protected override void onDestroy()
        {
            ContextBase<CommonContext>.Instance.EMoney.requestCancelCheckDisplay();
        }
    }
}
