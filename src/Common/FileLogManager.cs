/*
 * Copies Unity log messages into individual timestamped files and, through a native
 * unhandled-exception filter, writes process minidumps. Initialize stores the settings once,
 * optionally trims old files, then subscribes WriteFileLog to Unity's threaded log event and
 * installs WriteMiniDump with the OS. All file work shares one static lock, because log callbacks
 * can arrive on any thread while pruning or dumping runs. Each step swallows exceptions, so
 * failures never reach the caller.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace CardMaker.Common
{
	public class FileLogManager
	{
		#region InitParam

		/// <summary>
		/// Settings read by Initialize; an empty path or pattern disables listing and pruning for
		/// that file kind.
		/// </summary>
		public class InitParam
		{
			public bool UseFileLog;
			public bool UseMiniDump;
			public bool UseReduceFile;
			/// <summary>
			/// Bit mask indexed by LogType value; it starts at zero, so no message type is written
			/// until AddLogType enables one.
			/// </summary>
			private uint _logTypeFilter;
			public string LogPath = string.Empty;
			public string LogPrefix = "Log_";
			public string LogExtension = ".log";
			public uint LogNewWriteMax = 10u;
			public uint LogRemainFileNum = 10u;
			public string MiniDumpPath = string.Empty;
			public string MiniDumpPrefix = "MiniDump_";
			public string MiniDumpExtension = ".dmp";
			public uint MiniRemainFileNum = 10u;

			public InitParam() {
			}

			public void AddLogType(LogType type) {
				// Sets bit (int)type; for example LogType.Exception, value 4, sets bit 16.
				_logTypeFilter |= 1u << (int)type;
			}

			public void DelLogType(LogType type) {
				_logTypeFilter &= ~(1u << (int)type);
			}

			public bool IsEnableLogType(LogType type) {
				return 0 != (_logTypeFilter & (1u << (int)type));
			}

			public string GetLogFilePattern() {
				if (false == string.IsNullOrEmpty(LogPrefix) && false == string.IsNullOrEmpty(LogExtension)) {
					// Yields a wildcard such as Log_*.log, matching names that
					// MakeDateTimeFilePath builds from the same prefix and extension.
					return LogPrefix + "*" + LogExtension;
				}
				return string.Empty;
			}

			public string GetMiniDumpPattern() {
				if (false == string.IsNullOrEmpty(MiniDumpPrefix) && false == string.IsNullOrEmpty(MiniDumpExtension)) {
					return MiniDumpPrefix + "*" + MiniDumpExtension;
				}
				return string.Empty;
			}

			public InitParam Clone() {
				// A shallow copy is enough because every field is a value type or an immutable
				// string, so later edits to the caller's object do not reach the stored settings.
				InitParam param = (InitParam)MemberwiseClone();
				return param;
			}
		}

		#endregion

		#region Data

		private static InitParam _sInitParam = new InitParam();
		private static bool _sInitialized = false;
		private static object _sCS = new object();
		/// <summary>
		/// Counts log files written this session; WriteFileLog stops once it reaches
		/// LogNewWriteMax.
		/// </summary>
		private static uint _sWriteFileCount = 0u;
		private static Encoding _sLogEnc = new UTF8Encoding(false);

		#endregion

		#region Initialize

		public FileLogManager() {
		}

		/// <summary>MiniDumpを保存するメッセージキューに登録する設定</summary>
		public void Initialize(InitParam initParam) {
			// The flag is set before the work below, so a second call returns even if the first
			// one threw partway.
			if (_sInitialized) {
				return;
			}
			_sInitialized = true;

			try {
				_sInitParam = initParam.Clone();

				// Pruning runs before the log hook is attached, so files from this session are not
				// counted against the remain limit.
				if (_sInitParam.UseReduceFile) {
					ReduceFile(_sInitParam.LogPath, _sInitParam.GetLogFilePattern(), _sInitParam.LogRemainFileNum);
					ReduceFile(_sInitParam.MiniDumpPath, _sInitParam.GetMiniDumpPattern(), _sInitParam.MiniRemainFileNum);
				}

				if (_sInitParam.UseFileLog) {
					UnityEngine.Application.logMessageReceivedThreaded += WriteFileLog;
				}

				if (_sInitParam.UseMiniDump) {
					// Holding the delegate in a static field keeps it reachable, so the garbage
					// collector cannot free it while the OS still holds its function pointer.
					_sExceptionFilter = WriteMiniDump;
					SetUnhandledExceptionFilter(_sExceptionFilter);
				}
			}
			catch {
			}
		}
		#endregion

		#region Public

		/// <summary>保存しているログデータのファイル名のリストを返す</summary>
		/// <returns>ファイル名のリスト</returns>
		public string[] GetFileLogList() {
			return GetFileList(_sInitParam.LogPath, _sInitParam.GetLogFilePattern());
		}

		/// <summary>保存しているダンプデータのファイル名のリストを返す</summary>
		/// <returns>ファイル名のリスト</returns>
		public string[] GetMiniDumpList() {
			return GetFileList(_sInitParam.MiniDumpPath, _sInitParam.GetMiniDumpPattern());
		}

		#endregion

		#region Private

		/// <summary>年月日公時分秒で日時付きのパスを返す</summary>
		/// <param name="dateType">日時のタイプ</param>
		/// <param name="path">パス</param>
		/// <param name="prefix">Prefix</param>
		/// <param name="extension">拡張子</param>
		/// <returns>パスの文字列</returns>
		private static string MakeDateTimeFilePath(DateTimeFormat dateType, string path, string prefix, string extension) {
			string filePath = null;
			try {
				// Indices 0-7 build path/prefixYYYYMMDD_hhmmss; index 8, the milliseconds, is only
				// inserted for YMD_hms_m, and string.Format ignores it otherwise; index 9 is the
				// extension.
				string formatString = "{0}/{1}{2:D4}{3:D2}{4:D2}_{5:D2}{6:D2}{7:D2}";
				if (DateTimeFormat.YMD_hms_m == dateType) {
					formatString += "_{8:D3}";
				}
				formatString += "{9}";

				// Zero padding gives fixed-width fields, so names sharing a prefix sort lexically
				// in time order, which ReduceFile relies on.
				DateTime time = DateTime.Now;
				filePath = string.Format(formatString
					, path
					, prefix
					, time.Year
					, time.Month
					, time.Day
					, time.Hour
					, time.Minute
					, time.Second
					, time.Millisecond
					, extension);
			}
			catch {
				filePath = null;
			}
			return filePath;
		}

		/// <summary>任意のフォルダへあるパターンにマッチするファイル名のリストを返す</summary>
		/// <param name="path">フォルダへのパス</param>
		/// <param name="pattern">検索パターン</param>
		/// <returns>ファイル名のリスト</returns>
		private string[] GetFileList(string path, string pattern) {
			string[] fileList = null;
			
			try {
				if (false == string.IsNullOrEmpty(path)
					&& false == string.IsNullOrEmpty(pattern)
					&& Directory.Exists(path)) {

					fileList = Directory.GetFiles(path, pattern, SearchOption.TopDirectoryOnly);
					if (null != fileList) {
						for (long index = 0; index < fileList.LongLength; ++index) {
							// Backslashes become forward slashes so listed paths use the same
							// separator as MakeDateTimeFilePath.
							fileList[index] = fileList[index].Replace(@"\", "/");
						}
					}
				}
			}
			catch {
			}
			if (null == fileList) {
				// A missing folder, an empty argument or a failed search all yield an empty array,
				// never null.
				fileList = new string[0];
			}

			return fileList;
		}

		/// <summary>任意のフォルダへあるパターンにマッチするファイル名の数がremainNumより大きい場合古い順に削除</summary>
		/// <param name="path">フォルダへのパス</param>
		/// <param name="pattern">検索パターン</param>
		/// <param name="remainNum">ファイルの残り数の上限</param>
		private void ReduceFile(string path, string pattern, uint remainNum) {
			try {
				lock (_sCS) {
					if (false == string.IsNullOrEmpty(path)
						&& false == string.IsNullOrEmpty(pattern)
						&& Directory.Exists(path)) {

						string[] targetFileList = GetFileList(path, pattern);

						if (null != targetFileList) {
							foreach (string fileName in targetFileList) {
								// GetFileSize returns 0 when the size cannot be read, so
								// unreadable entries are deleted here along with empty files.
								if (0 >= GetFileSize(fileName))
								{
									DeleteFile(fileName);
								}
							}
						}

						// The list is fetched again so the count leaves out the files just
						// removed.
						targetFileList = GetFileList(path, pattern);
						if (null != targetFileList && targetFileList.Length > remainNum) {
							// Example: 13 matching files with remainNum 10 gives remainDelta 3;
							// after sorting, the three lexically smallest names, the oldest
							// timestamps, are deleted.
							long remainDelta = targetFileList.Length - remainNum;
							Array.Sort(targetFileList);
							for (long index = 0; index < remainDelta; ++index) {
								DeleteFile(targetFileList[index]);
							}
						}
					}
				}
			}
			catch {
			}
		}
		#endregion
		#region GetAndDeleteFunctions

		/// <summary>パスから任意のファイルのサイズを取得する</summary>
		/// <param name="path">ファイルのパス</param>
		/// <returns>ファイルのサイズ</returns>
		private long GetFileSize(string path) {
			long fileSize = 0;
			try
			{
				FileInfo fi = new FileInfo(path);
				fileSize = fi.Length;
			}
			catch
			{
			}
			return fileSize;
		}

		/// <summary>任意のファイルを削除する</summary>
		private void DeleteFile(string path) {
			try {
				File.Delete(path);
			}
			catch {
			}
		}

		#endregion

		#region Write

		/// <summary>ファイルへのログの書き出し用のメッセージキューに登録される関数</summary>
		private static void WriteFileLog(string condition, string stackTrace, LogType logType) {
			try {
				// Empty inputs are replaced with placeholders so every record has a message line
				// and a trace line.
				string safeCondition = condition;
				string safeStackTrace = stackTrace;
				if (string.IsNullOrEmpty(safeCondition)) {
					safeCondition = "no message";
				}
				if (string.IsNullOrEmpty(safeStackTrace)) {
					safeStackTrace = "no trace";
				}

				lock (_sCS) {
					// ファイル書き込み回数の制限を確認
					if (false == (_sWriteFileCount < _sInitParam.LogNewWriteMax)) {
						return;
					}

					if (_sInitParam.IsEnableLogType(logType)) {
						// Each accepted message gets its own millisecond-stamped file, opened
						// without append.
						string path = MakeDateTimeFilePath(DateTimeFormat.YMD_hms_m, _sInitParam.LogPath, _sInitParam.LogPrefix, _sInitParam.LogExtension);
						StringBuilder writeString = new StringBuilder(256);
						writeString.AppendLine();
						writeString.AppendLine(logType.ToString());
						writeString.AppendLine(safeCondition);
						writeString.AppendLine(safeStackTrace);
						string log = writeString.ToString();

						// ファイルへの書き込み
						if (false == string.IsNullOrEmpty(path)) {
							// The counter advances before the write, so a write that throws still
							// uses up one slot.
							++_sWriteFileCount;
							using (StreamWriter writer = new StreamWriter(path, false, _sLogEnc)) {
								writer.Write(log);
								writer.Close();
							}
						}
						// エラーメッセージの送信
						if (AMDaemon.Abaas.Log.IsAvailable) {
							AMDaemon.Abaas.Log.PutErrorMessage(log);
						}
					}

				}
			}
			catch {
			}
		}
		

		/// <summary>ファイルへのダンプの書き出し用のメッセージキューに登録される関数</summary>
		private static int WriteMiniDump(IntPtr exceptionInfo) {
			// 実際の処理
			try {
				lock (_sCS) {
					string path = MakeDateTimeFilePath(DateTimeFormat.YMD_hms, _sInitParam.MiniDumpPath, _sInitParam.MiniDumpPrefix, _sInitParam.MiniDumpExtension);
					if (false == string.IsNullOrEmpty(path)) {
						using (FileStream dumpFile = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read)) {
							// ダンプ書き出し用の引数
							Process currentProcess = Process.GetCurrentProcess();
							IntPtr handle = currentProcess.Handle;
							uint processID = (uint)currentProcess.Id;
							MiniDumpExceptionInformation expParam;

							expParam.ThreadId = GetCurrentThreadId();
							expParam.ClientPointers = default(bool);
							expParam.ExceptionPointers = exceptionInfo;

							// With no exception record, the overload taking IntPtr.Zero is used;
							// otherwise the structure is passed by reference so dbghelp receives
							// the exception pointers and the current thread id.
							if (IntPtr.Zero == expParam.ExceptionPointers) {
								MiniDumpWriteDump(handle, processID, dumpFile.SafeFileHandle, (uint)MiniDumpType.Normal, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
							}
							else {
								MiniDumpWriteDump(handle, processID, dumpFile.SafeFileHandle, (uint)MiniDumpType.Normal, ref expParam, IntPtr.Zero, IntPtr.Zero);
							}

							dumpFile.Close();
						}
					}
				}
			}
			catch {
			}
			// Returns 1, the Win32 EXCEPTION_EXECUTE_HANDLER value, whether or not the dump
			// succeeded.
			return (int)MiniDumpExceptionType.ExecuteHandler;
		}


		[DllImport("kernel32.dll", ExactSpelling = true)]
		static extern FileLogManager.UnhandledExceptionFilter SetUnhandledExceptionFilter
			( [MarshalAs(UnmanagedType.FunctionPtr)]
			UnhandledExceptionFilter callback);
		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
		private delegate int UnhandledExceptionFilter(IntPtr exceptionInfo);
		private static UnityEngine.Application.LogCallback _sLogCallback;
		private static FileLogManager.UnhandledExceptionFilter _sExceptionFilter;
		[DllImport("dbghelp.dll", ExactSpelling = true)]
		static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeHandle hFile, uint dumpType, ref MiniDumpExceptionInformation expParam, IntPtr userStreamParam, IntPtr callbackParam);
		[DllImport("dbghelp.dll", ExactSpelling = true)]
		static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeHandle hFile, uint dumpType, IntPtr expParam, IntPtr userStreamParam, IntPtr callbackParam);
		/// <summary>
		/// Sequential layout packed to 4 mirrors the native MINIDUMP_EXCEPTION_INFORMATION
		/// structure; ClientPointers is marshaled as a 4-byte Win32 BOOL.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		struct MiniDumpExceptionInformation
		{
			public uint ThreadId;
			public IntPtr ExceptionPointers;
			[MarshalAs(UnmanagedType.Bool)]
			public bool ClientPointers;
		}
		[Flags]
		enum MiniDumpType : int
		{
			Normal = 0x00000000,
			WithFullMemory = 0x00000002,
		}
		enum MiniDumpExceptionType : int
		{
			/// <summary>
			/// Values match the Win32 exception-filter return codes: -1 resumes at the fault, 0
			/// passes to the next handler, 1 runs the handler.
			/// </summary>
			ContinueExecution = unchecked((int)0xffffffff),
			ContinueSearch = 0,
			ExecuteHandler = 1,
		}
		[DllImport("kernel32.dll", ExactSpelling = true)]
		static extern uint GetCurrentThreadId();
		private enum DateTimeFormat
		{
			YMD_hms,
			YMD_hms_m,
		};
		#endregion
	} // class FileLogManager
} // namespace CardMaker.Common
