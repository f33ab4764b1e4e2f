/*
 * Reports a screen point as valid only when it lies outside this RectTransform, so UI raycasts
 * checked through this filter are rejected inside the rectangle.
 */
using UnityEngine;

namespace CardMaker.Common
{
    /// <summary>
    /// マウス/タッチ入力マスク
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class MU3UIInputMask : MonoBehaviour, ICanvasRaycastFilter
    {
		private RectTransform rectTrans_;
		void Start()
		{
			this.rectTrans_ = this.GetComponent<RectTransform> ();
		}
		public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
		{
			return !RectTransformUtility.RectangleContainsScreenPoint(this.rectTrans_ , sp) ;
		}
    }
}
