/*
 * Unity component holding a GUI skin reference; its static accessors always report no instance:
 * null and false.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CardMaker.Common.DebugUI
{
	public class DebugUI : MonoBehaviour
	{
        public GUISkin prefabSkin_;

        public static DebugUI instance
		{
			get
			{
				return null;
			}
		}

		public DebugUI()
		{
		}

		public static bool Exists
		{
			get
			{
				return false;
			}
		}
	}
}
