// Stands in for the MG patcher kit's ProgressPatch (the patcher's progress and status display): holds and shows the values.
using System;
using UnityEngine;
using UnityEngine.UI;

public class ProgressPatch : MonoBehaviour
{
	public Slider progressSlider;
	public Text statusUpdateText;
	public Text ErrorText;
	public Text versionText;
	public Text pathText;

	public float progress;
	public int status;
	public string statusMessage = string.Empty;
	public int errorCode = -1;
	public string errorMessage = string.Empty;
	public string currentVersion = string.Empty;
	public string lastVersion = string.Empty;
	public string path = string.Empty;

	// percent 0..100
	public void ProgressBar(float percent)
	{
		progress = percent;
		if (progressSlider != null)
			progressSlider.value = percent / 100f;
	}

	public void StatusUpdate(int code, string detail)
	{
		status = code;
		statusMessage = StatusMessage(code, detail);
		if (statusUpdateText != null)
			statusUpdateText.text = statusMessage;
	}

	public static string StatusMessage(int code, string detail)
	{
		switch (code)
		{
			case 0: return "Checking for updates...";
			case 1: return "Downloading the version list...";
			case 2: return "Download complete";
			case 3: return "Saved";
			case 4: return "Checking the patch...";
			case 5: return "Applying the patch...";
			case 6: return "Patch applied";
			case 7: return "Downloading " + detail + "...";
			case 15: return "Version list read";
			case 16: return "Preparing the installation...";
			case 17: return "Installing...";
			case 18: return "Installation complete";
			default: return detail ?? string.Empty;
		}
	}

	// detail is a text or an exception.
	public void errorText(int code, object detail)
	{
		errorCode = code;
		string text;
		switch (code)
		{
			case 0: text = "The current version is unknown"; break;
			case 1: text = "The update could not start"; break;
			case 2: text = "The patch could not be applied"; break;
			case 5: text = "The update server is not available"; break;
			default: text = "Update error " + code; break;
		}
		Exception e = detail as Exception;
		string more = e != null ? e.Message : (detail as string);
		if (!string.IsNullOrEmpty(more))
			text += ": " + more;
		errorMessage = text;
		if (ErrorText != null)
			ErrorText.text = text;
		Debug.LogError("ProgressPatch: " + text);
	}

	public void GetVersion(string current, string last)
	{
		currentVersion = current;
		lastVersion = last;
		if (versionText != null)
			versionText.text = current + " / " + last;
	}

	public void SetPath(string newPath)
	{
		path = newPath;
		if (pathText != null)
			pathText.text = newPath;
	}
}
