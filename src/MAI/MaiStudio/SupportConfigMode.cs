/*
 * Chooses Target, 0, or PC, 1, as the config mode.
 */
using System;

namespace CardMaker.MAI.MaiStudio
{
    [Serializable]
    public enum SupportConfigMode
    {
        Target,
        PC
    }
}
