using UnityEngine;

using CardMaker.Common;

namespace CardMaker.UI
{
    /// <summary>
    /// Shows a mark where the screen is touched; the marks follow the touches of the input it is
    /// given.
    /// </summary>
    public class TouchEffect : MonoBehaviour
    {
        private IInput input_;

        public void setInput(IInput input)
        {
            input_ = input;
        }

        public IInput Input
        {
            get { return input_; }
        }
    }
}
