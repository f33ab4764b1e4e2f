using System;
using System.IO;
using System.Linq;
using CardMaker.CHU;
using Xunit;

namespace CardMaker.Tests {

	public class CHUDataTests {

		// The shipped data folder, found above the test's folder as the engine stand-in finds it.
		public static string DataPath() {
			for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir)) {
				string candidate = Path.Combine(dir, "StreamingAssets", "CHU", "Data");
				// Callers get the folder with a trailing slash, the form initialize is given here.
				if (Directory.Exists(candidate)) return candidate + "/";
			}
			throw new DirectoryNotFoundException("StreamingAssets/CHU/Data");
		}

		public static CHUDataManager Load() {
			var dataManager = new CHUDataManager();
			CHUDataManager.Loader loader = dataManager.initialize(DataPath());
			Assert.NotNull(loader);
			// The loader does its work one step per call, so the load is drained here at once.
			while (loader.moveNext()) { }
			Assert.False(loader.IsErrorOccurred);
			return dataManager;
		}

		[Fact]
		public void DataManagerLoadsTheShippedCardsAndDraw() {
			CHUDataManager dataManager = Load();
			Assert.True(dataManager.IsLoaded);
			// The version is folded into one number, major * 1000 + minor, so 1.0 gives 1000.
			Assert.Equal(1000u, dataManager.DataConfig.CardMakerVersion.Major * 1000 + dataManager.DataConfig.CardMakerVersion.Minor);

			Assert.Equal(10, dataManager.CardIdToCharaId(1));
			Assert.Equal(20, dataManager.CardIdToCharaId(2));
			// A card that is not in the data gives -1.
			Assert.Equal(-1, dataManager.CardIdToCharaId(3));
			Assert.Equal(20, dataManager.CardIdToCharaPresentId(2));
			// Image paths get the folder the card was read from.
			Assert.True(File.Exists(dataManager.getCard(1).image.path));
			Assert.True(File.Exists(dataManager.getCard(2).imageSmall.path));

			var gacha = dataManager.getGacha(1);
			Assert.Equal(new[] { 1, 2 }, gacha.infos.Select(info => info.cardName.id).ToArray());
			Assert.True(File.Exists(gacha.image.path));
			dataManager.dispose();
		}

		[Fact]
		public void DataManagerRefusesAFolderWithoutRomConfig() {
			// A new random folder has no rom config, so initialize gives no loader at all.
			Assert.Null(new CHUDataManager().initialize(Path.GetTempPath() + Guid.NewGuid().ToString("N") + "/"));
		}

		/// <summary>
		/// A member of type int[], another of type List&lt;int&gt;, and a list of Node inside Node,
		/// all for the deserializer test.
		/// </summary>
		public class Node {
			public int[] ids { get; set; }
			public System.Collections.Generic.List<int> more { get; set; }
			public System.Collections.Generic.List<Node> children { get; set; }
		}

		[Fact]
		public void XmlDeserializerReadsAListBesideAnArrayOfTheSameTypeAndAListOfItsOwnType() {
			var root = System.Xml.Linq.XElement.Parse(
				"<Node><ids><int>1</int></ids><more><int>2</int><int>3</int></more>" +
				"<children><Node><ids><int>4</int></ids></Node></children></Node>");
			Node node = (Node)new CHUXmlDeserializer(typeof(Node)).deserialize(root);
			Assert.Equal(new[] { 1 }, node.ids);
			Assert.Equal(new[] { 2, 3 }, node.more);
			Assert.Equal(new[] { 4 }, Assert.Single(node.children).ids);
		}
	}
}
