/*
 * Numbers the blood types O, A, B and AB as 0 to 3, with Max at 4.
 */
using System;

namespace CardMaker.MU3.DataStudio
{
    [Serializable]
    public enum BloodType
    {
        O,

        A,

        B,

        AB,

        Max
    }
}
