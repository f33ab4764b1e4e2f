using AMDaemon;
using CardMaker.Common;
using CardMaker.Common.AM;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class CommonContextTests {

		[Fact]
		public void ItBringsTheDaemonPartsToReadyAndTicksThemEachFrame() {
			FrameDriver.Reset();
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			Assert.Same(context, CommonContext.Instance);
			Assert.False(context.AMManager.IsReady);
			for (int i = 0; i < 10 && !context.AMManager.IsReady; ++i) {
				FrameDriver.Step();
			}
			Assert.True(context.AMManager.IsReady);
			Assert.True(context.AMManager.Backup.IsReady);

			// The service switch goes down: a trigger on the next frame only, held after.
			Jvs.SetSwitch(JvsSwitch.Service, true);
			try {
				FrameDriver.Step();
				Assert.True(context.AMManager.JVS.getTriggerOn(JVS.Button.Service));
				FrameDriver.Step();
				Assert.False(context.AMManager.JVS.getTriggerOn(JVS.Button.Service));
				Assert.True(context.AMManager.JVS.getRawState(JVS.Button.Service));
			} finally {
				Jvs.SetSwitch(JvsSwitch.Service, false);
			}
			FrameDriver.Reset();
			Assert.False(CommonContext.Exists);
		}

		[Fact]
		public void TheTestButtonOpensTestModeOnlyWhileItIsEnabled() {
			FrameDriver.Reset();
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			for (int i = 0; i < 10 && !context.AMManager.IsReady; ++i) {
				FrameDriver.Step();
			}
			context.EnableTestMode = false;
			Jvs.SetSwitch(JvsSwitch.Test, true);
			try {
				FrameDriver.Step();
				Assert.NotEqual(Scenes.Scene.TestMode, context.CurrentScene);
				Jvs.SetSwitch(JvsSwitch.Test, false);
				FrameDriver.Step();
				context.EnableTestMode = true;
				Jvs.SetSwitch(JvsSwitch.Test, true);
				FrameDriver.Step();
				Assert.Equal(Scenes.Scene.TestMode, context.CurrentScene);
				FrameDriver.Step();
				Assert.NotNull(GameObject.Find("Scene_TestMode"));
			} finally {
				Jvs.SetSwitch(JvsSwitch.Test, false);
				FrameDriver.Reset();
			}
		}
	}
}
