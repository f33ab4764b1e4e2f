/*
 * Starts at 1, so HEADPHONEVOLUME is 2, MAX is 3, and 0 has no name.
 */
namespace CardMaker.Common.Sound
{
    public enum AisacID
    {
        AISACCONTROL_HOLDFILTER = 1,

        AISACCONTROL_OPTIONS_HEADPHONEVOLUME,

        MAX
    }
}
