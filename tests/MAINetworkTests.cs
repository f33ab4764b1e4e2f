using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using CardMaker.Common;
using CardMaker.MAI;
using CardMaker.MAI.MaiStudio;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	/// <summary>
	/// The MAI packets against the title server stand-in, in the order Scene_MAIAime, Scene_MAIHome,
	/// MAIPrintQueue and Scene_MAIEnd send them.
	/// </summary>
	[Collection("Engine")]
	public class MAINetworkTests : IDisposable {

		private readonly TitleServer.Server server_;
		private readonly CommonContext context_;

		/// <summary>
		/// The address is set before CommonStatic.initialize, and the tests wait until every title
		/// server is alive.
		/// </summary>
		public MAINetworkTests() {
			server_ = TitleServer.Server.Start();
			Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", "http://127.0.0.1:" + server_.Port + "/");
			FrameDriver.Reset();
			CommonStatic.initialize();
			MAIStatic.initialize();
			context_ = new GameObject("CommonContext").AddComponent<CommonContext>();
			MAIDataManager.Loader loader = context_.MAIDataManager.initialize();
			while (loader.moveNext()) {
			}
			step(() => context_.OperationManager.IsAliveTitleAll);
		}

		public void Dispose() {
			FrameDriver.Reset();
			// The cabinet's backup records (setting, bookkeeping, closing time) as a fresh run finds
			// them, so the day this session reported stays unreported for the next test.
			for (int id = 0; id < 3; ++id) {
				// Records 0 to 2, as the comment above lists them.
				AMDaemon.Backup.ClearRecord(id);
			}
			Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", null);
			server_.Stop();
		}

		/// <summary>
		/// Steps one frame per pass and fails the test after 10 seconds.
		/// </summary>
		private static void step(Func<bool> until) {
			Stopwatch watch = Stopwatch.StartNew();
			while (!until()) {
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
				FrameDriver.Step();
				Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Fails unless the packet ends Done.
		/// </summary>
		private static void run(Packet packet) {
			PacketBase.State state = PacketBase.State.Ready;
			step(() => {
				state = packet.proc();
				return PacketBase.State.Done == state || PacketBase.State.Error == state;
			});
			Assert.Equal(PacketBase.State.Done, state);
		}

		/// <summary>The session's MAIContext, as Scene_MAIInitialize finds it (its screen parts stay unassigned).</summary>
		private static MAIUser login() {
			// The next line reads the instance this component registers.
			new GameObject("MAIContext").AddComponent<MAIContext>();
			MAIUser user = MAIContext.Instance.User;
			// User 1 is the entry stored reads back from the server.
			user.UserID = 1;
			user.AccessCode = "00000000000000000001";
			return user;
		}

		/// <summary>
		/// The session's MAIContext with the parts its scene gives it: the header's timer, user data,
		/// game-over button, logo and print queue, and the footer. The templates sit under an inactive
		/// root, as prefabs sit outside the scene.
		/// </summary>
		private static MAIUser loginWithHeader() {
			context().setContextUI(new GameObject("ContextUI").AddComponent<ContextUI>());
			context().setSoundManager(new CardMaker.Common.Sound.SoundManager());
			GameObject prefabs = new GameObject("Prefabs");
			// Inactive, so the template components do not wake as if they were in the scene.
			prefabs.SetActive(false);
			GameObject timerBase = template(prefabs, "TimerBase");
			timerBase.AddComponent<Animator>();
			GameObject timer = template(prefabs, "Timer");
			CommonTimer commonTimer = timer.AddComponent<CommonTimer>();
			set(commonTimer, "animator_", timer.AddComponent<Animator>());
			set(commonTimer, "prefabBase_", timerBase);
			GameObject gameOver = template(prefabs, "GameOver");
			gameOver.AddComponent<Animator>();
			gameOver.AddComponent<MU3UIButton>();
			template(gameOver, "Bt_01").AddComponent<UnityEngine.UI.Image>();
			template(gameOver, "Eff_Bt").AddComponent<UnityEngine.UI.Image>();
			GameObject logo = template(prefabs, "Logo");
			template(logo, "Logo").AddComponent<UnityEngine.UI.Image>();
			GameObject userData = template(prefabs, "UserData");
			userData.AddComponent<MAIUIUserData>();
			GameObject printing = template(prefabs, "Printing");
			printing.AddComponent<MAIPrintQueue>();
			GameObject footer = template(prefabs, "Footer");
			footer.AddComponent<MAIUIFooter>();

			GameObject go = new GameObject("MAIContext");
			// Inactive until the prefab fields are set, so that MAIContext's Awake runs only with
			// them in place.
			go.SetActive(false);
			MAIContext mai = go.AddComponent<MAIContext>();
			set(mai, "prefabLogo_", logo);
			set(mai, "prefabUserData_", userData);
			set(mai, "prefabTimer_", timer);
			set(mai, "prefabGameOver_", gameOver);
			set(mai, "prefabPrinting_", printing);
			set(mai, "prefabFooter_", footer);
			// Activation wakes MAIContext with its fields set.
			go.SetActive(true);
			MAIUser user = MAIContext.Instance.User;
			user.UserID = 1;
			user.AccessCode = "00000000000000000001";
			return user;
		}

		private static CommonContext context() {
			return ContextBase<CommonContext>.Instance;
		}

		private static GameObject template(GameObject parent, string name) {
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		private static void set(object target, string field, object value) {
			// Private instance fields only. A renamed field makes GetField return null, and the
			// call then throws.
			target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		// The printer stand-in reads its output folder from the native environment.
		[System.Runtime.InteropServices.DllImport("libc")]
		private static extern int setenv(string name, string value, int overwrite);

		/// <summary>
		/// Reads the server's private store under its own lock and clones the result, so later
		/// requests do not change the copy.
		/// </summary>
		private JsonObject stored() {
			const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
			var data = (JsonObject)typeof(TitleServer.Server).GetField("data_", Private).GetValue(server_);
			lock (typeof(TitleServer.Server).GetField("sync_", Private).GetValue(server_)) {
				return data["mai"]["users"]["1"].DeepClone().AsObject();
			}
		}

		[Fact]
		public void LoginFetchesBuysAPassPrintsItAndLogsOut() {
			MAIUser user = login();
			MAISellingCardContext selling = MAIContext.Instance.SellingCardContext;

			var preview = new PacketGetUserPreview(user);
			run(preview);
			Assert.True(preview.IsExistUser);
			Assert.Equal("PLAYER", user.Preview.UserName);
			Assert.False(MAIContext.Instance.isBlockLoginForPreviewUserVersion());

			var printerLogin = new PacketPrinterLogin(user);
			run(printerLogin);
			// 1 is the login result these tests expect on success.
			Assert.Equal(1, printerLogin.Result);
			run(new PacketGetSellingCard(selling, false));
			run(new PacketGetUserData(user));
			run(new PacketGetUserCard(user));
			run(new PacketGetUserItem(user, new[] { PacketDefine.ITEMKIND.MUSIC }));
			run(new PacketGetUserCharacter(user));
			run(new PacketGetUserCardPrintError());
			Assert.Equal("PLAYER", user.Data.UserName);
			Assert.Equal(2, user.Characters.Count);
			Assert.False(user.ExistsRecoveryPrint());

			// Both cards sold are gold passes of chara pack 1; each character is offered once.
			selling.normalizeSellingCardId();
			selling.setupCharaListNewMark();
			Assert.Equal(2, selling.GetSellingCardAll().Count);
			SellingCardChara[] charas = selling.getSellingCardCharaList(CardTypeName.Table.GoldPass);
			Assert.Equal(new[] { 1, 2 }, charas.Select(c => c.CharaId).OrderBy(id => id));
			Assert.All(charas, c => Assert.False(c.IsNew));

			// Scene_MAIHome's purchase: the card, its print reservation, the buy and the print log.
			user.setUserCard(1, 1);
			var dispInfo = new UI_CMA_CardData_00.DispInfo();
			dispInfo.setupWithCharaIndex(1, 1, user.Data);
			var query = new MAIPrintQueue.MAIQuery();
			query.setup(dispInfo, 0);
			run(new PacketUpsertUserPrint(query));
			// The order id and serial come from the server's answer to the reservation.
			Assert.NotEqual(0L, query.OrderId);
			Assert.False(string.IsNullOrEmpty(query.SerialId));

			MAIUserCard userCard = user.getUserCard(1);
			run(new PacketUpsertBuyCard(user, userCard, query.SerialId));
			Assert.False(userCard.IsNew);
			// The print log carries the printer's serial.
			run(new PacketUpsertUserPrintlog(user, query, context_.PrintLib.Serial));
			var logout = new PacketPrinterLogout(user);
			run(logout);
			Assert.Equal(1, logout.Result);

			JsonObject saved = stored();
			JsonNode card = saved["userCardList"].AsArray().Single();
			Assert.Equal(1, (int)card["cardId"]);
			Assert.Equal((int)CardTypeName.Table.GoldPass, (int)card["cardTypeId"]);
			Assert.Equal(2, (int)card["charaId"]);
			Assert.True((bool)saved["userPrintDetailList"].AsArray().Single()["hasCompleted"]);
			// Logging out clears the stored login flag.
			Assert.False((bool)saved["isLogin"]);
		}
	

		[Fact]
		public void AReservedPrintPushedToThePrintQueueIsPrintedAndLogged() {
			string prints = Path.Combine(Path.GetTempPath(), "mai-prints-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(prints);
			// The last argument, 1, overwrites any value left by an earlier test.
			setenv("PRINTDLL_OUTPUT_DIR", prints, 1);
			try {
				MAIUser user = loginWithHeader();
				PrintLib printLib = context_.PrintLib;
				printLib.start();
				// The queue is pushed only once the printer is ready.
				step(() => printLib.IsReady);
				MAIPrintQueue queue = MAIContext.Instance.PrintQueue;

				// MAIPrintReqCtrl's part: the reservation, then the rendered card and its holo mask.
				user.setUserCard(2, 0);
				var dispInfo = new UI_CMA_CardData_00.DispInfo();
				dispInfo.setupWithCharaIndex(2, 0, user.Data);
				var query = new MAIPrintQueue.MAIQuery();
				// The queue's reserved count is passed to the query's setup.
				query.setup(dispInfo, queue.NumReserved);
				run(new PacketUpsertUserPrint(query));
				// A blank card image of the print size.
				query.CmnQuery.copyTexture(new Color32[MAIStatic.PrintWidthInPixels * MAIStatic.PrintHeightInPixels]);
				query.CmnQuery.copyTextureHolo(new Texture2D(MAIStatic.PrintWidthInPixels, MAIStatic.PrintHeightInPixels));
				queue.push(query);
				// Once a query is pushed, the queue accepts no further one.
				Assert.False(queue.Acceptable);

				step(() => 1 == queue.NumPrinted);
				Assert.True(queue.IsPrintAllEnd);
				Assert.False(queue.PrintErrored || queue.NetworkErrored);
				// A gold pass is a holo card: the card and its holo layer.
				string[] files = Directory.GetFiles(prints);
				Assert.Equal(2, files.Length);
				Assert.Single(files, f => f.EndsWith("_holo.png", StringComparison.Ordinal));

				JsonObject saved = stored();
				JsonNode log = saved["userPrintlogList"].AsArray().Single();
				Assert.Equal(query.SerialId, (string)log["serialId"]);
				Assert.Equal(2, (int)log["userCard"]["cardId"]);
				Assert.False((bool)log["isError"]);
				Assert.True((bool)saved["userPrintDetailList"].AsArray().Single()["hasCompleted"]);
				// The printer is stopped before the folder is deleted.
				printLib.requestTerminate();
			} finally {
				Directory.Delete(prints, true);
			}
		}
	

		[Fact]
		public void AReservationNeverPrintedComesBackAsARecoveryPrintAndIsBoughtUnderItsSerial() {
			MAIUser user = login();
			user.setUserCard(1, 0);
			var dispInfo = new UI_CMA_CardData_00.DispInfo();
			dispInfo.setupWithCharaIndex(1, 0, user.Data);
			var query = new MAIPrintQueue.MAIQuery();
			query.setup(dispInfo, 0);
			run(new PacketUpsertUserPrint(query));

			// Found at login, as Scene_MAIAime does before choosing Scene_MAIRecovery.
			Assert.False(user.ExistsRecoveryPrint());
			run(new PacketGetUserCardPrintError());
			// Drops prints whose card type has no data, as MAIRulesTests shows.
			user.normalizeRecoveryUserCard();
			Assert.True(user.ExistsRecoveryPrint());
			MAIRecoveryCard recovery = user.RecoveryPrintInfo.getCardByIndex(0);
			Assert.Equal(CardTypeName.Table.GoldPass, recovery.CardType);
			Assert.Equal(query.SerialId, recovery.userPrintDetail.serialId);

			// Scene_MAIRecovery's purchase once the card is printed again.
			user.setUserCard(recovery);
			run(new PacketUpsertBuyCard(user, user.getUserCard(recovery.CardType), recovery.userPrintDetail.serialId));
			Assert.Equal(1, (int)stored()["userCardList"].AsArray().Single()["cardId"]);
		}
	}
}
