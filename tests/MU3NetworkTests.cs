using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using CardMaker.Common;
using CardMaker.MU3;
using CardMaker.MU3.DataStudio;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	/// <summary>
	/// The MU3 packets against the title server stand-in, joined as the program joins them: the
	/// CommonContext finds the MU3 server through the common server the settings name, and the
	/// shipped MU3 data is loaded.
	/// </summary>
	[Collection("Engine")]
	public class MU3NetworkTests : IDisposable {

		readonly TitleServer.Server server_;
		readonly string seed_ = Path.Combine(Path.GetTempPath(), "mu3-seed-" + Guid.NewGuid().ToString("N") + ".json");
		readonly string savedUri_ = Environment.GetEnvironmentVariable("AMDAEMON_SERVER_URI");

		public MU3NetworkTests() {
			// The seed as shipped, with a second gacha that ended yesterday and converts select points
			// until next week, on which the player holds 30 of them.
			var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
			var ended = seed["mu3"]["gachas"][0].DeepClone();
			ended["gachaId"] = 2;
			ended["isCeiling"] = true;
			ended["endDate"] = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
			ended["convertEndDate"] = DateTime.Now.AddDays(7).ToString("yyyy-MM-dd HH:mm:ss");
			seed["mu3"]["gachas"].AsArray().Add(ended);
			seed["mu3"]["users"]["1"]["userGachaList"].AsArray().Add(new JsonObject { ["gachaId"] = 2, ["selectPoint"] = 30, ["dailyGachaDate"] = "" });
			File.WriteAllText(seed_, seed.ToJsonString());
			server_ = TitleServer.Server.Start(0, seed_);
			FrameDriver.Reset();
			Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", "http://127.0.0.1:" + server_.Port + "/");
			CommonStatic.initialize();
			// The server named by the setting, without Allnet, so no day's bookkeeping is uploaded here.
			CommonStatic.Settings.UseAllnet = false;
			CommonStatic.Settings.ServerUri = "http://127.0.0.1:" + server_.Port + "/";
			MU3Static.initialize();
			new GameObject("CommonContext").AddComponent<CommonContext>();
			var loader = CommonContext.Instance.MU3DataManager.initialize(MU3DataTests.DataRoot());
			while (loader.moveNext()) { }
			var watch = Stopwatch.StartNew();
			while (string.IsNullOrEmpty(CommonContext.Instance.OperationManager.getUri(CommonStatic.Server.Ongeki).host_) && watch.ElapsedMilliseconds < 10000) {
				FrameDriver.Step();
				System.Threading.Thread.Sleep(1);
			}
		}

		// The printer stand-in reads its setting from the native environment.
		[System.Runtime.InteropServices.DllImport("libc")]
		static extern int setenv(string name, string value, int overwrite);

		/// <summary>Sets a field the engine would fill from a prefab.</summary>
		static void serialized(object target, string field, object value) {
			target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
		}

		public void Dispose() {
			MU3Context.destroy();
			FrameDriver.Reset();
			Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", savedUri_);
			CommonStatic.initialize();
			server_.Stop();
			File.Delete(seed_);
		}

		static PacketBase.State run(PacketBase packet) {
			var watch = Stopwatch.StartNew();
			PacketBase.State state;
			while (((state = packet.proc()) == PacketBase.State.Ready || state == PacketBase.State.Process || state == PacketBase.State.RetryWait) && watch.ElapsedMilliseconds < 10000) {
				FrameDriver.Step();
				System.Threading.Thread.Sleep(1);
			}
			return state;
		}

		/// <summary>
		/// Scene_MU3Home's conversion of select points at the first login, from ConvUpsert to the state
		/// it leads to (the screen is not started: its parts come from the scene).
		/// </summary>
		static string convertSelectPoints() {
			const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
			var holder = new GameObject("Scene_MU3Home");
			holder.SetActive(false);
			var home = holder.AddComponent<Scene_MU3Home>();
			Type state = typeof(Scene_MU3Home).GetNestedType("State", BindingFlags.NonPublic);
			object mode = Activator.CreateInstance(typeof(Mode<,>).MakeGenericType(typeof(Scene_MU3Home), state), new object[] { home });
			mode.GetType().GetMethod("set", new[] { state }).Invoke(mode, new[] { Enum.Parse(state, "ConvUpsert") });
			serialized(home, "mode_", mode);
			serialized(home, "localNow_", DateTime.Now);
			Func<string> current = () => mode.GetType().GetMethod("get").Invoke(mode, null).ToString();
			typeof(Scene_MU3Home).GetMethod("ConvUpsert_Init", Private).Invoke(home, null);
			var watch = Stopwatch.StartNew();
			while (current() == "ConvUpsert" && watch.ElapsedMilliseconds < 10000) {
				typeof(Scene_MU3Home).GetMethod("ConvUpsert_Proc", Private).Invoke(home, null);
				FrameDriver.Step();
				System.Threading.Thread.Sleep(1);
			}
			return current();
		}

		/// <summary>The player's data and cards, after a printer login when asked (a second login is refused).</summary>
		static MU3User login(MU3User user, bool printerLogin = true) {
			user.UserID = 1;
			user.AccessCode = "00000000000000000001";
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserData(user)));
			if (printerLogin) {
				var packet = new PacketPrinterLogin(user);
				Assert.Equal(PacketBase.State.Done, run(packet));
				Assert.Equal(1, packet.Result);
				user.LoginStatus = MU3Static.LoginStatus.Success;
				user.updatePlayDate();
			}
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserCard(user)));
			return user;
		}

		[Fact]
		public void LoginChainOfTheAimeSceneFillsTheUserAndLogoutEndsIt() {
			var user = login(new MU3User());
			Assert.Equal("PLAYER", user.Data.UserName);
			Assert.Equal(CommonContext.Instance.MU3DataManager.DataConfig.CardMakerVersion.Code, user.CardMakerVersion.Code);
			Assert.Equal(new[] { 100001 }, user.Cards.Select(c => c.ID).ToArray());
			Assert.True(user.Cards[0].HasValidData);
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserCharacter(user)));
			Assert.Equal(1001, user.Characters.Single().ID);
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserGacha(user, false)));
			user.beginAddItems();
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserItem(user, ItemType.GachaTicket)));
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserItem(user, ItemType.BookItem)));
			user.endAddItems();
			// The scene passes the MU3 session object; the supply answer marks it.
			var mu3Context = new GameObject("MU3Context").AddComponent<MU3Context>();
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserGachaSupply(mu3Context)));

			var gachaContext = CommonContext.Instance.MU3GachaContext;
			Assert.Equal(PacketBase.State.Done, run(new PacketGetGacha(gachaContext, false)));
			Assert.Equal(PacketBase.State.Done, run(new PacketGetGameTheater(gachaContext, false)));
			foreach (MU3Gacha gacha in gachaContext.GachaList) {
				Assert.Equal(PacketBase.State.Done, run(new PacketGetGachaCard(gacha, gacha.ID, false)));
			}
			gachaContext.removeEmptyGacha();
			Assert.Equal(new[] { 2, 1 }, gachaContext.GachaList.Select(g => g.ID).ToArray());

			var logout = new PacketPrinterLogout(user);
			Assert.Equal(PacketBase.State.Done, run(logout));
			Assert.Equal(1, logout.Result);
		}

		[Fact]
		public void AnUnknownCardHasNoPlayerData() {
			var packet = new PacketGetUserData(new MU3User { UserID = 2 });
			Assert.Equal(PacketBase.State.Done, run(packet));
			Assert.False(packet.IsExistUser);
		}

		[Fact]
		public void AGachaEndedButInItsConversionPeriodReachesTheHomeWhichTurnsItsSelectPointsIntoJewels() {
			MU3Context.create();
			var user = login(MU3Context.Instance.User);
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserGacha(user, false)));
			Assert.Equal(PacketBase.State.Done, run(new PacketGetGacha(CommonContext.Instance.MU3GachaContext, false)));
			Assert.True(CommonContext.Instance.MU3GachaContext.findGacha(2).inConvertPeriod(DateTime.Now));
			int jewels = user.Data.AlmityJewel;
			Assert.Equal("ConvDialog", convertSelectPoints());
			Assert.Equal(jewels + 30, user.Data.AlmityJewel);
		}

		[Fact]
		public void SelectPointsConvertedAtOneLoginAreNotConvertedAgainAtTheNext() {
			MU3Context.create();
			var user = login(MU3Context.Instance.User);
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserGacha(user, false)));
			Assert.Equal(PacketBase.State.Done, run(new PacketGetGacha(CommonContext.Instance.MU3GachaContext, false)));
			Assert.Equal("ConvDialog", convertSelectPoints());

			MU3Context.create();
			var again = login(MU3Context.Instance.User, false);
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserGacha(again, false)));
			Assert.Equal(0, again.getUserGacha(2).SelectPoint);
			Assert.Equal("Info", convertSelectPoints());
			Assert.Equal(user.Data.AlmityJewel, again.Data.AlmityJewel);
		}

		[Fact]
		public void AGachaRollIsDrawnByTheServerAndItsUpsertSavesTheCardsAndCounters() {
			MU3Context.create();
			var user = login(MU3Context.Instance.User);
			var roll = new PacketRollGacha(1, 5, false, 0, 0);
			Assert.Equal(PacketBase.State.Done, run(roll));
			MU3GachaRollInfo info = user.GachaRollInfo;
			Assert.Equal(5, info.NumCards);
			for (int i = 0; i < info.NumCards; ++i) {
				int cardId = info.getGachaCard(i).cardId_;
				Assert.Contains(cardId, new[] { 100001, 100002 });
				user.getCard(cardId, true).addOwnCount(1);
			}
			MU3UserGacha userGacha = user.getUserGacha(1, true);
			var upsert = new PacketUpsertUserGacha(user, userGacha, info.NumCards, info.RawGachaCards);
			Assert.Equal(PacketBase.State.Done, run(upsert));
			// The reply names the upsert that saved it.
			object apiName = ((UpsertUserGacha)typeof(PacketBase).GetField("query_", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(upsert)).response_.apiName;
			Assert.Equal("CMUpsertUserGachaApi", apiName);
			Assert.Equal(5, userGacha.TotalGachaCount);
			Assert.Equal(5, userGacha.FiveGachaCount);
			Assert.All(user.Cards, c => Assert.False(c.IsChanged));

			var again = login(new MU3User(), false);
			Assert.Equal(user.Cards.Select(c => c.OwnCount).ToArray(), again.Cards.Select(c => c.OwnCount).ToArray());
			Assert.Equal(PacketBase.State.Done, run(new PacketGetUserGacha(again, false)));
			Assert.Equal(5, again.getUserGacha(1).TotalGachaCount);
		}

		[Fact]
		public void UpsertUserAllSavesTheChangedUserAndPrintPacketsGetAnOrder() {
			MU3Context.create();
			var user = login(MU3Context.Instance.User);
			user.Data.addGachaBonusMoney(150);
			user.getCard(100001).addOwnCount(1);
			Assert.Equal(PacketBase.State.Done, run(new PacketUpsertUserAll(user)));
			Assert.False(user.getCard(100001).IsChanged);
			var again = login(new MU3User(), false);
			Assert.Equal(user.Data.Money, again.Data.Money);
			Assert.Equal(2, again.getCard(100001).OwnCount);

			var query = new MU3PrintQueue.MU3Query { cardId_ = 100001, printQuery_ = new PrintLib.PrintQuery(false, true) };
			query.set(MU3PrintQueue.MU3Query.Flag_Holo, true);
			Assert.Equal(PacketBase.State.Done, run(new PacketUpsertUserPrint(user, user.getCard(100001), query, "SERIAL")));
			Assert.NotEqual(0, query.orderId_);
			Assert.False(string.IsNullOrEmpty(query.serialId_));
			query.printQuery_.startTime_ = query.printQuery_.endTime_ = DateTime.Now;
			Assert.Equal(PacketBase.State.Done, run(new PacketUpsertUserPrintlog(user, query, "SERIAL")));
			Assert.Equal(PacketBase.State.Done, run(new PacketUpsertUserPrintPlaylog(user, 1, 1)));
		}

		[Fact]
		public void ThePrintQueuePrintsAReservedCardThroughThePrinterAndLogsIt() {
			string prints = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "prints-" + Guid.NewGuid().ToString("N"));
			setenv("PRINTDLL_OUTPUT_DIR", prints, 1);
			try {
				MU3Context.create();
				var user = login(MU3Context.Instance.User);
				var common = CommonContext.Instance;
				common.setSoundManager(new CardMaker.Common.Sound.SoundManager());
				common.PrintLib.start();
				// The header's timer, as its prefab makes it.
				var timerObject = new GameObject("Timer");
				timerObject.SetActive(false);
				var timer = timerObject.AddComponent<CommonTimer>();
				serialized(timer, "animator_", timerObject.AddComponent<Animator>());
				var timerBase = new GameObject("TimerBase");
				timerBase.AddComponent<Animator>();
				serialized(timer, "prefabBase_", timerBase);
				timerObject.SetActive(true);
				serialized(MU3Context.Instance.UIHeader, "timer_", timer);

				var queue = new GameObject("Printing").AddComponent<MU3PrintQueue>();
				FrameDriver.Step();
				var query = new MU3PrintQueue.MU3Query { cardId_ = 100001, printQuery_ = new PrintLib.PrintQuery(false, false) };
				query.printQuery_.copyTexture(new Color32[PrintLib.PrintWidth * 1052]);
				queue.push(query);
				var watch = Stopwatch.StartNew();
				while (!queue.IsPrintAllEnd && watch.ElapsedMilliseconds < 10000) {
					FrameDriver.Step();
					System.Threading.Thread.Sleep(1);
				}
				Assert.True(queue.IsPrintAllEnd);
				Assert.False(queue.PrintErrored || queue.NetworkErrored);
				Assert.Single(System.IO.Directory.GetFiles(prints, "*.png"));
				Assert.Equal(1, user.getCard(100001).PrintedCount);
			} finally {
				CommonContext.Instance.PrintLib.requestTerminate();
				if (System.IO.Directory.Exists(prints)) System.IO.Directory.Delete(prints, true);
			}
		}
	}
}
