/*
 * Collects Unity log messages outside the editor into an in-memory history, and into a per-match
 * list while one is started. It exports them as a file, a size-capped byte buffer or a ten-entry
 * summary. The history list is static, so it is shared by every instance, and one lock guards
 * additions from the threaded callback and the copies taken for export.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LogManager : MonoBehaviour {
	public MenuManager menuMgr;

	/// <summary>
	/// Shared history; after Initialize each instance's logHistory points at this same list.
	/// </summary>
	public static List<Log> staticLogHistory;
	static readonly object logLock = new object();

	public List<Log> logHistory;

	public static float lastReportSent = 0;

	public List<Log> matchLogHistory;
	public string lastLog = string.Empty;

	public class Log {
		public LogType logType;
		public string logString,
		stackTrace;
		public DateTime timestamp;
		
		public Log (string nLogString, string nStackTrace, LogType nLogType, DateTime nTimestamp) {
			logString = nLogString;
			stackTrace = nStackTrace;
			logType = nLogType;
			timestamp = nTimestamp;
		}
		
		/// <summary>
		/// Gives a header such as "[14:05:09] Error: message", then the stack trace on the next
		/// line.
		/// </summary>
		public override string ToString() {
			return string.Format("[{0:H:mm:ss}] ", timestamp) + logType.ToString() + ": " + logString + "\n" + stackTrace;
		}
	}

	/// <summary>
	/// Must run before logging so that logHistory is set; in the editor no callbacks are registered
	/// and nothing is captured.
	/// </summary>
	public void Initialize () {
		if (staticLogHistory == null) staticLogHistory = new List<Log>();

		logHistory = staticLogHistory;

		if (Application.isEditor) return;

		lastLog = "none";
		Application.RegisterLogCallback(CaptureLog);
		Application.RegisterLogCallbackThreaded(CaptureLogThread);
	}

	void Update () {
		if (Application.isEditor) return;

		// Registers the callbacks again every frame, so capture resumes if another registration
		// replaced them.
		Application.RegisterLogCallback(CaptureLog);
		Application.RegisterLogCallbackThreaded(CaptureLogThread);
	}

	public string GetRecentLogs () {
		string message = "Recent logs:";
		lock (logLock) {
			// Last ten entries: with 25 logged, indices 15 to 24.
			int startIndex = Mathf.Max(0, logHistory.Count - 10);
			for (int i = startIndex; i < logHistory.Count; i++){
				message += "\n" + logHistory[i].ToString();
			}
		}
		
		return message;
	}

	public string SaveLogToFile (string logFilename) {
		List<Log> log;
		// Copied under the lock and reversed, so the newest 200 entries are written first.
		lock (logLock) { log = new List<Log>(logHistory); }
		log.Reverse();
		
		int maxSize = Mathf.Min(200, log.Count);
		
		string messages = "Log (" + maxSize + ") export requested at " + System.DateTime.Now.ToString() + ":";
		for (int i = 0; i < maxSize; i++) {
			messages += "\n" + log[i].ToString();
		}
		
		string path = Application.dataPath + "/../logs/";
		return FileManager.SaveTextFile(path + "/log_" + logFilename + ".txt", messages);
	}

	public byte[] SaveLogToBytes (int maxSize) {
		string message = "Log export requested at " + System.DateTime.Now.ToString() + ":";
		
		if (UDPManager.isServer == false) message += "\nServer: " + menuMgr.serverInfo;
		
		List<Log> log;
		lock (logLock) { log = new List<Log>(logHistory); }
		log.Reverse();
		// Newest first, an entry is added only if it keeps the text under maxSize; a long entry is
		// skipped, but later shorter ones can still fit.
		for (int i = 0; i < log.Count; i++) {
			if (message.Length + log[i].ToString().Length < maxSize) message += "\n" + log[i].ToString();
		}
		
		return FileManager.GetTextFileBytes(message);
	}

	public static void SendReport (string reportString) {
		// At most one report per 60 seconds of game time across all callers.
		if (Time.time - lastReportSent < 60f) {
			return;
		}
		
		WWW w = new WWW ("http://bugreports.example/BugReporter/emailer.php?subject=" + WWW.EscapeURL("Debug Report") + "&message=" + WWW.EscapeURL(reportString));
		
		lastReportSent = Time.time;
	}

	public void StartMatchLog () {
		// While this list exists, AddEntry copies each new entry into it too.
		matchLogHistory = new List<Log>();
	}

	public void SaveMatchLog () {
		if (matchLogHistory == null) return;

		string messages = "Log export for match at " + System.DateTime.Now.ToString() + ":";
		lock (logLock) {
			for (int i = 0; i < matchLogHistory.Count; i++) {
				messages += "\n" + matchLogHistory[i].ToString();
			}
		}

		string path = Application.dataPath + "/../logs/";
		// The file name carries the date and minute, so two saves in the same minute use the same
		// name.
		FileManager.SaveTextFile(path + "/log_match_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm") + ".txt", messages);
	}

	void CaptureLog(string logString, string stackTrace, LogType logType) {
		AddEntry(new Log (logString, stackTrace, logType, DateTime.Now));
	}

	void CaptureLogThread(string logString, string stackTrace, LogType logType) {
		AddEntry(new Log (logString, stackTrace, logType, DateTime.Now));
	}

	void AddEntry (Log newEntry) {
		lock (logLock) {
			logHistory.Add(newEntry);

			if (matchLogHistory != null) {
				matchLogHistory.Add(newEntry);
			}
		}
	}
}
