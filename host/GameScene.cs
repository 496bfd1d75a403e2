// The game scene `_MultiplayerMap` as the saved Unity scene held it: managers, HUD and menus, the local
// pilot and the player prefab, flags and stands, spawns, gravity zones, cameras, loadout prefabs and
// the Resources entries. Fields the code relies on are wired here; SceneTools.Fill blanks the rest.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Builds the multiplayer game scene in code, with its managers, cameras, HUD panels, key
	/// bindings, flags, spawns and level volumes. BuildGame first calls GameAssets, which makes the
	/// weapon, equipment, deployable, challenge and pilot prefabs once and registers build entries
	/// and challenges in Resources. BuildGame then instantiates the local pilot from the cached
	/// playerPrefab and wires every other object to it. Each object is made with SceneTools.Obj or
	/// Prefab and its relied-on fields are assigned by hand. SceneTools.Fill then supplies only
	/// what is still unset, so explicit wiring must come before the Fill call that covers that
	/// object.
	/// </summary>
	static GameObject playerPrefab;
	/// <summary>
	/// Becomes true once the exception-trace log handler is attached, so later BuildGame calls in
	/// the same process never add a second handler.
	/// </summary>
	static bool traced;

	// Key bindings of the scene's InputManager (id, menu text, default key).
	static readonly string[,] Bindings =
	{
		{ "MoveForward", "Forward", "W" }, { "MoveBackward", "Backward", "S" }, { "MoveLeft", "Left", "A" },
		{ "MoveRight", "Right", "D" }, { "MoveUp", "Up / Jump", "Space" }, { "MoveDown", "Down", "LeftControl" },
		{ "RollLeft", "Roll Left", "Q" }, { "RollRight", "Roll Right", "E" }, { "Spinning", "Spin", "LeftAlt" },
		{ "Stop", "Brake", "LeftShift" }, { "ToggleSpider", "Spider Mode", "F" }, { "PrimaryFire", "Primary Fire", "Mouse0" },
		{ "SecondaryFire", "Secondary Fire", "Mouse1" }, { "WeaponSlot1", "Weapon 1", "Alpha1" }, { "WeaponSlot2", "Weapon 2", "Alpha2" },
		{ "WeaponSlot3", "Equipment 1", "Alpha3" }, { "WeaponSlot4", "Equipment 2", "Alpha4" }, { "SelectHeld", "Held Flag", "Alpha5" },
		{ "WeaponSlotSelectUp", "Next Weapon", "Mouse Wheel Up" }, { "WeaponSlotSelectDown", "Previous Weapon", "Mouse Wheel Down" },
		{ "Reload", "Reload", "R" }, { "Burst", "Burst", "G" }, { "ReadyUp", "Ready Up", "F4" },
		{ "RestartChallenge", "Restart Challenge", "Return" }, { "MenuTilde", "Console", "BackQuote" }, { "MenuScore", "Scoreboard", "Tab" },
		{ "MenuLoadout", "Loadout", "L" }, { "GlobalChat", "Global Chat", "Y" }, { "TeamChat", "Team Chat", "U" }, { "OpenVGS", "Voice Commands", "V" },
	};

	// MenuManager's panels and the UI fields each holds (the rest of its UI lands under _Manager).
	static readonly string[][] Panels =
	{
		new[] { "UILoginPanel", "errorText", "loginUsernameInputField", "loginPasswordInputField", "rememberLoginPassword" },
		new[] { "UIConnectPanel", "serverScrollList", "serverListStatusText", "toggleLAN", "connectionErrorText", "currentServerNameText", "serverBrowserUsernameText", "challengeMenuButton", "clickToUpdateButton" },
		new[] { "UIEscapeMenuPanel", "openGuideButton", "debugLogButton" },
		new[] { "UISettingsPanel", "settingsErrorText", "settingsResolutionX", "settingsResolutionY", "settingsFullScreenToggle", "settingsFovInputField", "settingsFovSlider",
			"settingsMouseSensitivityInputField", "settingsMouseSensitivitySlider", "settingsAntiAliasSlider", "settingsCurrentAntiAliasText", "settingsTextureResSlider",
			"settingsCurrentTextureResText", "SettingsMotionBlurToggle", "SettingsVsyncToggle", "SettingsAnisotropicFilteringToggle" },
		new[] { "UIControlSettingsPanel" },
		new[] { "UISubmitFeedbackPanel", "submitFeedbackToggleGroup", "submitFeedbackBugToggle", "submitFeedbackFeedbackToggle", "submitFeedbackTitleInput", "submitFeedbackDescriptionInput", "submitFeedbackSubmitButtonText" },
		new[] { "HeadsUpDisplayPanel", "chatInputPanel", "chatInputField", "chatLabel" },
		new[] { "UIConsolePanel", "ConsoleInputField", "ConsoleDisplayInputField", "consoleDisplayText", "consoleTabConsole", "consoleTabDebugLog", "consoleScrollBar" },
		new[] { "UIScorePanel", "scoreTeamLabel1", "scoreTeamLabel2", "friendlyScorePanel", "enemyScorePanel", "readyUI", "readyStatusText", "preGameTeamSelectSubMenu" },
		new[] { "UIPreGamePanel" },
		new[] { "UILoadoutPanel", "changeLoadoutButton", "quickRespawnButton", "respawnSubMenu", "loadoutBuyAttackBurstButton", "loadoutBuySpeedBurstButton", "loadoutBuyDefenseBurstButton", "loadoutBurstCostText", "currentCreditsLabel",
			"loadoutStageText", "changeLoadoutPriceLabel", "quickRespawnPriceLabel", "loadoutMenuErrorText", "loadoutBurstStageNumber1", "loadoutBurstStageNumber2",
			"loadoutBurstStageNumber3", "loadoutRespawnButton", "loadoutRespawnTimerText" },
		new[] { "UILoadoutEquippableSelectionPanel", "loadoutSelectionWeaponHub", "loadoutSelectionEquipmentHub", "loadoutEquippableScreenTitleText" },
		new[] { "UIWelcomePanel" },
		new[] { "UIPostGamePanel", "friendlyPostGamePanel", "enemyPostGamePanel", "postGameScreenTitleText" },
		new[] { "UIChallengeBrowserPanel", "challengeScrollList" },
		new[] { "UIExpoLoginPanel" },
	};

	/// <summary>
	/// Order matters: WeaponPrefabs reads the built prefabs by fixed index (0 Butter, 1 Thunder, 2
	/// OrbitalBlade, 3 RocketLauncher), and PilotPrefab starts the pilot with indices 0 and 1 of
	/// this array.
	/// </summary>
	static readonly Type[] Weapons = { typeof(Butter), typeof(Thunder), typeof(OrbitalBlade), typeof(RocketLauncher) };
	/// <summary>
	/// Same index rule as Weapons: EquipmentPrefabs reads 0 Healer, 1 Shield, 2 Grapple, 3
	/// SpeedGateDeployer, and the pilot starts holding Healer and Shield.
	/// </summary>
	static readonly Type[] Equipment = { typeof(Healer), typeof(Shield), typeof(Grapple), typeof(SpeedGateDeployer) };

	/// <summary>
	/// Creates the whole scene in a fixed order: shared assets, then managers, pilot, cameras, UI,
	/// bindings, gameplay objects and level. After that come the Fill passes and the challenge
	/// prefab tweaks, and menu wiring is last. Many later steps read fields set by earlier ones, so
	/// reordering blocks can leave references null.
	/// </summary>
	static void BuildGame()
	{
		// Must run first: it creates playerPrefab, which the Instantiate below copies, and the
		// SceneTools.Parts entries the later Fill calls use.
		GameAssets();
		// Copies the master server's static LAN announce info into the broadcast service before
		// the managers are created.
		LANBroadcastService.AnnounceInfo = MasterServerManager.LanAnnounceInfo;
		// SCENE_TRACE=1: exception stack traces on the console, and the script references left null (SceneTools).
		if (Environment.GetEnvironmentVariable("SCENE_TRACE") != null && !traced) { traced = true; Application.logMessageReceived += (m, st, t) => { if (t == LogType.Exception) Console.WriteLine(st); }; }

		// Managers. Component order is the order of their Awake calls.
		GameObject manager = SceneTools.Obj("_Manager", null, typeof(AudioSource), typeof(Sys), typeof(LogManager), typeof(NetSyncer),
			typeof(NetworkTrafficManager), typeof(UDPManager), typeof(CombatManager), typeof(SpawnDirector), typeof(MenuManager),
			typeof(ConsoleManager), typeof(InputManager), typeof(CameraComposer), typeof(AccountManager), typeof(LeaderboardManager),
			typeof(AdminManager), typeof(MasterServerManager), typeof(LANBroadcastService), typeof(MatchAudioManager), typeof(VGS));
		// The manager's NetSyncer gets id 0 and owner 0, and the next lines hand this same
		// component to NetworkTrafficManager as its primaryNetSyncer, set by field name.
		manager.GetComponent<NetSyncer>().id = 0;
		manager.GetComponent<NetSyncer>().owner = 0;
		NetworkTrafficManager ntm = manager.GetComponent<NetworkTrafficManager>();
		SceneTools.Set(ntm, "primaryNetSyncer", manager.GetComponent<NetSyncer>());
		CombatManager combat = manager.GetComponent<CombatManager>();
		MenuManager menu = manager.GetComponent<MenuManager>();
		InputManager input = manager.GetComponent<InputManager>();
		CameraComposer composer = manager.GetComponent<CameraComposer>();
		SpawnDirector spawns = manager.GetComponent<SpawnDirector>();

		// The local pilot: a copy of the player prefab, as the saved scene held it.
		GameObject player = (GameObject)UnityEngine.Object.Instantiate(playerPrefab);
		// Renamed because Unity's Instantiate appends "(Clone)" to the copy's name.
		player.name = "Player";
		PlayerManager pilot = player.GetComponent<PlayerManager>();

		// Cameras outside the pilot.
		GameObject skybox = SceneTools.Obj("SkyboxCam", null, typeof(Camera), typeof(SkyboxCam), typeof(LocalCameraManager));
		// The skybox camera follows the pilot's NormCam transform, which PilotPrefab created under
		// the aim pivot.
		skybox.GetComponent<SkyboxCam>().target = pilot.normCam.transform;
		skybox.GetComponent<LocalCameraManager>().isSkyboxCam = true;
		pilot.skyboxCam = skybox.GetComponent<Camera>();
		GameObject death = SceneTools.Obj("DeathCam", null, typeof(Camera), typeof(AudioListener));
		pilot.deathCam = death.GetComponent<Camera>();
		pilot.deadAudioListener = death.GetComponent<AudioListener>();
		GameObject uiCam = SceneTools.Obj("UICamera", null, typeof(Camera));
		composer.uiCamera = uiCam.GetComponent<Camera>();
		composer.skyboxCam = skybox.GetComponent<SkyboxCam>();
		// Cameras the composer drives while alive; the dead set swaps the pilot's own cameras for
		// the separate DeathCam, keeping the skybox camera in both.
		composer.gameplayCameras = new[] { pilot.skyboxCam, pilot.normCam, pilot.fovCam, pilot.viewCam };
		composer.deadCameras = new[] { pilot.skyboxCam, pilot.deathCam };
		pilot.cameraComposer = composer;
		menu.uiCamGO = uiCam;
		menu.cameraComposer = composer;
		// A separate camera tagged MainCamera, so lookups by that tag find this object and not one
		// of the pilot's cameras.
		SceneTools.Obj("MainCamera", null, typeof(Camera)).tag = "MainCamera";

		// HUD and menus.
		GameObject hud = SceneTools.Obj("_HUD", null, typeof(Camera), typeof(AudioSource), typeof(HUDManager));
		HUDManager hudMgr = hud.GetComponent<HUDManager>();
		GameObject canvas = SceneTools.Obj("Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(TooltipManager));
		hudMgr.canvasScaler = canvas.GetComponent<CanvasScaler>();
		canvas.GetComponent<TooltipManager>().tooltipUI = SceneTools.Obj("TooltipUI", canvas.transform, typeof(RectTransform), typeof(TooltipUI)).GetComponent<TooltipUI>();
		// Tooltip UI and dialog panel sit under the Canvas, so they share the CanvasScaler that
		// HUDManager also holds.
		menu.dialogController = SceneTools.Obj("DialogPanel", canvas.transform, typeof(RectTransform), typeof(DialogController)).GetComponent<DialogController>();
		menu.ViewCamMotionBlurGO = pilot.viewCam.gameObject;
		SceneTools.Obj("EventSystem", null, typeof(EventSystem), typeof(StandaloneInputModule));
		// Looks the EventSystem up by name right after creating it under that name.
		menu.eventSys = GameObject.Find("EventSystem").GetComponent<EventSystem>();
		// Each Panels row is a MenuManager field name followed by the UI fields placed under that
		// panel. Example: the UIScorePanel row yields a panel object stored in menu.UIScorePanel
		// plus seven fields filled under it. A one-entry row such as UIWelcomePanel gets an empty
		// field list.
		foreach (string[] panel in Panels)
		{
			GameObject go = SceneTools.Obj(panel[0], canvas.transform, typeof(RectTransform), typeof(Image));
			// The HUD row is named HeadsUpDisplayPanel in the table but stored in MenuManager's
			// UIHeadsUpDisplayPanel field; every other row's name is its field name.
			SceneTools.Set(menu, panel[0] == "HeadsUpDisplayPanel" ? "UIHeadsUpDisplayPanel" : panel[0], go);
			// Drops the panel name (element 0) so only the UI field names are passed to FillUnder.
			string[] fields = new string[panel.Length - 1];
			Array.Copy(panel, 1, fields, 0, fields.Length);
			SceneTools.FillUnder(menu, go.transform, fields);
		}
		// Only valid after the loop, which assigned these panel fields through SceneTools.Set.
		Transform hudPanel = menu.UIHeadsUpDisplayPanel.transform, loadout = menu.UILoadoutPanel.transform, score = menu.UIScorePanel.transform;
		// Five HUD blocks, one per held slot; index 4 matches the fifth slot that PilotPrefab
		// fills with the equipped flag.
		hudMgr.loadoutBlocks = SceneTools.Many<EquippableBlockHUD>("LoadoutBlock", 5, hudPanel);
		// The flag's block (slot 5) sits in a frame of its own, which SetFlagHUD shows and hides.
		hudMgr.loadoutBlocks[4].transform.SetParent(SceneTools.Obj("FlagBlockFrame", hudPanel, typeof(RectTransform)).transform, false);
		hudMgr.atkToggles = SceneTools.Many<Toggle>("AtkToggle", 4, hudPanel);
		hudMgr.spdToggles = SceneTools.Many<Toggle>("SpdToggle", 4, hudPanel);
		hudMgr.defToggles = SceneTools.Many<Toggle>("DefToggle", 4, hudPanel);
		SceneTools.Place(hudMgr, hudPanel, "speedDeltaIndicator", "testNameTag", "teamOneFlagFieldIcon", "teamOneFlagMarkIcon", "teamOneFlagStandFieldIcon",
			"teamTwoFlagFieldIcon", "teamTwoFlagMarkIcon", "teamTwoFlagStandFieldIcon");
		// These toggles get an extra Image, which the next line makes their target graphic so
		// their state has something to draw on.
		menu.loadoutMaxBurstToggles = SceneTools.Many<Toggle>("MaxBurstToggle", 3, loadout, typeof(Image));
		foreach (Toggle t in menu.loadoutMaxBurstToggles) t.targetGraphic = t.GetComponent<Image>();
		menu.loadoutBurstAttackToggles = SceneTools.Many<Toggle>("BurstAttackToggle", 4, loadout);
		menu.loadoutBurstSpeedToggles = SceneTools.Many<Toggle>("BurstSpeedToggle", 4, loadout);
		menu.loadoutBurstDefenseToggles = SceneTools.Many<Toggle>("BurstDefenseToggle", 4, loadout);
		// Four slot buttons, one per weapon and equipment slot; the flag slot has no loadout
		// entry.
		menu.loadoutCurrentSlots = SceneTools.Many<EquippableBlock>("LoadoutSlot", 4, loadout, typeof(Button));
		// Five ready icons per side.
		menu.friendlyReadyIcons = SceneTools.Many<ReadyCheckbox>("FriendlyReady", 5, score);
		menu.enemyReadyIcons = SceneTools.Many<ReadyCheckbox>("EnemyReady", 5, score);

		// Key bindings and their rows in the controls menu.
		input.inputs = new InputManager.InputEntry[Bindings.GetLength(0)];
		// controlEntries is index-aligned with input.inputs; row i of the controls menu is named
		// from the same binding id, e.g. Control_MoveForward for row 0.
		menu.controlEntries = new ControlSettingsEntry[input.inputs.Length];
		for (int i = 0; i < input.inputs.Length; i++)
		{
			input.inputs[i] = new InputManager.InputEntry { inputId = Bindings[i, 0], inputDisplay = Bindings[i, 1], inputKey = Bindings[i, 2] };
			GameObject row = SceneTools.Obj("Control_" + Bindings[i, 0], menu.UIControlSettingsPanel.transform, typeof(RectTransform), typeof(ControlSettingsEntry));
			menu.controlEntries[i] = row.GetComponent<ControlSettingsEntry>();
		}

		// Pilot wiring into the managers.
		combat.localPlayerGameObject = player;
		menu.localPlayer = pilot;
		menu.playerPrefab = playerPrefab;
		menu.loadoutMgr = pilot.loadoutMgr;
		// Reads the text that FillUnder placed under UILoadoutPanel, so this line must stay after
		// the panel loop.
		pilot.loadoutMgr.loadoutMenuErrorText = menu.loadoutMenuErrorText;
		menu.burstMgr = pilot.burstMgr;
		hudMgr.playerMgr = pilot;
		hudMgr.burstMgr = pilot.burstMgr;
		input.playerMgr = pilot;
		input.weaponMgr = pilot.weaponMgr;

		// Flags and their stands at the markers FlagEntity<stage><a: team one, b: team two>. A flag is named "Flag" (a carrier
		// finds it so under its renderer); its trigger sphere takes touches, the smaller solid one (physCollider) is on only in flight.
		string[] flagFields = { "teamOneFlag_stage1", "teamOneFlag_stage2", "teamOneFlag_stage3", "teamTwoFlag_stage1", "teamTwoFlag_stage2", "teamTwoFlag_stage3" };
		// Six flags, three stages per team. Example: i = 4 gives stage 2, id "2b" and team 2, with
		// the stand at (400, 0, 0). i = 0 gives stage 1, id "1a" and team 1, at (-400, 0, -300).
		for (int i = 0; i < 6; i++)
		{
			int stage = i % 3 + 1;
			string id = stage + (i < 3 ? "a" : "b");
			Vector3 at = new Vector3(i < 3 ? -400f : 400f, 0f, (stage - 2) * 300f);
			GameObject stand = SceneTools.Obj("FlagStand" + id, null, typeof(AudioSource), typeof(FlagStand));
			stand.transform.position = at;
			FlagStand fs = stand.GetComponent<FlagStand>();
			fs.triangles = new Transform[3];
			// Each stand gets three Triangle children with mesh components, stored in its
			// triangles array.
			for (int t = 0; t < 3; t++) fs.triangles[t] = SceneTools.Obj("Triangle" + t, stand.transform, typeof(MeshFilter), typeof(MeshRenderer)).transform;
			// The FlagEntity marker sits 10 units above its stand.
			SceneTools.Obj("FlagEntity" + id, null).transform.position = at + Vector3.up * 10f;
			// Two SphereColliders are added to the same object, so GetComponents returns them in
			// the order added. Index 0 becomes the 5-unit trigger and index 1 becomes
			// physCollider.
			GameObject flagGo = SceneTools.Obj("Flag", null, typeof(Rigidbody), typeof(SphereCollider), typeof(SphereCollider), typeof(NetSyncer), typeof(Flag));
			flagGo.layer = LayerManager.flagInt;
			SphereCollider[] spheres = flagGo.GetComponents<SphereCollider>();
			spheres[0].isTrigger = true;
			spheres[0].radius = 5f;
			Flag flag = flagGo.GetComponent<Flag>();
			flag.stage = stage;
			flag.teamId = i < 3 ? 1 : 2;
			flag.flagStand = fs;
			flag.physCollider = spheres[1];
			// flagFields is ordered so index i matches the team and stage computed for this i.
			SceneTools.Set(combat, flagFields[i], flag);
		}

		// Spawns: PlayerSpawn_Stage<stage><A: team one, B: team two>.
		string[] spawnFields = { "stageOneSpawnsTeam", "stageTwoSpawnsTeam", "stageThreeSpawnsTeam" };
		// Six spawn points, one per stage and team. Example: stage 2, team 2 is
		// PlayerSpawn_Stage2B at (600, 50, 0), stored as a one-element array in
		// stageTwoSpawnsTeamTwo.
		for (int stage = 1; stage <= 3; stage++)
		{
			for (int team = 1; team <= 2; team++)
			{
				GameObject go = SceneTools.Obj("PlayerSpawn_Stage" + stage + (team == 1 ? "A" : "B"), null, typeof(PlayerSpawn));
				go.transform.position = new Vector3(team == 1 ? -600f : 600f, 50f, (stage - 2) * 300f);
				PlayerSpawn spawn = go.GetComponent<PlayerSpawn>();
				// Begin sits at the spawn's origin and End 50 units ahead on local z. The linear
				// acceleration curve runs from 0 to 1 over the same 0..1 span.
				spawn.beginT = SceneTools.Obj("Begin", go.transform).transform;
				spawn.endT = SceneTools.Obj("End", go.transform).transform;
				spawn.endT.localPosition = new Vector3(0f, 0f, 50f);
				spawn.accelerationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
				SceneTools.Set(spawns, spawnFields[stage - 1] + (team == 1 ? "One" : "Two"), new[] { spawn });
			}
		}

		// Level: a floor, a gravity zone with a transition at its edge, a spider surface.
		GameObject floor = SceneTools.Obj("Floor", null, typeof(BoxCollider), typeof(MeshRenderer));
		floor.transform.position = new Vector3(0f, -100f, 0f);
		floor.GetComponent<BoxCollider>().size = new Vector3(4000f, 2f, 4000f);
		// The zone is 50 high over the floor (a full jump leaves it); the transition is a slab at its top, entered downwards.
		GameObject zone = SceneTools.Obj("GravityZone", null, typeof(BoxCollider), typeof(GravityZoneTrigger));
		zone.layer = LayerManager.normGravZoneVolumeInt;
		// Centred at y = -75 and 50 high, the zone spans y = -100 to -50, from the floor up.
		zone.transform.position = new Vector3(0f, -75f, 800f);
		zone.GetComponent<BoxCollider>().isTrigger = true;
		zone.GetComponent<BoxCollider>().size = new Vector3(400f, 50f, 400f);
		GameObject transition = SceneTools.Obj("GravityTransition", null, typeof(BoxCollider), typeof(GravityTransition));
		transition.layer = LayerManager.transitionTriggersInt;
		// Centred at y = -50 and 10 high, the transition spans -55 to -45, straddling the zone's
		// top face.
		transition.transform.position = new Vector3(0f, -50f, 800f);
		transition.GetComponent<BoxCollider>().isTrigger = true;
		transition.GetComponent<BoxCollider>().size = new Vector3(400f, 10f, 400f);
		transition.GetComponent<GravityTransition>().gravityDirection = Vector3.down;
		transition.GetComponent<GravityTransition>().direction = Vector3.down;
		GameObject spider = SceneTools.Obj("SpiderSurface", null, typeof(BoxCollider), typeof(MeshRenderer), typeof(SpiderSurface));
		// The spider surface is a 200 by 200 slab at z = -800, opposite the gravity zone at z =
		// +800.
		spider.layer = LayerManager.spiderInt;
		spider.transform.position = new Vector3(0f, 0f, -800f);
		spider.GetComponent<BoxCollider>().size = new Vector3(200f, 2f, 200f);
		GameObject particles = SceneTools.Obj("VolumeParticles", null, typeof(ParticleSystem));
		// Tagged so the particle volume can be found by tag.
		particles.tag = "VolumeParticles";

		// Scene services found by name.
		GameObject stats = SceneTools.Obj("StatsMonitor", null, typeof(RectTransform), typeof(StatsMonitor.StatsMonitor), typeof(StatsMonitor.StatsMonitorHelper));
		// The free camera: a rig following the pilot with its own camera (CinemaCam, middle mouse button).
		GameObject cinema = SceneTools.Obj("CinemaCamRig", null, typeof(CinemaCam));
		CinemaCam cinemaCam = cinema.GetComponent<CinemaCam>();
		cinemaCam.cinemaCam = SceneTools.Obj("CinemaCamera", cinema.transform, typeof(Camera)).GetComponent<Camera>();
		// The cinema camera starts 20 units behind its rig; autoZoomRange below runs from -20 to
		// -80.
		cinemaCam.cinemaCam.transform.localPosition = new Vector3(0f, 0f, -20f);
		// CinemaCam takes the pilot's NormCam, HudCam and ViewCam from this pilot instance.
		cinemaCam.playerCam = pilot.normCam; cinemaCam.hudCam = pilot.hudCam; cinemaCam.playerViewCam = pilot.viewCam;
		cinemaCam.autoZoomRange = new Vector2(-20f, -80f);
		GameObject lighting = SceneTools.Obj("_0GlobalLighting", null, typeof(Light), typeof(LightingDirector));
		menu.lightingDirector = lighting.GetComponent<LightingDirector>();
		// Three shadow lights, named ShadowLight1 to ShadowLight3, as children of the global
		// light.
		menu.lightingDirector.shadowLights = new Light[3];
		for (int i = 0; i < 3; i++) menu.lightingDirector.shadowLights[i] = SceneTools.Obj("ShadowLight" + (i + 1), lighting.transform, typeof(Light)).GetComponent<Light>();

		// Runs after all explicit wiring above, so it only supplies fields still unset on these
		// objects and their hierarchies.
		SceneTools.Fill(manager, hud, canvas, player, skybox, lighting, zone, transition, spider, stats);
		// Challenge gates are met by the pilot's linecast on the transition-trigger layer; drones float.
		ChallengeManager challengeMgr = combat.challengeMgrPrefab.GetComponent<ChallengeManager>();
		challengeMgr.gatePrefab.layer = LayerManager.transitionTriggersInt;
		challengeMgr.gatePrefab.GetComponent<BoxCollider>().isTrigger = true;
		challengeMgr.dronePrefab.GetComponent<Rigidbody>().useGravity = false;
		ChallengeDrone drone = challengeMgr.dronePrefab.GetComponent<ChallengeDrone>();
		// Drone tracking speed is 6 to 12, and each hit does 10 player damage at strength 1.
		drone.trackingSpeedRange = new Vector2(6f, 12f);
		drone.damageData.playerDamage = 10f;
		drone.damageData.strength = 1f;
		// Spawns and flags were not among the objects passed to the Fill above, so each gets its
		// own pass. A flag's stand is filled together with it.
		foreach (PlayerSpawn s in UnityEngine.Object.FindObjectsOfType<PlayerSpawn>()) SceneTools.Fill(s.gameObject);
		foreach (Flag f in UnityEngine.Object.FindObjectsOfType<Flag>()) SceneTools.Fill(f.gameObject, f.flagStand.gameObject);
		// Called last, after every Fill, so menu wiring sees completed objects.
		WireMenus(manager, menu);
	}

	// Assets: built once, they outlive scene loads as Unity's assets do.
	static void GameAssets()
	{
		// Both must hold: if either the cached prefab or the registered MGPatcher entry is gone,
		// every asset is built again.
		if (playerPrefab != null && Resources.Load("MGPatcher") != null) return;
		MGPatcherDatabase db = ScriptableObject.CreateInstance<MGPatcherDatabase>();
		db.current_version_string = "1.0.0.0";
		Resources.Register("MGPatcher", db);
		string buildType = Environment.GetEnvironmentVariable("GAME_BUILD_TYPE");
		// An empty or missing GAME_BUILD_TYPE falls back to "Client".
		Resources.Register("BuildType", new TextAsset(string.IsNullOrEmpty(buildType) ? "Client" : buildType));
		Resources.Register("BuildVersion", new TextAsset("1.0.0.0"));
		Resources.Register("BuildDate", new TextAsset("2016-01-01"));

		// Component lists keyed by field name. A field of that name gets an object with these
		// components when filled. Some keys share one array, e.g. nameTagPrefab and
		// genericNameTagPrefab.
		Dictionary<string, Type[]> parts = SceneTools.Parts;
		parts["challengeMgrPrefab"] = new[] { typeof(AudioSource), typeof(ChallengeManager) };
		parts["nameTagPrefab"] = parts["genericNameTagPrefab"] = new[] { typeof(RectTransform), typeof(UINameTag) };
		parts["deployableElementPrefab"] = new[] { typeof(RectTransform), typeof(DeployableHUDElement) };
		parts["damageIndicatorPrefab"] = new[] { typeof(RectTransform), typeof(DirectionalDamageIndicator) };
		parts["damageTextPrefab"] = new[] { typeof(RectTransform), typeof(Text) };
		parts["challengeListItemPrefab"] = new[] { typeof(RectTransform), typeof(ChallengeListItem) };
		parts["serverListItemPrefab"] = new[] { typeof(RectTransform), typeof(ServerListItem) };
		parts["scoreEntryPrefab"] = parts["postGameEntryPrefab"] = new[] { typeof(RectTransform), typeof(ScoreboardEntry) };
		parts["equippableBlockPrefab"] = new[] { typeof(RectTransform), typeof(Button), typeof(EquippableBlock) };
		parts["healGemPrefab"] = new[] { typeof(NetSyncer), typeof(HealGem) };
		parts["gatePrefab"] = new[] { typeof(BoxCollider), typeof(ChallengeGate) };
		parts["dronePrefab"] = new[] { typeof(SphereCollider), typeof(NetSyncer), typeof(Rigidbody), typeof(WaypointNodes), typeof(PhysicsMover), typeof(ChallengeDrone) };
		parts["deployableBuilderPrefab"] = new[] { typeof(DeployableProgressDisplay), typeof(DeployableBuilder) };
		parts["sphereNodePrefab"] = new[] { typeof(SphereCollider), typeof(ShieldSphereNode) };
		parts["chainSpherePrefab"] = new[] { typeof(MeshRenderer), typeof(AudioSource), typeof(ParticleSystem) };
		parts["lightningPrefab"] = new[] { typeof(LineRenderer) };
		parts["projectilePrefab"] = new[] { typeof(SphereCollider), typeof(MeshRenderer), typeof(LineRenderer), typeof(Projectile) };
		parts["shieldColliderG"] = new[] { typeof(SphereCollider) };
		parts["gateText"] = new[] { typeof(MeshRenderer) };
		parts["particleBase"] = new[] { typeof(ParticleSystem) };
		parts["muzzleFlashT"] = parts["heatMeter"] = new[] { typeof(MeshRenderer) };
		parts["healEffectPrefab"] = parts["deathEffectPrefab"] = new[] { typeof(ParticleSystem) };

		// Loadout prefabs: each item with its sound and network identity.
		GameObject[] weapons = Array.ConvertAll(Weapons, t => SceneTools.Prefab(t.Name, typeof(AudioSource), typeof(NetSyncer), t));
		GameObject[] equipment = Array.ConvertAll(Equipment, t => SceneTools.Prefab(t.Name, typeof(AudioSource), typeof(NetSyncer), t));
		// Values are set on the prefabs before they are filled, and both arrays are filled before
		// PilotPrefab copies items from them.
		EquipmentPrefabs(equipment);
		WeaponPrefabs(weapons);
		SceneTools.Fill(weapons);
		SceneTools.Fill(equipment);
		// The pilot prefab is filled only after PilotPrefab has wired its parts and instantiated
		// its held items.
		playerPrefab = PilotPrefab(weapons, equipment);
		SceneTools.Fill(playerPrefab);

		// The tutorial gets two gates (start and end); the race gets four (start, two checkpoints,
		// end) plus an enemy drone.
		ChallengePrefab("Basic Movement", Challenge.ChallengeType.tutorial, 2);
		ChallengePrefab("Race", Challenge.ChallengeType.race, 4);
	}

	// The weapons as their saved prefabs held them: names, clips, fire modes, damage, and a projectile prefab per shot
	// type with its hit and splash effects.
	static void WeaponPrefabs(GameObject[] weapons)
	{
		GameObject hit = SceneTools.Prefab("HitExplosion", typeof(GenericExplosion));
		GameObject splash = SceneTools.Prefab("SplashExplosion", typeof(MeshRenderer), typeof(AudioSource), typeof(FireDissolveExplosion));
		// The splash explosion's scale runs from 1 to 10.
		splash.GetComponent<FireDissolveExplosion>().scaleRange = new Vector2(1f, 10f);

		Butter butter = weapons[0].GetComponent<Butter>();
		butter.name = "Butter";
		butter.clipSize = 30;
		butter.modeSwitchCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		// Three Butter fire modes: semi-auto with fire rate 0.5, and full-auto at 0.1 and 0.07.
		Fire(butter.semiFireInfo, Equippable.FireInfo.FireType.SemiAuto, 0.5f);
		Fire(butter.smgFireInfo, Equippable.FireInfo.FireType.FullAuto, 0.1f);
		Fire(butter.overheatFireInfo, Equippable.FireInfo.FireType.FullAuto, 0.07f);
		// Butter's semi shot is a thin line cast (width 0) at speed 800 for 40 damage. The
		// full-auto shots are 0.5 wide at speed 500 for 10 and 14 damage. None of them has splash.
		Shot(butter.semiProjectileInfo, "ButterSemiShot", hit, null, 800f, 0f, 40f, 0f, Inheritance.InheritanceType.forward);
		Shot(butter.smgProjectileInfo, "ButterSmgShot", hit, null, 500f, 0.5f, 10f, 0f, Inheritance.InheritanceType.forward);
		Shot(butter.overheatProjectileInfo, "ButterOverheatShot", hit, null, 500f, 0.5f, 14f, 0f, Inheritance.InheritanceType.forward);

		Thunder thunder = weapons[1].GetComponent<Thunder>();
		thunder.name = "Thunder";
		thunder.clipSize = -1;
		Damage(thunder.lightningDamagePackage, 30f, 1f);
		Damage(thunder.thunderDamagePackage, 70f, 0.2f);
		Damage(thunder.chainLightningDamagePackage, 50f, 1f);
		Damage(thunder.chainSphereDamagePackage, 10f, 1f);
		Splash(thunder.chainSphereSplashPackage, 30f, 10f);
		// Each Burst value is a base plus three stage values. The thunder delay goes 0.3, then
		// 0.25, 0.2 and 0.15 as the attack burst rises.
		thunder.thunderDelay = Burst(BurstManager.BurstType.attack, 0.3f, 0.25f, 0.2f, 0.15f);
		thunder.maxmimumThunderDamage = Burst(BurstManager.BurstType.attack, 70f, 80f, 90f, 100f);
		thunder.idleChainExpFillRate = Burst(BurstManager.BurstType.attack, 0.05f, 0.1f, 0.15f, 0.2f);
		thunder.thunderParticleDensityRange = new Vector2(10f, 100f);
		thunder.thunderChainShotExpValue = new Vector2(0.1f, 0.4f);

		// The blade's marker sticks on its target: a hub turned to the local player, holding the blinking quad.
		OrbitalBlade blade = weapons[2].GetComponent<OrbitalBlade>();
		blade.name = "Orbital Blade";
		// The blade's clip is its teleportChargeCount, read from the component as created.
		blade.clipSize = blade.teleportChargeCount;
		Damage(blade.stabDamagePackage, 25f, 1f);
		Damage(blade.explosionDamagePackage, 80f, 1f);
		Splash(blade.explosionSplashPackage, 15f, 80f);
		blade.chargeDuration = Burst(BurstManager.BurstType.attack, 1.5f, 1.25f, 1f, 0.75f);
		blade.teleportOrbSpeed = Burst(BurstManager.BurstType.speed, 80f, 90f, 100f, 110f);
		// The blink interval narrows from 0.5 to 0.05.
		blade.blinkFrequencyRange = new Vector2(0.5f, 0.05f);
		// The orb inherits the shooter's motion at factor 1 of type full; Shot's default is 0.5.
		blade.orbProjectileInfo.data.inheritanceDefaults = new Inheritance.InheritancePackage(1f, Inheritance.InheritanceType.full);
		blade.blinkerPrefab = SceneTools.Prefab("Blinker", typeof(LookAtLocalPlayer));
		SceneTools.Obj("Quad", blade.blinkerPrefab.transform, typeof(MeshFilter), typeof(MeshRenderer));
		blade.explosionPrefab = hit;
		blade.teleportOrb = SceneTools.Obj("TeleportOrb", blade.transform, typeof(MeshRenderer), typeof(AudioSource)).transform;
		blade.bladeGem = SceneTools.Obj("BladeGem", blade.transform, typeof(MeshRenderer)).transform;

		RocketLauncher rockets = weapons[3].GetComponent<RocketLauncher>();
		rockets.name = "Rocket Launcher";
		rockets.clipSize = 1;
		rockets.chamberRotationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		Fire(rockets.primaryFireInfo, Equippable.FireInfo.FireType.SemiAuto, 0.15f);
		rockets.primaryFireInfo.fireConeRadius = 3f;
		Fire(rockets.secondaryFireInfo, Equippable.FireInfo.FireType.SemiAuto, 0.8f);
		// The rocket's splash damage is twice its direct damage: 40 within radius 15. The charged
		// rocket does 30 direct and 60 splash within radius 25.
		Shot(rockets.primaryProjectileInfo, "Rocket", hit, splash, 200f, 0f, 20f, 15f, Inheritance.InheritanceType.full);
		Shot(rockets.secondaryProjectileInfo, "ChargedRocket", hit, splash, 120f, 0f, 30f, 25f, Inheritance.InheritanceType.full);
		// Overrides the 1 that Shot set for the direct package, so both the direct hit and the
		// splash of the charged rocket fall to a 0.3 minimum factor.
		rockets.secondaryProjectileInfo.data.damagePackage.minDamageFactor = rockets.secondaryProjectileInfo.data.splashPackage.damagePackage.minDamageFactor = 0.3f;
	}

	/// <summary>
	/// Sets a fire mode's type and rate and gives it a new clip named "fire".
	/// </summary>
	static void Fire(Equippable.FireInfo fire, Equippable.FireInfo.FireType type, float rate)
	{
		fire.fireType = type;
		fire.fireRate = rate;
		fire.sfx = new AudioClip { name = "fire" };
	}

	/// <summary>
	/// Uses one amount for both player and equipment damage; strength is always 1.
	/// </summary>
	static void Damage(Equippable.DamagePackage damage, float amount, float minFactor)
	{
		damage.playerDamage = damage.equipmentDamage = amount;
		damage.minDamageFactor = minFactor;
		damage.strength = 1f;
	}

	/// <summary>
	/// Every splash gets impulse 50 and factor 0.3. Its inner damage package also uses 0.3 as its
	/// minimum factor.
	/// </summary>
	static void Splash(Equippable.SplashDamagePackage splash, float radius, float damage)
	{
		splash.splashRadius = radius;
		splash.maxImpulse = 50f;
		splash.minSplashFactor = 0.3f;
		Damage(splash.damagePackage, damage, 0.3f);
	}

	// A shot's prefab and flight: speed, width (0: a thin line cast), direct damage, splash (radius 0: none).
	static void Shot(Equippable.ProjectileInfo info, string name, GameObject hit, GameObject splash, float speed, float width, float damage, float radius, Inheritance.InheritanceType inherit)
	{
		// Each shot type gets its own named prefab, and all shot types share the hit and splash
		// prefabs passed in.
		info.projectilePrefab = SceneTools.Prefab(name, typeof(MeshRenderer), typeof(LineRenderer), typeof(Projectile));
		Projectile projectile = info.projectilePrefab.GetComponent<Projectile>();
		projectile.projectileExplosion = hit;
		projectile.splashExplosion = splash;
		info.data.spd = speed;
		// Every shot lives 10 seconds.
		info.data.lifeSpan = 10f;
		info.data.width = width;
		Damage(info.data.damagePackage, damage, 1f);
		// With radius 0 the splash package is left untouched and only hasSplash says no splash
		// applies.
		info.data.hasSplash = radius > 0f;
		if (radius > 0f) Splash(info.data.splashPackage, radius, damage * 2f);
		// Shots inherit the shooter's motion at factor 0.5 of the given type.
		info.data.inheritanceDefaults = new Inheritance.InheritancePackage(0.5f, inherit);
	}

	/// <summary>
	/// Packs a base value and three stage values under the burst type that selects them.
	/// </summary>
	static BurstManager.BurstFloat Burst(BurstManager.BurstType type, float baseValue, float stage1, float stage2, float stage3)
	{
		return new BurstManager.BurstFloat { burstType = type, baseValue = baseValue, stage1Value = stage1, stage2Value = stage2, stage3Value = stage3 };
	}

	// The equipment as their saved prefabs held them: names, fire, heal and pull values, the parts each reads.
	static void EquipmentPrefabs(GameObject[] equipment)
	{
		Healer healer = equipment[0].GetComponent<Healer>();
		healer.name = "Healer";
		healer.diagnoseDurationRange = new Vector2(1f, 3f);
		// Negative damage amounts: self-heal is -10 per package and the beam is -5, with a 0.5
		// minimum factor.
		healer.healSelfDamagePackage.playerDamage = healer.healSelfDamagePackage.equipmentDamage = -10f;
		healer.healBeamDamagePackage.playerDamage = healer.healBeamDamagePackage.equipmentDamage = -5f;
		healer.healBeamDamagePackage.minDamageFactor = 0.5f;
		healer.healSelfDamagePackage.strength = healer.healBeamDamagePackage.strength = 1f;
		// The beam is widest (heals most) near and narrows with distance.
		healer.distanceFalloffCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);

		// Shield: a bullet-blocking wall on a hub that leaves the pilot when taken out; the dome it deploys
		// takes the Shield's dome settings.
		Shield shield = equipment[1].GetComponent<Shield>();
		shield.name = "Shield";
		// The clip holds as many charges as the Shield's maxDeployables, read from the component
		// as created.
		shield.clipSize = shield.maxDeployables;
		shield.deployFireInfo.fireRate = 0.5f;
		shield.shieldAbsorption.baseValue = 1f;
		shield.shieldHubT = SceneTools.Obj("ShieldHub", shield.transform).transform;
		shield.shieldColliderG = SceneTools.Obj("ShieldWall", shield.shieldHubT, typeof(SphereCollider));
		// The wall sits 3 units ahead of the hub and has a 2-unit radius, on the bullet-blocker
		// layer.
		shield.shieldColliderG.transform.localPosition = new Vector3(0f, 0f, 3f);
		shield.shieldColliderG.GetComponent<SphereCollider>().radius = 2f;
		shield.shieldColliderG.layer = LayerManager.bulletBlockerInt;
		// The dome's hitbox is 0.5 larger than the Shield's radius. The lines below copy the
		// Shield's own values into the sphere, so the deployed dome matches the Shield's settings.
		GameObject dome = DeployablePrefab("ShieldSphere", typeof(ShieldSphere), shield.radius + 0.5f);
		ShieldSphere sphere = dome.GetComponent<ShieldSphere>();
		sphere.name = "Shield Sphere";
		sphere.buildTime = 0f;
		sphere.duration = shield.duration;
		// The dome starts at full health, with maxHP and currentHP both set to the Shield's maxHP.
		sphere.maxHP = sphere.currentHP = shield.maxHP;
		sphere.radius = shield.radius; sphere.initialRadius = shield.initialRadius; sphere.nodeCount = shield.nodeCount;
		sphere.deployDelay = shield.deployDelay; sphere.deployDuration = shield.deployDuration; sphere.slowFactor = shield.movementSlowFactor;
		sphere.nodeMoveCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		sphere.initializationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		sphere.shieldCollider = SceneTools.Obj("Dome", dome.transform, typeof(SphereCollider)).GetComponent<SphereCollider>();
		sphere.shieldCollider.isTrigger = true;
		sphere.shieldCollider.gameObject.layer = LayerManager.bulletBlockerInt;
		shield.deployablePrefab = dome;

		// Grapple: the claw rides its barrel until fired.
		Grapple grapple = equipment[2].GetComponent<Grapple>();
		grapple.name = "Grapple";
		grapple.clipSize = -1;
		grapple.clawFireInfo.fireRate = 0.25f;
		grapple.clawProjectileInfo.data.spd = 400f;
		grapple.shootSpeed.baseValue = 400f;
		// Pull strength is 2, and the maximum pull speed of 100000 is far above the speeds set
		// elsewhere in this file.
		grapple.pullStrength.baseValue = 2f;
		grapple.maxPullSpeed.baseValue = 100000f;
		grapple.claw = SceneTools.Obj("Claw", grapple.transform, typeof(MeshRenderer), typeof(LineRenderer), typeof(GrappleClaw)).GetComponent<GrappleClaw>();

		// Speed gate: placed ahead of the pilot; a teammate flying through its ring is boosted.
		SpeedGateDeployer gates = equipment[3].GetComponent<SpeedGateDeployer>();
		gates.name = "Speed Gate";
		gates.primaryFireInfo.fireRate = 1f;
		gates.spinningThingRotation = new Vector3(0f, 0f, 90f);
		gates.barrelT = SceneTools.Obj("Barrel", gates.transform).transform;
		// The barrel sits 40 units ahead, which is where gates are placed.
		gates.barrelT.localPosition = new Vector3(0f, 0f, 40f);
		GameObject gate = DeployablePrefab("SpeedGate", typeof(SpeedGate), 10f);
		gate.GetComponent<SpeedGate>().name = "Speed Gate";
		// Layer 2 is Unity's built-in Ignore Raycast layer.
		gate.layer = 2;
		BoxCollider ring = gate.AddComponent<BoxCollider>();
		ring.isTrigger = true;
		// The ring is a thin 20 by 20 trigger, 2 deep along local z, so it is passed through front
		// to back.
		ring.size = new Vector3(20f, 20f, 2f);
		gates.deployablePrefab = gate;
	}

	// A deployable: its hitbox (on while enemies are near; shots damage it there), the collider its owner aims
	// at to remove it, and the builder shown while it builds.
	static GameObject DeployablePrefab(string name, Type type, float hitRadius)
	{
		GameObject go = SceneTools.Prefab(name, typeof(AudioSource), typeof(NetSyncer));
		GameObject hitbox = SceneTools.Obj("Hitbox", go.transform, typeof(SphereCollider), typeof(MeshRenderer), typeof(DeployableHitbox));
		hitbox.layer = LayerManager.equipmentHitboxInt;
		// hitRadius sets only this damageable sphere; the DeployerHitbox below always has radius
		// 10.
		hitbox.GetComponent<SphereCollider>().radius = hitRadius;
		// The hitbox's maxActiveRange is 300.
		hitbox.GetComponent<DeployableHitbox>().maxActiveRange = 300f;
		GameObject aim = SceneTools.Obj("DeployerHitbox", go.transform, typeof(SphereCollider));
		aim.layer = LayerManager.deployerHitboxInt;
		aim.GetComponent<SphereCollider>().isTrigger = true;
		aim.GetComponent<SphereCollider>().radius = 10f;
		// The cast assumes the given type derives from Deployable; both callers pass ShieldSphere
		// or SpeedGate.
		Deployable deployable = (Deployable)go.AddComponent(type);
		deployable.myType = Damageable.DamageableType.deployable;
		// Named from the deployable, e.g. ShieldSphereBuilder. It is filled before being assigned
		// so it is complete when the deployable is filled.
		GameObject builder = SceneTools.Prefab(name + "Builder", typeof(DeployableBuilder));
		builder.GetComponent<DeployableBuilder>().growthCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		SceneTools.Obj("Display", builder.transform, typeof(DeployableProgressDisplay));
		SceneTools.Fill(builder);
		deployable.deployableBuilderPrefab = builder;
		SceneTools.Fill(go);
		return go;
	}

	/// <summary>
	/// Builds a challenge prefab with a line of gates 100 apart and registers it under Challenges/
	/// plus its name. Race challenges also get a drone, and finishing a race needs the drone
	/// killed.
	/// </summary>
	static void ChallengePrefab(string name, Challenge.ChallengeType type, int gates)
	{
		GameObject go = SceneTools.Prefab(name, typeof(Challenge));
		Challenge challenge = go.GetComponent<Challenge>();
		challenge.challengeName = name;
		challenge.challengeType = type;
		// Medal times rise from 20 for gold to 30 and 45.
		challenge.goldTime = 20f; challenge.silverTime = 30f; challenge.bronzeTime = 45f;
		challenge.needToKillDrones = type == Challenge.ChallengeType.race;
		challenge.startPosition = new Vector3(0f, 0f, -100f);
		for (int i = 0; i < gates; i++)
		{
			// A placed gate gives ChallengeManager its place, turn, size (its scale) and type.
			GameObject gate = SceneTools.Obj("Gate" + i, go.transform, typeof(ChallengeGate));
			// Gate i sits at z = i * 100. With 4 gates they sit at 0, 100, 200 and 300.
			gate.transform.localPosition = new Vector3(0f, 0f, i * 100f);
			gate.transform.localScale = new Vector3(40f, 40f, 2f);
			// The first gate is always the start and the last is the end; any between are
			// checkpoints. With gates = 2 there are no checkpoints, and with gates = 1 the single
			// gate is a start.
			gate.GetComponent<ChallengeGate>().gateType = i == 0 ? ChallengeGate.GateType.start : i == gates - 1 ? ChallengeGate.GateType.end : ChallengeGate.GateType.checkpoint;
			challenge.gates.Add(gate.GetComponent<ChallengeGate>());
		}
		if (type == Challenge.ChallengeType.race)
		{
			// An enemy drone patrolling beside the course and firing at the pilot; the race's gates wait on it.
			GameObject drone = SceneTools.Obj("Drone", go.transform, typeof(WaypointNodes), typeof(PhysicsMover), typeof(ChallengeDrone));
			// The drone patrols between its own start point (60, 0, 100) and 100 units further
			// along z.
			drone.transform.localPosition = new Vector3(60f, 0f, 100f);
			drone.GetComponent<PhysicsMover>().waypointNodes = drone.GetComponent<WaypointNodes>();
			drone.GetComponent<PhysicsMover>().acceleration = 10f;
			drone.GetComponent<WaypointNodes>().nodes = new List<Vector3> { new Vector3(60f, 0f, 100f), new Vector3(60f, 0f, 200f) };
			ChallengeDrone d = drone.GetComponent<ChallengeDrone>();
			// The drone is on team 2 and shoots at the player.
			d.myData.team = 2;
			d.myData.shootingBehavior = ChallengeDrone.ShootingBehavior.shootPlayer;
			challenge.drones.Add(d);
		}
		SceneTools.Fill(go);
		Resources.Register("Challenges/" + name, go);
	}

	// The pilot: body, hitbox, aim pivot with its cameras and held items, legs, name tag anchor.
	static GameObject PilotPrefab(GameObject[] weapons, GameObject[] equipment)
	{
		// Builds the pilot prefab in its hierarchy order: parts first, then the root's components,
		// then their links, legs and held items. BuildGame instantiates this prefab and reads its
		// PlayerManager fields.
		GameObject p = SceneTools.Prefab("Player");
		p.tag = "Player";
		Transform root = p.transform;
		GameObject chasis = SceneTools.Obj("_Chasis", root, typeof(MeshFilter), typeof(MeshRenderer));
		GameObject aim = SceneTools.Obj("AimPivot", root);
		// The aim pivot is 1.5 above the root. All four cameras hang under it through PlayerPivot,
		// and the held hub sits below, right and ahead of it.
		aim.transform.localPosition = new Vector3(0f, 1.5f, 0f);
		GameObject pivot = SceneTools.Obj("PlayerPivot", aim.transform);
		GameObject normCam = SceneTools.Obj("NormCam", pivot.transform, typeof(Camera), typeof(FlareLayer), typeof(AudioListener), typeof(LocalCameraManager));
		GameObject fovCam = SceneTools.Obj("FovCam", pivot.transform, typeof(Camera), typeof(LocalCameraManager));
		// Only FovCam is flagged as the local FOV camera.
		fovCam.GetComponent<LocalCameraManager>().isLocalFovViewCam = true;
		GameObject viewCam = SceneTools.Obj("ViewCam", pivot.transform, typeof(Camera), typeof(CameraMotionBlur));
		GameObject hudCam = SceneTools.Obj("HudCam", pivot.transform, typeof(Camera));
		GameObject held = SceneTools.Obj("HeldHub", aim.transform);
		held.transform.localPosition = new Vector3(0.5f, -0.5f, 1f);
		GameObject flag = SceneTools.Obj("EquippedFlag", held.transform, typeof(EquippedFlag));
		GameObject hitbox = SceneTools.Obj("Hitbox", root, typeof(SphereCollider), typeof(PlayerHitbox));
		hitbox.tag = "Player";
		// The hitbox is a trigger sphere of radius 3, larger than the 1.5-radius body capsule.
		hitbox.GetComponent<SphereCollider>().isTrigger = true;
		hitbox.GetComponent<SphereCollider>().radius = 3f;
		// Its own kinematic body: a hit on it reports the hitbox (PlayerHitbox, its layer), not the pilot's root.
		Rigidbody hitboxBody = hitbox.AddComponent<Rigidbody>();
		hitboxBody.isKinematic = true;
		hitboxBody.useGravity = false;
		GameObject tag = SceneTools.Obj("NameTagAnchor", root);
		// The name tag anchor is 4 units above the root.
		tag.transform.localPosition = new Vector3(0f, 4f, 0f);
		GameObject ik = SceneTools.Obj("IK", root, typeof(PlayerIKManager));
		GameObject thrusters = SceneTools.Obj("Thrusters", root, typeof(ThrustManager));
		SceneTools.Obj("BurstEnableParticles", root, typeof(BurstEnableParticles));

		// Components on the root, after the children they point at.
		Rigidbody body = p.AddComponent<Rigidbody>();
		// The root body is kinematic and ignores gravity, so physics moves it only when other code
		// sets it.
		body.useGravity = false;
		body.isKinematic = true;
		CapsuleCollider capsule = p.AddComponent<CapsuleCollider>();
		capsule.radius = 1.5f;
		capsule.height = 4f;
		p.AddComponent<AudioSource>();
		NetSyncer ns = p.AddComponent<NetSyncer>();
		PlayerManager pm = p.AddComponent<PlayerManager>();
		WeaponManager wm = p.AddComponent<WeaponManager>();
		LoadoutManager lm = p.AddComponent<LoadoutManager>();
		BurstManager bm = p.AddComponent<BurstManager>();
		TimestepSmoother smoother = p.AddComponent<TimestepSmoother>();
		p.AddComponent<PlayerAudio>();

		pm.netSyncer = ns; pm.weaponMgr = wm; pm.loadoutMgr = lm; pm.burstMgr = bm; pm.smoother = smoother;
		pm.aimPivot = aim.transform; pm.chasis = root; pm.physicalCollider = capsule; pm.nameTagAnchor = tag.transform;
		pm.normCam = normCam.GetComponent<Camera>(); pm.fovCam = fovCam.GetComponent<Camera>(); pm.viewCam = viewCam.GetComponent<Camera>();
		pm.hudCam = hudCam.GetComponent<Camera>(); pm.playerAudiolistener = normCam.GetComponent<AudioListener>();
		pm.hitbox = hitbox.GetComponent<PlayerHitbox>(); pm.playerIK = ik.GetComponent<PlayerIKManager>(); pm.thrustMgr = thrusters.GetComponent<ThrustManager>();
		// No overrides: what others aim at and beam to is the pilot itself (as null would read; Fill would make children).
		pm.transformOverride = pm.beamTargetOverride = root;
		pm.bodyRenderers = new Renderer[] { chasis.GetComponent<MeshRenderer>() };
		pm.teamColorRenderers = new Renderer[] { chasis.GetComponent<MeshRenderer>() };
		pm.damageSfxs = new[] { new AudioClip { name = "damage" } };
		// A pilot's death: its shockwave sphere (gibs none).
		pm.deathEffectPrefab = SceneTools.Prefab("PlayerExplosion", typeof(PlayerExplosion));
		pm.deathEffectPrefab.GetComponent<PlayerExplosion>().shockwaveSphere = SceneTools.Obj("Shockwave", pm.deathEffectPrefab.transform, typeof(MeshFilter), typeof(MeshRenderer)).transform;
		// Movement tuning: thrust per second (slow, fast) over forward/side speed 0..100, walk speed, boosts and their cost.
		pm.forwardThrustStrengthRange = new Vector2(40f, 10f); pm.sideThrustStrengthRange = new Vector2(30f, 10f);
		// Forward and side share the same speed range.
		pm.comparativeSpeedRangeForward = pm.comparativeSpeedRangeSide = new Vector2(0f, 100f);
		pm.forwardThrustStrengthCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f); pm.sideThrustStrengthCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		pm.burstMoveSpeedValue = Burst(BurstManager.BurstType.speed, 20f, 24f, 28f, 32f);
		pm.burstNormBoostStrengthValue = Burst(BurstManager.BurstType.speed, 60f, 70f, 80f, 90f);
		// Zero-gravity boosts are twice the normal-gravity boosts at every stage: 120 against 60
		// at base, up to 180 against 90.
		pm.burstZeroBoostStrengthValue = Burst(BurstManager.BurstType.speed, 120f, 140f, 160f, 180f);
		// A boost does 20 player damage and no equipment damage.
		pm.boostDamagePackage.playerDamage = 20f; pm.boostDamagePackage.equipmentDamage = 0f; pm.boostDamagePackage.strength = 1f;
		pm.hitbox.playerMgr = pm;
		pm.hitbox.collider = hitbox.GetComponent<SphereCollider>();
		smoother.player = pm;
		smoother.rendererT = chasis.transform;
		// Active weapon slot starts at 1.
		wm.playerMgr = pm; wm.playerIkMgr = pm.playerIK; wm.viewCamera = pm.viewCam; wm.equippedFlag = flag.GetComponent<EquippedFlag>(); wm.currentActiveWeaponSlot = 1;
		lm.weaponMgr = wm; lm.heldHub = held.transform;
		// Loadout changes cost 0, 50, 100 and 200. The respawn cost curve falls from 1 at 0 to 0
		// at 1.
		bm.loadoutChangeCosts = new[] { 0, 50, 100, 200 };
		bm.respawnCostCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
		// LoadoutManager gets the built prefab arrays themselves, not copies, in the Weapons and
		// Equipment order.
		lm.weaponPrefabs = weapons; lm.equipmentPrefabs = equipment;

		// Legs for the IK: four limbs of upper, lower and foot, and a joint target each.
		PlayerIKManager legs = pm.playerIK;
		// Four legs, each a chain of upper limb, lower limb and foot. Each leg's joint target sits
		// directly under the IK hub.
		legs.upperLimbs = new Transform[4]; legs.lowerLimbs = new Transform[4]; legs.feet = new Transform[4]; legs.jointTargets = new Transform[4];
		for (int i = 0; i < 4; i++)
		{
			legs.upperLimbs[i] = SceneTools.Obj("UpperLimb" + i, ik.transform).transform;
			// Upper limbs sit at the four corners: i = 0 at (-1, 0, 1), i = 1 at (1, 0, 1), i = 2
			// at (-1, 0, -1), i = 3 at (1, 0, -1). Each lower limb and foot hangs 1 below its
			// parent.
			legs.upperLimbs[i].localPosition = new Vector3(i % 2 == 0 ? -1f : 1f, 0f, i < 2 ? 1f : -1f);
			legs.lowerLimbs[i] = SceneTools.Obj("LowerLimb" + i, legs.upperLimbs[i]).transform;
			legs.lowerLimbs[i].localPosition = new Vector3(0f, -1f, 0f);
			legs.feet[i] = SceneTools.Obj("Foot" + i, legs.lowerLimbs[i]).transform;
			legs.feet[i].localPosition = new Vector3(0f, -1f, 0f);
			legs.jointTargets[i] = SceneTools.Obj("JointTarget" + i, ik.transform).transform;
		}
		Quaternion[] rest = { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
		// All six rest-rotation fields share one array instance of four identity rotations, so a
		// write through any of them shows in all.
		legs.upperLimbNormGravRotations = legs.lowerLimbNormGravRotations = legs.feetNormGravRotations = rest;
		legs.upperLimbZeroGravRotations = legs.lowerLimbZeroGravRotations = legs.feetZeroGravRotations = rest;
		legs.weaponHub = held.transform;
		// The held weapons' sway springs settle (a damping of 1 would swing forever and throw the aim off).
		legs.rotationSpringStiffness = legs.accelerationSpringStiffness = 0.1f;
		legs.rotationSpringDamping = legs.accelerationSpringDamping = 0.6f;
		legs.hub = ik.transform;

		// The held items the pilot starts with: the first two weapons and equipment, then the flag.
		wm.currentEquip = new GameObject[5];
		GameObject[] start = { weapons[0], weapons[1], equipment[0], equipment[1] };
		for (int i = 0; i < 4; i++)
		{
			// Copies are parented under the held hub. They are renamed to the prefab's name
			// because Instantiate adds "(Clone)".
			wm.currentEquip[i] = (GameObject)UnityEngine.Object.Instantiate(start[i], held.transform);
			wm.currentEquip[i].name = start[i].name;
		}
		wm.currentEquip[4] = flag;
		SceneTools.Layer(p, LayerManager.playerInt);
		// Set after SceneTools.Layer, so the hitbox ends on the player-hitbox layer whatever Layer
		// did to the root's children.
		hitbox.layer = LayerManager.playerHitboxInt;
		return p;
	}
}
