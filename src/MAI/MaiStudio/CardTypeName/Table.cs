/*
 * Nests Table inside CardTypeName, so code names it CardTypeName.Table; None is 0 and FreedomPass
 * is 6.
 */
namespace CardMaker.MAI.MaiStudio
{
    public static class CardTypeName {
    public enum Table
    {
        None,

        OutOfEffect,

        BronzePass,

        SilverPass,

        GoldPass,

        PlatinumPass,

        FreedomPass
    }
}
}
