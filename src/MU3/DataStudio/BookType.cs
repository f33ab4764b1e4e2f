/*
 * Holds the single book type FixSSR at 0, with Max at 1.
 */
using System;

namespace CardMaker.MU3.DataStudio
{
    [Serializable]
    public enum BookType
    {
        FixSSR,

        Max
    }
}
