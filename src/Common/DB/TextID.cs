/*
 * Names the message texts by position, EndGame at 0 through ErrorVersion1 at 26, with
 * ErrorNetMU3Server at position 18.
 */
namespace CardMaker.Common.DB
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

        /// <summary>
        /// End, at 27, counts the texts; Begin aliases EndGame, so a loop from Begin while below
        /// End visits each one, and Invalid at -1 lies outside that range.
        /// </summary>
        End,

        Begin = EndGame,

        Invalid = -1
    }
}
