/*
 * Keeps a RectTransform square: after animation applies properties, adjust picks one side length
 * and sets both width and height to it. prevSize_ holds the last applied length, and localSize_ is
 * the serialized value that animation or the inspector can change.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CardMaker.Common
{
    /// <summary>
    /// 等倍拡大率
    /// </summary>
    [ExecuteInEditMode]
    public class MU3UIIsotropicScaler : UIBehaviour
    {
        public float localSize_;

        private RectTransform rectTransform_;
        private float prevSize_;

        /// <summary>
        /// サイズプロパティ
        /// </summary>
        public float LocalSize
        {
            // プロパティ
            get { return rectTransform_.rect.width; }
            // Both axes are set and the value is recorded in localSize_ and prevSize_, so the next
            // adjust sees no change.
            set {
                rectTransform_.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, value);
                rectTransform_.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, value);
                localSize_ = prevSize_ = value;
            }
        }

        /// <summary>
        /// 活性時
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            // rectTransform_ must be assigned before LocalSize is read, since the getter reads its
            // width.
            rectTransform_ = GetComponent<RectTransform>();
            localSize_ = prevSize_ = LocalSize;
        }

        /// <summary>
        /// 調整
        /// </summary>
        protected override void OnDidApplyAnimationProperties()
        {
            base.OnDidApplyAnimationProperties();
            adjust();
        }

        /// <summary>
        /// 以前のサイズから等しいかどうかを取得
        /// </summary>
        /// <param name="x0">x0サイズ</param>
        /// <param name="x1">x1サイズ</param>
        /// <returns></returns>
		private static bool equal(float x0, float x1)
        {
            // The 0.00001 tolerance absorbs float rounding between stored and measured sizes.
            return Mathf.Abs(x0 - x1) < 0.00001f;
        }

        /// <summary>
        /// 内部調整
        /// </summary>
        void adjust()
        {
            Rect rect = rectTransform_.rect;
            float w = rect.width;
            float h = rect.height;

            // A changed localSize_ wins over a changed width, which wins over a changed height.
            // For example, with prevSize_ and localSize_ both 100, an animated width of 120 sets
            // both sides to 120.
            if (!equal(prevSize_, localSize_))
            {
                LocalSize = localSize_;
            }
            else if (!equal(prevSize_, w))
            {
                LocalSize = w;
            }
            else if (!equal(prevSize_, h))
            {
                LocalSize = h;
            }
        }
    }
}
