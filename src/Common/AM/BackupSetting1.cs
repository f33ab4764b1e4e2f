namespace CardMaker.Common.AM
{
    /// <summary>
    /// Game settings kept in the backup: the advertise sound level is stepped through SoundLevel
    /// in the test mode's game settings.
    /// </summary>
    public class BackupSetting1
    {
        public enum SoundLevel
        {
            Level100,
            Level75,
            Level50,
            Level25,
            Off,
        }
    }
}
