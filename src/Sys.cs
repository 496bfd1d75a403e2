/*
 * Works out at startup which kind of build is running, stores it with the patcher version in
 * static fields for other code to read, then initialises logging and configuration. The build type
 * is settled by three passes in order, and each can overwrite the last: a BuildType text resource,
 * an editor-only PlayerPrefs flag, and the command-line arguments.
 */
using UnityEngine;
using System;

public class Sys : MonoBehaviour
{
	//BUILD META
	public enum BuildType
	{
		client,
		server,
		testClient,
		testServer
	}
	public static BuildType buildType;
	public static System.Version buildVersion;

	public bool caresLast;

	public string testVer1 = "1.241.31.5";
	public string testVer2 = "1.241.32.6";
	public static int accountId = -1; //matches the account id in Account DB

	public static string expoName = "LPE2016"; //MUST NOT MATCH the expo names that came before it!

	void Awake()
	{
		MGPatcherDatabase db = (MGPatcherDatabase)Resources.Load("MGPatcher");
		// System.Version throws on a string that is not in dotted-number form, and this runs
		// before the build type is set.
		buildVersion = new System.Version(db.current_version_string);

		PRIRITIX_Utilities.CheckIfUpToDate(testVer1, testVer2, caresLast);

		TextAsset buildTypeTxt = (TextAsset)Resources.Load("BuildType", typeof(TextAsset));
		if (buildTypeTxt != null)
		{
			// Text that matches none of the four names leaves buildType at its default, client,
			// the first enum member.
			if (buildTypeTxt.text == "Server") { buildType = BuildType.server; }
			else if (buildTypeTxt.text == "TestClient") { buildType = BuildType.testClient; }
			else if (buildTypeTxt.text == "Client") { buildType = BuildType.client; }
			else if (buildTypeTxt.text == "TestServer") { buildType = BuildType.testServer; }
		}
		else
		{
			Debug.LogError("No BuildType TextAsset found!");
		}

		//Editor starts
		if (Application.isEditor)
		{
			if (PlayerPrefs.GetInt("StartEditorAsServer") == 1) { buildType = BuildType.testServer; }
			else if (PlayerPrefs.GetInt("StartEditorAsServer") == 2) { buildType = BuildType.testClient; }
			else { buildType = BuildType.client; }

			// Resetting the flag makes the choice last for one editor start only, so the next
			// start falls back to client unless the flag is set again.
			PlayerPrefs.SetInt("StartEditorAsServer", 0);
		}

		//Forced starts
		string[] arguments = Environment.GetCommandLineArgs();

		// The last matching argument wins; for example, arguments "server client" end as
		// testClient.
		for (int Index = 0; Index < arguments.Length; Index++)
		{
			if (arguments[Index] == "server")
			{
				buildType = BuildType.testServer;
			}
			else if (arguments[Index] == "client")
			{
				buildType = BuildType.testClient;
			}
		}

		//Game Starts!
		GetComponent<LogManager>().Initialize();
		ConfigManager.Initialize();
	}
}
