using System.Reflection;
using EMoneyBrand = AMDaemon.EMoneyBrand;
using CardMaker.Common;
using EMoney = CardMaker.Common.EMoney;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class CommonEMoneyTests {

		/// <summary>
		/// The daemon parts get up to ten frames to be ready.
		/// </summary>
		static CommonContext start() {
			FrameDriver.Reset();
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			for (int i = 0; i < 10 && !context.AMManager.IsReady; ++i) {
				FrameDriver.Step();
			}
			Assert.True(context.AMManager.IsReady);
			return context;
		}

		/// <summary>Pays out whatever credit a test left, so the next one starts with none.</summary>
		static void payOut(CommonContext context) {
			context.AMManager.Credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, context.AMManager.Credit.Count);
			// Reset comes after the payout, which needs the context.
			FrameDriver.Reset();
		}

		[Fact]
		public void APaymentBuysTheChosenCreditsAsCoins() {
			CommonContext context = start();
			// One brand, marked available.
			AMDaemon.EMoney.Open(new EMoneyBrand(0, "Nanaco", true));
			try {
				EMoney emoney = context.EMoney;
				emoney.initConfig();
				Assert.Equal(EMoney.BrandId.Nanaco, emoney.Config.brand_);
				// The brand is kept. The first argument is the index into EMoney.Credits that the
				// payment buys, here Credits[1].
				emoney.Config = new EMoney.EConfig(1, true, emoney.Config.brand_);
				Assert.True(emoney.CanOperateDeal);
				emoney.pay();
				// While the payment is operating, no second deal may start. It ends after one
				// frame.
				Assert.Equal(EMoney.Status.Operating, emoney.getStatus());
				Assert.False(emoney.CanOperateDeal);
				FrameDriver.Step();
				Assert.Equal(EMoney.Status.Idle, emoney.getStatus());
				Assert.Equal(EMoney.Credits[1], context.AMManager.Credit.Count);
			} finally {
				AMDaemon.EMoney.Close();
				payOut(context);
			}
		}

		/// <summary>
		/// A button prefab with one TextMeshPro child for each name, as the panel looks its texts
		/// up by name.
		/// </summary>
		static GameObject prefab(string name, params string[] children) {
			var go = new GameObject(name);
			go.AddComponent<MU3UIButton>();
			foreach (string child in children) {
				var text = new GameObject(child);
				text.transform.SetParent(go.transform, false);
				text.AddComponent<TextMeshProUGUI>();
			}
			return go;
		}

		[Fact]
		public void WithMoreBrandsThanSlotsChoosingAnAmountFillsTheSlotsWithoutAnError() {
			CommonContext context = start();
			context.setSoundManager(new CardMaker.Common.Sound.SoundManager());
			// Two brands but only one brand slot in transBrands_.
			AMDaemon.EMoney.Open(new EMoneyBrand(0, "Nanaco", true), new EMoneyBrand(1, "Edy", true));
			var logs = new System.Collections.Generic.List<string>();
			Application.LogCallback onLog = (condition, stackTrace, type) => logs.Add(condition);
			try {
				var panel = new GameObject("EMoney");
				panel.SetActive(false);
				CommonUIEMoney ui = panel.AddComponent<CommonUIEMoney>();
				GameObject icon = prefab("BrandIcon");
				new GameObject("PAT_Brand_Icon").AddComponent<MU3UIImageChanger>().transform.SetParent(icon.transform, false);
				// One slot for each credit amount.
				var credits = new Transform[EMoney.Credits.Length];
				for (int i = 0; i < credits.Length; ++i) {
					credits[i] = new GameObject("Credit").transform;
				}
				// The private fields the prefab would set on the panel.
				var fields = new (string, object)[] {
					("prefabCreditDemand_", prefab("CreditDemand", "TXT_Credit_00", "TXT_Credit_02")), ("prefabBrandIcon_", icon),
					("animator_", panel.AddComponent<Animator>()), ("transCredits_", credits), ("transBrands_", new[] { new GameObject("Brand").transform }),
					("imageBaseGreen_", new GameObject("Green").AddComponent<Image>()), ("imageBaseBlue_", new GameObject("Blue").AddComponent<Image>()),
					("rootCreditButtons_", new GameObject("CreditButtons")), ("rootBrandButtons_", new GameObject("BrandButtons")), ("buttonBalance_", new GameObject("Balance").AddComponent<MU3UIButton>()),
				};
				foreach (var (name, value) in fields) {
					typeof(CommonUIEMoney).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ui, value);
				}
				// The panel is activated before initialize, so its Awake and OnEnable run first.
				panel.SetActive(true);
				ui.initialize(0, EMoney.BrandId.Nanaco);
				// Subscribed after setup, so only logs from the frames and the click count.
				Application.logMessageReceived += onLog;
				FrameDriver.Step();
				FrameDriver.Step();
				// The first amount button, placed under the first credit slot.
				MU3UIButton amount = credits[0].GetComponentInChildren<MU3UIButton>();
				// A press and release, as a pointer would make it.
				amount.OnPointerDown(null);
				amount.OnPointerUp(null);
				FrameDriver.Step();
				Assert.Empty(logs);
			} finally {
				Application.logMessageReceived -= onLog;
				AMDaemon.EMoney.Close();
				payOut(context);
			}
		}

		[Fact]
		public void WithoutTheServiceNothingIsPaidAndCreditsOnlyComeFromCoins() {
			CommonContext context = start();
			try {
				EMoney emoney = context.EMoney;
				// No e-money brand is opened in this test, so the service is unavailable.
				Assert.False(emoney.IsAvailable);
				emoney.initConfig();
				emoney.pay();
				FrameDriver.Step();
				Assert.Equal(EMoney.Status.Idle, emoney.getStatus());
				Assert.Equal(0, context.AMManager.Credit.Count);

				CardMaker.Common.AM.Credit credit = context.AMManager.Credit;
				// No coins are in yet, so one credit is neither enough nor payable.
				Assert.False(credit.isGameCostEnough(CardMaker.Common.AM.Credit.GameCost.Credit1, 1));
				Assert.False(credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, 1));
				// Coins for two credits. Paying one leaves 1 credit, and Payed counts the 1 paid.
				AMDaemon.Credit.InsertCoin(0, 2 * credit.CoinsPerCredit);
				Assert.True(credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, 1));
				Assert.Equal(1, credit.Count);
				Assert.Equal(1, credit.Payed);
				// Only the payment count is cleared. The remaining credit stays.
				credit.clearPayed();
				Assert.Equal(0, credit.Payed);
			} finally {
				payOut(context);
			}
		}
	}
}
