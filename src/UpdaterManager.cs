/*
 * Runs the launcher screen. On start it hides the continue button and the update prompt, then
 * fetches a remote version file. If the launcher is reported out of date, it shows the update
 * prompt; otherwise it hands control to the patcher. The continue button appears once either
 * update callback runs, and it starts the client executable and quits, while the window is kept at
 * 800x400 windowed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System;
using System.Diagnostics;

public class UpdaterManager : MonoBehaviour
{
	// Public References.
	public GameObject continueButton;
	public Text launcherVersionLabel;
	
	public GameObject updatePrompt;
	
	// Configuration Options.
	public string currentVersion;
	
	// Private References.
	private string updateURL = string.Empty;
	
	public MGPatcherScript patcher;
	
	void Start () 
	{
		launcherVersionLabel.text = "Launcher v" + currentVersion;
		continueButton.SetActive(false);
		updatePrompt.SetActive(false);
		
		StartCoroutine(CheckForNewVersion());
		StartCoroutine(DelayedResolutionCheck());
	}
	
	/// <summary>
	/// Applies the resolution twice, two seconds apart, and each pass changes it only if the screen
	/// differs from 800x400 windowed.
	/// </summary>
	IEnumerator DelayedResolutionCheck()
	{
		yield return new WaitForSeconds(2.0f);
		SetResolution();
		yield return new WaitForSeconds(2.0f);
		SetResolution();
	}
	
	void SetResolution()
	{
		if(Screen.currentResolution.width != 800
		   || Screen.currentResolution.height != 400
		   || Screen.fullScreen == true)
		{
			Screen.SetResolution(800, 400, false);
			// Also stores the size in the screen-settings keys, so the next start opens at the
			// same windowed size.
			PlayerPrefs.SetInt("Screenmanager Resolution Width", 800);
			PlayerPrefs.SetInt("Screenmanager Resolution Height", 400);
			PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", 0);
		}
	}
	

	public void OnSuccessfulUpdate()
	{
		continueButton.SetActive(true);
	}
	
	/// <summary>
	/// Both outcomes enable continue, so the client can still be launched after a failed patch.
	/// </summary>
	public void OnFailedUpdate()
	{
		continueButton.SetActive(true);
	}
	
	// Button Methods.
	public void OnContinueButton()
	{
		Process process = new Process();
		// The client path is resolved from the parent of the data folder.
		process.StartInfo.FileName = Directory.GetParent(Application.dataPath) + "/Client/Arms of Telos.exe";
		if(process.StartInfo.FileName.Contains("psf"))
		{
		    process.StartInfo.FileName = "\\" + process.StartInfo.FileName;
		}
		UnityEngine.Debug.Log("launching " + process.StartInfo.FileName);
		process.Start();
		Application.Quit();
	}
	
	public void OnQuitButton()
	{
		Application.Quit();
	
	}
	
	public void OnLinkButton(int linkId)
	{
		
		switch(linkId)
		{
			case 0:
				Application.OpenURL("http://account.game.example/");
				break;
			case 1:
				Application.OpenURL("http://forum.game.example/chat");
				break;
			case 2:
				Application.OpenURL("http://forum.game.example/");
				break;
		}

	}
	
	// Check For New Version.
	IEnumerator CheckForNewVersion()
	{
	    WWW launcherVersionWWW = new WWW("http://patch.game.example/LauncherVer.txt");
	    if (launcherVersionWWW == null) yield break;
	    yield return launcherVersionWWW;
		// The first line of the response is the required version. An optional second line is kept
		// as the update link only if it is an absolute http or https URL. For example, "1.2\nabc"
		// leaves updateURL empty.
		string[] ver_URL = launcherVersionWWW.text.Split("\n"[0]);
		
		if(ver_URL.Length > 1 && IsWebUrl(ver_URL[1]))
		{
			updateURL = ver_URL[1];
		}
		// Split always returns at least one element, so ver_URL[0] exists even for an empty
		// response.
		if(PRIRITIX_Utilities.CheckIfUpToDate(currentVersion, ver_URL[0]) == false)
		{
			updatePrompt.SetActive(true);
		}	
		else
		{
			patcher.StartPatcher();
		}

	}
	

	private static bool IsWebUrl(string url)
	{
		Uri uri;
		return Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
			&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
	}

	public void OnUpdateButtonClicked()
	{
		// With no valid link from the version file, this falls back to the forum page.
		if(updateURL == string.Empty)
		{
			Application.OpenURL("http://forum.game.example/");
		}
		else
		{
			Application.OpenURL(updateURL);
		}
		Application.Quit();
	}
	
	public void OnCancelUpdateButtonClicked()
	{
		Application.Quit();
	}


	/// <summary>
	/// Rewrites the saved settings on every exit, so the next start is windowed 800x400 even if the
	/// window was changed.
	/// </summary>
	void OnApplicationQuit()
	{
		PlayerPrefs.SetInt("Screenmanager Resolution Width", 800);
		PlayerPrefs.SetInt("Screenmanager Resolution Height", 400);
		PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", 0);
	}
}	
