/*
 * Numbers the card kinds Pass at 0, ReleaseMusic at 1 and ReleaseChara at 2.
 */
using System;

namespace CardMaker.MAI.MaiStudio
{
    [Serializable]
    public enum CardKind
    {
        Pass,

        ReleaseMusic,

        ReleaseChara
    }
}
