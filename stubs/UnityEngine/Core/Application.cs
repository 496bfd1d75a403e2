// Stand-in for UnityEngine's Application (engine not rebuilt; paths from settings, log handlers, Quit, OpenURL and LoadLevel are real).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		static LogCallback s_Legacy, s_LegacyThreaded;

		// Unity 4 API: one handler each, a new registration replaces the previous one.
		public static void RegisterLogCallback(LogCallback handler) { s_Legacy = handler; }
		public static void RegisterLogCallbackThreaded(LogCallback handler) { s_LegacyThreaded = handler; }

		internal static void Deliver(string text, string stack, LogType type, bool onMainThread)
		{
			if (onMainThread)
			{
				Call(s_Legacy, text, stack, type);
				Call(logMessageReceived, text, stack, type);
			}
			Call(s_LegacyThreaded, text, stack, type);
			Call(logMessageReceivedThreaded, text, stack, type);
		}

		static void Call(LogCallback cb, string text, string stack, LogType type)
		{
			if (cb == null) return;
			try { cb(text, stack, type); }
			catch (Exception e) { Console.WriteLine("[Exception] in log handler: " + e.Message); }
		}

		/// <summary>
		/// Paths come from an environment variable, or else from a folder under the working
		/// directory, and the folder is created on every read; Unity gives fixed paths set by the
		/// player and platform.
		/// </summary>
		static string Folder(string envVar, string fallback)
		{
			string p = Environment.GetEnvironmentVariable(envVar);
			if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), fallback);
			p = Path.GetFullPath(p).Replace('\\', '/').TrimEnd('/');
			Directory.CreateDirectory(p);
			return p;
		}

		public static string dataPath { get { return Folder("GAME_DATA_PATH", "Data"); } }
		public static string persistentDataPath { get { return Folder("GAME_PERSISTENT_PATH", "Persistent"); } }
		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
		public static string temporaryCachePath { get { return persistentDataPath + "/Cache"; } }

		/// <summary>
		/// These are fixed values, where Unity reports the actual editor state, focus, platform and
		/// network reachability.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isFocused { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string version { get; set; } = "1.0";
		public static string unityVersion { get { return "5.6.0f3"; } }
		public static string productName { get; set; } = "Game";
		public static string companyName { get; set; } = "Company";
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; } = true;

		public static void Quit() { EngineLoop.QuitRequested = true; }

		/// <summary>
		/// This only writes the URL to the console, where Unity opens it with the system's default
		/// handler.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; }
		public static int levelCount { get { return EngineLoop.SceneNames.Count; } }
		public static bool isLoadingLevel { get { return EngineLoop.s_PendingLevel != null; } }

		// The load happens at the end of the current frame, as in Unity.
		public static void LoadLevel(string name) { EngineLoop.s_PendingLevel = name; }
		public static void LoadLevel(int index)
		{
			if (index < 0 || index >= EngineLoop.SceneNames.Count) { Debug.LogError("Scene index " + index + " is not in the build."); return; }
			LoadLevel(EngineLoop.SceneNames[index]);
		}
	}

	public enum SystemLanguage { English = 10, Unknown = 42 }
}
