/*
 * Copies a render texture into a sprite each frame. Awake allocates a texture the size of the
 * render texture and wraps it in a centred sprite. After each camera render, OnPostRender copies
 * the active render target's pixels into that texture. OnDestroy detaches the sprite before
 * destroying the texture, and clears the target texture of any Camera on this object.
 */
using CardMaker.Common;
using UnityEngine;

namespace CardMaker.MU3
{
	/// <summary>
	/// テクスチャのコピー
	/// </summary>
	public class CopyTexture : MonoBehaviour
	{
		[SerializeField]
		private RenderTexture renderTexture_;
		[SerializeField]
		private SpriteRenderer spriteRenderer_;
		private Texture2D texture_ = null;
		private Rect rect_;

		/// @cond
		// --------------------------------
		// Unity
		// --------------------------------
		private void Awake()
		{
			if (null != renderTexture_)
			{
				// spriteRenderer_ must also be assigned whenever renderTexture_ is. rect_ covers
				// the whole texture, so it is used both for the sprite and for the pixel copy.
				texture_ = new Texture2D(renderTexture_.width, renderTexture_.height, TextureFormat.ARGB32, false);
				rect_ = new Rect(0.0f, 0.0f, texture_.width, texture_.height);
				Vector2 pivot = new Vector2(0.5f, 0.5f);
				spriteRenderer_.sprite = Utility.createSprite(texture_, rect_, pivot);
			}
		}

		private void OnDestroy()
		{
			if (null != texture_)
			{
				spriteRenderer_.sprite = null;
				GameObject.DestroyImmediate(texture_);
			}

			Camera camera = GetComponent<Camera>();
			if (null != camera)
			{
				camera.targetTexture = null;
			}
		}

		private void OnPostRender()
		{
			if (null != texture_)
			{
				texture_.ReadPixels(rect_, 0, 0);
				// ReadPixels only fills the CPU-side copy. Apply uploads it so the sprite shows
				// the new frame.
				texture_.Apply();
			}
		}
		/// @endcond
	}
}
