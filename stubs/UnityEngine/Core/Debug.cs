// Stand-in for UnityEngine's Debug (engine not rebuilt; each log is one console line and reaches the Application log handlers).
using System;
using System.Threading;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public class Debug
	{
		static readonly object s_Lock = new object();
		[ThreadStatic] static bool t_InHandler;

		/// <summary>
		/// This stub always returns false, unlike Unity, which returns true in the editor and in
		/// development builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }
		public static bool developerConsoleVisible { get; set; }

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.ToString());
		}

		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
		public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message); }

		// Drawing is editor-only: nothing to see here.
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }

		public static void Break() { } // pauses the editor only

		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			// Log and Warning messages reach the log handlers with an empty stack trace in this
			// stub, whereas Unity by default captures a script stack trace for them too.
			string stack = type == LogType.Error || type == LogType.Assert ? Environment.StackTrace : "";
			Emit(type, text, stack);
		}

		static void Emit(LogType type, string text, string stack)
		{
			string prefix = type == LogType.Log ? "" : "[" + type + "] ";
			lock (s_Lock) Console.WriteLine(prefix + text);
			if (t_InHandler) return;
			t_InHandler = true;
			try
			{
				int main = EngineLoop.s_MainThreadId;
				bool onMain = main == 0 || main == Thread.CurrentThread.ManagedThreadId;
				Application.Deliver(text, stack, type, onMain);
			}
			finally { t_InHandler = false; }
		}
	}
}
