using UnityEngine;
using UnityEngine.EventSystems;

using CardMaker.Common;

namespace CardMaker.UI
{
    /// <summary>
    /// The event system's touch module: it reads touches through the calibrated input it is
    /// given instead of the engine's own.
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
