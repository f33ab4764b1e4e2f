/*
 * A test-mode page that calibrates the touch panel against five target points derived from the
 * screen size. Each time the first touch ends, its raw position is stored for the current target
 * and count_ advances. When all five are collected, Input.solve compares targets with touches, the
 * resulting axes go into the backup settings, and the page replaces itself with the next one. The
 * touch effect is turned off in Start and turned back on in onDestroy.
 */
using UnityEngine;

using CardMaker.Common.AM;

namespace CardMaker.Common.TestMode
{
    public class TestModePageTouchPanelAdjust : TestModePage
    {
        [SerializeField] GameObject cross_ = null;

        IInput input_ = null;
        Vector2 screenSize_;
        Canvas canvas_ = null;
        RectTransform canvasRectTrans_ = null;

        int count_ = 0;

        /// <summary>
        /// Targets as fractions of screen width and height. On a 1080x1920 screen, (0.125, 0.8)
        /// becomes (135, 1536) pixels.
        /// </summary>
        static readonly Vector2[] AdjustPointRatio = { 
            new Vector2(0.5f, 0.5f),  
            new Vector2(0.125f, 0.8f),
            new Vector2(0.85f, 0.875f),
            new Vector2(0.875f, 0.125f),
            new Vector2(0.11f, 0.11f)
        };
        /// <summary>
        /// Parallel arrays indexed by count_: the expected screen point and the raw touch recorded
        /// for it.
        /// </summary>
        Vector2[] adjustPoints_ = new Vector2[AdjustPointRatio.Length];
        Vector2[] touchedPoints_ = new Vector2[AdjustPointRatio.Length];

        void Start()
        {
            ContextUI contextUI = ContextBase<CommonContext>.Instance.ContextUI;
            input_ = contextUI.getInput();
            contextUI.TouchEffect = false;

            screenSize_ = new Vector2(Screen.width, Screen.height);
            canvas_ = Utility.findParentRecursive<Canvas>(transform);
            canvasRectTrans_ = canvas_.GetComponent<RectTransform>();
            for (int i = 0; i < AdjustPointRatio.Length; i++) {
                Vector2 p = ratioToLocalPos(AdjustPointRatio[i], screenSize_);
                adjustPoints_[i] = p;
            }
        }

        protected override void onUpdate()
        {
            if (0 < input_.getTouchCount()) { 
                if (TouchPhase.Ended == input_.getTouch(0).phase) {
                    // The raw position is stored before count_ is incremented. The fifth stored
                    // touch makes count_ equal the array length and triggers the solve.
                    touchedPoints_[count_] = input_.getTouch(0).rawPosition;
                    if (adjustPoints_.Length <= (++count_)) {
                        Input.solve(adjustPoints_, touchedPoints_);
                        BackupSettting bs = ContextBase<CommonContext>.Instance.AMManager.Backup.Setting;
                        bs.TouchPanelAxisX = Input.getXX();
                        bs.TouchPanelAxisY = Input.getXY();

                        makeSiblingAndDie(_nextPagePrefab);
                    } else { 
                        startTouch();
                    }
                }
            }
        }

        protected override void onDestroy()
        {
            ContextBase<CommonContext>.Instance.ContextUI.TouchEffect = true;
        }

        void startTouch()
        {
            Vector2 pos;
            // Converts the target's screen point into canvas-local coordinates with the canvas
            // world camera, then moves the cross marker there. After that the input's touch state
            // is reset.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTrans_, adjustPoints_[count_], canvas_.worldCamera, out pos);
            cross_.transform.localPosition = pos;
            input_.resetTouch();
        }

        static Vector2 ratioToLocalPos(Vector2 ratio, Vector2 screenSize)
        {
            Vector2 p;
            p.x = ratio.x * screenSize.x;
            p.y = ratio.y * screenSize.y;
            return p;
        }

        /// <summary>
        /// Shifts between screen and center-origin coordinates by half the screen size. With a half
        /// size of (960, 540), screen (960, 540) maps to (0, 0).
        /// </summary>
        static Vector2 screenToLocalPos(Vector2 screen, Vector2 halfScreenSize)
        {
            return new Vector2(screen.x - halfScreenSize.x, screen.y - halfScreenSize.y);
        }

        static Vector2 localPosToScreen(Vector2 localPos, Vector2 halfScreenSize)
        {
            return new Vector2(localPos.x + halfScreenSize.x, localPos.y + halfScreenSize.y);
        }

        struct Circle
        {
            public float time_;
            public GameObject object_;

            public Circle(float time, GameObject obj)
            {
                time_ = time;
                object_ = obj;
            }
        }
    }
}
