using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CardMaker.Common;
using CardMaker.Common.Operation;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	/// <summary>
	/// PacketBase's error paths over NetHttpClient and the operation layer, with the common server
	/// address pointing at a loopback listener of the test that answers as each test tells it.
	/// </summary>
	[Collection("Engine")]
	public class CommonPacketErrorTests : IDisposable {

		/// <summary>What the listener does with one request: a whole HTTP answer, or null to hold the connection unanswered.</summary>
		delegate byte[] Answer(string api);

		readonly TcpListener listener_ = new TcpListener(IPAddress.Loopback, 0);
		readonly ConcurrentQueue<string> seen_ = new ConcurrentQueue<string>();
		readonly List<TcpClient> held_ = new List<TcpClient>();
		volatile Answer answer_ = api => http(503, Encoding.UTF8.GetBytes("down"));
		readonly int timeout_ = AMDaemon.NetConfig.TimeOutInMSec;
		readonly OperationManager operation_;

		public CommonPacketErrorTests() {
			listener_.Start();
			int port = ((IPEndPoint)listener_.LocalEndpoint).Port;
			Task.Run(serve);
			Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", "http://127.0.0.1:" + port + "/");
			FrameDriver.Reset();
			CommonStatic.initialize();
			operation_ = new GameObject("CommonContext").AddComponent<CommonContext>().OperationManager;
			// The operation layer's own check of the common server: its first try and the one it makes at once after going offline.
			until(() => 2 <= count("GetGameSettingApi") && !operation_.isBusy(CommonStatic.Server.CardMaker));
		}

		public void Dispose() {
			FrameDriver.Reset();
			AMDaemon.NetConfig.TimeOutInMSec = timeout_;
			Environment.SetEnvironmentVariable("AMDAEMON_SERVER_URI", null);
			listener_.Stop();
			lock (held_) {
				held_.ForEach(c => c.Dispose());
			}
		}

		static byte[] http(int status, byte[] body) {
			byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " X\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
			return head.Concat(body).ToArray();
		}

		static byte[] zlib(string text) {
			var output = new MemoryStream();
			using (var z = new ZLibStream(output, CompressionLevel.Optimal, true)) {
				z.Write(Encoding.UTF8.GetBytes(text));
			}
			return output.ToArray();
		}

		void serve() {
			while (true) {
				TcpClient client;
				try {
					client = listener_.AcceptTcpClient();
				} catch (Exception) {
					return;
				}
				Task.Run(() => handle(client));
			}
		}

		void handle(TcpClient client) {
			NetworkStream stream = client.GetStream();
			var head = new List<byte>();
			while (!(4 <= head.Count && head[head.Count - 4] == '\r' && head[head.Count - 3] == '\n' && head[head.Count - 2] == '\r' && head[head.Count - 1] == '\n')) {
				int b = stream.ReadByte();
				if (b < 0) { client.Dispose(); return; }
				head.Add((byte)b);
			}
			string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n");
			string length = lines.FirstOrDefault(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
			int remaining = null == length ? 0 : int.Parse(length.Substring(15).Trim());
			var body = new byte[remaining];
			for (int read = 0; read < remaining;) read += stream.Read(body, read, remaining - read);
			string api = lines[0].Split(' ')[1].TrimStart('/');
			byte[] answer = answer_(api);
			seen_.Enqueue(api);
			if (null == answer) {
				lock (held_) held_.Add(client);
				return;
			}
			stream.Write(answer);
			client.Dispose();
		}

		int count(string api) {
			return seen_.Count(s => s == api);
		}

		static void until(Func<bool> done) {
			var watch = Stopwatch.StartNew();
			while (!done()) {
				Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
				FrameDriver.Step();
				Thread.Sleep(1);
			}
		}

		/// <summary>Runs the packet a frame at a time to its end, and counts the waits before a retry.</summary>
		static int run(PacketBase packet) {
			int retries = 0;
			PacketBase.State last = packet.state;
			until(() => {
				PacketBase.State state = packet.proc();
				if (state == PacketBase.State.RetryWait && last != PacketBase.State.RetryWait) ++retries;
				last = state;
				return state == PacketBase.State.Done || state == PacketBase.State.Error;
			});
			return retries;
		}

		[Fact]
		public void AServerThatAnswersWithAnErrorStatusLeavesTheOperationLayerOfflineWithoutTitleAddresses() {
			Assert.True(operation_.IsAuthGood);
			Assert.False(operation_.IsAliveCardMakerServer);
			Assert.False(operation_.WasDownloadSuccessOnce);
			// The title checks wait for the common server's answer.
			Assert.True(string.IsNullOrEmpty(operation_.getUri(CommonStatic.Server.Ongeki).host_));
			Assert.False(operation_.IsAliveTitleAny);
			Assert.Equal(0, count("GetGameConnectApi"));
			// After the check at once comes a wait, not a third try.
			for (int i = 0; i < 90; ++i) FrameDriver.Step();
			Assert.Equal(2, count("GetGameSettingApi"));
		}

		[Fact]
		public void ANon2xxOrUndecodableAnswerIsFinalAndAnUpsertReturnCodeOtherThanOneIsAnError() {
			// A non-2xx status: no retry, however long the packet is run past the retry wait.
			answer_ = api => http(500, zlib("{}"));
			var connect = new PacketGetGameConnect();
			Assert.Equal(0, run(connect));
			for (int i = 0; i < 90; ++i) {
				connect.proc();
				FrameDriver.Step();
			}
			Assert.Equal(PacketBase.State.Error, connect.state);
			Assert.Equal(PacketBase.Status.Error_HttpStatus, connect.status);
			Assert.Equal(500, connect.httpStatus);
			Assert.Equal(1, count("GetGameConnectApi"));
			Assert.False(operation_.IsAliveCardMakerServer);

			// A framed answer that is no JSON: a decode error, not retried, yet the server did answer.
			answer_ = api => http(200, zlib("{\"length\":"));
			connect = new PacketGetGameConnect();
			Assert.Equal(0, run(connect));
			Assert.Equal(PacketBase.State.Error, connect.state);
			Assert.Equal(PacketBase.Status.Error_DecodeResponse, connect.status);
			Assert.Equal(2, count("GetGameConnectApi"));
			Assert.True(operation_.IsAliveCardMakerServer);

			// The upsert arrives, but the server refuses it.
			answer_ = api => http(200, zlib("{\"returnCode\":0}"));
			var upsert = new PacketUpsertClientSetting();
			upsert.create("1.00.00", "1.00.00");
			Assert.Equal(0, run(upsert));
			Assert.Equal(PacketBase.State.Error, upsert.state);
			answer_ = api => http(200, zlib("{\"returnCode\":1}"));
			upsert = new PacketUpsertClientSetting();
			upsert.create("1.00.00", "1.00.00");
			run(upsert);
			Assert.Equal(PacketBase.State.Done, upsert.state);
		}

		[Fact]
		public void ATimeoutOrARefusedConnectionIsRetriedMaxRetryTimesThenIsAnError() {
			// The server takes the request and never answers.
			answer_ = api => null;
			AMDaemon.NetConfig.TimeOutInMSec = 50;
			var connect = new PacketGetGameConnect();
			Assert.Equal(AMDaemon.NetConfig.MaxRetry, run(connect));
			Assert.Equal(PacketBase.State.Error, connect.state);
			Assert.Equal(PacketBase.Status.Error_Timeout, connect.status);
			Assert.Equal(AMDaemon.NetConfig.MaxRetry + 1, count("GetGameConnectApi"));
			Assert.False(operation_.IsAliveCardMakerServer);

			// A frame whose checksum does not match what it holds: a broken transfer, tried again.
			byte[] broken = zlib("{}");
			broken[broken.Length - 1] ^= 0xFF;
			answer_ = api => http(200, broken);
			connect = new PacketGetGameConnect();
			Assert.Equal(AMDaemon.NetConfig.MaxRetry, run(connect));
			Assert.Equal(PacketBase.Status.Error_Internal, connect.status);
			Assert.Equal(2 * (AMDaemon.NetConfig.MaxRetry + 1), count("GetGameConnectApi"));

			// Nothing listens any more.
			listener_.Stop();
			connect = new PacketGetGameConnect();
			Assert.Equal(AMDaemon.NetConfig.MaxRetry, run(connect));
			Assert.Equal(PacketBase.State.Error, connect.state);
			Assert.Equal(PacketBase.Status.Error_Internal, connect.status);
		}
	}
}
