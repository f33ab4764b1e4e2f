namespace CardMaker.Common.TestMode
{
    /// <summary>
    /// 決算時間: shows the minutes left until the closing time kept in the backup; the reset page
    /// under it calls initData after clearing that time.
    /// </summary>
    public class TestModePageClosingTime : TestModePage
    {
        protected override void onCreate()
        {
            base.onCreate();

            initData();
        }

        public void initData()
        {
            var backup = ContextBase<CommonContext>.Instance.AMManager.Backup;
            _itemList[0].setValueString(string.Format("{0}分", backup.ClosingTime.getRemainingMinutes()));
        }
    }
}
