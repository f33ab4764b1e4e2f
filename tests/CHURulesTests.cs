using System;
using System.Linq;
using CardMaker.CHU;
using CardMaker.Common;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	/// <summary>
	/// The CHU draw rules CHUGachaRollInfo applies to the user once the server has drawn the cards:
	/// the boost gauge, the count of a set, and the medal trophies. Shipped data: cards 1 and 2.
	/// </summary>
	[Collection("Engine")]
	public class CHURulesTests : IDisposable {

		readonly CHUUser user_;

		public CHURulesTests() {
			FrameDriver.Reset();
			CHUStatic.initialize();
			CommonContext common = new GameObject("CommonContext").AddComponent<CommonContext>();
			CHUDataManager.Loader loader = common.CHUDataManager.initialize(CHUDataTests.DataPath());
			while (loader.moveNext()) { }
			// A gacha whose boost needs three draws, as the server would list it.
			common.CHUGachaContext.set(new[] { new GameGacha { gachaId = 1, ceilingCnt = 3, startDate = "2000-01-01 00:00:00", endDate = "2099-01-01 00:00:00" } });
			new GameObject("CHUContext").AddComponent<CHUContext>();
			user_ = CHUContext.Instance.User;
		}

		public void Dispose() {
			FrameDriver.Reset();
		}

		CHUGachaRollInfo roll(bool boost, params int[] cards) {
			CHUGachaRollInfo info = user_.GachaRollInfo;
			info.GachaId = 1;
			info.IsBoost = boost;
			info.setGachaCard(cards.Select(id => new GameGachaCard { gachaId = 1, cardId = id }).ToArray());
			return info;
		}

		int trophies(int id) {
			return user_.HasItemList.Count(item => item.Kind == PacketDefine.ITEMKIND.PRESENT && item.ID == id);
		}

		[Fact]
		public void ABoostUsesOneGaugeAndKeepsTheRestASetOfNoKnownSizeIsNotCountedAndTenMedalsGiveOneTrophy() {
			roll(false, 1, 2, 1, 2, 1);
			CHUUserGacha gacha = user_.getUserGacha(1);
			Assert.Equal(5, gacha.BoostCnt);
			Assert.True(gacha.IsBoostNow);
			Assert.Equal(5, gacha.TotalGachaCount);
			Assert.Equal(0, trophies(6104));

			// A boost draw adds nothing to the gauge and takes one full gauge off it.
			CHUGachaRollInfo info = roll(true, 2);
			Assert.Equal(2, info.AfterExBoost);
			Assert.False(gacha.IsBoostNow);
			// Below the gauge, a boost draw takes nothing.
			roll(true, 1);
			Assert.Equal(2, gacha.BoostCnt);
			Assert.Equal(7, gacha.TotalGachaCount);

			// Three cards are no set the game sells: the cards count, the set does not.
			info = roll(false, 1, 2, 1);
			Assert.Equal(CHUStatic.GachaRollCount.Invalid, info.getGachaRollCountType());
			Assert.Equal(7, gacha.TotalGachaCount);
			Assert.Equal(5, gacha.BoostCnt);

			Assert.Equal(10, user_.getMedalNumReal());
			Assert.Equal(1, trophies(6104));
			Assert.Equal(0, trophies(6105));
			roll(false, 2);
			Assert.Equal(1, trophies(6104));
		}
	}
}
