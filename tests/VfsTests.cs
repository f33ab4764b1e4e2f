using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace CardMaker.Tests {

	// The data managers' use of the file system: a version folder (A000) or its pack (A000.pac)
	// holding DataConfig.xml and <kind>/<folder>/<file>.xml.
	public class VfsTests : IDisposable {

		static readonly Dictionary<string, string> Files = new Dictionary<string, string> {
			{ "DataConfig.xml", "<DataConfig><version><major>1</major></version></DataConfig>" },
			{ "card/card000001/Card.xml", "<CardData><id>1</id></CardData>" },
			{ "card/card000002/Card.xml", "<CardData><id>2</id><name>two</name></CardData>" },
		};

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
			var header = new MemoryStream();
			var headerWriter = new BinaryWriter(header);
			headerWriter.Write(files.Count);
			foreach (var file in files) {
				headerWriter.Write(file.Key);
				headerWriter.Write(0);
				headerWriter.Write(0);
			}
			int offset = (int)header.Length;
			using (var writer = new BinaryWriter(File.Create(path))) {
				writer.Write(files.Count);
				foreach (var file in files) {
					int size = Encoding.UTF8.GetByteCount(file.Value);
					writer.Write(file.Key);
					writer.Write(offset);
					writer.Write(size);
					offset += size;
				}
				foreach (var file in files) {
					writer.Write(Encoding.UTF8.GetBytes(file.Value));
				}
			}
		}

		static string readAll(Common.VFS.IFile file) {
			byte[] buffer = new byte[file.Size];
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
			Assert.False(fileSystem.mountOS(Path.Combine(root_, "A999")));
			Assert.Equal(1, fileSystem.Size);
			Assert.Equal(Path.Combine(root_, "A000") + "/", fileSystem.getDirectoryPath(0));

			Common.VFS.IDirectory directory = fileSystem.openDirectory(0, "card");
			Assert.Equal(2, directory.NumDirectories);
			Common.VFS.IDirectory version = directory.openDirectory(1);
			Assert.Equal("card000002", version.Name);
			Assert.True(0 <= version.findFile("Card.xml", 0, "Card.xml".Length));
			Assert.True(version.findFile("Chara.xml", 0, "Chara.xml".Length) < 0);

			Assert.Equal(Files["card/card000002/Card.xml"], readAll(fileSystem.openFile(0, "card/card000002/Card.xml")));
			Assert.Equal(Files["DataConfig.xml"], readAll(fileSystem.openFile("DataConfig.xml")));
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

			Assert.Equal(newer["card/card000001/Card.xml"], readAll(fileSystem.openFile("card/card000001/Card.xml")));
			Assert.Equal(Files["card/card000002/Card.xml"], readAll(fileSystem.openFile("card/card000002/Card.xml")));
			fileSystem.unmount(1);
			Assert.Equal(Files["card/card000001/Card.xml"], readAll(fileSystem.openFile("card/card000001/Card.xml")));
		}
	}
}
