using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using CardMaker.Common;
using Future;
using UnityEngine;
using Xunit;

namespace CardMaker.Tests {

	// The printer stand-in is one device, shared with the title tests that print: these run in the engine collection, one at a time.
	[Collection("Engine")]
	public class PrintTests : IDisposable {

		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own folders.
		/// </summary>
		readonly string dir_ = Path.Combine(Path.GetTempPath(), "prints-" + Guid.NewGuid().ToString("N"));
		readonly string assets_ = Path.Combine(Path.GetTempPath(), "assets-" + Guid.NewGuid().ToString("N"));

		// The printer stand-in reads its setting from the native environment.
		[System.Runtime.InteropServices.DllImport("libc")]
		static extern int setenv(string name, string value, int overwrite);

		public PrintTests() {
			// Overwrite so this test's folder replaces the previous test's before the printer
			// starts.
			setenv("PRINTDLL_OUTPUT_DIR", dir_, 1);
		}

		public void Dispose() {
			if (Directory.Exists(dir_)) Directory.Delete(dir_, true);
			if (Directory.Exists(assets_)) Directory.Delete(assets_, true);
		}

		static void waitFor(Func<bool> done) {
			var watch = Stopwatch.StartNew();
			while (!done() && watch.ElapsedMilliseconds < 5000) System.Threading.Thread.Sleep(5);
		}

		[Fact]
		public void PrintQueryWithACardImageCompletesAndTheImageIsPrinted() {
			var printLib = new PrintLib();
			// A request before start is refused.
			Assert.Equal(PrintLib.Result.NotReady, printLib.addRequest(out Future<PrintLib.IQuery> refused, new PrintLib.QueryStatus()));
			printLib.start();
			waitFor(() => printLib.status != PrintLib.Status.Wait);
			Assert.True(printLib.IsReady);
			Assert.False(string.IsNullOrEmpty(printLib.Serial));

			var image = new Texture2D(3, 2);
			var query = new PrintLib.PrintQuery(false, false);
			query.copyTexture(image);
			Assert.Equal(PrintLib.Result.Success, printLib.addRequest(out Future<PrintLib.IQuery> future, query));
			waitFor(() => future.IsReady);
			Assert.True(future.IsReady);
			Assert.Same(query, future.Value);
			Assert.Equal(PrintLib.PrintError.Normal, query.Result);

			string[] prints = Directory.GetFiles(dir_, "*.png");
			Assert.Single(prints);
			byte[] png = File.ReadAllBytes(prints[0]);
			// The IHDR width and height are big-endian 4-byte values at offsets 16 and 20, so 3
			// and 2 sit in bytes 19 and 23.
			Assert.Equal(3, png[19]);	// IHDR width
			Assert.Equal(2, png[23]);	// IHDR height

			var counts = new PrintLib.GetPrintCountErrorLog();
			printLib.addRequest(out future, counts);
			waitFor(() => future.IsReady);
			// No error-log entries after a clean print.
			Assert.Equal(0, counts.printCountErrorLog_.num_);
			printLib.requestTerminate();
		}

		[Fact]
		public void PrinterFirmwareStepOfPowerOnTestRunsToItsEnd() {
			// The firmware folder as shipped: files named as the step looks for them, none newer than the printer.
			Directory.CreateDirectory(Path.Combine(assets_, "printer_firmware"));
			File.WriteAllBytes(Path.Combine(assets_, "printer_firmware", "C310-MAINAPP.BIN"), new byte[0]);
			File.WriteAllBytes(Path.Combine(assets_, "printer_firmware", "C310-PARAM.BIN"), new byte[0]);
			Application.streamingAssetsPath = assets_;
			try {
				// The coroutine is driven by hand; the last value it yields is the step's result.
				IEnumerator update = PrintFWLib.update();
				object last = null;
				int steps = 0;
				while (update.MoveNext() && ++steps < 1000) last = update.Current;
				Assert.Equal(PrintFWLib.Result_Success, last);
			} finally {
				// Restored so later tests see no firmware folder.
				Application.streamingAssetsPath = null;
			}
		}

		[Fact]
		public void PowerOnTestHandsThePrinterTheAppFirmwareWithTheHighestHexVersion() {
			Directory.CreateDirectory(Path.Combine(assets_, "printer_firmware"));
			File.WriteAllBytes(Path.Combine(assets_, "printer_firmware", "C310_APP_Ver0099.bin"), new byte[0]);
			// Read as hex, 0099 is 153 and 00FF is 255, so 00FF is the highest.
			File.WriteAllBytes(Path.Combine(assets_, "printer_firmware", "C310_APP_Ver00FF.bin"), new byte[0]);
			Application.streamingAssetsPath = assets_;
			try {
				var screen = new GameObject("PowerOnTest").AddComponent<Scene_PowerOnTest>();
				// The out version comes back through args[0], since reflection writes it there.
				object[] args = { 0u };
				var file = (string)typeof(Scene_PowerOnTest).GetMethod("getRFIDAppFirmFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(screen, args);
				Assert.Equal("C310_APP_Ver00FF.bin", Path.GetFileName(file));
				Assert.Equal(0xFFu, (uint)args[0]);
			} finally {
				Application.streamingAssetsPath = null;
				// Drops the PowerOnTest object made here.
				FrameDriver.Reset();
			}
		}
	}
}
