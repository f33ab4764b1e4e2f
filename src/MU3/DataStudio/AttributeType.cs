/*
 * Numbers Fire, Aqua and Leaf as 0 to 2, with Max at 3.
 */
using System;

namespace CardMaker.MU3.DataStudio
{
    [Serializable]
    public enum AttributeType
    {
        Fire,

        Aqua,

        Leaf,

        Max
    }
}
