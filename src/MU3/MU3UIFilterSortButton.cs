/*
 * Picks the sprite pattern for a button that serves as either the filter or the sort button of a
 * list menu. The ForceEnable setter and the Type setter both write image_.patternNumber, so
 * whichever runs last decides the sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.MU3
{
    //--------------------------------------------------------------------------------------------------------------------//
    public class MU3UIFilterSortButton : CardMaker.Common.MU3UIButton
    {
        //--------------------------------------------------------------------------------------------------------------------//
        public enum ButtonType { Filter, Sort }

        //--------------------------------------------------------------------------------------------------------------------//
        public override bool ForceEnable
        {
            get => base.ForceEnable;
            set
            {
                base.ForceEnable = value;
                switch( Type )
                {
                    // Filter buttons use pattern 0 when enabled and 1 when disabled; Sort buttons
                    // use 2 and 3.
                    case ButtonType.Filter: image_.patternNumber = value ? 0 : 1; break;
                    case ButtonType.Sort:   image_.patternNumber = value ? 2 : 3; break;
                }
            }
        }

        public ButtonType Type
        {
            get => type_;
            set
            {
                type_ = value;
                switch( Type )
                {
                    // This uses the base Enable state, not the value passed to ForceEnable, so the
                    // sprite matches whatever Enable reports when Type is assigned.
                    case ButtonType.Filter: image_.patternNumber = Enable ? 0 : 1; break;
                    case ButtonType.Sort: image_.patternNumber   = Enable ? 2 : 3; break;
                }
            }
        }

        //--------------------------------------------------------------------------------------------------------------------//
        [SerializeField] CardMaker.Common.MU3UIImageChanger image_;
        /// <summary>
        /// Until Type is assigned this holds Filter, the first enum value, so a ForceEnable before
        /// then picks the filter patterns.
        /// </summary>
        ButtonType type_;
    }
}
