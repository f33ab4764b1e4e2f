/*
 * Holds inspector references to a canvas, a card renderer and a card preview, with no behavior of
 * its own.
 */
using CardMaker.Common;
using UnityEngine;
using CardMaker.MU3.DB;
using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
	/// <summary>
	/// @brief MU3 デバッグ印刷画面
	/// </summary>
	public class Scene_MU3DebugPrint : MonoBehaviour
	{
		[SerializeField]
		Canvas canvas_;
		[SerializeField]
		private MU3CardRenderer cardRenderer_;
		[SerializeField]
		private UI_CMN_CardData_00 cardPreview_;
	}
}
