/*
 * Numbers the gacha types from Normal at 0 through FreeSR at 4, with Max at 5.
 */
using System;

namespace CardMaker.MU3.DataStudio
{
    [Serializable]
    public enum GachaType
    {
        Normal,

        Pickup,

        RecoverFiveShotFlag,

        Free,

        FreeSR,

        Max
    }
}
