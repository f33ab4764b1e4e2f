using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class HostTests {

		[Fact]
		public void TheStartRunsTheFirstSceneUntilTheFrameLimitAndEndsWithZero() {
			FrameDriver.Reset();
			var logs = new List<string>();
			Application.LogCallback onLog = (condition, stackTrace, type) => logs.Add(condition);
			Application.logMessageReceived += onLog;
			try {
				Assert.Equal(0, Program.Main(new[] { "10" }));
			} finally {
				Application.logMessageReceived -= onLog;
			}
			// Scene_PowerOnTest made CommonContext, whose AMManager ticked the daemon to ready ...
			Assert.True(AMDaemon.Core.IsReady);
			// ... and then stopped where the engine would: its prefab fields are set by the scene file.
			Assert.Contains(logs, log => log.Contains("instantiate is null"));
		}
	}
}
