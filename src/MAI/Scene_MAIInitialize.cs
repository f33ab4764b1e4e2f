/*
 * Immediately replaces this scene by loading the Aime scene in Single mode from Start, with no
 * completion callback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using CardMaker.Common;
using Scene = CardMaker.Common.Scenes.Scene;

namespace CardMaker.MAI {
	// 初期化シーン 起動後すぐにAimeシーンへ遷移する
	public class Scene_MAIInitialize : MonoBehaviour {
		// Functions

		private void Start () {
			ContextBase<CommonContext>.Instance.loadScene( Scene.MAIAime, LoadSceneMode.Single, null );
		}
		
	}
}
