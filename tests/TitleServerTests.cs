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
	public void UpsertedItemsComeBackUnderTheirKind()
	{
		post("mu3/CMUpsertUserAllApi", "{\"userId\":1,\"cmUpsertUserAll\":{\"userItemList\":["
			+ "{\"itemKind\":11,\"itemId\":1,\"stock\":2,\"isValid\":true},{\"itemKind\":15,\"itemId\":1,\"stock\":4,\"isValid\":true}]}}");
		// The client asks for a kind by starting at kind x 10^10.
		var items = post("mu3/CMGetUserItemApi", "{\"userId\":1,\"nextIndex\":110000000000,\"maxCount\":50}");
		Assert.Equal(11, (int)items["itemKind"]);
		Assert.Equal(1, (int)items["length"]);
		Assert.Equal(2, (int)items["userItemList"][0]["stock"]);
		Assert.Equal(0, (long)items["nextIndex"]);
	}

	/// <summary>Sends the request of one of src's queries under path and hands the answer to the query, as PacketBase does.</summary>
	private bool query(string path, CardMaker.Common.INetQuery q)
	{
		return q.setResponse(post(path + q.URL, q.getRequest()).ToJsonString());
	}

	[Fact]
	public void QueriesOfSrcForEachTitleDecodeTheAnswersAndAnUpsertComesBackInTheGet()
	{
		var upsert = new CardMaker.MU3.UpsertUserAll();
		upsert.request_.userId = 1;
		upsert.request_.cmUpsertUserAll = new CardMaker.MU3.UserAll
		{
			userData = new[] { new CardMaker.MU3.UserData { accessCode = "00000000000000000001", userName = "QUERY", level = 3 } },
			userCardList = new[] { new CardMaker.MU3.UserCard { cardId = 100002, digitalStock = 2 } },
		};
		Assert.True(query("mu3/", upsert));
		Assert.Equal(1, upsert.response_.returnCode);

		var data = new CardMaker.MU3.GetUserData();
		data.request_.userId = 1;
		Assert.True(query("mu3/", data));
		Assert.Equal("QUERY", data.response_.userData.userName);
		Assert.Equal(3, data.response_.userData.level);

		var cards = new CardMaker.MU3.GetUserCard();
		cards.request_.userId = 1;
		cards.request_.maxCount = 1;
		Assert.True(query("mu3/", cards));
		Assert.Equal(100001, cards.response_.userCardList[0].cardId);
		Assert.Equal(1, cards.response_.nextIndex);

		var login = new CardMaker.CHU.PrinterLogin();
		login.request_.userId = 1;
		Assert.True(query("chu/", login));
		Assert.Equal(1, login.response_.returnCode);
		var chuData = new CardMaker.CHU.GetUserData();
		chuData.request_.userId = 1;
		Assert.True(query("chu/", chuData));
		Assert.Equal("PLAYER", chuData.response_.userData.userName);

		var maiCharacters = new CardMaker.MAI.GetUserCharacter();
		maiCharacters.request_.userId = 1;
		Assert.True(query("mai/", maiCharacters));
		Assert.Equal(new[] { 1, 2 }, maiCharacters.response_.userCharacterList.Select(c => c.characterId).ToArray());

		var setting = new CardMaker.Common.GetGameSetting();
		Assert.True(query("", setting));
		Assert.Equal("1.00.00", setting.response_.gameSetting.dataVersion);
	}

	[Fact]
	public void GameConnectHandsOutEachTitleUnderTheServerAddress()
	{
		var connect = new CardMaker.Common.GetGameConnect();
		Assert.True(query("", connect));
		string root = "http://127.0.0.1:" + server_.Port + "/";
		// modelKind as PacketGetGameConnect reads it: CHU, MAI, MU3.
		Assert.Equal(new[] { root + "chu/", root + "mai/", root + "mu3/" },
			connect.response_.gameConnectList.OrderBy(c => c.modelKind).Select(c => c.titleUri).ToArray());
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
