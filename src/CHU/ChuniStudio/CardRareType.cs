/*
 * Numbers card rarities with None at 0, N to SSR as 1 to 4, and Max at 5.
 */
using System;

namespace CardMaker.CHU.ChuniStudio
{
    [Serializable]
    public enum CardRareType
    {
        None = 0x0,

        N = 0x1,

        R = 0x2,

        SR = 0x3,

        SSR = 0x4,

        Max
    }
}
