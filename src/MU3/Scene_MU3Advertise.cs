/*
 * Shows the advertise screen through the shared main camera and loads MU3Home as the only scene
 * once more than ten seconds have passed or the first touch ends.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using CardMaker.Common;
using Scene = CardMaker.Common.Scenes.Scene;




namespace CardMaker.MU3 {

	public class Scene_MU3Advertise : MonoBehaviour {
		//--------------------------------------------------------
		// variable
		
		[SerializeField]
		Canvas canvas_;
		float time_ = 0.0f;
		
		

		//--------------------------------------------------------
		// unity function
		
		void Start() {
			CommonContext ctx = CommonContext.Instance;
			
			this.canvas_.worldCamera = ctx.ContextUI.MainCamera;
		}
		
		void Update() {
			CommonContext ctx   = CommonContext.Instance;
			IInput        input = ctx.ContextUI.getInput();
			
			// Accumulates frame time so the ten-second limit follows real time.
			this.time_ += Time.deltaTime;

			if (10.0f < this.time_ || (0 < input.getTouchCount() && input.getTouch(0).phase == TouchPhase.Ended)) {
				ctx.loadScene(Scene.MU3Home, LoadSceneMode.Single, null);
			}
		}
	}
}
