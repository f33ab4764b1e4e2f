/*
 * Entry scene: on Start it asks the common context to load MU3Aime in Single mode, with no
 * completion callback.
 */
using UnityEngine.SceneManagement;

namespace CardMaker.MU3
{
    /// <summary>
    /// エントリーポイント
    /// </summary>
    public class Scene_MU3Initialize : UnityEngine.MonoBehaviour
    {
        private void Start() { Common.ContextBase<Common.CommonContext>.Instance.loadScene(Common.Scenes.Scene.MU3Aime, UnityEngine.SceneManagement.LoadSceneMode.Single, null); }
    }
}
