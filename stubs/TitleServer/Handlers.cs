// Stands in for the title server: the API table, answering from the seeded in-memory state and changing it on upserts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace TitleServer
{
	public partial class Server
	{
		private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
		private const long ItemKindBase = 10000000000L;
		private static readonly string[] Titles = { "mu3", "chu", "mai" };
		private readonly Random random_ = new Random();
		private long lastOrderId_;

		/// <summary>Answers one API ("GetGameSettingApi", "mu3/CMGetUserDataApi", ...); null when the name is unknown.</summary>
		private JsonNode handle(string path, JsonObject req)
		{
			int slash = path.IndexOf('/');
			string title = slash < 0 ? "" : path.Substring(0, slash);
			string api = path.Substring(slash + 1);
			if (title.Length == 0)
			{
				return common(api, req);
			}
			if (!Titles.Contains(title))
			{
				return null;
			}
			var t = data_[title].AsObject();
			var user = t["users"]?[L(req["userId"]).ToString()] as JsonObject;
			switch (api)
			{
				case "Ping":
					return new JsonObject { ["result"] = "Pong" };
				case "PrinterLoginApi":
				case "CMLoginApi":
					if (user == null || (req["accessCode"] != null && S(user["userData"]?["accessCode"]) != S(req["accessCode"])))
					{
						return code(101);
					}
					if (B(user["isLogin"]))
					{
						return code(100);
					}
					user["isLogin"] = true;
					return code(1);
				case "PrinterLogoutApi":
				case "CMLogoutApi":
					if (user == null) return code(101);
					user["isLogin"] = false;
					if (req["userEmoney"] != null) user["userEmoney"] = req["userEmoney"].DeepClone();
					if (req["cmLastEmoneyCredit"] != null)
					{
						user["userData"]["cmLastEmoneyCredit"] = L(req["cmLastEmoneyCredit"]);
						user["userData"]["cmLastEmoneyBrand"] = L(req["cmLastEmoneyBrand"]);
					}
					return code(1);
				case "ExtendLockTimeApi":
					return code(user == null ? 101 : 1);
				case "GetGameGachaApi":
					{
						// MU3 filters the list by date itself (notices, select-point conversion); CHU shows each gacha it gets as running.
						var list = new JsonArray(arr(t, "gachas").Where(g => B(req["isAllGacha"]) || (title == "mu3" ? !over(g) : active(g))).Select(g => without(g, "cards")).ToArray());
						return new JsonObject { ["length"] = list.Count, ["gameGachaList"] = list, ["registIdList"] = ids(list, "gachaId") };
					}
				case "GetGameGachaCardByIdApi":
					{
						var cards = gachaCards(t, L(req["gachaId"]));
						return new JsonObject
						{
							["gachaId"] = L(req["gachaId"]), ["length"] = cards.Count, ["isPickup"] = cards.Any(c => B(c["isPickup"])),
							["gameGachaCardList"] = cards, ["emissionList"] = new JsonArray(), ["afterCalcList"] = new JsonArray(), ["ssrBookCalcList"] = new JsonArray(),
						};
					}
				case "GetGameTheaterApi":
					{
						var list = new JsonArray(arr(t, "theaters").Where(g => B(req["isAllTheater"]) || active(g)).Select(g => g.DeepClone()).ToArray());
						return new JsonObject { ["length"] = list.Count, ["gameTheaterList"] = list, ["registIdList"] = ids(list, "theaterId") };
					}
				case "CMGetSellingCardApi":
					{
						var list = new JsonArray(arr(t, "sellingCards").Where(g => B(req["isAllSelling"]) || active(g)).Select(g => g.DeepClone()).ToArray());
						return new JsonObject { ["length"] = list.Count, ["sellingCardList"] = list };
					}
				case "RollGachaApi":
					{
						// A CHU boost draw names a character (0 or more): only that character's cards are drawn.
						long chara = req["characterId"] == null ? -1 : L(req["characterId"]);
						var cards = gachaCards(t, L(req["gachaId"])).Where(c => chara < 0 || L(c["characterId"]) == chara).ToList();
						var drawn = new JsonArray();
						long total = cards.Sum(c => L(c["weight"]));
						for (long i = 0; total > 0 && i < L(req["times"]); ++i)
						{
							long r = random_.NextInt64(total);
							drawn.Add(cards.First(c => (r -= L(c["weight"])) < 0).DeepClone());
						}
						return new JsonObject { ["length"] = drawn.Count, ["gameGachaCardList"] = drawn };
					}
			}
			if (user == null)
			{
				return code(101);
			}
			switch (api)
			{
				case "CMGetUserPreviewApi":
					{
						var d = user["userData"];
						return new JsonObject
						{
							["userName"] = d["userName"]?.DeepClone(), ["level"] = d["level"]?.DeepClone(), ["medal"] = d["medal"]?.DeepClone(),
							["rating"] = d["playerRating"]?.DeepClone(), ["lastDataVersion"] = d["lastDataVersion"]?.DeepClone(), ["isLogin"] = B(user["isLogin"]),
							["isExistSellingCard"] = arr(t, "sellingCards").Any(active),
						};
					}
				case "CMGetUserDataApi":
					return new JsonObject { ["userId"] = L(req["userId"]), ["userData"] = user["userData"].DeepClone(), ["userEmoney"] = user["userEmoney"]?.DeepClone() };
				case "CMGetUserCardApi":
					return page(req, arr(user, "userCardList"), "userCardList", title == "mai");
				case "CMGetUserCharacterApi":
					return title == "mai"
						? new JsonObject { ["returnCode"] = 1, ["length"] = arr(user, "userCharacterList").Count, ["userCharacterList"] = arr(user, "userCharacterList").DeepClone() }
						: page(req, arr(user, "userCharacterList"), "userCharacterList", false);
				case "GetUserPrintedCardApi":
					return page(req, arr(user, "userPrintedCardList"), "userPrintedCardList", false);
				case "CMGetUserItemApi":
					{
						long kind = L(req["nextIndex"]) / ItemKindBase;
						var items = new JsonArray(arr(user, "userItemList").Where(i => L(i["itemKind"]) == kind).Select(i => i.DeepClone()).ToArray());
						var answer = page(req, items, "userItemList", false, L(req["nextIndex"]) % ItemKindBase);
						if (L(answer["nextIndex"]) != 0) answer["nextIndex"] = kind * ItemKindBase + L(answer["nextIndex"]);
						answer["itemKind"] = kind;
						return answer;
					}
				case "GetUserGachaApi":
					return new JsonObject { ["userId"] = L(req["userId"]), ["length"] = arr(user, "userGachaList").Count, ["userGachaList"] = arr(user, "userGachaList").DeepClone() };
				case "CMGetUserGachaSupplyApi":
					{
						var supply = user["gachaSupply"] ?? new JsonObject { ["supplyId"] = 0, ["supplyCardList"] = new JsonArray() };
						return new JsonObject { ["supplyId"] = supply["supplyId"].DeepClone(), ["length"] = supply["supplyCardList"].AsArray().Count, ["supplyCardList"] = supply["supplyCardList"].DeepClone() };
					}
				case "GetUserCardPrintErrorApi":
					{
						var list = new JsonArray(arr(user, "userCardPrintStateList").Where(s => !B(s["hasCompleted"])).Select(s => s.DeepClone()).ToArray());
						return new JsonObject { ["userId"] = L(req["userId"]), ["length"] = list.Count, ["userCardPrintStateList"] = list };
					}
				case "CMGetUserCardPrintErrorApi":
					{
						var list = new JsonArray(arr(user, "userPrintDetailList").Where(d => !B(d["hasCompleted"])).Select(d => without(d, "hasCompleted")).ToArray());
						return new JsonObject { ["length"] = list.Count, ["userPrintDetailList"] = list };
					}
				case "CMUpsertUserAllApi":
					merge(user, req["cmUpsertUserAll"]);
					return done(api);
				case "CMUpsertUserGachaApi":
					{
						merge(user, req["cmUpsertUserGacha"]);
						if (title == "mu3")
						{
							countGacha(user, req);
							return done(api);
						}
						// Each drawn card waits to be printed under an order of its own.
						var states = new JsonArray();
						foreach (var card in (req["cmUpsertUserGacha"]?["gameGachaCardList"] as JsonArray ?? new JsonArray()))
						{
							var state = new JsonObject
							{
								["orderId"] = ++lastOrderId_, ["hasCompleted"] = false, ["limitDate"] = DateTime.Now.AddDays(L(t["printLimitDays"])).ToString(DateFormat, CultureInfo.InvariantCulture),
								["placeId"] = L(req["placeId"]), ["cardId"] = L(card["cardId"]), ["gachaId"] = L(req["gachaId"]),
							};
							arr(user, "userCardPrintStateList").Add(state);
							states.Add(state.DeepClone());
						}
						var answer = done(api);
						answer["userCardPrintStateList"] = states;
						return answer;
					}
				case "CMUpsertUserGachaSupplyApi":
					merge(user, req["cmUpsertUserGachaSupply"]);
					arr(user, "userGachaSupplylogList").Add(req["cmUpsertUserGachaSupply"]?["userGachaSupplylog"]?.DeepClone());
					user.Remove("gachaSupply");
					return done(api);
				case "CMUpsertUserSelectGachaApi":
					merge(user, req["cmUpsertUserSelectGacha"]);
					foreach (var log in (req["selectGachaLogList"] as JsonArray ?? new JsonArray()))
					{
						var g = userGacha(user, L(log["gachaId"]));
						g["selectPoint"] = L(g["selectPoint"]) - L(log["useSelectPoint"]);
						g["useSelectPoint"] = L(g["useSelectPoint"]) + L(log["useSelectPoint"]);
					}
					return done(api);
				case "CMUpsertUserPrintApi":
					{
						long orderId = L(req["orderId"]) > 0 ? L(req["orderId"]) : ++lastOrderId_;
						string serialId = orderId.ToString("D16", CultureInfo.InvariantCulture);
						var detail = (req["userPrintDetail"]?.DeepClone() as JsonObject) ?? new JsonObject();
						detail["orderId"] = orderId;
						detail["serialId"] = serialId;
						detail["hasCompleted"] = false;
						var answer = done(api);
						answer["orderId"] = orderId;
						answer["serialId"] = serialId;
						if (detail["userCard"] is JsonObject card)
						{
							// A sold card is valid from its print for the title's number of days.
							card["startDate"] = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
							card["endDate"] = DateTime.Now.AddDays(L(t["cardValidDays"])).ToString(DateFormat, CultureInfo.InvariantCulture);
							answer["startDate"] = card["startDate"].DeepClone();
							answer["endDate"] = card["endDate"].DeepClone();
						}
						put(arr(user, "userPrintDetailList"), detail, "orderId");
						if (req["userPrintReserve"] != null) put(arr(user, "userPrintReserveList"), req["userPrintReserve"].DeepClone(), "orderId");
						if (req["userPrintParameter"] != null) put(arr(user, "userPrintParameterList"), req["userPrintParameter"].DeepClone(), "orderId");
						return answer;
					}
				case "CMUpsertUserPrintlogApi":
					{
						var log = req["userPrintlog"].DeepClone().AsObject();
						arr(user, "userPrintlogList").Add(log);
						mergeData(user, req["userData"]);
						if (req["userCard"] is JsonObject userCard) put(arr(user, "userCardList"), userCard.DeepClone(), "cardId");
						if (!B(log["isError"]))
						{
							var detail = arr(user, "userPrintDetailList").FirstOrDefault(d => L(d["orderId"]) == L(log["orderId"]));
							if (detail != null) detail["hasCompleted"] = true;
							if (title == "chu") put(arr(user, "userPrintedCardList"), L(log["cardId"]));
						}
						var answer = done(api);
						answer["orderId"] = L(log["orderId"]);
						answer["serialId"] = log["serialId"]?.DeepClone();
						return answer;
					}
				case "CMUpsertUserPrintPlaylogApi":
					{
						mergeData(user, req["userData"]);
						long orderId = ++lastOrderId_;
						arr(user, "userPrintPlaylogList").Add(new JsonObject { ["orderId"] = orderId, ["playDate"] = S(req["playDate"]), ["kind"] = L(req["kind"]), ["beforehandEcoCnt"] = L(req["beforehandEcoCnt"]) });
						var answer = done(api);
						answer["orderId"] = orderId;
						answer["serialId"] = orderId.ToString("D16", CultureInfo.InvariantCulture);
						return answer;
					}
				case "CMUpsertUserPrintSubtractApi":
					{
						var state = req["userCardPrintState"].DeepClone().AsObject();
						var old = arr(user, "userCardPrintStateList").FirstOrDefault(s => L(s["orderId"]) == L(state["orderId"]));
						if (old == null) return code(0);
						// The souls are paid for this order's print, so it is no longer pending.
						state["hasCompleted"] = true;
						put(arr(user, "userCardPrintStateList"), state, "orderId");
						foreach (var item in (req["userItemList"] as JsonArray ?? new JsonArray())) put(arr(user, "userItemList"), item.DeepClone(), "itemKind", "itemId");
						return done(api);
					}
				case "CMUpsertUserPrintCancelApi":
					foreach (var order in (req["orderIdList"] as JsonArray ?? new JsonArray()))
					{
						var state = arr(user, "userCardPrintStateList").FirstOrDefault(s => L(s["orderId"]) == L(order));
						if (state != null) state["hasCompleted"] = true;
					}
					return done(api);
				case "CMUpsertBuyCardApi":
					{
						var detail = arr(user, "userPrintDetailList").FirstOrDefault(d => S(d["serialId"]) == S(req["serialId"]));
						if (detail?["userCard"] == null) return code(0);
						put(arr(user, "userCardList"), detail["userCard"].DeepClone(), "cardId");
						return code(1);
					}
			}
			return null;
		}

		private JsonNode common(string api, JsonObject req)
		{
			switch (api)
			{
				case "GetGameSettingApi":
					return new JsonObject { ["gameSetting"] = data_["gameSetting"].DeepClone(), ["isDumpUpload"] = false, ["isAou"] = false };
				case "GetGameConnectApi":
					{
						// modelKind as the client counts it: 0 CHU, 1 MAI, 2 MU3.
						var list = new JsonArray();
						foreach (var (kind, path) in new[] { (0, "chu/"), (1, "mai/"), (2, "mu3/") })
						{
							list.Add(new JsonObject { ["modelKind"] = kind, ["type"] = L(req["type"]), ["titleUri"] = base_ + path });
						}
						return new JsonObject { ["length"] = list.Count, ["gameConnectList"] = list };
					}
				case "UpsertClientSettingApi":
					put(arr(data_, "clientSettings"), req["clientSetting"].DeepClone(), "clientId");
					return done(api);
				case "UpsertClientBookkeepingApi":
					put(arr(data_, "clientBookkeepings"), req["clientBookkeeping"].DeepClone(), "placeId", "clientId");
					return done(api);
				case "GetClientBookkeepingApi":
					{
						var list = new JsonArray(arr(data_, "clientBookkeepings").Where(b => L(b["placeId"]) == L(req["placeId"])).Select(b => b.DeepClone()).ToArray());
						return new JsonObject { ["placeId"] = L(req["placeId"]), ["length"] = list.Count, ["clientBookkeepingList"] = list };
					}
			}
			return null;
		}

		/// <summary>Stores what an upsert sends: its user data and lists, each entry replacing the one with the same key.</summary>
		private static void merge(JsonObject user, JsonNode upsert)
		{
			if (upsert is not JsonObject u) return;
			mergeData(user, u["userData"]);
			foreach (var (list, keys) in new[] { ("userCharacterList", new[] { "characterId" }), ("userCardList", new[] { "cardId" }), ("userItemList", new[] { "itemKind", "itemId" }), ("userActivityList", new[] { "kind", "id" }) })
			{
				foreach (var item in (u[list] as JsonArray ?? new JsonArray()))
				{
					put(arr(user, list), item?.DeepClone(), keys);
				}
			}
			if (u["userGacha"] is JsonObject g) put(arr(user, "userGachaList"), g.DeepClone(), "gachaId");
		}

		private static void mergeData(JsonObject user, JsonNode data)
		{
			var d = data is JsonArray a ? (a.Count > 0 ? a[0] : null) : data;
			if (d is not JsonObject o) return;
			var target = user["userData"] as JsonObject ?? (JsonObject)(user["userData"] = new JsonObject());
			foreach (var (k, v) in o.ToList()) target[k] = v?.DeepClone();
		}

		/// <summary>MU3 counts the draws of a gacha itself: total, daily (per play date), 5- and 11-draw counts; the select point is the client's.</summary>
		private static void countGacha(JsonObject user, JsonObject req)
		{
			var g = userGacha(user, L(req["gachaId"]));
			long count = L(req["gachaCnt"]);
			string day = S(req["playDate"]).Length >= 10 ? S(req["playDate"]).Substring(0, 10) : S(req["playDate"]);
			g["totalGachaCnt"] = L(g["totalGachaCnt"]) + count;
			g["dailyGachaCnt"] = (S(g["dailyGachaDate"]).StartsWith(day) && day.Length > 0 ? L(g["dailyGachaCnt"]) : 0) + count;
			g["dailyGachaDate"] = S(req["playDate"]);
			if (count == 5) g["fiveGachaCnt"] = L(g["fiveGachaCnt"]) + 1;
			if (count == 11) g["elevenGachaCnt"] = L(g["elevenGachaCnt"]) + 1;
			g["selectPoint"] = L(req["selectPoint"]);
		}

		private static JsonObject userGacha(JsonObject user, long gachaId)
		{
			var list = arr(user, "userGachaList");
			var g = list.FirstOrDefault(x => L(x["gachaId"]) == gachaId) as JsonObject;
			if (g == null)
			{
				g = new JsonObject { ["gachaId"] = gachaId, ["totalGachaCnt"] = 0, ["ceilingGachaCnt"] = 0, ["selectPoint"] = 0, ["useSelectPoint"] = 0, ["dailyGachaCnt"] = 0, ["fiveGachaCnt"] = 0, ["elevenGachaCnt"] = 0, ["dailyGachaDate"] = "" };
				list.Add(g);
			}
			return g;
		}

		private static JsonArray gachaCards(JsonObject title, long gachaId)
		{
			var gacha = arr(title, "gachas").FirstOrDefault(g => L(g["gachaId"]) == gachaId);
			var cards = new JsonArray();
			foreach (var c in (gacha?["cards"] as JsonArray ?? new JsonArray()))
			{
				var card = c.DeepClone().AsObject();
				card["gachaId"] = gachaId;
				cards.Add(card);
			}
			return cards;
		}

		/// <summary>One page from offset (default: the request's nextIndex); nextIndex is where the next page starts, 0 after the last.</summary>
		private static JsonObject page(JsonObject req, JsonArray list, string name, bool withReturnCode, long offset = -1)
		{
			if (offset < 0) offset = L(req["nextIndex"]);
			long max = L(req["maxCount"]) > 0 ? L(req["maxCount"]) : list.Count;
			var items = new JsonArray(list.Skip((int)offset).Take((int)max).Select(i => i?.DeepClone()).ToArray());
			long next = offset + items.Count < list.Count ? offset + items.Count : 0;
			var answer = new JsonObject { ["userId"] = L(req["userId"]), ["length"] = items.Count, ["nextIndex"] = next, [name] = items };
			if (withReturnCode) answer["returnCode"] = 1;
			return answer;
		}

		private static void put(JsonArray list, JsonNode item, params string[] keys)
		{
			string key(JsonNode n) => keys.Length == 0 ? n?.ToJsonString() : string.Join("/", keys.Select(k => n?[k]?.ToJsonString()));
			int i = list.ToList().FindIndex(x => key(x) == key(item));
			if (i < 0) list.Add(item);
			else list[i] = item;
		}

		private static bool active(JsonNode g)
		{
			var now = DateTime.Now;
			return (!DateTime.TryParse(S(g["startDate"]), CultureInfo.InvariantCulture, out var start) || start <= now)
				&& (!DateTime.TryParse(S(g["endDate"]), CultureInfo.InvariantCulture, out var end) || now < end);
		}

		/// <summary>A gacha is over once the latest of its end, notice end and conversion end has passed.</summary>
		private static bool over(JsonNode g)
		{
			return new[] { "endDate", "noticeEndDate", "convertEndDate" }.All(k => !DateTime.TryParse(S(g[k]), CultureInfo.InvariantCulture, out var end) || end <= DateTime.Now);
		}

		private static JsonArray arr(JsonObject o, string name) => o[name] as JsonArray ?? (JsonArray)(o[name] = new JsonArray());
		private static JsonArray ids(JsonArray list, string key) => new JsonArray(list.Select(x => (JsonNode)L(x[key])).ToArray());
		private static JsonNode without(JsonNode o, string name) { var c = o.DeepClone().AsObject(); c.Remove(name); return c; }
		private static JsonObject code(int returnCode) => new JsonObject { ["returnCode"] = returnCode };
		private static JsonObject done(string api) => new JsonObject { ["returnCode"] = 1, ["apiName"] = api };
		private static string S(JsonNode n) => n is JsonValue v && v.TryGetValue(out string s) ? s : "";
		private static bool B(JsonNode n) => n is JsonValue v && v.TryGetValue(out bool b) && b;
		private static long L(JsonNode n)
		{
			if (n is not JsonValue v) return 0;
			if (v.TryGetValue(out long l)) return l;
			if (v.TryGetValue(out int i)) return i;
			if (v.TryGetValue(out double d)) return (long)d;
			return v.TryGetValue(out bool b) && b ? 1 : 0;
		}
	}
}
