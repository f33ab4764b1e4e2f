/*
 * Numbers Original, Event and Promotion as 0 to 2, with Max at 3.
 */
using System;

namespace CardMaker.MU3.DataStudio
{
    [Serializable]
    public enum CardType
    {
        Original,

        Event,

        Promotion,

        Max
    }
}
