/*
 * Numbers eight card labels from Anime at 0 to Dragon at 7; Max, at 8, counts them, so a new label
 * belongs before Max.
 */
using System;

namespace CardMaker.CHU.ChuniStudio
{
    [Serializable]
    public enum CardLabelType
    {
        Anime = 0x0,

        Niconico = 0x1,

        Club = 0x2,

        Game = 0x3,

        Band = 0x4,

        Future = 0x5,

        Irodori = 0x6,

        Dragon = 0x7,

        Max
    }
}
