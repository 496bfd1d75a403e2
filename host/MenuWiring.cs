// The game scene's menu wiring as the saved scene held it: each panel's buttons and the MenuManager handler each
// calls, the buttons MenuManager holds itself, which handler each settings, browser and feedback control calls when
// its value changes, the slider ranges, the control rows' set buttons, the quick-voice lines (texts are plain
// placeholders for the scene's recorded lines), the FPS helper and the IRC stand-in on _Manager.
using System;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly string[] VoiceLines =
	{
		"Attack the enemy flag!", "Attack the enemy base!", "Attack the enemy carrier!", "Defend our flag!", "Defend our base!",
		"Defend our carrier!", "I will attack.", "I will defend.", "I will get the flag.", "I need support.", "I need healing.",
		"Yes.", "No.", "", "Watch the flag!", "Enemy incoming!", "Watch the sides!", "", "Requesting support!", "Good job.",
		"Done.", "Sorry.", "Awesome!", "", "Thanks!", "", "Let's start!", "Good game.", "Hi.", "Bye.", "Woohoo!", "Ready.",
	};

	// Each panel or sub-menu (a MenuManager field) and the handlers of its buttons. A button MenuManager holds itself
	// is wired in WireMenus and pressed by its own name, so a greyed-out one does nothing.
	static readonly string[][] PanelButtons =
	{
		new[] { "UILoginPanel", "OnLoginButton", "OnRegisterButton", "OnForgotPasswordButton" },
		new[] { "UIConnectPanel", "OnRefreshServerListButton", "OnConnectButton", "OnConnectPlaytestButton", "OnPlayOfflineButton", "OnLogoutButton", "OnSettingsButton", "OnQuitButton" },
		new[] { "UIEscapeMenuPanel", "OnResumeButton", "OnSettingsButton", "OnSubmitFeedbackButton", "OnChangeTeamButton", "OnMumbleButton", "OnLeaveServerButton", "OnQuitButton" },
		new[] { "UISettingsPanel", "OnApplyResolutionButton", "OnControlSettingsButton", "OnEscapeMenuButton" },
		new[] { "UIControlSettingsPanel", "OnResetDefaultControlsButton", "OnEscapeMenuButton" },
		new[] { "UISubmitFeedbackPanel", "OnSubmitFeedbackSubmitButton", "OnEscapeMenuButton" },
		new[] { "UIConsolePanel", "OnSubmitConsoleCommand" },
		new[] { "preGameTeamSelectSubMenu", "OnRequestTeamButton" },
		new[] { "UILoadoutPanel", "OnChangeCurrentLoadoutButton", "OnSwapButton" },
		new[] { "UILoadoutEquippableSelectionPanel", "OnSelectedNewSlotButton" },
		new[] { "UIPostGamePanel", "OnDismissPostMatchScreenButton" },
		new[] { "UIChallengeBrowserPanel", "OnBackFromChallengeMenuButton" },
		new[] { "UIExpoLoginPanel", "OnExpoPlayButton" },
	};

	/// <summary>Whether a shown panel holds a button that calls this MenuManager handler.</summary>
	public static bool OnShownPanel(MenuManager menu, string handler)
	{
		foreach (string[] panel in PanelButtons)
		{
			GameObject go = (GameObject)typeof(MenuManager).GetField(panel[0]).GetValue(menu);
			if (go.activeInHierarchy && Array.IndexOf(panel, handler, 1) > 0) return true;
		}
		return false;
	}

	static void WireMenus(GameObject manager, MenuManager menu)
	{
		menu.changeLoadoutButton.onClick.AddListener(menu.OnChangeLoadoutButton);
		menu.quickRespawnButton.onClick.AddListener(menu.OnQuickRespawnButton);
		menu.loadoutRespawnButton.onClick.AddListener(menu.OnRespawnButton);
		menu.loadoutBuyAttackBurstButton.onClick.AddListener(() => menu.OnBuyBurstButton((int)BurstManager.BurstType.attack));
		menu.loadoutBuySpeedBurstButton.onClick.AddListener(() => menu.OnBuyBurstButton((int)BurstManager.BurstType.speed));
		menu.loadoutBuyDefenseBurstButton.onClick.AddListener(() => menu.OnBuyBurstButton((int)BurstManager.BurstType.defense));
		menu.challengeMenuButton.onClick.AddListener(menu.OnChallengeMenuButton);
		menu.clickToUpdateButton.onClick.AddListener(menu.OnClickToUpdateButton);
		menu.openGuideButton.onClick.AddListener(menu.OnOpenGuideButton);
		menu.toggleLAN.onValueChanged.AddListener(on => menu.OnLANToggle());

		Range(menu.settingsFovSlider, 70f, 110f, true);
		Range(menu.settingsMouseSensitivitySlider, 0.1f, 10f, false);
		Range(menu.settingsAntiAliasSlider, 0f, 3f, true);
		Range(menu.settingsTextureResSlider, 0f, 2f, true);
		menu.settingsFovSlider.onValueChanged.AddListener(v => menu.OnFovChanged(true));
		menu.settingsFovInputField.onEndEdit.AddListener(s => menu.OnFovChanged(false));
		menu.settingsMouseSensitivitySlider.onValueChanged.AddListener(v => menu.OnMouseSensitivityChanged(true));
		menu.settingsMouseSensitivityInputField.onEndEdit.AddListener(s => menu.OnMouseSensitivityChanged(false));
		menu.settingsAntiAliasSlider.onValueChanged.AddListener(v => menu.OnAntiAliasSliderChange());
		menu.settingsTextureResSlider.onValueChanged.AddListener(v => menu.OnTextureResSliderChange());
		menu.SettingsMotionBlurToggle.onValueChanged.AddListener(on => menu.OnMotionBlurToggleChange());
		menu.SettingsVsyncToggle.onValueChanged.AddListener(on => menu.OnVsyncToggleChange());
		menu.SettingsAnisotropicFilteringToggle.onValueChanged.AddListener(on => menu.OnAnisotropicFilteringToggleChange());

		// The feedback panel's two toggles share a group; the bug toggle tells which kind is chosen.
		menu.submitFeedbackBugToggle.isOn = true;
		menu.submitFeedbackBugToggle.onValueChanged.AddListener(menu.OnSubmitFeedbackTypeChanged);

		foreach (ControlSettingsEntry row in menu.controlEntries)
		{
			ControlSettingsEntry entry = row;
			entry.setButton.onClick.AddListener(entry.OnSetButton);
		}

		VGS vgs = manager.GetComponent<VGS>();
		vgs.vgsOutputEntries = Array.ConvertAll(VoiceLines, line => new VGS.OutputEntry { textOutput = line });

		GameObject stats = GameObject.Find("StatsMonitor");
		stats.AddComponent<StatsMonitor.StatsMonitorHelper>();
		SceneTools.Fill(stats);
		manager.AddComponent<IrcChat>();
	}

	static void Range(Slider slider, float min, float max, bool whole)
	{
		slider.minValue = min;
		slider.maxValue = max;
		slider.wholeNumbers = whole;
	}
}
