/*
 * Wraps a native printer-firmware plugin behind the handle in lib_ and runs a full firmware update
 * as a coroutine. update() builds an instance and opens the plugin through initialize(), which
 * also selects the first printer listed by serial number. It then polls status until the printer
 * is idle or reports a failed earlier update, and picks the newest main and parameter files under
 * StreamingAssets that are newer than the printer's versions. It flashes each chosen file while
 * yielding Result_Update, then resets the printer and yields Result_Reset. Callers read each
 * yielded int as a progress or error code, and Dispose releases the handle through terminate().
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;

using UnityEngine;
using static CardMaker.Common.PrintLib;

namespace CardMaker.Common {
//===============================================================
/**
 * プリンタDLLアクセスクラス
 */
public class PrintFWLib : IDisposable {

	//===============================================================
	/**
	 * 定数
	 */
	public const int TRUE = 1;
	/// <summary>
	/// TRUE and FALSE match the int results of the native calls, so TRUE has the same value as
	/// Result_Update.
	/// </summary>
	public const int FALSE = 0;

	// プラグインファイル名
	public const string PluginName = "PrintDLL";

	// プリンターファームウェアの種類
	public const byte FIRM_MAIN = 1;	// メイン
	/// <summary>
	/// Passed as the update byte to CFW_updateFirmware and CFW_getFirmwareInfo to choose which
	/// image is meant.
	/// </summary>
	public const byte FIRM_PARAM = 3;	// パラメータ

	// 印刷終了待ち時間
	public const int WaitUpdateTimeInMSec = 120000;
	// リセット完了待ち時間
	public const int WaitResetTimeInMSec = 60000;


	//===============================================================
	/**
	 * プリンタ更新時の戻り値
	 */
	public const int Result_Success = 0;
	/// <summary>
	/// Besides being yielded as progress, helpers compare native results against this value, which
	/// equals TRUE.
	/// </summary>
	public const int Result_Update = 1;
	public const int Result_Reset = 2;

	//---------------------------------------------------------------
	// 失敗時のエラーコード
	public const int Result_FailInitialize = -1;
	/// <summary>
	/// Negative codes are yielded only on failure.
	/// </summary>
	public const int Result_FailUpdate = -2;


	//===============================================================
	/**
	 * メンバ変数
	 */
	private IntPtr lib_;
	//---------------------------------------------------------------
	private bool alreadyDisposed_ = false;

	//---------------------------------------------------------------
	// プラグインフォルダのパス
	private string pluginPath_ = string.Empty;

	//---------------------------------------------------------------
	// プリンターのシリアル番号
	private SerialNumRec[] printerSerials_ = new SerialNumRec[128];


	//===============================================================
	/**
	 * インポート(static)
	 */
	// 使用開始
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern IntPtr CFW_init(string dllpath);

	// 使用終了
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern void CFW_term(IntPtr handle);

	// 初期化
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_open(IntPtr handle, string dllpath, ref ushort rResult);

	// 終了
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern void CFW_close(IntPtr handle);


	// プリンタリストアップ
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern ushort CFW_listupPrinter(IntPtr handle, [Out] byte[] rIdArray);

	// プリンタ選択
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern byte CFW_selectPrinter(IntPtr handle, byte printerId, ref ushort rResult);

	// プリンター情報
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_getPrinterInfo(IntPtr handle, ushort tagNumber, [Out] byte[] rBuffer,
	                                             ref uint rLen);

	// ステータス取得
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_status(IntPtr handle, ref ushort rResult);

	// ステータス取得
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_statusAll(IntPtr handle, [Out] byte[] rIdArray, ref ushort rResultArray);

	// プリンタリセット
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_resetPrinter(IntPtr handle, ref ushort rResult);

	// ファームウェア更新
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_updateFirmware(IntPtr handle, byte update, string filename,
	                                             ref ushort rResult);

	// ファームウェア情報取得
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern int CFW_getFirmwareInfo(IntPtr handle, byte update, string filename,
	                                              [Out] byte[] rBuffer, ref uint rLen, ref ushort rResult);


	// プリンタリストアップ(シリアル番号)
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern ushort CFW_listupPrinterSN(IntPtr handle, [Out] SerialNumRec[] rSerialArray);

	// プリンタ選択(シリアル番号)
	[DllImport(PluginName, CharSet=CharSet.Ansi)]
	private static extern IntPtr CFW_selectPrinterSN(IntPtr handle, ref SerialNumRec printerSN, ref ushort rResult);

	//===============================================================
	/**
	 * 外部に公開する関数(static)
	 * リトライ方式の都合上、コルーチンのみ使用する。
	 */
	//---------------------------------------------------------------
	/**
	* プリンタファームウェアのアップデート処理
	* @return 0: 成功、処理終了
	         1: アップデート実行中
	        2: リセット中
	       -1: 失敗
	*/
	public static IEnumerator update() {
		// 内部で使用
		PrintFWLib fw = new PrintFWLib();

		// A non-zero result may be a native code or a local 2000/1008, but the caller only ever
		// sees Result_FailInitialize.
		int ret = fw.initialize();
		if( ret != 0 ) {
			yield return Result_FailInitialize;

			// 共通して使用するので内部で廃棄する
			(fw as IDisposable).Dispose();
			yield break;
		}

		// One stopwatch is reused for every wait phase and is reset before each phase.
		Stopwatch sw = new Stopwatch();
		sw.Start();

		// ファームウェアアップデートに備えて
		ushort result = 0;
		// These flags record that the printer reported a failed main or parameter update, so that
		// image's version can be forced to 0 and any matching file counts as newer.
		bool lastFailMain = false;
		bool lastFailParam = false;
		bool loop = true;
		for (;;) {
			// The int return is ignored; only the status code written to result drives the switch.
			fw.getStatus( ref result );
			switch( result ) {
				// 処理中
				case 2100:
				case 2101:
				case 2102:
				case 2103:
				case 2104:
				case 2105:
				case 2107:
					break;

				// メイン失敗
				case 4015:
				// Codes treated as a failed main-firmware update; polling stops.
				case 4016:
				case 4022:
				case 2150:
					lastFailMain = true;
					loop = false;
					break;
				
				// パラメータ失敗
				case 4010:
				// Codes treated as a failed parameter update; polling stops.
				case 4012:
				case 4019:
				case 4020:
					lastFailParam = true;
					loop = false;
					break;

				// 0 means the printer is idle and the update can go ahead.
				case 0:
					loop = false;
					break;

				// Any status not listed above ends the coroutine with Result_FailInitialize.
				default:
					yield return Result_FailInitialize;
					(fw as IDisposable).Dispose();
					yield break;
			}
			if( !loop ) break;
			yield return null;

			// 2分を超えたら終了する
			if( WaitUpdateTimeInMSec < sw.ElapsedMilliseconds ) {
				yield return Result_FailInitialize;
				(fw as IDisposable).Dispose();
				yield break;
			}
		}
		sw.Stop();

		// アプリに戻る前に取得すると良いカモ
		int mainFirmwareVersion = 0, paramFirmwareVersion = 0;
		// The fail flags apply only when the printer info was read; if that read fails, both
		// versions stay 0 anyway.
		if( fw.getFirmwareInfo( out mainFirmwareVersion, out paramFirmwareVersion ) == Result_Update ) {
			if( lastFailMain ) {
				mainFirmwareVersion = 0;
			}

			if( lastFailParam ) {
				paramFirmwareVersion = 0;
			}
		}

		// ファームウェア情報保存
		string mainFirmwareFile = fw.getFirmwareFile(true, mainFirmwareVersion);
		// getFirmwareFile returns null when no file is newer, and the IsNullOrEmpty checks then
		// skip that image.
		string paramFirmwareFile = fw.getFirmwareFile(false, paramFirmwareVersion);

		// 更新処理
		bool updatedMain=false, updatedParam=false;
		// Main is flashed before parameters. Each flash waits until the status leaves 2107, and
		// any other code, errors included, ends the wait and marks the image as updated.
		if( !string.IsNullOrEmpty(mainFirmwareFile) && fw.updateFirmware( true, mainFirmwareFile ) == Result_Update ) {
			sw.Reset();
			sw.Start();
			for (;;) {
				// Yielding before the first poll makes the caller see Result_Update at least once
				// per flash.
				yield return Result_Update;
				result = 0;
				fw.getStatus( ref result );
				if( result != 2107 ) {
					updatedMain = true;
					break;
				}
				// Each image has its own 120000 ms limit, because the stopwatch was reset just
				// before.
				if( WaitUpdateTimeInMSec < sw.ElapsedMilliseconds ) {
					yield return Result_FailUpdate;
					(fw as IDisposable).Dispose();
					yield break;
				}
			}
		}
		// Runs whether or not the main flash happened, unless the main wait timed out and ended
		// the coroutine.
		if( !string.IsNullOrEmpty(paramFirmwareFile) && fw.updateFirmware( false, paramFirmwareFile ) == Result_Update ) {
			sw.Reset();
			sw.Start();
			for (;;) {
				yield return Result_Update;
				result = 0;
				fw.getStatus( ref result );
				if( result != 2107 ) {
					updatedParam = true;
					break;;
				}
				if( WaitUpdateTimeInMSec < sw.ElapsedMilliseconds ) {
					yield return Result_FailUpdate;
					(fw as IDisposable).Dispose();
					yield break;
				}
			}
		}

		//***************************************************************
		// リセット処理
		if( (updatedMain || updatedParam) && (fw.resetPrinter(ref result) == Result_Update) ) {
			// The native handle is closed before the reset wait, so the Dispose after the loop
			// finds alreadyDisposed_ set and does nothing.
			fw.Dispose();
			sw.Reset();
			sw.Start();
			for (;;) {	// リセット完了待ち
				// No status is polled here; the loop always yields Result_Reset each frame for the
				// full WaitResetTimeInMSec.
				yield return Result_Reset;
				if( WaitResetTimeInMSec < sw.ElapsedMilliseconds ) {
					break;
				}
			}
		}

		(fw as IDisposable).Dispose();
		// Also reached when nothing was flashed or the reset call did not return Result_Update.
		yield return Result_Success;
	}

	//***************************************************************
	/**
	 * ファームウェアファイルの検出
	 */
	private string getFirmwareFile(bool main, int printerFirmwareVersion) {
		// Any exception, such as a missing firmware folder, makes the method return null.
		try {
			// Each file's header is read into a 38-byte buffer.
			uint bLen = 38;
			byte[] rBuffer = new byte[38];
			ushort rResult = 0;

			int updateVersion = 0, updateIndex = -1;
			byte file = main ? FIRM_MAIN : FIRM_PARAM;

			string path = Application.streamingAssetsPath + "/printer_firmware";
			var files = System.IO.Directory.GetFiles(path);
			string target = main ? @"C310-MAINAPP.BIN" : @"C310-PARAM.BIN";
			for(int size = files.Length, index = 0; index < size; ++index) {
				// Only names ending in the target are checked, so a prefixed name also matches.
				if(!files[index].EndsWith(target)) continue;
				if(CFW_getFirmwareInfo( lib_, file, files[index], rBuffer, ref bLen, ref rResult ) != Result_Update) continue;
				// The version is a big-endian 16-bit value: bytes 0x01 and 0x2C give 300.
				int firmVer = (int)(rBuffer[34] << 8 | rBuffer[35]);
				// Keeps a file only if it is newer than both the printer and the best file so far.
				// With the printer at 300 and files at 300, 310 and 305, the 310 file wins, and on
				// a tie the earlier file stays.
				if(printerFirmwareVersion >= firmVer || updateVersion >= firmVer) continue;
				updateVersion = firmVer;
				updateIndex = index;
			}
			return 0 <= updateIndex ? files[updateIndex] : null;

		}catch(System.Exception) {
		}
		return null;
	}


	//===============================================================
	/**
	 * デストラクタ
	 */
	~PrintFWLib() {
		// The finalizer still calls terminate, so the native handle is released even without
		// Dispose.
		dispose( false );
	}

	//***************************************************************
	/**
	 * 終了処理
	 */
	void dispose(bool disposing) {
		// The flag makes repeated Dispose calls harmless.
		if( alreadyDisposed_ ) {
			return;
		}

		// 終了処理
		terminate();

		// ファイナライザでは行わないこと
		if( disposing ) {
			GC.SuppressFinalize( this );
		}

		alreadyDisposed_ = true;
	}

	public void Dispose() {
		dispose( true );
	}

	//***************************************************************
	/**
	 * プラグインフォルダのパスを保存する
	 */
	private void setPlugintPath() {
		// The path is computed once per instance and reused on later calls.
		if( !string.IsNullOrEmpty(pluginPath_) ) {
			return;
		}

		// .Net系のライブラリが絡まない限りプラグインのフォルダはUnity固定
		pluginPath_ = (Application.dataPath+"/Plugins").Replace('/', '\\');
	}

	//***************************************************************
	/**
	 * プラグインフォルダのパスを取得する
	 */
	private string getPluginPath() {
		return pluginPath_;
	}

	//***************************************************************
	/**
	 * ライブラリとの通信仕込み処理
	 * @return 0: 成功
	 *        それ以外: エラーコード
	 */
	private int initialize() {
		//***************************************************************
		// 使用開始
		setPlugintPath();
		string pluginPath = getPluginPath();
		// The plugin folder is passed with backslash separators.
		lib_ = CFW_init( pluginPath );
		if (IntPtr.Zero == lib_) {
			// The same 2000 comes back from select when no handle is open.
			return 2000;
		}

		//***************************************************************
		// 初期化
		ushort rResult = 0;
		if (CFW_open(lib_, pluginPath, ref rResult) == FALSE) {
			// On open failure the handle is ended and zeroed, so a later terminate returns at
			// once; the plugin's rResult becomes the error code.
			CFW_term( lib_ );
			lib_ = IntPtr.Zero;

			return rResult;
		}

		//***************************************************************
		// プリンタのシリアル番号リストアップ
		if (listupPrinterSN() <= 0) {
			// 1008 covers both no printers and a failed selection, and the handle stays open until
			// Dispose.
			return 1008;
		}

		//***************************************************************
		// プリンタ選択
		if (select(0) != 0) {	// 先頭のプリンターを選択
			return 1008;
		}

		return 0;	// 通信準備OK
	}

	//***************************************************************
	/**
	 * 通信終了処理
	 */
	private void terminate() {
		if (IntPtr.Zero == lib_) {
			return;
		}

		CFW_close( lib_ );
		CFW_term( lib_ );

		lib_ = IntPtr.Zero;
	}

	//***************************************************************
	/**
	 * ファームウェア情報の取得
	 */
	private int getFirmwareInfo(out int main, out int parameter) {
		main = 0;
		parameter = 0;

		// Tag 3 info is read into 153 bytes. The main block starts at offset 39 and the parameter
		// block 38 bytes later, and each keeps its version at +34 and +35, like a firmware file
		// header.
		uint bLen = 153;
		byte[] rBuffer = new byte[bLen];
		if( CFW_getPrinterInfo( lib_, 3, rBuffer, ref bLen ) == FALSE ) {
			return FALSE;
		}

		int bIdx = 39;
		// メイン
		main = rBuffer[bIdx+34] << 8 | rBuffer[bIdx+35];

		// パラメータ
		bIdx += 38;
		parameter = rBuffer[bIdx+34] << 8 | rBuffer[bIdx+35];

		return Result_Update;
	}

	/// <summary>
	/// Reads the main and parameter versions from two files instead of the printer; it stops at the
	/// first native call that returns FALSE.
	/// </summary>
	private int getFirmwareInfo(out int main, out int parameter, string mainFile, string parameterFile) {
		main = 0;
		parameter = 0;

		uint bLen = 38;
		byte[] rBuffer = new byte[bLen];
		ushort rResult = 0;

		// メイン
		if( CFW_getFirmwareInfo( lib_, FIRM_MAIN, mainFile, rBuffer, ref bLen, ref rResult ) == FALSE ) {
			return FALSE;
		}
		// The same big-endian read as in getFirmwareFile.
		main = rBuffer[34] << 8 | rBuffer[35];

		// パラメータ
		if( CFW_getFirmwareInfo( lib_, FIRM_PARAM, parameterFile, rBuffer, ref bLen, ref rResult ) == FALSE ) {
			return FALSE;
		}
		parameter = rBuffer[34] << 8 | rBuffer[35];

		return Result_Update;
	}

	//***************************************************************
	/**
	 * ステータス取得
	 */
	private int getStatus(ref ushort result) {
		// Passes the native int through; update() only reads the code written to result.
		return CFW_status( lib_, ref result );
	}

	private int listupPrinterSN() {
		if (IntPtr.Zero == lib_) {
			return FALSE;
		}
		// Fills the 128-entry serial array and returns how many printers were found; initialize
		// treats 0 as no printer.
		return CFW_listupPrinterSN(lib_, printerSerials_);
	}

	//***************************************************************
	/**
	 * プリンタ選択
	 */
	private ushort select(int index) {
		if (IntPtr.Zero == lib_) {
			return 2000;
		}
		// Keeps the index within the 128-entry serial array.
		if (128 <= index) {
			return 1008;
		}

		ushort rResult = 0;
		// The native return is ignored; success is an rResult of 0, which is what initialize
		// checks for.
		CFW_selectPrinterSN(lib_, ref printerSerials_[index], ref rResult);

		return rResult;
	}

	//***************************************************************
	/**
	 * プリンタファームウェア更新
	 * @return 1: 成功
	 *        0: 失敗
	 */
	private int updateFirmware( bool main, string filename ) {
		byte file = main ? FIRM_MAIN : FIRM_PARAM;

		ushort rResult = 0;
		// The plugin's rResult is discarded, and update() compares only the returned int with
		// Result_Update.
		return CFW_updateFirmware( lib_, file, filename, ref rResult );
	}

	//***************************************************************
	/**
	 * プリンタリセット(ファームウェアアップデート後のリセット)
	 */
	private int resetPrinter(ref ushort result) {
		// update() starts the reset wait only when this returns Result_Update.
		return CFW_resetPrinter( lib_, ref result );
	}
}

}	// namespace CardMaker.Common
