/*
 * Numbers the blend modes from Normal at 0 through Add, Subtract and Multiply to Burn at 4.
 */
namespace CardMaker.Common
{
    public enum BlendControl
    {
        Normal,

        Add,

        Subtract,

        Multiply,

        Burn
    }
}
