using AMDaemon;
using CardMaker.Common;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class CommonAimeTests {

		/// <summary>
		/// A new context with its UI. The reader gets up to ten frames to be ready.
		/// </summary>
		static CardMaker.Common.Aime start() {
			FrameDriver.Reset();
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			context.setContextUI(new GameObject("ContextUI").AddComponent<ContextUI>());
			CardMaker.Common.Aime aime = context.Aime;
			for (int i = 0; i < 10 && !aime.IsReady; ++i) {
				FrameDriver.Step();
			}
			Assert.True(aime.IsReady);
			return aime;
		}

		[Fact]
		public void AScanWalksFromReadyThroughScanToEndWithTheCard() {
			CardMaker.Common.Aime aime = start();
			// The reader needs a few frames to go from ready into scanning.
			aime.startScan();
			FrameDriver.Step();
			FrameDriver.Step();
			FrameDriver.Step();
			Assert.True(aime.IsScan);
			Assert.Equal(AimeLedStatus.Scanning, AMDaemon.Aime.Units[0].LedStatus);

			// A twenty-digit code is taken as an access code, and the test expects aime id 1 from
			// it.
			AMDaemon.Aime.Units[0].PresentCard("00000000000000000001", 1);
			FrameDriver.Step();
			FrameDriver.Step();
			Assert.True(aime.IsEnd);
			Assert.Equal(1u, aime.AimeResult.AimeId.Value);
			Assert.Equal(AimeLedStatus.Off, AMDaemon.Aime.Units[0].LedStatus);
			// Tears the context down so the next test in the collection starts without one.
			FrameDriver.Reset();
		}

		[Fact]
		public void ACardThatIsNoAccessCodeEndsTheScanInError() {
			CardMaker.Common.Aime aime = start();
			aime.startScan();
			FrameDriver.Step();
			FrameDriver.Step();
			// Four digits are no access code.
			AMDaemon.Aime.Units[0].PresentCard("1234", 1);
			FrameDriver.Step();
			FrameDriver.Step();
			Assert.True(aime.IsError);
			Assert.False(aime.IsEnd);
			// A new scan leaves the error.
			aime.startScan();
			FrameDriver.Step();
			FrameDriver.Step();
			Assert.False(aime.IsError);
			Assert.True(aime.IsScan);
			FrameDriver.Reset();
		}
	}
}
