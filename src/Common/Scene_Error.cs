/*
 * Builds the error scene: wipes the current canvas, objects and context state, unloads unused
 * assets and creates a fresh ContextUI with no background. It then instantiates an ErrorObject on
 * the main canvas and fills it with the daemon's current error info.
 */
using UnityEngine;
using static CardMaker.Common.Scenes;
using CardMaker.Common.Error;

namespace CardMaker.Common
{
	public class Scene_Error : MonoBehaviour
	{
		// @note: プレハブ
		[SerializeField]
		private GameObject _prefabErrorObject;
		[SerializeField]
		private GameObject _prefabContext;

		private void Start()
		{
			CommonContext context = ContextBase<CommonContext>.Instance;

			context.ContextUI.clearCanvas();
			context.destroyAllGameObjects(transform, context.transform, context.SoundManager.CRIWARE);
			context.clear();
			Utility.unloadUnusedAssets();
			
			ContextUI contextUI = Utility.Instantiate(_prefabContext).GetComponent<ContextUI>();
			context.setContextUI(contextUI);

			context.ContextUI.Background = ContextUI.BackType.None;

			Canvas canvas = context.ContextUI.getCanvas(CommonStatic.CanvasLayer.Main, true);
			ErrorObject eo = Utility.Instantiate(_prefabErrorObject, canvas.transform).GetComponent<ErrorObject>();
			eo.setError(AMDaemon.Error.Info);
		}
	}
}
