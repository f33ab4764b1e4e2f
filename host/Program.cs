// The start: plays the Unity player's part. It loads the first scene of Scenes.Names and runs frames
// at a fixed step until Application.Quit or the frame limit given on the command line (none: no
// limit). The engine stand-in finds StreamingAssets in the working folder or a parent, or by the
// setting UNITY_STREAMING_ASSETS, and prints the engine log to the console.
using UnityEngine;
using UnityEngine.SceneManagement;
using CardMaker.Common;

public static class Program {

	public static int Main(string[] args) {
		int frameLimit = (args.Length > 0) ? int.Parse(args[0]) : 0;
		SceneManager.LoadScene(Scenes.get(Scenes.Scene.PowerOnTest));
		for (int frame = 0; (frameLimit <= 0 || frame < frameLimit) && !Application.QuitRequested; ++frame) {
			FrameDriver.Step();
		}
		return 0;
	}
}
