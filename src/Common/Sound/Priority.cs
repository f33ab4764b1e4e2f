/*
 * Numbers the sound kinds by position, from Music at 0 through SE at 4.
 */
namespace CardMaker.Common.Sound
{
    public enum Priority
    {
        Music,

        BGM,

        Voice,

        LoopSE,

        SE
    }
}
