/*
 * Immediately hands off to the CHUAime scene, loaded in Single mode with no load callback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using CardMaker.Common;

namespace CardMaker.CHU
{
    public class Scene_CHUInitialize : MonoBehaviour
    {
        private void Start()
        {
            CommonContext.Instance.loadScene(Scenes.Scene.CHUAime, LoadSceneMode.Single, null);
        }
    }
}
