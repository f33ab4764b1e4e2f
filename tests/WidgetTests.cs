using System;
using System.Collections.Generic;
using CardMaker.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class WidgetTests : IDisposable {

		public WidgetTests() { FrameDriver.Reset(); }
		public void Dispose() { FrameDriver.Reset(); }

		[Fact]
		public void CounterShowsTheNumberSet() {
			var go = new GameObject("Counter");
			Text text = go.AddComponent<Text>();
			MU3UICounter counter = go.AddComponent<MU3UICounter>();

			counter.CounterAsInt = 12;
			Assert.Equal("12", text.text);
			counter.Counter = 3.7f;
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

			toggle.init(true);
			toggle.Label.text = "レア度";
			Assert.True(toggle.On);
			Assert.Null(toggle.Value);
			Assert.Equal(1, animator.GetInteger("state"));
			Assert.Empty(clicked);

			toggle.OnPointerClick(null);
			Assert.False(toggle.On);
			Assert.Equal(0, animator.GetInteger("state"));
			Assert.Equal(new[] { false }, clicked);

			toggle.Enable = false;
			Assert.Equal(2, toggle.AnimatorState);
			toggle.OnPointerClick(null);
			Assert.False(toggle.On);
			Assert.Single(clicked);

			toggle.set(true, true);
			Assert.Equal(new[] { false, true }, clicked);
		}
	}
}
