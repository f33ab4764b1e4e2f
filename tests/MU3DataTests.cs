using System;
using System.IO;
using System.Security.Cryptography;
using CardMaker.MU3;
using CardMaker.MU3.DataStudio;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	public class MU3DataTests {

		/// <summary>StreamingAssets/MU3/Data/ of the repository, found upwards from the test's folder.</summary>
		public static string DataRoot() {
			// Walks up from the test's binary folder to the repository. The path is returned with
			// a trailing slash.
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
				string path = Path.Combine(dir.FullName, "StreamingAssets", "MU3", "Data");
				if (Directory.Exists(path)) return path + "/";
			}
			throw new DirectoryNotFoundException("StreamingAssets/MU3/Data");
		}

		[Fact]
		public void LoadsTheShippedData() {
			var manager = new MU3DataManager();
			var loader = manager.initialize(DataRoot());
			Assert.NotNull(loader);
			while (loader.moveNext()) { }
			Assert.False(loader.IsErrorOccurred);
			Assert.True(manager.IsLoaded);

			CardData card = manager.getCard(100002);
			Assert.Equal(1002, card.CharaID.id);
			Assert.Equal(RarityType.R, card.Rarity);
			Assert.Equal(10, card.LevelParam.Count);
			Assert.Equal(1001, manager.getCard(100001).CharaID.id);
			Assert.Equal("Chara 1002", manager.getChara(1002).Name.str);
			Assert.Equal(1, manager.getSkill(card, false).GetID());
			Assert.Equal(GachaType.Normal, manager.getGacha(1).Type);
			Assert.Equal(1, manager.findGachaTicket(1, 1).GetID());
			Assert.Equal(BookType.FixSSR, manager.getBook(1).Type);
			Assert.Null(manager.getCard(1));
			Assert.Equal("1.00.00", manager.DataConfig.CardMakerVersion.ToString());
		}

		[Fact]
		public void AFolderWithoutRomConfigIsNoData() {
			// A folder that does not exist has no RomConfig either, so initialize gives no loader
			// at all.
			Assert.Null(new MU3DataManager().initialize(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/"));
		}

		[Fact]
		public void TheQRPayloadIsTheEncryptedCardIdAndTheCodeItsModules() {
			byte[] payload = global::MU3.QRImage.createBytes(100001, 0, 5522500u);
			byte[] plain = (byte[])payload.Clone();
			// Encrypts in place, so the plain bytes are cloned first.
			global::MU3.QRImage.encrypt(payload);
			using (Aes aes = Aes.Create()) {
				aes.Key = global::MU3.QRImage.Key;
				// ECB without padding gives the plain bytes back, so the payload length is a whole
				// number of AES blocks.
				Assert.Equal(plain, aes.DecryptEcb(payload, PaddingMode.None));
			}
			// The card id is held in bytes 4 to 7.
			Assert.Equal(100001, BitConverter.ToInt32(plain, 4));

			// Version 5 has 37 modules a side; with a margin of 1 and one pixel a module, 39 pixels.
			Texture2D tex = global::MU3.QRImage.encode(payload, 5, 0, 1, 1);
			Assert.Equal(39, tex.width);
			Color32[] pixels = tex.GetPixels32();
			// Row 0 of a texture is the bottom: the top left finder pattern is dark at (1, 37)
			// and the margin around it light.
			Assert.Equal(0, pixels[37 * 39 + 1].r);
			// Row 38, column 0 is the top left corner of the margin, index 1482.
			Assert.Equal(255, pixels[38 * 39 + 0].r);
		}
	}
}
