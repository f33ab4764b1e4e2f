using System;
using CardMaker.Common;
using CardMaker.MU3;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace CardMaker.Tests {

	/// <summary>
	/// The MU3 card rules the card list, gacha and print screens rest on, for card 100002 of the
	/// shipped data (rarity R, powers 100 150 160 170 180 190 210 230 250 at levels 1 50 55 60 65 70 80 90 100, and 270 after full awakening).
	/// </summary>
	[Collection("Engine")]
	public class MU3RulesTests : IDisposable {

		public MU3RulesTests() {
			FrameDriver.Reset();
			var loader = new GameObject("CommonContext").AddComponent<CommonContext>().MU3DataManager.initialize(MU3DataTests.DataRoot());
			while (loader.moveNext()) { }
			Assert.False(loader.IsErrorOccurred);
		}

		public void Dispose() {
			FrameDriver.Reset();
		}

		[Fact]
		public void OwnedCopiesAreCappedByRarityAndLevelCapAndPowerFollowCopiesAndAwakening() {
			// The server's record: three copies at level 52.
			var record = UserCard.create();
			record.cardId = 100002;
			record.digitalStock = 3;
			record.level = 52;
			record.printCount = 1;
			var card = new MU3UserCard();
			card.copyFrom(record);
			Assert.Equal(10 + 2 * 5, card.MaxLevel);
			// Between levels 50 and 55, two fifths of the way from 150 to 160.
			Assert.Equal(154, card.Power);
			Assert.False(card.IsEnableChoKaika);
			Assert.Equal(0, card.AwakeNo);

			// An R card holds five copies at most.
			card.addOwnCount(9);
			Assert.Equal(5, card.OwnCount);
			card.subPrintableCount(3);
			Assert.Equal(0, card.PrintableCount);

			// Awakening adds 40 levels to the cap; the power at the cap (level 60) is the table's.
			card.KaikaDate = DateTime.Now;
			Assert.Equal(1, card.AwakeNo);
			Assert.Equal(10 + 2 * 5 + 40, card.MaxLevel);
			Assert.Equal(170, card.MaxPower);
			// Full awakening takes the last power whatever the level, and cannot come twice.
			card.ChoKaikaDate = DateTime.Now;
			Assert.Equal(2, card.AwakeNo);
			Assert.Equal(270, card.Power);
			Assert.False(card.IsEnableChoKaika);
			Assert.True(card.IsKaikaInThisTime && card.IsChoKaikaInThisTime);
		}

		[Fact]
		public void ABannerShowsAnAfternoonEndTimeOnTheTwentyFourHourClock() {
			var toDateTimeString = typeof(MU3_Topmenu_Top).GetMethod("toDateTimeString", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
			Assert.Equal("2030年06月30日＜15:00＞まで", toDateTimeString.Invoke(null, new object[] { new DateTime(2030, 6, 30, 15, 0, 0) }));
		}

		[Fact]
		public void ADisabledCardTileTakesNoDoubleClickOrHold() {
			var button = new GameObject("Card").AddComponent<MU3UICardButton>();
			button.interactable = false;
			int fired = 0;
			button.onDoubleClick.AddListener(() => ++fired);
			button.onHold.AddListener(() => ++fired);
			// Two taps 0.2 s apart, then a press held for a second.
			button.OnPointerClick(new PointerEventData { clickTime = 1f });
			button.OnPointerClick(new PointerEventData { clickTime = 1.2f });
			button.OnPointerDown(new PointerEventData());
			for (int i = 0; i < 60; ++i) FrameDriver.Step();
			Assert.Equal(0, fired);
		}

		[Fact]
		public void ADialogWithoutDelayedClickAnswersItsCallerOnce() {
			const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
			Action<object, string, object> serialized = (target, field, value) => target.GetType().GetField(field, Private).SetValue(target, value);
			var context = CommonContext.Instance;
			context.setSoundManager(new CardMaker.Common.Sound.SoundManager());
			// The credit panel and the header timer, as their prefabs make them.
			var parts = new GameObject("Parts");
			parts.SetActive(false);
			context.setContextUI(new GameObject("ContextUI").AddComponent<ContextUI>());
			serialized(context.ContextUI, "uiCredit_", parts.AddComponent<CommonCredit>());
			serialized(context.ContextUI.UICredit, "emoneyMenu_", parts.AddComponent<CommonEMoneyMenu>());
			MU3Context.create();
			try {
				serialized(MU3Context.Instance.UIHeader, "timer_", parts.AddComponent<CommonTimer>());
				// The error panel with its text and button slots.
				var content = new GameObject("Error");
				foreach (string name in new[] { MU3Dialog.NameText, MU3Dialog.NameOK, MU3Dialog.NameYes, MU3Dialog.NameNo }) {
					var child = new GameObject(name);
					child.transform.SetParent(content.transform);
					if (name == MU3Dialog.NameText) child.AddComponent<MU3Text>();
				}
				var contents = new GameObject[(int)MU3Dialog.Type.Error + 1];
				contents[(int)MU3Dialog.Type.Error] = content;
				var dialog = new GameObject("Dialog").AddComponent<MU3Dialog>();
				serialized(dialog, "animator_", dialog.gameObject.AddComponent<Animator>());
				serialized(dialog, "contents_", contents);
				serialized(dialog, "window0_", parts.AddComponent<MU3UIContains>());
				serialized(dialog, "window1_", parts.AddComponent<MU3UIContains>());

				// Answered by its timeout of a tenth of a second.
				int answers = 0;
				dialog.initialize("Error", 0, (d, selected) => ++answers, 0.1f, MU3Dialog.Flag_AutoDestroy);
				for (int i = 0; i < 120; ++i) FrameDriver.Step();
				Assert.Equal(1, answers);
			} finally {
				MU3Context.destroy();
			}
		}
	}
}
