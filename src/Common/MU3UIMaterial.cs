using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace CardMaker.Common
{
	/// <summary>
	/// Materials of the MU3 UI shader made from a base material and settings, shared by the
	/// graphics asking for the same pair: Add counts a user, Remove drops one and destroys the
	/// material after the last.
	/// </summary>
	public static class MU3UIMaterial
	{
		public struct Settings
		{
			public ColorControl colorControl_;
			public float saturate_;
			public BlendControl blendControl_;
			public bool colorAsAlpha_;

			public Settings(ColorControl colorControl, float saturate, BlendControl blendControl, bool colorAsAlpha)
			{
				colorControl_ = colorControl;
				saturate_ = saturate;
				blendControl_ = blendControl;
				colorAsAlpha_ = colorAsAlpha;
			}

			/// <summary>
			/// False when the settings change nothing, so the base material serves as it is.
			/// </summary>
			public bool needMyMaterial()
			{
				// Saturation counts through colorControl_ alone; saturate_ with ColorControl.None
				// changes nothing.
				return ColorControl.None != colorControl_ || BlendControl.Normal != blendControl_ || colorAsAlpha_;
			}
		}

		private class Entry
		{
			public Material material_;
			public int count_;
		}

		private static Material defaultMaterial_ = null;
		/// <summary>
		/// The key holds the whole settings struct, so settings that differ only in saturate_ still
		/// get separate materials.
		/// </summary>
		private static Dictionary<KeyValuePair<Material, Settings>, Entry> entries_ = new Dictionary<KeyValuePair<Material, Settings>, Entry>();

		public static Material defaultMaterial
		{
			get
			{
				if (null == defaultMaterial_)
				{
					// Made once and never destroyed here.
					defaultMaterial_ = new Material(Shader.Find(MU3UIShaderName.Default));
				}
				return defaultMaterial_;
			}
		}

		public static Material Add(Material baseMaterial, Settings settings)
		{
			var key = new KeyValuePair<Material, Settings>(baseMaterial, settings);
			Entry entry;
			if (!entries_.TryGetValue(key, out entry))
			{
				Material material = new Material(baseMaterial);
				// saturate_ applies only with ColorControl.Saturation; otherwise saturation is 0.
				material.SetFloat(MU3UIShaderPropertyID.Saturation, (ColorControl.Saturation == settings.colorControl_) ? settings.saturate_ : 0.0f);
				material.SetFloat(MU3UIShaderPropertyID.ColorAsAlpha, settings.colorAsAlpha_ ? 1.0f : 0.0f);
				setBlend(material, settings.blendControl_);
				entry = new Entry { material_ = material };
				entries_.Add(key, entry);
			}
			// Every Add counts, a cache hit as well as a new material, so each one needs its own
			// Remove.
			++entry.count_;
			return entry.material_;
		}

		public static void Remove(Material material)
		{
			if (null == material)
			{
				return;
			}
			// A material that did not come from Add is ignored.
			foreach (var pair in entries_)
			{
				if (pair.Value.material_ == material)
				{
					if (--pair.Value.count_ <= 0)
					{
						// Removing inside the foreach is safe only because the loop returns at
						// once.
						entries_.Remove(pair.Key);
						Object.Destroy(material);
					}
					return;
				}
			}
		}

		private static void setBlend(Material material, BlendControl blend)
		{
			// Defaults are normal alpha blending; Normal and any value not listed keep them.
			BlendMode src = BlendMode.SrcAlpha, dst = BlendMode.OneMinusSrcAlpha;
			BlendOp op = BlendOp.Add;
			switch (blend)
			{
				case BlendControl.Add:		dst = BlendMode.One; break;
				case BlendControl.Subtract:	dst = BlendMode.One; op = BlendOp.ReverseSubtract; break;
				case BlendControl.Multiply:	src = BlendMode.DstColor; dst = BlendMode.Zero; break;
				case BlendControl.Burn:		src = BlendMode.Zero; dst = BlendMode.OneMinusSrcColor; break;
			}
			material.SetInt(MU3UIShaderPropertyID.SrcBlend, (int)src);
			material.SetInt(MU3UIShaderPropertyID.DstBlend, (int)dst);
			material.SetInt(MU3UIShaderPropertyID.BlendOp, (int)op);
		}
	}
}
