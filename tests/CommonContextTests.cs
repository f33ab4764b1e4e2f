using System;
using System.Collections.Generic;
using System.Reflection;
using AMDaemon;
using CardMaker.Common;
using CardMaker.Common.AM;
using CardMaker.Common.Error;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class CommonContextTests {

		[Fact]
		public void ItBringsTheDaemonPartsToReadyAndTicksThemEachFrame() {
			FrameDriver.Reset();
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			// Instance is set as soon as the component is added.
			Assert.Same(context, CommonContext.Instance);
			// Readiness takes frames, so it is false right after creation.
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
			// Reset destroys the context along with its singleton.
			Assert.False(CommonContext.Exists);
		}

		[Fact]
		public void TheTestButtonOpensTestModeOnlyWhileItIsEnabled() {
			FrameDriver.Reset();
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			for (int i = 0; i < 10 && !context.AMManager.IsReady; ++i) {
				FrameDriver.Step();
			}
			// While test mode is disabled, the pressed switch must not change the scene.
			context.EnableTestMode = false;
			Jvs.SetSwitch(JvsSwitch.Test, true);
			try {
				FrameDriver.Step();
				Assert.NotEqual(Scenes.Scene.TestMode, context.CurrentScene);
				// The switch is released for a frame, so the next press reads as a new trigger.
				Jvs.SetSwitch(JvsSwitch.Test, false);
				FrameDriver.Step();
				context.EnableTestMode = true;
				Jvs.SetSwitch(JvsSwitch.Test, true);
				FrameDriver.Step();
				Assert.Equal(Scenes.Scene.TestMode, context.CurrentScene);
				// The scene object only exists a frame after the scene changes.
				FrameDriver.Step();
				Assert.NotNull(GameObject.Find("Scene_TestMode"));
			} finally {
				Jvs.SetSwitch(JvsSwitch.Test, false);
				FrameDriver.Reset();
			}
		}

		/// <summary>
		/// Unlike the other helpers, this waits with no frame limit.
		/// </summary>
		static CommonContext ready() {
			FrameDriver.Reset();
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			while (!context.AMManager.IsReady) {
				FrameDriver.Step();
			}
			return context;
		}

		/// <summary>
		/// Fills a private field as the scene file would. A wrong name makes GetField return null
		/// and the call throw.
		/// </summary>
		static void setField(object target, string name, object value) {
			target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		[Fact]
		public void TheCoinSlotsRefuseCoinsWhileClosedAndTakeThemWhileOpen() {
			CommonContext context = ready();
			ClosingTime closingTime = context.AMManager.Backup.ClosingTime;
			try {
				// Ten minutes to the closing time is past the last call: closed.
				DateTime closing = DateTime.Now.AddMinutes(10);
				closingTime.Hour = closing.Hour;
				closingTime.Minute = closing.Minute;
				closingTime.IsValid = true;
				// Two frames let the operation layer see the new closing time before the coin
				// check.
				FrameDriver.Step();
				FrameDriver.Step();
				Assert.False(context.OperationManager.isCoinAcceptable());
				Assert.False(AMDaemon.Credit.InsertCoin(0, 1));
				Assert.Equal(0, context.AMManager.Credit.Count);

				// With the closing time invalid, the slots open again.
				closingTime.IsValid = false;
				FrameDriver.Step();
				FrameDriver.Step();
				Assert.True(AMDaemon.Credit.InsertCoin(0, 1));
				Assert.Equal(1, context.AMManager.Credit.Count);
			} finally {
				// Undoes the closing time and pays out any credit, so later tests start open and
				// with none.
				closingTime.clear();
				context.AMManager.Credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, context.AMManager.Credit.Count);
				FrameDriver.Reset();
			}
		}

		[Fact]
		public void TheErrorScreenAfterTheInitializeScreenShowsTheErrorNumber() {
			CommonContext context = ready();
			var errorHandler = new GameObject("CriWareErrorHandler").AddComponent<CriWareErrorHandler>();
			var initializer = new GameObject("CriWareLibraryInitializer").AddComponent<CriWareLibraryInitializer>();
			var soundManager = new CardMaker.Common.Sound.SoundManager();
			soundManager.initialize(errorHandler.gameObject, initializer.gameObject, false);
			context.setSoundManager(soundManager);
			try {
				// The prefabs the scene file hands the screen, kept inactive under it as assets are.
				var scene = new GameObject("Scene_Error");
				// An inactive object runs no Awake or OnEnable, so the screen only starts once its
				// fields are set and the scene is activated below.
				scene.SetActive(false);
				Scene_Error screen = scene.AddComponent<Scene_Error>();
				var prefabContext = new GameObject("ContextUI");
				prefabContext.SetActive(false);
				prefabContext.transform.SetParent(scene.transform);
				prefabContext.AddComponent<ContextUI>();
				var prefabError = new GameObject("ErrorObject");
				prefabError.SetActive(false);
				prefabError.transform.SetParent(scene.transform);
				setField(prefabError.AddComponent<ErrorObject>(), "_errorNoText", prefabError.AddComponent<MU3Text>());
				setField(screen, "_prefabContext", prefabContext);
				setField(screen, "_prefabErrorObject", prefabError);

				// Scene_PowerOnTest's ContextUI, then Scene_Initialize's clear and its printer error.
				context.setContextUI(UnityEngine.Object.Instantiate(prefabContext).GetComponent<ContextUI>());
				context.clear();
				AMDaemon.Error.Set(6804);
				scene.SetActive(true);
				FrameDriver.Step();
				// The search includes inactive objects, so the error object is found whatever
				// state it is in.
				ErrorObject shown = context.ContextUI.getCanvas(CommonStatic.CanvasLayer.Main).GetComponentInChildren<ErrorObject>(true);
				Assert.Equal("6804", ((MU3Text)typeof(ErrorObject).GetField("_errorNoText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shown)).text);
			} finally {
				// Clears the static error so later tests start without one.
				typeof(AMDaemon.Error).GetField("info_", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				soundManager.terminate();
				FrameDriver.Reset();
			}
		}

		[Fact]
		public void TheCreditPanelHiddenByItsAwakeDoesNotRunItsOnEnable() {
			FrameDriver.Reset();
			var logs = new List<string>();
			// Every log message is kept. Any line at all, not just an error, fails the test.
			Application.LogCallback onLog = (condition, stackTrace, type) => logs.Add(condition);
			Application.logMessageReceived += onLog;
			try {
				var prefabMenu = new GameObject("CommonEMoneyMenu");
				prefabMenu.SetActive(false);
				prefabMenu.AddComponent<CommonEMoneyMenu>();
				var panel = new GameObject("CommonCredit");
				panel.SetActive(false);
				setField(panel.AddComponent<CommonCredit>(), "prefabEMoneyMenu_", prefabMenu);
				// At boot no context is up yet: OnEnable would read its credits.
				panel.SetActive(true);
				// The panel turned itself off again in its Awake.
				Assert.False(panel.activeSelf);
				Assert.Empty(logs);
			} finally {
				Application.logMessageReceived -= onLog;
				FrameDriver.Reset();
			}
		}
	}
}
