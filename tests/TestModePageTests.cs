using System;
using System.Collections.Generic;
using System.Reflection;
using CardMaker.Common.TestMode;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	// Test-mode pages as a prefab would give them: rows from ItemDefine data, read by the page's
	// own input handling one frame at a time.
	[Collection("Engine")]
	public class TestModePageTests : IDisposable {

		class Buttons : TestModeInput {
			public TestModeButton? pressed;
			/// <summary>
			/// A set button counts as both just pressed and held for that frame.
			/// </summary>
			public bool getTriggerOn(TestModeButton button) { return pressed == button; }
			public bool getStateOn(TestModeButton button) { return pressed == button; }
		}

		readonly Buttons input_ = new Buttons();

		public TestModePageTests() { FrameDriver.Reset(); }
		public void Dispose() { FrameDriver.Reset(); }

		static void setField(Type type, object target, string name, object value) {
			type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		// Fills the fields a page prefab holds, then wakes the page.
		T makePage<T>(OpType opType, params ItemDefine[] rows) where T : TestModePage {
			var go = new GameObject(typeof(T).Name);
			// Inactive until the prefab fields are set, so the page wakes with them filled.
			go.SetActive(false);
			T page = go.AddComponent<T>();
			setField(typeof(TestModePage), page, "_itemDefines", rows);
			setField(typeof(TestModePage), page, "_opType", opType);
			setField(typeof(TestModeObject), page, "_titles", new[] { "システムテストモード" });
			page.input = input_;
			go.SetActive(true);
			// One frame so the page finishes starting before any input.
			FrameDriver.Step();
			return page;
		}

		void press(TestModeButton button) {
			input_.pressed = button;
			FrameDriver.Step();
			// A press lasts exactly one frame.
			input_.pressed = null;
		}

		[Fact]
		public void CursorSkipsUnselectableRowsAndDecisionActsOnTheRowUnderIt() {
			var results = new List<TestModePage.Result>();
			var page = makePage<TestModePageSystemTest>(OpType.Select,
				new ItemDefine { lineNumber = 0, label = "システムテストモードに移行しますか？" },
				new ItemDefine { lineNumber = 2, label = "移行する", isSelectable = true },
				new ItemDefine { lineNumber = 3, label = "移行しない", isSelectable = true, isFinishOnSelect = true });
			page.onFinish = results.Add;

			press(TestModeButton.TestForward);	// row 1
			press(TestModeButton.TestForward);	// row 2
			press(TestModeButton.TestDecision);
			// Row 2 finishes on selection, which answers GoBack.
			Assert.Equal(new[] { TestModePage.Result.GoBack }, results);

			press(TestModeButton.TestForward);	// wraps past the unselectable row 0 to row 1
			press(TestModeButton.TestDecision);
			Assert.Equal(TestModePage.Result.GoToSystemTest, results[1]);
		}

		[Fact]
		public void DecisionOnTheSoundRowStepsTheLevelShownInItsValue() {
			// Made before the page wakes.
			new GameObject("CommonContext").AddComponent<CardMaker.Common.CommonContext>();
			var page = makePage<TestModePageGameSetting>(OpType.Select,
				new ItemDefine { lineNumber = 0, label = "アドバタイズサウンド", isSelectable = true, hasValueField = true },
				new ItemDefine { lineNumber = 2, label = "終了", isSelectable = true, isFinishOnSelect = true });
			var rows = (List<Item>)typeof(TestModePage).GetField("_itemList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
			Assert.Equal("100%", rows[0].valueText.text);

			press(TestModeButton.TestDecision);
			// Each decision steps 25 down: 100, 75, 50, 25, then OFF after the fourth, then back
			// to 100.
			Assert.Equal("75%", rows[0].valueText.text);
			press(TestModeButton.TestDecision);
			press(TestModeButton.TestDecision);
			press(TestModeButton.TestDecision);
			Assert.Equal("OFF", rows[0].valueText.text);
			press(TestModeButton.TestDecision);
			Assert.Equal("100%", rows[0].valueText.text);
		}

		[Fact]
		public void PagedPageOpensTheNextPageInItsPlaceOrGoesBack() {
			var nextPage = new GameObject("NextPage");
			nextPage.SetActive(false);
			nextPage.AddComponent<TestModePage>();

			var results = new List<TestModePage.Result>();
			var page = makePage<TestModePage>(OpType.UpDownLeftRight, new ItemDefine { lineNumber = 0, label = "データ名", hasValueField = true });
			page.onFinish = results.Add;
			press(TestModeButton.TestDecision);
			// With no next page, decision goes back.
			Assert.Equal(new[] { TestModePage.Result.GoBack }, results);

			setField(typeof(TestModePage), page, "_nextPagePrefab", nextPage);
			press(TestModeButton.TestForward);
			// Destroy takes effect at the end of the frame, so one more frame is stepped before
			// checking.
			FrameDriver.Step();
			// A destroyed Unity object compares false.
			Assert.False(page);
			GameObject[] roots = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
			// The inactive prefab and the page opened from it both count.
			Assert.Equal(2, Array.FindAll(roots, root => root.name == "NextPage").Length);
		}
	}
}
