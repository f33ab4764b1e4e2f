using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CardMaker.Common;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	// The data managers' use of the file system: a version folder (A000) or its pack (A000.pac)
	// holding DataConfig.xml and <kind>/<folder>/<file>.xml.
	[Collection("Engine")]
	public class VfsTests : IDisposable {

		static readonly Dictionary<string, string> Files = new Dictionary<string, string> {
			{ "DataConfig.xml", "<DataConfig><version><major>1</major></version></DataConfig>" },
			{ "card/card000001/Card.xml", "<CardData><id>1</id></CardData>" },
			{ "card/card000002/Card.xml", "<CardData><id>2</id><name>two</name></CardData>" },
		};

		/// <summary>
		/// A fresh folder per test instance, so tests never see each other's files.
		/// </summary>
		readonly string root_ = Path.Combine(Path.GetTempPath(), "vfs-" + Guid.NewGuid().ToString("N"));

		public VfsTests() {
			writeFolder(Path.Combine(root_, "A000"), Files);
		}

		public void Dispose() {
			Directory.Delete(root_, true);
		}

		static void writeFolder(string folder, Dictionary<string, string> files) {
			foreach (var file in files) {
				string path = Path.Combine(folder, file.Key);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, file.Value);
			}
		}

		// The pack format: int32 count, per entry (string path, int32 offset, int32 size), then the data.
		static void writePack(string path, Dictionary<string, string> files) {
			writePack(path, files.ToDictionary(file => file.Key, file => Encoding.UTF8.GetBytes(file.Value)));
		}

		/// <summary>
		/// BinaryWriter prefixes each string with its length, so the header size depends on the
		/// paths. Writing it once with zero offsets gives its exact length. For Files: 4 + (15+8) +
		/// (25+8) + (25+8) = 93, so the first file's data starts at byte 93.
		/// </summary>
		static void writePack(string path, Dictionary<string, byte[]> files) {
			var header = new MemoryStream();
			var headerWriter = new BinaryWriter(header);
			headerWriter.Write(files.Count);
			foreach (var file in files) {
				headerWriter.Write(file.Key);
				headerWriter.Write(0);
				headerWriter.Write(0);
			}
			// Offsets count from the start of the file, and the data starts right after the
			// header.
			int offset = (int)header.Length;
			using (var writer = new BinaryWriter(File.Create(path))) {
				writer.Write(files.Count);
				foreach (var file in files) {
					int size = file.Value.Length;
					writer.Write(file.Key);
					writer.Write(offset);
					writer.Write(size);
					offset += size;
				}
				// This enumerates the same unchanged dictionary again, so the data comes out in
				// the order the offsets were given.
				foreach (var file in files) {
					writer.Write(file.Value);
				}
			}
		}

		static string readAll(Common.VFS.IFile file) {
			byte[] buffer = new byte[file.Size];
			// The whole file must arrive in one read call.
			Assert.Equal(file.Size, file.read(0, file.Size, buffer));
			file.close();
			return Encoding.UTF8.GetString(buffer);
		}

		static string readAll(CHU.VFS.IFile file) {
			byte[] buffer = new byte[file.Size];
			Assert.Equal(file.Size, file.read(0, file.Size, buffer));
			file.close();
			return Encoding.UTF8.GetString(buffer);
		}

		[Fact]
		public void MountedFolderListsDataFoldersAndReadsTheirFiles() {
			var fileSystem = new Common.VFS.FileSystem();
			Assert.True(fileSystem.mountOS(Path.Combine(root_, "A000")));
			// A missing folder fails to mount and adds nothing, so Size stays 1.
			Assert.False(fileSystem.mountOS(Path.Combine(root_, "A999")));
			Assert.Equal(1, fileSystem.Size);
			// Directory paths end in "/".
			Assert.Equal(Path.Combine(root_, "A000") + "/", fileSystem.getDirectoryPath(0));

			Common.VFS.IDirectory directory = fileSystem.openDirectory(0, "card");
			Assert.Equal(2, directory.NumDirectories);
			// Data folders come in name order, so index 1 is card000002.
			Common.VFS.IDirectory version = directory.openDirectory(1);
			Assert.Equal("card000002", version.Name);
			Assert.True(0 <= version.findFile("Card.xml", 0, "Card.xml".Length));
			Assert.True(version.findFile("Chara.xml", 0, "Chara.xml".Length) < 0);

			Assert.Equal(Files["card/card000002/Card.xml"], readAll(fileSystem.openFile(0, "card/card000002/Card.xml")));
			Assert.Equal(Files["DataConfig.xml"], readAll(fileSystem.openFile("DataConfig.xml")));
			// Both a missing file and a directory give null.
			Assert.Null(fileSystem.openFile("card/card000003/Card.xml"));
			Assert.Null(fileSystem.openFile("card"));
			fileSystem.dispose();
			Assert.Equal(0, fileSystem.Size);
		}

		[Fact]
		public void PackReadsBackTheSameFilesAsTheFolder() {
			writePack(Path.Combine(root_, "A000.pac"), Files);
			var fileSystem = new CHU.VFS.FileSystem();
			Assert.True(fileSystem.mountPack(Path.Combine(root_, "A000.pac")));
			// A path that holds no pack fails to mount.
			Assert.False(fileSystem.mountPack(Path.Combine(root_, "DataConfig.xml")));

			CHU.VFS.IDirectory directory = fileSystem.openDirectory(0, "card");
			Assert.Equal(2, directory.NumDirectories);
			Assert.Equal("card000001", directory.openDirectory(0).Name);
			foreach (var file in Files) {
				CHU.VFS.IFile packed = fileSystem.openFile(0, file.Key);
				Assert.IsType<CHU.VFS.FilePack>(packed);
				Assert.Equal(Path.GetFileName(file.Key), packed.Name);
				Assert.Equal(file.Value, readAll(packed));
			}
			fileSystem.dispose();
		}

		[Fact]
		public void LaterMountHidesTheSamePathUntilUnmounted() {
			var newer = new Dictionary<string, string> { { "card/card000001/Card.xml", "<CardData><id>1</id><name>new</name></CardData>" } };
			writeFolder(Path.Combine(root_, "A001"), newer);
			var fileSystem = new Common.VFS.FileSystem();
			fileSystem.mountOS(Path.Combine(root_, "A000"));
			fileSystem.mountOS(Path.Combine(root_, "A001"));

			// The later mount wins for a path both hold. card000002 exists only in A000, so it
			// still comes from there.
			Assert.Equal(newer["card/card000001/Card.xml"], readAll(fileSystem.openFile("card/card000001/Card.xml")));
			Assert.Equal(Files["card/card000002/Card.xml"], readAll(fileSystem.openFile("card/card000002/Card.xml")));
			// Index 1 is A001, the second mount.
			fileSystem.unmount(1);
			Assert.Equal(Files["card/card000001/Card.xml"], readAll(fileSystem.openFile("card/card000001/Card.xml")));
		}
			// Loads a title's shipped data folder, then the same files packed as A000.pac, through
		// the title's data manager; both give the same cards at the same paths.
		[Theory]
		[InlineData("MU3", 100001)]
		[InlineData("CHU", 1)]
		[InlineData("MAI", 1)]
		public void DataManagerLoadsTheSameCardFromTheFolderAndFromItsPack(string title, int cardId) {
			// Adding "/" makes GetDirectoryName return the streaming assets folder itself, not its
			// parent.
			string shipped = Path.Combine(Path.GetDirectoryName(Application.streamingAssetsPath + "/"), title, "Data");
			string folder = Path.Combine(root_, "folder") + "/";
			string packed = Path.Combine(root_, "packed") + "/";
			var files = new Dictionary<string, byte[]>();
			foreach (string file in Directory.GetFiles(Path.Combine(shipped, "A000"), "*", SearchOption.AllDirectories)) {
				// Paths are kept with '/' whatever the OS separator is, because the pack entries
				// and data paths use '/'.
				files.Add(Path.GetRelativePath(Path.Combine(shipped, "A000"), file).Replace('\\', '/'), File.ReadAllBytes(file));
			}
			writeFolder(Path.Combine(folder, "A000"), files);
			Directory.CreateDirectory(packed);
			writePack(Path.Combine(packed, "A000.pac"), files);
			File.Copy(Path.Combine(shipped, "RomConfig.xml"), Path.Combine(folder, "RomConfig.xml"));
			File.Copy(Path.Combine(shipped, "RomConfig.xml"), Path.Combine(packed, "RomConfig.xml"));

			try {
				Assert.Equal(load(title, folder, cardId), load(title, packed, cardId));
			} finally {
				// Reset in finally so the contexts made by load do not outlive the theory case,
				// even on failure.
				FrameDriver.Reset();
			}
		}

		static void writeFolder(string folder, Dictionary<string, byte[]> files) {
			foreach (var file in files) {
				string path = Path.Combine(folder, file.Key);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, file.Value);
			}
		}

		// Through the managers of a new context, as the game's loader uses them.
		static string load(string title, string path, int cardId) {
			// Each load starts from an empty engine, so the second context cannot reuse the first
			// one's state.
			FrameDriver.Reset();
			CommonContext context = new GameObject("CommonContext").AddComponent<CommonContext>();
			switch (title) {
				case "MU3": {
					var manager = context.MU3DataManager;
					run(manager.initialize(path));
					return manager.getCard(cardId).Name.str;
				}
				case "CHU": {
					var manager = context.CHUDataManager;
					run(manager.initialize(path));
					// The two roots differ, so only the part of the image path below the root is
					// compared.
					return manager.getCard(cardId).image.path.Substring(path.Length);
				}
				default: {
					var manager = context.MAIDataManager;
					run(manager.initialize(path));
					return manager.getCard(cardId).name.str;
				}
			}
		}

		static void run(ILoader loader) {
			Assert.NotNull(loader);
			// The cap of 1000 steps makes a loader that never finishes fail instead of hang.
			// moveNext returns false when loading is done.
			for (int i = 0; i < 1000 && loader.moveNext(); ++i) { }
			Assert.False(loader.IsErrorOccurred);
		}
}
}
