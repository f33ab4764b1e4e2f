using System;
using System.Text;

namespace Dorbetor.Interop.SurfBoard
{
	/// <summary>
	/// レイアウトの配置［水平方向、垂直方向］。
	/// </summary>
	public enum SbuAlign
	{
		/// <summary>
		/// Every Sbu enum in this file leaves its values implicit, starting at 0. Inserting or
		/// reordering a member shifts every later value.
		/// </summary>
		TopOrLeft,
		Middle,
		BottomOrRight,
	}

	/// <summary>
	/// アンカーモード。
	/// </summary>
	public enum SbuAnchorMode
	{
		/// <summary>
		/// 設定しないモード。
		/// </summary>
		None,

		/// <summary>
		/// アンカー配置がキープされる。
		/// </summary>
		Keep,

		/// <summary>
		/// 親の面積に沿ってスケールする。
		/// </summary>
		ScaleByArea,
		/// <summary>
		/// 親の幅に沿ってスケールする。
		/// </summary>
		ScaleByWidth,
		/// <summary>
		/// 親の高さに沿ってスケールする。
		/// </summary>
		ScaleByHeight,
		/// <summary>
		/// 親の幅・高さに沿ってスケールする。
		/// </summary>
		ScaleByWidthAndHeight,
	}

	/// <summary>
	/// ビルボードタイプ［描画位置、回転方向］。
	/// </summary>
	public enum SbuBillboardType
	{
		/// <summary>
		/// None is the last member here at 5, not 0. The default value of an SbuBillboardType field
		/// is therefore Screen.
		/// </summary>
		Screen,
		World,
		Camera,
		Object,
		IgnoreParent,
		None,
	}

	/// <summary>
	/// ブレンドモード。
	/// </summary>
	public enum SbuBlendMode
	{
		/// <summary>
		/// デフォルト。
		/// </summary>
		Default,

		/// <summary>
		/// 加算。
		/// </summary>
		Add,
		/// <summary>
		/// 減算。
		/// </summary>
		Subtract,
		/// <summary>
		/// 乗算。
		/// </summary>
		Multiply,
	}

	/// <summary>
	/// キャスト型。
	/// </summary>
	public enum SbuCastType
	{
		/// <summary>
		/// NullCast is 0, so it is the default value of an unset field.
		/// </summary>
		NullCast,
		ImageCast,
		SliceCast,
		ReferenceCast,
	}

	/// <summary>
	/// 文字コード種別。
	/// </summary>
	public enum SbuCharCodeType
	{
		/// <summary>
		/// Ascii is 0 and is the default value.
		/// </summary>
		Ascii,
		ShiftJIS,
		Unicode,
	}


	/// <summary>
	/// クロップブレンドモード。
	/// </summary>
	public enum SbuCropBlendMode
	{
		/// <summary>
		/// The three plain modes take 0 to 2. The two split modes take 3 and 4.
		/// </summary>
		Crop0,
		Crop1,
		Modulate,
		Crop0RGB_Crop1Alpha,
		Crop0RGBA_Crop1Alpha,
	}

	/// <summary>
	/// ベジエ曲線のタイプ。
	/// </summary>
	public enum SbuFCurveType
	{
		/// <summary>
		/// 幅。
		/// </summary>
		Width,
		/// <summary>
		/// 高さ。
		/// </summary>
		Height,

		/// <summary>
		/// 頂点色：左上、（赤成分）。
		/// </summary>
		VertexColorTopLeftR,
		/// <summary>
		/// 頂点色：左上、（緑成分）。
		/// </summary>
		VertexColorTopLeftG,
		/// <summary>
		/// 頂点色：左上、（青成分）。
		/// </summary>
		VertexColorTopLeftB,
		/// <summary>
		/// 頂点色：左上、（アルファ成分）。
		/// </summary>
		VertexColorTopLeftA,

		/// <summary>
		/// 頂点色：右上、（赤成分）。
		/// </summary>
		VertexColorTopRightR,
		/// <summary>
		/// 頂点色：右上、（緑成分）。
		/// </summary>
		VertexColorTopRightG,
		/// <summary>
		/// 頂点色：右上、（青成分）。
		/// </summary>
		VertexColorTopRightB,
		/// <summary>
		/// 頂点色：右上、（アルファ成分）。
		/// </summary>
		VertexColorTopRightA,

		/// <summary>
		/// 頂点色：左下、（赤成分）。
		/// </summary>
		VertexColorBottomLeftR,
		/// <summary>
		/// 頂点色：左下、（緑成分）。
		/// </summary>
		VertexColorBottomLeftG,
		/// <summary>
		/// 頂点色：左下、（青成分）。
		/// </summary>
		VertexColorBottomLeftB,
		/// <summary>
		/// 頂点色：左下、（アルファ成分）。
		/// </summary>
		VertexColorBottomLeftA,

		/// <summary>
		/// 頂点色：右下、（赤成分）。
		/// </summary>
		VertexColorBottomRightR,
		/// <summary>
		/// 頂点色：右下、（緑成分）。
		/// </summary>
		VertexColorBottomRightG,
		/// <summary>
		/// 頂点色：右下、（青成分）。
		/// </summary>
		VertexColorBottomRightB,
		/// <summary>
		/// 頂点色：右下、（アルファ成分）。
		/// </summary>
		VertexColorBottomRightA,

		/// <summary>
		/// クロップ・インデックス0。
		/// </summary>
		CropIndex0,
		/// <summary>
		/// クロップ・インデックス1。
		/// </summary>
		CropIndex1,

		/// <summary>
		/// 平行移動・Ｘ。
		/// </summary>
		Tx,
		/// <summary>
		/// 平行移動・Ｙ。
		/// </summary>
		Ty,
		/// <summary>
		/// 平行移動・Ｚ。
		/// </summary>
		Tz,

		/// <summary>
		/// 回転・Ｘ。
		/// </summary>
		Rx,
		/// <summary>
		/// 回転・Ｙ。
		/// </summary>
		Ry,
		/// <summary>
		/// 回転・Ｚ。
		/// </summary>
		Rz,

		/// <summary>
		/// スケール・Ｘ。
		/// </summary>
		Sx,
		/// <summary>
		/// スケール・Ｙ。
		/// </summary>
		Sy,
		/// <summary>
		/// スケール・Ｚ。
		/// </summary>
		Sz,

		/// <summary>
		/// 表示フラグ。
		/// </summary>
		Display,

		/// <summary>
		/// マテリアル色(0-1)、（赤成分）。
		/// </summary>
		MaterialColorR,
		/// <summary>
		/// マテリアル色(0-1)、（緑成分）。
		/// </summary>
		MaterialColorG,
		/// <summary>
		/// マテリアル色(0-1)、（青成分）。
		/// </summary>
		MaterialColorB,
		/// <summary>
		/// マテリアル色(0-1)、（アルファ成分）。
		/// </summary>
		MaterialColorA,

		/// <summary>
		/// 発光色(0-1)、（赤成分）。
		/// </summary>
		IlluminationColorR,
		/// <summary>
		/// 発光色(0-1)、（緑成分）。
		/// </summary>
		IlluminationColorG,
		/// <summary>
		/// 発光色(0-1)、（青成分）。
		/// </summary>
		IlluminationColorB,
		/// <summary>
		/// 発光色(0-1)、（アルファ成分）。
		/// </summary>
		IlluminationColorA,
	}

	/// <summary>
	/// 補間タイプ。
	/// </summary>
	public enum SbuInterpolationType
	{
		/// <summary>
		/// 定数補間。
		/// </summary>
		Constant,
		/// <summary>
		/// 線形補間。
		/// </summary>
		Linear,
		/// <summary>
		/// エルミート補間。
		/// </summary>
		Hermite,
	}

	/// <summary>
	/// レイアウトの配置・位置。
	/// </summary>
	public enum SbuPivotPosition
	{
		/// <summary>
		/// The nine fixed positions run row by row from 0 to 8, so for index i the row is i / 3 and
		/// the column is i % 3. For example, MiddleRight is 5, which gives row 1 and column 2.
		/// Custom is 9 and lies outside that grid.
		/// </summary>
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight,
		Custom,
	}

	/// <summary>
	/// リピートの種類。
	/// </summary>
	public enum SbuRepeatType
	{
		/// <summary>
		/// フレーム値は変化しない。
		/// </summary>
		Constant,
		/// <summary>
		/// フレーム値は繰り返される。
		/// </summary>
		Repeat,
	}

	/// <summary>
	/// テクスチャのフィルタモード。
	/// </summary>
	public enum SbuTextureFilterMode
	{
		/// <summary>
		/// PointSample is 0 and is the default value.
		/// </summary>
		PointSample,
		Linear,
	}

	/// <summary>
	/// テクスチャのラップモード。
	/// </summary>
	public enum SbuTextureWrapMode
	{
		/// <summary>
		/// Repeat is 0 and is the default value.
		/// </summary>
		Repeat,
		Clamp,
		Mirror,
	}

	/// <summary>
	/// スライスキャストのUV回転。
	/// </summary>
	public enum SbuUvRotation
	{
		/// <summary>
		/// The rotation for each member is its value times 90 degrees. For example, D270 is 3, and
		/// 3 × 90 gives 270.
		/// </summary>
		None,
		D90,
		D180,
		D270,
	}
}
