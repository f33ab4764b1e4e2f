/*
 * Names timers by position, Aime at 0 through RecoveryPrintFinish at 18; End at 19 counts them,
 * Begin aliases Aime, and Invalid at -1 lies outside that range.
 */
namespace CardMaker.CHU.DB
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

        GachaSelectPrint01,

        GachaSelectPrint05,

        GachaSelectPrint11,

        GachaSelectPrintTimeout,

        GachaCardGetTimeout,

        ErrorShort,

        RecoveryPrintInfo,

        RecoveryPrintAsk,

        RecoveryPrintFinish,

        End,

        Begin = Aime,

        Invalid = -1
    }
}
