using UnityEngine;
using UnityEngine.EventSystems;

using CardMaker.Common;

namespace CardMaker.UI
{
    /// <summary>
    /// Feeds the event system from the calibrated touch input instead of the engine's own.
    /// </summary>
    public class TouchInputModule : StandaloneInputModule
    {
        public IInput Input
        {
            get { return inputOverride as IInput; }
            set { inputOverride = value; }
        }
    }
}
