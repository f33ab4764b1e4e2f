using CardMaker.Common;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class CommonDataLoaderTests {

		[Fact]
		public void ItReadsTheCommonVersionsThenEachTitlesDataOneAfterAnother() {
			FrameDriver.Reset();
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			CommonDataLoader loader = CommonDataLoader.create();
			Assert.Equal(CommonDataLoader.Status.Loading, loader.Result);
			// Steps up to 600 frames and stops at the first result that is not Loading.
			for (int i = 0; i < 600 && CommonDataLoader.Status.Loading == loader.Result; ++i) {
				FrameDriver.Step();
			}
			Assert.Equal(CommonDataLoader.Status.Success, loader.Result);
			Assert.Equal("1.00.00", context.CardMakerDataVersion.ToString());
			Assert.Equal("1.00.00", context.CardMakerRomVersion.ToString());
			// One card id from each title's shipped data shows that both were read.
			Assert.NotNull(context.MU3DataManager.getCard(100001));
			Assert.NotNull(context.CHUDataManager.getCard(1));
			FrameDriver.Reset();
		}
	}
}
