using System;
using System.Collections.Generic;
using System.Reflection;
using CardMaker.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class WidgetTests : IDisposable {

		/// <summary>
		/// Reset on both sides, so widgets from another test never take part in this one's frames.
		/// </summary>
		public WidgetTests() { FrameDriver.Reset(); }
		public void Dispose() { FrameDriver.Reset(); }

		static void setField(object target, string name, object value) {
			target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		[Fact]
		public void ATimerClearedDuringItsTimeUpEffectTimesOutAgainWhenRestarted() {
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			context.setSoundManager(new CardMaker.Common.Sound.SoundManager());
			// The context's UI with its credit panel, which hides itself at Awake.
			var ui = new GameObject("ContextUI");
			// The objects are built inactive so Awake runs only after the private fields are set,
			// when SetActive(true) is called.
			ui.SetActive(false);
			var menu = new GameObject("CommonEMoneyMenu");
			menu.SetActive(false);
			menu.AddComponent<CommonEMoneyMenu>();
			var panel = new GameObject("CommonCredit");
			panel.SetActive(false);
			CommonCredit credit = panel.AddComponent<CommonCredit>();
			setField(credit, "prefabEMoneyMenu_", menu);
			panel.SetActive(true);
			ContextUI contextUI = ui.AddComponent<ContextUI>();
			setField(contextUI, "uiCredit_", credit);
			context.setContextUI(contextUI);

			var timerObject = new GameObject("Timer");
			timerObject.SetActive(false);
			// Adding components to an inactive object defers Awake. The animator, counter and
			// prefabs are therefore in place before the timer wakes.
			CommonTimer timer = timerObject.AddComponent<CommonTimer>();
			setField(timer, "animator_", timerObject.AddComponent<Animator>());
			setField(timer, "uiCounter_", timerObject.AddComponent<MU3UICounter>());
			// The counter writes its number into a Text on the same object.
			timerObject.AddComponent<Text>();
			var timerBase = new GameObject("TimerBase");
			timerBase.AddComponent<Animator>();
			setField(timer, "prefabBase_", timerBase);
			var timeUp = new GameObject("TimeUp");
			timeUp.AddComponent<Animator>();
			setField(timer, "prefabTimeup_", timeUp);
			timerObject.SetActive(true);
			// This frame runs the Start methods of the objects activated above.
			FrameDriver.Step();

			int timeOuts = 0;
			timer.start(1, t => ++timeOuts, false, true);
			for (int i = 0; i < 180; ++i) {
				FrameDriver.Step();
			}
			// The time-up effect is still playing when the screen clears the timer and starts it again.
			Assert.Equal(0, timeOuts);
			timer.clear();
			timer.start(1, t => ++timeOuts);
			// The loop stops at the first timeout. Asserting exactly one then shows the restarted
			// timer fired, and only once.
			for (int i = 0; i < 180 && 0 == timeOuts; ++i) {
				FrameDriver.Step();
			}
			Assert.Equal(1, timeOuts);
		}

		[Fact]
		public void CounterShowsTheNumberSet() {
			var go = new GameObject("Counter");
			Text text = go.AddComponent<Text>();
			MU3UICounter counter = go.AddComponent<MU3UICounter>();

			counter.CounterAsInt = 12;
			Assert.Equal("12", text.text);
			counter.Counter = 3.7f;
			// The shown text truncates rather than rounds, while Counter keeps the float.
			Assert.Equal("3", text.text);
			Assert.Equal(3.7f, counter.Counter);

			MU3UICounterInt whole = new GameObject("CounterInt").AddComponent<MU3UICounterInt>();
			Text wholeText = whole.gameObject.AddComponent<Text>();
			whole.Counter = 5;
			Assert.Equal("5", wholeText.text);
		}

		[Fact]
		public void ToggleFlipsOnClickShowsItsStateAndTellsTheCaller() {
			var go = new GameObject("Toggle");
			Animator animator = go.AddComponent<Animator>();
			var label = new GameObject("Label");
			label.transform.SetParent(go.transform, false);
			label.AddComponent<TextMeshProUGUI>();
			MU3UIToggleButton toggle = go.AddComponent<MU3UIToggleButton>();
			var clicked = new List<bool>();
			toggle.OnClick = button => clicked.Add(button.On);

			// init sets the state without calling OnClick.
			toggle.init(true);
			toggle.Label.text = "レア度";
			Assert.True(toggle.On);
			Assert.Null(toggle.Value);
			// The animator's "state" is 1 for on and 0 for off.
			Assert.Equal(1, animator.GetInteger("state"));
			Assert.Empty(clicked);

			toggle.OnPointerClick(null);
			Assert.False(toggle.On);
			Assert.Equal(0, animator.GetInteger("state"));
			Assert.Equal(new[] { false }, clicked);

			// When disabled, the state is 2 and clicks neither flip the toggle nor reach the
			// caller.
			toggle.Enable = false;
			Assert.Equal(2, toggle.AnimatorState);
			toggle.OnPointerClick(null);
			Assert.False(toggle.On);
			Assert.Single(clicked);

			// set with true as its second argument calls OnClick, unlike init.
			toggle.set(true, true);
			Assert.Equal(new[] { false, true }, clicked);
		}
	}
}
