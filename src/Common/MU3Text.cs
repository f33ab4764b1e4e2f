// MU3UI Addon 'MU3Text'
//
// UnityEngine.UI.Textの以下の機能を修正、追加しています。
//- 横幅を超えたときの表示(Fit: 縮小表示、Scroll: 横スクロール表示)

using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Events;

namespace CardMaker.Common
{
    /// <summary>
    /// MU3 UI用のText.
    /// </summary>
    [AddComponentMenu("MU3UI/MU3Text", 10)]
    public class MU3Text : Text
    {
        //
        // static
        //

        /// <summary>
        /// Default Material.
        /// </summary>
        protected static Material s_DefaultMU3UI = null;

        /// <summary>
        /// Default Material.
        /// </summary>
        public static Material defaultMU3Material
        {
            // Created lazily on first use and then shared by every MU3Text through the static
            // field.
            get
            {
                if (s_DefaultMU3UI == null)
                {
                    s_DefaultMU3UI = new Material(Shader.Find("MU3/UI/Default"));
                }
                return s_DefaultMU3UI;
            }
        }

        /// <summary>
        /// 横長をはみ出したときの文字表示
        /// </summary>
        public enum HorizontalOverflowEx
        {
            /// <summary>
            /// フィルタしない
            /// </summary>
            None = 0,
            /// <summary>
            /// 矩形に合わせて文字を縮小する
            /// </summary>
            Fit,
            /// <summary>
            /// 矩形からはみ出した文字を横スクロールで表示する
            /// </summary>
            Scroll,
        };

        [SerializeField]
        private HorizontalOverflowEx _horizontalOverflowEx;

        /// <summary>
        /// Gap between scroll repeats, in font-size units; a negative value makes the gap equal to
        /// the rect width instead.
        /// </summary>
        [SerializeField]
        private int _scrollCharaSpace = 3;

        /// <summary>
        /// Seconds to hold still before scrolling begins; it is only applied again when resetScroll
        /// runs.
        /// </summary>
        [SerializeField]
        private float _scrollWaitTime = 1.0f;
        [SerializeField]
        private float _scrollSpeed = 50.0f;

        /// <summary>
        /// Time left before scrolling starts, counting down in Update.
        /// </summary>
        private float _scrollWait;
        /// <summary>
        /// Current scroll distance; Update wraps it into the range 0 to scrollRoundLength.
        /// </summary>
        private float _scrollHorizontal;

        public HorizontalOverflowEx horizontalOverflowEx
        {
            get { return _horizontalOverflowEx; }
            set { _horizontalOverflowEx = value; }
        }

        /// <summary>
        /// Material most recently obtained from MU3UIMaterial.Add; it is handed back to Remove when
        /// replaced or on disable.
        /// </summary>
        private Material _material;

        //
        // private UIVetexを溜めておくバッファ (参照するだけのテンポラリバッファ)
        //
        private readonly UIVertex[] m_TempVerts = new UIVertex[4];

        //
        // Material管理.
        //
        public override Material defaultMaterial
        {
            get { return defaultMU3Material; }
        }

        /// <summary>
        /// While scrolling, this first counts down _scrollWait, then advances the offset by speed
        /// times frame time. Example: text 300 wide with a 72 gap gives a round of 372, so an
        /// offset of 380 wraps to 8. SetVerticesDirty makes OnPopulateMesh redraw at the new
        /// offset.
        /// </summary>
        public void Update()
        {
            if (isScrolling)
            {
                if (_scrollWait > 0.0f)
                {
                    _scrollWait -= Time.deltaTime;
                }
                else
                {
                    _scrollHorizontal += _scrollSpeed * Time.deltaTime;
                    while (scrollRoundLength < _scrollHorizontal)
                    {
                        _scrollHorizontal -= scrollRoundLength;
                    }

                    SetVerticesDirty();
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Starting each enable from offset 0 with the full wait; the callback repeats this
            // whenever the layout is marked dirty.
            resetScroll();
            RegisterDirtyLayoutCallback(resetScroll);
        }

        protected override void OnDisable()
        {
            // Unregistering first stops the disabled component from being reset by layout changes.
            UnregisterDirtyLayoutCallback(resetScroll);
            base.OnDisable();
            // Clearing _material after Remove keeps GetModifiedMaterial from removing it a second
            // time.
            MU3UIMaterial.Remove(_material);
            _material = null;
        }

        public void resetScroll()
        {
            _scrollWait = _scrollWaitTime;
            _scrollHorizontal = 0.0f;
        }

        //
        // フォントの拡大率
        //
        private Vector2 getRenderingScale(bool enableFit)
        {
            Vector2 scale = new Vector2(1.0f, 1.0f);

            // Only non-dynamic fonts are scaled, by fontSize over lineHeight. Example: lineHeight
            // 32 and fontSize 24 give 0.75 on both axes.
            if ((font != null) && (!font.dynamic) && (0 < font.lineHeight) && (0.0f < fontSize))
            {
                scale *= (float)fontSize / font.lineHeight;
            }

            // In Fit mode, x is replaced outright with rect width over preferredWidth, so the font
            // ratio no longer applies on x. Example: width 200 and preferredWidth 400 give 0.5.
            if (enableFit && isFitHorizontal)
            {
                scale.x = rectTransform.rect.width / preferredWidth;
            }

            return scale;
        }

        //
        // フォントサイズ
        //
        private float renderingFontSize
        {
            get
            {
                float size = 1.0f;
                if (null != font)
                {
                    // A fontSize of 0 or below falls back to the font's lineHeight; with no font
                    // the size is 1.
                    size = (0 < fontSize) ? fontSize : font.lineHeight;
                }
                return size;
            }
        }


        //
        // extension to rectTransform
        //
        /// <summary>
        /// テキストサイズ
        /// </summary>
        public float renderingPreferredWidth
        {
            get
            {
                // Uses the unfitted scale, so this is the natural drawn width that Fit and Scroll
                // compare against the rect.
                return preferredWidth * getRenderingScale(false).x;
            }
        }

        //
        // ステータス
        //
        private bool isFitHorizontal
        {
            get
            {
                // Fit applies only while the natural width exceeds the rect; narrower text keeps
                // its normal scale.
                if (_horizontalOverflowEx == HorizontalOverflowEx.Fit)
                {
                    if (rectTransform.rect.width < renderingPreferredWidth)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private bool isScrolling
        {
            get
            {
                // Scroll mode with text that fits does not scroll, so Update, alignment and
                // clipping all behave as plain text.
                if (_horizontalOverflowEx == HorizontalOverflowEx.Scroll)
                {
                    if (rectTransform.rect.width < renderingPreferredWidth)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        private float scrollSpace
        {
            get
            {
                if (0 <= _scrollCharaSpace)
                {
                    return _scrollCharaSpace * renderingFontSize;
                }
                return rectTransform.rect.width;
            }
        }
        private float scrollRoundLength
        {
            get
            {
                // Distance between the start of one copy of the text and the start of the next;
                // Update wraps the offset by it.
                return renderingPreferredWidth + scrollSpace;
            }
        }


        //
        // 横スクロール時、テキストの左寄せ、右寄せが動かないように、中央で描画する
        //
        private TextAnchor alignmentForDraw
        {
            get
            {
                TextAnchor anchor = alignment;
                // Center and right anchors become the left anchor of the same row, so overflowing
                // text starts at the rect's left edge and the scroll offset moves it from there;
                // left anchors are unchanged.
                if (isScrolling)
                {
                    switch (anchor)
                    {
                        case TextAnchor.UpperCenter:
                        case TextAnchor.UpperRight:
                            anchor = TextAnchor.UpperLeft;
                            break;
                        case TextAnchor.MiddleCenter:
                        case TextAnchor.MiddleRight:
                            anchor = TextAnchor.MiddleLeft;
                            break;
                        case TextAnchor.LowerCenter:
                        case TextAnchor.LowerRight:
                            anchor = TextAnchor.LowerLeft;
                            break;
                    }
                }
                return anchor;
            }
        }

        //
        // 頂点情報
        //
        private enum VertexState
        {
            /// <summary>
            /// Clip state for the current vertex pair: In or OutMin/OutMax after the first vertex
            /// of a pair, OutAll once both vertices of a pair fall beyond the same edge.
            /// </summary>
            None,
            In,
            OutMin,
            OutMax,
            OutAll,
        }

        private void cutOnEdgeX(ref UIVertex vertexToCut, UIVertex vertexOrigin, float xEdge)
        {
            // Slides vertexToCut toward vertexOrigin until x reaches xEdge, lerping uv0 by the
            // same fraction so the glyph is cropped, not squeezed. Example: origin at 90, vertex
            // at 110, edge at 100 gives 0.5.
            float interpolate = (xEdge - vertexOrigin.position.x) / (vertexToCut.position.x - vertexOrigin.position.x);
            vertexToCut.uv0 = Vector2.Lerp(vertexOrigin.uv0, vertexToCut.uv0, interpolate);
            vertexToCut.position = Vector2.Lerp(vertexOrigin.position, vertexToCut.position, interpolate);
        }

        /// <summary>
        /// Takes the generated vertices four at a time as glyph quads, then scales, offsets and
        /// optionally clips them to the rect's x span before adding each quad.
        /// </summary>
        private void registerVertices(VertexHelper vertexHelper, System.Collections.Generic.IList<UIVertex> vertices, Vector2 scale, Vector2 offset, bool isClipOnRect)
        {
            bool doOffset = (offset != Vector2.zero);
            // Folding in 1/pixelsPerUnit turns generator pixels into rect units. Example: scale
            // 0.75 with pixelsPerUnit 2 becomes 0.375.
            scale *= (1.0f / pixelsPerUnit);
            VertexState vertexState = VertexState.None;

            // 頂点情報を登録
            int vertexCount = vertices.Count - 4;
            // The final four entries of the list are skipped; with fewer than four vertices, the
            // loop body never runs.
            for (int i = 0; i < vertexCount; ++i)
            {
                // Position within the quad; states are judged in pairs (0,1) and (2,3), so a cut
                // always happens at index 1 or 3 and upper - 1 stays in range.
                int upper = (i & 3);

                // オーバーしていないかチェック
                if (VertexState.OutAll != vertexState)
                {
                    // 頂点情報を詰める
                    m_TempVerts[upper] = vertices[i];
                    m_TempVerts[upper].position.x *= scale.x;
                    m_TempVerts[upper].position.y *= scale.y;

                    if (doOffset)
                    {
                        m_TempVerts[upper].position.x += offset.x;
                        m_TempVerts[upper].position.y += offset.y;
                    }

                    // 横の矩形から飛び出している場合
                    if (isClipOnRect)
                    {
                        float left = rectTransform.rect.xMin;
                        float right = rectTransform.rect.xMax;

                        // 左に飛び出してる
                        if (m_TempVerts[upper].position.x < left)
                        {
                            switch (vertexState)
                            {
                                case VertexState.None: vertexState = VertexState.OutMin; break;
                                // The first vertex was inside and this one is past the left edge,
                                // so this vertex is pulled back onto the edge.
                                case VertexState.In: cutOnEdgeX(ref m_TempVerts[upper], m_TempVerts[upper - 1], left); vertexState = VertexState.None; break;
                                case VertexState.OutMin: vertexState = VertexState.OutAll; break;
                                // The pair straddles the rect from right to left, so both vertices
                                // are kept as they are.
                                case VertexState.OutMax: vertexState = VertexState.None; break;
                            }
                        }
                        // 右に飛び出してる
                        else if (right < m_TempVerts[upper].position.x)
                        {
                            switch (vertexState)
                            {
                                case VertexState.None: vertexState = VertexState.OutMax; break;
                                case VertexState.In: cutOnEdgeX(ref m_TempVerts[upper], m_TempVerts[upper - 1], right); vertexState = VertexState.None; break;
                                case VertexState.OutMin: vertexState = VertexState.None; break;
                                case VertexState.OutMax: vertexState = VertexState.OutAll; break;
                            }
                        }
                        // 飛び出てない
                        else
                        {
                            switch (vertexState)
                            {
                                case VertexState.None: vertexState = VertexState.In; break;
                                case VertexState.In: vertexState = VertexState.None; break;
                                // The earlier vertex was left of the rect and this one is inside,
                                // so the earlier vertex is cut back to the left edge.
                                case VertexState.OutMin: cutOnEdgeX(ref m_TempVerts[upper - 1], m_TempVerts[upper], left); vertexState = VertexState.None; break;
                                case VertexState.OutMax: cutOnEdgeX(ref m_TempVerts[upper - 1], m_TempVerts[upper], right); vertexState = VertexState.None; break;
                            }
                        }
                    }
                }

                // 1ポリゴン分行った時点で頂点情報を登録かどうか判断
                if (3 == upper)
                {
                    // A quad is dropped when some pair lay wholly beyond one edge; such a quad is
                    // fully outside the rect.
                    if (VertexState.OutAll != vertexState)
                    {
                        vertexHelper.AddUIVertexQuad(m_TempVerts);
                    }
                    // 次の新規ポリゴンに備えてリセット
                    vertexState = VertexState.None;
                }
            }
        }

        //
        // UnityEngine.UIのオーバーライド
        //
        /// <summary>
        /// Fit時の縮小、Scroll時の横スクロールと矩形外のカットを追加。
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            // With no font nothing is generated and the earlier mesh is left as it was; this
            // return comes before the callback flag is set, so the flag is not left on.
            if (font == null)
            {
                return;
            }

            // We don't care if we the font Texture changes while we are doing our Update.
            // The end result of cachedTextGenerator will be valid for this instance.
            // Otherwise we can get issues like Case 619238.
            m_DisableFontTextureRebuiltCallback = true;

            // テキストを設定した矩形サイズを算出
            Vector2 anchorToSize = rectTransform.rect.size;

            // 拡大率の算出
            Vector2 renderingScale = getRenderingScale(true);

            // Dividing by the scale lets the generator lay out in unscaled units that
            // registerVertices scales back. Example: a 200 by 40 rect with scale (0.5, 0.75) is
            // laid out as 400 by about 53.3.
            anchorToSize.x /= renderingScale.x;
            anchorToSize.y /= renderingScale.y;

            // テキスト描画の設定
            TextGenerationSettings settings = GetGenerationSettings(anchorToSize);
            settings.textAnchor = alignmentForDraw;

            // Wrapping or best-fit shrinking would change the line that the fit scale and scroll
            // width were measured from, so both are turned off in these modes.
            if (isScrolling || isFitHorizontal)
            {
                settings.horizontalOverflow = HorizontalWrapMode.Overflow;
                settings.resizeTextForBestFit = false;
            }

            // テキスト生成
            cachedTextGenerator.Populate(text, settings);

            // ピボットのポジション設定
            var rect = this.rectTransform.rect;
            var anchorPivot = GetTextAnchorPivot(this.alignmentForDraw);
            Vector2 pivotPos = Vector2.zero;
            pivotPos.x = Mathf.Lerp(rect.xMin, rect.xMax, anchorPivot.x);
            pivotPos.y = Mathf.Lerp(rect.yMin, rect.yMax, anchorPivot.y);
            // Only the sub-pixel snap of the pivot is kept as an offset; the generator already
            // placed the text relative to the pivot.
            Vector2 drawOffset = PixelAdjustPoint(pivotPos) - pivotPos;

            // 頂点情報の設定
            System.Collections.Generic.IList<UIVertex> verts = cachedTextGenerator.verts;
            Vector2 scrollingOffset = drawOffset;
            if (isScrolling)
            {
                scrollingOffset.x -= _scrollHorizontal;
            }
            // Clearing once before both passes lets the scroll pass append a second copy to the
            // same mesh.
            toFill.Clear();
            registerVertices(toFill, verts, renderingScale, scrollingOffset, isScrolling);

            if (isScrolling)
            {
                // A second copy one round length to the right enters as the first leaves on the
                // left. Example: with a round of 372 and offset 100, the copies start at -100 and
                // 272.
                scrollingOffset.x += renderingPreferredWidth + scrollSpace;
                registerVertices(toFill, verts, renderingScale, scrollingOffset, isScrolling);
            }

            // Restores font-texture rebuild notifications now that the generated vertices have
            // been copied.
            m_DisableFontTextureRebuiltCallback = false;
        }

        public override Material GetModifiedMaterial(Material baseMaterial)
        {
            Material material = base.GetModifiedMaterial(baseMaterial);

            // Dynamic fonts keep the base material unchanged, and any _material held from an
            // earlier call stays as it is.
            if ((font != null) && (!font.dynamic))
            {
                // ダイナミックフォントでない場合は専用マテリアルを使用する
                MU3UIMaterial.Settings settings = new MU3UIMaterial.Settings(ColorControl.None, 00.0f, BlendControl.Normal, true);

                Material dynamicMaterial = MU3UIMaterial.Add(material, settings);
                // The new material is added before the old one is removed; _material then tracks
                // it for the next call and for OnDisable.
                MU3UIMaterial.Remove(_material);
                _material = dynamicMaterial;
                material = _material;
            }

            return material;
        }
    }
}
