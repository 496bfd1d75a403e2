// The game scene's menus through MenuManager: login, server browser, chat and quick voice, console,
// settings and bindings, reports; then console bad values, chat team filter, version filter, m.log admin check.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

public class MenusTests
{
	/// <summary>
	/// Looked up on every use, so it always gives the MenuManager on the current scene's _Manager.
	/// </summary>
	static MenuManager Menu { get { return GameObject.Find("_Manager").GetComponent<MenuManager>(); } }

	/// <summary>
	/// The settings file the game writes under the world's cfg folder.
	/// </summary>
	static string Ini(GameWorld w) { return File.ReadAllText(w.File("cfg/config.ini")); }

	// Runs frames in real time (sockets, LAN search) until the condition holds.
	static bool Until(Func<bool> condition, double seconds)
	{
		// Each round runs one engine frame and sleeps 2 ms, giving sockets and the LAN search real
		// time. The condition is checked once more at the end so that a late success still counts.
		for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); !condition() && DateTime.UtcNow < end; Thread.Sleep(2)) EngineLoop.Frame();
		return condition();
	}

	// The game scene as a plain client (the login panel up). The test runner's own "--role client" argument makes Sys
	// choose a test client, so the build type is set back before MenuManager.Start, as the built client would have it.
	static GameWorld PlainClient()
	{
		GameWorld w = new GameWorld(Scenes.Game);
		Sys.buildType = Sys.BuildType.client;
		// Five frames let the scene's Start methods run with the client build type in place.
		w.Frames(5);
		return w;
	}

	// A plain client with its console open by the tilde key.
	static GameWorld ClientWithConsole()
	{
		GameWorld w = PlainClient();
		// BackQuote is the tilde key.
		HostProgram.RunVerb("key BackQuote");
		w.Frames(3);
		Assert.True(Menu.UIConsolePanel.activeInHierarchy);
		return w;
	}

	// Types a command, presses Enter and gives back the console's answer.
	static string Command(GameWorld w, string line)
	{
		HostProgram.RunVerb("type ConsoleInputField " + line);
		HostProgram.RunVerb("key Return");
		w.Frames(3);
		// The answer is whatever follows the last echo of the typed line, so earlier runs of the
		// same command are skipped: with "> fov 100\nField of view set to 100" shown, the result
		// is the second line.
		string shown = Menu.consoleDisplayText.text;
		string echo = "> " + line + "\n";
		Assert.Contains(echo, shown);
		return shown.Substring(shown.LastIndexOf(echo) + echo.Length);
	}

	// A server of the game scene as a child process, its address and LAN flag set in its server.ini.
	static ChildProcess StartServer(string dir, ChildProcess servers, int port, bool lan, string buildArg = "server")
	{
		// server.ini is written before the host starts, so it picks up this name, address, port
		// and LAN flag.
		Directory.CreateDirectory(Path.Combine(dir, "cfg"));
		File.WriteAllText(Path.Combine(dir, "cfg", "server.ini"),
			"[Server]\nServerName = Menus " + port + "\nIP = 127.0.0.1\nPort = " + port + "\nLAN = " + (lan ? 1 : 0) + "\n");
		ChildProcess host = ChildProcess.StartHost(dir, servers, buildArg);
		// Waits up to 30 s for the server to report its network time ready.
		host.WaitFor("Server networktime initialized", 30);
		return host;
	}

	// A test client: the test build joins 127.0.0.1:65432 by itself and takes a team.
	static ChildProcess TestClient(string dir, ChildProcess servers)
	{
		Directory.CreateDirectory(dir);
		ChildProcess client = ChildProcess.StartHost(dir, servers, "client");
		// The client is handed back only after its catchup snapshot, that is, once it is already
		// in the game on the server.
		client.WaitFor("Finished receiving catchup snapshot", 30);
		return client;
	}

	[Fact]
	public void Login_EmptyFields_LicenceRefusal_Register_ForgotPassword()
	{
		string dir = TempFolder.Create("menus-login");
		using (ChildProcess servers = ChildProcess.StartServers(dir, Path.Combine(dir, "up")))
		using (ChildProcess client = ChildProcess.StartHost(dir, servers))
		{
			client.WaitFor("total challenge count");
			// Each row pairs the verbs to send with the text errorText must then show. The fourth
			// row waits 2 s for the login answer, and the forgot-password button gives a different
			// error once a username is typed.
			string[,] steps =
			{
				{ "click _Manager OnForgotPasswordButton", "Enter your email in the username field and try again" },
				{ "click _Manager OnLoginButton", "Please enter your email" },
				{ "type loginUsernameInputField pilot@example.com\nclick _Manager OnLoginButton", "Please enter a password" },
				{ "type loginPasswordInputField secret\nclick _Manager OnLoginButton\nwait 2", "This account does not have active license" },
				{ "click _Manager OnForgotPasswordButton", "Error: password recovery is not available" },
			};
			for (int i = 0; i < steps.GetLength(0); i++)
			{
				client.Send(steps[i, 0] + "\nshow errorText");
				// The expected text is escaped because it is matched inside a regular expression.
				client.WaitFor("errorText active=True .* text=\"" + Regex.Escape(steps[i, 1]) + "\"");
			}
			// The refusal must also reach the web servers, not only the client's error line.
			servers.WaitFor("login refused: no active licence email=\"pilot@example.com\"");
			client.Send("click _Manager OnRegisterButton\nshow UIConnectPanel");
			// The register button opens the account site and hides the connect panel.
			client.WaitFor("OpenURL: http://account.gameaccounts.example");
			client.WaitFor("UIConnectPanel active=False");
		}
		TempFolder.Delete(dir);
	}

	// A LAN server and a master-server-listed server; the browser (behind the login: the test's own call logs in)
	// lists each and joins the picked one; the console connects too.
	[Fact]
	public void ServerBrowser_LanAndMasterLists_PickAndConnect()
	{
		string dir = TempFolder.Create("menus-browser");
		// Two free UDP ports, so the LAN server and the listed server do not clash.
		int lanPort = ChildProcess.FreeUdpPort(), listedPort = ChildProcess.FreeUdpPort();
		using (ChildProcess servers = ChildProcess.StartServers(dir, Path.Combine(dir, "up")))
		using (ChildProcess lan = StartServer(Path.Combine(dir, "lan"), null, lanPort, true))
		using (ChildProcess listed = StartServer(Path.Combine(dir, "listed"), servers, listedPort, false))
		using (GameWorld w = new GameWorld(Scenes.Game))
		{
			// The client build type and a logged-in account are set before the first frames, so
			// the menu starts on the server browser instead of the login panel.
			Sys.buildType = Sys.BuildType.client;
			AccountManager.activeAccountInfo = new AccountManager.AccountInfo { email = "pilot@example.com", username = "Pilot" };
			w.Frames(5);
			// The LAN server was given no web servers; only the listed one has to be registered
			// with the master list before the browser asks for it.
			servers.WaitFor("masterserver/register .*gameName=\"Menus " + listedPort + "\"");
			Environment.SetEnvironmentVariable("GAME_WWW_REDIRECT", servers.BaseUrl);
			MenuManager menu = Menu;
			Assert.True(menu.UIConnectPanel.activeSelf);
			// Names of every list item, inactive ones included, joined by commas.
			Func<string> shown = () => string.Join(",", menu.serverScrollList.GetComponentsInChildren<ServerListItem>(true).Select(i => i.serverNameText.text));
			HostProgram.RunVerb("click toggleLAN set_isOn true");
			// The LAN search gets up to three rounds of 4 s, with a refresh after each failed
			// round.
			for (int i = 0; i < 3 && !Until(() => shown() == "Menus " + lanPort, 4); i++) HostProgram.RunVerb("click _Manager OnRefreshServerListButton");
			Assert.Equal("Menus " + lanPort, shown());
			HostProgram.RunVerb("click toggleLAN set_isOn false");
			// The current list is passed as the failure message.
			Assert.True(Until(() => shown() == "Menus " + listedPort, 8), shown());

			foreach (string verb in new[] { "click serverListItemPrefab(Clone) OnClick", "click _Manager OnConnectButton" }) HostProgram.RunVerb(verb);
			Assert.Equal("Connecting...", menu.serverListStatusText.text);
			// The client counts as connected once it holds a local id above zero; the listed
			// server then logs the new player.
			Assert.True(Until(() => UDPManager.isServer == false && NetworkTrafficManager.localId > 0, 10));
			listed.WaitFor("OnUdpPlayerConnected ran on server");
			// The console's connect answers with the target it is connecting to.
			Assert.Equal("connecting local", ConsoleCommandsRepository.Instance.ExecuteCommand("connect", new[] { "local" }));
			Assert.Equal("Connecting to 127.0.0.1:" + lanPort, ConsoleCommandsRepository.Instance.ExecuteCommand("connect", new[] { "127.0.0.1", lanPort.ToString() }));
		}
		TempFolder.Delete(dir);
	}

	// Two test clients on team one (one changes team in the escape menu): global and team chat typed by one,
	// a quick-voice line keyed by the other, relayed by the server.
	[Fact]
	public void ChatAndQuickVoice_RelayedToAllAndTeam()
	{
		string dir = TempFolder.Create("menus-chat");
		// Port 65432 is used because test clients join that address by themselves.
		using (ChildProcess server = StartServer(Path.Combine(dir, "server"), null, 65432, true))
		using (ChildProcess a = TestClient(Path.Combine(dir, "a"), null))
		using (ChildProcess b = TestClient(Path.Combine(dir, "b"), null))
		{
			WeaponsMatch.JoinTeam(a, -600f);
			WeaponsMatch.JoinTeam(b, -600f);
			// Client a sends a global line (Y) and a team line (U); client b waits 2 s, then keys
			// V, A, F for a quick-voice line.
			a.Send("key Y\nwait 0.3\ntype chatInputField hello all\nkey Return\nwait 0.5\nkey U\nwait 0.3\ntype chatInputField team only\nkey Return");
			b.Send("wait 2\nkey V\nwait 0.3\nkey A\nwait 0.3\nkey F\nwait 1\nshow communicationText");
			// Names as the server knows them (a test client tells it "Tester" and a number).
			string lines = "\\[Global] <color=#a0d0ff>(Tester\\d+)</color>: hello all\n<color=#a0d0ff>\\1</color>: team only\n"
				+ "<color=#a0d0ff>(?!\\1</)Tester\\d+</color>: <color=#1dff81>\\[VAF] </color>Attack the enemy flag!";
			b.WaitFor("communicationText active=True");
			// Group 1 captures a's name from the global line. \1 requires the team line to come
			// from the same sender, and (?!\1</) requires the quick-voice line to come from the
			// other client. Both clients must show all three lines, so the team line reached b on
			// the same team.
			Assert.Matches(lines, b.Output);
			a.Send("wait 1\nshow communicationText");
			a.WaitFor("communicationText active=True");
			Assert.Matches(lines, a.Output);
			Assert.DoesNotContain("[Exception]", a.Output + b.Output);
		}
		TempFolder.Delete(dir);
	}

	// The feedback panel (bug, then suggestion; from the escape menu) and the console's bug/feedback reach the mailer
	// and the log upload; m.log makes the test server save its log.
	[Fact]
	public void BugAndFeedbackReports_ServerSavesLog()
	{
		string dir = TempFolder.Create("menus-reports");
		string serverDir = Path.Combine(dir, "server");
		using (ChildProcess servers = ChildProcess.StartServers(dir, Path.Combine(dir, "up")))
		using (ChildProcess server = StartServer(serverDir, servers, 65432, true))
		using (ChildProcess client = TestClient(Path.Combine(dir, "client"), servers))
		{
			// The client's player name follows the 12-character "playerName: " prefix.
			string name = client.Lines.First(l => l.StartsWith("playerName: ")).Substring(12);
			WeaponsMatch.JoinTeam(client, -600f);
			// The script sends a bug report from the escape menu's feedback panel, then the same
			// panel switched to feedback, then the console's bug, feedback and m.log commands.
			client.Send("key Escape\nwait 0.3\nclick _Manager OnSubmitFeedbackButton\ntype submitFeedbackTitleInput Gun jams\ntype submitFeedbackDescriptionInput It jams\n"
				+ "click _Manager OnSubmitFeedbackSubmitButton\nwait 0.5\nclick _Manager OnSubmitFeedbackButton\nclick submitFeedbackFeedbackToggle Press\n"
				+ "type submitFeedbackTitleInput More maps\ntype submitFeedbackDescriptionInput Please\nclick _Manager OnSubmitFeedbackSubmitButton\n"
				+ "key Escape\nwait 0.3\nkey BackQuote\nwait 0.3\ntype ConsoleInputField bug it broke\nkey Return\nwait 0.3\n"
				+ "type ConsoleInputField feedback nice\nkey Return\nwait 0.3\ntype ConsoleInputField m.log crash test\nkey Return");
			// The log is named after the pilot name the client gave the server, the mails signed with its player name.
			string report = "bugReport_Tester\\d+_";
			// Uploaded logs are named bugReport_, then the pilot name, then the title with spaces
			// turned into underscores: "Gun jams" gives Gun_jams_.
			servers.WaitFor("upload fileToUpload=\"" + report + "Gun_jams_");
			servers.WaitFor("mail subject=\"Gun jams\" message=\"It jams.*Log: https://account.gameaccounts.example/gamelogs/uploads/" + report + "Gun_jams_");
			servers.WaitFor("mail subject=\"New feedback: More maps\" message=\"Please");
			servers.WaitFor("upload fileToUpload=\"" + report + "it_broke_");
			servers.WaitFor("mail subject=\"New feedback submitted by: " + Regex.Escape(name) + "\" message=\"Description: nice");
			string logs = Path.Combine(serverDir, "logs");
			Func<string> saved = () => Directory.Exists(logs) ? string.Join(",", Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(n => n)) : "";
			// Polls up to 100 times at 100 ms, about 10 s, for three saved logs. An empty result
			// still splits into one part, so the loop keeps waiting.
			for (int i = 0; i < 100 && saved().Split(',').Length < 3; i++) Thread.Sleep(100);
			// Sorted, the three logs line up as the panel's report, the console's report, then the
			// m.log save.
			Assert.Matches("^log_" + report + "Gun_jams_[^,]*,log_" + report + "it_broke_[^,]*,log_crash_test_[^,]*$", saved());
		}
		TempFolder.Delete(dir);
	}

	[Fact]
	public void Console_TildeOpens_CommandsDoTheirJob()
	{
		using (GameWorld w = ClientWithConsole())
		{
			List<string> logged = new List<string>();
			// Log messages are collected so the irc command can be checked below.
			Application.logMessageReceived += (m, st, t) => logged.Add(m);
			Assert.Contains("zerogstabilization to turn zero g stabilization on or off", Command(w, "help"));
			string[,] cases =
			{
				{ "fov 100", "Field of view set to 100" }, { "mousesensitivity 1.5", "Mouse sensitivity set to 1.5" }, { "mousemode 2", "Mouse mode updated" },
				{ "rollspeed 7", "Changed roll speed" }, { "volume 0.5", "Changed volume to 0.5" }, { "maxfps 60", "New max FPS: 60" },
				{ "showfps 0", "FPS display disabled" }, { "shadows 1", "Shadow quality set to 1" }, { "hdr 0", "HDR disabled" },
				{ "blurhud 1", "HUD Blur enabled" }, { "niceshaders 1", "Nice shaders enabled" }, { "zerogstabilization on", "Zero G Stabilization Enabled" },
				{ "irc hello there", "Sent msg: hello there " }, { "m.start", "Beginning match" }, { "m.end", "Ending match" },
				{ "m.challenge", "Toggling challenge mode" }, { "bug it broke", "Thanks for the bug report!" }, { "feedback nice", "Thanks for the feedback!" },
				{ "kill", "Killed yourself" }, { "bogus", "Command bogus not found" },
			};
			for (int i = 0; i < cases.GetLength(0); i++)
				Assert.Equal(cases[i, 1], Command(w, cases[i, 0]));
			// One string covers all applied values: FOV 100, mouse mode 2, volume 0.5, 60 FPS, the
			// FPS display off (Inactive), HDR off (bloom disabled), HUD blur on, nice shaders on
			// (simple shaders off) and stabilization on.
			Assert.Equal("100 2 0.5 60 Inactive False True False True", Menu.localPlayer.normCam.fieldOfView + " " + PlayerPrefs.GetInt("MouseMode") + " "
				+ AudioListener.volume + " " + Application.targetFrameRate + " " + GameObject.Find("StatsMonitor").GetComponent<StatsMonitor.StatsMonitor>().Mode + " "
				+ Menu.bloomScript.enabled + " " + Menu.blurScript.enabled + " " + Menu.lightingDirector.useSimpleShaders + " " + MenuManager.stabalized);
			Assert.Contains("IRC: hello there ", logged);
			// m.log from a client answers with the file the server will save, its arguments joined
			// by underscores.
			Assert.StartsWith("Server will save log_a_b_", Command(w, "m.log a b"));
			// loss and lag answer only in test builds. The static latency and loss values are
			// reset afterwards so they do not carry into later tests.
			Sys.buildType = Sys.BuildType.testClient;
			Assert.Equal("Simulated packet loss set to 5%", Command(w, "loss 5"));
			Assert.Equal("Simulated latency set to 80ms", Command(w, "lag 80"));
			Assert.Equal(80, Dbug._simulatedLatency);
			Dbug._simulatedPacketLoss = Dbug._simulatedLatency = 0;
			string ini = Ini(w);
			// The applied console settings are also saved to config.ini.
			foreach (string line in new[] { "FieldOfView = 100", "MouseSensitivity = 1.5", "RollSpeed = 7", "Volume = 0.5", "MaxFPS = 60",
				"ShowFPS = 0", "ShadowQuality = 1", "HDR = 0", "BlurHUD = 1", "NiceShaders = 1" })
				Assert.Contains(line, ini);
			Assert.Equal("Quitting", Command(w, "quit"));
			Assert.True(EngineLoop.QuitRequested);
		}
	}

	// Each command's answer to a bad value; nothing is applied.
	[Fact]
	public void ConsoleCommands_BadValues_GetTheirMessages()
	{
		using (GameWorld w = ClientWithConsole())
		{
			// A snapshot of config.ini, compared at the end to show that no bad value was saved.
			string before = Ini(w);
			// Each row holds a command and its exact answer. Limits such as 0.1 to 20 for roll
			// speed and 0.0 to 1.0 for volume appear in the messages. connect with an address is
			// refused because this plain client has no logged-in account.
			string[,] cases =
			{
				{ "fov 500", "invalid field of view value" },
				{ "mousesensitivity x", "invalid argument" }, { "mousemode x", "invalid argument" },
				{ "rollspeed 50", "Invalid. Must be between 0.1 and 20" }, { "rollspeed", "Invalid argument" },
				{ "volume 2", "Value needs to be between 0.0 and 1.0" }, { "volume x", "Invalid value given" }, { "volume", "No value given to change volume" },
				{ "maxfps 10", "invalid framerate given" }, { "maxfps", "no max framerate provided" },
				{ "showfps 3", "Invalid argument" }, { "shadows 9", "Invalid argument" }, { "hdr 5", "Invalid argument" },
				{ "blurhud 7", "Invalid argument" }, { "niceshaders 9", "Invalid argument" },
				{ "zerogstabilization maybe", "invalid argument" }, { "irc", "no msg provided" }, { "connect", "no ip provided" },
				{ "connect 127.0.0.1 42001", "please log in first" },
				{ "loss 5", "only available in test builds" }, { "lag 5", "only available in test builds" },
			};
			for (int i = 0; i < cases.GetLength(0); i++)
				Assert.Equal(cases[i, 1], Command(w, cases[i, 0]));
			// In a test build, loss and lag get past the build check and reach their argument
			// checks. Non-numbers, a negative loss and a missing value are refused, and nothing is
			// written to PlayerPrefs.
			Sys.buildType = Sys.BuildType.testClient;
			Assert.Equal("invalid arg", Command(w, "loss x"));
			Assert.Equal("invalid arg", Command(w, "lag abc"));
			Assert.False(PlayerPrefs.HasKey("SimulatedPacketLoss") || PlayerPrefs.HasKey("SimulatedLatency"));
			Assert.Equal("invalid arg", Command(w, "loss -1"));
			Assert.Equal("invalid arg", Command(w, "lag"));
			Assert.Equal(before, Ini(w));
			// The refused "maybe" leaves stabilization off.
			Assert.False(MenuManager.stabalized);
		}
	}

	[Fact]
	public void SettingsApplyAndSave_KeyBindingSavedAndUsed_ResetToDefaults()
	{
		using (GameWorld w = PlainClient())
		{
			MenuManager menu = Menu;
			menu.OnSettingsButton();
			w.Frames(1);
			// The verbs drive the settings panel's own controls: sliders are set by value, input
			// fields are typed and submitted, and toggles are pressed.
			foreach (string verb in new[] { "click settingsFovSlider set_value 100", "type settingsMouseSensitivityInputField 2",
				"click settingsMouseSensitivityInputField HostSubmit", "click settingsAntiAliasSlider set_value 3", "click settingsTextureResSlider set_value 0",
				"click SettingsVsyncToggle Press", "click SettingsMotionBlurToggle Press", "click SettingsAnisotropicFilteringToggle Press",
				"type settingsResolutionX 800", "type settingsResolutionY 600", "click _Manager OnApplyResolutionButton" })
				HostProgram.RunVerb(verb);
			// Expected: the FOV field and camera at 100, the sensitivity slider at 2 from the
			// submitted field, anti-aliasing slider 3 giving 8 samples, texture slider 0 shown as
			// 1/4 Res, and vsync 0 and anisotropic filtering off after their toggles.
			Assert.Equal("100 100 2 8 1/4 Res 0 Disable", menu.settingsFovInputField.text + " " + menu.localPlayer.fovCam.fieldOfView + " " + menu.settingsMouseSensitivitySlider.value
				+ " " + QualitySettings.antiAliasing + " " + menu.settingsCurrentTextureResText.text + " " + QualitySettings.vSyncCount + " " + QualitySettings.anisotropicFiltering);
			// The resolution change finishes over several frames and ends with this message.
			Assert.True(w.RunUntil(() => menu.settingsErrorText.text == "Resolution successfully set and rendertexture is rebuilt!", 400));
			Assert.Equal(800, Screen.width);
			string ini = Ini(w);
			foreach (string line in new[] { "FieldOfView = 100", "MouseSensitivity = 2", "AntiAliasing = 8", "TextureQuality = 0", "Vsync = 0",
				"MotionBlur = 0", "AnisotropicFiltering = 0", "ResolutionX = 800", "ResolutionY = 600" })
				Assert.Contains(line, ini);
			foreach (string verb in new[] { "type settingsFovInputField 200", "click settingsFovInputField HostSubmit" }) HostProgram.RunVerb(verb);
			Assert.Equal("FOV has to be between 70 and 110", menu.settingsErrorText.text);

			// Rebind Forward: the row's set button, the click's mouse release, then the new key.
			menu.OnControlSettingsButton();
			w.Frames(1);
			ControlSettingsEntry forward = menu.controlEntries[0];
			HostProgram.RunVerb("click Control_MoveForward/setButton Press");
			Assert.Equal("Press any key or button", forward.bindDisplayText.text);
			// The mouse release of the click is not taken as the binding; the next key, K, is.
			HostProgram.RunVerb("key Mouse0");
			w.Frames(3);
			HostProgram.RunVerb("key K");
			w.Frames(2);
			Assert.Equal("K K", PlayerPrefs.GetString("Bind_MoveForward") + " " + forward.bindDisplayText.text);
			// Into the flight by the test build's offline key, then out of the challenge list it opens.
			Sys.buildType = Sys.BuildType.testClient;
			HostProgram.RunVerb("key Alpha9");
			w.Frames(5);
			HostProgram.RunVerb("key Escape");
			w.Frames(5);
			Assert.True(menu.UIHeadsUpDisplayPanel.activeSelf);
			// Holding K now moves the player forward and holding W no longer does, so the game
			// reads the saved binding.
			Input.HostSetKey(KeyCode.K, true);
			w.Frames(2);
			Assert.True(menu.localPlayer.inputMoveForward);
			Input.HostSetKey(KeyCode.K, false);
			Input.HostSetKey(KeyCode.W, true);
			w.Frames(2);
			Assert.False(menu.localPlayer.inputMoveForward);

			menu.OnResetDefaultControlsButton();
			// Reset restores W in PlayerPrefs, on the row's display and in the live input binding.
			Assert.Equal("W W W", PlayerPrefs.GetString("Bind_MoveForward") + " " + forward.bindDisplayText.text + " " + cInput.GetText("MoveForward"));
		}
	}

	// Chat lines reach the HUD when global or from the local team.
	[Fact]
	public void ChatTeamFilter()
	{
		using (GameWorld w = PlainClient())
		{
			MenuManager menu = Menu;
			menu.localPlayer.playerTeam = 1;
			// Entries are serialized as they would arrive from the network; the local player is on
			// team 1.
			Func<int, string, bool, byte[]> entry = (team, text, global) =>
				NetworkSerializer.sClass(new MenuManager.CommunicationEntry(team, "Ann", text, global), typeof(MenuManager.CommunicationEntry));
			menu.CommunicationEvent(entry(2, "enemy team line", false));
			menu.CommunicationEvent(entry(2, "enemy global line", true));
			menu.CommunicationEvent(entry(1, "own team line", false));
			w.Frames(1);
			string shown = menu.hudMgr.communicationText.text;
			// A team line from team 2 is dropped, a global line from team 2 is shown with the
			// [Global] prefix, and a team line from team 1 is shown.
			Assert.DoesNotContain("enemy team line", shown);
			Assert.Contains("[Global] <color=#ff4500>Ann</color>: enemy global line", shown);
			Assert.Contains("<color=#a0d0ff>Ann</color>: own team line", shown);
		}
	}

	[Fact]
	public void ServerList_VersionFilter()
	{
		using (GameWorld w = PlainClient())
		{
			// A server's comment must equal the build version without its last part for the server
			// to be listed.
			string version = PRIRITIX_Utilities.GetVersionWithoutLast(Sys.buildVersion).ToString();
			HostData same = new HostData { gameName = "Same", ip = new[] { "127.0.0.1" }, port = 42010, comment = version };
			HostData other = new HostData { gameName = "Other", ip = new[] { "127.0.0.1" }, port = 42011, comment = "0.9" };
			Func<HostData[], IEnumerable<string>> listed = hosts =>
			{
				Menu.BuildServerList(hosts);
				w.Frames(1);
				return Menu.serverScrollList.GetComponentsInChildren<ServerListItem>(true).Select(i => i.serverNameText.text);
			};
			Assert.Equal(new[] { "Same" }, listed(new[] { other, same }));
			Assert.Empty(listed(new[] { other }));
			// An empty list shows the no-servers message.
			Menu.BuildServerList(new HostData[0]);
			Assert.Equal("No servers found", Menu.serverListStatusText.text);
		}
	}

	// m.log saves the server's log for an admin, for anyone on a test server, and for nobody else.
	[Fact]
	public void SaveLog_AdminCheck()
	{
		using (GameWorld w = PlainClient())
		{
			MenuManager menu = Menu;
			// Only the first name is an admin; the connected clients get ids 1 and 2 in list
			// order.
			menu.combatMgr.adminMgr.adminNames = new[] { "Ann" };
			NetworkTrafficManager.connectedClients = new[] { "Ann", "Bob" }.Select((name, i) =>
				new NetworkTrafficManager.ClientInfo(new NetworkPlayer()) { id = i + 1, pilotName = name }).ToList();
			// The header id names the requesting client, and the payload is the name of the log.
			Func<int, string, NetworkTrafficManager.PackageWithHeader> request = (id, name) =>
				new NetworkTrafficManager.PackageWithHeader(new NetworkTrafficManager.RPCHeader(id), NetworkSerializer.sString(name));
			Sys.buildType = Sys.BuildType.server;
			// In a server build the non-admin id 2 is refused and admin id 1 gets its log saved.
			// In a test server build id 2 is served too, so exactly two files result.
			menu.AdminAttemptToSaveLog(request(2, "by_bob"));
			menu.AdminAttemptToSaveLog(request(1, "by_ann"));
			Sys.buildType = Sys.BuildType.testServer;
			menu.AdminAttemptToSaveLog(request(2, "bob_on_test"));
			Assert.Equal(new[] { "log_bob_on_test.txt", "log_by_ann.txt" }, Directory.GetFiles(w.File("logs")).Select(Path.GetFileName).OrderBy(n => n));
		}
	}
}
