/*
 * Chooses between no color control, 0, and Saturation, 1.
 */
namespace CardMaker.Common
{
    public enum ColorControl
    {
        None,

        Saturation
    }
}
