using System;
using System.IO;
using System.IO.Compression;
using CardMaker.Common;
using CardMaker.MU3;
using CardMaker.MU3.DB;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	[Collection("Engine")]
	public class AssetBundleTests : IDisposable {

		/// <summary>
		/// Each test gets a fresh folder under the temp path, which Dispose deletes with all the
		/// bundles written into it.
		/// </summary>
		readonly string root_ = Path.Combine(Path.GetTempPath(), "bundles-" + Guid.NewGuid().ToString("N"));

		public AssetBundleTests() {
			Directory.CreateDirectory(Path.Combine(root_, "assets_com"));
			Application.streamingAssetsPath = root_;
			// The DB is kept per title beyond one test, so it is terminated first to drop anything
			// an earlier test loaded.
			AssetBundleDB.terminate(AssetBundleDB.Title.Common);
		}

		public void Dispose() {
			AssetBundleDB.terminate(AssetBundleDB.Title.Common);
			Application.streamingAssetsPath = null;
			Directory.Delete(root_, true);
		}

		// The catalogue: bundle 0 "ui_cmn_logo_ongeki" depends on bundle 1 "cmn_shared".
		void writeCatalogue() {
			using (var writer = new BinaryWriter(File.Create(Path.Combine(root_, "assets_com", "assets_com.bytes")))) {
				// The number of bundles, then for each bundle its index, name, dependency count
				// and dependency indices.
				writer.Write(2);
				writer.Write(0); writer.Write("ui_cmn_logo_ongeki"); writer.Write(1); writer.Write(1);
				writer.Write(1); writer.Write("cmn_shared"); writer.Write(0);
			}
		}

		void writeBundle(string bundle, string asset, int width, int height) {
			using (ZipArchive zip = ZipFile.Open(Path.Combine(root_, "assets_com", bundle), ZipArchiveMode.Create))
			using (Stream stream = zip.CreateEntry(asset + ".png").Open()) {
				byte[] png = new Texture2D(width, height).EncodeToPNG();
				stream.Write(png, 0, png.Length);
			}
		}

		[Fact]
		public void TheLogoComesFromItsBundleAfterItsDependencyAndUnloadReleasesBoth() {
			writeCatalogue();
			writeBundle("ui_cmn_logo_ongeki", "UI_CMN_Logo_Ongeki", 3, 2);
			writeBundle("cmn_shared", "Shared", 1, 1);
			AssetBundleDB.initialize(AssetBundleDB.Title.Common);
			AssetBundleDB db = AssetBundleDB.getInstance(AssetBundleDB.Title.Common);

			Sprite logo = CommonResourceManager.loadLogo(CommonStatic.Game.Ongeki);
			Assert.NotNull(logo);
			Assert.Equal(3, logo.texture.width);
			Assert.Equal(2, logo.texture.height);
			AssetBundle shared = db.getAssetBundle(1), bundle = db.getAssetBundle(0);
			Assert.NotNull(shared);
			// Instance IDs rise with creation here, so a lower ID shows that the dependency was
			// loaded before the bundle.
			Assert.True(shared.GetInstanceID() < bundle.GetInstanceID());
			// The bundle and asset names are given in another case than they were written in, and
			// the asset is still found.
			Assert.Equal(1, (db.load("CMN_Shared", "shared") as Texture2D).width);

			db.unload("UI_CMN_Logo_Ongeki", true);
			Assert.Null(db.getAssetBundle(0));
			Assert.Null(db.getAssetBundle(1));
			// The bundles were unloaded, so they compare equal to null, as destroyed engine
			// objects do.
			Assert.True(bundle == null && shared == null);
		}

		[Fact]
		public void ABundleLoadsWithoutItsMissingDependencyAndAMissingBundleGivesNull() {
			writeCatalogue();
			writeBundle("ui_cmn_logo_ongeki", "UI_CMN_Logo_Ongeki", 3, 2);
			AssetBundleDB.initialize(AssetBundleDB.Title.Common);
			AssetBundleDB db = AssetBundleDB.getInstance(AssetBundleDB.Title.Common);

			// The dependency's file is missing, so loading from it gives null, yet its dependent
			// still loads below.
			Assert.Null(db.load("cmn_shared", "Shared"));
			Assert.Null(db.load("no_such_bundle", "Shared"));
			Assert.NotNull(db.load("ui_cmn_logo_ongeki", "UI_CMN_Logo_Ongeki"));
			Assert.Null(db.getAssetBundle(1));
		}

		[Fact]
		public void TheShippedMU3CardsHaveABlankPictureAndAnUnknownCardNone() {
			// With no folder set, the MU3 data is read from the shipped StreamingAssets.
			Application.streamingAssetsPath = null;
			AssetBundleDB.terminate(AssetBundleDB.Title.MU3);
			AssetBundleDB.initialize(AssetBundleDB.Title.MU3);
			try {
				Assert.Equal(1, MU3ResourceManager.loadCharaCardTexture(100001, UiResourceKindID.Card).width);
				Assert.NotNull(MU3ResourceManager.loadCharaCardImage(100002, UiResourceKindID.Card, MU3ResourceManager.UIResourceSize.S));
				Assert.Null(MU3ResourceManager.loadCharaCardTexture(100003, UiResourceKindID.Card));
			} finally {
				AssetBundleDB.terminate(AssetBundleDB.Title.MU3);
			}
		}
	}
}
