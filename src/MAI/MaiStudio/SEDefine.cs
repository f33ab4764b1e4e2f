namespace CardMaker.MAI.MaiStudio
{
    /// <summary>
    /// MAI sound effects by purpose, as cue numbers of SoundID.MAI (cast to int for playSE).
    /// </summary>
    public enum SEDefine
    {
        SE_Buy_Buzzer = SoundID.MAI.SE_SYSTEM_ENTER,

        SE_Allow_Alert03 = SoundID.MAI.SE_SYSTEM_DIALOG_DISPLAY,

        SE_Allow_Alert04 = SoundID.MAI.SE_SYSTEM_DIALOG_CLEAR,

        SE_Coin_Insert = SoundID.MAI.VO_000235
    }
}
