/*
 * Holds two shader name strings under the MU3/UI/ prefix.
 */
namespace CardMaker.Common
{
    public static class MU3UIShaderName
    {
        public const string Default = "MU3/UI/Default";

        public const string AlphaMask = "MU3/UI/AlphaMask";
    }
}
