using System;
using System.Linq;
using CardMaker.Common;
using CardMaker.MAI;
using CardMaker.MAI.MaiStudio;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	/// <summary>
	/// The MAI rules the home and recovery screens rest on, over the shipped data: cards 1 and 2 are
	/// gold passes of chara pack 1 (characters 1 and 2); card types 4 and 6 have data, 5 none.
	/// </summary>
	[Collection("Engine")]
	public class MAIRulesTests : IDisposable {

		public MAIRulesTests() {
			FrameDriver.Reset();
			MAIDataManager.Loader loader = new GameObject("CommonContext").AddComponent<CommonContext>().MAIDataManager.initialize();
			while (loader.moveNext()) {
			}
			Assert.False(loader.IsErrorOccurred);
		}

		public void Dispose() {
			FrameDriver.Reset();
		}

		static GameSellingCard selling(int cardId, int daysAgo) {
			string start = DateTime.Now.AddDays(-daysAgo).ToString("yyyy-MM-dd HH:mm:ss");
			return new GameSellingCard { cardId = cardId, startDate = start, endDate = "2099-01-01 00:00:00" };
		}

		static string offered(MAISellingCardContext context) {
			return string.Join(" ", context.getSellingCardCharaList(CardTypeName.Table.GoldPass)
				.Select(c => c.CharaId + ":" + c.CardId + (c.IsNew ? "new" : "")));
		}

		[Fact]
		public void EachCharacterIsOfferedOnceFromTheCardLongestOnSaleAndIsNewForItsFirstTwoWeeks() {
			var context = new MAISellingCardContext();
			// Card 99 has no data: dropped before the list is built.
			context.set(new[] { selling(2, 20), null, selling(99, 0), selling(1, 3) });
			context.normalizeSellingCardId();
			Assert.Equal(new[] { 2, 1 }, context.GetSellingCardAll().Select(c => c.ID).ToArray());
			context.setupCharaListNewMark();
			Assert.Equal("1:2 2:2", offered(context));

			// Equal days: the smaller card id; day 13 is still new, day 14 no longer.
			context.set(new[] { selling(2, 13), selling(1, 13) });
			context.setupCharaListNewMark();
			Assert.Equal("1:1new 2:1new", offered(context));
			context.set(new[] { selling(1, 14) });
			context.setupCharaListNewMark();
			Assert.Equal("1:1 2:1", offered(context));
			Assert.Empty(context.getSellingCardCharaList(CardTypeName.Table.FreedomPass));
		}

		[Fact]
		public void RecoveryKeepsOnlyPrintsWhoseCardTypeHasDataUpToTheLengthGiven() {
			// As the print error answer gives them: a card with no data for its type, and a print without a card.
			var info = new MAIRecoveryPrintInfo();
			UserPrintDetail print(int cardTypeId) {
				return NetPacketSerialize.fromJson<UserPrintDetail>("{\"serialId\":\"S" + cardTypeId + "\",\"userCard\":{\"cardId\":1,\"cardTypeId\":" + cardTypeId + "}}");
			}
			UserPrintDetail[] prints = { print(4), print(5), NetPacketSerialize.fromJson<UserPrintDetail>("{\"serialId\":\"none\"}"), print(6), print(4) };
			info.setRecoveryCard(4, prints);
			Assert.Equal(4, info.CardList.Length);
			info.normalizeRecoveryUserCard();
			Assert.Equal(new[] { "S4", "S6" }, info.CardList.Select(c => c.userPrintDetail.serialId).ToArray());
			Assert.Equal(CardTypeName.Table.GoldPass, info.getCardByIndex(0).CardType);
			Assert.Null(info.getCardByIndex(2));

			info.setRecoveryCard(9, prints.Take(2).ToArray());
			Assert.Equal(2, info.CardList.Length);
			info.setRecoveryCard(0, prints);
			Assert.False(info.existsRecoveryPrint());
		}
	}
}
