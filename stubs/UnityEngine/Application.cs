// Stands in for the Unity engine: Application (folders, quit, log events) and Debug (logging to the console).
using System;
using System.IO;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		static string streamingAssetsPath_;
		static string dataPath_;

		/// <summary>
		/// The data folder: set here, else the setting UNITY_STREAMING_ASSETS, else the first folder named
		/// StreamingAssets in the working folder or one of its parents, else StreamingAssets in the working folder.
		/// </summary>
		public static string streamingAssetsPath
		{
			get
			{
				if (streamingAssetsPath_ != null) return streamingAssetsPath_;
				string env = Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS");
				if (!string.IsNullOrEmpty(env)) return Path.GetFullPath(env);
				for (string dir = Directory.GetCurrentDirectory(); dir != null; dir = Path.GetDirectoryName(dir))
				{
					string candidate = Path.Combine(dir, "StreamingAssets");
					if (Directory.Exists(candidate)) return candidate;
				}
				return Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
			}
			set { streamingAssetsPath_ = value; }
		}

		/// <summary>The folder that holds the streaming assets (as in the player, streamingAssetsPath = dataPath/StreamingAssets), unless set.</summary>
		public static string dataPath
		{
			get { return dataPath_ ?? Path.GetDirectoryName(Path.GetFullPath(streamingAssetsPath)); }
			set { dataPath_ = value; }
		}

		public static bool isPlaying { get { return true; } }

		/// <summary>Set by Quit(); the host stops running frames when it is set.</summary>
		public static bool QuitRequested { get; set; }

		public static void Quit() { QuitRequested = true; }

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
		}
	}

	public static class Debug
	{
		static readonly object lock_ = new object();

		static void Write(LogType type, string message, string stackTrace)
		{
			lock (lock_)
			{
				TextWriter w = type == LogType.Log ? Console.Out : Console.Error;
				w.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + message);
				if (type == LogType.Exception) w.WriteLine(stackTrace);
			}
			try { Application.RaiseLog(message, stackTrace, type); }
			catch (Exception ex) { lock (lock_) Console.Error.WriteLine("[Exception] in a log handler: " + ex); }
		}

		static string Trace() { return Environment.StackTrace; }

		public static void Log(object message) { Write(LogType.Log, message?.ToString() ?? "Null", Trace()); }
		public static void LogWarning(object message) { Write(LogType.Warning, message?.ToString() ?? "Null", Trace()); }
		public static void LogError(object message) { Write(LogType.Error, message?.ToString() ?? "Null", Trace()); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
		}

		public static void Assert(bool condition)
		{
			if (!condition) Write(LogType.Assert, "Assertion failed", Trace());
		}
	}
}
