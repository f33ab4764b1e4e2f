// The start: plays the Unity player's part. It points the engine stand-in at the shipped
// StreamingAssets, loads the first scene of Scenes.Names and runs frames at a fixed step until
// Application.Quit or the frame limit given on the command line (0 or none: no limit).
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using CardMaker.Common;

static class Program {

	static int Main(string[] args) {
		int frameLimit = (args.Length > 0) ? int.Parse(args[0]) : 0;
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS"))) {
			Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		}
		SceneManager.LoadScene(Scenes.get(Scenes.Scene.PowerOnTest));
		for (int frame = 0; (frameLimit <= 0 || frame < frameLimit) && !Application.QuitRequested; ++frame) {
			FrameDriver.Step();
		}
		return 0;
	}
}
