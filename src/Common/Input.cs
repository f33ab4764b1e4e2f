using UnityEngine;

namespace CardMaker.Common
{
    /// <summary>
    /// Touch input through the touch panel calibration: a touch's position is its raw position
    /// mapped by the axes, x' = XX.x * x + XX.y * y + XX.z and y' = XY.x * x + XY.y * y + XY.z.
    /// The axes are shared by every instance and start as the identity.
    /// </summary>
    public class Input : IInput
    {
        private static readonly Vector3 DefaultXX = new Vector3(1.0f, 0.0f, 0.0f);
        private static readonly Vector3 DefaultXY = new Vector3(0.0f, 1.0f, 0.0f);

        private static Vector3 xx_ = DefaultXX;
        private static Vector3 xy_ = DefaultXY;

        public static IInput create(GameObject gameObject)
        {
            return gameObject.AddComponent<Input>();
        }

        public static Vector3 getXX()
        {
            return xx_;
        }

        public static Vector3 getXY()
        {
            return xy_;
        }

        public static void setXX(Vector3 xx)
        {
            xx_ = xx;
        }

        public static void setXY(Vector3 xy)
        {
            xy_ = xy;
        }

        public static void reset()
        {
            xx_ = DefaultXX;
            xy_ = DefaultXY;
        }

        /// <summary>
        /// Fits the axes so the raw points land on the targets (least squares over the five
        /// calibration points). The axes stay as they were if the solve fails.
        /// </summary>
        public static bool solve(Vector2[] targets, Vector2[] raws)
        {
            const int Samples = 5;
            float[] a = new float[Samples * 3];
            float[] bx = new float[Samples];
            float[] by = new float[Samples];
            for (int i = 0; i < Samples; ++i)
            {
                a[i * 3 + 0] = raws[i].x;
                a[i * 3 + 1] = raws[i].y;
                a[i * 3 + 2] = 1.0f;
                bx[i] = targets[i].x;
                by[i] = targets[i].y;
            }
            float[] x = new float[3];
            float[] y = new float[3];
            if (!SVD.solve(x, a, bx) || !SVD.solve(y, a, by))
            {
                return false;
            }
            xx_ = new Vector3(x[0], x[1], x[2]);
            xy_ = new Vector3(y[0], y[1], y[2]);
            return true;
        }

        public static Vector2 calibrate(Vector2 raw)
        {
            return new Vector2(
                xx_.x * raw.x + xx_.y * raw.y + xx_.z,
                xy_.x * raw.x + xy_.y * raw.y + xy_.z);
        }

        public override int getTouchCount()
        {
            return UnityEngine.Input.touchCount;
        }

        /// <summary>
        /// The raw position is the panel's, the position the calibrated one.
        /// </summary>
        public override Touch getTouch(int index)
        {
            Touch touch = UnityEngine.Input.GetTouch(index);
            touch.rawPosition = touch.position;
            touch.position = calibrate(touch.rawPosition);
            return touch;
        }

        public override int touchCount
        {
            get { return getTouchCount(); }
        }

        public override Touch GetTouch(int index)
        {
            return getTouch(index);
        }
    }
}
