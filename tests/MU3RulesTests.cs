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
	}
}
