using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

public class TitleServerTests : System.IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so every test gets its own server, and Dispose
	/// stops it.
	/// </summary>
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
		// leaveOpen is true so body can still be read after the zlib stream is disposed. Disposing
		// writes the Adler-32 trailer, so ToArray must come after this block.
		using (var z = new ZLibStream(body, CompressionLevel.Optimal, true))
		{
			z.Write(Encoding.UTF8.GetBytes(json));
		}
		var content = new ByteArrayContent(body.ToArray());
		content.Headers.ContentEncoding.Add("deflate");
		var answer = http_.PostAsync("http://127.0.0.1:" + server_.Port + "/" + api, content).Result;
		Assert.True(answer.IsSuccessStatusCode, api + " " + answer.StatusCode);
		var bytes = answer.Content.ReadAsByteArrayAsync().Result;
		// The answer must be zlib framed as well. 0x78 is the zlib header byte for deflate.
		Assert.Equal(0x78, bytes[0]);
		using var inflate = new ZLibStream(new MemoryStream(bytes), CompressionMode.Decompress);
		return JsonNode.Parse(inflate);
	}

	/// <summary>Sends the request of one of src's queries under path and hands the answer to the query, as PacketBase does.</summary>
	private bool query(string path, CardMaker.Common.INetQuery q)
	{
		// The answer is turned back into text so the query parses it as it would parse the body
		// off the wire.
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
		// With maxCount 1 only the first card comes back, and nextIndex 1 is where the next page
		// starts.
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
		// GetGameSetting is common to all titles, so its path has no title prefix.
		Assert.True(query("", setting));
		Assert.Equal("1.00.00", setting.response_.gameSetting.dataVersion);
	}
}
