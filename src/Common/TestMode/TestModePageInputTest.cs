/*
 * Shows live on/off states for the touch panel and the test and service buttons, and draws a
 * fading trail of the first touch as GL lines over the page. Start creates a LineDrawer tied to
 * the enclosing canvas. Each onUpdate then records touch 0 and ages the stored points, and
 * OnRenderObject draws the remaining segments. onDestroy releases the drawer's material. onUpdate
 * and OnRenderObject both dereference lineDrawer_, so they rely on Start having run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Input = UnityEngine.Input;

namespace CardMaker.Common.TestMode
{
    public class TestModePageInputTest : TestModePage
    {
        private LineDrawer lineDrawer_ = null;

        private void Start()
        {
            // The drawer walks up from this transform to find the parent Canvas, so the page must
            // sit under one.
            lineDrawer_ = new LineDrawer(transform);
        }

        protected override void onDestroy()
        {
            base.onDestroy();

            // Nulling the field after destroy keeps a second onDestroy from destroying the
            // material twice.
            if (lineDrawer_ != null)
            {
                lineDrawer_.destroy();
                lineDrawer_ = null;
            }
        }

        protected override void onUpdate()
        {
            base.onUpdate();

            lineDrawer_.update();
        }

        protected override void onUpdateItem(Item item, int index)
        {
            base.onUpdateItem(item, index);

            var jvs = ContextBase<CommonContext>.Instance.AMManager.JVS;
            var input = ContextBase<CommonContext>.Instance.ContextUI.getInput();

            // The row index is cast straight to ItemEnum, so the item list order must match
            // TouchPanel=0, TestButton=1, ServiceButton=2; other indexes are left untouched.
            switch((ItemEnum)index)
            {
            case ItemEnum.TouchPanel:
                // ON while at least one finger is down.
                item.setValueOnOff(0 < input.getTouchCount());
                break;

            case ItemEnum.TestButton:
                // Raw state reflects whether the button is held now, not a press edge.
                item.setValueOnOff(jvs.getRawState(AM.JVS.Button.Test));
                break;

            case ItemEnum.ServiceButton:
                item.setValueOnOff(jvs.getRawState(AM.JVS.Button.Service));
                break;
            }
        }

        private void OnRenderObject()
        {
            lineDrawer_.draw(transform);
        }

        public enum ItemEnum
        {
            TouchPanel,
            TestButton,
            ServiceButton,
        }

        /// <summary>
        /// Keeps a rolling list of touch samples in canvas-local space, each with a countdown of
        /// update ticks, and renders them as line segments.
        /// </summary>
        public class LineDrawer
	    {
		    /// <summary>
		    /// Cap on stored samples; addPoint drops the oldest once this is reached.
		    /// </summary>
		    public const int MaxPoints = 128;
            /// <summary>
            /// Lifetime of a sample in update calls; a point added with 60 is removed on the 60th
            /// updatePoints call.
            /// </summary>
            public const int MaxTime = 60;

            private Canvas canvas_ = null;
            private RectTransform canvasRectTrans_ = null;
            private IInput input_ = null;
            private Material material_ = null;
            private List<Point> points_ = new List<Point>(MaxPoints);
		    
                public LineDrawer(Transform transform)
		    {
			    // An unlit colour material is enough for GL line drawing, and draw skips
			    // everything if it is null.
			    material_ = new Material(Shader.Find("Unlit/Color"));

                var contextUI = ContextBase<CommonContext>.Instance.ContextUI;
                input_ = contextUI.getInput();
                canvas_ = Utility.findParentRecursive<Canvas>(transform);
                canvasRectTrans_ = canvas_.GetComponent<RectTransform>();
            }
		
                public void destroy()
		    {
                UnityEngine.Object.DestroyImmediate(material_);
            }

            public void update()
            {
                // Only touch 0 is sampled, one point per update call while it is down.
                if (0 < input_.getTouchCount())
                {
                    addPoint(input_.getTouch(0).phase, input_.getTouch(0).position);
                }

                // Aging runs even with no touch, so an old trail fades out after MaxTime ticks.
                updatePoints();                
            }
            public void draw(Transform transform)
            {
                if (null == material_ || 0 >= points_.Count)
                    return;

		        // phase only changes on a Began sample, so it records how the visible history
		        // opened; if the oldest kept point is Ended or Canceled, nothing is drawn until a
		        // new Began appears.
		        TouchPhase phase = points_[0].state_;

                material_.SetPass(0);
			    GL.PushMatrix();
			    // Points are canvas-local, so this transform's matrix places them in world space.
			    GL.MultMatrix(transform.localToWorldMatrix);
			    GL.Begin(GL.LINES);

			    for (int i = 1; i < points_.Count; ++i)
			    {
				    // A segment joins the previous sample to this one; Began samples draw nothing,
				    // so separate strokes are not joined. Example: Moved, Moved, Ended, Began,
				    // Moved draws 0-1, 1-2, then 3-4.
				    switch (points_[i].state_)
				    {
				    case TouchPhase.Began:
                        phase = TouchPhase.Began;
					    break;
                    case TouchPhase.Moved:
				    case TouchPhase.Ended:
				    case TouchPhase.Canceled:
					    if (TouchPhase.Canceled != phase && TouchPhase.Ended != phase)
					    {
						    GL.Vertex3(points_[i - 1].position_.x, points_[i - 1].position_.y, 0);
						    GL.Vertex3(points_[i].position_.x, points_[i].position_.y, 0);
					    }
					    break;
				    default:
					    break;
				    }
			    }

                GL.End();
                GL.PopMatrix();
            }

            private void addPoint(TouchPhase state, Vector2 position)
            {
                // Removing at index 0 keeps the list at MaxPoints at most, oldest first.
                if (MaxPoints <= points_.Count)
			    {
				    points_.RemoveAt(0);
			    }
			
			    Vector2 point;
			    // Converts the screen position into the canvas rect's local space using the canvas
			    // camera, matching the coordinates draw expects.
			    RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTrans_, position, canvas_.worldCamera, out point);
                points_.Add(new Point(MaxTime, state, point));
            }

            private void updatePoints()
		    {
			    for (int i = 0; i < points_.Count; )
			    {
                    Point point = points_[i];
                    // The point is a struct copy, so the decremented time must be written back; i
                    // advances only when a point is kept, because RemoveAt shifts the next point
                    // into slot i.
                    if (--point.time_ <= 0)
                    {
                        points_.RemoveAt(i);
                    }
                    else
                    {
                        points_[i] = point;
                        ++i;
                    }
                }
            }

            private struct Point
            {
                public int time_;
                public TouchPhase state_;
                public Vector2 position_;

                public Point(int time, TouchPhase state, Vector2 position)
                {
                    time_ = time;
                    state_ = state;
                    position_ = position;
                }
            }
        }
    }
}
