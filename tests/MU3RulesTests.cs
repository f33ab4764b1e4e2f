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

		static void serialized(object target, string field, object value) {
			target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
		}

		/// <summary>
		/// Makes the MU3 context with the credit panel and the header timer, as their prefabs make them,
		/// and a dialog whose panel of the given type holds the named slots, as the dialog prefab does.
		/// </summary>
		static MU3Dialog createDialog(MU3Dialog.Type type, params string[] slots) {
			var context = CommonContext.Instance;
			context.setSoundManager(new CardMaker.Common.Sound.SoundManager());
			var parts = new GameObject("Parts");
			parts.SetActive(false);
			context.setContextUI(new GameObject("ContextUI").AddComponent<ContextUI>());
			serialized(context.ContextUI, "uiCredit_", parts.AddComponent<CommonCredit>());
			// The e-money menu with the state machine its Start makes.
			var emoneyMenu = parts.AddComponent<CommonEMoneyMenu>();
			var menuMode = typeof(Mode<,>).MakeGenericType(typeof(CommonEMoneyMenu), typeof(CommonEMoneyMenu).GetNestedType("State", System.Reflection.BindingFlags.NonPublic));
			serialized(emoneyMenu, "mode_", Activator.CreateInstance(menuMode, new object[] { emoneyMenu }));
			serialized(context.ContextUI.UICredit, "emoneyMenu_", emoneyMenu);
			MU3Context.create();
			var timer = parts.AddComponent<CommonTimer>();
			serialized(timer, "animator_", parts.AddComponent<Animator>());
			serialized(timer, "uiCounter_", parts.AddComponent<MU3UICounter>());
			serialized(MU3Context.Instance.UIHeader, "timer_", timer);
			var content = new GameObject(type.ToString());
			foreach (string name in slots) {
				var child = new GameObject(name);
				child.transform.SetParent(content.transform);
				if (name.StartsWith("TXT_")) child.AddComponent<MU3Text>();
				if (name == MU3Dialog.NameCreditCount) child.AddComponent<MU3UICounter>();
			}
			var contents = new GameObject[(int)type + 1];
			contents[(int)type] = content;
			var dialog = new GameObject("Dialog").AddComponent<MU3Dialog>();
			content.transform.SetParent(dialog.transform);
			serialized(dialog, "animator_", dialog.gameObject.AddComponent<Animator>());
			serialized(dialog, "contents_", contents);
			serialized(dialog, "window0_", parts.AddComponent<MU3UIContains>());
			serialized(dialog, "window1_", parts.AddComponent<MU3UIContains>());
			var button = new GameObject("Button").AddComponent<CommonDialogButton>();
			serialized(button, "imageChanger_", button.gameObject.AddComponent<MU3UIImageChanger>());
			serialized(dialog, "prefabButton_", button.gameObject);
			serialized(dialog, "prefabCreditInfo_", new GameObject("CreditInfo"));
			return dialog;
		}

		[Fact]
		public void ADialogWithoutDelayedClickAnswersItsCallerOnce() {
			try {
				var dialog = createDialog(MU3Dialog.Type.Error, MU3Dialog.NameText, MU3Dialog.NameOK, MU3Dialog.NameYes, MU3Dialog.NameNo);
				// Answered by its timeout of a tenth of a second.
				int answers = 0;
				dialog.initialize("Error", 0, (d, selected) => ++answers, 0.1f, MU3Dialog.Flag_AutoDestroy);
				for (int i = 0; i < 120; ++i) FrameDriver.Step();
				Assert.Equal(1, answers);
			} finally {
				MU3Context.destroy();
			}
		}

		[Fact]
		public void ACreditDialogCancelledWhileItClosesStaysCancelledWhenCreditComesIn() {
			for (int i = 0; i < 10 && !CommonContext.Instance.AMManager.IsReady; ++i) FrameDriver.Step();
			var credit = CommonContext.Instance.AMManager.Credit;
			try {
				var dialog = createDialog(MU3Dialog.Type.Credit, MU3Dialog.NameCreditNeeds, MU3Dialog.NameCreditConsume, MU3Dialog.NameCreditCount,
					MU3Dialog.NameInsertCoins, MU3Dialog.NameEMoneyUsable, MU3Dialog.NameOK, MU3Dialog.NameYes, MU3Dialog.NameNo);
				int answer = -1;
				dialog.initializeCredit(1, (d, selected) => answer = selected, false);
				FrameDriver.Step();
				// The player presses Cancel, then puts in the credit before the dialog has closed.
				var cancel = dialog.GetComponentInChildren<CommonDialogButton>();
				cancel.OnPointerDown(new PointerEventData());
				cancel.OnPointerUp(new PointerEventData());
				AMDaemon.Credit.InsertCoin(0, credit.CoinsPerCredit);
				for (int i = 0; i < 10; ++i) FrameDriver.Step();
				dialog.GetComponent<Animator>().Play(CommonStatic.AnimID_Out, 0, 1f);
				FrameDriver.Step();
				Assert.Equal(MU3Dialog.Result_No, answer);
			} finally {
				credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, credit.Count);
				MU3Context.destroy();
			}
		}
	}
}
