/*
 * Names the message texts by position, EndGame at 0 through SellingCardEmpty at 35, so inserting a
 * member shifts every value after it.
 */
namespace CardMaker.MAI.DB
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

        ErrorNetMAIServer,

        ErrorNetServer,

        ErrorNetServerShort,

        ErrorNetServerWaitPrint,

        ErrorPrintTestMode,

        ErrorPrintTestMenu0,

        ErrorPrintTestMenu1,

        ErrorVersionUserNew,

        ErrorVersionUserOld,

        NoPrintAsk,

        NoPrintInfo,

        RecoveryPrintInfo,

        PrintWait,

        InfoCardThisVersion,

        SameCardEffectRest,

        InfoRecoveryPrint,

        InfoNoPrintableChara,

        SellingCardEmpty,

        /// <summary>
        /// End, at 36, counts the texts; Begin aliases EndGame, so a loop from Begin while below
        /// End visits each one, and Invalid at -1 lies outside that range.
        /// </summary>
        End,

        Begin = EndGame,

        Invalid = -1
    }
}
