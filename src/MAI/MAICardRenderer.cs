/*
 * Renders a card UI prefab through an off-screen camera into pixel arrays or textures, in four
 * modes: a full card carrying an encrypted QR code, a holo mask as pixels, a card texture with an
 * optional holo mask overlay, and a holo mask as a texture. Each public entry point stops the
 * coroutine held in procRender_ and starts a new one, so one render runs at a time and a replaced
 * render never reaches its callback. Every coroutine sizes the shared RenderTexture through
 * setSize, copies the caller's card onto the private card instance made in Awake, waits for the
 * end of the frame, and then reads the camera output back through renderTo. Holo masks combine two
 * camera passes in renderHolo.
 */
using System.Collections;
using CardMaker;
using CardMaker.Common;
using MU3;
using UnityEngine;
using UnityEngine.UI;

namespace CardMaker.MAI
{
	public class MAICardRenderer : MonoBehaviour
	{
		/// <summary>
		/// Receives the rendered image as a flat Color32 array of width * height pixels, in the row
		/// order used by Texture2D.GetPixels32.
		/// </summary>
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
		/// Holds the running render coroutine. Each coroutine clears it after its callback, and
		/// every public entry point stops whatever it still holds.
		/// </summary>
		private Coroutine procRender_;

		/// <summary>
		/// Scratch texture that renderHolo reads both camera passes into. It is rebuilt only when
		/// the requested size changes.
		/// </summary>
		private Texture2D tempHoloMask0_;

		private RenderTexture renderTexture_;

		/// <summary>
		/// Work buffers for the binarized first pass. The dilation steps in renderHolo swap between
		/// them.
		/// </summary>
		private byte[] binalized0_;

		private byte[] binalized1_;

		private UI_CMA_CardData_00 cardData_;

		private static readonly Color32 White = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

		private static readonly Color32 Clear = new Color32(0, 0, 0, 0);

		/// <summary>
		/// Keeps the existing RenderTexture if the size matches. Otherwise it replaces the texture,
		/// so changing from 768x1052 to 720x1010 destroys the old target before creating the new
		/// one. The CanvasScaler is set to constant pixel size at the same resolution, so the UI
		/// lays out one unit per target pixel.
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
		/// Passes the full card image with its QR code to onFinishRender as pixels at 768x1052.
		/// </summary>
		public void render(UI_CMA_CardData_00 cardData, OnFinishRender onFinishRender)
		{
			if (procRender_ != null)
			{
				StopCoroutine(procRender_);
			}
			procRender_ = StartCoroutine(procRender(cardData, onFinishRender));
		}

		public void renderHoloMask(UI_CMA_CardData_00 cardData, OnFinishRender onFinishRender)
		{
			if (procRender_ != null)
			{
				StopCoroutine(procRender_);
			}
			procRender_ = StartCoroutine(procRenderHoloMask(cardData, onFinishRender));
		}

		/// <summary>
		/// Produces a card texture at 720x1010 when printMask is set, and at 768x1052 otherwise. A
		/// holoMask, if one is given, is applied only for this render.
		/// </summary>
		public void renderTexture(UI_CMA_CardData_00 cardData, Texture2D holoMask, bool printMask, OnFinishRenderTexture onFinishRender)
		{
			if (procRender_ != null)
			{
				StopCoroutine(procRender_);
			}
			procRender_ = StartCoroutine(procRenderTexture(cardData, holoMask, printMask, onFinishRender));
		}

		public void renderHoloMask(UI_CMA_CardData_00 cardData, bool printMask, OnFinishRenderTexture onFinishRender)
		{
			if (procRender_ != null)
			{
				StopCoroutine(procRender_);
			}
			procRender_ = StartCoroutine(procRenderTextureHoloMask(cardData, printMask, onFinishRender));
		}

		/// <summary>
		/// Every render is drawn on this instance, never on the caller's card. Each coroutine
		/// copies the caller's card onto it.
		/// </summary>
		private void Awake()
		{
			cardData_ = Utility.Instantiate(prefabCard_, transCard_).GetComponent<UI_CMA_CardData_00>();
		}

		/// <summary>
		/// The camera only draws when renderTo calls camera_.Render explicitly.
		/// </summary>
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
		/// The camera is detached from the RenderTexture before that texture is released and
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

		private IEnumerator procRender(UI_CMA_CardData_00 cardData, OnFinishRender onFinishRender)
		{
			Color32[] baseImage = null;
			setSize(768, 1052);
			createTempHoloMaskTexture(768, 1052);
			cardData_.copyFrom(cardData);
			UI_CMA_CardData_00.DispInfo dispInfo = cardData.getDispInfo();
			int charaID = dispInfo.getCurCharaId();
			// The QR payload is built from the card id and the current character id, and then
			// encrypted in place with MAIStatic.Key before it is encoded.
			byte[] qrdata = QRImage.createBytes(dispInfo.getCardId(), charaID, 5915972u);
			byte[] encryptKey = MAIStatic.Key;
			QRImage.encrypt(qrdata, encryptKey);
			Texture2D texQR = QRImage.encode(qrdata, 5, 0, 1, 1);
			cardData_.setForRender(texQR, false);
			// Waits until the end of the current frame, so the card changes made above have passed
			// through a frame before the camera renders.
			yield return (object)new WaitForEndOfFrame();
			Texture2D temp = new Texture2D(768, 1052, TextureFormat.ARGB32, false, false);
			((Texture)temp).filterMode = FilterMode.Point;
			renderTo(temp);
			baseImage = temp.GetPixels32();
			// The QR slot goes back to a placeholder once the pixels have been read, so later
			// renders of the shared card instance do not carry this card's code.
			cardData_.resetQRToDummy();
			Resources.UnloadUnusedAssets();
			onFinishRender(768, 1052, baseImage);
			procRender_ = null;
		}

		private IEnumerator procRenderHoloMask(UI_CMA_CardData_00 cardData, OnFinishRender onFinishRender)
		{
			int width = 768;
			int height = 1052;
			setSize(width, height);
			createTempHoloMaskTexture(width, height);
			cardData_.copyFrom(cardData);
			cardData_.setForHoloMaskRender();
			yield return (object)new WaitForEndOfFrame();
			Color32[] holoMask = renderHolo(width, height);
			onFinishRender(width, height, holoMask);
			procRender_ = null;
		}

		private IEnumerator procRenderTexture(UI_CMA_CardData_00 cardData, Texture2D holoMask, bool printMask, OnFinishRenderTexture onFinishRender)
		{
			int width;
			int height;
			if (printMask)
			{
				width = 720;
				height = 1010;
			}
			else
			{
				width = 768;
				height = 1052;
			}
			setSize(width, height);
			cardData_.copyFrom(cardData);
			// No QR texture is passed here. printMask is forwarded so the card can set itself up
			// for the print layout.
			cardData_.setForRender(null, printMask);
			if ((bool)holoMask)
			{
				cardData_.setHoloMask(holoMask);
			}
			yield return (object)new WaitForEndOfFrame();
			Texture2D texture = new Texture2D(width, height);
			renderTo(texture);
			if ((bool)holoMask)
			{
				// The holo preview is removed after the read, so the mask stays off the shared
				// card instance for the next render.
				cardData_.removeHoloPreview();
			}
			Resources.UnloadUnusedAssets();
			onFinishRender(width, height, texture);
			procRender_ = null;
		}

		private IEnumerator procRenderTextureHoloMask(UI_CMA_CardData_00 cardData, bool printMask, OnFinishRenderTexture onFinishRender)
		{
			int width;
			int height;
			if (printMask)
			{
				width = 720;
				height = 1010;
			}
			else
			{
				width = 768;
				height = 1052;
			}
			setSize(width, height);
			createTempHoloMaskTexture(width, height);
			cardData_.copyFrom(cardData);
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
		/// Runs two passes on the temporary texture. The first pass, in holo mask mode, is
		/// binarized and dilated seven times. The second pass, in holo mode, is merged with the
		/// result. The passes alternate buffers, and the seventh writes binalized1_, which is why
		/// merge reads that buffer. tempHoloMask0_ must already have the same size as the
		/// RenderTexture.
		/// </summary>
		private Color32[] renderHolo(int width, int height)
		{
			renderTo(tempHoloMask0_);
			Color32[] pixels = tempHoloMask0_.GetPixels32();
			// The buffers are sized from the pixel count and reused while that count stays the same.
			if (binalized0_ == null || binalized0_.Length != pixels.Length)
			{
				binalized0_ = new byte[pixels.Length];
				binalized1_ = new byte[pixels.Length];
			}
			binalize(binalized0_, pixels);
			dilate(width, height, binalized1_, binalized0_);
			dilate(width, height, binalized0_, binalized1_);
			dilate(width, height, binalized1_, binalized0_);
			dilate(width, height, binalized0_, binalized1_);
			dilate(width, height, binalized1_, binalized0_);
			dilate(width, height, binalized0_, binalized1_);
			dilate(width, height, binalized1_, binalized0_);
			cardData_.setForHoloRender();
			renderTo(tempHoloMask0_);
			pixels = tempHoloMask0_.GetPixels32();
			merge(pixels, binalized1_);
			Utility.unloadUnusedAssets();
			return pixels;
		}

		/// <summary>
		/// Saves RenderTexture.active and points it at the camera target, because ReadPixels reads
		/// from the active texture. It then restores the previous target. temp must be at least as
		/// large as the camera target.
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
		/// A pixel becomes White when its dilated mask value is above 127 or its red channel is
		/// above 127. Otherwise it becomes Clear. For example, a mask value of 0 with red 200 gives
		/// White, and a mask value of 0 with red 100 gives Clear.
		/// </summary>
		private void merge(Color32[] colors, byte[] binalized)
		{
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = ((127 >= binalized[i] && !(127 < colors[i].r)) ? Clear : White);
			}
		}

		/// <summary>
		/// A pixel becomes 255 if any of its r, g, b or a channels is non-zero, and 0 only when all
		/// four are zero.
		/// </summary>
		private void binalize(byte[] binalized, Color32[] colors)
		{
			for (int i = 0; i < colors.Length; i++)
			{
				binalized[i] = ((0 >= colors[i].r && 0 >= colors[i].g && 0 >= colors[i].b && 0 >= colors[i].a) ? ((byte)0) : ((byte)255));
			}
		}

		/// <summary>
		/// Writes 255 wherever any of the eight neighbours in src is non-zero, and writes 0
		/// otherwise. Indices are clamped at the borders, so at pixel (0,0) upLeft, up and midLeft
		/// all read src[0], the pixel itself. Away from the borders the centre value is not read.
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
