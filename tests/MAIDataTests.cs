using System;
using System.IO;
using CardMaker.Common;
using CardMaker.MAI;
using CardMaker.MAI.MaiStudio;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	/// <summary>
	/// The MAI master data as the game loads it: CommonContext owns the MAIDataManager, the loader
	/// reads StreamingAssets/MAI/Data, and MAIStudioHelper answers from it.
	/// </summary>
	[Collection("Engine")]
	public class MAIDataTests : IDisposable {

		private readonly CommonContext context_;

		public MAIDataTests() {
			FrameDriver.Reset();
			// Each test gets a fresh CommonContext after the reset. Its MAIDataManager is the one
			// load initialises.
			context_ = new GameObject("CommonContext").AddComponent<CommonContext>();
		}

		public void Dispose() {
			FrameDriver.Reset();
		}

		/// <summary>
		/// A null path loads the shipped data. The loader is stepped to its end before anything is
		/// read.
		/// </summary>
		private MAIDataManager load(string path) {
			MAIDataManager manager = context_.MAIDataManager;
			MAIDataManager.Loader loader = manager.initialize(path);
			Assert.NotNull(loader);
			// Each moveNext does one step of the load.
			while (loader.moveNext()) {
			}
			Assert.False(loader.IsErrorOccurred);
			Assert.True(manager.IsLoaded);
			return manager;
		}

		[Fact]
		public void LoadsShippedDataAndHelperAnswersFromIt() {
			MAIDataManager manager = load(null);

			Assert.Equal(new[] { 1, 2 }, new System.Collections.Generic.SortedSet<int>(manager.CardDataAll.Keys));
			Assert.Equal(new CardMaker.Common.Version(1, 0, 0), manager.DataConfig.CardMakerVersion);
			Assert.Equal(CardTypeName.Table.GoldPass, MAIStudioHelper.cardIdToType(1));
			Assert.Equal(CardKind.Pass, MAIStudioHelper.cardIdToKind(2));
			Assert.Equal("Gold Pass", MAIStudioHelper.cardIdToCardTypeName(1));
			Assert.Equal("1.05", MAIStudioHelper.cardIdToVersionStr(2));
			Assert.Equal(2, MAIStudioHelper.getCredit(1));
			Assert.True(MAIStudioHelper.isHolo(1));
			Assert.True(MAIStudioHelper.isLevelBonusEff(MAIStudioHelper.getCardData(1)));
			Assert.Equal(2, MAIStudioHelper.getCharaNum(1));
			Assert.Equal(2, MAIStudioHelper.getCharaId(1, 1));
			// An index past the pack gives its first character, flagged invalid.
			Assert.Equal(1, MAIStudioHelper.getCharaId(1, 2));
			Assert.False(MAIStudioHelper.isValidCharaIndex(1, 2));
			Assert.Equal(2, MAIStudioHelper.charaIdToMapId(2));
			Assert.Equal(MAIStatic.NotFoundSafeResourceMapId, MAIStudioHelper.charaIdToMapId(99));
		}

		[Fact]
		public void CardsOfATypeWithoutDataArePruned() {
			// A fresh folder for each run, ending in "/" as the loader's roots do.
			string root = Path.Combine(Path.GetTempPath(), "mai-data-" + Guid.NewGuid().ToString("N")) + "/";
			copy(Path.Combine(Application.streamingAssetsPath, "MAI", "Data"), root);
			// Card 3 names a platinum pass, a type the data has no entry for; card 4 a freedom pass.
			writeCard(root, 3, 5);
			writeCard(root, 4, 6);
			try {
				MAIDataManager manager = load(root);
				Assert.NotNull(manager.getCard(4));
				Assert.Null(manager.getCard(3));
			} finally {
				// Deleted even when an assertion fails.
				Directory.Delete(root, true);
			}
		}

		private static void writeCard(string root, int id, int type) {
			// For example, id 3 gives A000/card/card000003/Card.xml.
			string dir = Path.Combine(root, "A000", "card", "card" + id.ToString("D6"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "Card.xml"),
				"<CardData><name><id>" + id + "</id></name><type><id>" + type + "</id></type><chara><id>1</id></chara></CardData>");
		}

		/// <summary>
		/// File.Copy does not overwrite, which is why the target is a fresh folder.
		/// </summary>
		private static void copy(string from, string to) {
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from)) {
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			}
			foreach (string dir in Directory.GetDirectories(from)) {
				copy(dir, Path.Combine(to, Path.GetFileName(dir)));
			}
		}
	}
}
