/*
 * Swaps the sprite and mask of a UI Image by a float pattern number, and blends between
 * neighbouring entries through mesh UVs. The integer part of a pattern number picks an entry of
 * _sprites or _masks, and the fraction moves the UV window toward the next entry. applyImage and
 * applyMask store a UV range and an offset/scale in fields and mark the vertices dirty, and
 * ModifyMesh then rewrites uv0 and uv1 of every vertex from those fields. The sprite and mask can
 * also be pushed to collected descendant Images, or the pattern numbers can be forwarded to child
 * MU3UIImageChanger components.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace CardMaker.Common
{
    /// <summary>
    /// 画像切り替え
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    [ExecuteInEditMode]
    [AddComponentMenu("MU3UI/MU3UIImageChanger", 14)]
    public class MU3UIImageChanger : BaseMeshEffect
    {
        /// <summary>MU3の画面が使うパターン番号 (画像群の添字)</summary>
        public enum Patterns { Pattern0 = 0, Pattern1 = 1, Non = 0, Kaika = 1, Tancho = 2 }
        /// <summary>トップメニューのボタン (印刷とガチャで同じ画像群)</summary>
        public enum TextureState { Default_0, Default_1, None, EnableNone, EnableGacha }
        /// <summary>ガチャのカード一覧のヘッダー (0:ピックアップ+セレクト 1:ピックアップ 2:セレクト の次)</summary>
        public enum GachaCardHeaderState { Select = 2, HaveCard = 3 }

        #region パラメーター
        /// <summary>切り替える画像群</summary>
        [SerializeField] private Sprite[] _sprites = null;
        /// <summary>有効パターン番号</summary>
        [SerializeField] private float _patternNo;
        /// <summary>画像自身にネイティブサイズを設定する</summary>
        [SerializeField] private bool _setNativeSize;

        /// <summary>切り替えるマスク群</summary>
        [SerializeField] private Sprite[] _masks = null;
        /// <summary>有効マスクパターン番号</summary>
        [SerializeField] private float _maskPatternNo;
        /// <summary>マスキング画像にネイティブサイズを設定する</summary>
        [SerializeField] private bool _setMaskNativeSize;

        /// <summary>対象とするグラフィック</summary>
        [SerializeField] private Graphic _targetGraphic = null;

        /// <summary>子要素の変更対象を再帰的に検出する</summary>
        [SerializeField] private bool _applyChildrenRecursive = false;

        /// <summary>子要素にパターン番号を適用する</summary>
        [SerializeField] private bool _applyChildrenPatternNo = false;

        /// <summary>マスクをパターン番号に従って0か1で分ける</summary>
        [SerializeField] private bool _roundMaskPatternNo = false;

        #endregion

        #region プロパティ

        /// <summary>
        /// Count of MU3UIMaskedImage entries kept at the end of _childrenTargets; the entries
        /// before them are plain Images.
        /// </summary>
        private int _numMaskChidrenTargets;
        /// <summary>
        /// Filled by updateChildrenTargets only when _applyChildrenRecursive is set and
        /// _applyChildrenPatternNo is not; otherwise it stays empty.
        /// </summary>
        private List<Image> _childrenTargets = new List<Image>();
        /// <summary>
        /// Last sprite and mask pushed to the children, so updateChildrenTargets removes only
        /// overrides that still equal what this component set.
        /// </summary>
        private Sprite _lastSetSpriteToChildren;
        private Sprite _lastSetMaskToChildren;

        /// <summary>
        /// UV range of the current entry plus the offset/scale toward the next one; the first pair
        /// feeds uv0 for the sprite, the _uvMask pair feeds uv1 for the mask. They start as full
        /// range with zero offset and unit scale until applyImage or applyMask runs.
        /// </summary>
        private Rect _uvRange = new Rect(0f, 0f, 1f, 1f);
        private Rect _uvOffsetScale = new Rect(0f, 0f, 1f, 1f);
        private Rect _uvMaskRange = new Rect(0f, 0f, 1f, 1f);
        private Rect _uvMaskOffsetScale = new Rect(0f, 0f, 1f, 1f);
        #endregion

        #region getter&setter

        public Graphic targetGraphic { get { return _targetGraphic; } }
        public Image image { get { return _targetGraphic as Image; } }

        /// <summary>現在の有効パターン</summary>
        public float patternNumber
        {
            get { return _patternNo; }
            // When the component is not active the value is only stored, and OnEnable applies it
            // later; forwarding to child changers happens only when _applyChildrenPatternNo is
            // set.
            set
            {
                _patternNo = value;
                if (_roundMaskPatternNo)
                {
                    _patternNo = Mathf.Round(_patternNo);
                }
                if (IsActive())
                {
                    applyImage();
                    if (_applyChildrenPatternNo)
                    {
                        applyChildrenPatternNo();
                    }
                }
            }
        }

        public int patternMax
        {
            get { return _sprites.Length; }
        }

        public float maskPatternNumber
        {
            get { return _maskPatternNo; }
            // Unlike patternNumber, this value is never rounded.
            set
            {
                _maskPatternNo = value;
                if (IsActive())
                {
                    applyMask();
                    if (_applyChildrenPatternNo)
                    {
                        applyChildrenPatternNo();
                    }
                }
            }
        }

		/// <summary>
		/// Sets and applies only this component's pattern, without rounding or forwarding to
		/// children; applyChildrenPatternNo calls it so the recursion is driven from the parent.
		/// </summary>
		public void setSelfPatternNumber(float value) 
		{
			_patternNo = value;
			if (IsActive())
			{
				applyImage();
			}
		}

		public void setSelfMaskPatternNumber(float value)
		{
			_maskPatternNo = value;
			if (IsActive())
			{
				applyMask();
			}
		}

        public int maskPatternMax
        {
            get { return _masks.Length; }
        }
        #endregion

        #region 機能

        /// <summary>
        /// UVレンジ変更の適用
        /// </summary>
        /// <param name="vh"></param>
        public override void ModifyMesh(VertexHelper vh)
        {
            // Each vertex gets uv0 remapped with the sprite's range and offset/scale and uv1 with
            // the mask's, using the values last stored by updateUVParams.
            UIVertex vertex = new UIVertex();

            for (int i = 0; i < vh.currentVertCount; i++)
            {
                vh.PopulateUIVertex(ref vertex, i);

                MU3UIOffsetScaleUV.calcUV(ref vertex.uv0, _uvRange, _uvOffsetScale);
                MU3UIOffsetScaleUV.calcUV(ref vertex.uv1, _uvMaskRange, _uvMaskOffsetScale);
				vh.SetUIVertex(vertex, i);
            }

            // graphic is the Graphic on this GameObject, which can differ from _targetGraphic. The
            // wrap mode is set on the texture object itself, so every user of that texture samples
            // with Repeat.
            if (graphic != null)
            {
                graphic.mainTexture.wrapMode = TextureWrapMode.Repeat;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // 画像コンポーネントが入っていなければ取得する
            if (_targetGraphic == null)
            {
                _targetGraphic = GetComponent<Graphic>();
            }

            updateChildrenTargets();
        }

        /// <summary>
        /// Animation writes the serialized pattern fields directly, bypassing the setters, so image
        /// and mask are reapplied here; unlike the setters this does not check IsActive.
        /// </summary>
        protected override void OnDidApplyAnimationProperties()
        {
            base.OnDidApplyAnimationProperties();
            applyImage();
            applyMask();
            if (_applyChildrenPatternNo)
            {
                applyChildrenPatternNo();
            }
        }

        /// <summary>
        /// 活性時
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            // 画像コンポーネントが入っていなければ取得する
            if (_targetGraphic == null)
            {
                _targetGraphic = GetComponent<Graphic>();
            }

            // clearImage empties _childrenTargets on disable, so the targets are collected again
            // before the sprite and mask are reapplied.
            updateChildrenTargets();
            applyImage();
            applyMask();
            if (_applyChildrenPatternNo)
            {
                applyChildrenPatternNo();
            }
        }

        /// <summary>
        /// 非活性時
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            // Setting the overrides to null lets this image and every collected child show their
            // own sprite again.
            clearImage();
        }

        /// <summary>
        /// 子ターゲットの更新
        /// </summary>
        void updateChildrenTargets()
        {
            // クリア
            if (0 < _childrenTargets.Count)
            {
                // Entries before countNonMask are plain Images and the rest are MU3UIMaskedImage,
                // in the order updateChildrenTargets builds.
                int countNonMask = _childrenTargets.Count - _numMaskChidrenTargets;
                // 非マスク画像の設定解除
                for (int i = 0; i <countNonMask; i++)
                {
                    // Only overrides still equal to the last sprite pushed by applyImage are
                    // removed, so an override set by other code stays.
                    if (_childrenTargets[i].overrideSprite == _lastSetSpriteToChildren)
                    {
                        _childrenTargets[i].overrideSprite = null;
                    }
                }
                // マスク画像の設定解除
                for (int i = countNonMask; i < _childrenTargets.Count; i++)
                {
                    if (_childrenTargets[i].overrideSprite == _lastSetSpriteToChildren)
                    {
                        _childrenTargets[i].overrideSprite = null;
                    }
                    var maskImage = _childrenTargets[i] as MU3UIMaskedImage;
                    if (maskImage.overrideMask == _lastSetMaskToChildren)
                    {
                        maskImage.overrideMask = null;
                    }
                }

                _lastSetSpriteToChildren = null;
                _lastSetMaskToChildren = null;
            }

            _childrenTargets.Clear();

            // With forwarding on, the list stays empty, so applyImage and applyMask change only
            // this object's own image.
            if (_applyChildrenPatternNo)
            {
                // パターン番号の転送はapplyChildrenPatternNoで行うので、子の検出はしない
                return;
            }

            // 子を検索
            if (_applyChildrenRecursive)
            {
                // GetComponentsInChildren collects the Image on this GameObject itself as well as
                // those on active descendants.
                GetComponentsInChildren(_childrenTargets);
            }
            // 非マスク/マスク画像でリストをソートし、対象数を記録
            _numMaskChidrenTargets = 0;
            int numValidChindrenTargets = _childrenTargets.Count;
            // Each masked image is swapped to the shrinking end and i is not advanced, because the
            // swapped-in entry is still unchecked. For example [A, M1, B, M2] becomes [A, M2, B,
            // M1], then [A, B, M2, M1], with _numMaskChidrenTargets 2.
            for (int i = 0; i < numValidChindrenTargets;)
            {
                if (_childrenTargets[i] is MU3UIMaskedImage)
                {
                    --numValidChindrenTargets;
                    var tmp = _childrenTargets[i];
                    _childrenTargets[i] = _childrenTargets[numValidChindrenTargets];
                    _childrenTargets[numValidChindrenTargets] = tmp;
                    ++_numMaskChidrenTargets;
                }
                else
                {
                    ++i;
                }
            }

        }

        /// <summary>
        /// 画像クリア
        /// </summary>
        void clearImage()
        {
            // 自身
            if (image != null)
            {
                image.overrideSprite = null;
            }

            // 子要素
            if (0 < _childrenTargets.Count)
            {
                int countNonMask = _childrenTargets.Count - _numMaskChidrenTargets;
                // 非マスク画像の設定解除
                for (int i = 0; i < countNonMask; i++)
                {
                    _childrenTargets[i].overrideSprite = null;
                }
                // マスク画像の設定解除
                for (int i = countNonMask; i < _childrenTargets.Count; i++)
                {
                    _childrenTargets[i].overrideSprite = null;
                    var maskImage = _childrenTargets[i] as MU3UIMaskedImage;
                    maskImage.overrideMask = null;
                }
                _childrenTargets.Clear();
            }
        }

        /// <summary>
        /// 通常画像の適用
        /// </summary>
        private void applyImage()
        {
            Sprite sprite = null;
            Sprite sprite1 = null;

            // パターンの整数値
            int patternNoInteger = Mathf.FloorToInt(_patternNo);

            // パターンの小数値
            float patternRate = _patternNo - patternNoInteger;

            if (_sprites != null && 0 < _sprites.Length)
            {
                // For example, with 3 sprites and _patternNo -0.5: floor gives -1 and rate 0.5; -1
                // % 3 is -1 in C#, corrected to index 2, and nextIndex is 0, so the view blends
                // halfway from sprite 2 to sprite 0.
                int index = patternNoInteger % _sprites.Length;
                int nextIndex = (patternNoInteger + 1) % _sprites.Length;
                if (index < 0)
                {
                    index += _sprites.Length;
                }
                if (nextIndex < 0)
                {
                    nextIndex += _sprites.Length;
                }
                sprite = _sprites[index];
                sprite1 = _sprites[nextIndex];
            }

            // If no sprite is selected nothing changes and earlier overrides remain. size stays
            // (-1,-1) when the next sprite is missing, which makes setImageNativeSize fall back to
            // Image.SetNativeSize.
            if (null != sprite)
            {
                Vector2 size = new Vector2(-1.0f, -1.0f);
                if (null != sprite1)
                {
                    updateUVParams(ref _uvOffsetScale, out _uvRange, sprite, sprite1, patternRate);
                    if (graphic != null)
                    {
                        graphic.SetVerticesDirty();
                    }

                    size = calcNativeSize(sprite, sprite1, patternRate);
                }

                // 自身
                if (null != image)
                {
                    setImageOverrideSprite(image, sprite, _setNativeSize, size);
                }

                // 子要素
                if (0 < _childrenTargets.Count)
                {
                    // Every collected child, masked or not, receives the same sprite and size.
                    for (int i = 0; i < _childrenTargets.Count; i++)
                    {
                        var targetImage = _childrenTargets[i];
                        setImageOverrideSprite(targetImage, sprite, _setNativeSize, size);
                    }
                    _lastSetSpriteToChildren = sprite;
                }
            }
        }

        /// <summary>
        /// マスクの適用
        /// </summary>
        private void applyMask()
        {
            Sprite mask = null;
            Sprite mask1 = null;

            // パターンの整数値
            int patternNoInteger = Mathf.FloorToInt(_maskPatternNo);

            // パターンの小数値
            float patternRate = _maskPatternNo - patternNoInteger;

            if (_masks != null && 0 < _masks.Length)
            {
                // Pattern numbers are wrapped into range before %. For example, with 3 masks, -4
                // becomes 2, so index is 2 and nextIndex wraps to 0.
                while (patternNoInteger < 0)
                {
                    patternNoInteger += _masks.Length;
                }
                int index = patternNoInteger % _masks.Length;
                int nextIndex = _masks.Length - 1 <= index ? 0 : index + 1;
                mask = _masks[index];
                mask1 = _masks[nextIndex];
            }

            if (null != image)
            {
                if (image is MU3UIMaskedImage)
                {
					(image as MU3UIMaskedImage).overrideMask = mask;
                }
            }

            // (-1,-1) again marks no computed size; UVs and size are updated only when both the
            // mask and the next mask exist.
            Vector2 size = new Vector2(-1.0f, -1.0f);
            if (null != mask && null != mask1)
            {
                updateUVParams(ref _uvMaskOffsetScale, out _uvMaskRange, mask, mask1, patternRate);
                if (graphic != null)
                {
                    graphic.SetVerticesDirty();
                }

                size = calcNativeSize(mask, mask1, patternRate);
            }

            // 自身
            MU3UIMaskedImage maskImage = image as MU3UIMaskedImage;
            if (null != maskImage)
            {
                maskImage.overrideMask = mask;

                // The mask's size is applied only when the sprite's native size is off, so the two
                // settings never both resize this image.
                if (_setMaskNativeSize && !_setNativeSize)
                {
                    setImageNativeSize(maskImage, size);
                }
            }

            // 子要素
            if (0 < _childrenTargets.Count)
            {
                // Only the masked tail of _childrenTargets receives masks, and a child is resized
                // to the mask only if it has no override sprite.
                int start = _childrenTargets.Count - _numMaskChidrenTargets;
                if (_setMaskNativeSize && !_setNativeSize)
                {
                    for (int i = start; i < _childrenTargets.Count; i++)
                    {
                        var targetImage = _childrenTargets[i] as MU3UIMaskedImage;
                        targetImage.overrideMask = mask;

                        if (null == targetImage.overrideSprite)
                        {
                            setImageNativeSize(targetImage, size);
                        }
                    }
                }
                else
                {
                    for (int i = start; i < _childrenTargets.Count; i++)
                    {
                        var targetImage = _childrenTargets[i] as MU3UIMaskedImage;
                        targetImage.overrideMask = mask;
                    }
                }
                _lastSetMaskToChildren = mask;
            }
        }
        /// <summary>
        /// 子要素へのパターン番号適用
        /// </summary>
        private void applyChildrenPatternNo()
        {
            // Only direct children are visited; a child with this component forwards to its own
            // children whatever its own _applyChildrenPatternNo setting, while a child without it
            // ends the descent on that branch.
            int childCount = transform.childCount;
            for (int i = 0; i < childCount; ++i) {
                var childTransform = transform.GetChild(i);
                var childIsct = childTransform.GetComponent<MU3UIImageChanger>();
                if (null == childIsct) {
                    continue;
                }

                // The parent's raw values are passed, so a child does not round even if its own
                // _roundMaskPatternNo is set.
                childIsct.setSelfPatternNumber(_patternNo);
                childIsct.setSelfMaskPatternNumber(_maskPatternNo);
                childIsct.applyChildrenPatternNo();
            }
        }

        /// <summary>
        /// 通常画像適用
        /// </summary>
        /// <param name="image">適用対象画像</param>
        /// <param name="sprite">スプライト</param>
        /// <param name="setNativeSize">ネイティブサイズ適用有無</param>
        /// <param name="size">ネイティブサイズ</param>
        void setImageOverrideSprite(Image image, Sprite sprite, bool setNativeSize, Vector2 size)
        {
            image.overrideSprite = sprite;
            if (setNativeSize)
            {
                setImageNativeSize(image, size);
            }
        }

        /// <summary>
        /// UVオフセットスケールと調整範囲のUVレンジの算出
        /// </summary>
        /// <param name="uvOffsetScale">UVオフセットスケール</param>
        /// <param name="uvRange">レンジ調整用UVレンジ</param>
        /// <param name="sprite0">切り替え画像0</param>
        /// <param name="sprite1">切り替え画像1</param>
        /// <param name="rate">切り替え画像間を遷移する要素</param>
        void updateUVParams(ref Rect uvOffsetScale, out Rect uvRange, Sprite sprite0, Sprite sprite1, float rate)
        {
            // sprite0のrectを基準にuv情報を算出
            Rect range = calcSpriteUVRange(sprite0);
            Rect range1 = calcSpriteUVRange(sprite1);


            // Offset
            Vector2 uvOffset = Vector2.Lerp(range.position, range1.position, rate) - range.position;
            // Offset and scale are measured in units of sprite0's UV size. For example, sprite0 at
            // (0,0) and sprite1 at (0.5,0), both 0.5 by 0.5, at rate 0.5: lerped position (0.25,0)
            // minus (0,0), divided by 0.5, gives offset (0.5,0), and scale is 0.5/0.5 = 1. At rate
            // 0 the offset is zero and the scale one.
            uvOffset.x /= range.width;
            uvOffset.y /= range.height;
            uvOffsetScale.position = uvOffset;

            // Scale
            Vector2 uvScale = Vector2.Lerp(range.size, range1.size, rate);
            uvScale.x /= range.width;
            uvScale.y /= range.height;
            uvOffsetScale.size = uvScale;

            // uvRange is sprite0's UV rectangle, the base against which ModifyMesh applies the
            // offset and scale.
            uvRange = range;
        }

        /// <summary>
        /// スプライトから、対象のUVの範囲を数値で返す
        /// </summary>
        /// <param name="sprite"></param>
        /// <returns></returns>
        Rect calcSpriteUVRange(Sprite sprite)
        {
            // GetOuterUV returns (xMin, yMin, xMax, yMax) in texture UV space, turned here into
            // position plus width and height.
            Vector4 uv4 = UnityEngine.Sprites.DataUtility.GetOuterUV(sprite);
            return new Rect(uv4.x, uv4.y, uv4.z - uv4.x, uv4.w - uv4.y);
        }

        /// <summary>
        /// スプライトのネイティブサイズの算出
        /// </summary>
        /// <param name="sprite0">切り替え画像0</param>
        /// <param name="sprite1">切り替え画像1</param>
        /// <param name="rate">切り替え画像間を遷移する要素</param>
        /// <returns></returns>
        Vector2 calcNativeSize(Sprite sprite0, Sprite sprite1, float rate)
        {
            // Sizes are in sprite pixels; for example 100x50 and 200x50 at rate 0.5 give 150x50.
            Vector2 sprite0Size = sprite0.rect.size;
            Vector2 sprite1Size = sprite1.rect.size;
            return Vector2.Lerp(sprite0Size, sprite1Size, rate);
        }

        /// <summary>
        /// Sprite幅から、実際に表示で使われているピクセル数を取得するのは想定通りの値が取れないので、
        /// 代替のネイティブサイズ設定
        /// </summary>
        /// <param name="image"></param>
        void setImageNativeSize(Image image, Vector2 size)
        {
            // A negative x is the (-1,-1) marker from applyImage or applyMask, meaning no blended
            // size was computed.
            if (size.x < 0) {
                image.SetNativeSize();
                return;
            }
            // Collapsing anchorMax onto anchorMin makes sizeDelta the full rect size; for example
            // a size of 200x100 with pixelsPerUnit 2 gives a 100x50 rect.
            image.rectTransform.anchorMax = image.rectTransform.anchorMin;
            image.rectTransform.sizeDelta = size / image.pixelsPerUnit ;
            image.SetAllDirty();
        }
        #endregion
    }
}
