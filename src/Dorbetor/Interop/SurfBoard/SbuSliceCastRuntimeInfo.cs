/*
 * Lays out a sliced cast's grid at run time. The constructor splits the cast size between fixed
 * columns and rows, which keep their own size, and flexible ones, which share the remainder
 * equally. CalculateSliceCenter then walks the columns and rows up to a slice to find its center,
 * offset by the cast's pivot. The sizes are computed once, so later size changes are not
 * reflected.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Dorbetor.Interop.SurfBoard
{
    public class SbuSliceCastRuntimeInfo
    {
        public int HorizontalFixedCount;

        public int VerticalFixedCount;

        public int HorizontalFlexibleCount;

        public int VerticalFlexibleCount;

        public float HorizontalFixedSize;

        public float VerticalFixedSize;

        public float SliceFlexibleWidth;

        public float SliceFlexibleHeight;

        public SbuCast Cast;

        public SbuSliceCastRuntimeInfo(SbuCast cast)
        {
            Cast = cast;

            var castData = cast.SliceCastData;

            var castWidth = castData.Size.x;
            
            var castHeight = castData.Size.y;
            
            // These are deferred LINQ queries: each is enumerated twice below, by Count and then
            // by Select, which calls the fixed test again each time.
            var fixedWidthIndices =
                Enumerable.Range(0, castData.SliceHorizontalCount).Where(i => castData.GetColumnWidthFixed(i));
            
            var fixedHeightIndices =
                Enumerable.Range(0, castData.SliceVerticalCount).Where(i => castData.GetLineHeightFixed(i));

            HorizontalFixedCount = fixedWidthIndices.Count();

            VerticalFixedCount = fixedHeightIndices.Count();

            HorizontalFlexibleCount = castData.SliceHorizontalCount - HorizontalFixedCount;

            VerticalFlexibleCount = castData.SliceVerticalCount - VerticalFixedCount;

            HorizontalFixedSize = fixedWidthIndices.Select(a => castData.GetSlice(0, a).Size.x).Sum();

            VerticalFixedSize = fixedHeightIndices.Select(a => castData.GetSlice(a, 0).Size.y).Sum();

            // For example, width 100 with three columns and one fixed at 20 gives (100 - 20) / 2 =
            // 40 per flexible column; with no flexible columns, the float division yields infinity
            // or NaN.
            SliceFlexibleWidth = (castWidth - HorizontalFixedSize) / HorizontalFlexibleCount;

            SliceFlexibleHeight = (castHeight - VerticalFixedSize) / VerticalFlexibleCount;
        }

        public Vector2 CalculateSliceCenter(int sliceIndex)
        {
            // Here row holds the column position and col holds the row position: with 3 columns,
            // index 4 gives row 1 and col 1.
            var row = sliceIndex % Cast.SliceCastData.SliceHorizontalCount;

            var col = sliceIndex / Cast.SliceCastData.SliceHorizontalCount;

            var x = 0f;

            for (var i = 0; i <= row; ++i)
            {
                var columnSlice = Cast.SliceCastData.GetSlice(0, i);

                var sliceWidth = columnSlice.FixedWidth ? columnSlice.Size.x : SliceFlexibleWidth;

                // Earlier columns add their full width and the slice itself adds half, so in the
                // example column 1 centers at 20 + 40 / 2 = 40.
                x += i == row ? sliceWidth / 2 : sliceWidth;
            }

            var y = 0f;

            for (var i = 0; i <= col; ++i)
            {
                var rowSlice = Cast.SliceCastData.GetSlice(i, 0);

                var sliceHeight = rowSlice.FixedHeight ? rowSlice.Size.y : SliceFlexibleHeight;

                y += i == col ? sliceHeight / 2 : sliceHeight;
            }

            var pivot = Cast.CalculatePivot();

            return new Vector2(x - pivot.x, y - pivot.y);
        }
    }
}
