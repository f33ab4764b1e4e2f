/*
 * Numbers NamePlate1 as 0 and NamePlate2 as 1, with Max at 2.
 */
using System;

namespace CardMaker.MU3.DataStudio
{
    [Serializable]
    public enum NamePlateNumber
    {
        NamePlate1,

        NamePlate2,

        Max
    }
}
