/*
 * Game settings page with a single item for the advertise sound level. Selecting the item steps a
 * counter held on the page through 0 to 4 and back to 0. Redrawing the item casts the counter to
 * AM.BackupSetting1.SoundLevel and shows it as a percentage or OFF. The counter is the only state
 * the two handlers share, and it starts at 0 each time the page object is constructed.
 */
namespace CardMaker.Common.TestMode
{
    /// <summary>
    /// ゲーム設定
    /// </summary>
    public class TestModePageGameSetting : TestModePage
    {
        enum ItemEnum
        {
            AdvertiseSound,
        }

        /// <summary>
        /// Holds 0 to 4, kept in that range by the wrap in onSelectItem; it is read in onUpdateItem
        /// as an AM.BackupSetting1.SoundLevel value.
        /// </summary>
        private int advertiseSoundLevel_;

        public TestModePageGameSetting()
        {
        }

        protected override void onCreate()
        {
            var backup = ContextBase<CommonContext>.Instance.AMManager.Backup;
        }

        protected override void onUpdateItem(Item item, int index)
        {
            base.onUpdateItem(item, index);

            switch(index)
            {
                case (int)ItemEnum.AdvertiseSound:
                    {
                        // Any counter value that does not equal one of the four named levels falls
                        // through to the default case and is shown as OFF.
                        switch ((AM.BackupSetting1.SoundLevel)this.advertiseSoundLevel_)
                        {
                            case AM.BackupSetting1.SoundLevel.Level100: item.setValueString("100%"); break;
                            case AM.BackupSetting1.SoundLevel.Level75: item.setValueString("75%"); break;
                            case AM.BackupSetting1.SoundLevel.Level50: item.setValueString("50%"); break;
                            case AM.BackupSetting1.SoundLevel.Level25: item.setValueString("25%"); break;
                            default: item.setValueString("OFF"); break;
                        }
                    }
                    break;
            }
        }

        protected override void onSelectItem(Item item, int index)
        {
            var backup = ContextBase<CommonContext>.Instance.AMManager.Backup;

            switch (index)
            {
                case (int)ItemEnum.AdvertiseSound:
                    {
                        ++this.advertiseSoundLevel_;
                        // Wraps after the fifth step: at 4, the increment gives 5, which is
                        // greater than 4, so the counter resets to 0.
                        if (4 < this.advertiseSoundLevel_)
                        {
                            this.advertiseSoundLevel_ = 0;
                        }
                    }
                    break;
            }
        }
    }
}
