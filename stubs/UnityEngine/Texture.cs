// Stands in for the Unity engine: textures with a real pixel buffer (PNG/JPEG in and PNG out), sprites and Resources.
using System;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum RenderTextureFormat { ARGB32 = 0 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	/// <summary>Pixels are kept as RGBA bytes, rows from the bottom up as in the engine.</summary>
	public sealed class Texture2D : Texture
	{
		Color32[] pixels_;
		int width_, height_;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			width_ = width;
			height_ = height;
			this.format = format;
			pixels_ = new Color32[width * height];
		}

		internal override Object CloneObject()
		{
			var t = (Texture2D)base.CloneObject();
			t.pixels_ = (Color32[])pixels_.Clone();
			return t;
		}

		public override int width { get { return width_; } set { throw new NotSupportedException("Texture2D size is set by Resize or LoadImage"); } }
		public override int height { get { return height_; } set { throw new NotSupportedException("Texture2D size is set by Resize or LoadImage"); } }
		public TextureFormat format { get; private set; }

		public Color32[] GetPixels32() { return (Color32[])pixels_.Clone(); }

		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length != pixels_.Length) throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, pixels_, pixels_.Length);
		}

		public Color GetPixel(int x, int y)
		{
			if (width_ == 0 || height_ == 0) return Color.clear;
			// Out-of-range coordinates are always clamped; Unity clamps or repeats them according
			// to wrapMode.
			x = Math.Clamp(x, 0, width_ - 1);
			y = Math.Clamp(y, 0, height_ - 1);
			return pixels_[y * width_ + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width_ || y >= height_) return;
			pixels_[y * width_ + x] = color;
		}

		/// <summary>Nothing is uploaded anywhere: the pixels are already where readers look.</summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

		/// <summary>Copies pixels from the active render texture (the origin is the bottom left).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture src = RenderTexture.active;
			// With no active render texture Unity reads from the screen; here an error is logged
			// and nothing is copied.
			if (src == null) { Debug.LogError("ReadPixels was called with no active render texture"); return; }
			int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
			for (int y = 0; y < h; ++y)
				for (int x = 0; x < w; ++x)
				{
					int tx = destX + x, ty = destY + y, fx = sx + x, fy = sy + y;
					if (tx < 0 || ty < 0 || tx >= width_ || ty >= height_ || fx < 0 || fy < 0 || fx >= src.width || fy >= src.height) continue;
					pixels_[ty * width_ + tx] = src.pixels_[fy * src.width + fx];
				}
		}

		/// <summary>Decodes a PNG or JPEG file image; the texture takes its size.</summary>
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return false; }
			width_ = img.Width;
			height_ = img.Height;
			pixels_ = new Color32[width_ * height_];
			for (int y = 0; y < height_; ++y)
			{
				int srcRow = (height_ - 1 - y) * width_ * 4;
				for (int x = 0; x < width_; ++x)
				{
					int i = srcRow + x * 4;
					pixels_[y * width_ + x] = new Color32(img.Data[i], img.Data[i + 1], img.Data[i + 2], img.Data[i + 3]);
				}
			}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			var rgba = new byte[width_ * height_ * 4];
			for (int y = 0; y < height_; ++y)
			{
				int dstRow = (height_ - 1 - y) * width_ * 4;
				for (int x = 0; x < width_; ++x)
				{
					Color32 c = pixels_[y * width_ + x];
					int i = dstRow + x * 4;
					rgba[i] = c.r; rgba[i + 1] = c.g; rgba[i + 2] = c.b; rgba[i + 3] = c.a;
				}
			}
			using (var ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(rgba, width_, height_, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}
	}

	/// <summary>A render target: a pixel buffer that nothing draws into.</summary>
	public sealed class RenderTexture : Texture
	{
		internal Color32[] pixels_;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			pixels_ = new Color32[width * height];
		}

		public static RenderTexture active { get; set; }

		public void Release() { }
		public void DiscardContents() { }
	}

	public sealed class Sprite : Object
	{
		Sprite() { }

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }
		public Vector4 border { get; private set; }

		/// <summary>pivot is relative to the rectangle (0..1); it is kept in pixels as the engine does.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
		}
	}

	public static class Resources
	{
		/// <summary>The folder Load reads from: Resources beside the streaming-assets folder, unless set.</summary>
		public static string Folder
		{
			get { return folder_ ?? Path.Combine(Application.dataPath, "Resources"); }
			set { folder_ = value; }
		}
		static string folder_;

		/// <summary>Loads a picture (png, jpg) by path without extension; a missing picture gives a blank placeholder.</summary>
		public static T Load<T>(string path) where T : Object
		{
			// Only texture types load; Unity also loads sprites, text and other assets, which give
			// null here.
			if (typeof(T) != typeof(Texture2D) && typeof(T) != typeof(Texture) && typeof(T) != typeof(Object)) return null;
			var tex = new Texture2D(2, 2);
			tex.name = Path.GetFileName(path);
			foreach (string ext in new[] { ".png", ".jpg", ".jpeg" })
			{
				string file = Path.Combine(Folder, path + ext);
				if (File.Exists(file) && tex.LoadImage(File.ReadAllBytes(file))) return (T)(Object)tex;
			}
			// A missing picture never gives null here, unlike Unity.
			Debug.LogWarning("Resources.Load: no picture '" + path + "' under " + Folder + "; a blank placeholder is used");
			return (T)(Object)tex;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}
}
