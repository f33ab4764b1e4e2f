using UnityEngine;

using CardMaker.Common;

namespace CardMaker.UI
{
    /// <summary>
    /// The event system's touch module: it reads touches through the calibrated input it is
    /// given instead of the engine's own.
    /// </summary>
    public class TouchInputModule : MonoBehaviour
    {
        public IInput Input { get; set; }
    }
}
