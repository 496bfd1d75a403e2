/*
 * Maps console command names to handler methods and runs them: Start registers each name with the
 * ConsoleCommandsRepository singleton, and every handler takes the command's arguments as strings
 * and returns a reply string. Handlers check the argument count and parse values. They then save
 * the setting through ConfigManager or PlayerPrefs and apply it through menuMgr, combatMgr, static
 * fields, or SendMessage to scene objects found by name. The combatMgr and menuMgr fields must be
 * set before any command that uses them runs. The nested package classes pair a value with a
 * validity flag, and the CheckValid helpers guard the later Parse calls.
 */
using UnityEngine;

public class ConsoleManager : MonoBehaviour 
{

	/// <summary>
	/// Used for match start and end, challenge mode and team changes; KillSelf and ChangeRollSpeed
	/// reach the player through the static CombatManager._localPlayerMgr instead.
	/// </summary>
	public CombatManager combatMgr;
	/// <summary>
	/// Used by most client commands to connect, report, quit and apply graphics and input settings.
	/// </summary>
	public MenuManager menuMgr;

	void Start()
	{
		// The commands are registered only when Start runs, so they exist only after that.
		ConsoleCommandsRepository repo = ConsoleCommandsRepository.Instance;
		
		repo.RegisterCommand("help", Help);
		repo.RegisterCommand("m.start", StartMatch);
		repo.RegisterCommand("m.end", EndMatch);
		repo.RegisterCommand("m.challenge", ToggleChallenge);
		repo.RegisterCommand("m.log", SaveLog);
		repo.RegisterCommand("bug", ReportBug);
		repo.RegisterCommand("feedback", ReportFeedback);
		repo.RegisterCommand("fov", ChangeFov);
		repo.RegisterCommand("kill", KillSelf);
		repo.RegisterCommand("mousemode", ChangeMouseMode);
		repo.RegisterCommand("mousesensitivity", ChangeMouseSensitivity);
		repo.RegisterCommand("rollspeed", ChangeRollSpeed);
		repo.RegisterCommand("quit", QuitGame);
		repo.RegisterCommand("volume", ChangeVolume);
		repo.RegisterCommand("irc", SendIRCMsg);
		repo.RegisterCommand("connect", Connect);
		repo.RegisterCommand("maxfps", SetMaxFPS);
		repo.RegisterCommand("showfps", ShowFPS);
		repo.RegisterCommand("shadows", ChangeShadowQuality);
		repo.RegisterCommand("hdr", ChangeHDR);
		repo.RegisterCommand("blurhud", ToggleBlurHUD);
		repo.RegisterCommand("niceshaders", ToggleNiceShaders);
		repo.RegisterCommand("loss", SetPacketLoss);
		repo.RegisterCommand("lag", SetLatency);
		repo.RegisterCommand("zerogstabilization", ChangeStabilization);
	}

	/// <summary>
	/// Returns fixed text and ignores any args.
	/// </summary>
	public string Help(params string[] args)
	{
		string output = "Console commands:\n";
		output += "\nServer Admins only:";
		output += "\nm.start to begin match";
		output += "\nm.end to end match early";
		output += "\nm.challenge to toggle challenge mode during intermissions";
		output += "\nm.log to tell the server to save recent log entries to a file";
		output += "\n\nClients:";
		output += "\nbug to report a bug";
		output += "\nfeedback to report feedback";
		output += "\nfov to change your fov";
		output += "\nkill to kill yourself if you get stuck or something";
		output += "\nmousesensitivity to change mouse sensitivity (supply 2 numbers if you want x y different)";
		output += "\nrollspeed to change roll speed";
		output += "\nquit to exit the game and return to your OS";
		output += "\nzerogstabilization to turn zero g stabilization on or off";
		output += "\nmaxfps to set max fps. -1 for unlocked. MUST TURN OFF V-SYNC!";
		return output;
	}

	/// <summary>
	/// Each argument is appended with a space after it, so ["hi","all"] sends "hi all " with a
	/// trailing space; a GameObject named _Manager must be in the scene.
	/// </summary>
	public string SendIRCMsg(params string[] args)
	{
		if (args.Length > 0)
		{
			string msg = string.Empty;
			for (int i = 0; i < args.Length; i++)
			{
				msg += args[i] + " ";
			}
			GameObject.Find("_Manager").SendMessage("SendIrcMessage", msg);
			return "Sent msg: " + msg;
		}
		else
		{
			return "no msg provided";
		}
	}

	public string Connect(params string[] args)
	{
		if (args.Length > 0)
		{
			// Two args are read as host and port; any other count uses only args[0].
			if (args.Length == 2)
			{
                if (menuMgr.isLoggedIn)
                {
                    menuMgr.ConnectIPandPort(args[0], args[1]);
                    return "Connecting to " + args[0] + ":" + args[1];
                }
                return "please log in first";
			}
			else
			{
				// The local and win keywords skip the login check that remote connections need.
				if (args[0] == "local")
				{
					menuMgr.ConnectLocal();
					return "connecting local";
				}
				else if (args[0] == "win")
				{
					menuMgr.ConnectLocalWindows();
					return "connecting local";
				}
				else
				{
                    if (menuMgr.isLoggedIn)
                    {
                        // A lone host gets port 65432, so "connect myhost" goes to myhost:65432.
                        menuMgr.ConnectIPandPort(args[0], "65432");
                        return "Attempting to connect to " + args[0];
                    }
                    return "please log in first";
				}
			}
		}
		else
		{
			return "no ip provided";
		}
	}

	public string SetPacketLoss(params string[] args)
	{
		// Refused in client and server builds; any other build type goes on.
		if (Sys.buildType == Sys.BuildType.client || Sys.buildType == Sys.BuildType.server)
		{
			return "only available in test builds";
		}
		if (args.Length > 0)
		{
			int newSetting = -1;
			// A non-numeric arg is rejected before anything is stored.
			if (!int.TryParse(args[0], out newSetting)) return "invalid arg";
			PlayerPrefs.SetInt("SimulatedPacketLoss", newSetting);
			// -1 is refused and does not reach Dbug._simulatedPacketLoss.
			if (newSetting == -1)
			{
				return "invalid arg";
			}
			Dbug._simulatedPacketLoss = newSetting;
			return "Simulated packet loss set to " + newSetting + "%";
		}
		return "invalid arg";
	}
	/// <summary>
	/// Same flow as SetPacketLoss, using the SimulatedLatency key and Dbug._simulatedLatency,
	/// reported in ms.
	/// </summary>
	public string SetLatency(params string[] args)
	{
		if (Sys.buildType == Sys.BuildType.client || Sys.buildType == Sys.BuildType.server)
		{
			return "only available in test builds";
		}
		if (args.Length > 0)
		{
			int newSetting = -1;
			if (!int.TryParse(args[0], out newSetting)) return "invalid arg";
			PlayerPrefs.SetInt("SimulatedLatency", newSetting);
			if (newSetting == -1)
			{
				return "invalid arg";
			}
			Dbug._simulatedLatency = newSetting;
			return "Simulated latency set to " + newSetting + "ms";
		}
		return "invalid arg";
	}

	public string SaveLog(params string[] args)
	{
		if (args.Length > 0)
		{
			string msg = string.Empty;
			// Args are joined with underscores and the local time yyyy-MM-dd_HH-mm-ss is appended,
			// so ["crash","test"] becomes crash_test_ plus the timestamp; the reply wraps that
			// name as log_<name>.txt.
			for (int i = 0; i < args.Length; i++)
			{
				if (i == 0)
				{
					msg += args[i];
				}
				else
				{
					msg += "_" + args[i];
				}
			}
			msg += "_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
			menuMgr.TellServerToSaveLog(msg);
			return "Server will save log_" + msg + ".txt";
		}
		else
		{
			// With no args, the timestamp alone names the log.
			menuMgr.TellServerToSaveLog(System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
			return "Server will save log_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
		}
	}

	public string SetMaxFPS(params string[] args)
	{
		if (args.Length > 0)
		{
			int newFramerate = 0;
			// TryParse leaves 0 on failure, which falls into the invalid branch.
			int.TryParse(args[0], out newFramerate);
			// Only 30 and above, or exactly -1, is accepted: 144 sets Application.targetFrameRate
			// to 144 and saves Graphics/MaxFPS, while 0 to 29 and other negatives are refused.
			if (newFramerate > 29)
			{
				Application.targetFrameRate = newFramerate;
				ConfigManager.WriteInt("Graphics", "MaxFPS", newFramerate);
				return "New max FPS: " + newFramerate;
			}
			else if (newFramerate == -1)
			{
				Application.targetFrameRate = newFramerate;
				ConfigManager.WriteInt("Graphics", "MaxFPS", newFramerate);
				return "FPS unlocked";
			}
			else
			{
				return "invalid framerate given";
			}
		}
		else
		{
			return "no max framerate provided";
		}
	}

	public string KillSelf(params string[] args)
	{
		// Args are ignored.
		CombatManager._localPlayerMgr.OnConsoleSuicide();
		return "Killed yourself";
	}

	public string ChangeRollSpeed(params string[] args)
	{
		// Exactly one argument is required.
		if (args.Length != 1)
		{
			return "Invalid argument";
		}

		float newRS = 0f;
		// A parse failure leaves 0, which the range check below rejects.
		float.TryParse(args[0], out newRS);

		// The accepted range is above 0, up to and including 20.
		if (newRS <= 0 || newRS > 20)
		{
			return "Invalid. Must be between 0.1 and 20";
		}

		// The speed is saved under Controls/RollSpeed, and then SetRollSpeed is called with no
		// value.
		ConfigManager.WriteFloat("Controls", "RollSpeed", newRS);
		CombatManager._localPlayerMgr.SetRollSpeed();
		return "Changed roll speed";
	}

	public string ShowFPS(params string[] args)
	{
		if (args.Length != 1)
		{
			return "Invalid argument";
		}
		int newShow = 0;
		// Non-numeric input parses to 0 here, so "showfps abc" turns the display off.
		int.TryParse(args[0], out newShow);
		if (newShow < 0 || newShow > 1)
		{
			return "Invalid argument";
		}
		ConfigManager.WriteInt("Graphics", "ShowFPS", newShow);
		// Needs a GameObject named StatsMonitor, which gets the 0 or 1 through
		// ChangeMonitorSetting.
		GameObject.Find("StatsMonitor").SendMessage("ChangeMonitorSetting", newShow);
		if (newShow == 1)
		{
			return "FPS display enabled";
		}
		return "FPS display disabled";
	}

	public string ChangeShadowQuality(params string[] args)
	{
		if (args.Length != 1)
		{
			return "Invalid argument";
		}
		int newShadows = 0;
		int.TryParse(args[0], out newShadows);
		// Levels 0 to 3 are accepted; _0GlobalLighting is then told to ResetShadowQuality with no
		// value.
		if (newShadows < 0 || newShadows > 3)
		{
			return "Invalid argument";
		}
		ConfigManager.WriteInt("Graphics", "ShadowQuality", newShadows);
		GameObject.Find("_0GlobalLighting").SendMessage("ResetShadowQuality");
		return "Shadow quality set to " + newShadows;
	}

	public string ChangeHDR(params string[] args)
	{
		if (args.Length != 1)
		{
			return "Invalid argument";
		}
		int newHdr = 0;
		int.TryParse(args[0], out newHdr);
		if (newHdr < 0 || newHdr > 1)
		{
			return "Invalid argument";
		}
		// 0 maps to false and 1 to true; non-numeric text parses to 0 and turns HDR off. The bool
		// is saved under Graphics/HDR and then applied through menuMgr.
		bool newHdrB = true;
		if (newHdr == 0)
		{
			newHdrB = false;
		}
		ConfigManager.WriteBool("Graphics", "HDR", newHdrB);
		menuMgr.ToggleHDR(newHdrB);
		if (newHdr == 1)
		{
			return "HDR enabled";
		}
		return "HDR disabled";
	}

	public string ToggleBlurHUD(params string[] args)
	{
		if (args.Length != 1)
		{
			return "Invalid argument";
		}
		int newBlur = 0;
		int.TryParse(args[0], out newBlur);
		if (newBlur < 0 || newBlur > 1)
		{
			return "Invalid argument";
		}
		// Same 0/1-to-bool mapping as ChangeHDR, saved under Graphics/BlurHUD.
		bool newBlurB = true;
		if (newBlur == 0)
		{
			newBlurB = false;
		}
		ConfigManager.WriteBool("Graphics", "BlurHUD", newBlurB);
		menuMgr.ToggleHUDBlur(newBlurB);
		if (newBlur == 1)
		{
			return "HUD Blur enabled";
		}
		return "HUD Blur disabled";
	}

	public string ToggleNiceShaders(params string[] args)
	{
		if (args.Length != 1)
		{
			return "Invalid argument";
		}
		int newShaders = 0;
		int.TryParse(args[0], out newShaders);
		if (newShaders < 0 || newShaders > 1)
		{
			return "Invalid argument";
		}
		// Same mapping again, saved under Graphics/NiceShaders.
		bool newShadersB = true;
		if (newShaders == 0)
		{
			newShadersB = false;
		}
		ConfigManager.WriteBool("Graphics", "NiceShaders", newShadersB);
		menuMgr.ToggleNiceShaders(newShadersB);
		if (newShaders == 1)
		{
			return "Nice shaders enabled";
		}
		return "Nice shaders disabled";
	}

	public string ToggleChallenge(params string[] args)
	{
		// Toggles rather than sets, so running it again flips the mode back; args are ignored.
		combatMgr.ToggleChallengeMode();
		return "Toggling challenge mode";
	}

	public string ChangeVolume(params string[] args)
	{
		if (args.Length > 0)
		{
			float newVol = 0;
			// Unlike the graphics commands, an unparsable value gets its own message here instead
			// of becoming 0.
			if (float.TryParse(args[0], out newVol))
			{
				// 0.0 and 1.0 themselves are allowed; the level goes to the global
				// AudioListener.volume and to Audio/Volume.
				if (newVol > 1 || newVol < 0)
				{
					return "Value needs to be between 0.0 and 1.0";
				}
				else
				{
					AudioListener.volume = newVol;
					ConfigManager.WriteFloat("Audio", "Volume", newVol);
					return "Changed volume to " + newVol;
				}
			}
			else
			{
				return "Invalid value given";
			}
		}
		else
		{
			return "No value given to change volume";
		}
	}

	public string ChangeTeam(params string[] args)
	{
		string newTeam = string.Empty;
		// Args are joined with no separator and lowercased, so ["Red","Team"] becomes redteam.
		for (int i = 0; i < args.Length; i++)
		{
			newTeam += args[i];
		}
		newTeam = newTeam.ToLower();

		return combatMgr.AttemptTeamChange(newTeam);
	}

	public string ReportBug(params string[] args)
	{
		string s = string.Empty;
		// Each arg is followed by a space, so the text handed to menuMgr ends with one.
		for (int i = 0; i < args.Length; i++)
		{
			s += args[i] + " ";
		}
		return menuMgr.OnSubmitBugFromConsole(s);
	}

	public string ReportFeedback(params string[] args)
	{

		// The args are appended after a "Description: " prefix.
		string s = "Description: ";
		for (int i = 0; i < args.Length; i++)
		{
			s += args[i] + " ";
		}
		return menuMgr.OnSubmitFeedbackFromConsole(s);
	}

	public string StartMatch(params string[] args)
	{
		// The reply text comes from combatMgr.
		return combatMgr.AttemptToBeginMatch();
	}

	public string EndMatch(params string[] args)
	{
		return combatMgr.AttemptToEndMatch();
	}

	public string ChangeName(params string[] args)
	{
		string s = string.Empty;
		// Args are joined with single spaces and no trailing space, so ["Red","Fox"] gives "Red
		// Fox".
		for (int i = 0; i < args.Length; i++)
		{
			if (i > 0)
			{
				s += " ";
			}
			s += args[i];
		}

		return menuMgr.RequestChangeName(s);
	}

	/// <summary>
	/// Pairs a parsed bool with whether the input was recognized; the constructor defaults IsValid
	/// to true, so only GetBool's fallback builds an invalid one.
	/// </summary>
	public class BoolPackage
	{
		public BoolPackage(bool Value, bool IsValid = true)
		{
			val = Value;
			isValid = IsValid;
		}
		public bool val = false;
		public bool isValid = false;
	}

	public string ChangeFov(params string[] args)
	{
		// newFov stays 0 when there is no arg or it fails to parse, and 0 fails the range check.
		float newFov = 0f;
		if (args.Length > 0)
		{
			float.TryParse(args[0], out newFov);
		}
		// The accepted range is above 0, up to and including 120.
		if (newFov > 0 && newFov <= 120)
		{
			menuMgr.UpdateFov(newFov);
			return "Field of view set to " + newFov;
		}
		else
		{
			return "invalid field of view value";
		}
	}

	public string QuitGame(params string[] args)
	{
		menuMgr.OnQuitButton();
		return "Quitting";
	}

	// Returns validity and true/false
	private BoolPackage GetBool(string[] args)
	{
		// Only args[0] is checked, ignoring case: ON, Enable and 1 all give true, while an unknown
		// word gives val false with isValid false.
		string trueOrFalse = args[0].ToLower();
		if (trueOrFalse == "true" || trueOrFalse == "1" || trueOrFalse == "on" || trueOrFalse == "enabled" || trueOrFalse == "enable")
		{
			return new BoolPackage(true);
		}
		else if (trueOrFalse == "false" || trueOrFalse == "0" || trueOrFalse == "off" || trueOrFalse == "disabled" || trueOrFalse == "disable")
		{
			return new BoolPackage(false);
		}
		else
		{
			return new BoolPackage(false, false);
		}
	}

	/// <summary>
	/// Int version of BoolPackage.
	/// </summary>
	public class IntPackage
	{
		public IntPackage(int Value, bool IsValid = true)
		{
			val = Value;
			isValid = IsValid;
		}
		public int val = -1;
		public bool isValid = false;
	}

	public string ChangeStabilization(params string[] args)
	{
		// GetBool is run twice on the same args and gives the same result both times.
		if (!GetBool(args).isValid)
		{
			return "invalid argument";
		}
		if (GetBool(args).val)
		{
			// The static MenuManager.stabalized applies the choice now, and PlayerPrefs
			// ZeroGStabilization keeps it as 1 or 0.
			MenuManager.stabalized = true;
			PlayerPrefs.SetInt("ZeroGStabilization", 1);
			return "Zero G Stabilization Enabled";
		}
		else
		{
			MenuManager.stabalized = false;
			PlayerPrefs.SetInt("ZeroGStabilization", 0);
			return "Zero G Stabilization Disabled";
		}
	}

	public class FloatPackage
	{
		public FloatPackage(float Value, bool IsValid = true)
		{
			val = Value;
			isValid = IsValid;
		}
		public float val = -1;
		public bool isValid = false;
	}

	// Returns whether or not the argument is a valid float
	// Meant to be used before parsing a float arg
	private bool CheckValidFloat(string argument)
	{
		float test = -9000;
		if (!float.TryParse(argument, out test) || test == -9000)
		{
			return false;
		}
		return true;
	}

	// Returns the float of the given argument
	// Should only use if CheckValidFloat returns true
	private float GetFloat(string argument)
	{
		// float.Parse follows the same current-culture rules as the TryParse in CheckValidFloat,
		// so any string that check accepts parses here.
		return float.Parse(argument);
	}

	// Returns whether or not the argument is a valid Int
	// Meant to be used before parsing a Int arg
	private bool CheckValidInt(string argument)
	{
		int test = -9000;
		if (!int.TryParse(argument, out test) || test == -9000)
		{
			return false;
		}
		return true;
	}

	// Returns the Int of the given argument
	// Should only use if CheckValidInt returns true
	private int GetInt(string argument)
	{
		// int.Parse follows the same rules as the TryParse in CheckValidInt.
		return int.Parse(argument);
	}

	public string ChangeMouseSensitivity(params string[] args)
	{
		// Exactly one valid float is required; a second arg makes the call invalid.
		if (args.Length == 1 && CheckValidFloat(args[0]))
		{
			// Only 1 arg - set both x and y to this
			float newSens = GetFloat(args[0]);
			// The ##.## format drops a leading zero and rounds to two places, so 0.25 shows as .25
			// and 3.14159 as 3.14, while the slider and UpdateMouseSensitivity get the full value.
			menuMgr.settingsMouseSensitivityInputField.text = newSens.ToString("##.##");
			menuMgr.settingsMouseSensitivitySlider.value = newSens;
			menuMgr.UpdateMouseSensitivity(newSens);
			return "Mouse sensitivity set to " + newSens;
		}
		else
		{
			return "invalid argument";
		}
	}

	public string ChangeMouseMode(params string[] args)
	{
		// Only args[0] is read; extra args are ignored, and the int is passed on without a range
		// check here.
		if (args.Length > 0 && CheckValidInt(args[0]))
		{
			menuMgr.UpdateMouseMode(GetInt(args[0]));
			return "Mouse mode updated";
		}
		else
		{
			return "invalid argument";
		}
	}
	/// <summary>
	/// String versions of BoolPackage, each holding text with a validity flag.
	/// </summary>
	public class SingleStringPackage
	{
		public SingleStringPackage(string Value, bool IsValid = true)
		{
			val = Value;
			isValid = IsValid;
		}
		public string val = string.Empty;
		public bool isValid = false;
	}

	public class MultiStringPackage
	{
		public MultiStringPackage(string Value, bool IsValid = true)
		{
			val = Value;
			isValid = IsValid;
		}
		public string val = string.Empty;
		public bool isValid = false;
	}
}
