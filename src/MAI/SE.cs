namespace CardMaker.MAI
{
    /// <summary>
    /// Cue numbers of the pass and character selection sounds (SoundID.MAI), passed to
    /// MAIContext.playSE as they are.
    /// </summary>
    public static class SE
    {
        public const int Select = SoundID.MAI.SE_SYSTEM_ENTER;
        public const int Swipe = SoundID.MAI.SE_SYSTEM_MOVE;
    }
}
