using System.Xml.Linq;
using CardMaker.MAI;
using Xunit;

namespace CardMaker.Tests {

	public class MAIXmlDeserializerTests {

		public enum Kind { First, Second }

		public class Entry {
			public int id { get; set; }
			public string name { get; set; }
			public Kind kind { get; set; }
			public int[] values { get; set; }
		}

		[Fact]
		public void ReadsPrimitivesEnumsAndArraysByElementName() {
			XElement root = XElement.Parse(
				"<Entry><id>7</id><name>seven</name><kind>Second</kind>" +
				"<values><int>1</int><int>2</int></values></Entry>");
			// The enum is read from its member name.
			Entry entry = (Entry)new MAIXmlDeserializer(typeof(Entry)).deserialize(root);
			Assert.Equal(7, entry.id);
			Assert.Equal("seven", entry.name);
			Assert.Equal(Kind.Second, entry.kind);
			Assert.Equal(new[] { 1, 2 }, entry.values);
		}

		public class Node {
			public int[] ids { get; set; }
			public System.Collections.Generic.List<int> more { get; set; }
			public System.Collections.Generic.List<Node> children { get; set; }
		}

		[Fact]
		public void ReadsAListBesideAnArrayOfTheSameTypeAndAListOfItsOwnType() {
			XElement root = XElement.Parse(
				"<Node><ids><int>1</int></ids><more><int>2</int><int>3</int></more>" +
				"<children><Node><ids><int>4</int></ids></Node></children></Node>");
			Node node = (Node)new MAIXmlDeserializer(typeof(Node)).deserialize(root);
			Assert.Equal(new[] { 1 }, node.ids);
			Assert.Equal(new[] { 2, 3 }, node.more);
			Assert.Equal(new[] { 4 }, Assert.Single(node.children).ids);
		}
	}
}
