using CardMaker.Common;
using CardMaker.Common.AM;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class AMDaemonCreditTests {

		[Fact]
		public void AGameCostIsRefusedWithNoCreditAndPaidAfterCoinsGoIn() {
			FrameDriver.Reset();
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			for (int i = 0; i < 10 && !context.AMManager.IsReady; ++i) {
				FrameDriver.Step();
			}
			Credit credit = context.AMManager.Credit;
			credit.clearPayed();

			Assert.Equal(0, credit.Count);
			Assert.False(credit.isGameCostEnough(Credit.GameCost.Credit1, 1));
			Assert.False(credit.payGameCost(Credit.GameCost.Credit1, 1));

			Assert.True(AMDaemon.Credit.InsertCoin(0, 2 * credit.CoinsPerCredit));
			Assert.Equal(2, credit.Count);
			Assert.False(credit.isGameCostEnough(Credit.GameCost.Credit1, 3));
			Assert.True(credit.payGameCost(Credit.GameCost.Credit1, 2));
			Assert.Equal(0, credit.Count);
			Assert.Equal(2, credit.Payed);
			FrameDriver.Reset();
		}
	}
}
