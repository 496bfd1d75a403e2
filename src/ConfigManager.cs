/*
 * Loads and maintains the game's INI settings through one shared INIParser held in static fields.
 * Initialize must run first. It builds the cfg directory path, picks the client or server file by
 * Sys.buildType, and writes any missing keys with per-build defaults while the file is held open.
 * After that, each Write and Read method opens configFilepath, does one operation and closes it
 * again, so callers never manage the parser themselves. SetDefault neither opens nor closes the
 * file, so it relies on a file already being open, as in Initialize.
 */
using UnityEngine;
using System.IO;

public class ConfigManager : MonoBehaviour {

	/// <summary>
	/// This shared parser serves every method here and stays null until Initialize runs, so any
	/// read or write before that throws NullReferenceException.
	/// </summary>
	public static INIParser ini;

	public static string configDirectory = string.Empty;
	public static string configFilename = "config.ini";
	/// <summary>
	/// This is the path the Read and Write methods use; Initialize sets it to the client or server
	/// path, and other build types leave it empty.
	/// </summary>
	public static string configFilepath = string.Empty;

	public static string configClientFilename = "config.ini";
	public static string configClientFilepath = string.Empty;

	public static string configServerFilename = "server.ini";
	public static string configServerFilepath = string.Empty;

	//-----------------------------------------------------------------------//
	//-----------------------------------------------------------------------//
	//-----------------------------------------------------------------------//

	public static void Initialize() {
		// Resolves to a cfg folder one level above Application.dataPath, and the trailing slash
		// lets filenames be appended directly.
		configDirectory = Application.dataPath + "/../cfg/";

		if(!Directory.Exists(configDirectory)) {
			Directory.CreateDirectory(configDirectory);
		}

		configClientFilepath = configDirectory + configClientFilename;
		configServerFilepath = configDirectory + configServerFilename;

		ini = new INIParser();
		
		//exe build
		if(Sys.buildType == Sys.BuildType.client || Sys.buildType == Sys.BuildType.testClient) {
		
			// Client and test-client builds share config.ini; only the default values written
			// below differ between them.
			configFilename = configClientFilename;
			configFilepath = configClientFilepath;
		
			// The file stays open through every SetDefault call until the Close at the end of
			// Initialize.
			ini.Open(configFilepath);

			if(Sys.buildType == Sys.BuildType.client) {

				// Each SetDefault writes only when the key is absent, so values already in the
				// file, such as a user-edited ResolutionX of 1920, survive repeated Initialize
				// calls.
				SetDefault("Graphics", "ResolutionX", 1280);
				SetDefault("Graphics", "ResolutionY", 720);
				
			} else if(Sys.buildType == Sys.BuildType.testClient) {
				
				SetDefault("Graphics", "ResolutionX", 1024);
				SetDefault("Graphics", "ResolutionY", 576);
				
			}
			
			SetDefault("Graphics", "FullScreen", false);
			SetDefault("Graphics", "Vsync", true);
			SetDefault("Graphics", "MaxFPS", -1);
			SetDefault("Graphics", "AnisotropicFiltering", true);
			SetDefault("Graphics", "HDR", true);
			
			if(Sys.buildType == Sys.BuildType.client) {
				
				SetDefault("Graphics", "TextureQuality", 2);
				SetDefault("Graphics", "AntiAliasing", 4);
				SetDefault("Graphics", "ShowFPS", 0);
				SetDefault("Graphics", "ShadowQuality", 3);
				SetDefault("Graphics", "BlurHUD", true);
				SetDefault("Graphics", "NiceShaders", true);
				
			} else if(Sys.buildType == Sys.BuildType.testClient) {
				
				SetDefault("Graphics", "TextureQuality", 0);
				SetDefault("Graphics", "AntiAliasing", 0);
				SetDefault("Graphics", "ShowFPS", 1);
				SetDefault("Graphics", "ShadowQuality", 2);
				SetDefault("Graphics", "BlurHUD", false);
				SetDefault("Graphics", "NiceShaders", false);
				
			}
			
			SetDefault("Graphics", "FieldOfView", 90);
			SetDefault("Graphics", "MotionBlur", true);
			
			if(Sys.buildType == Sys.BuildType.client) {
				
				SetDefault("Audio", "Volume", 1f);
				
			} else if(Sys.buildType == Sys.BuildType.testClient) {
				
				SetDefault("Audio", "Volume", 0.1f);
				
			}
			
			SetDefault("Controls", "MouseSensitivity", 0.5f);
			SetDefault("Controls", "InvertMouseY", false);
			SetDefault("Controls", "RollSpeed", 5.0f);
			
		} else if(Sys.buildType == Sys.BuildType.server || Sys.buildType == Sys.BuildType.testServer) {
			
			// Server builds use server.ini instead, so client and server settings live in separate
			// files.
			configFilename = configServerFilename;
			configFilepath = configServerFilepath;
			
			ini.Open(configFilepath);
			
			SetDefault("Server", "ServerName", "Arms of Telos Server");
			SetDefault("Server", "MotD", "Welcome to my Arms of Telos server!");
			SetDefault("Server", "AdminPassword", "ChangeMe");
			SetDefault("Server", "IP", "0.0.0.0");
			SetDefault("Server", "Port", 65432);
			SetDefault("Server", "IntermissionTime", 120);
			SetDefault("Server", "LAN", false);
			SetDefault("Server", "ChallengeIntermission", true);
			SetDefault("Server", "MinimumPlayersToStart", 6);
			SetDefault("Server", "MinimumPlayersToAutoStart", 10);
			SetDefault("Server", "AutoTeamBalance", true);
			SetDefault("Server", "MatchDebugLogs", false);
			SetDefault("Server", "ChallengeTimer", 360);  // 360 -> 360 seconds -> 6 minutes

		}
		
		// Closing ends the single session opened above; the Read and Write methods open their own.
		ini.Close();
		
	}

	//-----------------------------------------------------------------------//
	//-----------------------------------------------------------------------//
	//-----------------------------------------------------------------------//

	//overloaded
	//use these methods when you need to create a .Value in ini if it doesnt exist

	public static void SetDefault(string section, string key, string newVal) {
		// Skips the write when the key exists, leaving its current value untouched whatever its
		// type or content.
		if(!ini.IsKeyExists(section, key)) {
			ini.WriteValue(section, key, newVal);
		}

	}

	public static void SetDefault(string section, string key, int newVal) {
		if(!ini.IsKeyExists(section, key)) {
			ini.WriteValue(section, key, newVal);
		}
	}

	public static void SetDefault(string section, string key, float newVal) {
		if(!ini.IsKeyExists(section, key)) {
			ini.WriteValue(section, key, newVal);
		}
	}

	public static void SetDefault(string section, string key, bool newVal) {
		if(!ini.IsKeyExists(section, key)) {
			ini.WriteValue(section, key, newVal);
		}
	}

	//-----------------------------------------------------------------------//
	//-----------------------------------------------------------------------//
	//-----------------------------------------------------------------------//
	
	//overloaded
	//use these when you only want to change a value

	public static void WriteInt(string section, string key, int newVal) {
		// Opening and closing around the single write means WriteInt needs no open file, but it
		// must follow Initialize, which sets configFilepath.
		ini.Open(configFilepath);
		ini.WriteValue(section, key, newVal);
		ini.Close();
	}

	public static void WriteFloat(string section, string key, float newVal) {
		ini.Open(configFilepath);
		ini.WriteValue(section, key, newVal);
		ini.Close();
	}

	public static void WriteString(string section, string key, string newVal) {
		ini.Open(configFilepath);
		ini.WriteValue(section, key, newVal);
		ini.Close();
	}

	public static void WriteBool(string section, string key, bool newVal) {
		ini.Open(configFilepath);
		ini.WriteValue(section, key, newVal);
		ini.Close();
	}
	
	//-----------------------------------------------------------------------//

	public static bool ReadBool(string section, string key) {
		int temp = 0;

		ini.Open(configFilepath);
		temp = ini.ReadValue(section, key, 0);
		ini.Close();

		//convert to bool
		if(temp == 1) {
			// Only a stored value of exactly 1 gives true; 0, 2 or -1 all give false.
			return true;
		} else {
			return false;
		}
	}

	public static float ReadFloat(string section, string key) {
		float temp = 0f;

		ini.Open(configFilepath);
		temp = ini.ReadValue(section, key, 0f);
		ini.Close();

		return temp;
	}

	public static int Read(string section, string key) {
		
		// Logs the notice on every call, then reads exactly as ReadInt does.
		Debug.Log("ConfigManager.Read is depreciated -- use ReadInt");
		
		int temp = 0;
		
		ini.Open(configFilepath);
		temp = ini.ReadValue(section, key, 0);
		ini.Close();
		
		return temp;
	}
	
	public static int ReadInt(string section, string key) {
		int temp = 0;

		ini.Open(configFilepath);
		temp = ini.ReadValue(section, key, 0);
		ini.Close();

		return temp;
	}


	public static string ReadString(string section, string key) {
		// temp starts as the text "null", which is also the third argument to ReadValue; it is a
		// string, not a null reference.
		string temp = "null";

		ini.Open(configFilepath);
		temp = ini.ReadValue(section, key, "null");
		ini.Close();

		return temp;
	}
}
