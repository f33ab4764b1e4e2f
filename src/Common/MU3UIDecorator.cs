/*
 * Gives a UI Graphic its material and recolors its vertices. On enable it swaps the stock UI
 * material for MU3UIMaterial.defaultMaterial and records the swap so that disable can undo it.
 * Both enable and disable mark the material dirty, so Unity calls GetModifiedMaterial again. That
 * method builds Settings from the serialized fields and, when they call for a material of its own,
 * gets one from MU3UIMaterial.Add and keeps it in _material until it is replaced or handed to
 * Remove on disable. ModifyMesh(VertexHelper) paints every vertex with the stored vertex color
 * times the graphic's color.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.Common
{
    /// <summary>
    /// UIデコレータ
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [AddComponentMenu("MU3UI/MU3UIDecorator", 13)]
    [ExecuteInEditMode]
    public class MU3UIDecorator
        : UnityEngine.EventSystems.UIBehaviour
        , IMaterialModifier
        , IMeshModifier
    {
        [SerializeField]
        private bool _saturateControl;
        [SerializeField]
        private float _saturateStrength;
        [SerializeField]
        private BlendControl _blendControl;
        [SerializeField]
        private bool _colorAsAlpha;

        /// <summary>
        /// Set only when OnEnable replaced the default UI material, so OnDisable leaves a material
        /// assigned by someone else untouched.
        /// </summary>
        private bool _restoreMaterial;
        /// <summary>
        /// Material last obtained from MU3UIMaterial.Add; it is passed to Remove when replaced and
        /// on disable, then cleared.
        /// </summary>
        private Material _material;

        /// <summary>
        /// 適用する頂点カラー
        /// </summary>
        private Color _vertexColor = Color.white;

        /// <summary>
        /// Graphic
        /// </summary>
        [NonSerialized]
        private Graphic m_Graphic;

        #region プロパティ
        /// <summary>
        /// UI.Graphic component.
        /// </summary>
        public Graphic graphic
        {
            get { return this.m_Graphic ?? (this.m_Graphic = this.GetComponent<Graphic>()); }
        }

        /// <summary>
        /// 適用する頂点カラー
        /// </summary>
        public Color VertexColor
        {
            set
            {
                _vertexColor = value;
            }
        }
        #endregion

        #region Unity 標準呼び出し
        protected override void OnEnable()
        {
            base.OnEnable();

            // Reset on every enable so that a swap recorded by an earlier enable cannot trigger a
            // restore now.
            this._restoreMaterial = false;
            if (this.graphic != null)
            {
                if(this.graphic.material == Graphic.defaultGraphicMaterial)
                {
                    _restoreMaterial = true;
                    this.graphic.material = MU3UIMaterial.defaultMaterial;
                }

                this.graphic.SetMaterialDirty();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (this.graphic != null)
            {
                if(_restoreMaterial)
                {
                    // Restores only while our default is still assigned; if another material was
                    // set in the meantime, it is kept.
                    if(this.graphic.material == MU3UIMaterial.defaultMaterial)
                    {
                        this.graphic.material = null;
                    }
                }

                this.graphic.SetMaterialDirty();
            }

            MU3UIMaterial.Remove(_material);
            _material = null;
        }

        protected override void OnDidApplyAnimationProperties()
        {
            if (this.graphic != null)
            {
                // Animation can change fields such as _saturateStrength, so the material is
                // requested again.
                this.graphic.SetMaterialDirty();
            }

            base.OnDidApplyAnimationProperties();
        }
        #endregion

        /// <summary>
        /// Return the modified material for this element.
        /// </summary>
        /// <param name="baseMaterial">Material that is before modification.</param>
        /// <returns>A material with modification and baseMaterial.</returns>
        public Material GetModifiedMaterial(Material baseMaterial)
        {
            var result = baseMaterial;

            // A false _saturateControl maps to ColorControl.None and true maps to
            // ColorControl.Saturation; strength, blend and color-as-alpha pass through as they
            // are.
            var settings = new MU3UIMaterial.Settings(
                _saturateControl ? ColorControl.Saturation : ColorControl.None,
                _saturateStrength,
                _blendControl,
                _colorAsAlpha);

            if(settings.needMyMaterial())
            {
                var tmp = MU3UIMaterial.Add(result, settings);
                MU3UIMaterial.Remove(_material);
                _material = tmp;
                result = _material;
            }

            // When the settings need no material of their own, baseMaterial is returned unchanged
            // and _material keeps its previous value.
            return result;
        }

        /// <summary>
        /// 参照を使用しない ModifyMesh を実装して下さいとのエラーを回避
        /// </summary>
        /// <param name="mesh"></param>
        public void ModifyMesh(Mesh mesh)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Modify the UI Mesh.
        /// </summary>
        public void ModifyMesh(VertexHelper verts)
        {
            // Componentwise product; for example, a vertex color of (1,1,1,0.5) with a graphic
            // color of (1,0,0,1) gives (1,0,0,0.5).
            Color color32 = _vertexColor * m_Graphic.color;

            // https://blogs.unity3d.com/jp/2015/06/19/ique-8-optimizing-ugui/
            // "Avoid GetComponent() inside OnPopulateMesh() or ModifyMesh()."
            // -> Origin オブジェクトの中で、GetComponent() を呼ぶのは止めましょう
            // と説明があり、List を外出しにする様に書かれていますが、Unity5.6で
            // VertexHelper に vertex 取得用 public API が用意された為、そちらに
            // 切り替えました
            int count = verts.currentVertCount;
            // One UIVertex is reused: each vertex is read by index, only its color is replaced,
            // and it is written back, so positions and UVs are kept.
            UIVertex vertex = new UIVertex();
            for (int i = 0; i < count; i++)
            {
                verts.PopulateUIVertex(ref vertex, i);
                vertex.color = color32;
                verts.SetUIVertex(vertex, i);
            }
        }
    }
}
