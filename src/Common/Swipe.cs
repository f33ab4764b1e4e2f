/*
 * Detects a quick swipe by the first touch inside rectTrans_ and reports its dominant axis and
 * signed travel through onAction_. OnEnable caches the camera and clears the press state. Update
 * runs only while CommonContext exists: Began starts a press, other phases add held time, and
 * Ended or Canceled checks time and distance before firing the callback.
 */
using System;
using UnityEngine;

namespace CardMaker.Common
{
    /// <summary>
    /// スワイプの動きを検出するコンポーネント
    /// </summary>
    public class Swipe : MonoBehaviour
    {
        /// <summary>
        /// 軸の種類
        /// </summary>
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// 最大タップ時間
        /// </summary>
        [SerializeField]
        private float maxDuration_ = 0.5f;

        /// <summary>
        /// スワイプとして認識する最低移動量
        /// </summary>
        [SerializeField]
        private float minDistance_ = 40f;

        /// <summary>
        /// RectTransform
        /// </summary>
        [SerializeField]
        private RectTransform rectTrans_;

        /// <summary>
        /// 入力判定の上限時間
        /// </summary>
        public const float MaxTime = 2f;

        /// <summary>
        /// スワイプとして認識した際の処理
        /// </summary>
        /// <remarks>
        /// Axis: 軸
        /// float: 移動距離
        /// </remarks>
        public Action<Axis, float> onAction_;

        /// <summary>
        /// 押している
        /// </summary>
        private bool pressed_;

        /// <summary>
        /// 押し始めた時間
        /// </summary>
        private float beginTime_;

        /// <summary>
        /// 押し始めた位置座標
        /// </summary>
        private Vector2 beginPosition_;

        /// <summary>
        /// カメラ
        /// </summary>
        private Camera camera_;

        /// <summary>
        /// 有効になった
        /// </summary>
        private void OnEnable()
        {
            // The camera is fetched only here, so if CommonContext is absent on enable, camera_
            // stays null and the hit test below runs without a camera.
            if(null == camera_ && CommonContext.Exists) {
                camera_ = CommonContext.Instance.ContextUI.MainCamera;
            }

            // Clearing the press state keeps a touch begun before disabling from completing a
            // swipe after re-enabling.
            pressed_ = false;
            beginTime_ = 0f;
        }

        /// <summary>
        /// フレームが変わった
        /// </summary>
        private void Update()
        {
            if(false == CommonContext.Exists) {
                return;
            }

            var input = CommonContext.Instance.ContextUI.getInput();
            if(0 < input.getTouchCount()) {
                var touch = input.getTouch(0);
                // A touch outside the rectangle drops the press, so a swipe that strays out and
                // back never fires.
                if(false == RectTransformUtility.RectangleContainsScreenPoint(rectTrans_, touch.position, camera_))
                {
                    pressed_ = false;
                    return;
                }

                switch(touch.phase) {
                    default:
                        if(pressed_) {
                            // Time is added only in frames after Began, and only while a touch
                            // exists, so it is an approximate held duration.
                            beginTime_ += Time.deltaTime;
                        }
                        break;
                    case TouchPhase.Began:
                        pressed_ = true;
                        beginTime_ = 0f;
                        beginPosition_ = touch.position;
                        break;
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        // With maxDuration_ at 0.5, a touch held for 0.6 seconds ends without
                        // firing, whatever its distance.
                        if(pressed_ && beginTime_ <= maxDuration_) {
                            // XとYそれぞれの変化量を調べて、軸とその移動量を決定
                            var distance = touch.position - beginPosition_;
                            Axis axis;
                            float distaneVal;
                            // Ties go to Horizontal. For example, a travel of (30, -50) gives
                            // Vertical and -50, which passes the 40 minimum and fires with a
                            // negative value.
                            if(Mathf.Abs(distance.y) <= Mathf.Abs(distance.x)) {
                                axis = Axis.Horizontal;
                                distaneVal = distance.x;
                            }
                            else {
                                axis = Axis.Vertical;
                                distaneVal = distance.y;
                            }
                            if(minDistance_ <= Mathf.Abs(distaneVal)) {
                                if(null != onAction_) {
                                    onAction_(axis,  distaneVal);
                                }
                            }
                        }
                        // The press resets on every end or cancel, whether or not the callback
                        // fired.
                        pressed_ = false;
                        beginTime_ = 0f;
                        break;
                }
            }
        }
    }
}
