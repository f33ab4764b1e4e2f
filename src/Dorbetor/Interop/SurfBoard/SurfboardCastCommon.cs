/*
 * Turns cast data into mesh inputs: quad corner positions for single and sliced casts, per-slice
 * vertex colors and UVs, and a shader chosen from the crop-blend and blend modes. The class is
 * stateless, and every method writes into arrays the caller supplies. Each quad takes four
 * consecutive entries, and the slice helpers walk the grid row by row, so the position, color and
 * UV arrays line up index for index when built from the same grid. 2D and 3D layers differ only in
 * vertical direction: 2D grows upward from the pivot, 3D downward.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorbetor.Interop.SurfBoard
{

    /// <summary>
    /// Surfboard-Cast共通レイヤー.外部の参照を禁止する
    /// </summary>
    public static class SurfboardCastCommon
    {

        /// <summary>
        ///幅・高さとピボットからキャストの4頂点の位置を求める
        /// </summary>
        /// <param name="Vertices">位置を書き込む頂点の配列</param>
        /// <param name="width">キャストの横幅</param>
        /// <param name="height">キャストの縦幅</param>
        /// <param name="pivotX">横方向のピボット</param>
        /// <param name="pivotY">縦方向のピボット</param>
        /// <param name="layer3D">3Dレイヤーかどうか</param>
        public static void CreatePosition(Vector3[] Vertices, float width, float height, SbuAlign pivotX, SbuAlign pivotY, bool layer3D)
        {
            // Vertices 0 and 1 lie along one horizontal edge and 2 and 3 along the other, so the
            // array needs at least four entries. In 2D: width 100, height 50 and both pivots
            // Middle give (-50,-25), (50,-25), (-50,25), (50,25). TopOrLeft keeps the base at 0.
            float basePosX = 0f;
            float basePosY = 0f;

            if (!layer3D)
            {
                switch (pivotX)
                {
                    case SbuAlign.Middle:
                        basePosX -= width * 0.5f;
                        break;
                    case SbuAlign.BottomOrRight:
                        basePosX -= width;
                        break;
                }

                switch (pivotY)
                {
                    case SbuAlign.Middle:
                        basePosY -= height * 0.5f;
                        break;
                    case SbuAlign.BottomOrRight:
                        basePosY -= height;
                        break;
                }
                Vertices[0].Set(basePosX, basePosY, 0f);
                Vertices[1].Set(basePosX + width, basePosY, 0f);
                Vertices[2].Set(basePosX, basePosY + height, 0f);
                Vertices[3].Set(basePosX + width, basePosY + height, 0f);
            }
            else
            {
                // In 3D the vertical pivot shifts upward and the quad extends downward, so the
                // same example gives (-50,25), (50,25), (-50,-25), (50,-25). Horizontal handling
                // is the same as in 2D.
                switch (pivotX)
                {
                    case SbuAlign.Middle:
                        basePosX -= width * 0.5f;
                        break;
                    case SbuAlign.BottomOrRight:
                        basePosX -= width;
                        break;
                }

                switch (pivotY)
                {
                    case SbuAlign.Middle:
                        basePosY += height * 0.5f;
                        break;
                    case SbuAlign.BottomOrRight:
                        basePosY += height;
                        break;
                }
                Vertices[0].Set(basePosX, basePosY, 0f);
                Vertices[1].Set(basePosX + width, basePosY, 0f);
                Vertices[2].Set(basePosX, basePosY - height, 0f);
                Vertices[3].Set(basePosX + width, basePosY - height, 0f);
            }

        }


        /// <summary>
        /// スライスキャストの各四角形の頂点位置を求める
        /// </summary>
        /// <param name="castWidth">キャスト枠の横幅</param>
        /// <param name="castHeight">キャスト枠の縦幅</param>
        /// <param name="widths">分割単位の横幅</param>
        /// <param name="heights">分割単位の縦幅</param>
        static public void CreateSlicePositions(
                                                Vector3[] Vertices,
                                                SbuAlign pivotx,
                                                SbuAlign pivoty,
                                                float castWidth,
                                                float castHeight,
                                                bool layer3D,
                                                List<float> widths,
                                                List<float> heights)
        {
            // The last entry of each list is not a division. It is subtracted from the cast size
            // to get the space shared by divisions with a negative size. Example: widths 10, -1,
            // 10, 20 with castWidth 100 leave 80, and the one flexible column gets all 80.
            float flexibleW = castWidth - widths[widths.Count - 1];
            float flexibleH = castHeight - heights[heights.Count - 1];

            int flexibleDivCountX = widths.Count((float d) => { return d < 0; });
            int flexibleDivCountY = heights.Count((float d) => { return d < 0; });

            float x = 0;
            float y = 0;

            switch (pivotx)
            {
                case SbuAlign.TopOrLeft:
                    break;
                case SbuAlign.Middle:
                    x -= castWidth * 0.5f;
                    break;
                case SbuAlign.BottomOrRight:
                    x -= castWidth;
                    break;
            }


            // 2D moves down by the pivot's share of the height, and 3D moves up, matching
            // CreatePosition.
            switch (pivoty)
            {
                case SbuAlign.TopOrLeft:
                    break;
                case SbuAlign.Middle:
                    y = layer3D ? +castHeight * 0.5f : -(castHeight * 0.5f);
                    break;
                case SbuAlign.BottomOrRight:
                    y = layer3D ? +castHeight : -castHeight;
                    break;
            }


            // Divisions per axis leave out the trailing entry. Vertices must hold exactly four
            // entries per division; otherwise nothing is written.
            int div0CountX = widths.Count - 1;
            int div0CountY = heights.Count - 1;

            int index = 0;
            float dy = y;
            int total = div0CountX * div0CountY;
            int buflen = 4 * total;
            if (buflen != Vertices.Length)
            {
                return;
            }

            for (int j = 0; j < div0CountY; j++)
            {
                float dx = x;
                float h = heights[j];
                if (h < 0 && flexibleDivCountY > 0)
                {
                    h = flexibleH / flexibleDivCountY;
                }
                // Negating h makes 3D rows step downward from the top, while 2D rows step upward.
                if (layer3D)
                {
                    h = -h;
                }
                for (int i = 0; i < div0CountX; i++)
                {
                    float w = widths[i];
                    if (w < 0 && flexibleDivCountX > 0)
                    {
                        w = flexibleW / flexibleDivCountX;
                    }

                    // Writes the corners in the same order as CreatePosition. The next column
                    // starts at this quad's right edge, and the next row starts after this row's
                    // full height.
                    Vertices[index].Set(dx, dy, 0f);
                    Vertices[index + 1].Set(dx + w, dy, 0f);
                    Vertices[index + 2].Set(dx, dy + h, 0f);
                    Vertices[index + 3].Set(dx + w, dy + h, 0f);
                    dx += w;
                    index += 4;
                }
                dy += h;
            }

        }


        /// <summary>
        /// スライスした四角形ごとの頂点色を求める
        /// </summary>
        /// <param name="sliceCast">スライスキャスト情報</param>
        /// <param name="colors">スライスした四角形ごとの頂点色を埋め込む配列</param>
        static public Color[] CreateSliceVertexColors(
                                                        SbuSliceCastData sliceCast,
                                                        Color[] colors,
                                                        bool layer3D)
        {

            // Writes four colors per slice, in the order top-left, top-right, bottom-left,
            // bottom-right, into the caller's array and also returns it. The array needs four
            // entries per slice, and every slice in the grid must exist.
            int index = 0;
            for (int j = 0; j < sliceCast.SliceVerticalCount; j++)
            {
                for (int i = 0; i < sliceCast.SliceHorizontalCount; i++)
                {
                    SbuSlice slc = sliceCast.GetSlice(j, i);
                    colors[index] = slc.VertexColorTopLeft;
                    colors[index + 1] = slc.VertexColorTopRight;
                    colors[index + 2] = slc.VertexColorBottomLeft;
                    colors[index + 3] = slc.VertexColorBottomRight;
                    index += 4;
                }
            }
            return colors;
        }


        /// <summary>
        /// スライスした四角形ごとのUVを求める
        /// </summary>
        /// <param name="sliceCast">スライスキャスト情報</param>
        /// <param name="surface">参照するクロップを持つサーフェス</param>
        /// <param name="uv">UVを埋め込む配列</param>
        static public Vector2[] CreateSliceUV(
                                                SbuSliceCastData sliceCast,
                                                SbuImageCastSurface surface,
                                                Vector2[] uv,
                                                bool layer3D)
        {
            // Each slice's UVs come from its CropIndex0 on the given surface. An unresolved crop
            // is SbuCrop.Empty, so all four corners map to (0,1).
            Vector2 uv0 = Vector2.one, uv1 = Vector2.one;
            int index = 0;
            for (int j = 0; j < sliceCast.SliceVerticalCount; j++)
            {
                for (int i = 0; i < sliceCast.SliceHorizontalCount; i++)
                {
                    SbuSlice slc = sliceCast.GetSlice(j, i);
                    SbuCrop sbcrop = surface.GetCrop(slc.CropIndex0);
                    SbuCrop.GetUv(sbcrop, slc.FlipU, slc.FlipV, out uv0, out uv1);
                    uv[index] = uv0;
                    // Corner 1 takes u from uv1 and v from uv0, and corner 2 the reverse, giving
                    // the four corners of the crop rectangle.
                    uv[index + 1].Set(uv1.x, uv0.y);
                    uv[index + 2].Set(uv0.x, uv1.y);
                    uv[index + 3] = uv1;
                    index += 4;
                }
            }

            return uv;
        }


        /// <summary>
        /// サーフボードのシェーダー種別に沿ったシェーダー参照を得る。
        /// </summary>
        /// <returns>The shader.</returns>
        /// <param name="cropBlend">Crop blend.</param>
        /// <param name="blend">Blend.</param>
        public static Shader GetShader(SbuCropBlendMode cropBlend, SbuBlendMode blend)
        {
            // Shader.Find returns null when no shader of that name is available, and this method
            // passes that null on.
            string shaderName = GetShaderName(cropBlend, blend);
            Shader ret = Shader.Find(shaderName);
            return ret;
        }

        public static string GetShaderName(SbuCropBlendMode cropBlend, SbuBlendMode blend)
        {
            // The name is built from a crop-blend part and a blend part; unlisted values fall back
            // to crop0_ and blend. Example: Modulate with Add gives SurfBoard/20_blend_add.
            string sh = "SurfBoard/20_";
            switch (cropBlend)
            {
                case SbuCropBlendMode.Crop0:
                default:
                    sh += "crop0_";
                    break;
                case SbuCropBlendMode.Crop1:
                    sh += "crop1_";
                    break;
                case SbuCropBlendMode.Modulate:
                    sh += "blend_";
                    break;
                case SbuCropBlendMode.Crop0RGB_Crop1Alpha:
                    sh += "0rgb1r_";
                    break;
                case SbuCropBlendMode.Crop0RGBA_Crop1Alpha:
                    sh += "0rgba1r_";
                    break;
            }
            switch (blend)
            {
                case SbuBlendMode.Default:
                default:
                    sh += "blend";
                    break;
                case SbuBlendMode.Add:
                    sh += "add";
                    break;
                case SbuBlendMode.Multiply:
                    sh += "multiply";
                    break;
                case SbuBlendMode.Subtract:
                    sh += "sub";
                    break;
            }

            return sh;
        }


    }

}
