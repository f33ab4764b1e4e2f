using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using CardMaker.Common;
using CardMaker.Common.Operation;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class CommonOperationTests {

		[Fact]
		public void TheOperationLayerGetsTheTitleAddressesAndUploadsTheClientSettingAndBookkeeping() {
			// A local title server, with the daemon pointed at it through the environment
			// variable.
			TitleServer.Server server = TitleServer.Server.Start();
			string root = "http://127.0.0.1:" + server.Port + "/";
			Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", root);
			try {
				FrameDriver.Reset();
				CommonStatic.initialize();
				// Today's bookkeeping as a fresh run finds it, so only this test's coins are on it.
				AMDaemon.Backup.ClearRecord(1);
				CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
				OperationManager operation = context.OperationManager;
				while (!context.AMManager.IsReady) {
					FrameDriver.Step();
				}
				Assert.True(AMDaemon.Credit.InsertCoin(0, 5));
				// Both uploads are checked in the server's own stored records.
				Func<bool> uploaded = () => null != stored(server, "clientSettings") && null != stored(server, "clientBookkeepings");
				Stopwatch watch = Stopwatch.StartNew();
				// Waits up to ten seconds of real time. The sleeps give the network threads time
				// to answer.
				while (watch.ElapsedMilliseconds < 10000 && !(operation.WasDownloadSuccessOnce && operation.IsAliveTitleAll && uploaded())) {
					FrameDriver.Step();
					Thread.Sleep(2);
				}
				Assert.True(operation.IsAuthGood);
				Assert.True(operation.WasDownloadSuccessOnce);
				Assert.True(operation.IsAliveCardMakerServer);
				// Every title is reached on the local server's port, each under its own path.
				Assert.Equal(server.Port, operation.getUri(CommonStatic.Server.Ongeki).port_);
				Assert.Equal("/mu3/", operation.getUri(CommonStatic.Server.Ongeki).path_);
				Assert.Equal("/chu/", operation.getUri(CommonStatic.Server.Chunithm).path_);
				Assert.Equal("/mai/", operation.getUri(CommonStatic.Server.Maimai).path_);
				Assert.True(operation.IsAliveTitleAll);

				JsonNode setting = stored(server, "clientSettings");
				Assert.NotNull(setting);
				Assert.Equal(AMDaemon.System.KeychipId.ShortValue, (string)setting["clientId"]);
				Assert.Equal("1.00.00", (string)setting["romVersion"]);

				// Asks the server for the bookkeeping it stored for this location.
				JsonNode bookkeeping = post(root + "GetClientBookkeepingApi", "{\"placeId\":" + AMDaemon.Allnet.Auth.LocationId + "}");
				Assert.Equal(1, (int)bookkeeping["length"]);
				Assert.Equal(NetPacketUtil.toString(DateTime.Now.Date), (string)bookkeeping["clientBookkeepingList"][0]["updateDate"]);
				// The coins put in are booked as credits, on the day and in total, and uploaded.
				Assert.Equal(5u, (uint)bookkeeping["clientBookkeepingList"][0]["coinCredit"]);
				Assert.Equal(5u, (uint)bookkeeping["clientBookkeepingList"][0]["totalCredit"]);
				Assert.Equal(5u, context.AMManager.Backup.Bookkeep.TotalLog.coinCredit);
			} finally {
				// Instance can be null if the test failed before the context came up. Otherwise
				// the credits are paid out.
				CommonContext.Instance?.AMManager.Credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, CommonContext.Instance.AMManager.Credit.Count);
				FrameDriver.Reset();
				// Cleared so later tests do not reach this server.
				Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", null);
				server.Stop();
			}
		}

		[Fact]
		public void WithTheServerUpAndNoClosingTimeNearTheAttractScreenIsOpen() {
			TitleServer.Server server = TitleServer.Server.Start();
			Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", "http://127.0.0.1:" + server.Port + "/");
			try {
				FrameDriver.Reset();
				CommonStatic.initialize();
				CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
				Stopwatch watch = Stopwatch.StartNew();
				while (watch.ElapsedMilliseconds < 10000 && !context.OperationManager.WasDownloadSuccessOnce) {
					FrameDriver.Step();
					Thread.Sleep(2);
				}
				Assert.True(context.OperationManager.IsAuthGood);
				// The closing panel of Scene_Advertise, with the text its prefab holds.
				CommonClosing closing = new GameObject("CommonClosing").AddComponent<CommonClosing>();
				// Gives the closing panel the text component its update needs.
				typeof(CommonClosing).GetField("text_", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(closing, closing.gameObject.AddComponent<TMPro.TextMeshProUGUI>());
				closing.update();
				Assert.Equal(CommonClosing.State.Open, closing.Current);
			} finally {
				FrameDriver.Reset();
				Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", null);
				server.Stop();
			}
		}

		/// <summary>The first record the server keeps under key, or null.</summary>
		static JsonNode stored(TitleServer.Server server, string key) {
			// Reads the server's private data under its own lock. DeepClone detaches the node, so
			// it stays usable after the lock is released.
			const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
			var data = (JsonObject)typeof(TitleServer.Server).GetField("data_", Private).GetValue(server);
			lock (typeof(TitleServer.Server).GetField("sync_", Private).GetValue(server)) {
				return data[key]?.AsArray().FirstOrDefault()?.DeepClone();
			}
		}

		/// <summary>Posts JSON framed as the client does and unframes the answer.</summary>
		static JsonNode post(string uri, string json) {
			var body = new MemoryStream();
			// The zlib stream is closed before ToArray, so its last block and checksum are in
			// body. leaveOpen keeps body open for that.
			using (var z = new ZLibStream(body, CompressionLevel.Optimal, true)) {
				z.Write(Encoding.UTF8.GetBytes(json));
			}
			using var http = new HttpClient();
			var content = new ByteArrayContent(body.ToArray());
			content.Headers.ContentEncoding.Add("deflate");
			var answer = http.PostAsync(uri, content).Result;
			using var inflate = new ZLibStream(new MemoryStream(answer.Content.ReadAsByteArrayAsync().Result), CompressionMode.Decompress);
			return JsonNode.Parse(inflate);
		}
	}
}
