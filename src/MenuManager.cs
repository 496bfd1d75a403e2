/*
 * Drives every uGUI panel of the game and, on server builds, the regular score broadcast, all from
 * one MonoBehaviour. Awake and Start pick the build role (server, test server, test client or
 * client). UIStart then either strips the cameras for a headless server or loads settings,
 * scoreboard rows, loadout grids and challenges for a player. Each frame Update calls UIUpdate,
 * which reads the public input flags and moves between panels through ShowPanel. ShowPanel is the
 * single place that hides panels, keeps currentPanel and lastPanel and sets the InputManager input
 * state, so chat, console, score, post-game and loadout handlers all check that shared state
 * before acting. Network traffic leaves through queued NetworkTrafficManager RPCs named by string
 * and arrives as the public byte[] or PackageWithHeader handlers, which deserialize and redraw;
 * settings live in ConfigManager and PlayerPrefs, with defaults written first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

/// <summary>
/// The main manager of the game. Controls UI panels, settings, chat, loadouts and connections.
/// </summary>
public class MenuManager : MonoBehaviour {
	
	
	/// <summary>
	/// A default preference that is stored when no value exists for its key yet
	/// </summary>
	[System.Serializable]
	public class Preference{
		/// <summary>
		/// PlayerPrefs key that CheckDefaultSettings looks up; the default is written only when
		/// PlayerPrefs has no entry under this key, so a stored player choice is never overwritten.
		/// </summary>
		public string key = string.Empty;
        /// <summary>
        /// Default kept as text and parsed by CheckDefaultSettings according to PrefType: int.Parse
        /// for PrefInt and PrefBool, invariant-culture float.Parse for PrefFloat, so "0.5" parses
        /// the same on every locale; text that does not parse throws there.
        /// </summary>
        public string value = string.Empty;
        /// <summary>
        /// PlayerPrefs has no bool store, so PrefBool is written with SetInt and its value text
        /// must be an integer such as 0 or 1.
        /// </summary>
        public enum PrefTypes {PrefString, PrefInt, PrefFloat, PrefBool }
        public MenuManager.Preference.PrefTypes PrefType;
	}

	/// <summary>
	/// EventSystem used by UIUpdate to reselect the console input field every frame while the
	/// console panel is open.
	/// </summary>
	public EventSystem eventSys;
	/// <summary>
	/// Signature of BuildServerList, which the LAN broadcaster and the master server manager call
	/// back with the hosts they found; a null or empty array means no servers.
	/// </summary>
	public delegate void MenuManagerCallback(HostData[] returnedHostData);
    public delegate void MenuManagerJoinCallback(ServerListItem targetServerListItem);
    public delegate void MenuManagerSetChallengeCallback(ChallengeListItem targetChallengeListItem);
    public InputManager inputMgr;
	public Text errorText;
	public InputField loginUsernameInputField;
	public InputField loginPasswordInputField;
	public GameObject UILoginPanel;
	public GameObject UIConnectPanel;
	public GameObject UIEscapeMenuPanel;
	public GameObject UISettingsPanel;
	public GameObject UIControlSettingsPanel;
	public GameObject UISubmitFeedbackPanel;
	public GameObject UIHeadsUpDisplayPanel;
	public GameObject UIConsolePanel;
	public GameObject UIScorePanel;
	public GameObject UIPreGamePanel;
	public GameObject UILoadoutPanel;
	public GameObject UILoadoutEquippableSelectionPanel;
	public GameObject UIWelcomePanel;
	public GameObject UIPostGamePanel;
	public GameObject UIChallengeBrowserPanel;
    public GameObject UIExpoLoginPanel;
	/// <summary>
	/// Per-frame input flags read by UIUpdate; this class only reads them, and a flag left true is
	/// acted on again every frame.
	/// </summary>
	public bool inputMenuBackDown;
	public bool inputMenuEnterDown;
	public bool inputMenuTildeDown;
	public bool inputMenuScoreDown;
	public bool inputMenuScoreUp;
	public bool inputMenuLoadoutDown;
	public bool inputChatGlobal;
	public bool inputChatTeam;
    public bool inputChallengeReset;
    public bool inputVGS;
	/// <summary>
	/// Panel that Escape, Resume and the console return to; ShowPanel never records the two
	/// settings panels here, so backing out of settings lands on the panel that opened them.
	/// </summary>
	public GameObject lastPanel;
	/// <summary>
	/// Panel last shown exclusively; overlays shown with showExclusively false, such as the score
	/// panel held over the HUD, leave it unchanged.
	/// </summary>
	public GameObject currentPanel;

	public GameObject uiCamGO; //ui camera go, yeah

	public Text scoreTeamLabel1;
	public Text scoreTeamLabel2;
	public Button debugLogButton;
	public Button clickToUpdateButton;
	public InputField chatInputField;
	public Text chatLabel;

	public GUITexture gameplayRenderGUITexture;
	public BlurEffectCustom screenEffectsManager;
	public CameraComposer cameraComposer;

	/// <summary>
	/// Set one frame after chat opens; until then UIUpdate ignores Enter, so a submit cannot happen
	/// in the very frame the chat box appears.
	/// </summary>
	private bool hasWaitedForChatTick = false;
	public ChatInputState currentChatInputState = ChatInputState.inactive;
	/// <summary>
	/// inactive means no chat box; global and team decide which label OpenChat shows and how
	/// SubmitChat flags the outgoing entry.
	/// </summary>
	public enum ChatInputState{inactive, global, team};
	public GameObject chatInputPanel;

	public Button changeLoadoutButton;
	public Button quickRespawnButton;
	public Button openGuideButton;
	public string currentGuideURL = string.Empty;
	public GameObject respawnSubMenu;
	public GameObject preGameTeamSelectSubMenu;

	/// <summary>
	/// Compared against Time.time in OnServerListItemClicked: with 0.2, clicks at 10.00 and 10.15
	/// join, while a second click at 10.30 only restarts the timer.
	/// </summary>
	public float doubleClickThreshold = 0.2f;//seconds where we can double click a server
	/// <summary>
	/// Highlighted row of the challenge browser; LoadAvailableChallenges starts it at the
	/// no-challenge row it creates first.
	/// </summary>
	private ChallengeListItem activeChallengeListItem;
	public List<Challenge> challenges;
	public GameObject challengeScrollList;
	public GameObject challengeListItemPrefab;
	public GameObject serverScrollList;
	public Text serverListStatusText;
	public GameObject serverListItemPrefab;
	public float serverListPadding = 3f;
	public MasterServerManager masterServerMgr;
	public ServerListItem activeServerListItem;
	/// <summary>
	/// Blocks a second refresh until BuildServerList runs, which clears it and re-enables the LAN
	/// toggle.
	/// </summary>
	private bool isRefreshingServerList = false;
	private float timeOfFirstClick;
	public Toggle toggleLAN;
	public LANBroadcastService lanBroadcaster;
	public Text currentServerNameText;
	public string serverInfo = string.Empty;
	/// <summary>
	/// Server of the last join attempt, reused by the retry coroutine; failedConnectionAttempts
	/// counts failures against it and is reset to 0 by each new join.
	/// </summary>
	private ServerListItem.ServerInfo attemptedConnection;
	private int failedConnectionAttempts;
	public Text connectionErrorText;

	public bool isPlayingOffline;
	public Button challengeMenuButton;
	public Text serverBrowserUsernameText;

	public string expoEmail;

	public Toggle rememberLoginPassword;
	public bool isLoggedIn = false;
	public AS_AccountInfo accountInfo = new AS_AccountInfo();


	/// <summary>
	/// Power-of-two values so several filters combine into one mask, for example weapon | race is
	/// 10, and None is 0.
	/// </summary>
	[Flags]public enum ChallengeFilters{None = 0, tutorial = 1, weapon = 2, equipment = 4, race = 8, defense = 16, offense = 32}

	//Submit feedback panel
	private bool feedbackSubmissionIsBug = true;
	public ToggleGroup submitFeedbackToggleGroup;
	public Toggle submitFeedbackBugToggle;
	public Toggle submitFeedbackFeedbackToggle;
	public InputField submitFeedbackTitleInput;
	public InputField submitFeedbackDescriptionInput;
	public Text submitFeedbackSubmitButtonText;

	/// <summary>
	/// Static mirror of isServer; whenever Update finds the two differ it starts
	/// ServerRestartRoutine, which copies isServer over and disconnects the UDP manager.
	/// </summary>
	public static bool isServer_S = false;

	/// <summary>
	/// Address and port used by Connect, which also stores them in PlayerPrefs as LastIP and
	/// LastPort; ConnectLAN reuses connectionIP with its own fixed port.
	/// </summary>
	public string connectionIP = "127.0.0.1";
    public int port = 65432;
	public string status = "Idle";
	public string buildName = "Pre-Alpha 03.03.14";
	/// <summary>
	/// Seconds between server score broadcasts: Update adds Time.deltaTime to scoreUpdateTimer and
	/// UpdateScores resets it, so with 2 the scoreboard goes out about every two seconds.
	/// </summary>
	public float scoreUpdateFrequency = 2f;
	private string playerName = "Pilot";
	public string scoreString = "Scores: ";
	private string bugTitle = string.Empty;
	private string bugDescription = string.Empty;
	private string[] feedbackToolbarStrings = new string []{"Bug","Feature Request"};
	/// <summary>
	/// Only the newest this many lines are rendered by UpdateDebugLog and UpdateConsoleLog; older
	/// lines stay in their logs.
	/// </summary>
	public int maxLogEntriesToDisplay = 100;
	public RenderTexture combinedGameplayRenderTexture;
	
	/// <summary>
	/// Field of view applied to the player cameras, kept by UpdateFov within 70 to 110.
	/// </summary>
	private float currentFov = 70f;
	/// <summary>
	/// Key-binding rows matched by index to inputMgr.inputs; every loop that fills them runs over
	/// inputMgr.inputs, so this array must be at least that long.
	/// </summary>
	public ControlSettingsEntry[] controlEntries;
	/// <summary>
	/// Defaults that CheckDefaultSettings writes into PlayerPrefs on the first run, or for any
	/// listed key that has no stored value yet.
	/// </summary>
	public Preference[] defaultPreferences;


	//Blur stuff
	public RenderTexture blurRT;
	public Shader blurEnabledShader;
	public Shader blurDisabledShader;
	public Color blurEnabledColor;
	public Color blurDisabledColor;
	public Material blurMat;

	public BlurUI blurScript;
	public BlurUI blurScript2;
	public LightingDirector lightingDirector;
	public Bloom bloomScript;

	//Settings menu
	public Text settingsErrorText;
	public InputField settingsResolutionX;
	public InputField settingsResolutionY;
	public Toggle settingsFullScreenToggle;
	public InputField settingsFovInputField;
	public Slider settingsFovSlider;
	public InputField settingsMouseSensitivityInputField;
	public Slider settingsMouseSensitivitySlider;
	public Slider settingsAntiAliasSlider;
	public Text settingsCurrentAntiAliasText;
	public Slider settingsTextureResSlider;
	public Text settingsCurrentTextureResText;
	public Toggle SettingsMotionBlurToggle;
	public GameObject ViewCamMotionBlurGO;
	public Toggle SettingsVsyncToggle;
	public Toggle SettingsAnisotropicFilteringToggle;
	
	//Console Stuff
	public InputField ConsoleInputField;
	public InputField ConsoleDisplayInputField;
	public Text consoleDisplayText;
	private ConsoleLog consoleLog;
	private ConsoleCommandsRepository consoleCommandsRepository;
	public Button consoleTabConsole;
	public Button consoleTabDebugLog;
	public Scrollbar consoleScrollBar;
	/// <summary>
	/// Which console tab is shown: 0 is the command log from ConsoleLog, 1 is the debug log from
	/// LogManager.
	/// </summary>
	private int consoleDisplay;

	public int idsPerFrame = 1;
	
	//Log manager
	public LogManager logMgr;
	/// <summary>
	/// Number of debug log lines seen at the last check, so CheckForUpdateDebugLog redraws only
	/// when lines were added.
	/// </summary>
	private int lastDebugLogCount = 0;
	
	//Post Match Scoreboard
	[Header("Scoreboard")]
	public GameObject scoreEntryPrefab;
	/// <summary>
	/// Five rows per team, created by InitializeScoreboard; the score and post-game updates index
	/// them by player count, so at most five players per side can be shown.
	/// </summary>
	private ScoreboardEntry[] friendlyScoreEntries;
	private ScoreboardEntry[] enemyScoreEntries;
	/// <summary>
	/// Ready markers matched by index to the five score rows; UpdateScoreboard switches them on for
	/// shown players and off for unused rows.
	/// </summary>
	public ReadyCheckbox[] friendlyReadyIcons;
	public ReadyCheckbox[] enemyReadyIcons;
	public Transform friendlyScorePanel;
	public Transform enemyScorePanel;
	public GameObject postGameEntryPrefab;
	private ScoreboardEntry[] friendlyPostGameEntries;
	private ScoreboardEntry[] enemyPostGameEntries;
	public Transform friendlyPostGamePanel;
	public Transform enemyPostGamePanel;
	/// <summary>
	/// Last score payload from the server, null until the first OnUpdateScoreboardData;
	/// UpdateScoreboard draws no rows while it is null.
	/// </summary>
	private ScoreboardEntry.ScorePayload currentScoreData;
	private ScoreboardEntry.PostGamePayload lastGameData;
	public Text postGameScreenTitleText;
	public GameObject readyUI;
	public Text readyStatusText;
	
	//Loadouts
	public LoadoutManager loadoutMgr;
	public Toggle[] loadoutMaxBurstToggles;
	public Toggle[] loadoutBurstAttackToggles;
	public Toggle[] loadoutBurstSpeedToggles;
	public Toggle[] loadoutBurstDefenseToggles;
	public Button loadoutBuyAttackBurstButton;
	public Button loadoutBuySpeedBurstButton;
	public Button loadoutBuyDefenseBurstButton;
	public Text loadoutBurstCostText;
	
	public Text currentCreditsLabel;
	public CombatManager combatMgr;
	public RectTransform loadoutStageText;
	public EquippableBlock[] loadoutCurrentSlots;
	public EquippableBlock[] loadoutWeaponSelections;
	public EquippableBlock[] loadoutEquipmentSelections;
	public RectTransform loadoutSelectionWeaponHub;
	public RectTransform loadoutSelectionEquipmentHub;
	
	public GameObject equippableBlockPrefab;
	public Sprite comingSoonSprite;
	
	public float loadoutSelectEquippableGridWidth = 154f;
	public float loadoutSelectEquippableGridHeight = 74f;
	
	public Text changeLoadoutPriceLabel;
	public Text quickRespawnPriceLabel;
	public Text loadoutMenuErrorText;
	
	/// <summary>
	/// One flag per loadout slot marking an item that differs from the active loadout; Awake
	/// allocates four when the inspector leaves it empty, and UpdateLoadoutScreen indexes it by
	/// slot.
	/// </summary>
	public bool[] hasChangedLoadoutItems;
	
	public Text loadoutEquippableScreenTitleText;
	
	//Burst stuff
	public Text loadoutBurstStageNumber1;
	public Text loadoutBurstStageNumber2;
	public Text loadoutBurstStageNumber3;
	
	/// <summary>
	/// Slot being edited on the selection screen: -1 before any choice, 0 and 1 for weapons, 2 and
	/// 3 for equipment.
	/// </summary>
	private int currentlyChangingSlot = -1;
	
	//Network stuff below
	public bool isServer = false;
	public bool isConnected = false;
	
	private GameObject myCharacter;
	private NetworkViewID localViewId;
	
	public GameObject playerPrefab;
	
	public AudioClip uiConfirmSfx;
	public AudioClip uiErrorSfx;
	
	private NetSyncer netSyncer;
	
	private static int restartCount = 0;

	/// <summary>
	/// Last value passed to UpdateFov, shared statically.
	/// </summary>
	public static float _fieldOfView;

	public PlayerManager localPlayer;

	public GameObject targetDummyPrefab;

	public static bool menuActive;

	/// <summary>
	/// Objects tagged VolumeParticles, looked up on the first Alpha8 press and cached afterwards.
	/// </summary>
	private GameObject[] volumeParticles;

	/// <summary>
	/// Seconds since the last server score broadcast; compared with scoreUpdateFrequency in Update.
	/// </summary>
	private float scoreUpdateTimer;

	public AudioClip notificationSfx;

	public HUDManager hudMgr;
	public VGS vgsMgr;

	/// <summary>
	/// True for eight seconds after a team request, set by TeamChooseCooldown, so the automatic
	/// team request in Update does not repeat every frame.
	/// </summary>
	private bool isChoosingTeam = false;

	private NetworkTrafficManager netMgr;

	private bool isReportingBug = false;

	/// <summary>
	/// Reset to false in Start.
	/// </summary>
	public static bool stabalized = false;

	private bool isSuggestion = false;
	private int feedbackInt = 0;

	private bool loadoutIsOpen = false;

	public BurstManager burstMgr;
	
	public UDPManager udpMgr;
	
	public Button loadoutRespawnButton;
	public Text loadoutRespawnTimerText;

	public Color creditsAdequateColor;
	public Color creditsInadequateColor;
	
	public DialogController dialogController;

	/// <summary>
	/// Opened by OnClickToUpdateButton just before the application quits; it starts empty.
	/// </summary>
	string updateURL = string.Empty;

	private bool canTakeInput = true;




	/// <summary>
	/// Relabels the score panel columns from the local player's side and hides the team choice that
	/// OnUdpConnectedToServer shows.
	/// </summary>
	public void SetScoreTeamTitles(){
		scoreTeamLabel1.text = "Your Team";
		scoreTeamLabel2.text = "Enemy Team";
		preGameTeamSelectSubMenu.SetActive(false);
    }

	/// <summary>
	/// Shows the score panel exclusively, so ShowPanel also sets the input state to
	/// mouseAndKeyboardDisabled.
	/// </summary>
	public void ShowPreGameScreen(){
        ShowPanel(UIScorePanel);
    }

	/// <summary>
	/// Called once at the end of Start after the build role is fixed. Server builds load challenges
	/// so one can be picked at random, then strip every camera and screen effect; player builds
	/// load settings, build the scoreboard and loadout widgets, list challenges, prefill the saved
	/// email and open the login panel.
	/// </summary>
	private void UIStart(){
		if (Sys.buildType == Sys.BuildType.server || Sys.buildType == Sys.BuildType.testServer) {
			LoadAvailableChallenges(); //load the challenges early for the server, so it can pick one to play at random

			//Destroy all camera stuff
			Destroy(localPlayer.skyboxCam);
			// Destroying a Camera component leaves the rest of its GameObject, so the FlareLayer
			// on it is switched off explicitly.
			FlareLayer flareLayer = localPlayer.normCam.gameObject.GetComponent("FlareLayer") as FlareLayer;
			flareLayer.enabled = false;

			Destroy(localPlayer.normCam);
			Destroy(localPlayer.fovCam);
			Destroy(localPlayer.viewCam);

			// The blur render texture is released before the component that owns it is destroyed.
			if (screenEffectsManager != null && screenEffectsManager.blurRenderTexture != null){
                screenEffectsManager.blurRenderTexture.Release();
            }
			
			Destroy(screenEffectsManager);
			Destroy(gameplayRenderGUITexture);
			Destroy(uiCamGO);
		} else {
			if(Sys.buildType != Sys.BuildType.testClient && Sys.buildType != Sys.BuildType.testServer) {
				debugLogButton.gameObject.SetActive(false);
			}

			debugLogButton.gameObject.SetActive(false);
			
			// Runs before consoleLog is assigned, so anything sent to LogToConsole while settings
			// load is dropped by its null check.
			LoadSavedSettings();

			consoleLog = ConsoleLog.Instance;
			consoleCommandsRepository = ConsoleCommandsRepository.Instance;
			
			
			// Scoreboard rows and loadout blocks are instantiated once here; later updates only
			// fill or hide them.
			InitializeScoreboard();
			InitializeLoadout();

            LoadAvailableChallenges();

            // Prefills the login email from the auth_email key that LoadAccountInfo writes after a
            // successful login.
            if (PlayerPrefs.HasKey("auth_email")){
				loginUsernameInputField.text = PlayerPrefs.GetString("auth_email");
			}
			
			ShowPanel(UILoginPanel);
			// Closing with submit false resets the chat state and starts DelayedChatInputHide, so
			// the chat box begins hidden; the HUD is not active yet, so the input state stays as
			// ShowPanel set it.
			CloseChat(false);

			LogToConsole("\"help\" (without quotes) to get a list of commands\n\n");
		}
	}

	/// <summary>
	/// Opens the update address, then quits the application.
	/// </summary>
	public void OnClickToUpdateButton(){
		Application.OpenURL(updateURL);
		Application.Quit();
	}

	/// <summary>
	/// Stops LAN broadcasting, then on player builds copies the configured resolution and
	/// full-screen flag into the PlayerPrefs keys the Unity standalone player reads at startup, so
	/// the next launch opens in that mode; the quality level is set to 0.
	/// </summary>
	private void OnApplicationQuit(){
		lanBroadcaster.StopBroadCasting();

		if (Sys.buildType != Sys.BuildType.server && Sys.buildType != Sys.BuildType.testServer) {
            PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", ConfigManager.ReadInt("Graphics", "FullScreen"));
            PlayerPrefs.SetInt("Screenmanager Resolution Width", ConfigManager.ReadInt("Graphics", "ResolutionX"));
            PlayerPrefs.SetInt("Screenmanager Resolution Height", ConfigManager.ReadInt("Graphics", "ResolutionY"));
            PlayerPrefs.SetInt("UnityGraphicsQuality", 0);
        }
    }

	/// <summary>
	/// Rebuilds the camera composer's render texture; LoadSavedSettings, the resolution routine and
	/// the anti-aliasing slider call it after changing display settings. Dedicated server builds
	/// return at once.
	/// </summary>
	private void RecreateRenderTexture(){
		if (Sys.buildType == Sys.BuildType.server) {
            return;
        }

		cameraComposer.ReinitializeRenderTexture();
	}
	
	/// <summary>
	/// The focus argument is not read, so both losing and regaining focus in a standalone non-test
	/// build open the escape menu when the HUD is the current panel; the editor and test clients
	/// are left alone.
	/// </summary>
	private void OnApplicationFocus(bool focus){
		
		if (Application.isEditor){
			return;
		}

		if (Sys.buildType == Sys.BuildType.testClient){
			return;
		}
		
		if (currentPanel == UIHeadsUpDisplayPanel){
			ShowPanel(UIEscapeMenuPanel);
		}
		

	}



	/// <summary>
	/// Per-frame UI logic on player builds: sets the cursor, routes score, loadout and chat keys by
	/// the active panel, keeps the console and chat inputs focused, then handles Escape and tilde.
	/// The branches run in that order each frame, and the tilde branch returns early after opening
	/// or closing the console.
	/// </summary>
	private void UIUpdate(){

		if (Sys.buildType == Sys.BuildType.server || Sys.buildType == Sys.BuildType.testServer) {
			return;
	    }


		// Editor and test-client shortcut: Alpha9 starts offline play unless the console is open,
		// where the key would be typed text.
		if ((Application.isEditor) || (Sys.buildType == Sys.BuildType.testClient)){
			//inside UI
			if (Input.GetKeyDown(KeyCode.Alpha9) && !UIConsolePanel.activeInHierarchy){
                OnPlayOfflineButton();
			}
		} 

		// UDPManager.isServer is null while unconnected, so this block runs both before connecting
		// and as a client. A visible dialog wins over everything, then the HUD locks and hides the
		// cursor, and every other menu frees it.
		if (UDPManager.isServer == null || UDPManager.isServer == false) {
			//Cursor stuffs
			if (dialogController.hub.activeInHierarchy) {
				Cursor.lockState = CursorLockMode.None;
				Cursor.visible = true;
			} else if (UIHeadsUpDisplayPanel.activeSelf) {
				//middle of game
				Cursor.lockState = CursorLockMode.Locked;
				Cursor.visible = false;
			} else {
				//in another menu
				Cursor.lockState = CursorLockMode.None;
				Cursor.visible = true;
			}
		}
		
		// While the HUD is up, holding the score key overlays the score panel without hiding the
		// HUD (showExclusively false), and releasing it hides only that panel, so currentPanel
		// stays the HUD throughout.
		if (UIHeadsUpDisplayPanel.activeSelf) {
			//IN GAME
			if (UDPManager.isServer == false) {
				if (inputMenuScoreDown){
                    UpdateScoreboard();
					ShowPanel(UIScorePanel, false);
				}else if (inputMenuScoreUp){
					HidePanel(UIScorePanel);
				}
			}

			CheckForChatOpenInput();

			// The loadout key is ignored while a chat box is open, so typing its letter into chat
			// does not open the loadout screen.
			if (inputMenuLoadoutDown && currentChatInputState == ChatInputState.inactive){
				UpdateLoadoutScreen();
				ShowPanel(UILoadoutPanel);
			}
			
		} else if (UILoadoutPanel.activeInHierarchy){
			
			// The loadout key returns from the loadout screen to the HUD; the score key switches
			// to the score panel exclusively, which records the loadout panel as lastPanel for the
			// branch below.
			if (inputMenuLoadoutDown && currentChatInputState == ChatInputState.inactive){
				ShowPanel(UIHeadsUpDisplayPanel);
			}
			
			if (inputMenuScoreDown){
				UpdateScoreboard();
				ShowPanel(UIScorePanel);
			}
			
			CheckForChatOpenInput();
			
		} else if (UIScorePanel.activeInHierarchy && lastPanel == UILoadoutPanel){
			//Loadout menu score view
			if (inputMenuScoreUp){
				// Score panel opened from the loadout screen: lastPanel is the loadout panel, so
				// releasing the score key returns there instead of to the HUD.
				ShowPanel(UILoadoutPanel);
			}
			
		} else if (UIPostGamePanel.activeInHierarchy){
			//Displaying post game screen
			CheckForChatOpenInput();
		}
		
		// While the console is open its input field is reselected and reactivated every frame, so
		// clicks elsewhere cannot take focus away, and Enter submits the typed command.
		if (UIConsolePanel.activeInHierarchy){
			eventSys.SetSelectedGameObject(ConsoleInputField.gameObject, null);
			if (!ConsoleInputField.isFocused) {
				ConsoleInputField.ActivateInputField();
			}
			
		
			if (inputMenuEnterDown){
				OnSubmitConsoleCommand();
			}
		}
		
		// In the first frame after OpenChat only the tick flag is set; from the next frame Enter
		// submits and closes. The field is reactivated every frame while chat stays open.
		if (currentChatInputState != ChatInputState.inactive){
			if (hasWaitedForChatTick){
				if (inputMenuEnterDown){
					CloseChat(true);
				}
			} else {
				hasWaitedForChatTick = true;
			}
			
			//keep the chatbox focused
			if (!chatInputField.isFocused){
				chatInputField.ActivateInputField();
				
			}
		}
		
		// Escape is not handled while a dialog is visible, so it cannot change panels behind the
		// dialog.
		if (inputMenuBackDown){
			if (!dialogController.hub.activeInHierarchy) {
				OnEscapeMenuButton();
			}
		}
       
        
		
		// Tilde closes an open console through OnEscapeMenuButton. It opens the console only from
		// the HUD, loadout, equippable selection, login or connect panel and only with chat
		// closed; opening clears InputManager's inputs first, then shows the console and fills the
		// stored tab.
		if (inputMenuTildeDown){
			if (UIConsolePanel.activeInHierarchy){
                OnEscapeMenuButton();
                return;
            }

            if (currentPanel == UIHeadsUpDisplayPanel
            || currentPanel == UILoadoutPanel
            || currentPanel == UILoadoutEquippableSelectionPanel
            || currentPanel == UILoginPanel
            || currentPanel == UIConnectPanel
            ){
                if (currentChatInputState == ChatInputState.inactive) { 
                    inputMgr.DisableAllInput();
                    ShowPanel(UIConsolePanel);
                    UpdateConsoleDisplay();
                    return;
                }
            }
		}

	}
	
	//CHAT/////////////////////////
	private void CheckForChatOpenInput(){
		// Nothing happens while a chat box is open; when both flags are set in the same frame,
		// global chat wins because it is checked first.
		if (currentChatInputState != ChatInputState.inactive) {
			return;
		}
		
		if (inputChatGlobal){
			OpenChat(true);
		} else if (inputChatTeam){
			OpenChat(false);
		}
	}
	
	private void OpenChat(bool global) {
		// Keyboard gameplay input is turned off while typing; CloseChat turns it back on only if
		// the HUD is showing.
		inputMgr.currentInputState = InputManager.InputState.keyboardDisabled;
		
		if (global){
			chatLabel.text = "Global Chat";
			currentChatInputState = ChatInputState.global;
		} else {
			chatLabel.text = "Team Chat";
			currentChatInputState = ChatInputState.team;
		}

		// Cleared so UIUpdate waits one frame before it accepts Enter as a submit.
		hasWaitedForChatTick = false;
		
		chatInputPanel.gameObject.SetActive(true);
		chatInputField.Select();
	}
	
	/// <summary>
	/// SubmitChat runs before the state is reset because it reads currentChatInputState to tell
	/// global from team messages; resetting first would send every message as team chat. The field
	/// is then cleared and hidden over the next frames by DelayedChatInputHide.
	/// </summary>
	private void CloseChat(bool submit){
		
		if (submit){
			SubmitChat(chatInputField.text);
		}
		
		if ( UIHeadsUpDisplayPanel.activeSelf ){
			inputMgr.currentInputState = InputManager.InputState.enabled;
		}
		
		currentChatInputState = ChatInputState.inactive;
		
		StartCoroutine(DelayedChatInputHide());
	}
	
	/// <summary>
	/// Discards a message made only of spaces and clears the field; only spaces are removed for
	/// this test, so a tab-only message is still sent. A non-empty message becomes a
	/// CommunicationEntry with the local team, pilot name and global flag.
	/// </summary>
	private void SubmitChat(string newChatMessage){
		string tempCompare = chatInputField.text;
		tempCompare = tempCompare.Replace(" ",string.Empty);//get rid of spaces
		if (tempCompare == string.Empty){
			chatInputField.text = string.Empty;
			return;
		}
		tempCompare = chatInputField.text;
		
		string messageTeam = String.Empty;
		bool globalChat = false;
		if (currentChatInputState == ChatInputState.global){
			//global chat
			messageTeam = "3}";
			globalChat = true;
		} else {
			//team chat
			messageTeam = CombatManager._localPlayerMgr.playerTeam + "}";
		}
		
		string messagePrefix = messageTeam + CombatManager._localPlayerMgr.pilotName + ": ";
		string messageToSend = messagePrefix + tempCompare;
		
		// Queued to id 0 under the name OnClientCommunicationEvent; that handler in this class
		// shows the entry and forwards the same bytes to clients as CommunicationEvent.
		CommunicationEntry entry = new CommunicationEntry(localPlayer.playerTeam, localPlayer.pilotName, chatInputField.text, globalChat);
		
		NetworkTrafficManager.QueueLocalRPCUpdate(0, "OnClientCommunicationEvent", NetworkSerializer.sClass(entry, typeof(CommunicationEntry)));
		
		chatInputField.text = string.Empty;
	}
	
	/// <summary>
	/// Chat message carried over the network with protobuf-net. The member numbers fix the wire
	/// format, so renumbering breaks messages between builds; SkipConstructor means deserialized
	/// entries run no constructor or field initializer, so a field missing from the bytes keeps its
	/// type default, for example null for a string.
	/// </summary>
	[ProtoContract(SkipConstructor = true)]
	public class CommunicationEntry {
		[ProtoMember(1)] public int senderTeam; 
		[ProtoMember(2)] public string senderName = string.Empty; 
		[ProtoMember(3)] public string message = string.Empty;
		[ProtoMember(4)] public string messageCommand = string.Empty;
		[ProtoMember(5)] public bool isGlobal = true;

		/// <summary>
		/// Parameterless constructor; the field initializers still run when it is used.
		/// </summary>
		public CommunicationEntry(){}
		
		/// <summary>
		/// MessageCommand defaults to empty, which CommunicationEvent treats as ordinary chat with
		/// no voice line or name-tag text.
		/// </summary>
		public CommunicationEntry(int SenderTeam, string SenderName, string Message, bool IsGlobal, string MessageCommand = ""){
			senderTeam = SenderTeam;
			senderName = SenderName;
			message = Message;
			messageCommand = MessageCommand;
			isGlobal = IsGlobal;
        }
	}
	////////////////////////
	
	
	private IEnumerator DelayedChatInputHide() {		
		// Clearing, deactivating and hiding happen on successive frames, so text typed during the
		// closing frame is wiped before the field is deactivated and the panel hidden.
		chatInputField.text = string.Empty;
		yield return null;//wait until all inputlisting end up in chatbox
		chatInputField.DeactivateInputField();
		yield return null;
		chatInputPanel.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Gameplay input becomes enabled only from the next frame, not in the frame in which the menu
	/// was closed.
	/// </summary>
	IEnumerator DelayedInputEnabling(){
		yield return null;
		inputMgr.currentInputState = InputManager.InputState.enabled;
	}
	
	/// <summary>
	/// Clears InputManager's inputs and locks both mouse and keyboard; Start calls this first so
	/// nothing reaches gameplay before a panel is chosen.
	/// </summary>
	public void DisableInput(){
		inputMgr.DisableAllInput();
		inputMgr.currentInputState = InputManager.InputState.mouseAndKeyboardDisabled;
	}
	
	/// <summary>
	/// Enables input one frame later through DelayedInputEnabling.
	/// </summary>
	public void EnableInput(){
		StartCoroutine(DelayedInputEnabling());
	}


	/// <summary>
	/// Pays through LoadoutManager, then re-evaluates the change button and redraws the loadout
	/// screen with the new state.
	/// </summary>
	public void OnChangeLoadoutButton(){
		loadoutMgr.PayForLoadoutChange();
		SetChangeLoadoutButtonStatus();
		UpdateLoadoutScreen();
	}

	public void OnOpenGuideButton(){
		Application.OpenURL(currentGuideURL);
	}
	
	
	/// <summary>
	/// The one place panels switch. Exclusive shows set the input state for the target, hide every
	/// panel and record currentPanel, with the previous panel kept in lastPanel; non-exclusive
	/// shows only activate the target. Panel-specific set-up follows: loadout button states, guide
	/// button visibility, and the respawn sub-menu when the loadout screen is shown during respawn.
	/// </summary>
	public void ShowPanel(GameObject panelToShow, bool showExclusively = true){
		if (showExclusively){
            //show this panel and hide the others, only display one panel at a time
            //IMPORTANT!! When you add or remove panels from the prefab, update this code!
            
            if (panelToShow == UIHeadsUpDisplayPanel){
				// Showing the HUD enables input one frame later, while every other panel disables
				// gameplay input; the post-game panel also clears InputManager's inputs.
				StartCoroutine(DelayedInputEnabling());
			} else if (panelToShow == UIConsolePanel){
				ConsoleInputField.enabled = true;
				inputMgr.currentInputState = InputManager.InputState.mouseAndKeyboardDisabled;
			} else if (panelToShow == UIPostGamePanel){
				inputMgr.DisableAllInput();
				inputMgr.currentInputState = InputManager.InputState.mouseAndKeyboardDisabled;
			} else {
				inputMgr.currentInputState = InputManager.InputState.mouseAndKeyboardDisabled;
			}
			
			// The settings panels never become lastPanel. Example: HUD, then Escape menu
			// (lastPanel HUD), Settings (lastPanel Escape menu), Control settings (lastPanel stays
			// Escape menu); Escape goes back to Settings and then to the Escape menu instead of
			// bouncing between the two settings panels.
			if (currentPanel != null && currentPanel != UIControlSettingsPanel && currentPanel != UISettingsPanel){
				lastPanel = currentPanel;
			}
			
			// Every panel is deactivated before the target is activated, so a panel added to the
			// scene must also be added to this list or it stays visible.
			UILoginPanel.SetActive(false);
			UIConnectPanel.SetActive(false);
			UIEscapeMenuPanel.SetActive(false);
			UISettingsPanel.SetActive(false);
			UIControlSettingsPanel.SetActive(false);
			UISubmitFeedbackPanel.SetActive(false);
			UIHeadsUpDisplayPanel.SetActive(false);
            UIConsolePanel.SetActive(false);
            UIScorePanel.SetActive(false);
            UIPreGamePanel.SetActive(false);
            UILoadoutPanel.SetActive(false);
            UIExpoLoginPanel.SetActive(false);
            UILoadoutEquippableSelectionPanel.SetActive(false);
            UIWelcomePanel.SetActive(false);
            UIPostGamePanel.SetActive(false);
            UIChallengeBrowserPanel.SetActive(false);
        }
		
		// Activated in both modes; with showExclusively false the panels already open stay open.
		panelToShow.SetActive(true);
		
		if (panelToShow == UILoadoutPanel){
			//Give a free loadout change
			if (!CombatManager._localPlayerMgr.isRespawning && combatMgr.currentGameState == CombatManager.GameState.game && burstMgr.currentLoadoutChangeCostIndex == 0) {
				// Opening the loadout screen during a game while alive moves the loadout change
				// cost index from 0 to 1 and refreshes the HUD; SetQuickRespawnButtonStatus treats
				// index 0 as no quick respawn.
				burstMgr.currentLoadoutChangeCostIndex = 1;
				burstMgr.RefreshHUD();
			}
			
			SetChangeLoadoutButtonStatus();
			SetQuickRespawnButtonStatus();
			
		} else if (panelToShow == UIEscapeMenuPanel){
			if (currentGuideURL == string.Empty){
				openGuideButton.gameObject.SetActive(false);
			} else {
				openGuideButton.gameObject.SetActive(true);
			}
		}
		
		// Only exclusive shows update currentPanel, so overlays never become a return target.
		if (showExclusively){
			currentPanel = panelToShow;
		}
		
		//edge cases
		//if we're stuck at loadout screen while respawning
		if (currentPanel == UILoadoutPanel && CombatManager._localPlayerMgr.isRespawning){
			// Loadout screen shown while respawning: the respawn sub-menu appears and
			// ShowLoadoutWithRespawn counts down until the panel changes; otherwise the sub-menu
			// is hidden.
			ToggleRespawnSubmenu(true);
			StartCoroutine(ShowLoadoutWithRespawn());
		} else if (currentPanel == UILoadoutPanel && !CombatManager._localPlayerMgr.isRespawning){
			ToggleRespawnSubmenu(false);
		}
	}
	
	/// <summary>
	/// Checks run in order and the first match decides: no pending change or already paid disables
	/// the button; intermission enables it without a cost check; otherwise it is enabled only when
	/// currentExp reaches the cost at the current index, so 150 experience against a cost of 200
	/// disables it.
	/// </summary>
	public void SetChangeLoadoutButtonStatus(){
		if (!loadoutMgr.CheckForNewLoadout() || loadoutMgr.paidForLoadoutChange){
			changeLoadoutButton.interactable = false;
		} else if (combatMgr.currentGameState == CombatManager.GameState.intermission){
			//free at intermission
			changeLoadoutButton.interactable = true;
		} else if (burstMgr.currentExp < burstMgr.loadoutChangeCosts[burstMgr.currentLoadoutChangeCostIndex]){
			//don't have enough credits
			changeLoadoutButton.interactable = false;
		} else {
			changeLoadoutButton.interactable = true;
		}
	}
	
	/// <summary>
	/// Spends the quick respawn cost without checking the balance here; that check lives in
	/// SetQuickRespawnButtonStatus, which decides whether this button can be clicked.
	/// </summary>
	public void OnQuickRespawnButton(){
		burstMgr.SpendExp(burstMgr.currentQuickRespawnCost);
		CombatManager._localPlayerMgr.ExecuteRespawn();
		ShowPanel(UIHeadsUpDisplayPanel);
	}
	
	public void SetQuickRespawnButtonStatus(){
		// Cost index 0 means no quick respawn: the button is disabled and its price label cleared.
		// Otherwise it is enabled only when currentExp covers currentQuickRespawnCost, and an
		// exact match is enough.
		if (burstMgr.currentLoadoutChangeCostIndex == 0){
			quickRespawnButton.interactable = false;
			quickRespawnPriceLabel.text = string.Empty;
		} else if (burstMgr.currentExp < burstMgr.currentQuickRespawnCost){
			quickRespawnButton.interactable = false;
		} else {
			quickRespawnButton.interactable = true;
		}
	}
	
	private void ToggleRespawnSubmenu(bool shouldShow){
		respawnSubMenu.SetActive(shouldShow);
	}
	
	private void HidePanel(GameObject panelToHide){
		panelToHide.SetActive(false);
	}
	
	/// <summary>
	/// Swaps the two weapon slots (swapWeapons true) or the two equipment slots. Nothing happens
	/// while a different loadout is pending; a swap of the active pair is saved at once, as is any
	/// swap during intermission.
	/// </summary>
	public void OnSwapButton(bool swapWeapons){
		bool isSwap = false;
		
		if (CombatManager._localPlayerMgr.loadoutMgr.CheckForNewLoadout()){
			//Current loadout doesn't match active loadout
			return;
		}

		if (swapWeapons){
			// isSwap is true when the current pair equals the active pair in either order.
			// Example: active 1 and 3, current 1 and 3; after the swap current is 3 and 1, the
			// same items, so SaveLoadout(true) runs.
			if (loadoutMgr.currentSlot0 == loadoutMgr.activeSlot0 && loadoutMgr.currentSlot1 == loadoutMgr.activeSlot1 || loadoutMgr.currentSlot0 == loadoutMgr.activeSlot1 && loadoutMgr.currentSlot1 == loadoutMgr.activeSlot0){
				isSwap = true;
			}
			
			int temp0 = loadoutMgr.currentSlot0;
			int temp1 = loadoutMgr.currentSlot1;
			
			loadoutMgr.currentSlot0 = temp1;
			loadoutMgr.currentSlot1 = temp0;
			
		} else {
			
			if (loadoutMgr.currentSlot2 == loadoutMgr.activeSlot2 && loadoutMgr.currentSlot3 == loadoutMgr.activeSlot3 ||loadoutMgr.currentSlot2 == loadoutMgr.activeSlot3 && loadoutMgr.currentSlot3 == loadoutMgr.activeSlot2){
				isSwap = true;
			}
			
			int temp2 = loadoutMgr.currentSlot2;
			int temp3 = loadoutMgr.currentSlot3;
			
			loadoutMgr.currentSlot2 = temp3;
			loadoutMgr.currentSlot3 = temp2;
		}
		
		if (isSwap || combatMgr.currentGameState == CombatManager.GameState.intermission){
			loadoutMgr.SaveLoadout(true);
		}
		
		UpdateLoadoutScreen();
	}
	
	public void OnChallengeMenuButton(){
		ShowPanel(UIChallengeBrowserPanel);
	}
	
	/// <summary>
	/// Clicking the highlighted row again does nothing. The row without challenge data, created
	/// first by LoadAvailableChallenges, turns challenge mode off.
	/// </summary>
	public void OnPickChallengeButton(ChallengeListItem target){
		if (activeChallengeListItem == target){
			return;
		}

		if (activeChallengeListItem != null) {
			activeChallengeListItem.ToggleHighlight(false);
		}
		
		activeChallengeListItem = target;
		
		activeChallengeListItem.ToggleHighlight(true);
		
		if (activeChallengeListItem.challengeInfo == null) {
			//local challenge with no data
			SelectChallenge (null);
		} else {
			SelectChallenge(activeChallengeListItem.challengeInfo.challenge);
		}
	}

	/// <summary>
	/// Challenge mode is always turned off first and then turned on for a non-null challenge, so
	/// null leaves plain free play.
	/// </summary>
	private void SelectChallenge(Challenge challengeToLoad){
		combatMgr.DisableChallengeMode(false);

		if(challengeToLoad != null){
			combatMgr.EnableChallengeMode(challengeToLoad);
		}
	}

	private IEnumerator SetChallengeRoutine(Challenge challengeToLoad){
		
		combatMgr.DisableChallengeMode(false);
		
		yield return new WaitForSeconds(1f);
		
		if(challengeToLoad != null){
			combatMgr.EnableChallengeMode(challengeToLoad);
		}
	}
	
	/// <summary>
	/// Asks the server to save its log; AdminAttemptToSaveLog runs there with the sender's client
	/// id in the package header.
	/// </summary>
	public void TellServerToSaveLog(string logName){
		NetworkTrafficManager.QueueLocalRPCUpdate(0, "AdminAttemptToSaveLog", NetworkSerializer.sString(logName),true);
	}
	
	/// <summary>
	/// Saves only for senders whose pilot name passes the admin check, or for any sender on a test
	/// server; the requested name goes through ToLogFileName first.
	/// </summary>
	public void AdminAttemptToSaveLog(NetworkTrafficManager.PackageWithHeader headerPkg){
		if (combatMgr.adminMgr.IsAdmin(NetworkTrafficManager.GetClientFromOwner(headerPkg.header.clientId).pilotName)
		    || Sys.buildType == Sys.BuildType.testServer) {
			logMgr.SaveLogToFile(ToLogFileName(NetworkSerializer.dString(headerPkg.bytePackage)));
		} else {
			Debug.Log(NetworkTrafficManager.GetClientFromOwner(headerPkg.header.clientId).pilotName + " is not an admin");
		}
	}
	
	/// <summary>
	/// Requests a server-side log save under the bug report's file name, so the server log and the
	/// uploaded client log share a name.
	/// </summary>
	public void SaveLogForBugReport(string logName){
		NetworkTrafficManager.QueueLocalRPCUpdate(0, "OnSaveLogForBugReport", NetworkSerializer.sString(logName),true);
	}
	
	/// <summary>
	/// No admin check here: any client's bug report makes the server save its log under the
	/// converted name.
	/// </summary>
	public void OnSaveLogForBugReport(NetworkTrafficManager.PackageWithHeader headerPkg){
		logMgr.SaveLogToFile(ToLogFileName(NetworkSerializer.dString(headerPkg.bytePackage)));
	}

	/// <summary>
	/// Turns a requested name into a single file name by replacing both slash characters and every
	/// character the platform forbids in file names with an underscore. Example: "logs/../x"
	/// becomes "logs_.._x", still one name. Null is returned unchanged.
	/// </summary>
	private static string ToLogFileName(string logName){
		if (logName == null){
			return logName;
		}

		char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
		char[] nameChars = logName.ToCharArray();
		for (int i = 0; i < nameChars.Length; i++){
			if (nameChars[i] == '/' || nameChars[i] == '\\' || Array.IndexOf(invalidChars, nameChars[i]) >= 0){
				nameChars[i] = '_';
			}
		}
		return new string(nameChars);
	}

	/// <summary>
	/// Loads every Challenge asset under Resources/Challenges, fills challenges and
	/// combatMgr.onlineChallenges, rebuilds the browser list and picks the server's first
	/// challenge. Servers keep load order and put every challenge not marked offlineOnly into the
	/// online list; clients group by type as tutorial, weapon, equipment, race and leave out any
	/// other type. The pick uses Random.Range with an exclusive upper bound, so 5 online challenges
	/// give 0 to 4, and none gives 0.
	/// </summary>
	private void LoadAvailableChallenges(){ //v6.1.1
		List<Challenge> tutorials = new List<Challenge>();
		List<Challenge> weaponChallenges = new List<Challenge> ();
		List<Challenge> equipmentChallenges = new List<Challenge> ();
		List<Challenge> raceChallenges = new List<Challenge> ();
		
		object[] challengeObjects = Resources.LoadAll("Challenges",typeof(Challenge));
        
		challenges = new List<Challenge>();
        combatMgr.onlineChallenges = new List<Challenge>();
        Debug.Log("total challenge count " + challengeObjects.Length);
		for (int i = 0; i < challengeObjects.Length; i++) {
			if (Sys.buildType == Sys.BuildType.server || Sys.buildType == Sys.BuildType.testServer) {
				//if we're the server, the server picks a random online challenge to run next
				Debug.Log("Adding online challenges as server");
                Challenge newChallenge = (Challenge)challengeObjects [i];
				if (newChallenge.offlineOnly == false){
                    combatMgr.onlineChallenges.Add(newChallenge);
                }
				//also add it to the client list, for client integrity
				challenges.Add(newChallenge);
			} else {
				//client
				Challenge newChallenge = (Challenge)challengeObjects [i];
				
				// Tutorials come first in the client list; OnTutorialContinueButton relies on that
				// to walk from one tutorial to the next and stop at the first non-tutorial.
				if (newChallenge.challengeType == Challenge.ChallengeType.tutorial) {
					tutorials.Add(newChallenge);
				} else if (newChallenge.challengeType == Challenge.ChallengeType.weapon) {
					weaponChallenges.Add (newChallenge);
				} else if (newChallenge.challengeType == Challenge.ChallengeType.equipment) {
					equipmentChallenges.Add (newChallenge);
				} else if (newChallenge.challengeType == Challenge.ChallengeType.race) {
					raceChallenges.Add (newChallenge);
				}
			}
		}

		if (Sys.buildType == Sys.BuildType.server || Sys.buildType == Sys.BuildType.testServer) {
			//server already added them in load order
		} else {

			for (int i = 0; i < tutorials.Count; i++) {
				challenges.Add (tutorials [i]);
			}

			for (int i = 0; i < weaponChallenges.Count; i++) {
				challenges.Add (weaponChallenges [i]);
			}

			for (int i = 0; i < equipmentChallenges.Count; i++) {
				challenges.Add (equipmentChallenges [i]);
			}
			
			for (int i = 0; i < raceChallenges.Count; i++) {
				challenges.Add (raceChallenges [i]);
			}
		}

		//Size the challenge list correctly
		PRIRITIX_Utilities.DestroyAllChildren(challengeScrollList.transform);
		
		RectTransform challengeScrollListRT = challengeScrollList.GetComponent<RectTransform>();
		float challengeListItemHeight = challengeListItemPrefab.GetComponent<RectTransform>().sizeDelta.y;
		
		int challengeCount = challenges.Count;
		
		// The height includes one extra row for the no-challenge entry and is never below 229.
		// Example: rows 40 high, padding 3, 10 challenges: 43 × 10 + 40 = 470.
		float totalHeight = Mathf.Max((challengeListItemHeight + serverListPadding)*challengeCount + challengeListItemHeight,229);
		// Content is moved down by its own height and sized to it, the same layout BuildServerList
		// uses for servers.
		challengeScrollListRT.anchoredPosition = new Vector2(0,totalHeight*-1);
		challengeScrollListRT.sizeDelta = new Vector2(0,totalHeight);
		
		// Rows are centred half a row below the top, and row n sits n × (height + padding) lower.
		float topBottomTabPadding = challengeListItemHeight/2*-1;
		GameObject tempChallengeListItem = Instantiate(challengeListItemPrefab,Vector3.zero,Quaternion.identity) as GameObject;
		ChallengeListItem tempChallengeListItemScript = tempChallengeListItem.GetComponent<ChallengeListItem>();
		// The first row has no challenge data, so picking it calls SelectChallenge(null); it
		// starts highlighted as the active row.
		tempChallengeListItemScript.SetData(null,OnPickChallengeButton);
		tempChallengeListItem.transform.SetParent(challengeScrollList.transform,false);
		tempChallengeListItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,topBottomTabPadding - (challengeListItemHeight + serverListPadding) * 0);
		
		activeChallengeListItem = tempChallengeListItemScript;
		activeChallengeListItem.ToggleHighlight(true);
		
		for (int i = 0; i < challenges.Count; i++) {
			GameObject tempChallengeListItem2 = Instantiate(challengeListItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			
			ChallengeListItem tempChallengeListItemScript2 = tempChallengeListItem2.GetComponent<ChallengeListItem>();
			tempChallengeListItemScript2.SetData(new ChallengeListItem.ChallengeInfo(challenges[i]), OnPickChallengeButton);
			
			tempChallengeListItem2.transform.SetParent(challengeScrollList.transform,false);
			// Challenge rows start at index 1 because index 0 is the no-challenge row.
			tempChallengeListItem2.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,topBottomTabPadding - (challengeListItemHeight + serverListPadding) * (i+1));
			
		}

        //choose a random challenge to start with for the server, from the online list
        combatMgr.currentServerChallenge = UnityEngine.Random.Range(0, combatMgr.onlineChallenges.Count);
    }

	/// <summary>
	/// Returns to play: the HUD and playing camera come back, and the player is reset into the
	/// active challenge or, with no challenge manager, respawned.
	/// </summary>
	public void OnBackFromChallengeMenuButton(){
		ShowPanel(UIHeadsUpDisplayPanel);
		cameraComposer.ChangeState(CameraComposer.CameraState.playing);

		if (combatMgr.challengeMgr != null) {
			combatMgr.challengeMgr.ResetChallengePlayer();
		} else {
			CombatManager._localPlayerMgr.ExecuteRespawn();
		}
	}
	
	
	/////////////////// ingame UI button functions
	public void OnQuitButton(){
		Application.Quit();
	}
	
	public void OnMumbleButton(){
		Application.OpenURL("mumble://203.0.113.3:64754/?version=1.2.0");
	}
	
	/// <summary>
	/// Checked in a fixed order where the first match wins, and an open chat box closes before
	/// anything else. From the Escape menu a respawning spectator (team 0) goes to the score panel,
	/// a respawning player to the loadout screen, and anyone alive to the HUD. Feedback and
	/// settings return to lastPanel, control settings to settings, the console closes over a frame,
	/// and the loadout screen goes to the Escape menu while the respawn sub-menu is up.
	/// </summary>
	public void OnEscapeMenuButton() {
		if (currentChatInputState != ChatInputState.inactive){
			CloseChat(false);
			
		} else if (UIHeadsUpDisplayPanel.activeSelf) {
			ShowPanel(UIEscapeMenuPanel);
			
		} else if (UIEscapeMenuPanel.activeSelf) {
			if (CombatManager._localPlayerMgr.isRespawning){
				if (CombatManager._localPlayerMgr.playerTeam == 0){
					ShowPanel (UIScorePanel);
				} else {
					ShowPanel (UILoadoutPanel);
				}
			} else {
				ShowPanel(UIHeadsUpDisplayPanel);
			}
			
		} else if (UISubmitFeedbackPanel.activeSelf) {
			ShowPanel(lastPanel);
		} else if (UISettingsPanel.activeSelf) {
			ShowPanel(lastPanel);
		} else if (UIControlSettingsPanel.activeSelf) {
			ShowPanel(UISettingsPanel);
		} else if (UIConsolePanel.activeInHierarchy) {
			StartCoroutine(DelayedConsoleHide());
		} else if (UILoadoutPanel.activeInHierarchy) {
			if (respawnSubMenu.activeInHierarchy){
				ShowPanel(UIEscapeMenuPanel);
			} else {
				ShowPanel (UIHeadsUpDisplayPanel);
			}
		} else if (UILoadoutEquippableSelectionPanel.activeInHierarchy) {
			ShowPanel(UILoadoutPanel);
		} else if (UIScorePanel.activeInHierarchy && CombatManager._localPlayerMgr.playerTeam == 0) {
			//spectator
			ShowPanel(UIEscapeMenuPanel);
		} else if (UIChallengeBrowserPanel.activeInHierarchy){
			OnBackFromChallengeMenuButton();
		}
	}
	
	/// <summary>
	/// Clears and deactivates the console field, waits a frame, then shows lastPanel, the panel the
	/// console was opened from.
	/// </summary>
	IEnumerator DelayedConsoleHide(){
		ConsoleInputField.text = string.Empty;
		ConsoleInputField.DeactivateInputField();
		yield return null;//allow the controller to process
		ShowPanel(lastPanel);
	}
	
	public void OnSettingsButton(){
		ShowPanel (UISettingsPanel);
	}
	
	public void OnControlSettingsButton(){
		ShowPanel (UIControlSettingsPanel);
	}

	/// <summary>
	/// A first click on a row highlights it and starts the double-click timer; a second click on
	/// the same row within doubleClickThreshold joins it and keeps its name and address for the
	/// multiplayer menu.
	/// </summary>
	public void OnServerListItemClicked(ServerListItem target){
		if (activeServerListItem == target){
			if (Time.time - timeOfFirstClick < doubleClickThreshold){
				OnAttemptJoinServer(target.serverInfo);
				currentServerNameText.text = target.serverNameText.text;//cache it for the multiplayer menu
                serverInfo = target.serverNameText.text + " - " + target.serverInfo.externalIP + ":" + target.serverInfo.externalPort;
            } else {
				timeOfFirstClick = Time.time;
			}
		} else {
			
			if (activeServerListItem != null){
				activeServerListItem.ToggleHighlight(false);
			}
		
			activeServerListItem = target;

			activeServerListItem.ToggleHighlight(true);

			timeOfFirstClick = Time.time;
		}
	}

	/// <summary>
	/// Remembers the target for retries, resets the failure count and hides the list while
	/// connecting.
	/// </summary>
	public void OnAttemptJoinServer(ServerListItem.ServerInfo serverInfo){
		attemptedConnection = serverInfo;
		failedConnectionAttempts = 0;
		ConnectPublicServer(serverInfo);
		serverListStatusText.text = "Connecting...";
		serverScrollList.SetActive(false);
	}

	/// <summary>
	/// Called on each failed attempt. The first two failures retry after one second and the third
	/// gives up if still unconnected, so a server gets at most three tries; a failure with no
	/// remembered target gives up at once.
	/// </summary>
	public void OnFailedConnectionAttempt(){
		Debug.Log("Failed connection attempt");

		failedConnectionAttempts++;

		if (failedConnectionAttempts > 2){
			Debug.Log("Over max fail attempts");

			if (UDPManager.isServer == null) {
				Debug.Log("Gave up");

				StartCoroutine(GiveUpConnectionRoutine());
			}


		} else {
			if (attemptedConnection != null){
				Debug.Log("Trying again " + attemptedConnection.ToString());
				StartCoroutine(TryConnectingAgainRoutine());
			} else {
				StartCoroutine(GiveUpConnectionRoutine());
			}
		}
	}

	public void RetryConnection(){
		StartCoroutine(TryConnectingAgainRoutine());
	}
	
	private IEnumerator TryConnectingAgainRoutine(){
		yield return new WaitForSeconds(1f);
		ConnectPublicServer(attemptedConnection);
	}
	
	/// <summary>
	/// Shows a timeout for two seconds, then brings the server list back.
	/// </summary>
	private IEnumerator GiveUpConnectionRoutine(){
		connectionErrorText.text = "Error: Connection timeout";
		serverListStatusText.text = "Error: Connection timeout";
		yield return new WaitForSeconds(2f);
		serverScrollList.SetActive(true);
		serverListStatusText.text = string.Empty;
	}
	
	public void OnLANToggle(){
		OnRefreshServerListButton();
	}
	
	/// <summary>
	/// Ignored while a refresh is running. LAN mode asks the LAN broadcaster and otherwise the
	/// master server, both calling BuildServerList; the LAN toggle stays locked and the list hidden
	/// until that callback runs.
	/// </summary>
	public void OnRefreshServerListButton(){
		if (isRefreshingServerList){
			return;
		}

		if (toggleLAN.isOn){
			lanBroadcaster.StartSearchBroadCasting2(BuildServerList);
			isRefreshingServerList = true;
		} else {
			masterServerMgr.OnRefreshServerList(BuildServerList);
		}
		

		
		toggleLAN.interactable = false;
		serverListStatusText.text = "Refreshing server list...";
		serverScrollList.SetActive(false);
		isRefreshingServerList = true;
	}
	
	/// <summary>
	/// Callback for both server searches. An empty result only shows "No servers found" and leaves
	/// the list hidden; otherwise matching hosts get one row each and the list is shown. Either way
	/// refreshing is unlocked.
	/// </summary>
	public void BuildServerList(HostData[] returnedHostData){
		if (returnedHostData == null || returnedHostData.Length == 0){
			serverListStatusText.text = "No servers found";
			
		} else {
			PRIRITIX_Utilities.DestroyAllChildren(serverScrollList.transform);
			
			RectTransform serverScrollListRT = serverScrollList.GetComponent<RectTransform>();
			float serverListItemHeight = serverListItemPrefab.GetComponent<RectTransform>().sizeDelta.y;
			
			List<HostData> usableHosts = new List<HostData>();
			
			// A host is listed only when its comment equals this build's version string from
			// GetVersionWithoutLast; others are logged by name and skipped.
			string buildVerString = PRIRITIX_Utilities.GetVersionWithoutLast(Sys.buildVersion).ToString();
			for (int i = 0; i < returnedHostData.Length; i++) {
				if (returnedHostData[i].comment == buildVerString){
					usableHosts.Add(returnedHostData[i]);
				} else {
					Debug.Log("Ignoring server " + returnedHostData[i].gameName);
				}
			}
			
			int serverCount = usableHosts.Count;
			
			// Height is rows × (row height + padding) with a floor of 229. Example: 30-high rows,
			// padding 3, 4 servers give 132, so the list is 229 high.
			float totalHeight = Mathf.Max((serverListItemHeight + serverListPadding)*serverCount, 229);
			serverScrollListRT.anchoredPosition = new Vector2(0,totalHeight*-1);
			serverScrollListRT.sizeDelta = new Vector2(0,totalHeight);
			
			float topBottomTabPadding = serverListItemHeight/2*-1;
			
			for(int i = 0; i < usableHosts.Count; i++){
				GameObject newTempServerListItem = Instantiate(serverListItemPrefab,Vector3.zero,Quaternion.identity) as GameObject;
				ServerListItem newTempServerListItemScript = newTempServerListItem.GetComponent<ServerListItem>();
				newTempServerListItemScript.SetData(new ServerListItem.ServerInfo(usableHosts[i]), OnServerListItemClicked);
				
				newTempServerListItem.transform.SetParent(serverScrollList.transform,false);
				newTempServerListItem.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,topBottomTabPadding - (serverListItemHeight + serverListPadding) * i);
				
			}
			
			serverListStatusText.text = string.Empty;
			serverScrollList.SetActive(true);
		}
		
		isRefreshingServerList = false;
		toggleLAN.interactable = true;
		
	}

	public void OnConnectButton(){
		// Without a selected row the status text says so for 1.5 seconds; otherwise the selected
		// server is joined.
		if (activeServerListItem == null){
			StartCoroutine(NoServerSelectedRoutine());
		} else {
			OnAttemptJoinServer(activeServerListItem.serverInfo);
		}
	}

	/// <summary>
	/// Remembers whether the status said no servers were found, so that text and the hidden list
	/// come back after the message instead of an empty list.
	/// </summary>
	IEnumerator NoServerSelectedRoutine(){
		bool noServers = false;
		if (serverListStatusText.text == "No servers found"){
			noServers = true;
		}

		serverListStatusText.text = "No server selected";
		
		serverScrollList.SetActive(false);
		
		yield return new WaitForSeconds(1.5f);
		
		if (noServers){
			serverListStatusText.text = "No servers found";
		} else {
			serverListStatusText.text = string.Empty;
			serverScrollList.SetActive(true);
		}
	}

	/// <summary>
	/// Connects to the fixed playtest server; ConnectionTimeoutRoutine reports a timeout if there
	/// is still no connection after ten seconds.
	/// </summary>
	public void OnConnectPlaytestButton(){
		ConnectOnline();
		serverListStatusText.text = "Connecting to playtest server...";
		serverScrollList.SetActive(false);
		StartCoroutine(ConnectionTimeoutRoutine());
	}

	/// <summary>
	/// Starts play without a server: takes the local player's NetSyncer, initializes its local
	/// cameras and the skybox camera, resyncs the loadout, shows the HUD and opens the challenge
	/// browser two frames later.
	/// </summary>
	public void OnPlayOfflineButton(){
		localPlayer.netSyncer = localPlayer.gameObject.GetComponent<NetSyncer>();
		isPlayingOffline = true;

		LocalCameraManager[] localCams = CombatManager._localPlayerMgr.gameObject.GetComponentsInChildren<LocalCameraManager>();
		for (int i = 0; i < localCams.Length; i++){
			localCams[i].Initialize();
		}

		// The skybox camera is found by name and given the player's normal camera transform.
		GameObject.Find("SkyboxCam").SendMessage("Initialize", CombatManager._localPlayerMgr.normCam.transform);
		
		localPlayer.SendMessage("ResyncLoadout");//don't update Netsyncers, they're not ready until connected
		
		ShowPanel(UIHeadsUpDisplayPanel);

		challengeMenuButton.interactable = true;
		StartCoroutine(DelayedChallengeShow());
	}
	
	/// <summary>
	/// Two frames after the HUD, so the HUD's one-frame delayed input enabling has already run
	/// before the challenge browser disables input again.
	/// </summary>
	private IEnumerator DelayedChallengeShow() {	
		yield return null;
		yield return null;
		ShowPanel(UIChallengeBrowserPanel);
	}
	
	/// <summary>
	/// Ten seconds after a playtest connect, a still-null UDPManager.isServer counts as a timeout;
	/// the message stays two seconds before the list returns.
	/// </summary>
	private IEnumerator ConnectionTimeoutRoutine(){
		yield return new WaitForSeconds(10f);
		if (UDPManager.isServer == null) {
			connectionErrorText.text = "Error: Connection timeout";
			serverListStatusText.text = "Error: Connection timeout";
			yield return new WaitForSeconds(2f);
			serverScrollList.SetActive(true);
			serverListStatusText.text = string.Empty;
		}
	}
	
	/// <summary>
	/// Puts both feedback toggles in the toggle group so only one type can be chosen.
	/// </summary>
	public void OnSubmitFeedbackButton(){
		ShowPanel(UISubmitFeedbackPanel);
		submitFeedbackBugToggle.group = submitFeedbackFeedbackToggle.group = submitFeedbackToggleGroup;
	}
	
	/// <summary>
	/// While respawning, Resume takes the same route as Escape from the Escape menu, to the score
	/// or loadout panel; otherwise it returns to the HUD.
	/// </summary>
	public void OnResumeButton(){
		if (localPlayer.isRespawning){
			OnEscapeMenuButton();
		} else {
			ShowPanel(UIHeadsUpDisplayPanel);
		}
	}
	
	/// <summary>
	/// Shows the connect panel, disconnects and reloads the multiplayer scene; on reload Start
	/// skips the login panel when AccountManager.activeAccountInfo is set.
	/// </summary>
	public void OnLeaveServerButton(){
		ShowPanel(UIConnectPanel);
		udpMgr.Disconnect();
		Application.LoadLevel("_MultiplayerMap");
	}
	
	//MASTER SERVER STUFF
	public void OnLoginButton(){
		// Fields made only of spaces count as empty, and the check stops at the first missing
		// field.
		if (loginUsernameInputField.text.Replace(" ",string.Empty) == string.Empty){
			SetLoginError("Please enter your email");
			return;
		} else if (loginPasswordInputField.text.Replace(" ",string.Empty) == string.Empty){
			SetLoginError("Please enter a password");
			return;
		}
		
		SetLoginError("Logging in...");
		AccountManager.AttemptLogin(loginUsernameInputField.text, loginPasswordInputField.text, LoginCallback);
	}

	/// <summary>
	/// Success loads the account, opens the server browser and refreshes it; each failure status
	/// shows its own message, and any other status changes nothing.
	/// </summary>
	public void LoginCallback(AccountManager.LoginResult loginResult){
		if (loginResult.loginStatus == AccountManager.LoginResult.LoginStatus.success){
			//Login, saving auth, loading account info
			LoadAccountInfo(loginResult.accountInfo);
			ShowPanel(UIConnectPanel);
			OnRefreshServerListButton();
			
		} else if (loginResult.loginStatus == AccountManager.LoginResult.LoginStatus.incorrect){
			//Wrong details
			SetLoginError("Email and password don't match");
			
		} else if (loginResult.loginStatus == AccountManager.LoginResult.LoginStatus.notActive){
			//Inactive account
			SetLoginError("This account does not have active license");
			
		} else if (loginResult.loginStatus == AccountManager.LoginResult.LoginStatus.fail){
			//Trouble connecting with master server?
			SetLoginError("Error: " + loginResult.resultMessage);
			
		}  else if (loginResult.loginStatus == AccountManager.LoginResult.LoginStatus.banned) {
			SetLoginError("This account is banned");
		}
	}
	//END MASTER SERVER STUFF

	public void SubmitAutoBug(){
		// Builds the file name shape bugReport_<pilot>_<title>_<timestamp>, uploads the client log
		// under it and asks the server to save its log under the same name. Example: "Auto Bug"
		// condenses to "Auto_Bug".
		string sTitle = "Auto Bug";
		string condensedTitle = sTitle.Substring(0,Mathf.Min(sTitle.Length,16)).Replace(" ", "_");
		// Keeps only word characters, backslash, dot and underscore from the first 16 characters
		// once spaces have become underscores.
		condensedTitle = System.Text.RegularExpressions.Regex.Replace(condensedTitle,@"[^\w\\._]",string.Empty);
		string logFileName = "bugReport_" + CombatManager._localPlayerMgr.pilotName + "_" + condensedTitle + "_" +System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
		StartCoroutine(UploadBugLog(logFileName, condensedTitle, sTitle));
		SaveLogForBugReport(logFileName);
	}
	
	private void CheckForAutoLogin(){
		if (PlayerPrefs.HasKey("RememberedPassword")){
			SetLoginError("Logging in...");
			AS_MySQLFieldMethods.TryToLoginWithHashed(loginUsernameInputField.text, PlayerPrefs.GetString("RememberedPassword"), LoginAttempted, null);
			rememberLoginPassword.isOn = true;
			loginPasswordInputField.text = "*********";
		} else {
			rememberLoginPassword.isOn = false;
		}
	}

	public void OnExpoPlayButton(){

		// An email that is blank or has no @ becomes the text "null". A real email is used as the
		// display name and the absolute value of its hash code becomes Sys.accountId; otherwise
		// the id is -1. Then the HUD opens and the challenge named Basic Movement starts.
		if (loginUsernameInputField.text.Replace(" ",string.Empty) == string.Empty || !loginUsernameInputField.text.Contains("@")){
			loginUsernameInputField.text = "null";
		}
		
		if (loginUsernameInputField.text != "null"){
			expoEmail = loginUsernameInputField.text;
			
			//Override Display, so we can see the name and have an accountId to send off for ranking
			CombatManager._localPlayerMgr.displayName = expoEmail;
			Sys.accountId  = Mathf.Abs(expoEmail.GetHashCode());
		} else {
			expoEmail = "null";
			CombatManager._localPlayerMgr.displayName = "null";
			Sys.accountId  = -1;
		}

		Debug.Log("expoEmail.GetHashCode(): " + expoEmail.GetHashCode());
		Debug.Log("Sys.accountId: " + Sys.accountId);

		ShowPanel(UIHeadsUpDisplayPanel);
		cameraComposer.ChangeState(CameraComposer.CameraState.playing);
		combatMgr.EnableChallengeModeByname(NetworkSerializer.sString("Basic Movement"));
		combatMgr.challengeMgr.ResetChallengePlayer();
	}

	public void OnForgotPasswordButton(){
		AS_MySQLFieldMethods.TryToRecoverPassword(loginUsernameInputField.text, RecoverPasswordCallback, null);
	}
	
	/// <summary>
	/// Shows the recovery result only when the username field holds something with an @; otherwise
	/// asks for the email.
	/// </summary>
	public void RecoverPasswordCallback(string messageFromCoRoutine){
		if (loginUsernameInputField.text.Contains("@")){
			SetLoginError(messageFromCoRoutine);
		} else {
			SetLoginError("Enter your email in the username field and try again");
		}
		
		Debug.Log(messageFromCoRoutine);
	}
	
	/// <summary>
	/// Returns to login, clears the password and login state, and drops the stored password and
	/// token keys; auth_email stays, so the field is prefilled next time.
	/// </summary>
	public void OnLogoutButton(){
		ShowPanel(UILoginPanel);
		loginPasswordInputField.text = string.Empty;
		isLoggedIn = false;
		SetLoginError(string.Empty);
		AccountManager.activeAccountInfo = null;

		PlayerPrefs.DeleteKey("RememberedPassword");
		PlayerPrefs.DeleteKey("auth_token");
	}
	
	private void SetLoginError(string newError){
		errorText.text = newError;
	}
	
	/// <summary>
	/// A non-error reply is the account id as text; Convert.ToInt32 throws if it is not a number.
	/// The id is stored in Sys.accountId before the account download starts.
	/// </summary>
	public void LoginAttempted(string callbackMessage){
		if (AS_ErrorHandling.IsAnError(callbackMessage)){
			SetLoginError(callbackMessage);
		} else {
			int id = Sys.accountId = Convert.ToInt32(callbackMessage); //the user Id from the database!
			SuccessfulLogin(id);//continue on to download account info, contains the id now that we know its correct
		}
	}
	
	public void SuccessfulLogin(int id){
		SetLoginError("Logged in");
		AS_MySQLFieldMethods.TryToDownload(accountInfo, id, AccountInfoDownloaded, null);
	}
	
	/// <summary>
	/// Download errors are shown as they are. Otherwise the isactive lookup decides: 0 stops with a
	/// message, anything else uses the username as pilot and display name, stores it and opens the
	/// server browser.
	/// </summary>
	private void AccountInfoDownloaded(string message){
		if (AS_ErrorHandling.IsAnError(message)){
			SetLoginError(message);
		} else {
			if ( AS_MySQLFieldMethods.GetIndex(accountInfo.fields,"isactive") == 0){
				SetLoginError("Your account is not approved yet. Contact Sam Rivera.");
			} else {
				string accountUsername = AS_MySQLFieldMethods.GetFieldValue(accountInfo.fields,"username");
				
				SetLoginError("Logged in as " + accountUsername);
				
				
				playerName = CombatManager._localPlayerMgr.pilotName =CombatManager._localPlayerMgr.displayName = accountUsername;
				PlayerPrefs.SetString("LocalPlayerName",accountUsername);
				
				
				
				ShowPanel (UIConnectPanel);
				OnRefreshServerListButton();
				
				isLoggedIn = true;
			}
		}
	}

	private IEnumerator LogIP(string username){
		WWW ipFetchWWW = new WWW("http://checkip.dyndns.org");
		if( ipFetchWWW == null ) yield break;
		yield return ipFetchWWW;
		string myIpString = ipFetchWWW.text;
		myIpString = myIpString.Substring(myIpString.IndexOf(":") + 1);
		myIpString = myIpString.Substring(0 , myIpString.IndexOf("<"));
		
		
		WWW bugReportWWW = new WWW("http://studio.example/BugReporter/recordLogin.php?subject="+WWW.EscapeURL(username)+"&message="+WWW.EscapeURL(myIpString));
		
	}

	public void OnRegisterButton(){
		Application.OpenURL("http://account.gameaccounts.example");
	}
	
	/// <summary>
	/// Swaps the submit button label between bug and suggestion.
	/// </summary>
	public void OnSubmitFeedbackTypeChanged(bool isBug){
		feedbackSubmissionIsBug = isBug;
		
		if (feedbackSubmissionIsBug){
			submitFeedbackSubmitButtonText.text = "Submit Bug";
		} else {
			submitFeedbackSubmitButtonText.text = "Submit Suggestion";
		}
	}
	
	/// <summary>
	/// Starts a web request with the feedback and player name and returns without waiting, so the
	/// thank-you text is shown whether or not the request succeeds.
	/// </summary>
	public string OnSubmitFeedbackFromConsole(string newFeedback){
		WWW emailer = new WWW("http://studio.example/BugReporter/emailer.php" + "?subject=" + WWW.EscapeURL("New feedback submitted by: " + playerName) +"&message="+ WWW.EscapeURL(newFeedback + "\n\nSubmitted " + playerName + " on " + System.DateTime.Now.ToString() ));
		return "Thanks for the feedback!";
	}
	
	/// <summary>
	/// Condenses the text the same way as SubmitAutoBug. Example: "Gun jams after reload!" keeps
	/// the first 16 characters "Gun jams after r" and becomes "Gun_jams_after_r"; the full text
	/// still goes in the report.
	/// </summary>
	public string OnSubmitBugFromConsole(string newFeedback){
		string bugDescription = newFeedback;
		
		string condensedName = bugDescription.Substring(0,Mathf.Min(bugDescription.Length,16)).Replace(" ", "_");
		condensedName = System.Text.RegularExpressions.Regex.Replace(condensedName,@"[^\w\\._]",string.Empty);
		
		
		string logFileName = "bugReport_" + CombatManager._localPlayerMgr.pilotName + "_" + condensedName + "_" +System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
		StartCoroutine(UploadBugLog(logFileName, condensedName, newFeedback));
		SaveLogForBugReport(logFileName);
		
		return "Thanks for the bug report!";
	}
	
	/// <summary>
	/// Adds .txt, takes the client log from LogManager with 1000000 as the size argument and posts
	/// it as a file form. Errors are logged, and the report request with the expected log link is
	/// sent afterwards whether or not the upload succeeded.
	/// </summary>
	IEnumerator UploadBugLog(string logName, string bugTitle, string bugDescription){
		logName = logName + ".txt";
		string uploadURL = "https://account.gameaccounts.example/gamelogs/uploadLog.php";
		byte[] logBinary = logMgr.SaveLogToBytes(1000000);
		Debug.Log("logBinary length: " +logBinary.Length);

		//create form to upload
		WWWForm form = new WWWForm();
		form.AddBinaryData("fileToUpload",logBinary,logName,"text/plain");
		WWW w = new WWW(uploadURL,form);
		yield return w;
		
		if (!string.IsNullOrEmpty(w.error)){
			Debug.LogError(w.error);
		}else{
			Debug.Log("Finished uploading log " + w.error);
		}
		yield return null;
		
		string logURL = "https://account.gameaccounts.example/gamelogs/uploads/" + logName;
		
		WWW bugReportWWW = new WWW("http://studio.example/BugReporter/emailer.php"+ "?subject=" + WWW.EscapeURL(bugTitle) +"&message="+ WWW.EscapeURL(bugDescription + "\nLog: " + logURL));
	}
	
	/// <summary>
	/// A title made only of spaces is rejected. Bugs request a server log save and upload the
	/// client log with the description and submitter; suggestions send only the text. Both fields
	/// are then cleared and the Escape menu is shown.
	/// </summary>
	public void OnSubmitFeedbackSubmitButton(){
		if (submitFeedbackTitleInput.text.Replace(" ",string.Empty).Length == 0){
			return;
		}
		
		if(feedbackSubmissionIsBug) {
			string logFileName = "bugReport_" + CombatManager._localPlayerMgr.pilotName + "_" + submitFeedbackTitleInput.text.Replace(" ","_") + "_" +System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
			SaveLogForBugReport(logFileName);
			
			string bugDescriptionLogged = submitFeedbackDescriptionInput.text+"\n\nSubmitted by: "+ playerName +" on " + System.DateTime.Now.ToString();
			StartCoroutine(UploadBugLog(logFileName, submitFeedbackTitleInput.text, bugDescriptionLogged));
			
		}else{
			//Feature Request
			WWW emailer = new WWW("http://studio.example/BugReporter/emailer.php"+ "?subject=" + WWW.EscapeURL("New feedback: " + submitFeedbackTitleInput.text) +"&message="+ WWW.EscapeURL(submitFeedbackDescriptionInput.text+"\n\nSubmitted by: "+ playerName +" on " + System.DateTime.Now.ToString()));
		}
		
		submitFeedbackTitleInput.text = submitFeedbackDescriptionInput.text = string.Empty;
		
		ShowPanel(UIEscapeMenuPanel);
	}
	
	/// <summary>
	/// Restores InputManager defaults, writes each binding to PlayerPrefs as Bind_&lt;inputId&gt;
	/// and refreshes the rows; the rows are indexed by the input count, so a mismatch is logged and
	/// a shorter controlEntries array throws.
	/// </summary>
	public void OnResetDefaultControlsButton(){
		Debug.Log("Setting default controls");
		inputMgr.ResetToDefaultInputs();
		
		for (int i = 0; i < inputMgr.inputs.Length; i++){
			PlayerPrefs.SetString("Bind_"+inputMgr.inputs[i].inputId, inputMgr.inputs[i].inputKey);
		}
		
		if (inputMgr.inputs.Length != controlEntries.Length){
			Debug.LogError("Key bind menu not set properly!");
		}
		
		for (int i = 0; i < inputMgr.inputs.Length; i++) {
			controlEntries[i].SetData(inputMgr.inputs[i].inputDisplay,inputMgr.inputs[i].inputId, inputMgr.inputs[i].inputKey);
		}
	}

	/// <summary>
	/// Writes each default whose key is missing, stored by its declared type; existing values are
	/// never changed.
	/// </summary>
	private void CheckDefaultSettings(){
		for (int i = 0; i < defaultPreferences.Length; i++){
			if (!PlayerPrefs.HasKey(defaultPreferences[i].key)){
				Debug.Log("Setting default for " + defaultPreferences[i].key + " : " + defaultPreferences[i].value);

				if (defaultPreferences[i].PrefType == Preference.PrefTypes.PrefString){
					PlayerPrefs.SetString(defaultPreferences[i].key, defaultPreferences[i].value);
				} else if (defaultPreferences[i].PrefType == Preference.PrefTypes.PrefInt){
					PlayerPrefs.SetInt(defaultPreferences[i].key, int.Parse(defaultPreferences[i].value));
				} else if (defaultPreferences[i].PrefType == Preference.PrefTypes.PrefFloat){
					PlayerPrefs.SetFloat(defaultPreferences[i].key, float.Parse(defaultPreferences[i].value, System.Globalization.CultureInfo.InvariantCulture));
				} else if (defaultPreferences[i].PrefType == Preference.PrefTypes.PrefBool){
					PlayerPrefs.SetInt(defaultPreferences[i].key, int.Parse(defaultPreferences[i].value));
				}
			}
		}
	}
	
	/// <summary>
	/// Startup settings load for player builds, in order: defaults, key bindings, frame limit,
	/// resolution fields, field of view, mouse sensitivity, motion blur, vsync, anisotropic
	/// filtering, anti-aliasing, texture resolution, HDR, HUD blur and shaders, ending with a
	/// render texture rebuild.
	/// </summary>
	private void LoadSavedSettings(){
		
		CheckDefaultSettings();
		
		//Controls
		if (!PlayerPrefs.HasKey("Bind_MoveForward")){
			//If the first binding doesn't exist, set em all to default
			for(int i = 0; i < inputMgr.inputs.Length; i++){
				// When Bind_MoveForward is missing, every binding gets InputManager's default key,
				// treating the install as new.
				PlayerPrefs.SetString("Bind_"+inputMgr.inputs[i].inputId, inputMgr.inputs[i].inputKey);
			}
			
			if (inputMgr.inputs.Length != controlEntries.Length){
				Debug.LogError("Key bind menu not set properly!");
			}
			
			for (int i = 0; i < inputMgr.inputs.Length; i++) {
				controlEntries[i].SetData(inputMgr.inputs[i].inputDisplay,inputMgr.inputs[i].inputId, inputMgr.inputs[i].inputKey);
			}
		}
		
		// Each of these bindings gets its default whenever its own key is missing, even if
		// Bind_MoveForward exists.
		if (!PlayerPrefs.HasKey("Bind_Reload")){
			PlayerPrefs.SetString("Bind_Reload","R");
		}
		
		if (!PlayerPrefs.HasKey("Bind_SelectHeld")){
			PlayerPrefs.SetString("Bind_SelectHeld","Alpha5");
		}
		
		if (!PlayerPrefs.HasKey("Bind_RestartChallenge")){
			PlayerPrefs.SetString("Bind_RestartChallenge","Return");
		}
		
		// Bind_TeamChat is written only when Bind_GlobalChat is missing.
		if (!PlayerPrefs.HasKey("Bind_GlobalChat")){
			PlayerPrefs.SetString("Bind_GlobalChat","Y");
			PlayerPrefs.SetString("Bind_TeamChat","U");
		}

		//v6.3.1 - max framerate
		Application.targetFrameRate = ConfigManager.ReadInt("Graphics", "MaxFPS");
		
		if (inputMgr.inputs.Length != controlEntries.Length){
			Debug.LogError("Key bind menu not set properly!");
		}
		
		// Rows show the stored bindings, then InputManager registers them.
		for (int i = 0; i < inputMgr.inputs.Length; i++) {
			controlEntries[i].SetData(inputMgr.inputs[i].inputDisplay,inputMgr.inputs[i].inputId, PlayerPrefs.GetString("Bind_"+inputMgr.inputs[i].inputId));
		}
		inputMgr.RegisterInputs();
		
		// The settings panel is switched on while its widgets are filled and off again near the
		// end of this method.
		UISettingsPanel.SetActive(true);
		
		settingsResolutionX.text = Screen.width.ToString();
		settingsResolutionY.text = Screen.height.ToString();
		
		settingsFullScreenToggle.isOn = Screen.fullScreen;
		
		// UpdateFov clamps the cameras to 70 to 110 and writes the value back to the config.
		UpdateFov(ConfigManager.ReadInt("Graphics","FieldOfView"));
		settingsFovInputField.text = currentFov.ToString();
		settingsFovSlider.value = currentFov;

		float mouseSensitivity = ConfigManager.ReadFloat("Controls","MouseSensitivity");
		// A stored sensitivity of 0 is replaced with 0.5.
		if (mouseSensitivity == 0){
			mouseSensitivity = 0.5f;
		}
		
		UpdateMouseSensitivity(mouseSensitivity);
		settingsMouseSensitivityInputField.text = mouseSensitivity.ToString();
		settingsMouseSensitivitySlider.value = mouseSensitivity;
		
		
		if (ConfigManager.ReadBool("Graphics","MotionBlur")){
			ViewCamMotionBlurGO.SendMessage("TurnOnMotionBlur");
			SettingsMotionBlurToggle.isOn = true;
		} else {
			ViewCamMotionBlurGO.SendMessage("TurnOffMotionBlur");
			SettingsMotionBlurToggle.isOn = false;
		}
		
		if (ConfigManager.ReadBool("Graphics","Vsync")){
			QualitySettings.vSyncCount = 1;
			SettingsVsyncToggle.isOn = true;
		} else {
			QualitySettings.vSyncCount = 0;
			SettingsVsyncToggle.isOn = false;
		}
		
		if (ConfigManager.ReadBool("Graphics","AnisotropicFiltering")){
			QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
			SettingsAnisotropicFilteringToggle.isOn = true;
		} else {
			QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
			SettingsAnisotropicFilteringToggle.isOn = false;
		}
		
		// The config stores sample counts 0, 2, 4 or 8, which map to slider positions 0 to 3;
		// anything else is logged and treated as 4x at position 2, and that corrected value is
		// applied.
		int aa = ConfigManager.ReadInt("Graphics","AntiAliasing");
		if (aa == 0){
			settingsCurrentAntiAliasText.text = "None";
			settingsAntiAliasSlider.value = 0;
		} else if (aa == 2){
			settingsCurrentAntiAliasText.text = "2x";
			settingsAntiAliasSlider.value = 1;
		} else if (aa == 4){
			settingsCurrentAntiAliasText.text = "4x";
			settingsAntiAliasSlider.value = 2;
		} else if (aa == 8){
			settingsCurrentAntiAliasText.text = "8x";
			settingsAntiAliasSlider.value = 3;
		} else {
			Debug.LogWarning("Invalid AntiAliasing setting found in config. Valid values include 0, 2, 4, 8.");
			settingsCurrentAntiAliasText.text = "4x";
			settingsAntiAliasSlider.value = 2;
			aa = 4;
		}
		
		QualitySettings.antiAliasing = aa;
		
		// The config stores the slider position 0 to 2, and masterTextureLimit is 2 minus it: 0
		// gives limit 2, a quarter of full size; 1 gives half; 2 gives full. Unknown values fall
		// back to full resolution.
		int texQ = ConfigManager.ReadInt("Graphics","TextureQuality");
		int texRes = 0;

		int testMasterTextureLimit = 0;

		if (texQ == 0){
			settingsCurrentTextureResText.text = "1/4 Res";
			settingsTextureResSlider.value = texRes = 0;

			testMasterTextureLimit = 2;
		} else if (texQ == 1){
			settingsCurrentTextureResText.text = "1/2 Res";
			settingsTextureResSlider.value = texRes = 1;

			testMasterTextureLimit = 1;
		} else if (texQ == 2){
			settingsCurrentTextureResText.text = "Full Res";
			settingsTextureResSlider.value = texRes = 2;

			testMasterTextureLimit = 0;
			
		} else {
			Debug.LogWarning("Invalid TextureQuality setting found in config. Valid values include 0, 1, 2.");
			settingsCurrentTextureResText.text = "Full Res";
			settingsTextureResSlider.value = texRes = 2;

			testMasterTextureLimit = 0;

		}

		QualitySettings.masterTextureLimit = testMasterTextureLimit;

		ToggleHDR(ConfigManager.ReadBool("Graphics","HDR"));
		ToggleHUDBlur(ConfigManager.ReadBool("Graphics","BlurHUD"));
		ToggleNiceShaders(ConfigManager.ReadBool("Graphics","NiceShaders"));
		
		UISettingsPanel.SetActive(false);
		
		RecreateRenderTexture();
	}

	/// <summary>
	/// Turns both blur scripts on or off and swaps the shared blur material's shader and tint; only
	/// the enabled path binds blurRT as _Texture.
	/// </summary>
	public void ToggleHUDBlur(bool newVal){
		blurScript.enabled = blurScript2.enabled = newVal;
		
		if (newVal){
			blurMat.shader = blurEnabledShader;
			blurMat.color = blurEnabledColor;
			blurMat.SetTexture("_Texture",blurRT);
		} else {
			blurMat.shader = blurDisabledShader;
			blurMat.color = blurDisabledColor;
		}
	}
	
	public void ToggleNiceShaders(bool newVal){
		// Nice shaders on means simple shaders off; SyncGroups applies the change.
		lightingDirector.useSimpleShaders = !newVal;
		lightingDirector.SyncGroups();
	}
	
	public void ToggleHDR(bool newVal){
		bloomScript.enabled = newVal;
	}
	
	private void SetSettingsErrorText(string newError){
		settingsErrorText.text = newError;
	}

	public void OnApplyResolutionButton(){
		StartCoroutine(SetResolutionRoutine());
	}

	/// <summary>
	/// Applies the typed resolution and full-screen flag and retries every three seconds until the
	/// screen matches both; non-numeric fields throw in int.Parse before any change. After a match
	/// it saves the values and rebuilds the render texture. Dedicated server builds stop at once.
	/// </summary>
	private IEnumerator SetResolutionRoutine(){
		if (Sys.buildType == Sys.BuildType.server) {
            yield break;
        }

		int newX = int.Parse(settingsResolutionX.text);
		int newY = int.Parse(settingsResolutionY.text);
		
		bool hasFinishedChanging = false;
		while (!hasFinishedChanging){
			Vector2 currentResolution = new Vector2(Screen.width, Screen.height);
			Vector2 desiredResolution = new Vector2(newX, newY);
			
			if (Screen.fullScreen == settingsFullScreenToggle.isOn && currentResolution == desiredResolution) { //if the screen matches what we want, the resolution is applied
				SetSettingsErrorText("Resolution successfully set to " + desiredResolution);
				hasFinishedChanging = true;
			} else {
				SetSettingsErrorText("Resolution not set yet, retrying...");
				Screen.SetResolution(newX, newY, settingsFullScreenToggle.isOn);

				yield return new WaitForSeconds(3f); //wait for monitor to update fullscreen settings
			}
		}
		
		yield return null;

		ConfigManager.WriteInt("Graphics","ResolutionX",int.Parse(settingsResolutionX.text));
		ConfigManager.WriteInt("Graphics","ResolutionY",int.Parse(settingsResolutionY.text));
		ConfigManager.WriteBool("Graphics","FullScreen",settingsFullScreenToggle.isOn);
		
		RecreateRenderTexture();
		SetSettingsErrorText("Resolution successfully set and rendertexture is rebuilt!");
	}
	
	/// <summary>
	/// Slider changes copy the whole-number value into the field; field edits are parsed and
	/// accepted only inside the slider range, where they also move the slider. An empty field is
	/// ignored, non-numeric text throws in int.Parse, and edit-mode events are ignored.
	/// </summary>
	public void OnFovChanged(bool slider){
		if (Application.isEditor && !Application.isPlaying){
			return;
		}
		//true if it's the FOV slider
		
		if ( slider == true ){
			int newVal = (int)settingsFovSlider.value;
			settingsFovInputField.text = newVal.ToString();
			UpdateFov(newVal);
		} else {
			//it's the input field
			if (settingsFovInputField.text == string.Empty){
				return;
			}
			
			int newVal = int.Parse(settingsFovInputField.text);
			
			if (newVal >= settingsFovSlider.minValue && newVal <= settingsFovSlider.maxValue){
				settingsFovInputField.text = newVal.ToString();
				settingsFovSlider.value = newVal;
				SetSettingsErrorText(string.Empty);
				UpdateFov(newVal);
			} else {
				SetSettingsErrorText("FOV has to be between " + settingsFovSlider.minValue +" and " +settingsFovSlider.maxValue);
			}
		}
	}
	
	public void OnMouseSensitivityChanged(bool slider){
		if (Application.isEditor && !Application.isPlaying){
			return;
		}
		//slider is true if it's the mouse sensitivity slider
		
		if ( slider == true){
			float newVal = settingsMouseSensitivitySlider.value;
			// The custom format "##.##" drops a leading zero and extra digits: 0.5 shows as ".5"
			// and 1.234 as "1.23".
			settingsMouseSensitivityInputField.text = newVal.ToString("##.##");
			UpdateMouseSensitivity(newVal);
		} else {
			//it's the input field
			if (settingsMouseSensitivityInputField.text == string.Empty){
				return;
			}

			// Field text is parsed with the current culture's float rules; empty text was skipped
			// above, and out-of-range values only show an error.
			float newVal = float.Parse(settingsMouseSensitivityInputField.text);
			
			if (newVal >= settingsMouseSensitivitySlider.minValue && newVal <= settingsMouseSensitivitySlider.maxValue){
				settingsMouseSensitivityInputField.text = newVal.ToString();
				settingsMouseSensitivitySlider.value = newVal;
				SetSettingsErrorText(string.Empty);
				UpdateMouseSensitivity(newVal);
			} else {
				SetSettingsErrorText("Mouse Sensitivity has to be between " + settingsMouseSensitivitySlider.minValue +" and " +settingsMouseSensitivitySlider.maxValue);
			}
		}
	}
	
	/// <summary>
	/// Slider positions 0 to 3 become 1, 2, 4 and 8 samples. Unity gets 1 for none while the config
	/// gets 0, so LoadSavedSettings reads it back as None. Example: position 0 sets antiAliasing 1
	/// and writes 0.
	/// </summary>
	public void OnAntiAliasSliderChange(){
		int newVal = (int)settingsAntiAliasSlider.value;
		int newAA = 0;
		switch (newVal){
		case 0:
			QualitySettings.antiAliasing = newAA = 1;
			settingsCurrentAntiAliasText.text = "None";
			break;
		case 1:
			QualitySettings.antiAliasing = newAA = 2;
			settingsCurrentAntiAliasText.text = "2x";
			break;
		case 2:
			QualitySettings.antiAliasing = newAA = 4;
			settingsCurrentAntiAliasText.text = "4x";
			break;
		case 3:
			QualitySettings.antiAliasing = newAA = 8;
			settingsCurrentAntiAliasText.text = "8x";
			break;
		}
		
		//"None" is stored as 0 in the config
		if (newAA == 1){
			newAA = 0;
		}
		
		ConfigManager.WriteInt("Graphics","AntiAliasing",newAA);
		
		RecreateRenderTexture();
	}
	
	/// <summary>
	/// Slider 0, 1, 2 sets masterTextureLimit 2, 1, 0; the slider value, not the limit, goes to the
	/// config, matching the mapping in LoadSavedSettings.
	/// </summary>
	public void OnTextureResSliderChange(){
		int newVal = (int)settingsTextureResSlider.value;
		int textureResToSet = 0;
		switch (newVal){
			case 0:
			QualitySettings.masterTextureLimit = textureResToSet = 2;
			settingsCurrentTextureResText.text = "1/4 Res";
			break;
			case 1:
			QualitySettings.masterTextureLimit = textureResToSet = 1;
			settingsCurrentTextureResText.text = "1/2 Res";
			break;
			case 2:
			QualitySettings.masterTextureLimit = textureResToSet = 0;
			settingsCurrentTextureResText.text = "Full Res";
			break;
		}
		
		ConfigManager.WriteInt("Graphics",
		                       "TextureQuality",
		                       newVal);//save the slider value, so it reads back the same way from the config
	}
	
	public void OnMotionBlurToggleChange(){
		// Toggle events outside play mode return here and never write the config.
		if (!Application.isPlaying){
			return;
		}
		
		if (SettingsMotionBlurToggle.isOn){
			
			ViewCamMotionBlurGO.SendMessage("TurnOnMotionBlur");
			
			ConfigManager.WriteBool("Graphics",
			                        "MotionBlur",
			                        true);
		} else {
			ViewCamMotionBlurGO.SendMessage("TurnOffMotionBlur");
			
			ConfigManager.WriteBool("Graphics",
			                        "MotionBlur",
			                        false);
		}
	}
	
	public void OnVsyncToggleChange(){
		if (SettingsVsyncToggle.isOn){
			QualitySettings.vSyncCount = 1;
			
			ConfigManager.WriteBool("Graphics",
			                        "Vsync",
			                        true);
			
		} else {
			QualitySettings.vSyncCount = 0;
			
			ConfigManager.WriteBool("Graphics",
			                        "Vsync",
			                        false);
		}
	}
	
	public void OnAnisotropicFilteringToggleChange(){
		if (SettingsAnisotropicFilteringToggle.isOn){
			QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
			
			
			ConfigManager.WriteBool("Graphics",
			                        "AnisotropicFiltering",
			                        true);
		} else {
			QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
			
			
			ConfigManager.WriteBool("Graphics",
			                        "AnisotropicFiltering",
			                        false);
		}
	}

	/// <summary>
	/// Switches from the debug tab to the console tab, then splits the text on single spaces: the
	/// first piece is the command and the rest are arguments. Example: "kick  bob" with two spaces
	/// gives arguments "" and "bob". Blank input is not logged, and the field is always cleared.
	/// </summary>
	public void OnSubmitConsoleCommand(){
		if (consoleDisplay == 1){
			ToggleConsoleDisplay(0);
		}
		
		string input = ConsoleInputField.text;

		if (input.Replace(" ",string.Empty) != string.Empty){
			string[] splitInput = input.Split(' ');
			string commandKeyword = splitInput[0];
			
			string[] args = splitInput.Skip(1).ToArray();
			
			LogToConsole("> " + input);
			
			if (consoleCommandsRepository.HasCommand(commandKeyword)){
				LogToConsole(consoleCommandsRepository.ExecuteCommand(commandKeyword, args));
			} else {
				LogToConsole("Command " + commandKeyword + " not found");
			}
		}

		ConsoleInputField.text = string.Empty;
	}
	
	/// <summary>
	/// 0 shows the command log and 1 the debug log, disabling the tab button already selected;
	/// other values are stored but nothing is redrawn.
	/// </summary>
	public void ToggleConsoleDisplay(int newDisplay){
		consoleDisplay = newDisplay;
		
		if (newDisplay == 0){
			UpdateConsoleLog();
			consoleTabConsole.interactable = false;
			consoleTabDebugLog.interactable = true;
		} else if (newDisplay == 1){
			UpdateDebugLog();
			consoleTabConsole.interactable = true;
			consoleTabDebugLog.interactable = false;
		}
	}
	
	/// <summary>
	/// Redraws the tab stored in consoleDisplay; UIUpdate calls it when the console opens.
	/// </summary>
	public void UpdateConsoleDisplay(){
		if (consoleDisplay == 0){
			UpdateConsoleLog();
			consoleTabConsole.interactable= false;
			consoleTabDebugLog.interactable = true;
		} else if (consoleDisplay == 1){
			UpdateDebugLog();
			consoleTabConsole.interactable = true;
			consoleTabDebugLog.interactable = false;
		}
		
	}
	
	/// <summary>
	/// Redraws only when the debug log grew since the last check; Update calls this each frame
	/// while the debug tab is open.
	/// </summary>
	private void CheckForUpdateDebugLog(){
		if ( logMgr.logHistory.Count > lastDebugLogCount ){
			lastDebugLogCount = logMgr.logHistory.Count;
			UpdateDebugLog();
		}
	}
	
	public void UpdateDebugLog(){
		if (UIConsolePanel.activeInHierarchy && consoleDisplay == 1){
			string buildString = "...";
			
			// Shows the last maxLogEntriesToDisplay lines. Example: 250 lines with a limit of 100
			// start at index 150.
			int logStartIndex = Mathf.Max( 0, logMgr.logHistory.Count - maxLogEntriesToDisplay);
			
			for (int i = logStartIndex; i < logMgr.logHistory.Count; i++) {
				// Lines containing Exception: or Error: are orange and those with Warning: are
				// yellow, through rich-text color tags.
				if (logMgr.logHistory[i].ToString().Contains("Exception:") || logMgr.logHistory[i].ToString().Contains("Error:")){
					buildString += "\n" + "<color=#ff6000>" + logMgr.logHistory[i] + "</color>";
				} else if (logMgr.logHistory[i].ToString().Contains("Warning:")) {
					buildString += "\n" + "<color=#ffff67>" + logMgr.logHistory[i] + "</color>";
				} else {
					buildString += "\n" + logMgr.logHistory[i];
				}
			}
			consoleDisplayText.text = buildString;
			
			StartCoroutine(UpdateScrollbarRoutine());
		}
	}
	
	public void UpdateConsoleLog(){
		string buildString = "...";
		
		int logStartIndex = Mathf.Max( 0, consoleLog.logHistory.Count - maxLogEntriesToDisplay);
		
		for (int i = logStartIndex; i < consoleLog.logHistory.Count; i++) {
			buildString += "\n" + consoleLog.logHistory[i];
		}
		consoleDisplayText.text = buildString;
		
		StartCoroutine(UpdateScrollbarRoutine());
	}
	
	/// <summary>
	/// Waits two frames so the new text has been laid out, then sets the scrollbar value to 0.
	/// </summary>
	IEnumerator UpdateScrollbarRoutine(){
		yield return null;
		yield return null;
		consoleScrollBar.value = 0;
	}
	
	/// <summary>
	/// Dropped while consoleLog is null, as on server builds and before UIStart assigns it. The
	/// text is redrawn only when the console tab is visible.
	/// </summary>
	public void LogToConsole(string newConsoleString){
		
		if (consoleLog==null){
			return;
		}
		
		consoleLog.Log(newConsoleString);
		
		if (UIConsolePanel.activeInHierarchy && consoleDisplay == 0){
			UpdateConsoleLog();
		}
	}
	
	/// <summary>
	/// Creates five score rows and five post-game rows per team under their panels. Each row is 30
	/// high and 10 narrower than its anchors, with row i at y = -70 - 30i, so rows sit at -70,
	/// -100, -130, -160 and -190.
	/// </summary>
	private void InitializeScoreboard(){
		friendlyScoreEntries = new ScoreboardEntry[5];
		enemyScoreEntries = new ScoreboardEntry[5];

		friendlyPostGameEntries = new ScoreboardEntry[5];
		enemyPostGameEntries = new ScoreboardEntry[5];

        for (int i = 0; i < friendlyScoreEntries.Length; i++){
			GameObject entry = (GameObject)Instantiate(scoreEntryPrefab,Vector3.zero,Quaternion.identity);
			entry.transform.SetParent(friendlyScorePanel,false);
			RectTransform entryRT = entry.GetComponent<RectTransform>();
			entryRT.anchoredPosition = new Vector2(0,-70 - i * 30);
            // A Vector3 is assigned to the Vector2 sizeDelta, so its z is dropped.
            entryRT.sizeDelta = entry.GetComponent<RectTransform>().sizeDelta = new Vector3(-10,30);
			friendlyScoreEntries[i] = entry.GetComponent<ScoreboardEntry>();

			GameObject ppEntry = (GameObject)Instantiate(postGameEntryPrefab, Vector3.zero, Quaternion.identity); //prep the postgame screen
            ppEntry.transform.SetParent(friendlyPostGamePanel, false);
            RectTransform ppEntryRT = ppEntry.GetComponent<RectTransform>();
            ppEntryRT.anchoredPosition = new Vector2(0, -70 - i * 30);
            ppEntryRT.sizeDelta = ppEntry.GetComponent<RectTransform>().sizeDelta = new Vector3(-10, 30);
            friendlyPostGameEntries[i] = ppEntry.GetComponent<ScoreboardEntry>();
        }
		
		for (int i = 0; i < enemyScoreEntries.Length; i++){
			GameObject entry = (GameObject)Instantiate(scoreEntryPrefab,Vector3.zero,Quaternion.identity);
			entry.transform.SetParent(enemyScorePanel,false);
			RectTransform entryRT = entry.GetComponent<RectTransform>();
			entryRT.anchoredPosition = new Vector2(0,-70 - i * 30);
            entryRT.sizeDelta = entry.GetComponent<RectTransform>().sizeDelta = new Vector3(-10,30);
			enemyScoreEntries[i] = entry.GetComponent<ScoreboardEntry>();

			GameObject ppEntry = (GameObject)Instantiate(postGameEntryPrefab, Vector3.zero, Quaternion.identity);
            ppEntry.transform.SetParent(enemyPostGamePanel, false);
            RectTransform ppEntryRT = ppEntry.GetComponent<RectTransform>();
            ppEntryRT.anchoredPosition = new Vector2(0, -70 - i * 30);
            ppEntryRT.sizeDelta = ppEntry.GetComponent<RectTransform>().sizeDelta = new Vector3(-10, 30);
            enemyPostGameEntries[i] = ppEntry.GetComponent<ScoreboardEntry>();
        }
	}

	/// <summary>
	/// Always keeps the newest payload but redraws only while the score panel is open; opening it
	/// later draws from the stored data.
	/// </summary>
	public void OnUpdateScoreboardData(byte[] newScoreboardDataBytes){
		currentScoreData = (ScoreboardEntry.ScorePayload)NetworkSerializer.dClass(newScoreboardDataBytes, typeof(ScoreboardEntry.ScorePayload));
		if (UIScorePanel.activeInHierarchy){ //v7.2.1 - only update if sb is open (no updates when pregame screen is open)
			UpdateScoreboard();
		}
	}
	
	/// <summary>
	/// Stores the match result and fills the post-game screen, which appears after a delay.
	/// </summary>
	public void OnReceivePostGameData(byte[] postGameDataBytes){
		lastGameData = (ScoreboardEntry.PostGamePayload)NetworkSerializer.dClass(postGameDataBytes, typeof(ScoreboardEntry.PostGamePayload));
		UpdatePostGameScreen();
	}
	
	/// <summary>
	/// Fills the post-game rows the same way as UpdateScoreboard. Spectators (team 0) see team 1 on
	/// the left and team 2 on the right; players see their own team on the left. Entries outside
	/// teams 1 and 2 are skipped, unused rows are hidden, then the title is set and the panel
	/// appears five seconds later.
	/// </summary>
	public void UpdatePostGameScreen(){
		if (lastGameData == null){
			Debug.LogError("Trying to update post game screen with no data");
            return;
		}
		
		bool hasFoundEnd = false;
		
		int friendlyPlayerCount = 0;
		int enemyPlayerCount = 0;
		
		for (int i = 0; i < lastGameData.scoreEntries.Length; i++) {
			// UpdateScores fills its ten-slot array from the front, so the first null entry marks
			// the end of the players.
			if (lastGameData.scoreEntries[i] == null) {
				hasFoundEnd = true;
				break;
			}
			
			if (PlayerManager.localPlayerTeam == 0) {

				//v6.2.2 - stop changing the spectator scoreboard
				if (lastGameData.scoreEntries[i].team != 1 && lastGameData.scoreEntries[i].team != 2){
					
				} else {
					if (lastGameData.scoreEntries[i].team == 1) {
						//spectator and team 1
						friendlyPostGameEntries[friendlyPlayerCount].UpdateVisuals(lastGameData.scoreEntries[i]);
						friendlyPlayerCount++;
					} else if (lastGameData.scoreEntries[i].team == 2){
						//spectator and team 2
						enemyPostGameEntries[enemyPlayerCount].UpdateVisuals(lastGameData.scoreEntries[i]);
						enemyPlayerCount++;
					}
				}

			} else {

				if (lastGameData.scoreEntries[i].team != 1 && lastGameData.scoreEntries[i].team != 2){
					//team spectator, skip
					continue;
				}
				
				// More than five players on one side would index past the five rows.
				if (lastGameData.scoreEntries[i].team == PlayerManager.localPlayerTeam) {
					//self or friendly
					friendlyPostGameEntries[friendlyPlayerCount].UpdateVisuals(lastGameData.scoreEntries[i]);
					friendlyPlayerCount++;
				} else if (lastGameData.scoreEntries[i].team != PlayerManager.localPlayerTeam){
					//enemy
					enemyPostGameEntries[enemyPlayerCount].UpdateVisuals(lastGameData.scoreEntries[i]);
					enemyPlayerCount++;
				}
			}

		}
		
		//Clear unused slots
		for (int f = friendlyPlayerCount; f < 5; f++) {
			friendlyPostGameEntries[f].HideVisuals();
		}
		
		for (int e = enemyPlayerCount; e < 5; e++) {
			enemyPostGameEntries[e].HideVisuals();
		}
		
		// Players on team 1 or 2 see Victory or Defeat; anyone else sees which team won.
		if (CombatManager._localPlayerMgr.team == 1 || CombatManager._localPlayerMgr.team == 2) {
			if (lastGameData.winnerTeam == CombatManager._localPlayerMgr.team) {
				postGameScreenTitleText.text = "Victory";
			} else {
				postGameScreenTitleText.text = "Defeat";
			}
		} else {
			postGameScreenTitleText.text = "Team " + lastGameData.winnerTeam + " wins!";
		}
		
		StartCoroutine(DelayedPostGameScreenRoutine());
	}
	
	IEnumerator DelayedPostGameScreenRoutine(){
		yield return new WaitForSeconds(5f); //show the match's scores for a few seconds
		ShowPanel(UIPostGamePanel);
	}

	/// <summary>
	/// Tells an unready player how to ready up, and a ready one that the match is waiting for more
	/// players.
	/// </summary>
	public void UpdateReadyStatusText(){
		if(!CombatManager._localPlayerMgr.isReady) {
			readyStatusText.text = "Press F4 to ready up!";
		} else {
			readyStatusText.text = "Waiting until we reach the minimum number of players.";
		}
	}
	
	/// <summary>
	/// Draws the score panel from currentScoreData. The ready area shows only for a client on a
	/// team during intermission and is set even before any data arrives. In challenge mode each row
	/// is drawn with UpdateVisuals(..., true); players also get a ready mark per row, spectators do
	/// not.
	/// </summary>
	public void UpdateScoreboard(){
		
		if (CombatManager._localPlayerMgr.team != 0 && UDPManager.isServer == false && combatMgr.currentGameState == CombatManager.GameState.intermission) {
			readyUI.SetActive(true);
		} else {
			readyUI.SetActive(false);
		}
		
		if (currentScoreData == null) {
            return;
		}
		
		bool hasFoundEnd = false;
		
		int friendlyPlayerCount = 0;
		int enemyPlayerCount = 0;
		
		for (int i = 0; i < currentScoreData.scoreEntries.Length; i++) {
			if (currentScoreData.scoreEntries[i] == null) {
				Debug.Log("Found end of list at " + i);
				hasFoundEnd = true;
				break;
			}
			
			// Spectators get a fixed layout of team 1 left and team 2 right, and entries of other
			// teams are passed over.
			if (PlayerManager.localPlayerTeam == 0) {
				
				//v6.2.2 - stop changing the spectator scoreboard
				if (currentScoreData.scoreEntries[i].team != 1 && currentScoreData.scoreEntries[i].team != 2){
					
				} else {
					if (currentScoreData.scoreEntries[i].team == 1) {
						//spectator and team 1
						if (combatMgr.challengeMgr != null) {
							friendlyScoreEntries [friendlyPlayerCount].UpdateVisuals (currentScoreData.scoreEntries [i], true);
						} else {
							friendlyScoreEntries [friendlyPlayerCount].UpdateVisuals (currentScoreData.scoreEntries [i]);
						}
						friendlyPlayerCount++;
					} else if (currentScoreData.scoreEntries[i].team == 2){
						//spectator and team 2
						if (combatMgr.challengeMgr != null) {
							enemyScoreEntries [enemyPlayerCount].UpdateVisuals (currentScoreData.scoreEntries [i], true);
						} else {
							enemyScoreEntries [enemyPlayerCount].UpdateVisuals (currentScoreData.scoreEntries [i]);
						}
						enemyPlayerCount++;
					}
				}

			} else {
				// Entries outside teams 1 and 2 are not drawn for players.
				if (currentScoreData.scoreEntries[i].team != 1 && currentScoreData.scoreEntries[i].team != 2){
					//unactivated, skip
					continue;
				}
				
				if (currentScoreData.scoreEntries[i].team == PlayerManager.localPlayerTeam) {
					//self or friendly
					if (combatMgr.challengeMgr != null) {
						friendlyScoreEntries [friendlyPlayerCount].UpdateVisuals (currentScoreData.scoreEntries [i], true);
					} else {
						friendlyScoreEntries [friendlyPlayerCount].UpdateVisuals (currentScoreData.scoreEntries [i]);
					}
					// Ready marks follow the same row index as the score rows.
					friendlyReadyIcons[friendlyPlayerCount].ToggleActive(true);
					friendlyReadyIcons[friendlyPlayerCount].SetStatus(currentScoreData.scoreEntries[i].isReady);
					friendlyPlayerCount++;
				} else if (currentScoreData.scoreEntries[i].team != PlayerManager.localPlayerTeam){
					//enemy
					if (combatMgr.challengeMgr != null) {
						enemyScoreEntries [enemyPlayerCount].UpdateVisuals (currentScoreData.scoreEntries [i], true);
					} else {
						enemyScoreEntries [enemyPlayerCount].UpdateVisuals (currentScoreData.scoreEntries [i]);
					}
					enemyReadyIcons[enemyPlayerCount].ToggleActive(true);
					enemyReadyIcons[enemyPlayerCount].SetStatus(currentScoreData.scoreEntries[i].isReady);
					enemyPlayerCount++;
				}
			}


		}

		//Clear unused slots
		for (int f = friendlyPlayerCount; f < 5; f++) {
			friendlyScoreEntries [f].HideVisuals ();
			friendlyReadyIcons[f].ToggleActive(false);
		}
		
		for (int e = enemyPlayerCount; e < 5; e++) {
			enemyScoreEntries [e].HideVisuals ();
			enemyReadyIcons[e].ToggleActive(false);
		}
	}
	
	/// <summary>
	/// Server side: builds a ten-slot score payload from a sorted copy of the connected clients and
	/// queues it to every client as OnUpdateScoreboardData. Sorting the copy leaves
	/// NetworkTrafficManager.connectedClients in its order; Sort needs ClientInfo to be comparable,
	/// and more than ten clients would index past the array.
	/// </summary>
	public void UpdateScores(){
		List<NetworkTrafficManager.ClientInfo> listCopy = new List<NetworkTrafficManager.ClientInfo>(NetworkTrafficManager.connectedClients);
		listCopy.Sort();
		ScoreboardEntry.ScoreEntryData[] entries = new ScoreboardEntry.ScoreEntryData[10];
		for (int i = 0; i < listCopy.Count; i++){
			//our ping is round trip, assume it takes half as long to get from the server to us
			if (combatMgr.challengeMgr == null) {
				// Halves the round-trip ping, so 80 becomes 40. Challenge mode sends race time in
				// place of score.
				entries [i] = new ScoreboardEntry.ScoreEntryData (listCopy [i].pilotName, (int)(listCopy [i].ping / 2), listCopy [i].score, listCopy [i].team);
			} else {
				entries [i] = new ScoreboardEntry.ScoreEntryData (listCopy [i].pilotName, (int)(listCopy [i].ping / 2), listCopy [i].raceTime, listCopy [i].team);
			}
			
			// Ready flags are read from each client's PlayerManager only during intermission;
			// otherwise they keep their default.
			if (combatMgr.currentGameState == CombatManager.GameState.intermission){
				entries[i].isReady = NetworkTrafficManager.FindPlayerNetSyncerWithOwner(listCopy[i].id).GetComponent<PlayerManager>().isReady;
			}
		}
		
		ScoreboardEntry.ScorePayload newData = new ScoreboardEntry.ScorePayload (entries);
		
		
		// Resetting the timer here means a broadcast from any caller restarts the interval counted
		// in Update.
		scoreUpdateTimer = 0f;
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "OnUpdateScoreboardData", NetworkSerializer.sClass(newData, typeof(ScoreboardEntry.ScorePayload)));
	}

	/// <summary>
	/// Shows the balance and recolours the loadout change price against it through SetPrice.
	/// </summary>
	public void UpdateCurrentCredits(int newVal){
		currentCreditsLabel.text = "Cr: " + newVal;
		SetPrice(changeLoadoutPriceLabel,burstMgr.loadoutChangeCosts[burstMgr.currentLoadoutChangeCostIndex]);
	}

	/// <summary>
	/// Builds the loadout selection grids once. Weapons and equipment each get one block per prefab
	/// with its name, thumbnail, tooltip and click handler, then "Coming Soon" blocks fill each
	/// grid up to 16; only the real blocks go into the selection arrays.
	/// </summary>
	private void InitializeLoadout(){
		for (int i = 0; i < loadoutCurrentSlots.Length; i++) {
			loadoutCurrentSlots[i].SetSelectable(true);
		}

		//Weapons:
		loadoutWeaponSelections = new EquippableBlock[loadoutMgr.weaponPrefabs.Length];
		for(int i = 0; i < loadoutMgr.weaponPrefabs.Length; i++){
			GameObject equipBlock = (GameObject)Instantiate(equippableBlockPrefab, Vector3.zero, Quaternion.identity);
			equipBlock.transform.SetParent(loadoutSelectionWeaponHub, false);
			
			EquippableBlock scriptHolder = equipBlock.GetComponent<EquippableBlock>();
			string tempName = loadoutMgr.weaponPrefabs[i].GetComponent<Equippable>().name;
			Sprite tempThumbnail = loadoutMgr.weaponPrefabs[i].GetComponent<Equippable>().thumbnail;

			float xPos = 0f;
			float yPos = 0f;
			// Four blocks per row: row = i / 4, x = (i - 4 × row) × width, y = -row × height.
			// Example: i 6 with 154 by 74 cells gives x 308, y -74. An index of 16 or more keeps
			// 0, 0.
			if (i < 4){
				yPos = 0f;
				xPos = i * loadoutSelectEquippableGridWidth;
			} else if ( i < 8 ){
				yPos = -loadoutSelectEquippableGridHeight;
			    xPos = i * loadoutSelectEquippableGridWidth - (loadoutSelectEquippableGridWidth*4);
			} else if ( i < 12 ){
				yPos = -loadoutSelectEquippableGridHeight*2;
				xPos = i * loadoutSelectEquippableGridWidth - (loadoutSelectEquippableGridWidth*8);
			} else if ( i < 16 ){
				yPos = -loadoutSelectEquippableGridHeight*3;
				xPos = i * loadoutSelectEquippableGridWidth - (loadoutSelectEquippableGridWidth*12);
			}
			
			scriptHolder.SetLocalPosition(xPos, yPos);
			scriptHolder.SetVisuals(tempName, tempThumbnail, true, false);

			Button button = scriptHolder.GetComponent<Button>();
			// The loop variable is copied first because a lambda captures the variable, not its
			// value; without the copy every button would call OnSelectedNewSlotButton with the
			// final i.
			int capturedIndex = i;
			button.onClick.AddListener(() => OnSelectedNewSlotButton(capturedIndex));

			TooltipUI.TooltipData captureData = loadoutMgr.weaponPrefabs[i].GetComponent<Equippable>().tooltipData;
			Tooltip newToolTip = equipBlock.AddComponent<Tooltip>();
			newToolTip.myData = captureData;
			
			loadoutWeaponSelections[i] = scriptHolder;
		}
		
		//Coming Soon weapon group
		for (int i = loadoutMgr.weaponPrefabs.Length; i < 16; i++) {
			// Coming-soon blocks take the same grid positions, are not selectable, hide their
			// notice text and get a fixed tooltip; no click handler is added.
			GameObject equipBlock = (GameObject)Instantiate(equippableBlockPrefab, Vector3.zero, Quaternion.identity);
			equipBlock.transform.SetParent(loadoutSelectionWeaponHub, false);
			
			EquippableBlock tempScriptHolder = equipBlock.GetComponent<EquippableBlock>();
			string tempName = "Coming Soon...";
			Sprite tempThumbnail = comingSoonSprite;
			
			float tempXPos = 0f;
			float tempYPos = 0f;
			if (i < 4){
				tempYPos = 0f;
				tempXPos = i * loadoutSelectEquippableGridWidth;
			} else if ( i < 8 ){
				tempYPos = -loadoutSelectEquippableGridHeight;
				tempXPos = i * loadoutSelectEquippableGridWidth - (loadoutSelectEquippableGridWidth*4);
			} else if ( i < 12 ){
				tempYPos = -loadoutSelectEquippableGridHeight*2;
				tempXPos = i * loadoutSelectEquippableGridWidth - (loadoutSelectEquippableGridWidth*8);
			} else if ( i < 16 ){
				tempYPos = -loadoutSelectEquippableGridHeight*3;
				tempXPos = i * loadoutSelectEquippableGridWidth - (loadoutSelectEquippableGridWidth*12);
			}
			
			tempScriptHolder.SetLocalPosition(tempXPos, tempYPos);
			tempScriptHolder.SetVisuals(tempName, tempThumbnail, false, false);
			tempScriptHolder.noticeText.gameObject.SetActive(false);
			
			TooltipUI.TooltipData tempData = new TooltipUI.TooltipData("More weapons are coming soon!", TooltipUI.OffsetQuadrant.NW);
			Tooltip tempToolTip = equipBlock.AddComponent<Tooltip>();
			tempToolTip.myData = tempData;
		}
		
		//Equipment:
		loadoutEquipmentSelections = new EquippableBlock[loadoutMgr.equipmentPrefabs.Length];
		for(int i = 0; i < loadoutMgr.equipmentPrefabs.Length; i++){
			GameObject equipBlock = (GameObject)Instantiate(equippableBlockPrefab, Vector3.zero, Quaternion.identity);
			equipBlock.transform.SetParent(loadoutSelectionEquipmentHub, false);

			EquippableBlock scriptHolder = equipBlock.GetComponent<EquippableBlock>();
			string tempName = loadoutMgr.equipmentPrefabs[i].GetComponent<Equippable>().name;
			Sprite tempThumbnail = loadoutMgr.equipmentPrefabs[i].GetComponent<Equippable>().thumbnail;

			float yPos = 0f;
			
			if (i < 4){
				yPos = 0f;
			} else if ( i < 8 ){
				yPos = -loadoutSelectEquippableGridHeight;
			} else if ( i < 12 ){
				yPos = -loadoutSelectEquippableGridHeight*2;
			} else if ( i < 16 ){
				yPos = -loadoutSelectEquippableGridHeight*3;
			}
			
			scriptHolder.SetLocalPosition(i * loadoutSelectEquippableGridWidth, yPos);
			scriptHolder.SetVisuals(tempName, tempThumbnail, false, false);

			Button button = scriptHolder.GetComponent<Button>();
			int capturedIndex = i;
			button.onClick.AddListener(() => OnSelectedNewSlotButton(capturedIndex));
			
			TooltipUI.TooltipData captureData = loadoutMgr.equipmentPrefabs[i].GetComponent<Equippable>().tooltipData;
			Tooltip newToolTip = equipBlock.AddComponent<Tooltip>();
			newToolTip.myData = captureData;
			
			loadoutEquipmentSelections[i] = scriptHolder;
		}
		
		//Coming soon Equipment group
		for (int i = loadoutMgr.equipmentPrefabs.Length; i < 16; i++) {
			GameObject equipBlock = (GameObject)Instantiate(equippableBlockPrefab, Vector3.zero, Quaternion.identity);
			equipBlock.transform.SetParent(loadoutSelectionEquipmentHub, false);
			
			EquippableBlock tempScriptHolder = equipBlock.GetComponent<EquippableBlock>();
			string tempName = "Coming Soon...";
			Sprite tempThumbnail = comingSoonSprite;
			
			float tempXPos = 0f;
			float tempYPos = 0f;
			if (i < 4){
				tempYPos = 0f;
				tempXPos = i * loadoutSelectEquippableGridWidth;
			} else if ( i < 8 ){
				tempYPos = -loadoutSelectEquippableGridHeight;
				tempXPos = i * loadoutSelectEquippableGridWidth - (loadoutSelectEquippableGridWidth*4);
			} else if ( i < 12 ){
				tempYPos = -loadoutSelectEquippableGridHeight*2;
				tempXPos = i * loadoutSelectEquippableGridWidth - (loadoutSelectEquippableGridWidth*8);
			} else if ( i < 16 ){
				tempYPos = -loadoutSelectEquippableGridHeight*3;
				tempXPos = i * loadoutSelectEquippableGridWidth - (loadoutSelectEquippableGridWidth*12);
			}
			
			tempScriptHolder.SetLocalPosition(tempXPos, tempYPos);
			tempScriptHolder.SetVisuals(tempName, tempThumbnail, false, false);
			tempScriptHolder.noticeText.gameObject.SetActive(false);
			
			TooltipUI.TooltipData tempData = new TooltipUI.TooltipData("More equipment coming soon!", TooltipUI.OffsetQuadrant.NW);
			Tooltip tempToolTip = equipBlock.AddComponent<Tooltip>();
			tempToolTip.myData = tempData;
		}
	}
	
	public void OnChangeCurrentLoadoutButton(int slotToChange) {
		UpdateEquippableScreen(slotToChange);
		ShowPanel(UILoadoutEquippableSelectionPanel);
	}
	
	public void SetLoadoutMessageText(string newText){
		loadoutMenuErrorText.text = newText;
	}
	
	/// <summary>
	/// Stores the chosen item in the slot being edited and flags the slot as changed when it
	/// differs from the active loadout, which UpdateLoadoutScreen marks. The loadout is saved with
	/// false, unlike swaps, and the loadout screen is shown again; with currentlyChangingSlot at -1
	/// no slot changes but the save still runs.
	/// </summary>
	public void OnSelectedNewSlotButton(int newItemIndex){
		if (currentlyChangingSlot == 0) {
			loadoutMgr.currentSlot0 = newItemIndex;

			if (loadoutMgr.currentSlot0 == loadoutMgr.activeSlot0){
				hasChangedLoadoutItems[0] = false;
			} else {
				hasChangedLoadoutItems[0] = true;
			}
		} else if (currentlyChangingSlot == 1){
			loadoutMgr.currentSlot1 = newItemIndex;

			if (loadoutMgr.currentSlot1 == loadoutMgr.activeSlot1){
				hasChangedLoadoutItems[1] = false;
			} else {
				hasChangedLoadoutItems[1] = true;
			}
		} else if (currentlyChangingSlot == 2){
			loadoutMgr.currentSlot2 = newItemIndex;

			if (loadoutMgr.currentSlot2 == loadoutMgr.activeSlot2){
				hasChangedLoadoutItems[2] = false;
			} else {
				hasChangedLoadoutItems[2] = true;
			}
		} else if (currentlyChangingSlot == 3){
			loadoutMgr.currentSlot3 = newItemIndex;

			if (loadoutMgr.currentSlot3 == loadoutMgr.activeSlot3){
				hasChangedLoadoutItems[3] = false;
			} else {
				hasChangedLoadoutItems[3] = true;
			}
		}
		
		loadoutMgr.SaveLoadout(false);
		
		UpdateLoadoutScreen();

		ShowPanel(UILoadoutPanel);
	}
	
	/// <summary>
	/// Records the slot, titles the screen with the slot number counted from 1, shows the weapon
	/// hub for slots 0 and 1 or the equipment hub for 2 and 3, and blocks the item already in the
	/// paired slot.
	/// </summary>
	private void UpdateEquippableScreen(int slotToChange){
		currentlyChangingSlot = slotToChange;

		if (slotToChange < 2){
			loadoutEquippableScreenTitleText.text = "Select Weapon for slot " + (slotToChange+1);
			loadoutSelectionWeaponHub.gameObject.SetActive(true);
			loadoutSelectionEquipmentHub.gameObject.SetActive(false);
		} else {
			loadoutEquippableScreenTitleText.text = "Select Equipment for slot " + (slotToChange+1);
			loadoutSelectionWeaponHub.gameObject.SetActive(false);
			loadoutSelectionEquipmentHub.gameObject.SetActive(true);
		}
		
		//exclude the item in the paired slot
		if (slotToChange == 0){
			// Slots pair up as 0 with 1 and 2 with 3, so the same item cannot sit in both slots of
			// a pair.
			ExcludeCurrentEquippable(loadoutMgr.currentSlot1);
		} else if (slotToChange == 1){
			ExcludeCurrentEquippable(loadoutMgr.currentSlot0);
		} else if (slotToChange == 2){
			ExcludeCurrentEquippable(loadoutMgr.currentSlot3);
		} else if (slotToChange == 3){
			ExcludeCurrentEquippable(loadoutMgr.currentSlot2);
		}
	}
	
	private void ExcludeCurrentEquippable(int equippableToExclude){
		// Marks every real block of the hub being edited selectable except the one at
		// equippableToExclude; indexes match because the blocks were built in prefab order.
		if(currentlyChangingSlot < 2){
			//Selecting weapon slot, so only deal with weapon selections
			
			for (int i = 0; i < loadoutWeaponSelections.Length; i++) {
				if (i == equippableToExclude){
					loadoutWeaponSelections[i].SetSelectable(false);
				} else {
					loadoutWeaponSelections[i].SetSelectable(true);
				}
			}
			
		} else {
			//Selecting equipment slot, so only deal with equipment selections
			
			for (int i = 0; i < loadoutEquipmentSelections.Length; i++) {
				if (i == equippableToExclude){
					loadoutEquipmentSelections[i].SetSelectable(false);
				} else {
					loadoutEquipmentSelections[i].SetSelectable(true);
				}
			}
			
		}
	}
	
	private int SetBurstStageInfo(int burstStage){
		// Moves the stage marker and highlights the stage number for a cap of 2, 4 or 6 levels;
		// other values leave the visuals alone. Returns its argument so callers can take the cap
		// in one step.
		if (burstStage == 2) {
			loadoutStageText.anchoredPosition = new Vector2(loadoutStageText.anchoredPosition.x,-54);
			loadoutBurstStageNumber1.color = Color.white;
			loadoutBurstStageNumber2.color = Color.gray;
			loadoutBurstStageNumber3.color = Color.gray;
		} else if (burstStage == 4) {
			loadoutStageText.anchoredPosition = new Vector2(loadoutStageText.anchoredPosition.x,-35);
			loadoutBurstStageNumber1.color = Color.gray;
			loadoutBurstStageNumber2.color = Color.white;
			loadoutBurstStageNumber3.color = Color.gray;
		} else if (burstStage == 6) {
			loadoutStageText.anchoredPosition = new Vector2(loadoutStageText.anchoredPosition.x,-17);
			loadoutBurstStageNumber1.color = Color.gray;
			loadoutBurstStageNumber2.color = Color.gray;
			loadoutBurstStageNumber3.color = Color.white;
		}
		
		return burstStage;
	}
	
	/// <summary>
	/// Redraws the loadout screen: each slot's current item, the burst level cap, the level
	/// toggles, the buy buttons and the cost text.
	/// </summary>
	public void UpdateLoadoutScreen(){
		

		for (int i = 0; i < loadoutCurrentSlots.Length; i++) {
			string tempName = string.Empty;
			Sprite tempThumbnail = new Sprite();
			int tempIndex = 0;
			// hasChangedLoadoutItems is indexed by slot, so it needs as many entries as
			// loadoutCurrentSlots.
			bool tempHasChanged = hasChangedLoadoutItems[i];
			
			if (i == 0){
				tempIndex = loadoutMgr.currentSlot0;
			} else if (i == 1){
				tempIndex = loadoutMgr.currentSlot1;
			} else if (i == 2){
				tempIndex = loadoutMgr.currentSlot2;
			} else if (i == 3){
				tempIndex = loadoutMgr.currentSlot3;
			}
			
			// Slots 0 and 1 index the weapon prefabs, 2 and 3 the equipment prefabs.
			if (i < 2){
				tempName = loadoutMgr.weaponPrefabs[tempIndex].GetComponent<Equippable>().name;
				tempThumbnail = loadoutMgr.weaponPrefabs[tempIndex].GetComponent<Equippable>().thumbnail;
			} else {
				tempName = loadoutMgr.equipmentPrefabs[tempIndex].GetComponent<Equippable>().name;
				tempThumbnail = loadoutMgr.equipmentPrefabs[tempIndex].GetComponent<Equippable>().thumbnail;
			}
			
			loadoutCurrentSlots[i].SetVisuals(tempName, tempThumbnail, (i < 2) ? true : false, tempHasChanged);
		}

		int currentMaxBurstStages = 0;

		// The burst cap follows the local team's stage during a game: stage 1 allows 2, stage 2
		// allows 4, stage 3 allows 6. Intermission allows 6 and hides the stage marker. Any other
		// case leaves the cap at 0, which dims every toggle and disables buying.
		if (combatMgr.currentGameState == CombatManager.GameState.game) {
			loadoutStageText.gameObject.SetActive(true);
			
			if (PlayerManager.localPlayerTeam == 1) {
				if (combatMgr.teamOneStage == CombatManager.TeamStage.stage1) {
					currentMaxBurstStages = SetBurstStageInfo(2);
				} else if (combatMgr.teamOneStage == CombatManager.TeamStage.stage2) {
					currentMaxBurstStages = SetBurstStageInfo(4);
				} else if (combatMgr.teamOneStage == CombatManager.TeamStage.stage3) {
					currentMaxBurstStages = SetBurstStageInfo(6);
				}
			} else if (PlayerManager.localPlayerTeam == 2) {
				if (combatMgr.teamTwoStage == CombatManager.TeamStage.stage1) {
					currentMaxBurstStages = SetBurstStageInfo(2);
				} else if (combatMgr.teamTwoStage == CombatManager.TeamStage.stage2) {
					currentMaxBurstStages = SetBurstStageInfo(4);
				} else if (combatMgr.teamTwoStage == CombatManager.TeamStage.stage3) {
					currentMaxBurstStages = SetBurstStageInfo(6);
				}
			}
			
		} else if (combatMgr.currentGameState == CombatManager.GameState.intermission) {
			currentMaxBurstStages = 6;
			loadoutStageText.gameObject.SetActive(false);
		}
		
		// Toggle i is on when at least i + 1 levels are owned, and dimmed to alpha 0.08 when it
		// lies above the cap. Example: cap 4 dims toggles 5 and 6.
		for (int i = 0; i < loadoutMaxBurstToggles.Length; i++) {
			if (burstMgr.currentTotalBurstLevels >= (i+1)) {
				loadoutMaxBurstToggles [i].isOn = true;
			} else {
				loadoutMaxBurstToggles [i].isOn = false;
			}
			
			if (i + 1 > currentMaxBurstStages) {
				loadoutMaxBurstToggles [i].targetGraphic.color = new Color(1f,1f,1f,0.08f);
			} else {
				loadoutMaxBurstToggles [i].targetGraphic.color = new Color(1f,1f,1f,0.5f);
			}
		}
		
		for (int i = 0; i < loadoutBurstAttackToggles.Length; i++) {
			if (burstMgr.currentAtk >= (i+1)) {
				loadoutBurstAttackToggles[i].isOn = true;
			} else {
				loadoutBurstAttackToggles[i].isOn = false;
			}
		}
		
		for (int i = 0; i < loadoutBurstSpeedToggles.Length; i++) {
			if (burstMgr.currentSpd >= (i+1)) {
				loadoutBurstSpeedToggles[i].isOn = true;
			} else {
				loadoutBurstSpeedToggles[i].isOn = false;
			}
		}
		
		for (int i = 0; i < loadoutBurstDefenseToggles.Length; i++) {
			if (burstMgr.currentDef >= (i+1)) {
				loadoutBurstDefenseToggles[i].isOn = true;
			} else {
				loadoutBurstDefenseToggles[i].isOn = false;
			}
		}
		
		// Buying needs 100 experience and a total below the cap, and each stat stops at 3.
		// Example: 250 experience, total 3, cap 4 allows buying, but with attack at 3 only speed
		// and defense stay clickable.
		if (burstMgr.currentExp < 100 || burstMgr.currentTotalBurstLevels >= currentMaxBurstStages) {
			loadoutBuyAttackBurstButton.interactable = false;
			loadoutBuySpeedBurstButton.interactable = false;
			loadoutBuyDefenseBurstButton.interactable = false;
		} else {
			loadoutBuyAttackBurstButton.interactable = true;
			loadoutBuySpeedBurstButton.interactable = true;
			loadoutBuyDefenseBurstButton.interactable = true;

			if (burstMgr.currentAtk == 3){
				loadoutBuyAttackBurstButton.interactable = false;
			}

			if (burstMgr.currentSpd == 3){
				loadoutBuySpeedBurstButton.interactable = false;
			}

			if (burstMgr.currentDef == 3){
				loadoutBuyDefenseBurstButton.interactable = false;
			}
		}
		
		// Green when 100 can be paid, red otherwise.
		string costColor = "#c8ffc8";
		if (burstMgr.currentExp < 100){
			costColor = "#ffc8c8";
		}
		
		loadoutBurstCostText.text = "Cost: 100 | <b><color=" + costColor + ">"+burstMgr.currentExp+"</color></b>";
		
	}
	
	/// <summary>
	/// BurstManager performs the purchase, then the screen is redrawn with the new levels and
	/// balance.
	/// </summary>
	public void OnBuyBurstButton(int burstType) {
		burstMgr.BuyBurstLevel(burstType);
		
		UpdateLoadoutScreen();
	}
	
	
	///////////////////////////////////////////////////////////////////////////
	private void Awake(){
		
		// Allocates the four slot flags when the inspector left the array empty.
		if(hasChangedLoadoutItems == null || hasChangedLoadoutItems.Length == 0){
			hasChangedLoadoutItems = new bool[4];
			for (int i = 0; i < hasChangedLoadoutItems.Length; i++){
				hasChangedLoadoutItems[i] = false;
			}
		}

		// A command-line argument exactly equal to server makes this a test server.
		string[] args = Environment.GetCommandLineArgs();
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "server") {
				Sys.buildType = Sys.BuildType.testServer;
			}
		}
		
		// Editor only: the StartEditorAsServer preference 1 runs as a dedicated server and 2 as a
		// test client, overriding the command-line choice above.
		if (PlayerPrefs.GetInt("StartEditorAsServer") == 1 && Application.isEditor){
			Sys.buildType = Sys.BuildType.server;
			isServer = true;
			isServer_S = isServer;
		}else if (PlayerPrefs.GetInt("StartEditorAsServer") == 2 && Application.isEditor){
			Sys.buildType = Sys.BuildType.testClient;
		}
		
		// This object's NetSyncer is given id 0; the RPCs this class queues all pass 0 as their
		// first argument.
		netSyncer = gameObject.GetComponent<NetSyncer>();
		netSyncer.id = 0;

		gameObject.SendMessage("InitializeFlagNetsyncers");

		netMgr = GetComponent<NetworkTrafficManager>();
	}
	
	////////////////////////////////////////////////////////////////////////////
	private void Start(){

		// Input stays disabled until a panel enables it. Custom command-line arguments, when
		// present, are only logged. Then the build role decides: servers start three seconds later
		// at 60 fps, test servers at once, and test clients take a generated name and keep trying
		// to join locally; UIStart follows.
		DisableInput();
		
		bool CustomArgsFound = false;
		string[] cmdArgs = CommandLineReader.GetCommandLineArgs();
		for (int i = 0; i < cmdArgs.Length; i++){
			if (cmdArgs[i].Contains("CustomArgs")){
				CustomArgsFound = true;
			}
		}

		if (CustomArgsFound){
			Dictionary<string, string> customArgDictionary = CommandLineReader.GetCustomArguments();
			Debug.Log("CmdArg Count: " + customArgDictionary.Count);
			for (int i = 0; i < customArgDictionary.Count; i++){
				Debug.Log("Key: " + customArgDictionary.ElementAt(i).Key + ", Val: " + customArgDictionary.ElementAt(i).Value);
			}
		}
		
		
		stabalized = false;
		
		if (Sys.buildType == Sys.BuildType.server) {
			isServer = true; isServer_S = isServer;
            
			StartCoroutine(DelayedServerStart());
			Application.targetFrameRate = 60;

		} else if (Sys.buildType == Sys.BuildType.testClient) {
			string guid = Network.player.guid;
			Debug.Log("Network.player.guid: " + Network.player.guid);
			// Test client names end with the last four characters of the network GUID, giving each
			// local instance its own name.
			playerName = CombatManager._localPlayerMgr.displayName = CombatManager._localPlayerMgr.pilotName = "TestClient " + Network.player.guid.Substring(guid.Length - 4);
			Debug.Log("playerName: " + playerName);
			StartCoroutine(DelayedClientJoin());
		} else if (Sys.buildType != Sys.BuildType.client) {
			
			if (Sys.buildType == Sys.BuildType.testServer) {
				Application.targetFrameRate = 60;
	
				isServer = true; isServer_S = isServer;
				StartServer();
			}
			
		}
		
		UIStart();

		// AccountManager.activeAccountInfo is static, so after the scene reload done when leaving
		// a server the player goes straight to the server browser.
		if (AccountManager.activeAccountInfo != null){
			LoadAccountInfo(AccountManager.activeAccountInfo);
			ShowPanel(UIConnectPanel);
			OnRefreshServerListButton();
		}
	}

	private void LoadAccountInfo(AccountManager.AccountInfo newAccountInfo){
		// The email is always saved for the login field.
		PlayerPrefs.SetString("auth_email", newAccountInfo.email);
		if (rememberLoginPassword.isOn){
			PlayerPrefs.SetString("auth_token", newAccountInfo.auth_token);
		} else {
			PlayerPrefs.DeleteKey("auth_token");
		}
		
		PlayerPrefs.DeleteKey("auth_token");
		
		
		string accountUsername = newAccountInfo.username;
		
		SetLoginError("Logged in as " + accountUsername);

		// The username becomes playerName and the local pilot and display names, and is stored as
		// LocalPlayerName.
		playerName = CombatManager._localPlayerMgr.pilotName = CombatManager._localPlayerMgr.displayName = accountUsername;
		PlayerPrefs.SetString("LocalPlayerName",accountUsername);
		
		isLoggedIn = true;
		serverBrowserUsernameText.text = newAccountInfo.username;
	}
	
	private IEnumerator DelayedServerStart(){
		yield return new WaitForSeconds(3f);
		StartServer();
	}
	
	private IEnumerator DelayedClientJoin(){
		// Polls once a second until a connection result exists; once four seconds have passed
		// since the level loaded, each poll calls ConnectLocal again.
		while (UDPManager.isServer == null) {
			if (Time.timeSinceLevelLoad > 4f){
				ConnectLocal();
			}
			yield return new WaitForSeconds(1f);
		}
	}
	
	private IEnumerator MailerStatus(WWW www){
		while (!www.isDone){
			Debug.Log ( "Mailer not done: " + www.uploadProgress);
			yield return null;
		}
		
		Debug.Log("Mailer: "+www.error);
		System.Collections.IDictionary newdict = www.responseHeaders;
	}
	
	private void SpawnTargetDummy(){
		Debug.LogError("this is disabled");
	}
	
	private float lerp(float v0, float v1, float t){
		return (1-t)*v0 + t*v1;
	}
	
	public void OnChangeTeamButton(){
		// Requests the other team for players on 1 or 2; spectators request nothing, and Escape
		// handling runs either way.
		if (CombatManager._localPlayerMgr.playerTeam == 1){
			OnRequestTeamButton(2);
		} else if (CombatManager._localPlayerMgr.playerTeam == 2){
			OnRequestTeamButton(1);
		}
		
		OnEscapeMenuButton();
	}
	
	public IEnumerator DelayedExpoHide(){
		yield return null;
		OnExpoPlayButton();
	}
	
	void Update(){


		//Testing
		if (Input.GetKeyDown(KeyCode.End) && (Application.isEditor)){
			// Editor only: End wipes every PlayerPrefs key, so the next load writes all defaults
			// again.
			PlayerPrefs.DeleteAll();
		}
		
		if (Input.GetKeyDown(KeyCode.Alpha7) && Application.isEditor){
			LocalCameraManager.EnableDebugThirdPersonCamera();
		}
		
		UIUpdate();

        // Alpha8 toggles every VolumeParticles object in any build, using the first object's state
        // to choose show or hide; with no tagged objects, indexing the first one throws.
        if (Input.GetKeyDown(KeyCode.Alpha8))
        {
            if(volumeParticles == null){

                volumeParticles = GameObject.FindGameObjectsWithTag("VolumeParticles");
            }

            bool showParticles = !volumeParticles[0].activeInHierarchy;

            for (int i = 0; i < volumeParticles.Length; i++) {
                volumeParticles[i].SetActive(showParticles);
            }
        }

		//autoselect  team if stuck in spectator
		if (UDPManager.isServer == false && PlayerManager.localPlayerTeam == 0 ){
			// A connected client with no team is forced onto the score panel unless the Escape
			// menu is open; test clients also request team 0 automatically, at most once per
			// eight-second cooldown.
			if ( !(UIScorePanel.activeInHierarchy || UIEscapeMenuPanel.activeInHierarchy) ){
				ShowPanel(UIScorePanel);
            }
			if (!isChoosingTeam) {
				if (Sys.buildType == Sys.BuildType.testClient){
					Debug.Log("TEST CLIENT REQUESTING TEAM AUTOMATICALLY");
					RequestTeam (0);
				}
			}
		}
		
		if (UDPManager.isServer == true) {
			
			if (Input.GetKeyDown(KeyCode.P)){
				ReportPings();
			}
			
			// Broadcasts once the timer passes scoreUpdateFrequency; UpdateScores resets it.
			scoreUpdateTimer +=Time.deltaTime;
			if (scoreUpdateTimer > scoreUpdateFrequency){
				UpdateScores();
			}
			
			// status lists each client with its ping and is rebuilt every server frame.
			string newStatus = "\nPlayers: ";
			
			for (int i = 0; i < udpMgr.clients.Count; i++){
				newStatus += "\n" + udpMgr.clients[i] + " Ping - " + NetworkTrafficManager.FindClientWithNetworkPlayer(udpMgr.clients[i]).ping;
			}
			status = newStatus;
		}
		
		// When isServer changes at run time, the restart routine syncs the static copy and
		// disconnects.
		if (isServer != isServer_S) {
			StartCoroutine(ServerRestartRoutine());
		}
		
		
		if (UIConsolePanel.activeInHierarchy && consoleDisplay == 1){
			CheckForUpdateDebugLog();
		}
	}

	public void ReportPings(){
		string buildString = "Pings: ";
		for (int i = 0; i < udpMgr.clients.Count; i++){
			buildString += "\\n" + NetworkTrafficManager.FindClientWithNetworkPlayer(udpMgr.clients[i]).pilotName + " Ping: " + NetworkTrafficManager.FindClientWithNetworkPlayer(udpMgr.clients[i]).ping;
		}
		
		string minuteString = Mathf.Floor(NetworkTrafficManager.networkTime / 60).ToString("00");
		string secondString = (NetworkTrafficManager.networkTime % 60).ToString("00");
		
		buildString += "\\n\\nServer uptime: "+minuteString +":"+ secondString;
		buildString += "\\n\\nAvg Bandwidth: "+NetworkTrafficManager.avgDownload+" Kbps d/"+NetworkTrafficManager.avgUpload+" Kbps u";
		if ( udpMgr.clients.Count > 0 ){
			buildString += "\\nPer clients("+udpMgr.clients.Count+"): "+NetworkTrafficManager.avgDownload/udpMgr.clients.Count+" Kbps d/"+NetworkTrafficManager.avgUpload/udpMgr.clients.Count+" Kbps u";
		}
	}

	private IEnumerator ServerRestartRoutine(){
		yield return null;
		
		// Copies isServer to the static flag so Update stops seeing a mismatch, then drops the
		// connection.
		isServer_S = isServer;
		udpMgr.Disconnect();
	}
	
	public void SpawnPlayer(byte[] rpcParams) {
		
		// Spawn message holding a NetSyncerContainer. The local player's own spawn reuses the
		// scene's Player object; any other owner gets a new instance of playerPrefab unless a
		// syncer with that id is already registered.
		NetSyncer.NetSyncerContainer nContainer = ProtoBuf.Serializer.Deserialize<NetSyncer.NetSyncerContainer>(NetworkTrafficManager.ByteArrayToStream(rpcParams));
		
		if (nContainer.owner == NetworkTrafficManager.localId)
		{
			GameObject newGO = GameObject.Find("Player");
			NetSyncer newNS = newGO.GetComponent<NetSyncer>();
			newNS.id = nContainer.id;
			newNS.owner = nContainer.owner;
			NetworkTrafficManager.AddNetSyncer(newNS);
			newNS.gameObject.SendMessage("InitializeNetworkPlayer");
			
			// Child syncers are numbered from the player's id + 1.
			newNS.gameObject.SendMessage("SetSyncerIds", newNS.id+1);

			// Only the local player broadcasts its name.
			newGO.SendMessage("BroadcastName", playerName); //broadcast our name out
		} else {
			for (int i = 0; i < NetworkTrafficManager.netSyncers.Count; i++) {
				if (NetworkTrafficManager.netSyncers[i].id == nContainer.id) {
					Debug.Log("WE ALREADY SPAWNED THIS PLAYER!");
					return;
				}
			}
			
			// Remote players are created at (-1000, -1000, -1000).
			GameObject newGO = Instantiate(playerPrefab,Vector3.one * -1000,Quaternion.identity) as GameObject;
			NetSyncer newNS = newGO.GetComponent<NetSyncer>();
			newNS.id = nContainer.id;
			newNS.owner = nContainer.owner;
			NetworkTrafficManager.AddNetSyncer(newNS);
			newNS.gameObject.SendMessage("InitializeNetworkPlayer");
			
			newNS.gameObject.SendMessage("SetSyncerIds", newNS.id+1);
			
		}
	}

	private void SavePlayerName(){
		PlayerPrefs.SetString("LocalPlayerName",playerName);
	}

	/// <summary>
	/// Server side: shows the event locally through EventNotification, then forwards the same bytes
	/// to every client under that name.
	/// </summary>
	public void OnClientEventNotification(byte[] commBytes){
		string notification = NetworkSerializer.dString(commBytes);
		
		EventNotification(commBytes);
		
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", commBytes);
	}
	
	/// <summary>
	/// Plays the notification sound, shows the text on the HUD and logs it to the console.
	/// </summary>
	public void EventNotification(byte[] eventBytes){
		string notification = NetworkSerializer.dString(eventBytes);
		
		GetComponent<AudioSource>().PlayOneShot(notificationSfx);
		
		StartCoroutine(hudMgr.EventNotificationRoutine(notification));
		LogToConsole("Event: " + notification);
	}
	
	/// <summary>
	/// Receives a client's chat, shows it here and relays the unchanged bytes to all clients, who
	/// filter by team in CommunicationEvent.
	/// </summary>
	public void OnClientCommunicationEvent(byte[] commBytes){
		CommunicationEvent(commBytes);
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "CommunicationEvent", commBytes);
	}
	
	public void CommunicationEvent(byte[] eventBytes){
		// Shows an entry only when it is global or from the local team. Global messages get a
		// [Global] prefix, the sender is blue for the local team and orange otherwise, and a
		// command adds a green tag, plays the matching voice line and shows the text above the
		// sender's name tag for teammates.
		CommunicationEntry commEvent = NetworkSerializer.dClass(eventBytes, typeof(CommunicationEntry)) as CommunicationEntry;
		
		//only display communications if they're global or on the local team
		if (commEvent.isGlobal || commEvent.senderTeam == localPlayer.playerTeam){
			
			string messageType = string.Empty;
			if (commEvent.isGlobal){
				messageType = "[Global] ";
			}
			
			string senderString = commEvent.senderName;
			if (commEvent.senderTeam == localPlayer.playerTeam){
				senderString = "<color=#a0d0ff>"+ senderString +"</color>";
			} else {
				senderString = "<color=#ff4500>"+ senderString+"</color>";
			}
			
			string commandString = string.Empty;
			if (commEvent.messageCommand != string.Empty){
				commandString = "<color=#1dff81>["+commEvent.messageCommand+"] </color>";
				PlayAudioFromVGS(commEvent.message);
			}

			string builtMessage = messageType + senderString + ": " + commandString + commEvent.message;
			
			StartCoroutine(hudMgr.CommunicationEntryRoutine(builtMessage));
			// Logged to the console only when UDPManager.isServer is false, so neither a server
			// nor an unconnected session logs chat.
			if (UDPManager.isServer == false) {
				LogToConsole("Chat: " + builtMessage);
			}
			
			if (commEvent.messageCommand != string.Empty) {
				for (int i = 0; i < CombatManager._players.Count; i++){
					// The local pilot has no name tag of its own.
					if (commEvent.senderName == CombatManager._players[i].pilotName && CombatManager._players[i].playerTeam == CombatManager._localPlayerMgr.playerTeam && CombatManager._players[i].activeNameTag != null) {
						CombatManager._players[i].activeNameTag.ShowCommText(commEvent.message);
					}
				}
			}
		}
		
	}
	
	private void PlayAudioFromVGS(string vgsMessage){
		// Plays the clip of the first VGS entry whose text equals the message exactly; a matching
		// entry without a clip ends the search silently.
		for (int i = 0; i < vgsMgr.vgsOutputEntries.Length; i++){
			if (vgsMessage == vgsMgr.vgsOutputEntries[i].textOutput){
				if (vgsMgr.vgsOutputEntries[i].audioClip != null) {
					GetComponent<AudioSource>().PlayOneShot(vgsMgr.vgsOutputEntries[i].audioClip);
				}
				break;
			}
		}
	}
	
	public string RequestChangeName(string newName){
		// Asks the server to rename this client and stores the name locally at once, before any
		// answer.
		NetworkTrafficManager.QueueLocalRPCUpdate(0, "ChangeName", NetworkSerializer.sString(newName),true);
		
		PlayerPrefs.SetString("LocalPlayerName",newName);
		
		return "Name change request sent";
	}
	
	public void ChangeName(NetworkTrafficManager.PackageWithHeader newNamePackage){
		string newName = NetworkSerializer.dString(newNamePackage.bytePackage);
		// Server side: the name is applied to the client found by the header's client id.
		NetworkTrafficManager.ClientInfo sender = NetworkTrafficManager.GetClientFromOwner(newNamePackage.header.clientId);
		sender.pilotName = newName;
	}
	
	public void OnBroadcastScores(byte[] scoreStringBytes){
		scoreString = NetworkSerializer.dString(scoreStringBytes);
	}
	
	public void OnRequestTeamButton(int newTeam){
		RequestTeam(newTeam);
	}

	public void OnDismissPostMatchScreenButton(){
		ShowPanel(UIHeadsUpDisplayPanel);
	}
	
	private void RequestTeam(int newTeam){
		
		// Needs the local player's NetSyncer. Starts the eight-second cooldown and sends (syncer
		// id, team, 0) packed in a Vector3.
		if (CombatManager._localPlayerMgr.netSyncer == null){
			return;
		}
		
		StartCoroutine(TeamChooseCooldown());
		// Floats hold whole numbers exactly only up to 16777216, so larger ids would arrive
		// altered.
		Vector3 teamRequest = new Vector3(CombatManager._localPlayerMgr.netSyncer.id,newTeam,0); //vector3 negatives are dropped, check on receipt. id;team;n (n for nothing)
		
		NetworkTrafficManager.QueueLocalRPCUpdate(0, "OnClientRequestTeam", NetworkSerializer.sVector3(teamRequest));
	}
	
	private IEnumerator TeamChooseCooldown(){
		isChoosingTeam = true;
		yield return new WaitForSeconds(8f); //waiting the respawn timer isn't good enough because the server rejects before they've actually died
		isChoosingTeam = false;
	}
	
	private void LoadoutMenu(){
		GUILayout.Label(string.Empty);
		GUILayout.Label("CUSTOMIZE YOUR LOADOUT");
		GUILayout.Label(string.Empty);
		GUILayout.Label("Weapons////////////////////////////////////////////////////////////////////////");

		GUILayout.BeginHorizontal ();
		GUILayout.Label("Slot 1: " + loadoutMgr.weaponSelection[loadoutMgr.currentSlot0]);
		
		int temp = loadoutMgr.currentSlot0; //store previous
		
		loadoutMgr.currentSlot0 = GUILayout.Toolbar(loadoutMgr.currentSlot0,loadoutMgr.weaponSelection);
		
		if (loadoutMgr.currentSlot0 == loadoutMgr.currentSlot1){
			loadoutMgr.currentSlot0 = temp; //revert to previous
			GetComponent<AudioSource>().PlayOneShot(uiErrorSfx);
		} else if (loadoutMgr.currentSlot0 != temp){
			GetComponent<AudioSource>().PlayOneShot(uiConfirmSfx);
		}
		GUILayout.EndHorizontal();
		
		
		GUILayout.BeginHorizontal ();
		GUILayout.Label("Slot 2: " + loadoutMgr.weaponSelection[loadoutMgr.currentSlot1]);
		
		temp = loadoutMgr.currentSlot1; //store previous
		
		loadoutMgr.currentSlot1 = GUILayout.Toolbar(loadoutMgr.currentSlot1,loadoutMgr.weaponSelection);
		
		if (loadoutMgr.currentSlot0 == loadoutMgr.currentSlot1){
			loadoutMgr.currentSlot1 = temp; //revert to previous
			GetComponent<AudioSource>().PlayOneShot(uiErrorSfx);
		} else if (loadoutMgr.currentSlot1 != temp){
			GetComponent<AudioSource>().PlayOneShot(uiConfirmSfx);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.Label("Equipment////////////////////////////////////////////////////////////////////////");
		
		GUILayout.BeginHorizontal ();
		GUILayout.Label("Slot 3: " + loadoutMgr.equipmentSelection[loadoutMgr.currentSlot2]);
		
		temp = loadoutMgr.currentSlot2; //store previous
		
		loadoutMgr.currentSlot2 = GUILayout.Toolbar(loadoutMgr.currentSlot2,loadoutMgr.equipmentSelection);
		
		if (loadoutMgr.currentSlot2 == loadoutMgr.currentSlot3){
			loadoutMgr.currentSlot2 = temp; //revert to previous
			GetComponent<AudioSource>().PlayOneShot(uiErrorSfx);
		} else if (loadoutMgr.currentSlot2 != temp){
			GetComponent<AudioSource>().PlayOneShot(uiConfirmSfx);
		}
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal ();
		GUILayout.Label("Slot 4: " + loadoutMgr.equipmentSelection[loadoutMgr.currentSlot3]);
		
		temp = loadoutMgr.currentSlot3; //store previous
		
		loadoutMgr.currentSlot3 = GUILayout.Toolbar(loadoutMgr.currentSlot3,loadoutMgr.equipmentSelection);
		
		if (loadoutMgr.currentSlot3 == loadoutMgr.currentSlot2){
			loadoutMgr.currentSlot3 = temp; //revert to previous
			GetComponent<AudioSource>().PlayOneShot(uiErrorSfx);
		} else if (loadoutMgr.currentSlot3 != temp){
			GetComponent<AudioSource>().PlayOneShot(uiConfirmSfx);
		}
		GUILayout.EndHorizontal();
		GUILayout.Label(string.Empty);
		GUILayout.Label("Note: Changes will take effect next time you respawn if you're in middle of a match\n\nIn the future, changing loadouts will have a burst exp cost");
		
		GUILayout.Label(string.Empty);
		GUILayout.Label (string.Empty);
		GUILayout.Label("Burst Mode////////////////////////////////////////////////////////////////////////");
		GUILayout.Label("Current Levels: " + burstMgr.currentTotalBurstLevels+"/"+burstMgr.GetCurrentMaxBurstLevels());
		GUILayout.Label (string.Empty);
		GUILayout.Label("Current Exp: " + burstMgr.currentExp);
		GUILayout.Label (string.Empty);
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Buy Attack Level (100)")){
			burstMgr.BuyBurstLevel(0);
		}
		
		GUILayout.Label("Current Attack: " + burstMgr.currentAtk+"/3");
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Buy Defense Level (100)")){
			burstMgr.BuyBurstLevel(1);
		}
		GUILayout.Label("Current Defense: " + burstMgr.currentDef+"/3");
		GUILayout.EndHorizontal();
		
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("Buy Speed Level (100)")){
			burstMgr.BuyBurstLevel(2);
		}
		GUILayout.Label("Current Speed: " + burstMgr.currentSpd+"/3");
		GUILayout.EndHorizontal();
	}
	
	public void PlayConfirmSfx(){
		GetComponent<AudioSource>().PlayOneShot(uiConfirmSfx);
	}
	
	public void PlayErrorSfx(){
		GetComponent<AudioSource>().PlayOneShot(uiErrorSfx);
	}
	
	public void UpdateFov(float newFov){
		// Cameras get the value clamped to 70 to 110: 120 becomes 110 and 60 becomes 70.
		currentFov = Mathf.Clamp(newFov, 70, 110);
		
		SetFov();
		
		ConfigManager.WriteFloat("Graphics",
		                         "FieldOfView",
		                         newFov);
		
		_fieldOfView = newFov;
		
		LocalCameraManager.SetFOV(newFov);
	}
	
	private void SetFov(){
		localPlayer.normCam.fieldOfView = currentFov;
		localPlayer.fovCam.fieldOfView = currentFov;
	}
	
	public void UpdateMouseSensitivity(float newSensitivity){
		// The config is written before the local player is told to update, since that call takes
		// no value.
		ConfigManager.WriteFloat("Controls",
		                         "MouseSensitivity",
		                         newSensitivity);
		
		localPlayer.UpdateMouseSensitivity();
	}
	
	public void UpdateMouseMode(int newMode){
		// Stores the mode in PlayerPrefs, then has the local player refresh its sensitivity.
		PlayerPrefs.SetInt("MouseMode",newMode);
		localPlayer.UpdateMouseSensitivity();
	}
	
	private void OpenBugReporter(){
		isReportingBug = true;
	}
	
	private IEnumerator StressTestRoutine(){
		while(true){
			for(int i=0;i<idsPerFrame;i++){
				NetworkViewID newID = Network.AllocateViewID();
				
				Debug.Log("NewID: " + newID.ToString());
			}
			
			yield return null;
		}
	}
	
	///////////////////////////////////////////////////////////////////////////
	private void SpawnSelf(){
		
		
		if (UDPManager.isServer != true) {
			byte[] sData = BitConverter.GetBytes(netSyncer.owner);
			NetworkTrafficManager.QueueLocalRPCUpdate(0, "RequestPlayerSpawn", sData);
		}
	}
	
	private void Connect(){
		// Connects to connectionIP and port and remembers both for the next session.
		status = "Connecting...";
		udpMgr.Connect(connectionIP,port.ToString());
		
		PlayerPrefs.SetString("LastIP",connectionIP);
		PlayerPrefs.SetInt("LastPort",port);
	}
	
	private void ConnectOnline(){
		udpMgr.Connect("203.0.113.42","20000");
    }
	 
	 private void ConnectLAN(){
		PlayerPrefs.SetString("LastIP",connectionIP);
		udpMgr.Connect(connectionIP,"65432");
	}
	
	public void ConnectLocal(){
		status = "Connecting...";
		udpMgr.Connect("127.0.0.1","65432");
	}
	
	public void ConnectLocalWindows(){
		status = "Connecting...";
		udpMgr.Connect("10.211.55.3","65432");
	}
	
	public void ConnectIP(string ipToConnect){
		status = "Connecting...";
		// The argument is appended to a fixed address prefix, so it must be only the last part of
		// the address.
		udpMgr.Connect("192.168.1."+ipToConnect,"65432");
	}
	
	public void ConnectIPandPort(string ipToConnect, string port){
		status = "Connecting...";
		udpMgr.Connect(ipToConnect,port);
	}
	
	public void ConnectPublicServer(ServerListItem.ServerInfo serverInfo){
		Debug.Log("Attempting to connect to " + serverInfo.externalIP + ":"+serverInfo.externalPort);
		udpMgr.Connect(serverInfo.externalIP,serverInfo.externalPort);
	}
	
	private void StartServer(){
		// Prepares this object to host: adds an AudioListener, mutes its AudioSource, tells the
		// Player object to remove itself, then starts the UDP server.
		gameObject.AddComponent<AudioListener>();
		GetComponent<AudioSource>().volume = 0f;
		
		GameObject.Find("Player").SendMessage("DestroySelfForServer");

		udpMgr.StartServer();
	}
	
	private void Disconnect(){
		status = "Disconnecting...";
		udpMgr.Disconnect();
	}
	
	public void OnUdpConnectedToServer(){
		

		// Runs once the UDP link is up, for clients and the server alike: keeps input locked,
		// shows the team choice, records the status, parks the local player far away with gravity
		// off and spawn protection on, and updates the ready hint.
		inputMgr.currentInputState = InputManager.InputState.mouseAndKeyboardDisabled;


        preGameTeamSelectSubMenu.SetActive(true);
		
		isConnected = true;
		if (UDPManager.isServer == true) {
			status = "Server started";
		} else {
			status = "Connected to server";
		}
		
		
		Debug.Log("localViewID isMine: " + localViewId.isMine);
		
		localPlayer.transform.position = new Vector3(1000,1000,-1000); //we start by putting the player at a visible place, so all the rigidbodies are definitely in the game.
		localPlayer.OnNormGravToZeroGrav(); //then we turn off gravity so he doesn't float away.
		
		combatMgr.ToggleSpawnProtection(true);
		serverListStatusText.text = "Disconnected";
		UpdateReadyStatusText();
	}
	
	public IEnumerator ShowLoadoutWithRespawn() {
		// Keeps the respawn timer text current every frame while the loadout panel is the current
		// panel. Example: 75.4 seconds shows 01:15. At one second or less the button unlocks once,
		// and test clients respawn automatically at that moment.
		loadoutRespawnButton.interactable = false;
		while (currentPanel == UILoadoutPanel){
			int totalSeconds = (int)CombatManager._localPlayerMgr.respawnCooldown;
			int seconds = totalSeconds % 60;
			int minutes = totalSeconds / 60;
			string timeToSpawn = minutes.ToString("00") + ":" + seconds.ToString("00");
			
			if (CombatManager._localPlayerMgr.respawnCooldown <= 1f){
				if (!loadoutRespawnButton.interactable){
					loadoutRespawnButton.interactable = true;
					loadoutRespawnTimerText.text = "Click to respawn";
					
					if (Sys.buildType == Sys.BuildType.testClient){
						OnRespawnButton();
					}
				}
			} else {
				loadoutRespawnTimerText.text = "You can respawn in " + timeToSpawn;
			}
			
			yield return null;
		}
		
		
	}

	public void SetPrice(Text targetLabel, int newCost){
		// A cost above currentExp is shown red and anything else green, so an exact match counts
		// as affordable.
		string priceColor = "#000000";
		if (newCost > burstMgr.currentExp){
			priceColor = "#ffc8c8";
		} else {
			priceColor = "#c8ffc8";
		}
		
		targetLabel.text = "Cost: <color="+priceColor+">"+ newCost + "</color>cr";
	}
	
	
	public void OnDelayedDeathScreen() {
		StartCoroutine(DelayedDeathScreen());
	}
	
	public IEnumerator DelayedDeathScreen() {
		// Two seconds after death, opens the loadout screen with the respawn countdown unless it
		// is already the current panel.
		yield return new WaitForSeconds(2f);
		if (currentPanel != UILoadoutPanel){
			UpdateLoadoutScreen();
			
			ShowPanel(UILoadoutPanel);
			StartCoroutine(ShowLoadoutWithRespawn());
		}
	}
	
	public void OnRespawnButton() {
		CombatManager._localPlayerMgr.ExecuteRespawn();
		ShowPanel(UIHeadsUpDisplayPanel);
	}
	
	public void TellClientsToDestroy(int netId){
		// Server side: drops any flag the player holds (no receiver required), tells every client
		// to destroy the player, then destroys it here too.
		GameObject localPlayerGO = NetworkTrafficManager.FindNetTransform(netId).gameObject;
		
		localPlayerGO.SendMessage("DropFlag", SendMessageOptions.DontRequireReceiver);
		
		byte[] destroyParams = BitConverter.GetBytes(netId);
		
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "DestroyPlayerObject", destroyParams);
		DestroyPlayerObject(destroyParams);
	}
	
	public void DestroyPlayerObject(byte[] netIdBytes){
		// Reads the four-byte id at offset 0 as written by BitConverter in TellClientsToDestroy,
		// removes the player from CombatManager and destroys the object.
		int netId = BitConverter.ToInt32(netIdBytes, 0);
		
		GameObject localPlayerGO = NetworkTrafficManager.FindNetTransform(netId).gameObject;
		CombatManager.RemovePlayer(localPlayerGO);
		Destroy(localPlayerGO);
	}
	
	public void OnTutorialFinished(bool success){
		if (success){
			// Opens a two-button dialog whose buttons name their handlers as strings; success
			// offers Continue and failure offers Skip, and both lead to OnTutorialContinueButton.
			dialogController.SetDialog("Lesson Complete", "Retry for practice or Continue to the next tutorial", "Retry", "OnChallengeRetryButton", "Continue", "OnTutorialContinueButton");

		} else {
			dialogController.SetDialog("Try Again", "You didn't meet the target time. Retry to try again or you can Skip and continue.", "Retry", "OnChallengeRetryButton", "Skip", "OnTutorialContinueButton");
		}
	}

	public void OnTutorialContinueButton(){
		// Finds the current challenge in challenges by name and moves to the next entry if it is
		// also a tutorial; at the end of the list or of the tutorial block it shows the
		// all-finished dialog. When no name matches, the index stays -1, so the first list entry
		// is treated as next.
		int currentChallengeIndex = -1;

		//find challenge by name, since indexes differ between offline and online lists
		for (int i = 0; i < challenges.Count; i++){
			if (challenges[i].challengeName == combatMgr.challengeMgr.currentChallenge.challengeName){
				currentChallengeIndex = i;
			}
		}
		
		Debug.Log("currentChallengeIndex: " + currentChallengeIndex);
			
		if (currentChallengeIndex + 1 == challenges.Count || challenges[currentChallengeIndex+1].challengeType != Challenge.ChallengeType.tutorial){
			StartCoroutine(DelayedTutorialFinishedDialog());
			
		} else {
			SelectChallenge(challenges[currentChallengeIndex + 1]);
			combatMgr.challengeMgr.ResetChallengePlayer();
		}
	}

	private IEnumerator DelayedTutorialFinishedDialog(){
		yield return null;//let the scene load
		yield return null;
		yield return null;
		
		dialogController.SetDialog("All Tutorials Finished", "Congratulations, you've finished all the tutorials! Test your skills with additional challenges.", "Okay", "OnConfirmTutorialFinishedButton", "Cool", "OnConfirmTutorialFinishedButton");		
	}
	
	public void OnConfirmTutorialFinishedButton(){
		// Leaves challenge mode, opens the browser and fully disables input a frame later.
		SelectChallenge(null);
		ShowPanel(UIChallengeBrowserPanel);
		StartCoroutine(DelayedDisableInput());
	}

	private IEnumerator DelayedDisableInput(){
		// One frame after ShowPanel set the input state, DisableInput also clears InputManager's
		// inputs.
		yield return null;
		DisableInput();
	}

	public void OnChallengeRetryButton(){
		combatMgr.challengeMgr.ResetChallengePlayer();
	}
}
