/*
 * Holo mask renderer for the MAIUICardS card, producing masks at the size given by
 * MAIStatic.HoloSWidthInPixels and HoloSHeightInPixels. renderHoloMask stops any running render
 * coroutine held in procRender_ and starts procRenderHoloMask. That coroutine sizes the shared
 * RenderTexture and the temporary texture, copies the caller's card onto the private instance
 * through setupRefCopy, waits for the end of the frame and combines two camera passes in
 * renderHolo. The first pass is only binarized, with no dilation, before it is merged with the
 * second.
 */
using System.Collections;
using CardMaker.Common;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.MAI
{
	public class MAICardRendererS : MonoBehaviour
	{
		public delegate void OnFinishRender(int width, int height, Color32[] image);

		public delegate void OnFinishRenderTexture(int width, int height, Texture2D image);

		[SerializeField]
		private Camera camera_;

		[SerializeField]
		private Canvas canvas_;

		[SerializeField]
		private GameObject prefabCard_;

		[SerializeField]
		private Transform transCard_;

		/// <summary>
		/// Holds the running render coroutine. It is cleared after the callback and stopped by
		/// renderHoloMask and OnDestroy.
		/// </summary>
		private Coroutine procRender_;

		private Texture2D tempHoloMask0_;

		private RenderTexture renderTexture_;

		/// <summary>
		/// Binarized first pass buffer. It is allocated on first use from that pass's pixel count
		/// and reused afterwards.
		/// </summary>
		private byte[] binalized0_;

		private MAIUICardS cardData_;

		private static readonly Color32 White = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

		private static readonly Color32 Clear = new Color32(0, 0, 0, 0);

		/// <summary>
		/// Reuses the RenderTexture when the size matches, and otherwise destroys it and creates a
		/// new one. The CanvasScaler is set to constant pixel size at this resolution, so the card
		/// lays out one unit per pixel of the target.
		/// </summary>
		public void setSize(int width, int height)
		{
			if ((bool)renderTexture_)
			{
				if (width != renderTexture_.width || height != renderTexture_.height)
				{
					destroy();
				}
				else
				{
					return;
				}
			}
			renderTexture_ = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
			camera_.targetTexture = renderTexture_;
			CanvasScaler component = ((Component)canvas_).GetComponent<CanvasScaler>();
			component.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
			component.referenceResolution = new Vector2(width, height);
		}

		/// <summary>
		/// Any render still running is stopped before it reaches its callback. onFinishRender then
		/// receives the new mask pixels.
		/// </summary>
		public void renderHoloMask(MAIUICardS cardData, OnFinishRender onFinishRender)
		{
			if (procRender_ != null)
			{
				StopCoroutine(procRender_);
			}
			procRender_ = StartCoroutine(procRenderHoloMask(cardData, onFinishRender));
		}

		private void Awake()
		{
			// Renders draw this instance, never the caller's card. The caller's card is copied
			// onto it through setupRefCopy.
			cardData_ = Utility.Instantiate(prefabCard_, transCard_).GetComponent<MAIUICardS>();
		}

		private void Start()
		{
			((Behaviour)camera_).enabled = false;
		}

		private void OnDestroy()
		{
			if (procRender_ != null)
			{
				StopCoroutine(procRender_);
				procRender_ = null;
			}
			destroy();
			destroyTexture(ref tempHoloMask0_);
		}

		/// <summary>
		/// The camera is detached from its target before the RenderTexture is released and
		/// destroyed.
		/// </summary>
		private void destroy()
		{
			if ((bool)camera_)
			{
				camera_.targetTexture = null;
			}
			if ((bool)renderTexture_)
			{
				renderTexture_.DiscardContents();
				renderTexture_.Release();
				Object.DestroyImmediate(renderTexture_);
				renderTexture_ = null;
			}
		}

		private void destroyTexture(ref Texture2D texture)
		{
			if ((bool)texture)
			{
				Object.DestroyImmediate(texture);
				texture = null;
			}
		}

		/// <summary>
		/// The texture is recreated only when the width or height differs from the current one.
		/// Point filtering is used.
		/// </summary>
		private void createTempHoloMaskTexture(int width, int height)
		{
			if ((bool)tempHoloMask0_)
			{
				if (width != tempHoloMask0_.width || height != tempHoloMask0_.height)
				{
					destroyTexture(ref tempHoloMask0_);
				}
				else
				{
					return;
				}
			}
			tempHoloMask0_ = new Texture2D(width, height, TextureFormat.ARGB32, false, false);
			((Texture)tempHoloMask0_).filterMode = FilterMode.Point;
		}

		private IEnumerator procRenderHoloMask(MAIUICardS cardData, OnFinishRender onFinishRender)
		{
			int width = MAIStatic.HoloSWidthInPixels;
			int height = MAIStatic.HoloSHeightInPixels;
			setSize(width, height);
			createTempHoloMaskTexture(width, height);
			cardData_.setupRefCopy(cardData);
			cardData_.setForHoloMaskRender();
			// Waits until the end of the current frame, so the mask mode set just above has gone
			// through a frame before the camera renders.
			yield return (object)new WaitForEndOfFrame();
			Color32[] holoMask = renderHolo(width, height);
			onFinishRender(width, height, holoMask);
			procRender_ = null;
		}

		private IEnumerator procRenderTextureHoloMask(MAIUICardS cardData, bool printMask, OnFinishRenderTexture onFinishRender)
		{
			int width;
			int height;
			if (printMask)
			{
				width = MAIStatic.HoloSWidthInPixels;
				height = MAIStatic.HoloSHeightInPixels;
			}
			else
			{
				width = MAIStatic.HoloSWidthInPixels;
				height = MAIStatic.HoloSHeightInPixels;
			}
			setSize(width, height);
			createTempHoloMaskTexture(width, height);
			cardData_.setupRefCopy(cardData);
			cardData_.setForHoloMaskRender();
			yield return (object)new WaitForEndOfFrame();
			Color32[] holoMask = renderHolo(width, height);
			Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false, false);
			texture.SetPixels32(holoMask);
			texture.Apply(false, false);
			onFinishRender(width, height, texture);
			procRender_ = null;
		}

		/// <summary>
		/// The first pass, in mask mode, is binarized. The second pass, in holo mode, is merged
		/// with it. A pixel ends White if the first pass had any non-zero channel there or the
		/// second pass has red above 127.
		/// </summary>
		private Color32[] renderHolo(int width, int height)
		{
			renderTo(tempHoloMask0_);
			Color32[] pixels = tempHoloMask0_.GetPixels32();
			if (binalized0_ == null)
			{
				binalized0_ = new byte[pixels.Length];
			}
			binalize(binalized0_, pixels);
			cardData_.setForHoloRender();
			renderTo(tempHoloMask0_);
			pixels = tempHoloMask0_.GetPixels32();
			merge(pixels, binalized0_);
			Utility.unloadUnusedAssets();
			return pixels;
		}

		/// <summary>
		/// Swaps RenderTexture.active to the camera target for ReadPixels and then restores the
		/// previous value. temp must cover the whole target.
		/// </summary>
		private void renderTo(Texture2D temp)
		{
			camera_.Render();
			RenderTexture active = RenderTexture.active;
			RenderTexture.active = camera_.targetTexture;
			temp.ReadPixels(new Rect(0f, 0f, camera_.targetTexture.width, camera_.targetTexture.height), 0, 0);
			temp.Apply(false, false);
			RenderTexture.active = active;
		}

		/// <summary>
		/// A pixel becomes Clear only when its mask value is at most 127 and its red channel is at
		/// most 127. For example, a mask value of 255 gives White for any colour.
		/// </summary>
		private void merge(Color32[] colors, byte[] binalized)
		{
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = ((127 >= binalized[i] && !(127 < colors[i].r)) ? Clear : White);
			}
		}

		/// <summary>
		/// A pixel is 0 only when all of r, g, b and a are zero. Any non-zero channel gives 255.
		/// </summary>
		private void binalize(byte[] binalized, Color32[] colors)
		{
			for (int i = 0; i < colors.Length; i++)
			{
				binalized[i] = ((0 >= colors[i].r && 0 >= colors[i].g && 0 >= colors[i].b && 0 >= colors[i].a) ? ((byte)0) : ((byte)255));
			}
		}

		/// <summary>
		/// Marks a pixel 255 when any of its eight clamped neighbours in src is non-zero. At the
		/// image borders, clamping makes some neighbours the pixel itself.
		/// </summary>
		private void dilate(int width, int height, byte[] dst, byte[] src)
		{
			for (int i = 0; i < height; i++)
			{
				int rowAbove = Mathf.Max(i - 1, 0) * width;
				int row = i * width;
				int rowBelow = Mathf.Min(i + 1, height - 1) * width;
				for (int j = 0; j < width; j++)
				{
					int left = Mathf.Max(j - 1, 0);
					int center = j;
					int right = Mathf.Min(j + 1, width - 1);
					byte upLeft = src[rowAbove + left];
					byte up = src[rowAbove + center];
					byte upRight = src[rowAbove + right];
					byte midLeft = src[row + left];
					byte midRight = src[row + right];
					byte downLeft = src[rowBelow + left];
					byte down = src[rowBelow + center];
					byte downRight = src[rowBelow + right];
					if (0 >= upLeft && 0 >= up && 0 >= upRight && 0 >= midLeft && 0 >= midRight && 0 >= downLeft && 0 >= down && 0 >= downRight)
					{
						dst[row + center] = 0;
					}
					else
					{
						dst[row + center] = byte.MaxValue;
					}
				}
			}
		}
	}
}
