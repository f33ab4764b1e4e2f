using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CardMaker.Common;
using Xunit;

// NetHttpClient keeps one static context, which CommonContext also starts and ends: these tests run in the
// engine tests' collection so none ends it under another.
[Collection("Engine")]
public class NativeTests
{
	[Fact]
	public void SvdSolveGivesTheLeastSquaresSolutionOfAnOverdeterminedSystem()
	{
		// Five samples of three unknowns that no x fits exactly: the least-squares answer is (1, 1, 0.4).
		float[] a = { 1, 0, 1, 0, 1, 1, 1, 1, 1, 2, 1, 1, 1, 2, 1 };
		// a is row-major, five rows of three; at x = (1, 1, 0.4) the residual b - Ax is (-0.4,
		// 0.6, -0.4, 0.6, -0.4), which is orthogonal to every column of a.
		float[] b = { 1, 2, 2, 4, 3 };
		var x = new float[3];
		Assert.True(SVD.solve(x, a, b));
		// Compared to four decimal places.
		Assert.Equal(1f, x[0], 4);
		Assert.Equal(1f, x[1], 4);
		Assert.Equal(0.4f, x[2], 4);
	}

	[Fact]
	public void NoDriveIsRemovableSoTheUserSupportDriveCheckNeverPasses()
	{
		var drives = Win32.getDriveInfo();
		Assert.NotEmpty(drives);
		// Every drive here reports a type other than removable.
		Assert.All(drives, d => Assert.NotEqual((uint)Win32.DriveType.DRIVE_REMOVABLE, d.type_));
		Assert.All(drives, d => Assert.False(UserSupport.CheckSerialMU3(d) || UserSupport.CheckSerialCHU(d) || UserSupport.CheckSerialMAI(d)));
	}

	/// <summary>Sends one request through NetHttpClient to a loopback listener that echoes the body in JSON with the given status, framed as it came.</summary>
	private static NetHttpClient send(string body, bool compress, HttpStatusCode status, out string seenPath, out string seenBody)
	{
		// Port 0 lets the system pick a free port; the probe is stopped so HttpListener can take
		// it.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		using var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		var served = Task.Run(() =>
		{
			var ctx = listener.GetContext();
			var input = new MemoryStream();
			(compress ? new ZLibStream(ctx.Request.InputStream, CompressionMode.Decompress) : ctx.Request.InputStream).CopyTo(input);
			string text = Encoding.UTF8.GetString(input.ToArray());
			byte[] answer = Encoding.UTF8.GetBytes("{\"echo\":" + text + "}");
			if (compress)
			{
				var output = new MemoryStream();
				// Disposing the zlib stream writes its final block, so ToArray has the whole
				// frame.
				using (var z = new ZLibStream(output, CompressionLevel.Optimal))
				{
					z.Write(answer);
				}
				answer = output.ToArray();
			}
			ctx.Response.StatusCode = (int)status;
			// A fixed length tells the client to read exactly answer.Length bytes.
			ctx.Response.ContentLength64 = answer.Length;
			ctx.Response.OutputStream.Write(answer);
			ctx.Response.Close();
			return (ctx.Request.Url.AbsolutePath, text);
		});

		// The static context must exist before Create.
		NetHttpClient.initialize();
		var client = NetHttpClient.Create(0, (ushort)port, "127.0.0.1", "127.0.0.1:" + port, "/base/EchoApi", 0, false);
		Assert.True(client.request(Encoding.UTF8.GetBytes(body), "test", compress));
		var watch = Stopwatch.StartNew();
		// Polls until update reports the exchange over, giving up after five seconds.
		while (client.update() && watch.ElapsedMilliseconds < 5000)
		{
			Thread.Sleep(1);
		}
		(seenPath, seenBody) = served.Result;
		return client;
	}

	[Fact]
	public void NetHttpClientPostsAZlibFramedRequestAndReadsTheFramedAnswer()
	{
		var client = send("{\"nonce_\":7}", true, HttpStatusCode.OK, out var path, out var body);
		Assert.Equal("/base/EchoApi", path);
		Assert.Equal("{\"nonce_\":7}", body);
		Assert.Equal(NetHttpClient.State_Finish, client.State);
		client.getResponse(out int length, out byte[] response);
		Assert.Equal("{\"echo\":{\"nonce_\":7}}", Encoding.UTF8.GetString(response, 0, length));
		client.Dispose();
		// Ends the static context that CommonContext also uses; see the collection note above.
		NetHttpClient.terminate();
	}

	[Fact]
	public void NetHttpClientEndsInErrorWithTheStatusOfANon2xxAnswer()
	{
		var client = send("{}", false, HttpStatusCode.ServiceUnavailable, out _, out _);
		Assert.Equal(NetHttpClient.State_Error, client.State);
		Assert.Equal(503, client.HttpStatus);
		client.Dispose();
		NetHttpClient.terminate();
	}
}
