/*
 * Camera-attached component exposing a hide-flag mask that keeps objects unsaved and uneditable,
 * plus a category count.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace CardMaker.Common
{
	[RequireComponent(typeof(Camera))]
	public class Colorblind : MonoBehaviour
	{
		public Colorblind()
		{
		}

		public const HideFlags DontSave = HideFlags.DontSaveInEditor
			| HideFlags.NotEditable
			| HideFlags.DontSaveInBuild;

		const int NumCategories = 9;
	}
}
