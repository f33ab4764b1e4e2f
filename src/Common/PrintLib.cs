using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using UnityEngine;
using Future;

namespace CardMaker.Common {
//===============================================================
/**
 * Card printer access: start() opens and selects the printer on a worker thread, which then runs
 * the queries given to addRequest one by one and completes each one's future.
 */
public class PrintLib {

	public const int TRUE = 1;
	public const int FALSE = 0;

	public const string PluginName = "PrintDLL";

	// Printer result codes
	public const ushort Result_InitFailed = 2000;
	public const ushort Result_NoPrinter = 1008;

	// Width in pixels of a card image the printer takes
	public const int PrintWidth = 768;

	// Entries kept in the error log the test mode shows
	public const int MaxErrorLog = 15;
	// Codes returned at once by QueryGetErrorStatus
	public const int MaxErrorStatus = 8;

	//===============================================================
	/**
	 * Types
	 */
	public enum Status {
		Init,					// not started
		Wait,					// opening the printer
		Ready,					// running queries
		ErrorInitialize,
		ErrorOpen,
		ErrorSelect,
		ErrorRFIDCommError,
	}

	// Result of addRequest
	public enum Result {
		Success,
		NotReady,
	}

	// Printer API version a query ran with
	public enum APIVersion {
		Ver_1_0 = 10,
		Ver_1_1,
		Ver_1_2,
		Ver_1_3,
		Ver_1_4,
		Ver_1_5,
		Ver_1_6,
	}

	// Values of PrintQuery.Result besides the printer's own codes
	public static class PrintError {
		public const int Normal = 0;
		// The card never reached the printer, so the purchase that paid for it is not to be saved.
		public const int UpsertBuyCard_NotSavePrintProc = 9000;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct SerialNumRec {
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string serial_;
	}

	public struct PRINTCNT2 {
		public ushort status_;
		public int ribbonRemain_;
		public uint printCounter0_;
		public uint printCounter1_;
		public uint cutterCount_;
		public uint headCount_;
		public uint holoHeadCount_;
	}

	public struct ErrorLog {
		public ushort errorCode0_;
		public ushort errorCode1_;
		public int year_;
		public int month_;
		public int day_;
		public int hour_;
		public int miniute_;
		public int second_;
		public uint totalPrinted_;
	}

	public class PrintCountErrorLog {
		public PRINTCNT2 printCnt_;
		public int num_;
		public ErrorLog[] errorLog_;

		public static PrintCountErrorLog create() {
			return new PrintCountErrorLog { errorLog_ = new ErrorLog[MaxErrorLog] };
		}
	}

	// Work run on the printer's thread
	public interface IQuery {
		void execute(PrintLib printLib);
	}

	//---------------------------------------------------------------
	// Prints one card; the images are copied when given, so the textures may go at once.
	public class PrintQuery : IQuery {
		public bool isHolo_;
		public DateTime startTime_;
		public DateTime endTime_;
		private bool pseudo_;
		private int width_, height_;
		private byte[] image_, holo_;

		public int Result { get; private set; }
		public APIVersion API { get; private set; }
		public bool IsIncorrectMaterial { get; private set; }

		// pseudo: completes without the printer
		public PrintQuery(bool holo, bool pseudo) {
			isHolo_ = holo;
			pseudo_ = pseudo;
		}

		public void copyTexture(Texture2D texture) {
			width_ = texture.width;
			height_ = texture.height;
			image_ = toBytes(texture.GetPixels32());
		}

		// Pixels as the card renderers hand them over: rows of the printer's width (768)
		public void copyTexture(Color32[] pixels) {
			width_ = PrintWidth;
			height_ = pixels.Length / PrintWidth;
			image_ = toBytes(pixels);
		}

		public void copyTextureHolo(Texture2D texture) {
			isHolo_ = true;
			holo_ = toBytes(texture.GetPixels32());
		}

		// Ready to be sent again after a printer error
		public void reset() {
			Result = PrintError.Normal;
			IsIncorrectMaterial = false;
		}

		public void disposeResources() {
			image_ = null;
			holo_ = null;
		}

		public void dispose() {
			disposeResources();
		}

		public void execute(PrintLib printLib) {
			startTime_ = DateTime.Now;
			API = printLib.api_;
			if (pseudo_) {
				Result = PrintError.Normal;
			} else if (image_ == null) {
				Result = PrintError.UpsertBuyCard_NotSavePrintProc;
			} else {
				ushort result = 0;
				byte[] image = WaterMark ? applyWaterMark(image_, width_) : image_;
				CFW_print(printLib.handle_, null, width_, height_, image, isHolo_ ? holo_ : null, ref result);
				Result = result;
				printLib.logError(result);
			}
			endTime_ = DateTime.Now;
		}

		private static byte[] toBytes(Color32[] pixels) {
			byte[] bytes = new byte[pixels.Length * 4];
			for (int i = 0; i < pixels.Length; ++i) {
				bytes[i * 4 + 0] = pixels[i].r;
				bytes[i * 4 + 1] = pixels[i].g;
				bytes[i * 4 + 2] = pixels[i].b;
				bytes[i * 4 + 3] = pixels[i].a;
			}
			return bytes;
		}

		// Lightens diagonal stripes 8 pixels wide every 64 pixels.
		private static byte[] applyWaterMark(byte[] image, int width) {
			byte[] marked = (byte[])image.Clone();
			for (int i = 0; i < marked.Length / 4; ++i) {
				if (((i % width) + (i / width)) % 64 < 8) {
					for (int c = 0; c < 3; ++c) {
						marked[i * 4 + c] = (byte)((marked[i * 4 + c] + 255) / 2);
					}
				}
			}
			return marked;
		}
	}

	//---------------------------------------------------------------
	public class QueryStatus : IQuery {
		public ushort result_;

		public void execute(PrintLib printLib) {
			CFW_status(printLib.handle_, ref result_);
		}
	}

	//---------------------------------------------------------------
	// The printer's current error codes, ended by 0.
	public class QueryGetErrorStatus : IQuery {
		public bool CheckCard;
		public ushort[] errorStatus_ = new ushort[MaxErrorStatus];

		public void execute(PrintLib printLib) {
			ushort status = 0;
			CFW_status(printLib.handle_, ref status);
			Array.Clear(errorStatus_, 0, errorStatus_.Length);
			errorStatus_[0] = status;
		}
	}

	//---------------------------------------------------------------
	public class GetPrintCountErrorLog : IQuery {
		public PrintCountErrorLog printCountErrorLog_ = PrintCountErrorLog.create();

		public void execute(PrintLib printLib) {
			uint printCount = 0, holoCount = 0;
			CFW_status(printLib.handle_, ref printCountErrorLog_.printCnt_.status_);
			CFW_getPrintCount(printLib.handle_, ref printCount, ref holoCount);
			printCountErrorLog_.printCnt_.printCounter0_ = printCount;
			printCountErrorLog_.printCnt_.cutterCount_ = printCount;
			printCountErrorLog_.printCnt_.headCount_ = printCount;
			printCountErrorLog_.printCnt_.holoHeadCount_ = holoCount;
			lock (printLib.errorLog_) {
				printCountErrorLog_.num_ = printLib.errorLog_.Count;
				printLib.errorLog_.CopyTo(printCountErrorLog_.errorLog_);
			}
		}
	}

	//===============================================================
	/**
	 * Members
	 */
	public static bool WaterMark = false;

	private volatile Status status_ = Status.Init;
	private IntPtr handle_ = IntPtr.Zero;
	private APIVersion api_ = APIVersion.Ver_1_6;
	private Thread worker_ = null;
	private bool terminate_ = false;
	private List<KeyValuePair<IQuery, Future<IQuery>>> queue_ = new List<KeyValuePair<IQuery, Future<IQuery>>>();
	private List<ErrorLog> errorLog_ = new List<ErrorLog>(MaxErrorLog);
	private uint printed_ = 0;

	public Status status { get { return status_; } }
	public bool IsReady { get { return Status.Ready == status_; } }
	public int ResultInit { get; private set; }
	public string Serial { get; private set; }
	public string BootFirmware { get; private set; }
	public string MainFirmware { get; private set; }
	public string PrintParameterTable { get; private set; }
	public uint RFIDAppFirmware { get; private set; }
	public string RFIDFirmwareFile { get; set; }
	public uint RFIDFirmewareFileVersion { get; set; }

	//===============================================================
	/**
	 * Imports
	 */
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern IntPtr CFW_init(string dllpath);

	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern void CFW_term(IntPtr handle);

	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_open(IntPtr handle, string dllpath, ref ushort rResult);

	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern void CFW_close(IntPtr handle);

	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern ushort CFW_listupPrinterSN(IntPtr handle, [Out] SerialNumRec[] rSerialArray);

	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern IntPtr CFW_selectPrinterSN(IntPtr handle, ref SerialNumRec printerSN, ref ushort rResult);

	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_getPrinterInfo(IntPtr handle, ushort tagNumber, [Out] byte[] rBuffer, ref uint rLen);

	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_status(IntPtr handle, ref ushort rResult);

	// Prints a card of width x height RGBA pixels (bottom row first); holoRgba is null for a normal card.
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_print(IntPtr handle, string name, int width, int height, byte[] rgba, byte[] holoRgba, ref ushort rResult);

	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_getPrintCount(IntPtr handle, ref uint printCount, ref uint holoCount);

	//===============================================================
	/**
	 * Control
	 */
	public void start() {
		if (worker_ != null && worker_.IsAlive) {
			return;
		}
		terminate_ = false;
		status_ = Status.Wait;
		string pluginPath = (Application.dataPath + "/Plugins").Replace('/', '\\');
		worker_ = new Thread(() => run(pluginPath));
		worker_.IsBackground = true;
		worker_.Start();
	}

	public void restart() {
		requestTerminate();
		if (worker_ != null) {
			worker_.Join();
		}
		start();
	}

	// The worker ends after the query it is running and closes the printer.
	public void requestTerminate() {
		lock (queue_) {
			terminate_ = true;
			Monitor.PulseAll(queue_);
		}
	}

	// Drops the queries not yet started.
	public void clear() {
		lock (queue_) {
			queue_.Clear();
		}
	}

	public Result addRequest(out Future<IQuery> future, IQuery query) {
		future = null;
		if (!IsReady) {
			return Result.NotReady;
		}
		future = new Future<IQuery>();
		lock (queue_) {
			queue_.Add(new KeyValuePair<IQuery, Future<IQuery>>(query, future));
			Monitor.Pulse(queue_);
		}
		return Result.Success;
	}

	/**
	 * Printer result code to the game's error: 0 and the busy codes are no error (main 0).
	 */
	public static void convertToGameError(out int main, out int sub, out string message, out string help, int result) {
		main = 0;
		sub = 0;
		message = string.Empty;
		help = string.Empty;
		if (result <= 0 || (2100 <= result && result <= 2107) || result == 2150) {
			return;
		}
		main = result;
		help = "係員をお呼びください。";
		switch (result / 1000) {
			case 1:		message = "プリンターとの接続に失敗しました。"; break;
			case 4:		message = "プリンターのファームウェア更新に失敗しました。"; break;
			default:	message = "プリンターエラーが発生しました。"; break;
		}
	}

	//===============================================================
	/**
	 * Worker
	 */
	private void run(string pluginPath) {
		Status status;
		try {
			status = open(pluginPath);
		} catch (Exception) {
			// the printer library could not be loaded
			ResultInit = Result_InitFailed;
			status = Status.ErrorInitialize;
		}
		status_ = status;
		while (Status.Ready == status) {
			KeyValuePair<IQuery, Future<IQuery>> request;
			lock (queue_) {
				while (queue_.Count == 0 && !terminate_) {
					Monitor.Wait(queue_);
				}
				if (terminate_) {
					break;
				}
				request = queue_[0];
				queue_.RemoveAt(0);
			}
			request.Key.execute(this);
			request.Value.set(request.Key);
		}
		if (IntPtr.Zero != handle_) {
			CFW_close(handle_);
			CFW_term(handle_);
			handle_ = IntPtr.Zero;
		}
		if (Status.Ready == status_) {
			status_ = Status.Init;
		}
	}

	private Status open(string pluginPath) {
		ushort result = 0;
		handle_ = CFW_init(pluginPath);
		if (IntPtr.Zero == handle_) {
			ResultInit = Result_InitFailed;
			return Status.ErrorInitialize;
		}
		if (CFW_open(handle_, pluginPath, ref result) == FALSE) {
			ResultInit = result;
			CFW_term(handle_);
			handle_ = IntPtr.Zero;
			return Status.ErrorOpen;
		}
		SerialNumRec[] serials = new SerialNumRec[128];
		if (CFW_listupPrinterSN(handle_, serials) <= 0) {
			ResultInit = Result_NoPrinter;
			return Status.ErrorSelect;
		}
		CFW_selectPrinterSN(handle_, ref serials[0], ref result);
		if (result != 0) {
			ResultInit = result;
			return Status.ErrorSelect;
		}
		ResultInit = 0;
		Serial = serials[0].serial_;

		// Tag 3: a byte, then the boot, main and parameter firmware records; a version is the big-endian 16 bits at bytes 34 and 35 of its record.
		uint length = 153;
		byte[] info = new byte[length];
		if (CFW_getPrinterInfo(handle_, 3, info, ref length) == TRUE) {
			BootFirmware = firmwareVersion(info, 1);
			MainFirmware = firmwareVersion(info, 39);
			PrintParameterTable = firmwareVersion(info, 77);
		}

		// The RFID unit is loaded with the newest application firmware shipped.
		if (!string.IsNullOrEmpty(RFIDFirmwareFile)) {
			if (!File.Exists(RFIDFirmwareFile)) {
				return Status.ErrorRFIDCommError;
			}
			RFIDAppFirmware = RFIDFirmewareFileVersion;
		}
		return Status.Ready;
	}

	private static string firmwareVersion(byte[] info, int record) {
		int version = info[record + 34] << 8 | info[record + 35];
		return (0 == version) ? null : version.ToString("X4");
	}

	private void logError(ushort result) {
		++printed_;
		if (0 == result) {
			return;
		}
		DateTime now = DateTime.Now;
		lock (errorLog_) {
			if (MaxErrorLog <= errorLog_.Count) {
				errorLog_.RemoveAt(0);
			}
			errorLog_.Add(new ErrorLog {
				errorCode0_ = (ushort)(result / 100), errorCode1_ = (ushort)(result % 100),
				year_ = now.Year % 100, month_ = now.Month, day_ = now.Day,
				hour_ = now.Hour, miniute_ = now.Minute, second_ = now.Second,
				totalPrinted_ = printed_,
			});
		}
	}
}

}	// namespace CardMaker.Common
