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
	static GameObject playerPrefab;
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
		{ "Reload", "Reload", "R" }, { "Burst", "Burst", "G" }, { "ReadyUp", "Ready Up", "F3" },
		{ "RestartChallenge", "Restart Challenge", "Return" }, { "MenuTilde", "Console", "BackQuote" }, { "MenuScore", "Scoreboard", "Tab" },
		{ "MenuLoadout", "Loadout", "L" }, { "GlobalChat", "Global Chat", "Y" }, { "TeamChat", "Team Chat", "U" }, { "OpenVGS", "Voice Commands", "V" },
	};

	// MenuManager's panels and the UI fields each holds (the rest of its UI lands under _Manager).
	static readonly string[][] Panels =
	{
		new[] { "UILoginPanel", "errorText", "loginUsernameInputField", "loginPasswordInputField", "rememberLoginPassword" },
		new[] { "UIConnectPanel", "serverScrollList", "serverListStatusText", "toggleLAN", "connectionErrorText", "currentServerNameText", "serverBrowserUsernameText", "challengeMenuButton", "clickToUpdateButton" },
		new[] { "UIEscapeMenuPanel", "openGuideButton", "changeLoadoutButton", "quickRespawnButton", "respawnSubMenu", "debugLogButton" },
		new[] { "UISettingsPanel", "settingsErrorText", "settingsResolutionX", "settingsResolutionY", "settingsFullScreenToggle", "settingsFovInputField", "settingsFovSlider",
			"settingsMouseSensitivityInputField", "settingsMouseSensitivitySlider", "settingsAntiAliasSlider", "settingsCurrentAntiAliasText", "settingsTextureResSlider",
			"settingsCurrentTextureResText", "SettingsMotionBlurToggle", "SettingsVsyncToggle", "SettingsAnisotropicFilteringToggle" },
		new[] { "UIControlSettingsPanel" },
		new[] { "UISubmitFeedbackPanel", "submitFeedbackToggleGroup", "submitFeedbackBugToggle", "submitFeedbackFeedbackToggle", "submitFeedbackTitleInput", "submitFeedbackDescriptionInput", "submitFeedbackSubmitButtonText" },
		new[] { "HeadsUpDisplayPanel", "chatInputPanel", "chatInputField", "chatLabel" },
		new[] { "UIConsolePanel", "ConsoleInputField", "ConsoleDisplayInputField", "consoleDisplayText", "consoleTabConsole", "consoleTabDebugLog", "consoleScrollBar" },
		new[] { "UIScorePanel", "scoreTeamLabel1", "scoreTeamLabel2", "friendlyScorePanel", "enemyScorePanel", "readyUI", "readyStatusText", "preGameTeamSelectSubMenu" },
		new[] { "UIPreGamePanel" },
		new[] { "UILoadoutPanel", "loadoutBuyAttackBurstButton", "loadoutBuySpeedBurstButton", "loadoutBuyDefenseBurstButton", "loadoutBurstCostText", "currentCreditsLabel",
			"loadoutStageText", "changeLoadoutPriceLabel", "quickRespawnPriceLabel", "loadoutMenuErrorText", "loadoutBurstStageNumber1", "loadoutBurstStageNumber2",
			"loadoutBurstStageNumber3", "loadoutRespawnButton", "loadoutRespawnTimerText" },
		new[] { "UILoadoutEquippableSelectionPanel", "loadoutSelectionWeaponHub", "loadoutSelectionEquipmentHub", "loadoutEquippableScreenTitleText" },
		new[] { "UIWelcomePanel" },
		new[] { "UIPostGamePanel", "friendlyPostGamePanel", "enemyPostGamePanel", "postGameScreenTitleText" },
		new[] { "UIChallengeBrowserPanel", "challengeScrollList" },
		new[] { "UIExpoLoginPanel" },
	};

	static readonly Type[] Weapons = { typeof(Butter), typeof(Thunder), typeof(OrbitalBlade), typeof(RocketLauncher) };
	static readonly Type[] Equipment = { typeof(Healer), typeof(Shield), typeof(Grapple), typeof(SpeedGateDeployer) };

	static void BuildGame()
	{
		GameAssets();
		// SCENE_TRACE=1: exception stack traces on the console, and the script references left null (SceneTools).
		if (Environment.GetEnvironmentVariable("SCENE_TRACE") != null && !traced) { traced = true; Application.logMessageReceived += (m, st, t) => { if (t == LogType.Exception) Console.WriteLine(st); }; }

		// Managers. Component order is the order of their Awake calls.
		GameObject manager = SceneTools.Obj("_Manager", null, typeof(AudioSource), typeof(Sys), typeof(LogManager), typeof(NetSyncer),
			typeof(NetworkTrafficManager), typeof(UDPManager), typeof(CombatManager), typeof(SpawnDirector), typeof(MenuManager),
			typeof(ConsoleManager), typeof(InputManager), typeof(CameraComposer), typeof(AccountManager), typeof(LeaderboardManager),
			typeof(AdminManager), typeof(MasterServerManager), typeof(LANBroadcastService), typeof(MatchAudioManager), typeof(VGS));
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
		player.name = "Player";
		PlayerManager pilot = player.GetComponent<PlayerManager>();

		// Cameras outside the pilot.
		GameObject skybox = SceneTools.Obj("SkyboxCam", null, typeof(Camera), typeof(SkyboxCam), typeof(LocalCameraManager));
		skybox.GetComponent<SkyboxCam>().target = pilot.normCam.transform;
		skybox.GetComponent<LocalCameraManager>().isSkyboxCam = true;
		pilot.skyboxCam = skybox.GetComponent<Camera>();
		GameObject death = SceneTools.Obj("DeathCam", null, typeof(Camera), typeof(AudioListener));
		pilot.deathCam = death.GetComponent<Camera>();
		pilot.deadAudioListener = death.GetComponent<AudioListener>();
		GameObject uiCam = SceneTools.Obj("UICamera", null, typeof(Camera));
		composer.uiCamera = uiCam.GetComponent<Camera>();
		composer.skyboxCam = skybox.GetComponent<SkyboxCam>();
		composer.gameplayCameras = new[] { pilot.skyboxCam, pilot.normCam, pilot.fovCam, pilot.viewCam };
		composer.deadCameras = new[] { pilot.skyboxCam, pilot.deathCam };
		pilot.cameraComposer = composer;
		menu.uiCamGO = uiCam;
		menu.cameraComposer = composer;
		SceneTools.Obj("MainCamera", null, typeof(Camera)).tag = "MainCamera";

		// HUD and menus.
		GameObject hud = SceneTools.Obj("_HUD", null, typeof(Camera), typeof(AudioSource), typeof(HUDManager));
		HUDManager hudMgr = hud.GetComponent<HUDManager>();
		GameObject canvas = SceneTools.Obj("Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(TooltipManager));
		hudMgr.canvasScaler = canvas.GetComponent<CanvasScaler>();
		canvas.GetComponent<TooltipManager>().tooltipUI = SceneTools.Obj("TooltipUI", canvas.transform, typeof(RectTransform), typeof(TooltipUI)).GetComponent<TooltipUI>();
		menu.dialogController = SceneTools.Obj("DialogPanel", canvas.transform, typeof(RectTransform), typeof(DialogController)).GetComponent<DialogController>();
		menu.ViewCamMotionBlurGO = pilot.viewCam.gameObject;
		SceneTools.Obj("EventSystem", null, typeof(EventSystem), typeof(StandaloneInputModule));
		menu.eventSys = GameObject.Find("EventSystem").GetComponent<EventSystem>();
		foreach (string[] panel in Panels)
		{
			GameObject go = SceneTools.Obj(panel[0], canvas.transform, typeof(RectTransform), typeof(Image));
			SceneTools.Set(menu, panel[0] == "HeadsUpDisplayPanel" ? "UIHeadsUpDisplayPanel" : panel[0], go);
			string[] fields = new string[panel.Length - 1];
			Array.Copy(panel, 1, fields, 0, fields.Length);
			SceneTools.FillUnder(menu, go.transform, fields);
		}
		Transform hudPanel = menu.UIHeadsUpDisplayPanel.transform, loadout = menu.UILoadoutPanel.transform, score = menu.UIScorePanel.transform;
		hudMgr.loadoutBlocks = SceneTools.Many<EquippableBlockHUD>("LoadoutBlock", 5, hudPanel);
		hudMgr.atkToggles = SceneTools.Many<Toggle>("AtkToggle", 4, hudPanel);
		hudMgr.spdToggles = SceneTools.Many<Toggle>("SpdToggle", 4, hudPanel);
		hudMgr.defToggles = SceneTools.Many<Toggle>("DefToggle", 4, hudPanel);
		SceneTools.Place(hudMgr, hudPanel, "speedDeltaIndicator", "testNameTag", "teamOneFlagFieldIcon", "teamOneFlagMarkIcon", "teamOneFlagStandFieldIcon",
			"teamTwoFlagFieldIcon", "teamTwoFlagMarkIcon", "teamTwoFlagStandFieldIcon");
		menu.loadoutMaxBurstToggles = SceneTools.Many<Toggle>("MaxBurstToggle", 3, loadout);
		menu.loadoutBurstAttackToggles = SceneTools.Many<Toggle>("BurstAttackToggle", 4, loadout);
		menu.loadoutBurstSpeedToggles = SceneTools.Many<Toggle>("BurstSpeedToggle", 4, loadout);
		menu.loadoutBurstDefenseToggles = SceneTools.Many<Toggle>("BurstDefenseToggle", 4, loadout);
		menu.loadoutCurrentSlots = SceneTools.Many<EquippableBlock>("LoadoutSlot", 4, loadout, typeof(Button));
		menu.friendlyReadyIcons = SceneTools.Many<ReadyCheckbox>("FriendlyReady", 5, score);
		menu.enemyReadyIcons = SceneTools.Many<ReadyCheckbox>("EnemyReady", 5, score);

		// Key bindings and their rows in the controls menu.
		input.inputs = new InputManager.InputEntry[Bindings.GetLength(0)];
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
		menu.burstMgr = pilot.burstMgr;
		hudMgr.playerMgr = pilot;
		hudMgr.burstMgr = pilot.burstMgr;
		input.playerMgr = pilot;
		input.weaponMgr = pilot.weaponMgr;

		// Flags and their stands: FlagEntity<stage><a: team one, b: team two>.
		string[] flagFields = { "teamOneFlag_stage1", "teamOneFlag_stage2", "teamOneFlag_stage3", "teamTwoFlag_stage1", "teamTwoFlag_stage2", "teamTwoFlag_stage3" };
		for (int i = 0; i < 6; i++)
		{
			int stage = i % 3 + 1;
			string id = stage + (i < 3 ? "a" : "b");
			Vector3 at = new Vector3(i < 3 ? -400f : 400f, 0f, (stage - 2) * 300f);
			GameObject stand = SceneTools.Obj("FlagStand" + id, null, typeof(AudioSource), typeof(FlagStand));
			stand.transform.position = at;
			FlagStand fs = stand.GetComponent<FlagStand>();
			fs.triangles = new Transform[3];
			for (int t = 0; t < 3; t++) fs.triangles[t] = SceneTools.Obj("Triangle" + t, stand.transform, typeof(MeshFilter), typeof(MeshRenderer)).transform;
			GameObject flagGo = SceneTools.Obj("FlagEntity" + id, null, typeof(Rigidbody), typeof(SphereCollider), typeof(NetSyncer), typeof(Flag));
			flagGo.transform.position = at + Vector3.up * 10f;
			flagGo.layer = LayerManager.flagInt;
			flagGo.GetComponent<SphereCollider>().isTrigger = true;
			flagGo.GetComponent<SphereCollider>().radius = 5f;
			Flag flag = flagGo.GetComponent<Flag>();
			flag.stage = stage;
			flag.teamId = i < 3 ? 1 : 2;
			flag.flagStand = fs;
			flag.physCollider = flagGo.GetComponent<SphereCollider>();
			SceneTools.Set(combat, flagFields[i], flag);
		}

		// Spawns: PlayerSpawn_Stage<stage><A: team one, B: team two>.
		string[] spawnFields = { "stageOneSpawnsTeam", "stageTwoSpawnsTeam", "stageThreeSpawnsTeam" };
		for (int stage = 1; stage <= 3; stage++)
		{
			for (int team = 1; team <= 2; team++)
			{
				GameObject go = SceneTools.Obj("PlayerSpawn_Stage" + stage + (team == 1 ? "A" : "B"), null, typeof(PlayerSpawn));
				go.transform.position = new Vector3(team == 1 ? -600f : 600f, 50f, (stage - 2) * 300f);
				PlayerSpawn spawn = go.GetComponent<PlayerSpawn>();
				spawn.beginT = SceneTools.Obj("Begin", go.transform).transform;
				spawn.endT = SceneTools.Obj("End", go.transform).transform;
				spawn.endT.localPosition = new Vector3(0f, 0f, 50f);
				SceneTools.Set(spawns, spawnFields[stage - 1] + (team == 1 ? "One" : "Two"), new[] { spawn });
			}
		}

		// Level: a floor, a gravity zone with a transition at its edge, a spider surface.
		GameObject floor = SceneTools.Obj("Floor", null, typeof(BoxCollider), typeof(MeshRenderer));
		floor.transform.position = new Vector3(0f, -100f, 0f);
		floor.GetComponent<BoxCollider>().size = new Vector3(4000f, 2f, 4000f);
		GameObject zone = SceneTools.Obj("GravityZone", null, typeof(BoxCollider), typeof(GravityZoneTrigger));
		zone.layer = LayerManager.normGravZoneVolumeInt;
		zone.transform.position = new Vector3(0f, -50f, 800f);
		zone.GetComponent<BoxCollider>().isTrigger = true;
		zone.GetComponent<BoxCollider>().size = new Vector3(400f, 100f, 400f);
		GameObject transition = SceneTools.Obj("GravityTransition", null, typeof(BoxCollider), typeof(GravityTransition));
		transition.layer = LayerManager.transitionTriggersInt;
		transition.transform.position = new Vector3(0f, 5f, 800f);
		transition.GetComponent<BoxCollider>().isTrigger = true;
		transition.GetComponent<BoxCollider>().size = new Vector3(400f, 10f, 400f);
		GameObject spider = SceneTools.Obj("SpiderSurface", null, typeof(BoxCollider), typeof(MeshRenderer), typeof(SpiderSurface));
		spider.layer = LayerManager.spiderInt;
		spider.transform.position = new Vector3(0f, 0f, -800f);
		spider.GetComponent<BoxCollider>().size = new Vector3(200f, 2f, 200f);
		GameObject particles = SceneTools.Obj("VolumeParticles", null, typeof(ParticleSystem));
		particles.tag = "VolumeParticles";

		// Scene services found by name.
		SceneTools.Obj("StatsMonitor", null, typeof(StatsMonitor.StatsMonitor));
		GameObject lighting = SceneTools.Obj("_0GlobalLighting", null, typeof(Light), typeof(LightingDirector));
		menu.lightingDirector = lighting.GetComponent<LightingDirector>();
		menu.lightingDirector.shadowLights = new Light[3];
		for (int i = 0; i < 3; i++) menu.lightingDirector.shadowLights[i] = SceneTools.Obj("ShadowLight" + (i + 1), lighting.transform, typeof(Light)).GetComponent<Light>();

		SceneTools.Fill(manager, hud, canvas, player, skybox, lighting, zone, transition, spider);
		foreach (PlayerSpawn s in UnityEngine.Object.FindObjectsOfType<PlayerSpawn>()) SceneTools.Fill(s.gameObject);
		foreach (Flag f in UnityEngine.Object.FindObjectsOfType<Flag>()) SceneTools.Fill(f.gameObject, f.flagStand.gameObject);
	}

	// Assets: built once, they outlive scene loads as Unity's assets do.
	static void GameAssets()
	{
		if (playerPrefab != null && Resources.Load("MGPatcher") != null) return;
		MGPatcherDatabase db = ScriptableObject.CreateInstance<MGPatcherDatabase>();
		db.current_version_string = "1.0.0.0";
		Resources.Register("MGPatcher", db);
		string buildType = Environment.GetEnvironmentVariable("GAME_BUILD_TYPE");
		Resources.Register("BuildType", new TextAsset(string.IsNullOrEmpty(buildType) ? "Client" : buildType));
		Resources.Register("BuildVersion", new TextAsset("1.0.0.0"));
		Resources.Register("BuildDate", new TextAsset("2016-01-01"));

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
		parts["dronePrefab"] = new[] { typeof(SphereCollider), typeof(NetSyncer), typeof(Rigidbody), typeof(PhysicsMover), typeof(ChallengeDrone) };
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
		SceneTools.Obj("Claw", equipment[2].transform, typeof(SphereCollider), typeof(MeshRenderer), typeof(LineRenderer), typeof(GrappleClaw));
		SceneTools.Set(equipment[1].GetComponent<Shield>(), "deployablePrefab", DeployablePrefab("ShieldSphere", typeof(ShieldSphere)));
		SceneTools.Set(equipment[3].GetComponent<SpeedGateDeployer>(), "deployablePrefab", DeployablePrefab("SpeedGate", typeof(SpeedGate)));
		SceneTools.Fill(weapons);
		SceneTools.Fill(equipment);
		playerPrefab = PilotPrefab(weapons, equipment);
		SceneTools.Fill(playerPrefab);

		ChallengePrefab("Tutorial", Challenge.ChallengeType.tutorial, 2);
		ChallengePrefab("Race", Challenge.ChallengeType.race, 4);
	}

	static GameObject DeployablePrefab(string name, Type type)
	{
		GameObject go = SceneTools.Prefab(name, typeof(AudioSource), typeof(NetSyncer));
		SceneTools.Obj("Hitbox", go.transform, typeof(SphereCollider), typeof(DeployableHitbox)).layer = LayerManager.deployerHitboxInt;
		go.AddComponent(type);
		SceneTools.Fill(go);
		return go;
	}

	static void ChallengePrefab(string name, Challenge.ChallengeType type, int gates)
	{
		GameObject go = SceneTools.Prefab(name, typeof(Challenge));
		Challenge challenge = go.GetComponent<Challenge>();
		challenge.challengeName = name;
		challenge.challengeType = type;
		challenge.goldTime = 20f; challenge.silverTime = 30f; challenge.bronzeTime = 45f;
		challenge.needToKillDrones = false;
		challenge.startPosition = new Vector3(0f, 0f, -100f);
		for (int i = 0; i < gates; i++)
		{
			GameObject gate = SceneTools.Obj("Gate" + i, go.transform, typeof(BoxCollider), typeof(ChallengeGate));
			gate.transform.localPosition = new Vector3(0f, 0f, i * 100f);
			gate.GetComponent<BoxCollider>().isTrigger = true;
			gate.GetComponent<BoxCollider>().size = new Vector3(40f, 40f, 4f);
			gate.GetComponent<ChallengeGate>().gateType = i == 0 ? ChallengeGate.GateType.start : i == gates - 1 ? ChallengeGate.GateType.end : ChallengeGate.GateType.checkpoint;
			challenge.gates.Add(gate.GetComponent<ChallengeGate>());
		}
		SceneTools.Fill(go);
		Resources.Register("Challenges/" + name, go);
	}

	// The pilot: body, hitbox, aim pivot with its cameras and held items, legs, name tag anchor.
	static GameObject PilotPrefab(GameObject[] weapons, GameObject[] equipment)
	{
		GameObject p = SceneTools.Prefab("Player");
		p.tag = "Player";
		Transform root = p.transform;
		GameObject chasis = SceneTools.Obj("_Chasis", root, typeof(MeshFilter), typeof(MeshRenderer));
		GameObject aim = SceneTools.Obj("AimPivot", root);
		aim.transform.localPosition = new Vector3(0f, 1.5f, 0f);
		GameObject pivot = SceneTools.Obj("PlayerPivot", aim.transform);
		GameObject normCam = SceneTools.Obj("NormCam", pivot.transform, typeof(Camera), typeof(FlareLayer), typeof(AudioListener), typeof(LocalCameraManager));
		GameObject fovCam = SceneTools.Obj("FovCam", pivot.transform, typeof(Camera), typeof(LocalCameraManager));
		fovCam.GetComponent<LocalCameraManager>().isLocalFovViewCam = true;
		GameObject viewCam = SceneTools.Obj("ViewCam", pivot.transform, typeof(Camera), typeof(CameraMotionBlur));
		GameObject hudCam = SceneTools.Obj("HudCam", pivot.transform, typeof(Camera));
		GameObject held = SceneTools.Obj("HeldHub", aim.transform);
		held.transform.localPosition = new Vector3(0.5f, -0.5f, 1f);
		GameObject flag = SceneTools.Obj("EquippedFlag", held.transform, typeof(EquippedFlag));
		GameObject hitbox = SceneTools.Obj("Hitbox", root, typeof(SphereCollider), typeof(PlayerHitbox));
		hitbox.tag = "Player";
		hitbox.GetComponent<SphereCollider>().isTrigger = true;
		hitbox.GetComponent<SphereCollider>().radius = 3f;
		GameObject tag = SceneTools.Obj("NameTagAnchor", root);
		tag.transform.localPosition = new Vector3(0f, 4f, 0f);
		GameObject ik = SceneTools.Obj("IK", root, typeof(PlayerIKManager));
		GameObject thrusters = SceneTools.Obj("Thrusters", root, typeof(ThrustManager));
		SceneTools.Obj("BurstEnableParticles", root, typeof(BurstEnableParticles));

		// Components on the root, after the children they point at.
		Rigidbody body = p.AddComponent<Rigidbody>();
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
		pm.bodyRenderers = new Renderer[] { chasis.GetComponent<MeshRenderer>() };
		pm.teamColorRenderers = new Renderer[] { chasis.GetComponent<MeshRenderer>() };
		pm.damageSfxs = new[] { new AudioClip { name = "damage" } };
		pm.hitbox.playerMgr = pm;
		pm.hitbox.collider = hitbox.GetComponent<SphereCollider>();
		smoother.player = pm;
		smoother.rendererT = chasis.transform;
		wm.playerMgr = pm; wm.playerIkMgr = pm.playerIK; wm.viewCamera = pm.viewCam; wm.equippedFlag = flag.GetComponent<EquippedFlag>();
		lm.weaponMgr = wm; lm.heldHub = held.transform;
		bm.loadoutChangeCosts = new[] { 0, 50, 100, 200 };
		lm.weaponPrefabs = weapons; lm.equipmentPrefabs = equipment;

		// Legs for the IK: four limbs of upper, lower and foot, and a joint target each.
		PlayerIKManager legs = pm.playerIK;
		legs.upperLimbs = new Transform[4]; legs.lowerLimbs = new Transform[4]; legs.feet = new Transform[4]; legs.jointTargets = new Transform[4];
		for (int i = 0; i < 4; i++)
		{
			legs.upperLimbs[i] = SceneTools.Obj("UpperLimb" + i, ik.transform).transform;
			legs.upperLimbs[i].localPosition = new Vector3(i % 2 == 0 ? -1f : 1f, 0f, i < 2 ? 1f : -1f);
			legs.lowerLimbs[i] = SceneTools.Obj("LowerLimb" + i, legs.upperLimbs[i]).transform;
			legs.lowerLimbs[i].localPosition = new Vector3(0f, -1f, 0f);
			legs.feet[i] = SceneTools.Obj("Foot" + i, legs.lowerLimbs[i]).transform;
			legs.feet[i].localPosition = new Vector3(0f, -1f, 0f);
			legs.jointTargets[i] = SceneTools.Obj("JointTarget" + i, ik.transform).transform;
		}
		Quaternion[] rest = { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
		legs.upperLimbNormGravRotations = legs.lowerLimbNormGravRotations = legs.feetNormGravRotations = rest;
		legs.upperLimbZeroGravRotations = legs.lowerLimbZeroGravRotations = legs.feetZeroGravRotations = rest;
		legs.weaponHub = held.transform;
		legs.hub = ik.transform;

		// The held items the pilot starts with: the first two weapons and equipment, then the flag.
		wm.currentEquip = new GameObject[5];
		GameObject[] start = { weapons[0], weapons[1], equipment[0], equipment[1] };
		for (int i = 0; i < 4; i++)
		{
			wm.currentEquip[i] = (GameObject)UnityEngine.Object.Instantiate(start[i], held.transform);
			wm.currentEquip[i].name = start[i].name;
		}
		wm.currentEquip[4] = flag;
		SceneTools.Layer(p, LayerManager.playerInt);
		hitbox.layer = LayerManager.playerHitboxInt;
		return p;
	}
}
