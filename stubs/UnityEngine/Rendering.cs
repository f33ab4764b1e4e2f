// Stands in for the Unity engine: materials, shaders, cameras, canvases and renderers as plain holders that draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> ids_ = new Dictionary<string, int>();
		static readonly Dictionary<int, float[]> globalFloatArrays_ = new Dictionary<int, float[]>();

		/// <summary>
		/// Find builds a new holder for any name, even one no shader has; Unity returns null then.
		/// </summary>
		Shader(string name) { this.name = name; }

		/// <summary>No shader is compiled here: every name finds a holder with that name.</summary>
		public static Shader Find(string name) { return new Shader(name); }

		public static int PropertyToID(string name)
		{
			lock (ids_)
			{
				if (!ids_.TryGetValue(name, out int id)) ids_[name] = id = ids_.Count + 1;
				return id;
			}
		}

		public static void SetGlobalFloatArray(int nameID, float[] values) { globalFloatArrays_[nameID] = (float[])values.Clone(); }
	}

	/// <summary>Keeps the shader and the properties set on it.</summary>
	public class Material : Object
	{
		readonly Dictionary<int, object> props_ = new Dictionary<int, object>();

		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (var p in source.props_) props_[p.Key] = p.Value;
		}

		internal override Object CloneObject() { return new Material(this); }

		public Shader shader { get; set; }

		public Color color { get { return GetColor(Shader.PropertyToID("_Color")); } set { SetColor(Shader.PropertyToID("_Color"), value); } }
		public Texture mainTexture { get { return GetTexture(Shader.PropertyToID("_MainTex")); } set { SetTexture(Shader.PropertyToID("_MainTex"), value); } }

		/// <summary>A property counts as present once it has been set.</summary>
		public bool HasProperty(int nameID) { return props_.ContainsKey(nameID); }

		public void SetColor(int nameID, Color value) { props_[nameID] = value; }
		public Color GetColor(int nameID) { return props_.TryGetValue(nameID, out object v) && v is Color c ? c : Color.white; }
		public void SetTexture(int nameID, Texture value) { props_[nameID] = value; }
		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public Texture GetTexture(int nameID) { return props_.TryGetValue(nameID, out object v) ? v as Texture : null; }
		public void SetInt(int nameID, int value) { props_[nameID] = value; }
		public void SetFloat(int nameID, float value) { props_[nameID] = value; }

		/// <summary>Nothing is drawn: there is no pass to set.</summary>
		public bool SetPass(int pass) { return true; }
	}

	public sealed class Camera : Behaviour
	{
		public RenderTexture targetTexture { get; set; }

		/// <summary>Draws nothing: the target texture keeps what it held.</summary>
		public void Render() { }
	}

	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	[Flags]
	public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1, TexCoord2 = 2, TexCoord3 = 4, Normal = 8, Tangent = 16 }

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public RenderMode renderMode { get; set; }
		public int sortingOrder { get; set; }
		public float referencePixelsPerUnit { get; set; } = 100f;
		public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		public void SetColor(Color color) { color_ = color; }
		Color color_ = Color.white;
	}

	public class Renderer : Component
	{
		Material[] materials_ = new Material[0];
		public Material[] sharedMaterials { get { return (Material[])materials_.Clone(); } set { materials_ = value != null ? (Material[])value.Clone() : new Material[0]; } }
		/// <summary>
		/// Both getters hand out the shared Material objects. Unity's materials getter gives the
		/// renderer its own copies, so edits made here reach every user.
		/// </summary>
		public Material[] materials { get { return (Material[])materials_.Clone(); } set { sharedMaterials = value; } }
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public sealed class Mesh : Object { }

	public sealed class Font : Object
	{
		public bool dynamic { get; set; } = true;
		public int lineHeight { get; set; }
	}

	/// <summary>Immediate-mode drawing: nothing is drawn.</summary>
	public static class GL
	{
		public const int LINES = 1;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void MultMatrix(Matrix4x4 m) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex3(float x, float y, float z) { }
	}
}

namespace UnityEngine.Rendering
{
	public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
	public enum BlendOp { Add = 0, Subtract = 1, ReverseSubtract = 2, Min = 3, Max = 4 }
}
