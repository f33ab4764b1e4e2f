using UnityEngine;

namespace CardMaker.Common
{
	public static class MU3UIOffsetScaleUV
	{
		/// <summary>
		/// Scales uv about the corner of range and moves it; offsetScale is in units of range's size.
		/// Example: range (0.5, 0, 0.25, 1), offsetScale (1, 0, 1, 1) moves 0.5 to 0.75.
		/// </summary>
		public static void calcUV(ref Vector2 uv, Rect range, Rect offsetScale)
		{
			uv.x = range.x + (uv.x - range.x) * offsetScale.width + offsetScale.x * range.width;
			uv.y = range.y + (uv.y - range.y) * offsetScale.height + offsetScale.y * range.height;
		}
	}
}
