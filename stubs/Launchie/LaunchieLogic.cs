// Replaces the Launchie library's LaunchieLogic base: holds the updater settings and runs Asyncwork on a worker thread after the first frame.
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

public class LaunchieLogic : MonoBehaviour
{
	public string url = string.Empty;
	public string version = "1.0.0.0";
	public bool forceAdmin;
	public string game_name = string.Empty;

	protected Launchie.Launchie _l;

	// Read by LaunchieGUI: -1 checking / error, 0 progress, 1 update offered, 2 up to date,
	// 3 downloading, 4 unpacking, 5 done.
	public int _guistate = -1;
	public double _progress;
	public string _text = "Checking for updates...";
	public string lastError = string.Empty;

	// One frame later, so other Starts (e.g. the version read by Launcher) come first.
	protected virtual void Start()
	{
		StartCoroutine(BeginRoutine());
	}

	IEnumerator BeginRoutine()
	{
		yield return null;
		Thread t = new Thread(RunAsyncwork);
		t.IsBackground = true;
		t.Start();
	}

	void RunAsyncwork()
	{
		try { Asyncwork(); }
		catch (Exception e) { Debug.LogException(e); }
	}

	protected virtual void Asyncwork()
	{
		_l = new Launchie.Launchie(url, version, true, forceAdmin, game_name);
		_l.setOnError(OnError);
		int status = _l.Check();
		if (status == 1)
		{
			_text = "Update available: " + _l.getAvailableVersion() + " (" + FormatSize(_l.getSize()) + ")";
			_guistate = 1;
		}
		else if (status == 0)
		{
			_text = "Game is up to date!";
			_guistate = 2;
		}
	}

	// Called on a worker thread by the GUI.
	public virtual void DownloadPatch()
	{
		if (_l == null)
			return;
		_l.setOnDone(null);
		_l.setOnProgress(delegate (double p) { _progress = p; });
		_guistate = 3;
		_text = "Downloading " + _l.getAvailableVersion();
		_l.Download();
		if (lastError != string.Empty)
			return;
		_guistate = 4;
		_text = "Unpacking " + _l.getAvailableVersion();
		_l.Extract();
		if (lastError != string.Empty)
			return;
		_l.setCurrentVersion(_l.getAvailableVersion());
		_l.Finish();
		_guistate = 5;
	}

	protected void OnError(string message)
	{
		lastError = message;
		_text = message;
		_guistate = -1;
		Debug.LogError("Launchie: " + message);
	}

	// 1536 -> "1.5 KB"
	public static string FormatSize(double bytes)
	{
		string[] units = { "B", "KB", "MB", "GB", "TB" };
		int u = 0;
		while (bytes >= 1024 && u < units.Length - 1)
		{
			bytes /= 1024;
			u++;
		}
		return bytes.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " " + units[u];
	}
}
