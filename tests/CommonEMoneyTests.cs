using EMoneyBrand = AMDaemon.EMoneyBrand;
using CardMaker.Common;
using EMoney = CardMaker.Common.EMoney;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class CommonEMoneyTests {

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
			FrameDriver.Reset();
		}

		[Fact]
		public void APaymentBuysTheChosenCreditsAsCoins() {
			CommonContext context = start();
			AMDaemon.EMoney.Open(new EMoneyBrand(0, "Nanaco", true));
			try {
				EMoney emoney = context.EMoney;
				emoney.initConfig();
				Assert.Equal(EMoney.BrandId.Nanaco, emoney.Config.brand_);
				emoney.Config = new EMoney.EConfig(1, true, emoney.Config.brand_);
				Assert.True(emoney.CanOperateDeal);
				emoney.pay();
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

		[Fact]
		public void WithoutTheServiceNothingIsPaidAndCreditsOnlyComeFromCoins() {
			CommonContext context = start();
			try {
				EMoney emoney = context.EMoney;
				Assert.False(emoney.IsAvailable);
				emoney.initConfig();
				emoney.pay();
				FrameDriver.Step();
				Assert.Equal(EMoney.Status.Idle, emoney.getStatus());
				Assert.Equal(0, context.AMManager.Credit.Count);

				CardMaker.Common.AM.Credit credit = context.AMManager.Credit;
				Assert.False(credit.isGameCostEnough(CardMaker.Common.AM.Credit.GameCost.Credit1, 1));
				Assert.False(credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, 1));
				AMDaemon.Credit.InsertCoin(0, 2 * credit.CoinsPerCredit);
				Assert.True(credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, 1));
				Assert.Equal(1, credit.Count);
				Assert.Equal(1, credit.Payed);
				credit.clearPayed();
				Assert.Equal(0, credit.Payed);
			} finally {
				payOut(context);
			}
		}
	}
}
