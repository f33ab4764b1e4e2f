/*
 * Extends the UI Image so that its mesh carries two UV sets, uv0 for the image sprite and uv1 for
 * a mask sprite, and draws with an "MU3/UI/AlphaMask" material whose blend state follows the
 * chosen Blend. OnEnable prepares that material. OnPopulateMesh pushes the current mask texture to
 * it, then builds the mesh. With neither sprite nor mask it emits one plain quad. Otherwise the
 * Simple or Tiled path runs, first wrapping the image and mask offsets into [0,1). The offsets
 * then cut each quad into sub-quads, so each texture either wraps around (Scroll) or slides as a
 * whole (Window) without moving the geometry.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Sprites;

namespace CardMaker.Common
{
    /// <summary>
    /// MU3UIのImageに加法合成/減法合成/スプライトマスクを実装するスクリプト
    /// [MU3UIMaskedImage.cs]
    /// </summary>
    [AddComponentMenu("MU3UI/MU3UIMaskedImage", 16)]
    public class MU3UIMaskedImage : Image, ISerializationCallbackReceiver, ILayoutElement, ICanvasRaycastFilter
    {
        /// <summary>
        /// ブレンドタイプ
        /// </summary>
        public enum Blend
        {
            Normal,		//!< mu3 over
            Add,		//!< mu3 add
            Subtract,	//!< mu3 delta
        }

        /// <summary>
        /// Per-channel UV behaviour. With Scroll, the texture wraps: the quad is split at 1 -
        /// offset and the two pieces swap UV ranges. With Window, the whole UV range is shifted by
        /// the offset and stays continuous across the quad.
        /// </summary>
        public enum UVAnimMode
        {
            Scroll,
            Window,
        }

        //! マスク画像
        [SerializeField]
        private Sprite m_Mask;

        /// <summary>
        /// Runtime-only replacement for m_Mask that is not serialized; overrideMask falls back to
        /// m_Mask while this is null.
        /// </summary>
        [NonSerialized]
        private Sprite m_OverrideMask;

        /// <summary>
        /// Picks the blend factors and operation that setMaskMaterial writes into the material.
        /// </summary>
        [SerializeField]
        private Blend m_blend;
        /// <summary>
        /// Read by the Simple path only; the Tiled path always wraps both channels.
        /// </summary>
        [SerializeField]
        private UVAnimMode m_imageUVAnimMode;
        [SerializeField]
        private UVAnimMode m_maskUVAnimMode;
        /// <summary>
        /// Image UV offset in texture-rect units. Any float is accepted and wrapped into [0,1) by
        /// roundRepeatUV at mesh time, so 1.25 behaves like 0.25.
        /// </summary>
        [SerializeField]
        private Vector2 m_ImageOffset = Vector2.zero;
        [SerializeField]
        private Vector2 m_MaskOffset = Vector2.zero;

        /// <summary>
        /// Shader property IDs cached once for all instances; -1 marks "not looked up yet", and
        /// setMaskMaterial fills all three together.
        /// </summary>
        private static int PropertyID_SrcBlend = -1;
        private static int PropertyID_DstBlend = -1;
        private static int PropertyID_BlendOp = -1;

        /// <summary>
        /// 加法合成/減法合成/スプライトマスク
        /// デフォルトへの設定を行っている
        /// </summary>
        protected MU3UIMaskedImage()
        {
            // Makes Unity build the mesh through the OnPopulateMesh(VertexHelper) override below
            // instead of the legacy Mesh path.
            useLegacyMeshGeneration = false;
        }

        /// <summary>
        /// マスクスプライト
        /// 外部から参照するためのラッパー
        /// </summary>
        public Sprite mask
        {
            get
            {
                return m_Mask;
            }
            set
            {
                // SetAllDirty runs only when SetClass returns true, so assigning the same sprite
                // again does not rebuild the mesh and material.
                if (MU3UISetPropertyUtility.SetClass(ref m_Mask, value))
                    SetAllDirty();
            }
        }

        public Sprite overrideMask
        {
            get
            {
                // Falls back to the serialized mask, so callers see m_Mask until an override is
                // set and see it again once the override is cleared to null.
                return (null == m_OverrideMask) ? mask : m_OverrideMask;
            }
            set
            {
                if (MU3UISetPropertyUtility.SetClass(ref m_OverrideMask, value))
                    SetAllDirty();
            }
        }

        public Vector2 ImageOffset
        {
            get
            {
                return m_ImageOffset;
            }

            set
            {
                // Offsets only change UVs and the split points of the quads, so only the vertices
                // are rebuilt, not the material.
                if (value != m_ImageOffset) {
                    m_ImageOffset = value;
                    SetVerticesDirty();
                }
            }
        }

        public Vector2 MaskOffset
        {
            get
            {
                return m_MaskOffset;
            }

            set
            {
                if (value != m_MaskOffset) {
                    m_MaskOffset = value;
                    SetVerticesDirty();
                }
            }
        }

        /// <summary>
        /// 1Dot = %fの計算のため
        /// maskのピクセルパーユニットを計算する。
        /// </summary>
        public float maskPixelsPerUnit
        {
            get
            {
                // Both values default to 100 when there is no mask or no canvas. For example, a
                // mask at 200 PPU on a canvas with reference 100 gives 2. GenerateTiledSprite then
                // uses 1/2, so a 64-pixel mask tile spans 32 units.
                float spritePixelsPerUnit = 100f;

                Sprite currentMaskSprite = overrideMask;
                if (currentMaskSprite)
                {
                    spritePixelsPerUnit = currentMaskSprite.pixelsPerUnit;
                }
                float _canvasReferencePPU = 100f;
                if (canvas)
                    _canvasReferencePPU = canvas.referencePixelsPerUnit;

                return spritePixelsPerUnit / _canvasReferencePPU;
            }
        }

        public Texture maskTexture
        {
            get
            {
                // With no mask at all, Graphic's shared white texture is bound, so the shader
                // always has a mask texture to sample.
                if (null == overrideMask)
                {
                    if (null != m_Mask)
                    {
                        return m_Mask.texture;
                    }
                    return s_WhiteTexture;
                }

                return overrideMask.texture;
            }
        }

        /// <summary>
        /// Makes sure the material has the mask texture property, binds the current mask texture
        /// and writes the blend-state ints for m_blend. OnPopulateMesh rebinds the texture on every
        /// rebuild, but the blend ints are written only here.
        /// </summary>
        protected void setMaskMaterial()
        {
            // materialを用意する
            if ((null == material) || !material.HasProperty(MU3UIShaderPropertyID.MaskTexture))
            {
                // Runs when the current material has no mask texture property; the new material
                // replaces it, so any material set before is dropped.
                Shader shader = Shader.Find("MU3/UI/AlphaMask");
                material = new Material(shader);
            }

            material.SetTexture(MU3UIShaderPropertyID.MaskTexture, maskTexture);

            // const値をstaticメンバー変数に保存する
            if (PropertyID_SrcBlend < 0)
            {
                PropertyID_SrcBlend = Shader.PropertyToID("_SrcBlend");
                PropertyID_DstBlend = Shader.PropertyToID("_DstBlend");
                PropertyID_BlendOp = Shader.PropertyToID("_BlendOp");
            }
            // The results are: Normal gives src*a + dst*(1-a); Add gives src*a + dst; Subtract
            // uses ReverseSubtract and gives dst - src*a, darkening what is behind.
            switch (m_blend)
            {
                case Blend.Normal:
                    material.SetInt(PropertyID_SrcBlend, (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    material.SetInt(PropertyID_DstBlend, (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt(PropertyID_BlendOp, (int)UnityEngine.Rendering.BlendOp.Add);
                    break;
                case Blend.Add:
                    material.SetInt(PropertyID_SrcBlend, (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    material.SetInt(PropertyID_DstBlend, (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt(PropertyID_BlendOp, (int)UnityEngine.Rendering.BlendOp.Add);
                    break;
                case Blend.Subtract:
                    material.SetInt(PropertyID_SrcBlend, (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    material.SetInt(PropertyID_DstBlend, (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt(PropertyID_BlendOp, (int)UnityEngine.Rendering.BlendOp.ReverseSubtract);
                    break;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Runs after base.OnEnable so the material exists and carries the blend state before
            // the first mesh rebuild.
            setMaskMaterial();
        }

        /// <summary>
        /// Covers the pixel-adjusted rect with one quad whose uv0 and uv1 both run from 0 to 1.
        /// Vertices go bottom-left, top-left, top-right, bottom-right.
        /// </summary>
        protected void fillVertices(VertexHelper toFill)
        {
            Rect r = GetPixelAdjustedRect();
            Vector4 outer = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);

            Color32 color32 = color;
            toFill.Clear();

            {
                var vert = new UIVertex();
                vert.position = new Vector3(outer.x, outer.y);
                vert.color = color32;
                vert.uv0 = new Vector2(0f, 0f);
                vert.uv1 = vert.uv0;
                toFill.AddVert(vert);
            }

            {
                var vert = new UIVertex();
                vert.position = new Vector3(outer.x, outer.w);
                vert.color = color32;
                vert.uv0 = new Vector2(0f, 1);
                vert.uv1 = vert.uv0;
                toFill.AddVert(vert);
            }

            {
                var vert = new UIVertex();
                vert.position = new Vector3(outer.z, outer.w);
                vert.color = color32;
                vert.uv0 = new Vector2(1f, 1f);
                vert.uv1 = vert.uv0;
                toFill.AddVert(vert);
            }

            {
                var vert = new UIVertex();
                vert.position = new Vector3(outer.z, outer.y);
                vert.color = color32;
                vert.uv0 = new Vector2(1f, 0f);
                vert.uv1 = vert.uv0;
                toFill.AddVert(vert);
            }

            // The two triangles use the vertex order above and together cover the whole rect.
            toFill.AddTriangle(0, 1, 2);
            toFill.AddTriangle(2, 3, 0);
        }

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            // Rebinding here means a mask change (which marks everything dirty) reaches the
            // material even if setMaskMaterial is not called again.
            material.SetTexture(MU3UIShaderPropertyID.MaskTexture, maskTexture);

            // Only when neither sprite nor mask exists; if just one is present, the sprite paths
            // still run, with zero UVs for the missing one.
            if (null == overrideSprite && null == overrideMask)
            {
                fillVertices(toFill);
                return;
            }

            // Only the Simple and Tiled image types generate geometry here.
            switch (type)
            {
                case Type.Simple:
                    GenerateSimpleSprite(toFill, preserveAspect);
                    break;
                case Type.Tiled:
                    GenerateTiledSprite(toFill);
                    break;
            }
        }

        #region private static function

        /// <summary>
        /// When a rect is narrower or shorter than its two opposite borders together, both borders
        /// shrink by the same ratio. For example, borders 30 and 50 on a 40-wide rect are scaled by
        /// 0.5 to 15 and 25. The zero check avoids dividing by zero.
        /// </summary>
        private Vector4 GetAdjustedBorders(Vector4 border, Rect rect)
        {
            for (int axis = 0; axis <= 1; axis++)
            {
                float combinedBorders = border[axis] + border[axis + 2];
                if (rect.size[axis] < combinedBorders && combinedBorders != 0)
                {
                    float borderScaleRatio = rect.size[axis] / combinedBorders;
                    border[axis] *= borderScaleRatio;
                    border[axis + 2] *= borderScaleRatio;
                }
            }
            return border;
        }

        /// <summary>
        /// Returns the drawn rect as (xMin, yMin, xMax, yMax). It trims the padding as fractions of
        /// the sprite's size and optionally fits the sprite's aspect ratio inside the rect.
        /// </summary>
        private Vector4 GetDrawingDimensions(bool shouldPreserveAspect, Sprite targetSprite, Vector4 padding)
        {
            Vector2 spriteSize = targetSprite == null ? Vector2.zero : new Vector2(targetSprite.rect.width, targetSprite.rect.height);
            Rect r = GetPixelAdjustedRect();

            ///lPaddingは元の画像側に存在するので、分割した枠にはないものと仮定する。
            int spriteW = Mathf.RoundToInt(spriteSize.x);
            int spriteH = Mathf.RoundToInt(spriteSize.y);

            // Padding is turned into fractions of the sprite size. For example, on a
            // 100-pixel-wide sprite with left padding 10 and right padding 20, x becomes 0.1 and z
            // becomes 0.8.
            Vector4 outerElement = new Vector4(padding.x / spriteW,
                                                padding.y / spriteH,
                                                (spriteW - padding.z) / spriteW,
                                                (spriteH - padding.w) / spriteH);

            // A sprite twice as wide as tall in a 100x100 rect gets height 50. With pivot.y 0.5 it
            // is moved up by 25, so it sits centred on the pivot line.
            if (shouldPreserveAspect && spriteSize.sqrMagnitude > 0.0f)
            {
                var spriteRatio = spriteSize.x / spriteSize.y;
                var rectRatio = r.width / r.height;

                if (spriteRatio > rectRatio)
                {
                    var oldHeight = r.height;
                    r.height = r.width * (1.0f / spriteRatio);
                    r.y += (oldHeight - r.height) * rectTransform.pivot.y;
                }
                else
                {
                    var oldWidth = r.width;
                    r.width = r.height * spriteRatio;
                    r.x += (oldWidth - r.width) * rectTransform.pivot.x;
                }
            }

            // Maps the fractions back onto the (possibly fitted) rect. For example, with x = -100
            // and width 200, fractions 0.1 and 0.8 become -80 and 60.
            outerElement = new Vector4(
                    r.x + r.width * outerElement.x,
                    r.y + r.height * outerElement.y,
                    r.x + r.width * outerElement.z,
                    r.y + r.height * outerElement.w);

            return outerElement;
        }

        /// <summary>
        /// Wraps any offset into [0,1) by whole steps: -0.25 becomes 0.75 and 1.5 becomes 0.5. The
        /// loops run once per whole unit, so very large values cost more iterations.
        /// </summary>
        private static float roundRepeatUV(float value)
        {
            while (value < 0f)
                value += 1f;
            while (1f <= value)
                value -= 1f;
            return value;
        }

        /// <summary>
        /// Appends one quad, with v as (xMin, yMin, xMax, yMax) and matching image and mask UV
        /// rects. Triangle indices start at the current vertex count, so many quads can share one
        /// VertexHelper.
        /// </summary>
        private static void addQuad(VertexHelper vh, Color32 color32, Vector4 v, Vector4 uv0, Vector4 uv1)
        {
            int ofs = vh.currentVertCount;

            {
                //xy
                UIVertex vert = new UIVertex();
                vert.position = new Vector3(v.x, v.y);
                vert.color = color32;
                vert.uv0 = new Vector2(uv0.x, uv0.y);
                vert.uv1 = new Vector2(uv1.x, uv1.y);
                vh.AddVert(vert);
            }
            {
                //xW
                UIVertex vert = new UIVertex();
                vert.position = new Vector3(v.x, v.w);
                vert.color = color32;
                vert.uv0 = new Vector2(uv0.x, uv0.w);
                vert.uv1 = new Vector2(uv1.x, uv1.w);
                vh.AddVert(vert);
            }
            {
                //Zw
                UIVertex vert = new UIVertex();
                vert.position = new Vector3(v.z, v.w);
                vert.color = color32;
                vert.uv0 = new Vector2(uv0.z, uv0.w);
                vert.uv1 = new Vector2(uv1.z, uv1.w);
                vh.AddVert(vert);
            }

            {
                //Zy
                UIVertex vert = new UIVertex();
                vert.position = new Vector3(v.z, v.y);
                vert.color = color32;
                vert.uv0 = new Vector2(uv0.z, uv0.y);
                vert.uv1 = new Vector2(uv1.z, uv1.y);
                vh.AddVert(vert);
            }

            vh.AddTriangle(ofs, ofs + 1, ofs + 2);
            vh.AddTriangle(ofs + 2, ofs + 3, ofs);
        }

        /// <summary>
        /// Works in normalized 0..1 space when both channels scroll. Wrapping a texture by offset o
        /// splits its quad at 1 - o, so two offsets give up to two split points per axis (vinner
        /// x/z and y/w). For each channel it also returns the UV value at each split point. uv0/uv1
        /// hold where a channel starts and ends, outer holds its value at the first split and at
        /// the restart, and inner holds its value across the middle band.
        /// </summary>
        private static void calcUVQuads(
                out Vector4 vinner,
                out Vector4 inner0, out Vector4 inner1,
                out Vector4 outer0, out Vector4 outer1,
                out Vector4 uv0, out Vector4 uv1,
                Vector2 offset0, Vector2 offset1)
        {

            // For example, image 0.2 and mask 0.5 give split points 0.5 and 0.8. Across the three
            // columns the image shows 0.2..0.7, 0.7..1.0 and 0..0.2, and the mask shows 0.5..1,
            // 0..0.3 and 0.3..0.5.
            if (offset0.x < offset1.x)
            {
                vinner.x = 1 - offset1.x;
                vinner.z = 1 - offset0.x;

                uv0.x = offset0.x;
                outer0.x = (1 - offset1.x) + offset0.x;
                inner0.x = outer0.x;
                inner0.z = 1f;
                outer0.z = 0;
                uv0.z = uv0.x;

                uv1.x = offset1.x;
                outer1.x = 1f;
                inner1.x = 0f;
                inner1.z = offset1.x - offset0.x;
                outer1.z = inner1.z;
                uv1.z = uv1.x;
            }
            else
            {
                vinner.x = 1 - offset0.x;
                vinner.z = 1 - offset1.x;

                uv0.x = offset0.x;
                outer0.x = 1f;
                inner0.x = 0f;
                inner0.z = offset0.x - offset1.x;
                outer0.z = inner0.z;
                uv0.z = uv0.x;

                uv1.x = offset1.x;
                outer1.x = (1 - offset0.x) + offset1.x;
                inner1.x = outer1.x;
                inner1.z = 1f;
                outer1.z = 0;
                uv1.z = uv1.x;
            }
            // Same case analysis as for x, applied to the vertical offsets, giving the row split
            // points and per-row UV values.
            if (offset0.y < offset1.y)
            {
                vinner.y = 1 - offset1.y;
                vinner.w = 1 - offset0.y;

                uv0.y = offset0.y;
                outer0.y = (1 - offset1.y) + offset0.y;
                inner0.y = outer0.y;
                inner0.w = 1f;
                outer0.w = 0;
                uv0.w = uv0.y;

                uv1.y = offset1.y;
                outer1.y = 1f;
                inner1.y = 0f;
                inner1.w = offset1.y - offset0.y;
                outer1.w = inner1.w;
                uv1.w = uv1.y;
            }
            else
            {
                vinner.y = 1 - offset0.y;
                vinner.w = 1 - offset1.y;

                uv0.y = offset0.y;
                outer0.y = 1f;
                inner0.y = 0f;
                inner0.w = offset0.y - offset1.y;
                outer0.w = inner0.w;
                uv0.w = uv0.y;

                uv1.y = offset1.y;
                outer1.y = (1 - offset0.y) + offset1.y;
                inner1.y = outer1.y;
                inner1.w = 1;
                outer1.w = 0;
                uv1.w = uv1.y;
            }
        }

        private static void calcUVQuadsWindow(ref Vector4 uv, Vector2 offset)
        {
            uv = uv + new Vector4(offset.x, offset.y, offset.x, offset.y);
        }

        /// <summary>
        /// Maps normalized values into a sprite's atlas UV rect: value * size + origin. For
        /// example, with origin 0.25 and width 0.5, the value 0.7 becomes 0.6.
        /// </summary>
        private static void correctUV(ref Vector4 uvrect, float width, float height, float x, float y)
        {
            uvrect.x = width * uvrect.x + x;
            uvrect.y = height * uvrect.y + y;
            uvrect.z = width * uvrect.z + x;
            uvrect.w = height * uvrect.w + y;
        }

        /// <summary>
        /// Used when both channels scroll. It cuts the outer rect into a 3x3 grid at the split
        /// points from calcUVQuads and gives each cell the image and mask UV slices that keep both
        /// textures wrapping. Cells collapse to zero size where a split point falls on an edge or
        /// the offsets are equal.
        /// </summary>
        private void addQuad(VertexHelper vh, Vector4 outer, Vector4 uv0, Vector4 uv1, Vector2 offset0, Vector2 offset1, Color32 color32)
        {
            float outerWidth = outer.z - outer.x;
            float outerHeight = outer.w - outer.y;
            Vector4 Vinner, inner0, outer0, inner1, outer1, _uv0, _uv1;
            calcUVQuads(
                    out Vinner,
                    out inner0, out inner1,
                    out outer0, out outer1,
                    out _uv0, out _uv1,
                    offset0, offset1);

            // Turns normalized split points into positions inside the outer rect.
            Vinner.x = outerWidth * Vinner.x + outer.x;
            Vinner.y = outerHeight * Vinner.y + outer.y;
            Vinner.z = outerWidth * Vinner.z + outer.x;
            Vinner.w = outerHeight * Vinner.w + outer.y;

            // The sizes come from the atlas UV rects passed in, so the normalized results below
            // land inside each sprite's own region of its texture.
            float uvWidth = uv0.z - uv0.x;
            float uvHeight = uv0.w - uv0.y;
            float uv1Width = uv1.z - uv1.x;
            float uv1Height = uv1.w - uv1.y;

            correctUV(ref _uv0, uvWidth, uvHeight, uv0.x, uv0.y);
            correctUV(ref _uv1, uv1Width, uv1Height, uv1.x, uv1.y);

            correctUV(ref outer0, uvWidth, uvHeight, uv0.x, uv0.y);
            correctUV(ref outer1, uv1Width, uv1Height, uv1.x, uv1.y);

            correctUV(ref inner0, uvWidth, uvHeight, uv0.x, uv0.y);
            correctUV(ref inner1, uv1Width, uv1Height, uv1.x, uv1.y);

            // The nine cells follow: bottom row left to right, then middle row, then top row.
            // Columns are bounded by outer.x, Vinner.x, Vinner.z and outer.z; rows by outer.y,
            // Vinner.y, Vinner.w and outer.w.
            Vector4 v = new Vector4(outer.x, outer.y, Vinner.x, Vinner.y);
            Vector4 lUV0 = new Vector4(_uv0.x, _uv0.y, outer0.x, outer0.y);
            Vector4 lUV1 = new Vector4(_uv1.x, _uv1.y, outer1.x, outer1.y);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(Vinner.x, outer.y, Vinner.z, Vinner.y);
            lUV0 = new Vector4(inner0.x, _uv0.y, inner0.z, outer0.y);
            lUV1 = new Vector4(inner1.x, _uv1.y, inner1.z, outer1.y);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(Vinner.z, outer.y, outer.z, Vinner.y);
            lUV0 = new Vector4(outer0.z, _uv0.y, _uv0.z, outer0.y);
            lUV1 = new Vector4(outer1.z, _uv1.y, _uv1.z, outer1.y);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(outer.x, Vinner.y, Vinner.x, Vinner.w);
            lUV0 = new Vector4(_uv0.x, inner0.y, outer0.x, inner0.w);
            lUV1 = new Vector4(_uv1.x, inner1.y, outer1.x, inner1.w);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(Vinner.x, Vinner.y, Vinner.z, Vinner.w);
            lUV0 = new Vector4(inner0.x, inner0.y, inner0.z, inner0.w);
            lUV1 = new Vector4(inner1.x, inner1.y, inner1.z, inner1.w);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(Vinner.z, Vinner.y, outer.z, Vinner.w);
            lUV0 = new Vector4(outer0.z, inner0.y, _uv0.z, inner0.w);
            lUV1 = new Vector4(outer1.z, inner1.y, _uv1.z, inner1.w);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(outer.x, Vinner.w, Vinner.x, outer.w);
            lUV0 = new Vector4(_uv0.x, outer0.w, outer0.x, _uv0.w);
            lUV1 = new Vector4(_uv1.x, outer1.w, outer1.x, _uv1.w);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(Vinner.x, Vinner.w, Vinner.z, outer.w);
            lUV0 = new Vector4(inner0.x, outer0.w, inner0.z, _uv0.w);
            lUV1 = new Vector4(inner1.x, outer1.w, inner1.z, _uv1.w);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(Vinner.z, Vinner.w, outer.z, outer.w);
            lUV0 = new Vector4(outer0.z, outer0.w, _uv0.z, _uv0.w);
            lUV1 = new Vector4(outer1.z, outer1.w, _uv1.z, _uv1.w);
            addQuad(vh, color32, v, lUV0, lUV1);
        }

        /// <summary>
        /// Used when at most one channel scrolls. The rect is split once per axis, at 1 - offset of
        /// the scrolling channel (the image if both would qualify), into four quads. The scrolling
        /// channel's UV range is swapped across the split, while a Window channel stays continuous
        /// across it. When neither channel scrolls the split sits at the rect's lower-left corner,
        /// leaving three zero-size quads.
        /// </summary>
        private void addQuad(VertexHelper vh,
                Vector4 outer,
                Vector4 uv0, Vector4 uv1,
                Vector2 offset0, Vector2 offset1,
                UVAnimMode mode0, UVAnimMode mode1, Color32 color32)
        {

            float outerWidth = outer.z - outer.x;
            float outerHeight = outer.w - outer.y;

            Vector2 offset;
            if (mode0 == UVAnimMode.Scroll)
                offset = Vector2.one - offset0;
            else if (mode1 == UVAnimMode.Scroll)
                offset = Vector2.one - offset1;
            else
                offset = Vector2.zero;

            float uvWidth = uv0.z - uv0.x;
            float uvHeight = uv0.w - uv0.y;
            float uv1Width = uv1.z - uv1.x;
            float uv1Height = uv1.w - uv1.y;

            Vector4 inner0, inner1;
            // The wrapped offset is added directly to the atlas UVs, so the whole range slides.
            // inner is the UV at the split point, and x equals z there, so both sides join with no
            // seam.
            if (mode0 == UVAnimMode.Window)
            {
                uv0 += new Vector4(offset0.x, offset0.y, offset0.x, offset0.y);
                inner0.x = uvWidth * offset.x + uv0.x;
                inner0.y = uvHeight * offset.y + uv0.y;
                inner0.z = inner0.x;
                inner0.w = inner0.y;
            }
            else
            {
                // For Scroll, inner holds the range end for the pieces before the split and the
                // range start for those after it. uv0 collapses to the point start + width *
                // offset, where the texture begins at the left and ends at the right.
                inner0.x = uv0.z;
                inner0.y = uv0.w;
                inner0.z = uv0.x;
                inner0.w = uv0.y;

                // The original start is saved first, because uv0.x is overwritten before uv0.y is
                // computed.
                float x = uv0.x;
                float y = uv0.y;
                uv0.x = uvWidth * offset0.x + x;
                uv0.y = uvHeight * offset0.y + y;
                uv0.z = uv0.x;
                uv0.w = uv0.y;
            }

            if (mode1 == UVAnimMode.Window)
            {
                uv1 += new Vector4(offset1.x, offset1.y, offset1.x, offset1.y);
                inner1.x = uv1Width * offset.x + uv1.x;
                inner1.y = uv1Height * offset.y + uv1.y;
                inner1.z = inner1.x;
                inner1.w = inner1.y;
            }
            else
            {
                inner1.x = uv1.z;
                inner1.y = uv1.w;
                inner1.z = uv1.x;
                inner1.w = uv1.y;

                float x = uv1.x;
                float y = uv1.y;
                uv1.x = uv1Width * offset1.x + x;
                uv1.y = uv1Height * offset1.y + y;
                uv1.z = uv1.x;
                uv1.w = uv1.y;
            }

            // Converts the normalized split into a position inside the outer rect; offset is
            // reused here as a position.
            offset.x = outerWidth * offset.x + outer.x;
            offset.y = outerHeight * offset.y + outer.y;

            // Quads are built in order bottom-left, bottom-right, top-left, top-right around the
            // split point.
            Vector4 v = new Vector4(outer.x, outer.y, offset.x, offset.y);
            Vector4 lUV0 = new Vector4(uv0.x, uv0.y, inner0.x, inner0.y);
            Vector4 lUV1 = new Vector4(uv1.x, uv1.y, inner1.x, inner1.y);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(offset.x, outer.y, outer.z, offset.y);
            lUV0 = new Vector4(inner0.z, uv0.y, uv0.z, inner0.y);
            lUV1 = new Vector4(inner1.z, uv1.y, uv1.z, inner1.y);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(outer.x, offset.y, offset.x, outer.w);
            lUV0 = new Vector4(uv0.x, inner0.w, inner0.x, uv0.w);
            lUV1 = new Vector4(uv1.x, inner1.w, inner1.x, uv1.w);
            addQuad(vh, color32, v, lUV0, lUV1);

            v = new Vector4(offset.x, offset.y, outer.z, outer.w);
            lUV0 = new Vector4(inner0.z, inner0.w, uv0.z, uv0.w);
            lUV1 = new Vector4(inner1.z, inner1.w, uv1.z, uv1.w);
            addQuad(vh, color32, v, lUV0, lUV1);
        }

        #region From Image.cs

        /// <summary>
        /// Like the sprite's outer UV, but widened by the sprite's padding. For example, on a
        /// 512-wide texture, xMin 100 with padding 4 gives 96/512.
        /// </summary>
        private static Vector4 GetNoPaddingOuterUV(Sprite sprite)
        {
            var spriteRect = sprite.textureRect;
            var spritePadding = DataUtility.GetPadding(sprite);
            var spriteWidth = 1 / (float)sprite.texture.width;
            var spriteHeight = 1 / (float)sprite.texture.height;
            var outer = new Vector4();
            outer.x = (spriteRect.xMin - spritePadding.x) * spriteWidth;
            outer.y = (spriteRect.yMin - spritePadding.y) * spriteHeight;
            outer.z = (spriteRect.xMax + spritePadding.z) * spriteWidth;
            outer.w = (spriteRect.yMax + spritePadding.w) * spriteHeight;
            return outer;
        }


        /// <summary>
        /// Generate vertices for a simple Image.
        /// </summary>
        private void GenerateSimpleSprite(VertexHelper vh, bool lPreserveAspect)
        {
            var sprite = overrideSprite;
            var mask = overrideMask;

            Vector4 v;

            // The sprite sets the rect; the mask is used only when there is no sprite.
            if (null != sprite)
            {
                var padding = DataUtility.GetPadding(sprite);
                v = GetDrawingDimensions(lPreserveAspect, sprite, padding);
            }
            else if (null != mask)
            {
                var padding = DataUtility.GetPadding(mask);
                v = GetDrawingDimensions(lPreserveAspect, mask, padding);
            }
            else
            {
                v = GetDrawingDimensions(lPreserveAspect, null, Vector4.zero);
            }

            Vector2 offsetUV0;
            Vector2 offsetUV1;

            // Both offsets are wrapped before they are used, because the split maths assumes
            // values in [0,1).
            offsetUV0.x = roundRepeatUV(m_ImageOffset.x);
            offsetUV0.y = roundRepeatUV(m_ImageOffset.y);
            offsetUV1.x = roundRepeatUV(m_MaskOffset.x);
            offsetUV1.y = roundRepeatUV(m_MaskOffset.y);

            // A missing sprite or mask is treated as Window, so a channel with zero UVs never
            // produces a split.
            UVAnimMode Mode0 = (null == sprite) ? UVAnimMode.Window : m_imageUVAnimMode;
            UVAnimMode Mode1 = (null == mask) ? UVAnimMode.Window : m_maskUVAnimMode;

            Vector4 uv0 = null != sprite ? DataUtility.GetOuterUV(sprite) : Vector4.zero;
            Vector4 uv1 = null != mask ? DataUtility.GetOuterUV(mask) : Vector4.zero;

            Color32 color32 = color;
            vh.Clear();

            // The nine-cell path runs only when both effective modes are Scroll. Otherwise the
            // four-quad path receives the serialized modes.
            if (Mode0 != UVAnimMode.Scroll || Mode1 != UVAnimMode.Scroll)
            {
                addQuad(vh, v, uv0, uv1, offsetUV0, offsetUV1, m_imageUVAnimMode, m_maskUVAnimMode, color32);
            }
            else
            {
                addQuad(vh, v, uv0, uv1, offsetUV0, offsetUV1, color32);
            }
        }

        private static void correctUV(ref Vector4 uvrect, float width, float height, float x, float y, Vector2 uvclip)
        {
            uvrect.x = width * uvrect.x + x;
            uvrect.y = height * uvrect.y + y;
            uvrect.z = width * uvrect.z + x;
            uvrect.w = height * uvrect.w + y;
        }

        /// <summary>
        /// Tiles the area between the borders with copies of the sprite (or the mask when there is
        /// no sprite), sized from its unbordered middle. Every tile is drawn through the nine-cell
        /// path, so both channels wrap by their offsets inside each tile. The border areas
        /// themselves get no geometry.
        /// </summary>
        private void GenerateTiledSprite(VertexHelper toFill)
        {
            var sprite = overrideSprite;
            var mask = overrideMask;

            Vector4 v;

            if (null != sprite)
            {
                // Padding is ignored here, and v is only a holder: its four values are overwritten
                // for every tile below.
                v = GetDrawingDimensions(preserveAspect, sprite, Vector4.zero);
            }
            else
            {
                v = GetDrawingDimensions(preserveAspect, mask, Vector4.zero);
            }

            // Padding-expanded UVs are used so a tile maps over the sprite's full untrimmed rect.
            var uv0 = (null != sprite) ? GetNoPaddingOuterUV(sprite) : Vector4.zero;
            var uv1 = null != mask ? GetNoPaddingOuterUV(mask) : Vector4.zero;

            Vector2 spriteSize;
            Vector4 border;
            float unitScale;

            // Sizes and borders come from the sprite if there is one, otherwise from the mask with
            // its own pixels-per-unit scale.
            if (null != sprite)
            {
                spriteSize = sprite.rect.size;
                border = sprite.border;
                unitScale = 1f / pixelsPerUnit;
            }
            else if (null != mask)
            {
                spriteSize = mask.rect.size;
                border = mask.border;
                unitScale = 1f / maskPixelsPerUnit;
            }
            else
            {
                spriteSize = Vector2.one * 100;
                border = Vector4.zero;
                unitScale = 1f / pixelsPerUnit;
            }

            var clipRect = GetPixelAdjustedRect();

            // The tile size is the sprite size minus its left/right (or bottom/top) borders, in
            // canvas units. For example, a 100-pixel sprite with borders 10 and 10 at unitScale 1
            // gives 80.
            float tileWidth = (spriteSize.x - border.x - border.z) * unitScale;
            float tileHeight = (spriteSize.y - border.y - border.w) * unitScale;

            // Borders are converted to units first, then shrunk if they do not fit the rect.
            border = GetAdjustedBorders(border * unitScale, clipRect);

            Vector2 uvwh0 = new Vector2(uv0.x, uv0.y);
            Vector2 uv1wh0 = new Vector2(uv0.z, uv0.w);

            Vector2 uvwh1 = new Vector2(uv1.x, uv1.y);
            Vector2 uv1wh1 = new Vector2(uv1.z, uv1.w);

            // These bounds are relative to the rect's corner; clipRect.position is added back when
            // the vertices are set.
            var xMin = border.x;
            var xMax = clipRect.width - border.z;
            var yMin = border.y;
            var yMax = clipRect.height - border.w;

            Color32 color32 = color;
            Vector2 offsetUV0;
            Vector2 offsetUV1;

            offsetUV0.x = roundRepeatUV(m_ImageOffset.x);
            offsetUV0.y = roundRepeatUV(m_ImageOffset.y);
            offsetUV1.x = roundRepeatUV(m_MaskOffset.x);
            offsetUV1.y = roundRepeatUV(m_MaskOffset.y);

            toFill.Clear();

            // A sprite made only of borders has no middle, so one tile spans the whole inner area.
            if (tileWidth <= 0)
                tileWidth = xMax - xMin;

            if (tileHeight <= 0)
                tileHeight = yMax - yMin;

            // A tile that would pass the last row or column is cut off and its UV end is pulled in
            // by the same ratio. For example, 30 units left of a 40-unit tile gives ratio 0.75, so
            // the tile shows the first three quarters of the texture range.
            for (var y1 = yMin; y1 < yMax; y1 += tileHeight)
            {
                var y2 = y1 + tileHeight;
                if (y2 > yMax)
                {
                    var clippedRatio = (yMax - y1) / (y2 - y1);
                    uv0.w = uvwh0.y + (uv1wh0.y - uvwh0.y) * clippedRatio;
                    uv1.w = uvwh1.y + (uv1wh1.y - uvwh1.y) * clippedRatio;
                    y2 = yMax;
                }
                // The horizontal UV end is reset for each row, because the previous row's last
                // column may have clipped it.
                uv0.z = uv1wh0.x;
                uv1.z = uv1wh1.x;
                v.y = y1 + clipRect.position.y;
                v.w = y2 + clipRect.position.y;

                for (var x1 = xMin; x1 < xMax; x1 += tileWidth)
                {
                    v.x = x1 + clipRect.position.x;
                    var x2 = x1 + tileWidth;
                    if (x2 > xMax)
                    {
                        var clippedRatio = (xMax - x1) / (x2 - x1);
                        uv0.z = uvwh0.x + (uv1wh0.x - uvwh0.x) * clippedRatio;
                        uv1.z = uvwh1.x + (uv1wh1.x - uvwh1.x) * clippedRatio;
                        x2 = xMax;
                    }

                    v.z = x2 + clipRect.position.x;
                    // Each tile passes its own rect and UV ranges, and all tiles use the same
                    // wrapped offsets.
                    addQuad(toFill, v, uv0, uv1, offsetUV0, offsetUV1, color32);
                }
            }
        }
        #endregion
        #endregion
    }
}
