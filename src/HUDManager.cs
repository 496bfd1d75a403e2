/*
 * Drives the in-match heads-up display. Unity calls Start, Update and LateUpdate on it, and game
 * code pushes state in through the public methods: stage progress, alerts, health, burst, loadout,
 * challenge timers and damage text. Update fades the damage, heal and hit-confirm overlays and
 * ages alerts each frame, while LateUpdate projects player name tags, generic name tags and flag
 * icons into canvas coordinates through GetFieldIconPosition. Timed elements run as coroutines on
 * this component: communication entries, notifications, center notifications, deployable slides,
 * stage-bar growth, damage text and the zero-gravity ring. The progress updates need Start to have
 * run first, because InitializeHUD gives each stage bar its own material and sets the current-bar
 * references they write to.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// GetComponent&lt;AudioSource&gt;() and GetComponent&lt;Camera&gt;() are called on this object, so
/// the GameObject carrying it needs both components.
/// </summary>
public class HUDManager : MonoBehaviour {

	#region Declarations
	public Transform testTarget;
	public UINameTag testNameTag;
	
	//TOP
	public Text matchStatusText;

	//PROGRESS BARS
	Image currentFriendlyStageProgressBar;
	/// <summary>
	/// One image per stage for each side. SetTeamStage and AdvanceStageBars choose which is
	/// current, and only the current bar receives progress values from UpdateStageProgressBars.
	/// </summary>
	public Image friendlyStageProgressBar1;
	public Image friendlyStageProgressBar2;
	public Image friendlyStageProgressBar3;
	/// <summary>
	/// These hold the per-bar copies that InitializeHUD makes and assigns back to the images. They
	/// stay null until Start has run.
	/// </summary>
	Material friendlyStageProgressBarMat1;
	Material friendlyStageProgressBarMat2;
	Material friendlyStageProgressBarMat3;
	public Text friendlyStageProgressBarStatusText; 
	public Text friendlyStageProgressBarStatusDetailText; 
	public Text friendlyStageProgressBarLabelText;
	public SpeedDeltaIndicator speedDeltaIndicator;

	/// <summary>
	/// The enemy side mirrors the friendly fields one for one and is driven by the same methods
	/// with friendly set to false.
	/// </summary>
	Image currentEnemyStageProgressBar;
	public Image enemyStageProgressBar1;
	public Image enemyStageProgressBar2;
	public Image enemyStageProgressBar3;
	Material enemyStageProgressBarMat1;
	Material enemyStageProgressBarMat2;
	Material enemyStageProgressBarMat3;
	public Text enemyStageProgressBarStatusText;
	public Text enemyStageProgressBarStatusDetailText;
	public Text enemyStageProgressBarLabelText;

	public Text matchTimerText; // Shows match timer

	public float stageAnimationDuration = 0.2f;
	
	/// <summary>
	/// A bar not yet reached sits at 10 by 16. The active bar takes its stage width and a height of
	/// 12, so stage one is 160 by 12 and stage three is 188 by 12. AdvanceStageBarsRoutine lerps
	/// between the two sizes.
	/// </summary>
	float inactiveWidth = 10;
	float stageOneBarWidth = 160;
	float stageTwoBarWidth = 174;
	float stageThreeBarWidth = 188;
	float activeHeight = 12;
	float inactiveHeight = 16;

	public GameObject nameTagPrefab;

	/// <summary>
	/// These titles are written into the side's label text whenever a bar becomes current, both in
	/// the instant SetTeamStage path and in the animated AdvanceStageBars path.
	/// </summary>
	public string stageOneTitle = "Primary Firewall";
	public string stageTwoTitle = "Backup Firewall";
	public string stageThreeTitle = "Final Flag";
	
	public Text nextBestTimeLabel;
	public Text personalBestTimeLabel;

	public Text challengeNameLabel;
	public Text currentChallengeTimeLeftLabel;
	public Text mainTimerLabel;

	// Alerts
	public Text alertText;
	/// <summary>
	/// Ordered oldest first. AddAlert caps the list at three by dropping index 0, and
	/// UpdateAlertText prints it in reverse so the newest alert is on top.
	/// </summary>
	public List<Alert> activeAlerts;
	/// <summary>
	/// These hex strings replace the #FRIENDLY and #ENEMY placeholders inside incoming alert
	/// strings before the alert is stored.
	/// </summary>
	string alertColor_friendly = "#00ffc6";
	string alertColor_enemy = "#ff3000";
	public float removeAlertDuration = 1; // time between removing alerts


	/// <summary>
	/// Set by every RemoveAlert call and cleared when a RemoveCooldown coroutine ends, so timed
	/// expiry in UpdateAlerts removes at most one alert per removeAlertDuration.
	/// </summary>
	public bool isRemoving = false;
	public Text alertTopText;

	// Deployable Element Management
	public GameObject deployableElementPrefab;
	public List<DeployableHUDElement> activeDeployableElements;
	public Transform deployableElementsParent;
	/// <summary>
	/// An element's slot height is startY + index × spacing. With the defaults, the third element
	/// (two already present) is placed at 12 + 2 × 30 = 72.
	/// </summary>
	public float deployableElementStartY = 12;
	public float deployableElementSpacing = 30;
	public float deployableElementMoveDuration = 1f;
	public AnimationCurve deployableElementMoveCurve;

	// BOTTOM LEFT STATUSES
	public Text VGSText;
	public Text clipText;

	// DAMAGE INDICATORS
	public GameObject hudGO;
	/// <summary>
	/// Drives the damage overlay's opacity. DamageIndicatorAdjustment raises it, and
	/// UpdateDamageIndicator lowers it by 1/damageIndicatorFadeDuration per second, so a value of 1
	/// fades out in 2 seconds.
	/// </summary>
	float damageIndicatorLerper = 0f;
	public Image damageIndicator;
	public Transform damageIndicatorAnchorT;
	public GameObject damageIndicatorPrefab;
	float damageIndicatorFadeDuration = 2f;
	public float damageIndicatorMin = 0.6f;
	public float damageIndicatorFactor = 2f;

	// HEAL INDICATORS
	float healIndicatorLerper = 0f;
	public Image healIndicator;
	float healIndicatorFadeDuration = 2f;
	public float healIndicatorMin = 0.6f;
	public float healIndicatorFactor = 2f;
	public AudioClip[] healSfxs;
	/// <summary>
	/// These go to the current stage bar's _SoftColor property. The idle color is a translucent
	/// white and the danger color a translucent red, chosen by the depositing flags in
	/// UpdateStageProgressBars.
	/// </summary>
	Color idleSoftColor = new Color(1,1,1,0.35f);
	Color dangerSoftColor = new Color(1,0,0,0.35f);

	// COMMUNICATION DISPLAY
	bool isAnimating;
	public Text communicationText;
	/// <summary>
	/// Ordered oldest first, created lazily by CommunicationEntryRoutine, and never longer than
	/// communicationEntryLimit entries.
	/// </summary>
	List<string> activeCommunicationEntries;
	float communicationEntryWaitTime = 15f;
	int communicationEntryLimit = 7;
	/// <summary>
	/// Time.time of the last timed deletion. CommunicationEntryRoutine keeps deletions at least
	/// minimumCommunicationDeleteDelay seconds apart.
	/// </summary>
	float lastCommunicationEventDeleteTime = 0f;
	public float minimumCommunicationDeleteDelay = 3f;
	public AudioClip communicationNotification;
	/// <summary>
	/// Indexed by the current entry count: 0 entries gives 150 and 7 entries gives 44. The count
	/// never exceeds the limit of 7, so the last two slots are not reached.
	/// </summary>
	float[] communicationBackgroundHeight = new float[]{150,124,108,92,76,60,44,29,14,0};

	// HIT CONFIRM DISPLAY
	public AudioClip hitConfirmSfx;
	public Image hitConfirmCrosshair;
	/// <summary>
	/// Set to 1 by OnHitConfirm and lowered to 0 over hitConfirmFadeDuration by
	/// UpdateHitConfirmCrosshair.
	/// </summary>
	float hitConfirmAlpha;
	public float hitConfirmFadeDuration = 0.5f;
	public RectTransform communicationBackgroundRT;

	// NOTIFICATION DISPLAY
	public Text notificationText;
	List<string> activeNotifications;
	float notificationFadeTime = 0.5f;
	float notificationWaitTime = 10f;
	int notificationLimit = 5;
	/// <summary>
	/// Indexed by notification count: 0 entries gives 100 and 5 entries (the limit) gives 0. The
	/// value becomes the bottom offset of the background rect.
	/// </summary>
	float[] notificationBackgroundHeight = new float[]{100,51,38,26,14,0};
	public RectTransform notificationBackgroundRT;

	// MINIMAP 
	public Image jumpChargeBar;

	// ZERO GRAV SCREEN
	public Image gravityRing;
	public Image gravityPointer;
	public Image gravitySpiderPointer;
	public float blinkShowDuration = 0.1f;
	public float blinkHideDuration = 0.1f;
	/// <summary>
	/// x is the ring's start scale and y its end scale during the expanding fade in
	/// ZeroGravNotification.
	/// </summary>
	public Vector2 gravityRingScaleRange;
	public float gravityRingFadeDuration = 0.5f;
	public float inactiveTransparency = 0.6f;
	public float fadeDuration = 0.2f;
	public float previewAlpha = 1f;

	// LEFT SHOOT INDICATOR
	public PlayerManager playerMgr;
	public Text buildText;

	// LOADOUT HUD
	public TypogenicText friendlyFlagStatus;
	public TypogenicText enemyFlagStatus;
	public CombatManager combatMgr;
	/// <summary>
	/// Slot 4 is the block that SetFlagHUD shows and hides. SetEquippableVisuals and
	/// SelectEquippable address the others by index.
	/// </summary>
	public EquippableBlockHUD[] loadoutBlocks;
	public Toggle[] atkToggles;
	public Toggle[] spdToggles;
	public Toggle[] defToggles;
	public Text burstExpText;
	public Text burstStatusText;
	public Image burstStatusBar;
	public Image defaultCrosshair;
	public AudioClip flagTakeSfx;
	public Renderer[] burstAtkBlocks;
	public Renderer[] burstDefBlocks;
	public Renderer[] burstSpdBlocks;
	public Renderer burstBackdrop;
	public BurstManager burstMgr;
	public Renderer burstProgressBar;
	public Text speedometer;
	public Text centerNotification;

	/// <summary>
	/// Start copies the inspector reference here, so other code can reach the scaler through the
	/// type without holding this instance.
	/// </summary>
	public static CanvasScaler _canvasScaler;
	public CanvasScaler canvasScaler;

	// NAMETAGS
	public UINameTag[] nameTags;

	// ALERT
	public class Alert {
		/// <summary>
		/// A single alert line with its own countdown. Removal is left to HUDManager.
		/// </summary>
		public string alertString = "Alert!";
		public float alertTimeLeft = 3;

		public Alert(string newAlertString, float duration = 3f) {
			alertString = newAlertString;
			alertTimeLeft = duration;
		}

		/// <summary>
		/// Subtracts this frame's time and reports true once the countdown is below zero. It keeps
		/// counting further negative on later calls until the alert is removed.
		/// </summary>
		public bool UpdateTimer() {
			alertTimeLeft -= Time.deltaTime;
			if (alertTimeLeft < 0) {
				return true;
			}
			return false;
		}
	}

	// DAMAGE TEXT
	[ProtoContractAttribute(SkipConstructor = true)]
	public class DamageTextInfo {
		/// <summary>
		/// protobuf-net contract. SkipConstructor means a deserialized instance gets its fields
		/// only from members 1 to 5, not from the constructor. The position is stored as three
		/// separate floats so each can be a member.
		/// </summary>
		[ProtoMember(1)]
		public int damageAmount;
		[ProtoMember(2)]
		public HUDManager.DamageTextInfo.DamageTypes damageType;
		[ProtoMember(3)]
		public float worldX;
		[ProtoMember(4)]
		public float worldY;
		[ProtoMember(5)]
		public float worldZ;

		/// <summary>
		/// Rebuilds the world position from the three serialized floats on every read.
		/// </summary>
		public Vector3 worldPos {
			get {
				return new Vector3(worldX,worldY,worldZ);
			}
		}

		public enum DamageTypes {
			player,
			playerCrit,
			equipment,
			heal,
			healEquipment
		}

		/// <summary>
		/// Stores the amount times ten, truncated toward zero. For example, 2.57 becomes 25 and
		/// -1.25 becomes -12. DamageTextRoutine later shows the absolute value.
		/// </summary>
		public DamageTextInfo(Vector3 WorldPos, float DamageAmount, DamageTypes DamageType) {
			worldX = WorldPos.x;
			worldY = WorldPos.y;
			worldZ = WorldPos.z;
			damageAmount = (int)(DamageAmount * 10);
			damageType = DamageType;
		}
	}

	public GameObject damageTextPrefab;
	public AnimationCurve damageTextAlphaCurve;
	public float damageTextAnimationDuration = 1;
	public float riseHeight = 1;
	public float randomOffsetX = 10;
	public float randomOffsetY = 0;
	public Color damageTextColorPlayer;
	public Color damageTextColorCrit;
	public Color damageTextColorHeal;
	public Color damageTextColorEquipment;
	public Color damageTextColorEquipmentHeal;
	/// <summary>
	/// canSeeEnemies decides whether UpdateFieldIcons draws enemies in full. canSeeTeammates is
	/// forced true there on every pass.
	/// </summary>
	public bool canSeeTeammates = false;
	public bool canSeeEnemies = false;
	/// <summary>
	/// Tags for arbitrary Damageable targets, created by RegisterNametag, removed by RemoveNameTag,
	/// and positioned each LateUpdate. Start replaces this list.
	/// </summary>
	public List<UINameTag> genericNameTags; 
	public GameObject genericNameTagPrefab;
	public Transform nameTagParent;
	public float fieldIconAlpha = 0.4f;
	public Text teamOneFlagText;
	public Text teamTwoFlagText;
	public Text teamOneHeldFlagText;
	public Text teamTwoHeldFlagText;
	/// <summary>
	/// Words shown beside the flag icons. UpdateFieldIcons picks one per flag from its status and
	/// the local player's team.
	/// </summary>
	public string flagTextStatus_friendlyHome = "DEFEND";
	public string flagTextStatus_enemyHomeAway = "CAPTURE";
	public string flagTextStatus_friendlyHeld = "KILL";
	public string flagTextStatus_enemyHeld = "ESCORT";
	public string flagTextStatus_friendlyAway = "RETURN";
	public string flagTextStatus_hasFlag = "DELIVER";

	// NAME TAG
	public float nameTagConeTolerance = 0.1f;

	// HEALTH BAR
	public Renderer healthBarR;
	public Material fullHealthMat;
	public Material partHealthMat;
	public Image healthBarImage;
	public Color healthBarFullColor;
	public Color healthBarPartialColor;

	// FIELD ICONS
	public Camera viewCam;
	public FieldIcon teamOneFlagFieldIcon;
	public FieldIcon teamOneFlagStandFieldIcon;
	public FieldIcon teamTwoFlagFieldIcon;
	public FieldIcon teamTwoFlagStandFieldIcon;
	public FieldIcon teamOneFlagMarkIcon;
	public FieldIcon teamTwoFlagMarkIcon;
	/// <summary>
	/// Used by SetIconPosition, which scales a viewport-derived coordinate by fieldIconMaxX and
	/// fieldIconMaxY.
	/// </summary>
	public float fieldIconPadding = 10f;
	public float fieldIconMaxX = 175;
	public float fieldIconMaxY = 96;

	#endregion

	public void Challenge_UpdateMyBestTime(string personalBestTime) {
		personalBestTimeLabel.text = "Personal best: " + personalBestTime;
	}

	/// <summary>
	/// An empty username means nobody is ahead. The label then shows "--" when Sys.accountId is -1,
	/// and the world-record message otherwise.
	/// </summary>
	public void Challenge_UpdateNextBestTime(LeaderboardManager.LeaderboardEntry myEntry) {
		if (myEntry.username == string.Empty) {
			if (Sys.accountId == -1) {
				nextBestTimeLabel.text = "--";
			} else {
				nextBestTimeLabel.text = "You hold the world record!";
			}
		} else {
			// Anything from the first "@" onward is cut from the shown name, so "name@host" is
			// displayed as "name".
			if (myEntry.username.Contains("@")) myEntry.username = myEntry.username.Substring(0, myEntry.username.IndexOf("@"));
			nextBestTimeLabel.text = "Next best: " + myEntry.username + ": " + myEntry.scoreString;
		}
	}

	/// <summary>
	/// Equal times mean the player's own time is the next best, which goes down the same "--" or
	/// world-record path as an empty leaderboard entry.
	/// </summary>
	public void Challenge_UpdateBestTimes(string nextBestUserName, float nextBestTime, float personalBestTime) {
		if (nextBestTime == personalBestTime) {
			if (Sys.accountId == -1) {
				nextBestTimeLabel.text = "--";
			} else {
				nextBestTimeLabel.text = "You hold the world record!";
			}
		} else {
			if (nextBestUserName.Contains("@")) nextBestUserName = nextBestUserName.Substring(0, nextBestUserName.IndexOf("@"));
			nextBestTimeLabel.text = nextBestUserName + "'s time: " + PRIRITIX_Utilities.FormatTimerToMilliSeconds(nextBestTime) ;
		}

		personalBestTimeLabel.text = "Personal best: " + PRIRITIX_Utilities.FormatTimerToMilliSeconds(personalBestTime);
	}

	/// <summary>
	/// A timeLeft of -1 (the default) clears the countdown label instead of formatting it.
	/// </summary>
	public void Challenge_UpdateCurrentChallengeInfo(string challengeName, float timeLeft = -1) {
		challengeNameLabel.text = challengeName;
		if (timeLeft == -1) {
			currentChallengeTimeLeftLabel.text = string.Empty;
		} else {
			currentChallengeTimeLeftLabel.text = PRIRITIX_Utilities.FormatTimerToSeconds(timeLeft);
		}
	}

	/// <summary>
	/// An intermission value of -1 means there is no intermission. Any other value adds an
	/// "Intermission" line above the running timer.
	/// </summary>
	public void Challenge_UpdateMainTimer(float currentTimer, float intermissionTime = -1f) {		
		if (intermissionTime != -1f) {
			mainTimerLabel.text = "Intermission " + PRIRITIX_Utilities.FormatTimerToSeconds(intermissionTime) + "\n" + PRIRITIX_Utilities.FormatTimerToMilliSeconds(currentTimer);
		} else {
			mainTimerLabel.text = PRIRITIX_Utilities.FormatTimerToMilliSeconds(currentTimer);
		}
	}

	/// <summary>
	/// The challenge labels and the match labels are always set to opposite states. Either way, the
	/// challenge manager's timer is reset to -1 when one exists.
	/// </summary>
	public void Challenge_ToggleChallengeHUD(bool newVal) {
		mainTimerLabel.enabled = newVal;
		currentChallengeTimeLeftLabel.enabled = newVal;
		challengeNameLabel.enabled = newVal;
		personalBestTimeLabel.enabled = newVal;
		nextBestTimeLabel.enabled = newVal;

		if (combatMgr.challengeMgr != null) combatMgr.challengeMgr.challengeTimer = -1f;

		if (newVal) {
			matchStatusText.enabled = false;
			friendlyStageProgressBarLabelText.enabled = false;
			friendlyStageProgressBarStatusText.enabled = false;
			friendlyStageProgressBarStatusDetailText.enabled = false;
			enemyStageProgressBarLabelText.enabled = false;
			enemyStageProgressBarStatusText.enabled = false;
			enemyStageProgressBarStatusDetailText.enabled = false;
		} else {
			matchStatusText.enabled = true;
			friendlyStageProgressBarLabelText.enabled = true;
			friendlyStageProgressBarStatusText.enabled = true;
			friendlyStageProgressBarStatusDetailText.enabled = true;
			enemyStageProgressBarLabelText.enabled = true;
			enemyStageProgressBarStatusText.enabled = true;
			enemyStageProgressBarStatusDetailText.enabled = true;
		}
	}
	
	// ALERTS *** ///

	void Awake() {
		// Created here so AddDeployableElement can count and append from the first call, before
		// Start.
		activeDeployableElements = new List<DeployableHUDElement>();
	}

	/// <summary>
	/// Swaps the team placeholders for color strings, appends the alert with the default
	/// three-second duration, and trims to three by removing the oldest. That removal also starts
	/// the isRemoving cooldown.
	/// </summary>
	public void AddAlert(string newAlertString) {
		
		// The list is made lazily here, and also on the first UpdateAlerts call.
		if (activeAlerts == null) activeAlerts = new List<Alert>();
	
		newAlertString = newAlertString.Replace("#FRIENDLY", alertColor_friendly);
		newAlertString = newAlertString.Replace("#ENEMY", alertColor_enemy);

		Alert newAlert = new Alert(newAlertString);
		activeAlerts.Add(newAlert);

		if (activeAlerts.Count > 3) {
			RemoveAlert(activeAlerts[0]);
		}

		UpdateAlertText();
	}

	/// <summary>
	/// Relies on activeAlerts already existing. Either the other overload or the first Update frame
	/// creates it.
	/// </summary>
	public void AddAlert(string newAlertString, float duration) {
		
		newAlertString = newAlertString.Replace("#FRIENDLY", alertColor_friendly);
		newAlertString = newAlertString.Replace("#ENEMY", alertColor_enemy);

		Alert newAlert = new Alert(newAlertString, duration);
		activeAlerts.Add(newAlert);

		if (activeAlerts.Count > 3) {
			RemoveAlert(activeAlerts[0]);
		}

		UpdateAlertText();
	}

	/// <summary>
	/// Every call sets isRemoving and starts its own cooldown. Whichever cooldown finishes first
	/// clears the flag.
	/// </summary>
	public void RemoveAlert(Alert existingAlert) {
		isRemoving = true;

        activeAlerts.Remove(existingAlert);

		// The cooldown waits removeAlertDuration seconds before timed expiry may remove another
		// alert. Forced removals through the cap in AddAlert ignore it.
		StartCoroutine(RemoveCooldown());
        UpdateAlertText();
	}

	IEnumerator RemoveCooldown() {
		yield return new WaitForSeconds(removeAlertDuration);
		isRemoving = false;
	}

	/// <summary>
	/// Builds the text newest first, with each alert followed by a newline.
	/// </summary>
	void UpdateAlertText() {
		string finalOutput = string.Empty;
	
		List<Alert> reversedAlerts = new List<Alert>(activeAlerts);
		reversedAlerts.Reverse();

		for (int i = 0; i < reversedAlerts.Count; i++) {
			finalOutput += reversedAlerts[i].alertString + "\n";
		}
		alertText.text = finalOutput;
	}

	/// <summary>
	/// The first call only creates the list. Later calls tick every alert's timer but remove only
	/// the oldest (index 0), and only while no cooldown is running. With the defaults, three alerts
	/// expiring together leave one second apart.
	/// </summary>
	void UpdateAlerts() {
		if (activeAlerts == null) {
			activeAlerts = new List<Alert>();
			return;
		}

		for (int i = 0; i < activeAlerts.Count; i++) {
			bool isFinished = activeAlerts[i].UpdateTimer();
			if (isFinished && i == 0 && !isRemoving)
			{
				RemoveAlert(activeAlerts[i]);
			}
		}
	}	

	public void AddTopAlert(string newAlertString, float newAlertDuration = 0) {
		alertTopText.text = newAlertString;
	}

	public void OnSpeedChanged(float speedDelta) {
		speedDeltaIndicator.UpdateDelta(speedDelta);
	}

	public void RemoveTopAlert(Int32 id) {
		alertTopText.text = string.Empty;		
	}

	/// <summary>
	/// Spawns an element, parents it to deployableElementsParent without keeping world position,
	/// and places it one slot above the current last element. Callers hold the returned element and
	/// pass it back to RemoveDeployableElement.
	/// </summary>
	public DeployableHUDElement AddDeployableElement() {
		
		GameObject newGO = Instantiate(deployableElementPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		DeployableHUDElement newDHUDElement = newGO.GetComponent<DeployableHUDElement>();
		newGO.transform.SetParent(deployableElementsParent, false);

		// Depends on elements sitting in consecutive slots, which RemoveDeployableElement keeps
		// true by sliding higher elements down.
		float newY = deployableElementStartY + ((activeDeployableElements.Count * deployableElementSpacing));
		newGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, newY);
		
		activeDeployableElements.Add(newDHUDElement);

		return newDHUDElement;
	}

	public void RemoveDeployableElement(DeployableHUDElement targetElement) {
		// the one that is being removed
		activeDeployableElements.Remove(targetElement);

		// The target is taken out of the list before this loop, so it is never moved. Only
		// elements above its y slide down one spacing. With slots 12, 42 and 72, removing 42 moves
		// 72 down to 42.
		for (int i = 0; i < activeDeployableElements.Count; i++) {
			if (activeDeployableElements[i].rectT.anchoredPosition.y > targetElement.rectT.anchoredPosition.y) {
				StartCoroutine(MoveDeployableElementDown(activeDeployableElements[i]));
			}
		}

		// Destroyed after the comparisons, because the loop reads the target's position.
		Destroy(targetElement.gameObject);
	}

	/// <summary>
	/// The end point is fixed at the start as one spacing below. The curve reshapes the 0-to-1
	/// progress, and the loop exits early if the element is destroyed mid-slide.
	/// </summary>
	IEnumerator MoveDeployableElementDown(DeployableHUDElement target) {
		float startY = target.rectT.anchoredPosition.y;
		float targetY = target.rectT.anchoredPosition.y - deployableElementSpacing;
		float lerper = 0;

		while (lerper < 1) {
			if (target == null) yield break;
			target.rectT.anchoredPosition = new Vector2(0f, Mathf.Lerp(startY, targetY, deployableElementMoveCurve.Evaluate(lerper)));
			lerper += Time.deltaTime/deployableElementMoveDuration;
			yield return null;
		}

		// The last frame's lerp can stop short of 1, so the position is snapped to the exact
		// target.
		target.rectT.anchoredPosition = new Vector2(0f, targetY);
	}


	/// - GENERIC - ///

	void InitializeHUD() {
		// clone materials so they don't overlap color properties
		friendlyStageProgressBarMat1 = new Material(friendlyStageProgressBar1.material);
		// The copies for bars 2 and 3 are also taken from bar 1's material, so all three start
		// from the same material settings.
		friendlyStageProgressBarMat2 = new Material(friendlyStageProgressBar1.material);
		friendlyStageProgressBarMat3 = new Material(friendlyStageProgressBar1.material);

		// Assigning the copies back means later color and _Progress writes affect only the bar
		// they are set on.
		friendlyStageProgressBar1.material = friendlyStageProgressBarMat1;
		friendlyStageProgressBar2.material = friendlyStageProgressBarMat2;
		friendlyStageProgressBar3.material = friendlyStageProgressBarMat3;
	    // A chained assignment that gives all three copies the friendly team color from combatMgr.
	    // The enemy block below does the same with the enemy color.
	    friendlyStageProgressBar1.material.color = friendlyStageProgressBar3.material.color = friendlyStageProgressBar2.material.color = combatMgr.friendlyColor;

	    // Progress writes go to stage one until SetTeamStage or AdvanceStageBars changes the
	    // current bar.
	    currentFriendlyStageProgressBar = friendlyStageProgressBar1;

		enemyStageProgressBarMat1 = new Material(enemyStageProgressBar1.material);
		enemyStageProgressBarMat2 = new Material(enemyStageProgressBar1.material);
		enemyStageProgressBarMat3 = new Material(enemyStageProgressBar1.material);

		enemyStageProgressBar1.material = enemyStageProgressBarMat1;
		enemyStageProgressBar2.material = enemyStageProgressBarMat2;
		enemyStageProgressBar3.material = enemyStageProgressBarMat3;
	    enemyStageProgressBar1.material.color = enemyStageProgressBar3.material.color = enemyStageProgressBar2.material.color = combatMgr.enemyColor;

	    currentEnemyStageProgressBar = enemyStageProgressBar1;

		// 100 health with 0 soft damage takes the full-health branch of UpdateHealthDisplay.
		UpdateHealthDisplay(100,0);
	}
	

	public void UpdateVGSText(string newText) {
		VGSText.text = newText;
	}

	/// <summary>
	/// -1 is the sentinel that shows "--" instead of a clip count.
	/// </summary>
	public void UpdateAmmo(int newClipVal) {
		if (newClipVal == -1) clipText.text = "--";
		else clipText.text = newClipVal.ToString();
	}

	public void Hide() {
		hudGO.SetActive(false);
	}

	
	/// <summary>
	/// Runs the per-frame fades and alert aging. In the editor only, the 6 key adds a test alert
	/// with a random number.
	/// </summary>
	void Update() {
		UpdateDamageIndicator();
		UpdateHealIndicator();
		UpdateHitConfirmCrosshair();
		UpdateAlerts();

		/* ALERT TEST INPUT */
		if (Application.isEditor) {
			if (Input.GetKeyDown(KeyCode.Alpha6)) {
				AddAlert("Alert! " + UnityEngine.Random.Range(0,10000).ToString());
			}
		}
	}

	public void SetMatchStatusText() {
		matchStatusText.text = string.Empty;
	}

	/// <summary>
	/// Spawns a damage-direction indicator at the anchor, parented with its world position kept and
	/// its scale reset to 1. SendMessage then calls Initialize with the package on whatever
	/// component of the prefab defines it.
	/// </summary>
	public void CreateDamageDirectionIndicator(PlayerManager.DamageIndicatorPackage indicatorData) {
		GameObject tempDirIndicatorGO = Instantiate(damageIndicatorPrefab, damageIndicatorAnchorT.position, Quaternion.identity) as GameObject;
		tempDirIndicatorGO.transform.SetParent(damageIndicatorAnchorT, true);
		tempDirIndicatorGO.transform.localScale = Vector3.one;
		tempDirIndicatorGO.SendMessage("Initialize", indicatorData);
	}

	/// - DAMAGE INDICATORS - ///
	public void DamageIndicatorAdjustment(int damage) {
		// Damage is read as a fraction of 100. For example, 25 damage adds 0.25 × 2 = 0.5.
		float incomingFactor = (float)damage / 100f;
		// The result is never below damageIndicatorMin. From 0, a 25-damage hit gives max(0.5,
		// 0.6) = 0.6, and a second hit gives 1.1. Color.Lerp clamps its factor, so values above 1
		// hold the overlay fully white longer before it fades.
		damageIndicatorLerper = Mathf.Max((incomingFactor * damageIndicatorFactor) + damageIndicatorLerper, damageIndicatorMin);
	}

	void UpdateDamageIndicator() {
		// Lowers the value by the frame's share of the fade. A value that drops below zero is
		// reset to 0 and the overlay cleared.
		damageIndicatorLerper -= Time.deltaTime / damageIndicatorFadeDuration;
		if (damageIndicatorLerper < 0f) {
			damageIndicator.color = PRIRITIX_Utilities.ClearWhite();
			damageIndicatorLerper = 0f;
		} else if (damageIndicatorLerper > 0f) {
			damageIndicator.color = Color.Lerp(PRIRITIX_Utilities.ClearWhite(), Color.white, damageIndicatorLerper);
		} else if (damageIndicatorLerper == 0f) {
			damageIndicator.color = PRIRITIX_Utilities.ClearWhite();
		}
	}

	public void HealIndicatorAdjustment(int healAmount) {
		// Same scheme as the damage indicator: heal amount / 100 × healIndicatorFactor is added,
		// with healIndicatorMin as the floor.
		float incomingFactor = (float)healAmount / 100f;
		healIndicatorLerper = Mathf.Max((incomingFactor * healIndicatorFactor) + healIndicatorLerper, healIndicatorMin);
	}

	void UpdateHealIndicator() {
		// Fades the heal overlay the same way as UpdateDamageIndicator, over
		// healIndicatorFadeDuration.
		healIndicatorLerper -= Time.deltaTime / healIndicatorFadeDuration;
		if (healIndicatorLerper < 0f) {
			healIndicator.color = PRIRITIX_Utilities.ClearWhite();
			healIndicatorLerper = 0f;
		} else if (healIndicatorLerper > 0f) {
			healIndicator.color = Color.Lerp(PRIRITIX_Utilities.ClearWhite(), Color.white, healIndicatorLerper);
		} else if (healIndicatorLerper == 0f) {
			healIndicator.color = PRIRITIX_Utilities.ClearWhite();
		}
	}

	/// <summary>
	/// Sets a side's bars for a stage instantly, with no animation. Bars ahead of the stage are
	/// reset to inactive size and full progress, and bars behind it are disabled. It then moves the
	/// current-bar reference and label, and refreshes the flag status text.
	/// </summary>
	public void SetTeamStage(bool friendly, CombatManager.TeamStage newStage) {
		if (friendly) {
			// Stage one re-enables all three bars, which lets a new round reset the display after
			// stage three.
			if (newStage == CombatManager.TeamStage.stage1) {
				friendlyStageProgressBar1.rectTransform.sizeDelta = new Vector2(stageOneBarWidth, activeHeight);
				friendlyStageProgressBar2.rectTransform.sizeDelta = new Vector2(inactiveWidth, inactiveHeight);
				friendlyStageProgressBar3.rectTransform.sizeDelta = new Vector2(inactiveWidth, inactiveHeight);
				friendlyStageProgressBar1.material.SetFloat("_Progress", 1f);
				friendlyStageProgressBar1.material.SetFloat("_SoftProgress", 0f);
				friendlyStageProgressBar2.material.SetFloat("_Progress", 1f);
				friendlyStageProgressBar2.material.SetFloat("_SoftProgress", 0f);
				friendlyStageProgressBar3.material.SetFloat("_Progress", 1f);
				friendlyStageProgressBar3.material.SetFloat("_SoftProgress", 0f);
				friendlyStageProgressBar1.enabled = true;
				friendlyStageProgressBar2.enabled = true;
				friendlyStageProgressBar3.enabled = true;
				currentFriendlyStageProgressBar = friendlyStageProgressBar1;
				friendlyStageProgressBarLabelText.text = stageOneTitle;
			} else if (newStage == CombatManager.TeamStage.stage2) {
				// Bar 1 keeps its last size but is disabled, so only bars 2 and 3 are visible.
				friendlyStageProgressBar2.rectTransform.sizeDelta = new Vector2(stageTwoBarWidth, activeHeight);
				friendlyStageProgressBar3.rectTransform.sizeDelta = new Vector2(inactiveWidth, inactiveHeight);
				friendlyStageProgressBar2.material.SetFloat("_Progress", 1f);
				friendlyStageProgressBar2.material.SetFloat("_SoftProgress", 0f);
				friendlyStageProgressBar3.material.SetFloat("_Progress", 1f);
				friendlyStageProgressBar3.material.SetFloat("_SoftProgress", 0f);
				friendlyStageProgressBar1.enabled = false;
				friendlyStageProgressBar2.enabled = true;
				friendlyStageProgressBar3.enabled = true;
				currentFriendlyStageProgressBar = friendlyStageProgressBar2;
				friendlyStageProgressBarLabelText.text = stageTwoTitle;
			} else if (newStage == CombatManager.TeamStage.stage3) {
				// Only bar 3 is resized and reset. Bars 1 and 2 are just disabled.
				friendlyStageProgressBar3.rectTransform.sizeDelta = new Vector2(stageThreeBarWidth, activeHeight);
				friendlyStageProgressBar3.material.SetFloat("_Progress", 1f);
				friendlyStageProgressBar3.material.SetFloat("_SoftProgress", 0f);
				friendlyStageProgressBar1.enabled = false;
				friendlyStageProgressBar2.enabled = false;
				friendlyStageProgressBar3.enabled = true;
				currentFriendlyStageProgressBar = friendlyStageProgressBar3;
				friendlyStageProgressBarLabelText.text = stageThreeTitle;
			}
		} else {
			if (newStage == CombatManager.TeamStage.stage1) {
				enemyStageProgressBar1.rectTransform.sizeDelta = new Vector2(stageOneBarWidth, activeHeight);
				enemyStageProgressBar2.rectTransform.sizeDelta = new Vector2(inactiveWidth, inactiveHeight);
				enemyStageProgressBar3.rectTransform.sizeDelta = new Vector2(inactiveWidth, inactiveHeight);
				enemyStageProgressBar1.material.SetFloat("_Progress", 1f);
				enemyStageProgressBar1.material.SetFloat("_SoftProgress", 0f);
				enemyStageProgressBar2.material.SetFloat("_Progress", 1f);
				enemyStageProgressBar2.material.SetFloat("_SoftProgress", 0f);
				enemyStageProgressBar3.material.SetFloat("_Progress", 1f);
				enemyStageProgressBar3.material.SetFloat("_SoftProgress", 0f);
				enemyStageProgressBar1.enabled = true;
				enemyStageProgressBar2.enabled = true;
				enemyStageProgressBar3.enabled = true;
				currentEnemyStageProgressBar = enemyStageProgressBar1;
				enemyStageProgressBarLabelText.text = stageOneTitle;
			} else if (newStage == CombatManager.TeamStage.stage2) {
				enemyStageProgressBar2.rectTransform.sizeDelta = new Vector2(stageTwoBarWidth, activeHeight);
				enemyStageProgressBar3.rectTransform.sizeDelta = new Vector2(inactiveWidth, inactiveHeight);
				enemyStageProgressBar2.material.SetFloat("_Progress", 1f);
				enemyStageProgressBar2.material.SetFloat("_SoftProgress", 0f);
				enemyStageProgressBar3.material.SetFloat("_Progress", 1f);
				enemyStageProgressBar3.material.SetFloat("_SoftProgress", 0f);
				enemyStageProgressBar1.enabled = false;
				enemyStageProgressBar2.enabled = true;
				enemyStageProgressBar3.enabled = true;
				currentEnemyStageProgressBar = enemyStageProgressBar2;
				enemyStageProgressBarLabelText.text = stageTwoTitle;
			} else if (newStage == CombatManager.TeamStage.stage3) {
				enemyStageProgressBar3.rectTransform.sizeDelta = new Vector2(stageThreeBarWidth, activeHeight);
				enemyStageProgressBar3.material.SetFloat("_Progress", 1f);
				enemyStageProgressBar3.material.SetFloat("_SoftProgress", 0f);
				enemyStageProgressBar1.enabled = false;
				enemyStageProgressBar2.enabled = false;
				enemyStageProgressBar3.enabled = true;
				currentEnemyStageProgressBar = enemyStageProgressBar3;
				enemyStageProgressBarLabelText.text = stageThreeTitle;
			}
		}

		// Refreshed after any stage change. It returns early on a server or in a challenge.
		UpdateFlagStatusText();
	}

	public void UpdateFlagStatusText() {
		// isServer is a nullable bool, and an unknown (null) value is treated as not a server.
		if (UDPManager.isServer ?? false) return;

		if (combatMgr.challengeMgr != null) return;

		// Maps combatMgr's per-team strings onto the friendly and enemy sides by local team. A
		// team other than 1 or 2 leaves the texts unchanged.
		if (PlayerManager.localPlayerTeam == 1) {
			friendlyStageProgressBarStatusText.text = combatMgr.currentFlagStatusTeam1;
			friendlyStageProgressBarStatusDetailText.text = combatMgr.currentFlagStatusDetailTeam1;
			enemyStageProgressBarStatusText.text = combatMgr.currentFlagStatusTeam2;
			enemyStageProgressBarStatusDetailText.text = combatMgr.currentFlagStatusDetailTeam2;
		} else if (PlayerManager.localPlayerTeam == 2) {
			friendlyStageProgressBarStatusText.text = combatMgr.currentFlagStatusTeam2;
			friendlyStageProgressBarStatusDetailText.text = combatMgr.currentFlagStatusDetailTeam2;
			enemyStageProgressBarStatusText.text = combatMgr.currentFlagStatusTeam1;
			enemyStageProgressBarStatusDetailText.text = combatMgr.currentFlagStatusDetailTeam1;
		}
	}
	
	/// <summary>
	/// Moves a side one stage forward with an animated grow. The current bar is hidden first. The
	/// next bar becomes current at once, while its size animates in AdvanceStageBarsRoutine.
	/// </summary>
	public void AdvanceStageBars(bool friendly) {
		if (friendly) {
			currentFriendlyStageProgressBar.enabled = false;
			Image newImage = null;

			float newWidth = 0;

			// From bar 3 neither branch matches, so newWidth stays 0 and only the error is logged.
			if (currentFriendlyStageProgressBar == friendlyStageProgressBar1) {
				newImage = friendlyStageProgressBar2;
				newWidth = stageTwoBarWidth;
				friendlyStageProgressBarLabelText.text = stageTwoTitle;
			} else if (currentFriendlyStageProgressBar == friendlyStageProgressBar2) {
				newImage = friendlyStageProgressBar3;
				newWidth = stageThreeBarWidth;
				friendlyStageProgressBarLabelText.text = stageThreeTitle;
			}

			if (newWidth > 0) {
				StartCoroutine(AdvanceStageBarsRoutine(newImage.rectTransform, newWidth));
				currentFriendlyStageProgressBar = newImage;
			} else {
				Debug.LogError("Tried to advance while at stage 3");
			}
		} else {
			currentEnemyStageProgressBar.enabled = false;
			Image newImage = null;

			float newWidth = 0;

			if (currentEnemyStageProgressBar == enemyStageProgressBar1) {
				newImage = enemyStageProgressBar2;
				newWidth = stageTwoBarWidth;
				enemyStageProgressBarLabelText.text = stageTwoTitle;
			} else if (currentEnemyStageProgressBar == enemyStageProgressBar2) {
				newImage = enemyStageProgressBar3;
				newWidth = stageThreeBarWidth;
				enemyStageProgressBarLabelText.text = stageThreeTitle;
			}

			if (newWidth > 0) {
				StartCoroutine(AdvanceStageBarsRoutine(newImage.rectTransform, newWidth));
				currentEnemyStageProgressBar = newImage;
			} else {
				Debug.LogError("Tried to advance while at stage 3");
			}
		}
	}

	IEnumerator AdvanceStageBarsRoutine(RectTransform rectToAnimate, float newWidth) {
		float startWidth = rectToAnimate.sizeDelta.x;
		// While this flag is set, UpdateStageProgressBars still updates the timer but skips
		// material writes.
		isAnimating = true;

		float lerper = 0;

		while (lerper < 1) {
			// Width moves from its current value to the stage width, and height from 16 to 12.
			// With the default 0.2 seconds at 60 frames per second, that takes about 12 frames.
			rectToAnimate.sizeDelta = new Vector2(Mathf.Lerp(startWidth, newWidth, lerper), Mathf.Lerp(inactiveHeight, activeHeight, lerper));
			lerper += Time.deltaTime / stageAnimationDuration;
			yield return null;
		}

		// Snaps to the exact final size, because the last frame's lerp may stop short of 1.
		rectToAnimate.sizeDelta = new Vector2(newWidth, activeHeight);
		isAnimating = false;
	}

	public void UpdateMatchTimer(string newTime) {
		// In a challenge the main timer label is used instead, so the match timer is left alone.
		if (combatMgr.challengeMgr != null) return;
		
		matchTimerText.text = newTime;
	}

	/// <summary>
	/// The x component of each Vector2 goes to _Progress and the y component to _SoftProgress on
	/// the side's current bar.
	/// </summary>
	public void UpdateStageProgressBars(string newTime, Vector2 newFriendlyProgress, Vector2 newEnemyProgress) {
		if (combatMgr.challengeMgr != null) return;
		
		matchTimerText.text = newTime;

		// The timer text has already been written. Only the bar writes are skipped while a stage
		// bar is growing.
		if (isAnimating) return;
		
		currentFriendlyStageProgressBar.material.SetFloat("_Progress", newFriendlyProgress.x);
		currentFriendlyStageProgressBar.material.SetFloat("_SoftProgress", newFriendlyProgress.y);
		currentEnemyStageProgressBar.material.SetFloat("_Progress", newEnemyProgress.x);
		currentEnemyStageProgressBar.material.SetFloat("_SoftProgress", newEnemyProgress.y);

		UpdateFlagStatusText();
	}

	public void UpdateStageProgressBars(string newTime, Vector2 newFriendlyProgress, Vector2 newEnemyProgress, bool friendlyIsDepositing, bool enemyIsDepositing) {
		if (combatMgr.challengeMgr != null) return;
		
		matchTimerText.text = newTime;

		if (isAnimating) return;
		
		currentFriendlyStageProgressBar.material.SetFloat("_Progress", newFriendlyProgress.x);
		currentFriendlyStageProgressBar.material.SetFloat("_SoftProgress", newFriendlyProgress.y);
		// The danger soft color is shown on a side while it is depositing. Otherwise the idle soft
		// color is restored every call.
		if (friendlyIsDepositing) {
			currentFriendlyStageProgressBar.material.SetColor("_SoftColor", dangerSoftColor);
		} else {
			currentFriendlyStageProgressBar.material.SetColor("_SoftColor", idleSoftColor);
		}

		currentEnemyStageProgressBar.material.SetFloat("_Progress", newEnemyProgress.x);
		currentEnemyStageProgressBar.material.SetFloat("_SoftProgress", newEnemyProgress.y);
		if (enemyIsDepositing) {
			currentEnemyStageProgressBar.material.SetColor("_SoftColor", dangerSoftColor);
		} else {
			currentEnemyStageProgressBar.material.SetColor("_SoftColor", idleSoftColor);
		}

		UpdateFlagStatusText();
	}

	public void UpdateIntermissionTime(string newTime) {
		matchStatusText.text = "Intermission: " + newTime;
	}


	// COMMUNICATION

	public IEnumerator CommunicationEntryRoutine(string eventString) {
		// Runs only when started with StartCoroutine. It adds the entry, dropping the oldest past
		// seven, refreshes the display and plays the sound. Fifteen seconds later it removes the
		// oldest entry, which may be a different one if entries were dropped meanwhile.
		if (activeCommunicationEntries == null) activeCommunicationEntries = new List<string>();

		activeCommunicationEntries.Add(eventString);
		if (activeCommunicationEntries.Count > communicationEntryLimit) {
			activeCommunicationEntries.RemoveAt(0);
		}

		UpdateCommunicationDisplay();

		GetComponent<AudioSource>().PlayOneShot(communicationNotification);

		yield return new WaitForSeconds(communicationEntryWaitTime);

		// Spaces timed deletions at least minimumCommunicationDeleteDelay apart. If two entries
		// reach 15 seconds together, the second waits until 3 seconds after the first is deleted.
		while (Time.time - lastCommunicationEventDeleteTime < minimumCommunicationDeleteDelay) {
			yield return null;
		}

		// The cap may already have emptied the list, so the removal is guarded.
		if (activeCommunicationEntries.Count > 0) {
			activeCommunicationEntries.RemoveAt(0);
		}

		lastCommunicationEventDeleteTime = Time.time;

		UpdateCommunicationDisplay();
	}

	public void OnHitConfirm() {
		GetComponent<AudioSource>().PlayOneShot(hitConfirmSfx);

		// Restarts the crosshair at fully opaque. UpdateHitConfirmCrosshair fades it from there.
		hitConfirmAlpha = 1f;
	}

	void UpdateHitConfirmCrosshair() {
		// Nothing is written once the alpha reaches 0, so the crosshair stays at the clear color
		// it was last given.
		if (hitConfirmAlpha > 0) {
			hitConfirmAlpha -= Time.deltaTime/hitConfirmFadeDuration;
			if (hitConfirmAlpha < 0) hitConfirmAlpha = 0f;
			hitConfirmCrosshair.color = Color.Lerp(PRIRITIX_Utilities.ClearWhite(), Color.white, hitConfirmAlpha);
		}
	}

	void UpdateCommunicationDisplay() {
		string finalOutput = string.Empty;

		for (int i = 0; i < activeCommunicationEntries.Count; i++) {
			if (i == 0) {
				finalOutput += activeCommunicationEntries[i];
			} else {
				finalOutput += "\n" + activeCommunicationEntries[i];
			}
		}

		communicationText.text = finalOutput;
		// Pulls the background's top edge down by the amount for the current entry count, so the
		// box shrinks as entries drop off.
		communicationBackgroundRT.offsetMax = new Vector2(0f, -communicationBackgroundHeight[activeCommunicationEntries.Count]);
	}

	// NOTIFICATIONS

	public IEnumerator EventNotificationRoutine(string eventString) {
		// Same pattern as CommunicationEntryRoutine with a limit of five and a 10-second life.
		// There is no sound and no spacing between deletions.
		if (activeNotifications == null) activeNotifications = new List<string>();

		activeNotifications.Add(eventString);
		if (activeNotifications.Count > notificationLimit) {
			activeNotifications.RemoveAt(0);
		}

		UpdateNotificationDisplay();

		yield return new WaitForSeconds(notificationWaitTime);

		// The cap may already have emptied the list, so the removal is guarded.
		if (activeNotifications.Count > 0) {
			activeNotifications.RemoveAt(0);
		}

		UpdateNotificationDisplay();
	}

	void UpdateNotificationDisplay() {
		string finalOutput = string.Empty;

		for (int i = 0; i < activeNotifications.Count; i++) {
			if (i == 0) {
				finalOutput += activeNotifications[i];
			} else {
				finalOutput += "\n" + activeNotifications[i];
			}
		}

		notificationText.text = finalOutput;
		// Raises the background's bottom edge by the amount for the current count. With five
		// entries the offset is 0.
		notificationBackgroundRT.offsetMin = new Vector2(0f, notificationBackgroundHeight[activeNotifications.Count]);
	}

	// MINIMAP 
	public void UpdateJumpChargeBar(float newCharge) {
		// A charge from 0 to 1 fills 0 to 0.3 of the image, so 0.5 gives 0.15. Mathf.Lerp clamps,
		// so charges above 1 stay at 0.3.
		jumpChargeBar.fillAmount = Mathf.Lerp(0f, 0.3f, newCharge);
	}
	
	// SCENE MANAGEMENT

	void Start() {
		// Published first, so anything reading the static scaler after Start sees this instance's
		// scaler.
		_canvasScaler = canvasScaler;

		// Passing false hides the flag loadout slot and skips the pickup sound.
		SetFlagHUD(false);
		// Must run before any stage-progress call, since those write to the current bar's
		// material.
		InitializeHUD();

		gravityRing.enabled = false;
        gravityPointer.color = Color.clear;
        gravitySpiderPointer.color = Color.clear;

		// Loads the BuildDate text asset from Resources. When it is missing, a fixed message is
		// shown in its place, and the build banner is still assembled.
		TextAsset buildTextAsset = (TextAsset)Resources.Load("BuildDate", typeof(TextAsset));
		string buildTextToSet = string.Empty;
		if (buildTextAsset != null) buildTextToSet += buildTextAsset.text;
		else buildTextToSet += "BuildDate.txt is null!";
		buildTextToSet += " Pre-Alpha";
		buildTextToSet += "\nNot representative of final game\nFeatures and art are incomplete";
		buildText.text = buildTextToSet;

		genericNameTags = new List<UINameTag>();
	}

	public void ToggleDefaultCrosshair(bool shouldEnable) {
		if (defaultCrosshair != null) defaultCrosshair.enabled = shouldEnable;
	}

	/// <summary>
	/// Each toggle row lights as many toggles as its count, from the left. With atk = 2 and four
	/// toggles the row reads on, on, off, off, and counts above the toggle count light all of them.
	/// </summary>
	public void UpdateBurstHUD(int atk, int def, int spd, int currentExp, BurstManager.BurstStatus status) {
		
		burstExpText.text = "Exp:\n" + currentExp;

		for (int i = 0; i < atkToggles.Length; i++) {
			if (i < atk) {
				atkToggles[i].isOn = true;
			} else {
				atkToggles[i].isOn = false;
			}
		}

		for (int i = 0; i < spdToggles.Length; i++) {
			if (i < spd) {
				spdToggles[i].isOn = true;
			} else {
				spdToggles[i].isOn = false;
			}
		}

		for (int i = 0; i < defToggles.Length; i++) {
			if (i < def) {
				defToggles[i].isOn = true;
			} else {
				defToggles[i].isOn = false;
			}
		}

		// Each burst status sets the label text and a fixed bar progress. UpdateBurstProgress can
		// then move the bar. The inactive status also hides the bar.
		if (status == BurstManager.BurstStatus.inactive) {
			burstStatusText.text = string.Empty;
			burstStatusBar.material.SetFloat("_Progress", 0);
			burstStatusBar.enabled = false;
		} else if (status == BurstManager.BurstStatus.halting) {
			burstStatusText.text = "DISABLING BURST";
			burstStatusBar.material.SetFloat("_Progress", 1f);
			burstStatusBar.enabled = true;
		} else if (status == BurstManager.BurstStatus.active) {
			burstStatusText.text = "BURST ENABLED";
			burstStatusBar.material.SetFloat("_Progress", 0f);
			burstStatusBar.enabled = true;
		}
	}

	public void SetFlagHUD(bool hasFlag) {
		// Both the block and its parent are toggled, so the whole slot's container appears and
		// disappears with the flag.
		loadoutBlocks[4].transform.parent.gameObject.SetActive(hasFlag);
		loadoutBlocks[4].gameObject.SetActive(hasFlag);
		if (hasFlag) {
			GetComponent<AudioSource>().PlayOneShot(flagTakeSfx);
		}
	}

	/// <summary>
	/// selection indexes loadoutBlocks directly, so it must lie within the array.
	/// </summary>
	public void SetEquippableVisuals(int selection, string newTitle, Sprite newThumbnail, bool isWeapon) {
		loadoutBlocks[selection].SetVisuals(newTitle, newThumbnail, isWeapon);
	}

	/// <summary>
	/// Activates the matching block and deactivates every other one. An index outside the array
	/// leaves all blocks inactive.
	/// </summary>
	public void SelectEquippable(int newActive) {
		for (int i = 0; i < loadoutBlocks.Length; i++) {
			if (i == newActive) {
				loadoutBlocks[i].SetActive(true);
			} else {
				loadoutBlocks[i].SetActive(false);
			}
		}
	}

	public void UpdateBurstProgress(float newProgress) {
		burstStatusBar.material.SetFloat("_Progress", newProgress);
	}

	public void UpdateSpeedometer(float newSpeed) {

		// The shown value is twice the input.
		newSpeed *= 2;

		// Positive speeds that would truncate to 0 are raised to 1, so any movement reads at least
		// 1. An input of 0.2 doubles to 0.4 and is shown as 1.
		if (newSpeed < 1 && newSpeed > 0) {
			newSpeed = 1;
		}

		// The int cast truncates, so an input of 3.4 doubles to 6.8 and is shown as 6.
		speedometer.text = "Speed: " + (int)newSpeed;
	}

	/// <summary>
	/// Meant to be called every frame. Each call lowers the alpha by the frame's share of
	/// fadeDuration until it reaches 0, and resets the RGB to white.
	/// </summary>
	public void HideSpiderPointer() {
        float currentAlpha = gravitySpiderPointer.color.a;
        if (currentAlpha > 0) {
            float targetAlpha = currentAlpha - Time.deltaTime/fadeDuration;
            targetAlpha = Mathf.Clamp01(targetAlpha);
            gravitySpiderPointer.color = new Color(1f, 1f, 1f, targetAlpha);
        }
	}

    /// <summary>
    /// Each call fades the pointer toward previewAlpha by the frame's share of fadeDuration, then
    /// rotates it to the player's roll.
    /// </summary>
    public void SetSpiderPointer(Vector3 upVector) {
        float currentAlpha = gravitySpiderPointer.color.a;
        if (currentAlpha < previewAlpha) {
            float targetAlpha = currentAlpha + Time.deltaTime/fadeDuration;
            gravitySpiderPointer.color = new Color(1f, 1f, 1f, targetAlpha);
        }

        // The up vector is expressed in the aim pivot's local space, so the check below asks
        // whether it points above or below the view's own up.
        Vector3 playerUpVector = playerMgr.aimPivot.transform.InverseTransformDirection(upVector);
        float playerRoll = playerMgr.GetTotalRotation().x;

		// When that up points below, the roll is mirrored: a roll of 30 becomes 150.
		if (Vector3.Dot(playerUpVector, Vector3.up) < 0) {
			playerRoll = 180 - playerRoll;
		}

		// The roll is applied around the screen's z axis.
		gravitySpiderPointer.rectTransform.localEulerAngles = Vector3.forward * playerRoll;
    }

    /// <summary>
    /// Same per-frame fade-out as HideSpiderPointer, applied to the main gravity pointer.
    /// </summary>
    public void HidePointer() {
        float currentAlpha = gravityPointer.color.a;
        if (currentAlpha > 0) {
            float targetAlpha = currentAlpha - Time.deltaTime/fadeDuration;
            targetAlpha = Mathf.Clamp01(targetAlpha);
            gravityPointer.color = new Color(1f, 1f, 1f, targetAlpha);
        }
    }

	public void SetCenterNofication(string newText, float duration) {
		centerNotification.text = newText;

		// A duration of 0 leaves the text until something replaces it.
		if (duration != 0) {
			StartCoroutine(ExpireNotification(newText, duration));
		}
	}

	IEnumerator ExpireNotification(string text, float duration) {
		yield return new WaitForSeconds(duration);

		// Clears the text only if it is still the text this timer was started for, so a newer
		// notification is not wiped by an older timer. If the same text is set twice, the earlier
		// timer clears it.
		if (text == centerNotification.text) {
			centerNotification.text = string.Empty;
		}
	}

    /// <summary>
    /// Same fade-in and roll logic as SetSpiderPointer, applied to the main gravity pointer.
    /// </summary>
    public void SetPointer(Vector3 upVector) {
        float currentAlpha = gravityPointer.color.a;
        if (currentAlpha < previewAlpha) {
            float targetAlpha = currentAlpha + Time.deltaTime/fadeDuration;
            gravityPointer.color = new Color(1f, 1f, 1f, targetAlpha);
        }

        Vector3 playerUpVector = playerMgr.aimPivot.transform.InverseTransformDirection(upVector);
        float playerRoll = playerMgr.GetTotalRotation().x;

		if (Vector3.Dot(playerUpVector, Vector3.up) < 0) {
			playerRoll = 180 - playerRoll;
		}

		gravityPointer.rectTransform.localEulerAngles = Vector3.forward * playerRoll;
    }

	// ------ NAME TAGS ------ //

	void LateUpdate() {
		// A lifted comparison: a null isServer compares unequal to false, so icons update only
		// when this instance is known not to be the server. Running in LateUpdate uses positions
		// after other scripts' Update.
		if (UDPManager.isServer == false) UpdateFieldIcons();
	}

	/// <summary>
	/// Converts a world position to canvas units. It projects through normCam, scales x and y by
	/// reference resolution / screen size, and scales x further by the screen's aspect over 16:9. z
	/// is kept, so a negative z marks a point behind the camera.
	/// </summary>
	Vector3 GetFieldIconPosition(Vector3 worldPosition) {
		Vector3 screenPos = playerMgr.normCam.WorldToScreenPoint(worldPosition);

		float targetResolutionX = Screen.width;
		float targetResolutionY = Screen.height;
		float x, y;
		// With a 1920×1080 reference on a 1280×720 screen, both factors are 1.5, so screen point
		// (640, 360) maps to (960, 540).
		x = canvasScaler.referenceResolution.x / targetResolutionX;
		y = canvasScaler.referenceResolution.y / targetResolutionY;
		
		float devicRatio = 16f / 9f;
		float currentRatio = (float)Screen.width/(float)Screen.height;
		// On a 2560×1080 screen, x starts at 0.75 and is multiplied by 2.37 / 1.78 ≈ 1.33, giving
		// about 1.0.
		x *= (currentRatio / devicRatio);
		
		Vector3 viewportPos = GetComponent<Camera>().ScreenToViewportPoint(screenPos);
		Vector3 newPos = new Vector3(screenPos.x * x, screenPos.y * y, screenPos.z);

		return newPos;
	}

	/// <summary>
	/// Each damage event gets its own coroutine, so several numbers can float at once.
	/// </summary>
	public void OnDamageText(DamageTextInfo newDamageTextInfo) {

		StartCoroutine(DamageTextRoutine(newDamageTextInfo));
	}

	IEnumerator DamageTextRoutine(DamageTextInfo newDamageTextInfo) {
		// Far outside the canvas. Used to hide the text on frames when its world point is behind
		// the camera.
		Vector2 hiddenPosition = Vector2.one * 10000;
		// The offset is picked once per number, so it keeps its sideways jitter for its whole
		// rise.
		Vector3 randomOffset = new Vector3(UnityEngine.Random.Range(-randomOffsetX,randomOffsetX),UnityEngine.Random.Range(-randomOffsetY,randomOffsetY),0);
		Color textColor = damageTextColorPlayer;
		Color clearColor = PRIRITIX_Utilities.ColorWithAlpha(textColor, 0f);

		if (newDamageTextInfo.damageType == DamageTextInfo.DamageTypes.heal) {
			textColor = damageTextColorHeal;
			clearColor = PRIRITIX_Utilities.ColorWithAlpha(textColor, 0f);
		} else if (newDamageTextInfo.damageType == DamageTextInfo.DamageTypes.equipment) {
			textColor = damageTextColorEquipment;
			clearColor = PRIRITIX_Utilities.ColorWithAlpha(textColor, 0f);
		} else if (newDamageTextInfo.damageType == DamageTextInfo.DamageTypes.healEquipment) {
			textColor = damageTextColorEquipmentHeal;
			clearColor = PRIRITIX_Utilities.ColorWithAlpha(textColor, 0f);
		} else if (newDamageTextInfo.damageType == DamageTextInfo.DamageTypes.playerCrit) {
			textColor = damageTextColorCrit;
			clearColor = PRIRITIX_Utilities.ColorWithAlpha(textColor, 0f);
		}

		GameObject newDamageTextGO = Instantiate(damageTextPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		// The panel is looked up by name on every call, and the text is parented without keeping
		// world position.
		newDamageTextGO.transform.SetParent(GameObject.Find("HeadsUpDisplayPanel").transform, false);
		RectTransform newDamageTextRT = newDamageTextGO.GetComponent<RectTransform>();
		Text newDamageText = newDamageTextGO.GetComponent<Text>();
		// Shows the magnitude, and at least 1. A stored amount of 0 (from damage under 0.1) still
		// shows 1.
		newDamageText.text = Mathf.Max(1, Mathf.Abs(newDamageTextInfo.damageAmount)).ToString();
		float lerper = 0;

		// Reprojects every frame so the number follows its world point as the camera moves. It
		// rises by riseHeight and fades to a transparent version of its color over
		// damageTextAnimationDuration, then is destroyed.
		while (lerper < 1) {
			float currentRiseHeight = Mathf.Lerp(0, riseHeight, lerper);
			Vector3 newPos = GetFieldIconPosition(newDamageTextInfo.worldPos);
			if (newPos.z < 0) {
				newDamageTextRT.anchoredPosition = hiddenPosition;
			} else {
				newDamageTextRT.anchoredPosition = new Vector2(newPos.x + randomOffset.x, newPos.y + currentRiseHeight + randomOffset.y);
			}
			newDamageText.color = Color.Lerp(textColor, clearColor,lerper);
			lerper += Time.deltaTime/damageTextAnimationDuration;
			yield return null;
		}

		Destroy(newDamageTextGO);
	}

	/// <summary>
	/// Scores how closely the local player aims at a target, from 0 to 1. A point is placed along
	/// the aim direction at the target's distance, and the factor is (distance - gap to target) /
	/// distance. A target dead ahead scores 1.
	/// </summary>
	float GetAimFactorWithDistance(GameObject target, float range) {
        float distance = Vector3.Distance(target.transform.position, CombatManager._localPlayerMgr.transform.position);

        float linearFactor = 1 - (distance/range);

        linearFactor = 0;

        Vector3 forwardMaxDistance = CombatManager._localPlayerMgr.transform.position + CombatManager._localPlayerMgr.aimPivot.forward * distance;

        // At distance 100, a target 30° off aim is about 51.8 away from that point, scoring about
        // 0.48. At 60° the gap equals 100 and the score is 0.
        float forwardDistance = Vector3.Distance(forwardMaxDistance, target.transform.position);
        
        float realFactor = Mathf.Clamp01((distance - forwardDistance)/(distance));
        
        if (realFactor > 0) {
            realFactor = Mathf.Max(linearFactor, realFactor);
        }

        return realFactor;
	}

	/// <summary>
	/// Returns the existing tag when the Damageable is already registered, refreshing its name, so
	/// repeated calls never duplicate a tag.
	/// </summary>
	public UINameTag RegisterNametag(Damageable newTargetDamageable, UINameTag.HealthBarType barType = UINameTag.HealthBarType.player) {

		for (int i = 0; i < genericNameTags.Count; i++) {
			/* NAME TAG ALREADY EXISTS */
			if (genericNameTags[i].targetDamageable == newTargetDamageable) {
				genericNameTags[i].UpdateNametag(newTargetDamageable.displayName);
				return genericNameTags[i];
			}
		}

		GameObject newNameTagGO = Instantiate(genericNameTagPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		newNameTagGO.transform.SetParent(nameTagParent, false);
		// A new tag is parked high on the canvas until the next LateUpdate positions it.
		newNameTagGO.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,1000);

		UINameTag newUINameTag = newNameTagGO.GetComponent<UINameTag>();
		newUINameTag.targetDamageable = newTargetDamageable;
		newUINameTag.UpdateNametag(newTargetDamageable.displayName);
		newUINameTag.healthBarType = barType;
		genericNameTags.Add(newUINameTag);
		return newUINameTag;
	}

	/// <summary>
	/// Destroys the tag's GameObject and drops it from the list for every entry whose target
	/// matches.
	/// </summary>
	public void RemoveNameTag(Damageable leavingDamageable) {
		for (int i = 0; i < genericNameTags.Count; i++) {
			if (genericNameTags[i].targetDamageable == leavingDamageable) {
				Destroy(genericNameTags[i].gameObject);
				genericNameTags.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Places every tag and flag icon for the current frame. It runs each LateUpdate on clients and
	/// calls GetFieldIconPosition for each visible item.
	/// </summary>
	public void UpdateFieldIcons() {
		 for (int i = 0; i < nameTags.Length; i++) {
		 	if (nameTags[i].playerMgr != null) {
		 		if (i == 0) { // first one is reserved for the friendly flag carrier
		 			nameTags[i].HideVisuals();
		 		} else {
			 		// Forced true here, so any player on the local team always takes the
			 		// full-display branch below.
			 		canSeeTeammates = true;
			 		if (nameTags[i].playerMgr.playerTeam == PlayerManager.localPlayerTeam && canSeeTeammates) {
						Vector3 newPos = GetFieldIconPosition(nameTags[i].playerMgr.nameTagAnchor.position);
						nameTags[i].UpdateScreenPosition(newPos);
						nameTags[i].ToggleHealthBar(true);
						nameTags[i].SetScale(Vector3.Distance(CombatManager._localPlayerMgr.transform.position, nameTags[i].playerMgr.transform.position));
						if (nameTags[i].occlude) {
							// Teammate tags are never tested for line of sight. Only the y
							// position above 900 sets occlusion.
							if (nameTags[i].playerMgr.transform.position.y > 900f) {
								nameTags[i].SetOcclusion(true);
							} else {
								nameTags[i].SetOcclusion(false);
							}
						}
					} else if (nameTags[i].playerMgr.playerTeam != PlayerManager.localPlayerTeam && canSeeEnemies) {
						Vector3 newPos = GetFieldIconPosition(nameTags[i].playerMgr.nameTagAnchor.position);
						nameTags[i].UpdateScreenPosition(newPos);
						nameTags[i].ToggleHealthBar(true);
						nameTags[i].SetScale(Vector3.Distance(CombatManager._localPlayerMgr.transform.position, nameTags[i].playerMgr.transform.position));
						if (nameTags[i].occlude) {
							// Enemy tags are occluded when the line-of-sight check from the view
							// camera to the enemy's hitbox root fails.
							nameTags[i].SetOcclusion(!TelosUtilities.CheckLineOfSight(playerMgr.normCam.transform.position, nameTags[i].playerMgr.hitbox.transform.root));
						}
					} else if (nameTags[i].playerMgr.playerTeam != PlayerManager.localPlayerTeam) {
						// Enemies not revealed by canSeeEnemies are shown only while the aim score
						// exceeds nameTagConeTolerance, and without a health bar.
						float nameTagConeDistance = 3000f;
						float nameTagConeFactor = GetAimFactorWithDistance(nameTags[i].playerMgr.hitbox.gameObject, nameTagConeDistance);
						if (nameTagConeFactor > nameTagConeTolerance) {
							Vector3 newPos = GetFieldIconPosition(nameTags[i].playerMgr.nameTagAnchor.position);
							nameTags[i].UpdateScreenPosition(newPos);
							nameTags[i].ToggleHealthBar(false);
							nameTags[i].SetScale(Vector3.Distance(CombatManager._localPlayerMgr.transform.position, nameTags[i].playerMgr.hitbox.transform.position));
							if (nameTags[i].occlude) {
								nameTags[i].SetOcclusion(!TelosUtilities.CheckLineOfSight(playerMgr.normCam.transform.position, nameTags[i].playerMgr.hitbox.transform.root));
							}
						} else {
							nameTags[i].HideVisuals();
						}
					} else {
						nameTags[i].HideVisuals();
					}
		 		} // if (i == 0)
		 	} // nametag not null
		 }


		// Generic tags follow a different order of checks: missing target, hidden flag, local
		// team, team 0, painted, then the aim cone.
		for (int i = 0; i < genericNameTags.Count; i++) {
			// A tag whose Damageable is gone is logged and left as it is. It is not destroyed
			// here.
			if (genericNameTags[i].targetDamageable == null) {
				Dbug.LogError("Didn't dispose of nametag properly: " + genericNameTags[i].nameText.text);
				continue;
			}
		
			if (genericNameTags[i].hidden) {
				genericNameTags[i].HideVisuals();
				continue;
			}

			// Same-team targets get the full display with a health bar and the same height-based
			// occlusion as teammates.
			if (genericNameTags[i].targetDamageable.team == PlayerManager.localPlayerTeam) {
				Vector3 newPos = GetFieldIconPosition(genericNameTags[i].targetDamageable.nameTagAnchor.position);
				genericNameTags[i].UpdateScreenPosition(newPos);
				genericNameTags[i].ToggleHealthBar(true);
				genericNameTags[i].SetScale(Vector3.Distance(CombatManager._localPlayerMgr.transform.position, genericNameTags[i].targetDamageable.transform.position));
				if (genericNameTags[i].occlude) {
					if (genericNameTags[i].targetDamageable.transform.position.y > 900f) {
						genericNameTags[i].SetOcclusion(true);
					} else {
						genericNameTags[i].SetOcclusion(false);
					}
				}
			} else if (genericNameTags[i].targetDamageable.team == 0) {
				// Team 0 targets are always hidden.
				genericNameTags[i].HideVisuals();
			} else if (genericNameTags[i].targetDamageable.isPainted) {
				genericNameTags[i].UpdateScreenPosition(GetFieldIconPosition(genericNameTags[i].targetDamageable.nameTagAnchor.position));
				genericNameTags[i].ToggleHealthBar(true);
				genericNameTags[i].SetScale(Vector3.Distance(CombatManager._localPlayerMgr.transform.position, genericNameTags[i].targetDamageable.transform.position));
				if (genericNameTags[i].occlude) {
					if (genericNameTags[i].targetDamageable.transform.position.y > 900f) {
						genericNameTags[i].SetOcclusion(true);
					} else {
						genericNameTags[i].SetOcclusion(false);
					}
				}
			} else {
				// Any other enemy target appears only inside the aim cone, without a health bar,
				// and is occluded by a line-of-sight check to its own transform.
				float nameTagConeDistance = 3000f;
				float nameTagConeFactor = GetAimFactorWithDistance(genericNameTags[i].targetDamageable.gameObject, nameTagConeDistance);
				if (nameTagConeFactor > nameTagConeTolerance) {
					genericNameTags[i].UpdateScreenPosition(GetFieldIconPosition(genericNameTags[i].targetDamageable.nameTagAnchor.position));
					genericNameTags[i].ToggleHealthBar(false);
					genericNameTags[i].SetScale(Vector3.Distance(CombatManager._localPlayerMgr.transform.position, genericNameTags[i].targetDamageable.transform.position));
					if (genericNameTags[i].occlude) {
						genericNameTags[i].SetOcclusion(!TelosUtilities.CheckLineOfSight(playerMgr.normCam.transform.position, genericNameTags[i].targetDamageable.transform));
					}
				} else {
					genericNameTags[i].HideVisuals();
				}
			}
		}
		
		Flag teamOneFlag = null;
		Flag teamTwoFlag = null;

		teamOneFlag = combatMgr.activeTeamOneFlag;
		teamTwoFlag = combatMgr.activeTeamTwoFlag;

		Vector3 offscreenPos = new Vector3(300,300,0);

		// All flag icons and texts are hidden unless both flags exist and the game state is game.
		if (teamOneFlag == null || teamTwoFlag == null || combatMgr.currentGameState != CombatManager.GameState.game) {
			teamOneFlagFieldIcon.HideVisuals();
			teamOneFlagMarkIcon.HideVisuals();
			teamOneFlagStandFieldIcon.HideVisuals();
			teamTwoFlagFieldIcon.HideVisuals();
			teamTwoFlagMarkIcon.HideVisuals();
			teamTwoFlagStandFieldIcon.HideVisuals();
	        teamOneFlagText.enabled = false;
	        teamTwoFlagText.enabled = false;
	        teamOneHeldFlagText.enabled = false;
	        teamTwoHeldFlagText.enabled = false;
	    } else {
			teamOneFlagStandFieldIcon.ShowVisuals();
			teamTwoFlagStandFieldIcon.ShowVisuals();
	        teamOneFlagText.enabled = true;
	        teamTwoFlagText.enabled = true;
	        teamOneHeldFlagText.enabled = true;
	        teamTwoHeldFlagText.enabled = true;

			// Note the cross-naming: teamTwoFlagMarkIcon and teamTwoHeldFlagText follow team one's
			// flag while it is held. teamOneFlagMarkIcon and teamOneHeldFlagText do the same for
			// team two's flag below.
			if (combatMgr.activeTeamOneFlag.currentStatus == Flag.status.held) {
				if (!teamTwoFlagMarkIcon.IsVisible()) {
					// The flag's root transform equals the local player's when the flag sits under
					// the local player's hierarchy. The mark icon is then not shown, but the field
					// icon is still hidden.
					if (combatMgr.activeTeamOneFlag.transform.root != CombatManager._localPlayerMgr.transform) {
						teamTwoFlagMarkIcon.ShowVisuals();
					}
					teamOneFlagFieldIcon.HideVisuals();
				}
				// The held-flag word is chosen by whether the local player is on team one.
				if (CombatManager._localPlayerMgr.team == 1) {
					teamTwoHeldFlagText.text = flagTextStatus_friendlyHeld;
				} else {
					teamTwoHeldFlagText.text = flagTextStatus_enemyHeld;
				}
				if (CombatManager._localPlayerMgr.team == 1) {
					teamOneFlagText.text = string.Empty;
				} else {
					teamOneFlagText.text = string.Empty;
				}
				// The mark icon follows the flag's position published by CombatManager.
				teamTwoFlagMarkIcon.UpdateScreenPosition(GetFieldIconPosition(CombatManager.currentFlagPosition_team1));
			} else {
				teamTwoHeldFlagText.text = string.Empty;
				if (combatMgr.activeTeamOneFlag.currentStatus == Flag.status.home) {
					if (CombatManager._localPlayerMgr.team == 1) {
						// A child named "Flag" under the local player's renderer transform
						// switches the home-flag word from flagTextStatus_friendlyHome to
						// flagTextStatus_hasFlag.
						Transform heldMarker = CombatManager._localPlayerMgr.smoother.rendererT.FindChild("Flag");
						if (heldMarker != null)  {
							teamOneFlagText.text = flagTextStatus_hasFlag;
						} else {
							teamOneFlagText.text = flagTextStatus_friendlyHome;
						}
					} else {
						teamOneFlagText.text = flagTextStatus_enemyHomeAway;
					}
				} else if (combatMgr.activeTeamOneFlag.currentStatus == Flag.status.away) {
					if (CombatManager._localPlayerMgr.team == 1) {
						teamOneFlagText.text = flagTextStatus_friendlyAway;
					} else {
						teamOneFlagText.text = flagTextStatus_enemyHomeAway;
					}
				}
				// Whenever the flag is not held, the mark icon is turned off and the field icon
				// back on, if either is in the wrong state.
				if (teamTwoFlagMarkIcon.IsVisible() || !teamOneFlagFieldIcon.IsVisible()) {
					teamTwoFlagMarkIcon.HideVisuals();
					teamOneFlagFieldIcon.ShowVisuals();
				}
				teamOneFlagFieldIcon.UpdateScreenPosition(GetFieldIconPosition(CombatManager.currentFlagPosition_team1));
			}
			// The stand icon tracks the stand position whatever the flag's status.
			teamOneFlagStandFieldIcon.UpdateScreenPosition(GetFieldIconPosition(CombatManager.currentFlagStandPosition_team1));
			

			// Mirrors the team one block for team two's flag, with team 2 as the friendly test.
			if (combatMgr.activeTeamTwoFlag.currentStatus == Flag.status.held) {
				if (!teamOneFlagMarkIcon.IsVisible()) {
					if (combatMgr.activeTeamTwoFlag.transform.root != CombatManager._localPlayerMgr.transform) {
						teamOneFlagMarkIcon.ShowVisuals();
					}
					teamTwoFlagFieldIcon.HideVisuals();
				}
				if (CombatManager._localPlayerMgr.team == 2) {
					teamOneHeldFlagText.text = flagTextStatus_friendlyHeld;
				} else {
					teamOneHeldFlagText.text = flagTextStatus_enemyHeld;
				}
				if (CombatManager._localPlayerMgr.team == 2) {
					teamTwoFlagText.text = string.Empty;
				} else {
					teamTwoFlagText.text = string.Empty;
				}
				teamOneFlagMarkIcon.UpdateScreenPosition(GetFieldIconPosition(CombatManager.currentFlagPosition_team2));	
			} else {
				teamOneHeldFlagText.text = string.Empty;
				if (teamOneFlagMarkIcon.IsVisible() || !teamTwoFlagFieldIcon.IsVisible()) {
					teamOneFlagMarkIcon.HideVisuals();
					teamTwoFlagFieldIcon.ShowVisuals();
				}
				if (combatMgr.activeTeamTwoFlag.currentStatus == Flag.status.home) {
					if (CombatManager._localPlayerMgr.team == 2) {
						Transform heldMarker = CombatManager._localPlayerMgr.smoother.rendererT.FindChild("Flag");
						if (heldMarker != null)  {
							teamTwoFlagText.text = flagTextStatus_hasFlag;
						} else {
							teamTwoFlagText.text = flagTextStatus_friendlyHome;
						}
					} else {
						teamTwoFlagText.text = flagTextStatus_enemyHomeAway;
					}
				} else if (combatMgr.activeTeamTwoFlag.currentStatus == Flag.status.away) {
					if (CombatManager._localPlayerMgr.team == 2) {
						teamTwoFlagText.text = flagTextStatus_friendlyAway;
					} else {
						teamTwoFlagText.text = flagTextStatus_enemyHomeAway;
					}
				}
				teamTwoFlagFieldIcon.UpdateScreenPosition(GetFieldIconPosition(CombatManager.currentFlagPosition_team2));
			}
			teamTwoFlagStandFieldIcon.UpdateScreenPosition(GetFieldIconPosition(CombatManager.currentFlagStandPosition_team2));
		}

	}

	/// <summary>
	/// The full color is used only at exactly 100 health with no soft damage. Otherwise both values
	/// are read as fractions of 100, so 75 health with 10 soft damage sets 0.75 and 0.1.
	/// </summary>
	public void UpdateHealthDisplay(int currentHealth, float currentSoftDamage) {
		if (currentHealth == 100 && currentSoftDamage == 0) {
			healthBarImage.material.color = healthBarFullColor;
			healthBarImage.material.SetFloat("_Progress", 1f);
			healthBarImage.material.SetFloat("_SoftProgress", 0f);
		} else {
			healthBarImage.material.color = healthBarPartialColor;
			healthBarImage.material.SetFloat("_Progress", currentHealth/100f);
			healthBarImage.material.SetFloat("_SoftProgress", currentSoftDamage/100f);
		}
	}
	
	void SetIconPosition(Transform iconT, Vector3 worldPosition) {
		Vector3 uiPos = playerMgr.normCam.WorldToScreenPoint(worldPosition); 
		
		// The screen point is clamped to the screen before conversion, so off-screen targets are
		// pinned to an edge.
		uiPos = new Vector3(Mathf.Clamp(uiPos.x, 0, Screen.width), Mathf.Clamp(uiPos.y, 0, Screen.height), uiPos.z);
		
		Vector3 viewPos = GetComponent<Camera>().ScreenToViewportPoint(uiPos);
		
		// Within 1 unit of the player the icon is hidden, whatever the projection gives.
		if (Vector3.Distance(worldPosition, playerMgr.transform.position) < 1f) {
			iconT.GetComponent<Renderer>().enabled = false;
		} else {
			// Only points in front of the camera are shown. The viewport coordinates pass through
			// ShiftRange with 0..1 and -1..1 bounds and are scaled by fieldIconMaxX and
			// fieldIconMaxY.
			if (uiPos.z > 0) {
				iconT.localPosition = new Vector3(PRIRITIX_Utilities.ShiftRange(0, 1, viewPos.x, -1, 1) * fieldIconMaxX, PRIRITIX_Utilities.ShiftRange(0, 1, viewPos.y, -1, 1) * fieldIconMaxY, 0f);
				iconT.GetComponent<Renderer>().enabled = true;
			} else {
				iconT.GetComponent<Renderer>().enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Keeps the team color's RGB and replaces its alpha with fieldIconAlpha.
	/// </summary>
	Color GetFieldIconColor(Color inputColor) {
		return new Color(inputColor.r, inputColor.g, inputColor.b, fieldIconAlpha);
	}

	/// <summary>
	/// Local team 1 gets friendly colors on the team one icons. Any other team value gives team two
	/// the friendly colors.
	/// </summary>
	public void SetFieldIconColors() {
		if (PlayerManager.localPlayerTeam == 1) {
			teamOneFlagFieldIcon.image.color = GetFieldIconColor(CombatManager._friendlyColor);
			teamOneFlagStandFieldIcon.image.color = GetFieldIconColor(CombatManager._friendlyColor);
			teamOneFlagMarkIcon.image.color = GetFieldIconColor(CombatManager._friendlyColor);
			teamTwoFlagFieldIcon.image.color = GetFieldIconColor(CombatManager._enemyColor);
			teamTwoFlagStandFieldIcon.image.color = GetFieldIconColor(CombatManager._enemyColor);
			teamTwoFlagMarkIcon.image.color = GetFieldIconColor(CombatManager._enemyColor);
		} else {
			teamOneFlagFieldIcon.image.color = GetFieldIconColor(CombatManager._enemyColor);
			teamOneFlagStandFieldIcon.image.color = GetFieldIconColor(CombatManager._enemyColor);
			teamOneFlagMarkIcon.image.color = GetFieldIconColor(CombatManager._enemyColor);
			teamTwoFlagFieldIcon.image.color = GetFieldIconColor(CombatManager._friendlyColor);
			teamTwoFlagStandFieldIcon.image.color = GetFieldIconColor(CombatManager._friendlyColor);
			teamTwoFlagMarkIcon.image.color = GetFieldIconColor(CombatManager._friendlyColor);
		}
	}

    public void OnZeroGrav() {

        StartCoroutine(ZeroGravNotification());
    }

    /// <summary>
    /// Resets the ring to its start scale and opaque white, then blinks it twice for
    /// blinkShowDuration and blinkHideDuration.
    /// </summary>
    IEnumerator ZeroGravNotification() {
        gravityRing.rectTransform.localScale = Vector3.one * gravityRingScaleRange.x;
        gravityRing.color = Color.white;
        gravityRing.enabled = true;
        yield return new WaitForSeconds(blinkShowDuration);
        gravityRing.enabled = false;
        yield return new WaitForSeconds(blinkHideDuration);
        gravityRing.enabled = true;
        yield return new WaitForSeconds(blinkShowDuration);
        gravityRing.enabled = false;
        yield return new WaitForSeconds(blinkHideDuration);
        gravityRing.enabled = true;

        float lerper = 0;
       	Vector3 startScale = Vector3.one * gravityRingScaleRange.x;
        Vector3 endScale = Vector3.one * gravityRingScaleRange.y;
        // Grows the ring from the start scale to the end scale while its alpha falls from 1 to 0
        // over gravityRingFadeDuration, then hides it.
        while (lerper < 1) {
        	gravityRing.rectTransform.localScale = Vector3.Lerp(startScale, endScale, lerper);
            gravityRing.color = new Color(1f, 1f, 1f, 1f-lerper);
            lerper += Time.deltaTime/gravityRingFadeDuration;
            yield return null;
        }
        gravityRing.enabled = false;
    }
}
