/*
 * Numbers BAS to MAS as 0 to 3; Max, at 4, counts them.
 */
using System;

namespace CardMaker.CHU.ChuniStudio
{
    [Serializable]
    public enum CardDifType
    {
        BAS = 0x0,

        ADV = 0x1,

        EXP = 0x2,

        MAS = 0x3,

        Max
    }
}
