// The start: plays the Unity player's part. It loads the first scene of Scenes.Names and runs frames
// at a fixed step, at the pace of the clock, until Application.Quit or the frame limit given on the command line (none: no
// limit). The engine stand-in finds StreamingAssets in the working folder or a parent, or by the
// setting UNITY_STREAMING_ASSETS, and prints the engine log to the console.
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using CardMaker.Common;

public static class Program {

	public static int Main(string[] args) {
		int frameLimit = (args.Length > 0) ? int.Parse(args[0]) : 0;
		SceneManager.LoadScene(Scenes.get(Scenes.Scene.PowerOnTest));
		Stopwatch clock = Stopwatch.StartNew();
		for (int frame = 0; (frameLimit <= 0 || frame < frameLimit) && !Application.QuitRequested; ++frame) {
			FrameDriver.Step();
			// Frames keep the pace of the clock, as the player's do.
			int ahead = (int)((frame + 1) * FrameDriver.DeltaTime * 1000) - (int)clock.ElapsedMilliseconds;
			if (ahead > 0) {
				Thread.Sleep(ahead);
			}
		}
		// As the player does at quit: every object is destroyed, so OnDestroy lets each part end.
		FrameDriver.Reset();
		return 0;
	}
}
