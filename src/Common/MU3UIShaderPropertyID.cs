using UnityEngine;

namespace CardMaker.Common
{
	/// <summary>
	/// Property IDs of the MU3 UI shaders, looked up once.
	/// </summary>
	public static class MU3UIShaderPropertyID
	{
		/// <summary>
		/// PropertyToID gives the same ID for a name for the whole run, so these are computed once
		/// and used in place of the name strings.
		/// </summary>
		public static readonly int BlurWeights = Shader.PropertyToID("_BlurWeights");
		public static readonly int Emission = Shader.PropertyToID("_Emission");
		public static readonly int MaskTexture = Shader.PropertyToID("_MaskTex");
		public static readonly int Saturation = Shader.PropertyToID("_Saturation");
		public static readonly int ColorAsAlpha = Shader.PropertyToID("_ColorAsAlpha");
		public static readonly int SrcBlend = Shader.PropertyToID("_SrcBlend");
		public static readonly int DstBlend = Shader.PropertyToID("_DstBlend");
		public static readonly int BlendOp = Shader.PropertyToID("_BlendOp");
	}
}
