/*
 * Names the message texts by position, EndGame at 0 through ErrorBan at 35; the first 27, up to
 * ErrorVersion1, carry the same names and values as CardMaker.Common.DB.TextID.
 */
namespace CardMaker.MU3.DB
{
    public enum TextID
    {
        EndGame,

        EndGameTime,

        ErrorAimeRead,

        ErrorAimeDBAccess,

        ErrorAime,

        ErrorPlayerData,

        ErrorLogin,

        Print,

        PrintTime,

        PrintNoHolo,

        PrintNoHoloTime,

        ErrorNetPrint,

        ComfirmHomePrint,

        ErrorPrintSelectCommand,

        ErrorPrintSelectMenu0,

        ErrorPrintSelectMenu1,

        ErrorPrintRestoreMenu,

        ErrorPrintRestoreWait,

        ErrorNetMU3Server,

        ErrorNetServer,

        ErrorNetServerShort,

        ErrorNetServerWaitPrint,

        ErrorPrintTestMode,

        ErrorPrintTestMenu0,

        ErrorPrintTestMenu1,

        ErrorVersion0,

        ErrorVersion1,

        FreePrint,

        TotalLimitBreak,

        AskNoPrints,

        NoPrints,

        AskPrints,

        Prints,

        SelectGachaPrint,

        ConvertSelectPoint,

        ErrorBan,

        /// <summary>
        /// End, at 36, counts the texts; Begin aliases EndGame, and Invalid at -1 lies outside
        /// Begin to End.
        /// </summary>
        End,

        Begin = EndGame,

        Invalid = -1
    }
}
