// Stands in for the title server: one HttpListener on 127.0.0.1 answering zlib-framed JSON for the common, mu3/, chu/ and mai/ APIs.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace TitleServer
{
	public partial class Server
	{
		private readonly HttpListener listener_ = new HttpListener();
		private readonly object sync_ = new object();
		private readonly JsonObject data_;
		private string base_;

		public int Port { get; }

		/// <summary>Starts a server on 127.0.0.1 (port 0 takes a free one) with the state of the seed file.</summary>
		public static Server Start(int port = 0, string seedPath = null)
		{
			return new Server(port, seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
		}

		private Server(int port, string seedPath)
		{
			data_ = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			listener_.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener_.Start();
			new Thread(loop) { IsBackground = true, Name = "TitleServer" }.Start();
		}

		public void Stop()
		{
			listener_.Close();
		}

		private void loop()
		{
			while (listener_.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener_.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => serve(ctx));
			}
		}

		private void serve(HttpListenerContext ctx)
		{
			try
			{
				var body = new MemoryStream();
				ctx.Request.InputStream.CopyTo(body);
				bool zlib = string.Equals(ctx.Request.Headers["Content-Encoding"], "deflate", StringComparison.OrdinalIgnoreCase);
				string json = Encoding.UTF8.GetString(zlib ? inflate(body.ToArray()) : body.ToArray());
				var request = string.IsNullOrWhiteSpace(json) ? new JsonObject() : JsonNode.Parse(json).AsObject();
				JsonNode answer;
				lock (sync_)
				{
					base_ = "http://" + ctx.Request.Headers["Host"] + "/";
					answer = handle(ctx.Request.Url.AbsolutePath.TrimStart('/'), request);
				}
				Console.WriteLine("TitleServer: " + ctx.Request.Url.AbsolutePath + (answer == null ? " (unknown)" : ""));
				if (answer == null)
				{
					ctx.Response.StatusCode = 404;
					ctx.Response.Close();
					return;
				}
				byte[] output = Encoding.UTF8.GetBytes(answer.ToJsonString());
				if (zlib)
				{
					output = deflate(output);
				}
				ctx.Response.ContentLength64 = output.Length;
				ctx.Response.OutputStream.Write(output, 0, output.Length);
				ctx.Response.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("TitleServer: " + e.Message);
				try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { }
			}
		}

		/// <summary>The client's framing: 78 9C, deflate, big-endian Adler-32 (what ZLibStream reads and writes).</summary>
		public static byte[] inflate(byte[] data)
		{
			using var output = new MemoryStream();
			using (var z = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
			{
				z.CopyTo(output);
			}
			return output.ToArray();
		}

		public static byte[] deflate(byte[] data)
		{
			using var output = new MemoryStream();
			using (var z = new ZLibStream(output, CompressionLevel.Optimal, true))
			{
				z.Write(data, 0, data.Length);
			}
			return output.ToArray();
		}

		/// <summary>TitleServer [--port N] [--seed FILE]; the port may come from TITLESERVER_PORT.</summary>
		public static void Main(string[] args)
		{
			int port = int.TryParse(Environment.GetEnvironmentVariable("TITLESERVER_PORT"), out var p) ? p : 0;
			string seed = null;
			for (int i = 0; i + 1 < args.Length; ++i)
			{
				if (args[i] == "--port") port = int.Parse(args[++i]);
				else if (args[i] == "--seed") seed = args[++i];
			}
			var server = Start(port, seed);
			Console.WriteLine("TitleServer listening on http://127.0.0.1:" + server.Port + "/");
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.Wait();
			server.Stop();
		}
	}
}
