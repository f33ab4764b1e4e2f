using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using CardMaker.CHU;
using CardMaker.Common;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	// The CHU jobs that talk to the title server, through the code's own packet classes, with
	// CommonContext's operation layer pointing them at the title server stand-in.
	[Collection("Engine")]
	public class CHUNetworkTests : IDisposable {

		readonly TitleServer.Server server_;
		readonly string seed_ = Path.Combine(Path.GetTempPath(), "chu-seed-" + Guid.NewGuid().ToString("N") + ".json");
		readonly CommonContext common_;
		readonly CHUUser user_;

		public CHUNetworkTests() {
			// The seed as shipped, with a boost gauge of five draws.
			var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
			seed["chu"]["gachas"][0]["ceilingCnt"] = 5;
			File.WriteAllText(seed_, seed.ToJsonString());
			server_ = TitleServer.Server.Start(0, seed_);
			Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", "http://127.0.0.1:" + server_.Port + "/");

			FrameDriver.Reset();
			CommonStatic.initialize();
			CHUStatic.initialize();
			common_ = new GameObject("CommonContext").AddComponent<CommonContext>();
			CHUDataManager.Loader loader = common_.CHUDataManager.initialize(CHUDataTests.DataPath());
			while (loader.moveNext()) { }
			until(() => common_.OperationManager.getUri(CommonStatic.Server.Chunithm).host_ != null);
			// Awake stops at the header, whose prefabs a scene would give; the user is there already.
			new GameObject("CHUContext").AddComponent<CHUContext>();
			user_ = CHUContext.Instance.User;
			user_.UserID = 1;
		}

		public void Dispose() {
			GC.Collect();
			GC.WaitForPendingFinalizers();
			FrameDriver.Reset();
			server_.Stop();
			File.Delete(seed_);
			Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", null);
		}

		static void until(Func<bool> done) {
			var watch = Stopwatch.StartNew();
			while (!done()) {
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
				FrameDriver.Step();
				System.Threading.Thread.Sleep(1);
			}
		}

		static T run<T>(T packet) where T : PacketBase {
			PacketBase.State state = PacketBase.State.Ready;
			until(() => (state = packet.proc()) == PacketBase.State.Done || state == PacketBase.State.Error);
			Assert.Equal(PacketBase.State.Done, state);
			return packet;
		}

		void login() {
			run(new PacketGetUserPreview(user_));
			Assert.Equal("PLAYER", user_.Preview.UserName);
			Assert.False(user_.Preview.IsLogin);
			Assert.False(CHUContext.Instance.isBlockLoginForPreviewUserVersion());
			Assert.Equal(1, run(new PacketPrinterLogin(user_)).Result);
			user_.LoginStatus = CHUStatic.LoginStatus.Success;

			CHUGachaContext gachaContext = common_.CHUGachaContext;
			run(new PacketGetGacha(gachaContext, false));
			CHUGameGacha gacha = gachaContext.findGacha(1);
			run(new PacketGetGameGachaCard(gacha, gacha.ID, false));
			Assert.Equal(new[] { 1, 2 }, gacha.Cards.Select(card => card.CardId).ToArray());

			Assert.True(run(new PacketGetUserData(user_)).IsExistUser);
			Assert.Equal("PLAYER", user_.Data.UserName);
			run(new PacketGetUserCharacter(user_));
			run(new PacketGetUserPrintedCard(user_));
			run(new PacketGetUserItem(user_, new[] { PacketDefine.ITEMKIND.TICKET, PacketDefine.ITEMKIND.PRESENT }));
			run(new PacketGetUserGacha(user_, false));
			run(new PacketGetUserCardPrintError());
		}

		// A draw as the draw page makes it: the roll, then the save that hands out the print orders.
		CHUGachaRollInfo roll(int numCards, int charaId) {
			CHUGachaRollInfo info = user_.GachaRollInfo;
			info.GachaId = 1;
			info.NumCards = numCards;
			info.IsBoost = 0 <= charaId;
			info.PrevExBoost = user_.getUserGacha(1)?.BoostCnt ?? 0;
			user_.PlayDate = NetPacketUtil.LocalNow;
			run(info.IsBoost ? (PacketBase)new PacketRollGachaBoost(1, charaId) : new PacketRollGachaNormal(1, numCards));
			run(new PacketUpsertUserGacha(user_, user_.getUserGacha(1), info.NumCards, info.RawGachaCards, info.IsBoost));
			return info;
		}

		// The printer stand-in reads its setting from the native environment.
		[System.Runtime.InteropServices.DllImport("libc")]
		static extern int setenv(string name, string value, int overwrite);

		// The header's timer and print queue, wired as the header's prefabs would give them.
		CHUPrintQueue createPrintQueue() {
			const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			var timerObject = new GameObject("Timer");
			timerObject.SetActive(false);
			CommonTimer timer = timerObject.AddComponent<CommonTimer>();
			typeof(CommonTimer).GetField("animator_", Private).SetValue(timer, timerObject.AddComponent<Animator>());
			typeof(CommonTimer).GetField("animatorBase_", Private).SetValue(timer, timerObject.AddComponent<Animator>());
			CHUPrintQueue queue = new GameObject("PrintQueue").AddComponent<CHUPrintQueue>();
			object header = CHUContext.Instance.UIHeader;
			header.GetType().GetField("timer_", Private).SetValue(header, timer);
			header.GetType().GetField("printQueue_", Private).SetValue(header, queue);
			common_.setSoundManager(new CardMaker.Common.Sound.SoundManager());
			return queue;
		}

		[Fact]
		public void DrawnCardPrintsThroughThePrintQueueAndTheRestAreCancelled() {
			string prints = Path.Combine(Path.GetTempPath(), "chu-prints-" + Guid.NewGuid().ToString("N"));
			setenv("PRINTDLL_OUTPUT_DIR", prints, 1);
			try {
				login();
				CHUGachaRollInfo info = roll(5, -1);
				for (int i = 0; i < 5; ++i) info.setPrintCard(i);
				UserCardPrintState[] states = info.getPrintPrintStateList();

				CHUPrintQueue queue = createPrintQueue();
				common_.PrintLib.start();
				until(() => common_.PrintLib.IsReady);

				// The reservation gives the card its order and serial, then the rendered image goes in.
				var query = new CHUPrintQueue.CHUQuery();
				query.setupAsNormal(states[0], 0);
				run(new PacketUpsertUserPrint(query));
				Assert.True(0 < query.OrderId);
				Assert.False(string.IsNullOrEmpty(query.SerialId));
				query.CmnQuery.copyTexture(new Color32[CHUStatic.PrintWidthInPixels * CHUStatic.PrintHeightInPixels]);

				// Subtract, print, print log: the card's souls for not printing it go back.
				int souls = user_.getSoulNumReal();
				queue.push(query);
				until(() => queue.IsPrintAllEnd);
				Assert.False(queue.PrintErrored || queue.NetworkErrored);
				Assert.Equal(souls - CHUStatic.EcoBonusNum, user_.getSoulNumReal());
				Assert.Single(Directory.GetFiles(prints, "*.png"));
				run(new PacketGetUserPrintedCard(user_));
				Assert.True(user_.isPrintedCard(states[0].cardId));

				int[] cancelled = states.Skip(1).Select(state => state.orderId).ToArray();
				run(new PacketUpsertUserPrintCancel(cancelled));
				run(new PacketGetUserCardPrintError());
				// Neither the printed card nor the cancelled ones are left to recover.
				Assert.Null(user_.RecoveryPrintInfo.getCardByIndex(0));
				common_.PrintLib.requestTerminate();
			} finally {
				if (Directory.Exists(prints)) Directory.Delete(prints, true);
			}
		}

		[Fact]
		public void LoginChainNormalAndBoostDrawsAndLogout() {
			login();
			Assert.True(user_.IsLogined);
			Assert.Equal(0, user_.getSoulNumReal());

			CHUGachaRollInfo info = roll(5, -1);
			Assert.Equal(CHUStatic.GachaRollCount.Roll5, info.getGachaRollCountType());
			int[] cards = Enumerable.Range(0, 5).Select(i => info.getCardLog(i).CardId).ToArray();
			int newCharas = cards.Select(id => id * 10).Distinct().Count();
			// The player held no character: each card shows its character as new, even a repeat.
			Assert.All(Enumerable.Range(0, 5), i => Assert.True(info.isNewChara(i)));
			// Four souls per card for not printing it, one more per card of a character already held.
			Assert.Equal(5 * CHUStatic.EcoBonusNum + (5 - newCharas), user_.getSoulNumReal());
			Assert.Equal(5, user_.getMedalNumReal());
			Assert.Equal(5, info.AfterExBoost);
			Assert.True(user_.getUserGacha(1).IsBoostNow);

			// Every drawn card waits for print under its own order.
			for (int i = 0; i < 5; ++i) info.setPrintCard(i);
			UserCardPrintState[] states = info.getPrintPrintStateList();
			Assert.Equal(cards, states.Select(state => state.cardId).ToArray());
			Assert.Equal(5, states.Select(state => state.orderId).Distinct().Count());

			info = roll(1, 20);
			Assert.True(info.IsBoost);
			Assert.Equal(5, info.PrevExBoost);
			Assert.Equal(0, info.AfterExBoost);
			Assert.Equal(6, user_.getMedalNumReal());

			// The draws are kept by the server: a new login reads them back.
			run(new PacketGetUserGacha(user_, false));
			Assert.Equal(0, user_.getUserGacha(1).BoostCnt);
			Assert.Equal(6, user_.getUserGacha(1).TotalGachaCount);

			Assert.Equal(1, run(new PacketPrinterLogout(user_)).Result);
			run(new PacketGetUserPreview(user_));
			Assert.False(user_.Preview.IsLogin);
		}

		[Fact]
		public void ABoostDrawGivesACardOfTheChosenCharacterEveryTime() {
			for (int i = 0; i < 20; ++i) {
				GameGachaCard card = run(new PacketRollGachaBoost(1, 20)).Cards.Single();
				Assert.Equal(20, common_.CHUDataManager.getCard(card.cardId).chuniCharaName.id);
			}
		}
	}
}
