/*
 * Names timers by position, Aime at 0 through Supply at 18; End at 19 counts them, Begin aliases
 * Aime, and Invalid is -1.
 */
namespace CardMaker.MU3.DB
{
    public enum TimerID
    {
        Aime,

        Profile,

        Home,

        Print,

        Error,

        Confirm,

        GameEnd,

        Customize,

        CustomizeTimeout,

        Restore,

        GachaResult01,

        GachaResult05,

        GachaResult11,

        GachaResultTimeout,

        GachaActionEndTimeout,

        ErrorShort,

        Comic,

        Tips,

        Supply,

        End,

        Begin = Aime,

        Invalid = -1
    }
}
