// Stands in for the Unity engine: the UI widgets (UnityEngine.UI) as value holders with their events; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
	public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;

		public static UIVertex simpleVert = new UIVertex
		{
			position = Vector3.zero,
			normal = new Vector3(0f, 0f, -1f),
			tangent = new Vector4(1f, 0f, 0f, -1f),
			color = new Color32(255, 255, 255, 255),
			uv0 = Vector2.zero,
			uv1 = Vector2.zero,
		};
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public TextAnchor textAnchor;
		public bool resizeTextForBestFit;
		public HorizontalWrapMode horizontalOverflow;
		public VerticalWrapMode verticalOverflow;
		public Vector2 generationExtents;
		public Vector2 pivot;
		public float scaleFactor;
	}

	/// <summary>Lays out no glyphs: there is no font rasterizer, so it yields no vertices.</summary>
	public sealed class TextGenerator
	{
		readonly List<UIVertex> verts_ = new List<UIVertex>();
		public IList<UIVertex> verts { get { return verts_; } }
		public bool Populate(string str, TextGenerationSettings settings) { verts_.Clear(); return true; }
	}

	public static class RectTransformUtility
	{
		// screen space is the canvas space here: there is no camera projection
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 p = rect.worldToLocalMatrix.MultiplyPoint3x4(new Vector3(screenPoint.x, screenPoint.y, 0f));
			localPoint = new Vector2(p.x, p.y);
			// The camera is ignored and this always gives true. Unity returns false when the ray
			// from the screen point misses the rectangle's plane.
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local);
			return rect.rect.Contains(local);
		}
	}
}

namespace UnityEngine.UI
{
	public interface IMeshModifier
	{
		void ModifyMesh(Mesh mesh);
		void ModifyMesh(VertexHelper verts);
	}

	public interface IMaterialModifier
	{
		Material GetModifiedMaterial(Material baseMaterial);
	}

	public interface ILayoutElement
	{
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	/// <summary>Collects the vertices and triangles a graphic builds.</summary>
	public class VertexHelper
	{
		readonly List<UIVertex> verts_ = new List<UIVertex>();
		readonly List<int> indices_ = new List<int>();

		public int currentVertCount { get { return verts_.Count; } }

		public void Clear() { verts_.Clear(); indices_.Clear(); }
		public void AddVert(UIVertex v) { verts_.Add(v); }
		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			UIVertex v = UIVertex.simpleVert;
			v.position = position; v.color = color; v.uv0 = uv0;
			verts_.Add(v);
		}
		public void AddTriangle(int idx0, int idx1, int idx2) { indices_.Add(idx0); indices_.Add(idx1); indices_.Add(idx2); }
		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = verts_.Count;
			for (int i = 0; i < 4; ++i) verts_.Add(verts[i]);
			AddTriangle(start, start + 1, start + 2);
			AddTriangle(start + 2, start + 3, start);
		}
		public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
		{
			int start = verts_.Count;
			verts_.AddRange(verts);
			if (indices != null) foreach (int i in indices) indices_.Add(start + i);
		}
		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = verts_[i]; }
		public void SetUIVertex(UIVertex vertex, int i) { verts_[i] = vertex; }
	}

	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		static Material s_DefaultUI;
		protected static Texture2D s_WhiteTexture = new Texture2D(4, 4);
		protected static Material s_DefaultMaterial;
		protected Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		protected bool useLegacyMeshGeneration { get; set; } = true;
		[field: NonSerialized] event UnityAction dirtyLayout_;

		public static Material defaultGraphicMaterial { get { return s_DefaultUI ?? (s_DefaultUI = new Material(Shader.Find("UI/Default"))); } }

		public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
		public virtual bool raycastTarget { get; set; } = true;
		public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }
		public virtual Material material { get { return m_Material ?? defaultMaterial; } set { m_Material = value; SetMaterialDirty(); } }
		public virtual Texture mainTexture { get { return s_WhiteTexture; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public Canvas canvas
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Canvas c = t.GetComponent<Canvas>();
					if (c != null && c.isActiveAndEnabled) return c;
				}
				return null;
			}
		}

		/// <summary>True until the mesh is rebuilt; nothing rebuilds it here, as nothing is drawn.</summary>
		protected bool verticesDirty { get; private set; }
		protected bool materialDirty { get; private set; }

		public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
		public virtual void SetLayoutDirty() { dirtyLayout_?.Invoke(); }
		public virtual void SetVerticesDirty() { verticesDirty = true; }
		public virtual void SetMaterialDirty() { materialDirty = true; }

		public void RegisterDirtyLayoutCallback(UnityAction action) { dirtyLayout_ += action; }
		public void UnregisterDirtyLayoutCallback(UnityAction action) { dirtyLayout_ -= action; }

		protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
		protected override void OnDisable() { base.OnDisable(); }
		protected override void OnDidApplyAnimationProperties() { SetAllDirty(); }

		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		public Rect GetPixelAdjustedRect() { return rectTransform != null ? rectTransform.rect : new Rect(); }
		/// <summary>
		/// Gives the point back unchanged. Unity snaps it to whole pixels when the canvas renders
		/// pixel-perfect.
		/// </summary>
		public Vector2 PixelAdjustPoint(Vector2 point) { return point; }
	}

	public abstract class MaskableGraphic : Graphic, IMaterialModifier
	{
		public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
	}

	public class Image : MaskableGraphic, ISerializationCallbackReceiver, ILayoutElement, ICanvasRaycastFilter
	{
		public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

		[SerializeField] Sprite m_Sprite;
		[NonSerialized] Sprite m_OverrideSprite;

		protected Image() { useLegacyMeshGeneration = false; }

		public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
		public Sprite overrideSprite { get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; } set { if (m_OverrideSprite != value) { m_OverrideSprite = value; SetAllDirty(); } } }
		public Type type { get; set; }
		public bool preserveAspect { get; set; }
		public float fillAmount { get { return fillAmount_; } set { fillAmount_ = Mathf.Clamp01(value); SetVerticesDirty(); } }
		float fillAmount_ = 1f;
		public float pixelsPerUnit
		{
			get
			{
				float spritePpu = overrideSprite != null ? overrideSprite.pixelsPerUnit : 100f;
				float refPpu = canvas != null ? canvas.referencePixelsPerUnit : 100f;
				return spritePpu / refPpu;
			}
		}

		/// <summary>Sizes the rectangle to the sprite's pixel size (divided by pixelsPerUnit).</summary>
		public virtual void SetNativeSize()
		{
			Sprite s = overrideSprite;
			if (s == null || rectTransform == null) return;
			float ppu = pixelsPerUnit;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = new Vector2(s.rect.width / ppu, s.rect.height / ppu);
			SetAllDirty();
		}

		public virtual void OnBeforeSerialize() { }
		public virtual void OnAfterDeserialize() { }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0f; } }
		public virtual float preferredWidth { get { return overrideSprite != null ? overrideSprite.rect.width / pixelsPerUnit : 0f; } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredHeight { get { return overrideSprite != null ? overrideSprite.rect.height / pixelsPerUnit : 0f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }
		/// <summary>
		/// Always true. Unity refuses points where the sprite's alpha is under
		/// alphaHitTestMinimumThreshold.
		/// </summary>
		public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera) { return true; }
	}

	public class RawImage : MaskableGraphic
	{
		/// <summary>
		/// Setting this marks nothing dirty, and mainTexture still gives the white texture. In
		/// Unity the graphic draws this texture.
		/// </summary>
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] string m_Text = "";
		protected bool m_DisableFontTextureRebuiltCallback;
		[NonSerialized] TextGenerator generator_;

		protected Text() { useLegacyMeshGeneration = false; }

		public virtual string text { get { return m_Text; } set { value = value ?? ""; if (m_Text != value) { m_Text = value; SetVerticesDirty(); SetLayoutDirty(); } } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; }
		public bool resizeTextForBestFit { get; set; }
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		public TextGenerator cachedTextGenerator { get { return generator_ ?? (generator_ = new TextGenerator()); } }
		/// <summary>Canvas scale is 1 here: nothing is scaled for a screen.</summary>
		public float pixelsPerUnit { get { return 1f; } }

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings
			{
				font = font, color = color, fontSize = fontSize, textAnchor = alignment, resizeTextForBestFit = resizeTextForBestFit,
				horizontalOverflow = horizontalOverflow, verticalOverflow = verticalOverflow, generationExtents = extents,
				pivot = rectTransform != null ? rectTransform.pivot : Vector2.zero, scaleFactor = 1f,
			};
		}

		public static Vector2 GetTextAnchorPivot(TextAnchor anchor)
		{
			int i = (int)anchor;
			return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0f; } }
		/// <summary>No font is measured here: the width is fontSize/2 per character, a plain estimate.</summary>
		public virtual float preferredWidth { get { return m_Text.Length * fontSize * 0.5f; } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredHeight { get { return fontSize; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] bool m_Interactable = true;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		public virtual bool IsInteractable() { return m_Interactable && isActiveAndEnabled; }

		public virtual void OnPointerDown(PointerEventData eventData) { }
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		/// <summary>A click on an active, interactable button invokes onClick.</summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_Value;
		[SerializeField] float m_MinValue = 0f;   // the range a scene would set; the engine's defaults
		[SerializeField] float m_MaxValue = 1f;
		[SerializeField] bool m_WholeNumbers = false;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public virtual float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
				if (m_WholeNumbers) v = Mathf.Round(v);
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] int m_Value;
		[SerializeField] List<string> options_ = new List<string>();

		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

		public int value
		{
			get { return m_Value; }
			set
			{
				int v = Mathf.Clamp(value, 0, Math.Max(0, options_.Count - 1));
				if (m_Value == v) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		public void ClearOptions() { options_.Clear(); m_Value = 0; }
		public void AddOptions(List<string> options) { options_.AddRange(options); }
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[SerializeField] string m_Text = "";

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnValidateInput onValidateInput { get; set; }

		/// <summary>Setting the text filters it through onValidateInput (a '\0' answer drops the character), then tells onValueChanged.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (onValidateInput != null)
				{
					var sb = new System.Text.StringBuilder();
					foreach (char c in v)
					{
						char r = onValidateInput(sb.ToString(), sb.Length, c);
						if (r != '\0') sb.Append(r);
					}
					v = sb.ToString();
				}
				if (m_Text == v) return;
				m_Text = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	/// <summary>
	/// Clips nothing here. Unity's Mask limits its children's drawing to its own graphic's shape.
	/// </summary>
	public class Mask : UIBehaviour
	{
	}

	/// <summary>
	/// Only holds the settings and never changes the canvas scale, unlike Unity, which rescales the
	/// canvas from them.
	/// </summary>
	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

		public ScaleMode uiScaleMode { get; set; }
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
		public ScreenMatchMode screenMatchMode { get; set; }
		public float matchWidthOrHeight { get; set; }
	}

	public class GraphicRaycaster : BaseRaycaster { }

	public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		public Graphic graphic { get { return GetComponent<Graphic>(); } }

		protected override void OnEnable() { base.OnEnable(); graphic?.SetVerticesDirty(); }
		protected override void OnDisable() { graphic?.SetVerticesDirty(); base.OnDisable(); }
		protected override void OnDidApplyAnimationProperties() { graphic?.SetVerticesDirty(); base.OnDidApplyAnimationProperties(); }

		public virtual void ModifyMesh(Mesh mesh) { }
		public abstract void ModifyMesh(VertexHelper vh);
	}
}
