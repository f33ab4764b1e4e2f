/*
 * Arrow button whose write-only Type picks one of four faces: Left and Right allow clicks, while
 * the two Disabled variants turn them off.
 */
using System;
using UnityEngine;

namespace CardMaker.Common
{
	/// <summary>
	/// 矢印ボタン
	/// </summary>
	public class CommonArrowButton : MU3UIButton
	{
		#region 列挙型
		/// <summary>
		/// 表示種別.
		/// </summary>
		public enum FaceType
		{
			Left = 0,
			LeftDisabled,
			Right,
			RightDisabled,
		}
		#endregion // 列挙型

		[SerializeField]
		private MU3UIImageChanger faceImage_;

		#region プロパティ
		/// <summary>
		/// ボタン表示タイプのセット.
		/// </summary>
		public FaceType Type
		{
			set
			{
				switch(value)
				{
					case FaceType.Left:
					case FaceType.Right:
					Enable = true;
						break;
					case FaceType.LeftDisabled:
					case FaceType.RightDisabled:
					Enable = false;
						break;
				}

				// The enum value is the image pattern index, so FaceType order must match
				// faceImage_'s patterns.
				faceImage_.patternNumber = (int)value;
			}
		}
		#endregion // プロパティ
	}
}
