/*
 * Names timers by position, Aime at 0 through InfoNoPrintableChara at 22; End at 23 counts them,
 * Begin aliases Aime, and Invalid at -1 lies outside that range.
 */
namespace CardMaker.MAI.DB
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

        PrintReserved,

        RecoveryPrintReserved,

        InfoRecoveryPrint,

        InfoNoPrintableChara,

        End,

        Begin = Aime,

        Invalid = -1
    }
}
