using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

public class TitleServerTests : System.IDisposable
{
	private readonly TitleServer.Server server_ = TitleServer.Server.Start();
	private readonly HttpClient http_ = new HttpClient();

	public void Dispose()
	{
		http_.Dispose();
		server_.Stop();
	}

	/// <summary>Posts JSON framed as the client does (78 9C, deflate, Adler-32) and unframes the answer.</summary>
	private JsonNode post(string api, string json)
	{
		var body = new MemoryStream();
		using (var z = new ZLibStream(body, CompressionLevel.Optimal, true))
		{
			z.Write(Encoding.UTF8.GetBytes(json));
		}
		var content = new ByteArrayContent(body.ToArray());
		content.Headers.ContentEncoding.Add("deflate");
		var answer = http_.PostAsync("http://127.0.0.1:" + server_.Port + "/" + api, content).Result;
		Assert.True(answer.IsSuccessStatusCode, api + " " + answer.StatusCode);
		var bytes = answer.Content.ReadAsByteArrayAsync().Result;
		Assert.Equal(0x78, bytes[0]);
		using var inflate = new ZLibStream(new MemoryStream(bytes), CompressionMode.Decompress);
		return JsonNode.Parse(inflate);
	}

	[Fact]
	public void AnUpsertIsReturnedByTheMatchingGet()
	{
		var done = post("mu3/CMUpsertUserAllApi", "{\"userId\":1,\"cmUpsertUserAll\":{\"userData\":[{\"userName\":\"NEWNAME\"}],"
			+ "\"userCardList\":[{\"cardId\":100002,\"digitalStock\":3}],\"userItemList\":[{\"itemKind\":11,\"itemId\":1,\"stock\":2,\"isValid\":true}]}}");
		Assert.Equal(1, (int)done["returnCode"]);

		Assert.Equal("NEWNAME", (string)post("mu3/CMGetUserDataApi", "{\"userId\":1}")["userData"]["userName"]);
		var cards = post("mu3/CMGetUserCardApi", "{\"userId\":1,\"nextIndex\":0,\"maxCount\":50}");
		Assert.Equal(new[] { 100001, 100002 }, cards["userCardList"].AsArray().Select(c => (int)c["cardId"]).ToArray());
		Assert.Equal(3, (int)cards["userCardList"][1]["digitalStock"]);
		var items = post("mu3/CMGetUserItemApi", "{\"userId\":1,\"nextIndex\":110000000000,\"maxCount\":50}");
		Assert.Equal(11, (int)items["itemKind"]);
		Assert.Equal(2, (int)items["userItemList"][0]["stock"]);
	}

	[Fact]
	public void GameConnectHandsOutEachTitleUnderTheServerAddress()
	{
		var list = post("GetGameConnectApi", "{\"type\":0,\"version\":0}")["gameConnectList"].AsArray();
		string root = "http://127.0.0.1:" + server_.Port + "/";
		Assert.Equal(new[] { root + "chu/", root + "mai/", root + "mu3/" }, list.OrderBy(c => (int)c["modelKind"]).Select(c => (string)c["titleUri"]).ToArray());
	}

	[Fact]
	public void RollDrawsTheRequestedNumberOfCardsFromTheGachaList()
	{
		var roll = post("chu/RollGachaApi", "{\"userId\":1,\"gachaId\":1,\"times\":5,\"characterId\":-1}");
		Assert.Equal(5, (int)roll["length"]);
		Assert.All(roll["gameGachaCardList"].AsArray(), c => Assert.Contains((int)c["cardId"], new[] { 1, 2 }));
	}

	[Fact]
	public void LoginRefusesAnUnknownPlayerAndASecondLogin()
	{
		Assert.Equal(101, (int)post("mai/CMLoginApi", "{\"userId\":99}")["returnCode"]);
		Assert.Equal(1, (int)post("mai/CMLoginApi", "{\"userId\":1}")["returnCode"]);
		Assert.True((bool)post("mai/CMGetUserPreviewApi", "{\"userId\":1}")["isLogin"]);
		Assert.Equal(100, (int)post("mai/CMLoginApi", "{\"userId\":1}")["returnCode"]);
	}

	[Fact]
	public void DrawnCardsWaitForPrintUntilPrintedOrCancelled()
	{
		var states = post("chu/CMUpsertUserGachaApi", "{\"userId\":1,\"gachaId\":1,\"gachaCnt\":2,\"placeId\":3,"
			+ "\"cmUpsertUserGacha\":{\"gameGachaCardList\":[{\"cardId\":1},{\"cardId\":2}]}}")["userCardPrintStateList"].AsArray();
		long first = (long)states[0]["orderId"], second = (long)states[1]["orderId"];
		Assert.NotEqual(first, second);
		Assert.Equal(2, (int)post("chu/GetUserCardPrintErrorApi", "{\"userId\":1}")["length"]);
		var print = post("chu/CMUpsertUserPrintApi", "{\"userId\":1,\"orderId\":" + first + ",\"userPrintDetail\":{\"cardId\":1}}");
		Assert.Equal(first, (long)print["orderId"]);
		Assert.False(string.IsNullOrEmpty((string)print["serialId"]));

		post("chu/CMUpsertUserPrintlogApi", "{\"userId\":1,\"userPrintlog\":{\"orderId\":" + first + ",\"cardId\":1,\"isError\":false}}");
		post("chu/CMUpsertUserPrintSubtractApi", "{\"userId\":1,\"userCardPrintState\":{\"orderId\":" + first + ",\"hasCompleted\":true,\"cardId\":1}}");
		post("chu/CMUpsertUserPrintCancelApi", "{\"userId\":1,\"orderIdList\":[" + second + "]}");
		Assert.Equal(0, (int)post("chu/GetUserCardPrintErrorApi", "{\"userId\":1}")["length"]);
		Assert.Equal(1, (int)post("chu/GetUserPrintedCardApi", "{\"userId\":1,\"nextIndex\":0,\"maxCount\":50}")["userPrintedCardList"][0]);
	}
}
