/*
 * Keeps its own RectTransform sized to enclose the RectTransforms in contents_, plus margins.
 * OnEnable caches that RectTransform and applies a first measurement. Update re-measures every
 * frame, also in edit mode, and resizes only when the size differs from size_. set replaces the
 * first entry and re-runs OnEnable. getSize doubles each entry's farthest reach from a center, so
 * the box is symmetric around it.
 */
using UnityEngine;
 
namespace CardMaker.Common
{
    /// <summary>
    /// RectTransformのコンポーネントを持つコンポーネント
    /// RectTransformで自分の子として有効としているものを囲んでくれる
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [ExecuteInEditMode]
    public class MU3UIContains : MonoBehaviour
    {
        #region inspector
        [SerializeField]
        private RectTransform[] contents_;

        /// <summary>
        /// Applied on both sides, so the width grows by twice this value.
        /// </summary>
        [SerializeField]
        [Tooltip("横方向余白サイズ")]
        private float marginHorizontal_;

        [SerializeField]
        [Tooltip("縦方向余白サイズ")]
        private float marginVertical_;
        #endregion


        #region private
        /// <summary>
        /// Cached in OnEnable; Update and getSize rely on that having run first.
        /// </summary>
        private RectTransform rectTrans_;

        /// <summary>
        /// Content size before margins, last applied; Update compares against it to skip unchanged
        /// frames.
        /// </summary>
        private Vector2 size_;
        #endregion


        /// <summary>
        /// 中身をセットする
        /// 単一で使用する想定なので毎回サイズ計算実行
        /// </summary>
        public void set(RectTransform rectTrans)
        {
            // With no slots the call is ignored and nothing is resized.
            if (null == contents_ || 0 >= contents_.Length)
            {
                return;
            }

            contents_[0] = rectTrans;

            OnEnable();
        }


        /// <summary>
        /// Enable時実行
        /// 初回サイズ確認とサイズ設定
        /// </summary>
        private void OnEnable()
        {
            if (null == rectTrans_)
            {
                rectTrans_ = GetComponent<RectTransform>();
            }

            // サイズ測定とセット
            if (null != contents_ && 0 < contents_.Length)
            {
                size_ = getSize();
                rectTrans_.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size_.x + marginHorizontal_*2f);
                rectTrans_.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size_.y + marginVertical_*2f);
            }
        }


        /// <summary>
        /// 中身セット時などはUpdateで変わっているか確認
        /// </summary>
        private void Update()
        {
            if (null == contents_ || 0 >= contents_.Length)
            {
                return;
            }

            var size = getSize();
            if (size != size_)
            {
                size_ = size;
                rectTrans_.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size_.x + marginHorizontal_*2f);
                rectTrans_.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size_.y + marginVertical_*2f);
            }
        }


        private static Vector2 abs(Vector2 v)
        {
            return new Vector2(Mathf.Abs(v.x), Mathf.Abs(v.y));
        }

        /// <summary>
        /// 中身のサイズ取得(子として有効なもを探しているので毎回)
        /// </summary>
        private Vector2 getSize()
        {
            var current = rectTrans_.localPosition;
            var offsetMin = contents_[0].offsetMin;
            var offsetMax = contents_[0].offsetMax;
            // 子ならcurrentを考慮に入れない
            var center = contents_[0].IsChildOf(rectTrans_) ? Vector2.zero : (Vector2)current;
            var sizeLow = abs(offsetMin-center);
            var sizeHigh = abs(offsetMax-center);
            var size = Vector2.Max(sizeLow, sizeHigh);
            
            // Each further entry can only widen the per-axis maximum.
            for (int i=1; i<contents_.Length; i++)
            {
                offsetMin = contents_[i].offsetMin;
                offsetMax = contents_[i].offsetMax;
                center = contents_[i].IsChildOf(rectTrans_) ? Vector2.zero : (Vector2)current;
                sizeLow = abs(offsetMin-center);
                sizeHigh = abs(offsetMax-center);
                size = Vector2.Max(Vector2.Max(sizeLow, sizeHigh), size);
            }
            // Example: a child with offsetMin (-30,-10) and offsetMax (50,20) gives extents
            // (30,10) and (50,20). The maximum is (50,20), doubled to (100,40). Margins of 5 then
            // make the rect 110 by 50.
            return size*2f;
        }
    }
}
