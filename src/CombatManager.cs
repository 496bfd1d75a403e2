using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ProtoBuf;

public class CombatManager : MonoBehaviour {		
	
	public float timeLimitMinutes = 25;
	public float gameTimer;
	public float stageOneDeadlineMinutes = 15;
	public float stageTwoDeadlineMinutes = 5;	
	private float stageOneDeadlineSeconds;
	private float stageTwoDeadlineSeconds;

	private float flagResetTime = 60;
	public static float _flagResetTime = 60f;
	public float dataFlagScoreValue = .35f ;
	public float maxDataFlagScoreValue = .7f;
	public float timeToSoakMax = 10f;
	public float maxSoakDistance = 30f;
	public float heldDataExpiration = 300f;
	public float teamOneStageSoftDamage;
	public float teamTwoStageSoftDamage;
	public float teamOneStageProgress = 1;   // Varies from 1 to 0;
	public float teamTwoStageProgress = 1;

	private float matchStartTime = 9990f;
	private int countdownProgress = 31;
	public static Vector3 currentFlagPosition_team1;
	public static Vector3 currentFlagPosition_team2;
	public static Vector3 currentFlagStandPosition_team1;
	public static Vector3 currentFlagStandPosition_team2;
	public float heldDataTickRate;
	public float heldFinalDataTickRateTeam1;
	public float heldFinalDataTickRateTeam2;
	public float maxFlagPoints = 10f;
	public float flagDepositDuration = 30f;
	public float droppedFlagDepositModifier = .25f;
	public float flagDepositMaxDistance = 60f;
	public Color friendlyColor = Color.yellow;
	public Color enemyColor = Color.red;

	public HUDManager hudMgr;
	public Flag activeTeamOneFlag;
	public Flag activeTeamTwoFlag;

	private float team1StageTimer;
	private float team2StageTimer;
	private float team1StageOneTime;
	private float team1StageTwoTime;
	private float team1StageThreeTime;
	private float team2StageOneTime;
	private float team2StageTwoTime;
	private float team2StageThreeTime;

	public bool inputReadyUp;
	public AudioSource audio;
	public MatchAudioManager matchAudioMgr;

	// GAME STATE
	public GameState currentGameState = GameState.intermission;
	public static GameState _currentGameState;

	// TEAM STATE
	public TeamStage teamOneStage = TeamStage.stage1;
	public TeamStage teamTwoStage = TeamStage.stage1;

	public static List<PlayerManager> _players;
	public static List<Damageable> _damageables;

	public static Color _friendlyColor;
	public static Color _enemyColor;
	public static PlayerManager _localPlayerMgr;

	public Renderer friendlyStageIndicator;
	public Renderer friendlyStageProgressBar;
	public Renderer enemyStageIndicator;
	public Renderer enemyStageProgressBar;

	// Scenebulder Object Hook-ups
	public Flag teamOneFlag_stage1;
	public Flag teamOneFlag_stage2;
	public Flag teamOneFlag_stage3;
	public Flag teamTwoFlag_stage1;
	public Flag teamTwoFlag_stage2;
	public Flag teamTwoFlag_stage3;
	public Texture2D stageOneIcon;
	public Texture2D stageTwoIcon;
	public Texture2D stageThreeIcon;
	public GameObject localPlayerGameObject;
	// END SceneBuilder Hook-ups

	private bool endlessIntermission;

	public float audioPitch = .1f;
    private MatchSettings newMatchSettings;
    public AdminManager adminMgr;

	public Color flagDepositBeamColor;
	public Color flagSoakBeamColor;
	public AudioClip flagDepositSfx;
	public AudioClip flagSoakSfx;
	public AudioClip timeWarningSfx;

	public string homeFlagStatusString = string.Empty;
	public string awayFlagStatusString = "AWAY";
	public string heldFlagStatusString = "TAKEN";

	public List<CumulativeScoreData> cumulativeScoreDataEntries;
	int scoreUpdateId = 0;

	float teamOneScoreTotal = 0;
	float teamTwoScoreTotal = 0;
	public string currentFlagStatusTeam1 = string.Empty;
	public string currentFlagStatusTeam2 = string.Empty;
	public string currentFlagStatusDetailTeam1 = string.Empty;
	public string currentFlagStatusDetailTeam2 = string.Empty;

	float intermissionTimerUpdateTimer = 0;
	float progressBroadcastTimer = 0;
	float progressBroadcastFrequency = 1;
	
	public bool acceleratedProgress = false;

	public Collider[] spawnProtectionColliders;

	public GameObject stageOneProtectionTeam1;
	public GameObject stageOneProtectionTeam2;
	public GameObject stageTwoProtectionTeam1;
	public GameObject stageTwoProtectionTeam2;
	public GameObject challengeMgrPrefab;
	public ChallengeManager challengeMgr;

	public List<Challenge> onlineChallenges;
	public int currentServerChallenge = -1;
	public MenuManager menuMgr;
	private float stageAdvanceNotificationDuration = 5f;
	private float challengeTimer = 99999f;

    #region Events
    public delegate void MatchStatusChanged(GameState newGameState);
    public static event MatchStatusChanged OnMatchStatusChanged;
    #endregion
    
	#region Declarations	
	public enum GameState { preGameObsolete, game, intermission, timeout }
	public enum StateOfFlags { idle, enemyHasFlag, weHaveFlag, stalemate }
	public enum TeamStage { stage1, stage2, stage3 }

	[ProtoContract(SkipConstructor=true)]
	public class MatchSettings
	{
		[ProtoMember(1)]
		public float gameTimeLimit;
		[ProtoMember(2)]
		public float stageOneDeadline;
		[ProtoMember(3)]
		public float stageTwoDeadline;
		[ProtoMember(4)]
		public float networkStartTime;
		public MatchSettings (float GameTimeLimit, float StageOneDeadline, float StageTwoDeadline, float NetworkStartTime)
		{
			gameTimeLimit = GameTimeLimit;
			stageOneDeadline = StageOneDeadline;
			stageTwoDeadline = StageTwoDeadline;
			networkStartTime = NetworkStartTime;
		}
	}

	[ProtoContract(SkipConstructor=true)]
	public class ProgressData
	{
		[ProtoMember(1)]
		public float progress_1;
		[ProtoMember(2)]
		public float softDamage_1;
		[ProtoMember(3)]
		public float progress_2;
		[ProtoMember(4)]
		public float softDamage_2;
		[ProtoMember(5)]
		public float currentGameTime;

		public ProgressData (float Progress_1, float SoftDamage_1, float Progress_2, float SoftDamage_2, float CurrentGameTime)
		{
			progress_1 = Progress_1;
			softDamage_1 = SoftDamage_1;
			progress_2 = Progress_2;
			softDamage_2 = SoftDamage_2;
			currentGameTime = CurrentGameTime;
		}
	}

	#endregion
	
	public static bool CheckForEnemy(PlayerManager shooter, Transform target) {
		PlayerManager targetPlayerMgr = target.transform.root.gameObject.GetComponent<PlayerManager>();
		if (targetPlayerMgr == null){
			targetPlayerMgr = target.gameObject.GetComponentInChildren<PlayerHitbox>().playerMgr;
		}			
		if (shooter.playerTeam != targetPlayerMgr.playerTeam ){
			return true;
		} else {
			return false;
		}
	}

	public static bool CheckForEnemyDeployable(PlayerManager shooter, Transform target) {
		Deployable targetDeployable = target.transform.root.gameObject.GetComponent<Deployable>();
		if (targetDeployable == null){
			targetDeployable = target.gameObject.GetComponentInChildren<Deployable>();
		}			
		if (shooter.playerTeam != targetDeployable.team ){
			return true;
		} else {
			return false;
		}
	}

	public static bool DidHitPlayer(RaycastHit hitInfo) {
		if (hitInfo.transform.gameObject.name.Contains("Player") || hitInfo.transform.gameObject.name.Contains("Hitbox") ){
			return true;
		} else {
			return false;
		}
	}

	public static bool? DidHitEnemy(PlayerManager shooter, RaycastHit hitInfo)
	{
		if ( !hitInfo.transform.gameObject.name.Contains("Player") && !hitInfo.transform.gameObject.name.Contains("Hitbox") ){ 
			return null; 
		} else {
			
			Transform targetPlayer = hitInfo.transform;
			// Extra steps in case the RayCast hit the external "DHB_boxCollider". This will find the Hitbox script and get us the correct PlayerManager.transform
			if (hitInfo.transform.gameObject.name.Contains("Hitbox"))
				targetPlayer = hitInfo.transform.gameObject.GetComponent<PlayerHitbox>().playerMgr.transform;

            if(CombatManager.CheckForEnemy(shooter, targetPlayer))
                return true;
            else
                return false;
		}
	}

	public static bool? DidHitEnemyDeployable(PlayerManager shooter, RaycastHit hitInfo)
	{
		if ( !hitInfo.transform.gameObject.name.Contains("Player") && !hitInfo.transform.gameObject.name.Contains("Hitbox") ){ 
			return null; 
		} else {
			
			Transform targetPlayer = hitInfo.transform;
			// Extra steps in case the RayCast hit the external "DHB_boxCollider". This will find the Hitbox script and get us the correct PlayerManager.transform
			if (hitInfo.transform.gameObject.name.Contains("Hitbox"))
				targetPlayer = hitInfo.transform.gameObject.GetComponent<DeployableHitbox>().target.transform;

            if(CombatManager.CheckForEnemyDeployable(shooter, targetPlayer))
                return true;
            else
                return false;
		}
	}
	public void SubmitCatchupRPC(int catchupId) {
		if (currentGameState == GameState.intermission){
			if (newMatchSettings != null){
				// We are in the middle of the countdown to start the match, so call BeginMatchCountdown for the new client instead of sending the actual match start.
				NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, 0, "BeginMatchCountdown", NetworkSerializer.sClass(newMatchSettings,typeof(MatchSettings)));
			}else if (challengeMgr != null) {
				NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, 0, "EnableChallengeModeByname", NetworkSerializer.sString(onlineChallenges[currentServerChallenge].challengeName));
			}
			return;
		} else if (currentGameState == GameState.game) {	
			// let the client know that the match has started
			NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, 0, "SetGameStatus", NetworkSerializer.sInt((int)currentGameState) );
		}
		
		// set proper team one stage on the client who just joined
		if (teamOneStage == TeamStage.stage1){
			NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, 0, "ToAdv1", NetworkSerializer.sInt(1) );
		} else if (teamOneStage == TeamStage.stage2){
			NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, 0, "ToAdv2", NetworkSerializer.sInt(1) );
		} else if (teamOneStage == TeamStage.stage3){						
			NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, 0, "ToAdv3", NetworkSerializer.sInt(1) );
		}
		// set proper team two stage on the client who just joined
		if (teamTwoStage == TeamStage.stage1){	
			NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, 0, "ToAdv1", NetworkSerializer.sInt(2) );
		} else if (teamTwoStage == TeamStage.stage2){	
			NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, 0, "ToAdv2", NetworkSerializer.sInt(2) );
		} else if (teamTwoStage == TeamStage.stage3){		
			NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, 0, "ToAdv3", NetworkSerializer.sInt(2) );
		}
		
		teamOneFlag_stage1.SubmitCatchupRPC(catchupId);
		teamOneFlag_stage2.SubmitCatchupRPC(catchupId);
		teamOneFlag_stage3.SubmitCatchupRPC(catchupId);
		teamTwoFlag_stage1.SubmitCatchupRPC(catchupId);
		teamTwoFlag_stage2.SubmitCatchupRPC(catchupId);
		teamTwoFlag_stage3.SubmitCatchupRPC(catchupId);
	}

	public void UpdateTimer(byte[] startTimeBytes)
	{
	}
	
	public void SetGameStatus(byte[] gameStatusBytes) 
    {
		int gameStatus = NetworkSerializer.dInt(gameStatusBytes);
		if (gameStatus == (int)GameState.game) {
			SendMessage("EventNotification", NetworkSerializer.sString("MATCH IS HAPPENING!") );
			stageOneDeadlineSeconds = stageOneDeadlineMinutes * 60;
			stageTwoDeadlineSeconds = stageTwoDeadlineMinutes * 60;
			currentGameState = GameState.game;
		} else if (gameStatus == (int)GameState.intermission) {
			SendMessage("EventNotification", NetworkSerializer.sString("Intermission") );
			currentGameState = GameState.intermission;
		} else if (gameStatus == (int)GameState.timeout) {
			currentGameState = GameState.timeout;
		}
		
		hudMgr.SetMatchStatusText();
	}

	void Awake() {
		audio = GetComponent<AudioSource>();
		heldDataTickRate = dataFlagScoreValue / heldDataExpiration;
		heldFinalDataTickRateTeam1 = heldFinalDataTickRateTeam2 = 1 / timeLimitMinutes * 60f;
		currentGameState = GameState.intermission;

		_localPlayerMgr = localPlayerGameObject.GetComponent<PlayerManager>();
		_players = new List<PlayerManager>();
		_damageables = new List<Damageable>();

		_friendlyColor = friendlyColor;
		_enemyColor = enemyColor;

		_flagResetTime = flagResetTime;

		teamOneFlag_stage1.Initialize();
		teamOneFlag_stage2.Initialize();
		teamOneFlag_stage3.Initialize();

		teamTwoFlag_stage1.Initialize();
		teamTwoFlag_stage2.Initialize();
		teamTwoFlag_stage3.Initialize();

		stageOneProtectionTeam1.SetActive(false);
		stageOneProtectionTeam2.SetActive(false);
	}

	void Start()
	{		
		challengeTimer = ConfigManager.ReadFloat("Server", "ChallengeTimer");
		
		StartIntermission();

		if (UnityEngine.Application.isEditor){
			CheckForTestChallenge();
		}
	}

	public void OnNewClientTime(NetworkTrafficManager.PackageWithHeader rpcPackage)
	{
		float newRaceTime = NetworkSerializer.dFloat(rpcPackage.bytePackage);
		NetworkTrafficManager.ClientInfo localInfo = NetworkTrafficManager.GetClientFromOwner(rpcPackage.header.clientId);
		
		if (newRaceTime < localInfo.raceTime) {
			localInfo.raceTime = newRaceTime;
			menuMgr.UpdateScores();
			CheckForNewRaceTimeAlert(localInfo);
		}
	}
	
	void CheckForNewRaceTimeAlert(NetworkTrafficManager.ClientInfo client)
	{
		List<NetworkTrafficManager.ClientInfo> sortedClients = new List<NetworkTrafficManager.ClientInfo>(NetworkTrafficManager.connectedClients);
		sortedClients.Sort();
		for (int i=0; i<sortedClients.Count; i++) {
			if (sortedClients[i] == client) {
				string ranking = string.Empty;
				if (i == 0) ranking = "1st";
				else if (i == 1) ranking = "2nd";
				else if (i == 2) ranking = "3rd";
				else if (i == 3) ranking = "4th";
				else if (i == 4) ranking = "5th";
				
				if (ranking != string.Empty) GlobalAlert(client.pilotName + " took " + ranking + " place with time: " + PRIRITIX_Utilities.FormatTimerToMilliSeconds(client.raceTime));
				
			}
		}		
	}

	public void GlobalAlert(string alertText)
	{
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "OnReceiveGlobalAlert", NetworkSerializer.sString(alertText));
	}

	public void OnReceiveGlobalAlert(byte[] alertTextBytes)
	{
		hudMgr.AddAlert(NetworkSerializer.dString(alertTextBytes));
	}

	public void InitializeFlagNetsyncers()  // called when player is done loading...the last thing to run before the camera is turned on.
	{				
		teamOneFlag_stage1.netSyncer.owner = -1;  // bogus owner.  Forces the flags to call PlayerManager.IsFlagRequestValid.
		teamOneFlag_stage1.netSyncer.id = NetworkTrafficManager.GetNetSyncerId();
		NetworkTrafficManager.AddNetSyncer(teamOneFlag_stage1.netSyncer);        
        teamOneFlag_stage1.SetTeam(1);
		
		teamOneFlag_stage2.netSyncer.owner = -1;  // bogus owner.  Forces the flags to call PlayerManager.IsFlagRequestValid.		
		teamOneFlag_stage2.netSyncer.id = NetworkTrafficManager.GetNetSyncerId();
		NetworkTrafficManager.AddNetSyncer(teamOneFlag_stage2.netSyncer);		
		teamOneFlag_stage2.SetTeam(1);
		
		teamOneFlag_stage3.netSyncer.owner = -1;  // bogus owner.  Forces the flags to call PlayerManager.IsFlagRequestValid.
		teamOneFlag_stage3.netSyncer.id = NetworkTrafficManager.GetNetSyncerId();
		NetworkTrafficManager.AddNetSyncer(teamOneFlag_stage3.netSyncer);	
        teamOneFlag_stage3.SetTeam(1);
		
		teamTwoFlag_stage1.netSyncer.owner = -1;  // bogus owner.  Forces the flags to call PlayerManager.IsFlagRequestValid.
		teamTwoFlag_stage1.netSyncer.id = NetworkTrafficManager.GetNetSyncerId();
      	
		NetworkTrafficManager.AddNetSyncer(teamTwoFlag_stage1.netSyncer);						
        teamTwoFlag_stage1.SetTeam(2);
        
        teamTwoFlag_stage2.netSyncer.owner = -1;  // bogus owner.  Forces the flags to call PlayerManager.IsFlagRequestValid.
		teamTwoFlag_stage2.netSyncer.id = NetworkTrafficManager.GetNetSyncerId();      	
		NetworkTrafficManager.AddNetSyncer(teamTwoFlag_stage2.netSyncer);
        teamTwoFlag_stage2.SetTeam(2);
        
        teamTwoFlag_stage3.netSyncer.owner = -1;  // bogus owner.  Forces the flags to call PlayerManager.IsFlagRequestValid.
		teamTwoFlag_stage3.netSyncer.id = NetworkTrafficManager.GetNetSyncerId();      	
		NetworkTrafficManager.AddNetSyncer(teamTwoFlag_stage3.netSyncer);		
		teamTwoFlag_stage3.SetTeam(2);
    }

	private void StartIntermission()
	{			
		Debug.Log("StartIntermission");
		currentGameState = GameState.intermission;
        if (OnMatchStatusChanged != null)
            OnMatchStatusChanged(GameState.intermission);
            
		if (UDPManager.isServer == true)
		{
			challengeTimer = ConfigManager.ReadFloat("Server","ChallengeTimer");
			
			float intermissionTime = ConfigManager.ReadFloat("Server", "IntermissionTime");
			if (intermissionTime == 0)
			{
				endlessIntermission = true;
				gameTimer = 0;
				BroadcastNewProgressValues();
			}else{
				endlessIntermission = false;
				gameTimer = intermissionTime;
			}
			
			if (ConfigManager.ReadBool("Server","ChallengeIntermission"))
			{
				EnableChallengeIntermission();
			}
		}
	}

	public void OnServerStarted()
	{		
		if (UDPManager.isServer == true && ConfigManager.ReadBool("Server","ChallengeIntermission")) EnableChallengeIntermission();
	}

	public string AttemptToBeginMatch()
	{
		if (UDPManager.isServer == true)
		{
			team1StageOneTime = team1StageTwoTime = team1StageThreeTime = team2StageOneTime = team2StageTwoTime = team2StageThreeTime = 0;
			gameTimer = timeLimitMinutes * 60f;
			stageOneDeadlineSeconds = stageOneDeadlineMinutes * 60;
			stageTwoDeadlineSeconds = stageTwoDeadlineMinutes * 60;
			
			float wait = NetworkTrafficManager.networkTime + (5f);
			newMatchSettings = new MatchSettings(gameTimer, stageOneDeadlineSeconds, stageTwoDeadlineSeconds, wait);
			StartCoroutine(BeginMatchCountdownRoutine(newMatchSettings));
            NetworkTrafficManager.QueueRPCUpdateForClients(0, "BeginMatchCountdown", NetworkSerializer.sClass(newMatchSettings,typeof(MatchSettings)));
			
			for (int i=0; i<_players.Count; i++)
			_players[i].isReady = false;
			
			if (ConfigManager.ReadBool("Server", "MatchDebugLogs"))
				menuMgr.logMgr.StartMatchLog();
		}		
		else if (UDPManager.isServer == false)
			NetworkTrafficManager.QueueLocalRPCUpdate(0, "AdminAttemptToBeginMatch", true);
		return "Beginning match";
	}	
	
	public void AdminAttemptToBeginMatch(NetworkTrafficManager.PackageWithHeader headerPkg) {
	    if (adminMgr.IsAdmin(NetworkTrafficManager.GetClientFromOwner(headerPkg.header.clientId).pilotName) || Sys.buildType == Sys.BuildType.testServer)
		    AttemptToBeginMatch();
		else
			Debug.Log(NetworkTrafficManager.GetClientFromOwner(headerPkg.header.clientId).pilotName + " is not an admin");
	}

	public void AdminAttemptToEndMatch(NetworkTrafficManager.PackageWithHeader headerPkg) {
		if (adminMgr.IsAdmin(NetworkTrafficManager.GetClientFromOwner(headerPkg.header.clientId).pilotName) || Sys.buildType == Sys.BuildType.testServer)
		    AttemptToEndMatch();
		else
			Debug.Log(NetworkTrafficManager.GetClientFromOwner(headerPkg.header.clientId).pilotName + " is not an admin");
	}


	public void AdminToggleChallengeMode(NetworkTrafficManager.PackageWithHeader headerPkg) {
		if (adminMgr.IsAdmin(NetworkTrafficManager.GetClientFromOwner(headerPkg.header.clientId).pilotName) || Sys.buildType == Sys.BuildType.testServer)
		    ToggleChallengeMode();
		else
			Debug.Log(NetworkTrafficManager.GetClientFromOwner(headerPkg.header.clientId).pilotName + " is not an admin");
	}
	
	public string AttemptToEndMatch()
	{
		if (UDPManager.isServer == true)
			OnWin(3);
		else if (UDPManager.isServer == false)
			NetworkTrafficManager.QueueLocalRPCUpdate(0, "AdminAttemptToEndMatch", true);
		return "Ending match";
	}
	
	public string AttemptTeamChange(string supposedPlayerName)
	{		
		NetworkTrafficManager.QueueLocalRPCUpdate(0, "SubmitTeamChange", NetworkSerializer.sString(supposedPlayerName));
		return "Trying to change team -- if it didn't work, make sure the name is accurate";
	}

	public void SubmitTeamChange(byte[] playerNameBytes) {
		string playerName = NetworkSerializer.dString(playerNameBytes);
			for (int i = 0; i < NetworkTrafficManager.connectedClients.Count; i++) {			
				string pilotName = NetworkTrafficManager.connectedClients[i].pilotName;
				pilotName = pilotName.Replace(" ", string.Empty);
				pilotName = pilotName.ToLower();
			
			if (pilotName == playerName) {
				NetSyncer targetNetsyncer = NetworkTrafficManager.FindPlayerNetSyncerWithOwner(NetworkTrafficManager.connectedClients[i].id);				
				PlayerManager targetPlayerMgr = targetNetsyncer.gameObject.GetComponent<PlayerManager>();				
				
				int newTeam = 0;
				if (targetPlayerMgr.playerTeam == 1) {
				newTeam = 2;
				} else { newTeam = 1; }
				
				NetworkTrafficManager.QueueRPCUpdateForClients(targetNetsyncer.id, "SetTeamFromServer", NetworkSerializer.sInt(newTeam));
				SetPlayerTeam(targetPlayerMgr, newTeam);
			}
		}
	}

	public void BeginMatchCountdown(byte[] matchSettingsBytes)
	{
		MatchSettings matchSettings = (MatchSettings)NetworkSerializer.dClass(matchSettingsBytes, typeof(MatchSettings));
		StartCoroutine(BeginMatchCountdownRoutine(matchSettings));
		
		_localPlayerMgr.isReady = false;
		SendMessage("UpdateReadyStatusText");
	}
	
	IEnumerator BeginMatchCountdownRoutine(MatchSettings newMatchSettings)
	{		
		DisableChallengeMode(false);
		
		int countdownInteger = (int)(newMatchSettings.networkStartTime - NetworkTrafficManager.networkTime) + 1;
		while (NetworkTrafficManager.networkTime < newMatchSettings.networkStartTime) {  // idle until it's time to start the match.
			
			float timeLeft = newMatchSettings.networkStartTime - NetworkTrafficManager.networkTime;
			int secondsLeft = (int)(timeLeft) + 1;
			
			if (countdownInteger > secondsLeft) {				
				SendMessage("EventNotification", NetworkSerializer.sString("Match starting in... " + (secondsLeft).ToString()));
				countdownInteger = secondsLeft;
			}
				
			yield return null;
		}
		
		SendMessage("EventNotification", NetworkSerializer.sString("MATCH STARTED!") );

		gameTimer = newMatchSettings.gameTimeLimit;
		stageOneDeadlineSeconds = newMatchSettings.stageOneDeadline;
		stageTwoDeadlineSeconds = newMatchSettings.stageTwoDeadline;
		menuMgr.OnDismissPostMatchScreenButton();
		
		if (UDPManager.isServer == false) {
			_localPlayerMgr.burstMgr.currentLoadoutChangeCostIndex = 0;
		}
		
		if (_localPlayerMgr != null) {
			_localPlayerMgr.shouldReinitializeLoadout = true;
			_localPlayerMgr.Respawn();
		}
		
		if (UDPManager.isServer == true) {
			for (int i = 0; i < _players.Count; i++) {
				_players[i].SendMessage("ResetBurstServer");
			}
		}
				
		currentGameState = GameState.game;
		
		// Reset all stand triangles
		teamOneFlag_stage1.flagStand.ResetTriangles();
		teamOneFlag_stage2.flagStand.ResetTriangles();
		teamOneFlag_stage3.flagStand.ResetTriangles();

		teamTwoFlag_stage1.flagStand.ResetTriangles();
		teamTwoFlag_stage2.flagStand.ResetTriangles();
		teamTwoFlag_stage3.flagStand.ResetTriangles();
				
		NetworkTrafficManager.ResetScores();
		AdvanceToStage1(1);
		AdvanceToStage1(2);
		SendMessage("StartTrackingBandwidth");
		hudMgr.SetMatchStatusText();
		
		newMatchSettings = null;
		
		_localPlayerMgr.loadoutMgr.equippableUsageDict = new Dictionary<string, int>();
	}
	
	public void OnScore(int scoringTeam, float pointValue)
	{
		if (scoringTeam == 1) {
			if (teamTwoStage == TeamStage.stage1){
				ScoreStageOne(2, pointValue);
			} else if (teamTwoStage == TeamStage.stage2){
				ScoreStageTwo(2, pointValue);
			} else if (teamTwoStage == TeamStage.stage3){
				ScoreStageThree(2);
			}
		} else if (scoringTeam == 2) {
			if (teamOneStage == TeamStage.stage1){
				ScoreStageOne(1, pointValue);
			} else if (teamOneStage == TeamStage.stage2){
				ScoreStageTwo(1, pointValue);
			} else if (teamOneStage == TeamStage.stage3){
				ScoreStageThree(1);
			}
		} else {
			Debug.LogError("Scoring team was invalid: " + scoringTeam);
		}		
	}

	void ScoreStageOne(int teamScoredOn, float pointValue) {
		if (teamScoredOn == 1){
			teamOneStageProgress -= pointValue;
		} else if (teamScoredOn == 2){
			teamTwoStageProgress -= pointValue;
		}
		BroadcastNewProgressValues();
	}
	
	void ScoreStageTwo(int teamScoredOn, float pointValue) {		
		if (teamScoredOn == 1){
			teamOneStageProgress -= pointValue;
		} else if (teamScoredOn == 2){			
			teamTwoStageProgress -= pointValue;
		}
		BroadcastNewProgressValues();
	}
	
	void ScoreStageThree(int teamScoredOn) {
		if (teamScoredOn == 1){
			OnWin(2);		
		} else if (teamScoredOn == 2 ){
			OnWin(1);			
		}
		BroadcastNewProgressValues();
	}
	
	public void BroadcastNewProgressValues() {
		ProgressData newProgressData = new ProgressData(teamOneStageProgress, teamOneStageSoftDamage, teamTwoStageProgress, teamTwoStageSoftDamage, gameTimer);
		if (challengeMgr != null) {
			newProgressData.progress_1 = challengeTimer;
		}
		byte[] newProgressValuesBytes = NetworkSerializer.sClass(newProgressData, typeof(ProgressData));		
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "UpdateProgress", newProgressValuesBytes);		
	}
	
	public void UpdateProgress(byte[] newProgressValuesBytes) {		
		bool tOIsCapping = false;
		bool tTIsCapping = false;
		ProgressData newProgressData = (ProgressData)NetworkSerializer.dClass(newProgressValuesBytes, typeof(ProgressData));
		if (challengeMgr != null) {
			challengeTimer = newProgressData.progress_1;
			gameTimer = newProgressData.currentGameTime;
			hudMgr.Challenge_UpdateCurrentChallengeInfo(challengeMgr.currentChallenge.challengeName,challengeTimer);
		}
		else {
			teamOneStageProgress = newProgressData.progress_1;
			teamOneStageSoftDamage = newProgressData.softDamage_1;

			teamTwoStageProgress = newProgressData.progress_2;
			teamTwoStageSoftDamage = newProgressData.softDamage_2;
			
			gameTimer = newProgressData.currentGameTime;
			int timerInt = (int)gameTimer;
			int seconds = timerInt % 60;
			int minutes = timerInt / 60;
			string timerString = minutes.ToString("00") + ":" + seconds.ToString("00");

			if(timerInt < countdownProgress && currentGameState == GameState.game) {
				countdownProgress--;
				audio.PlayOneShot(timeWarningSfx);
				if (countdownProgress == 30) 
					hudMgr.AddAlert("30 seconds remaining!");
			}else {
				countdownProgress = 31;
			}
			
			Vector2 tOStageProgressDirection = new Vector2();
			Vector2 tTStageProgressDirection = new Vector2();		
			if (PlayerManager.localPlayerTeam == 1) {
				tOStageProgressDirection = new Vector2(teamOneStageProgress, teamOneStageSoftDamage);
				
				// Set the 'capping' bools so the mask for the progress bar is properly selected
				if (currentGameState == GameState.game) {
					if (activeTeamOneFlag.isDepositing) tOIsCapping = true;
					else tOIsCapping = false;
					if (activeTeamTwoFlag.isDepositing) tTIsCapping = true;
					else tTIsCapping = false;
				}
			} else {
				tTStageProgressDirection = new Vector2(teamOneStageProgress, teamOneStageSoftDamage);
			}
			
			if (PlayerManager.localPlayerTeam == 2) {
				tOStageProgressDirection = new Vector2(teamTwoStageProgress, teamTwoStageSoftDamage);
				// Set the 'capping' bools so the mask for the progress bar is properly selected
				if (currentGameState == GameState.game) {
					if (activeTeamTwoFlag.isDepositing) tOIsCapping = true;
					else tOIsCapping = false;
					if (activeTeamOneFlag.isDepositing) tTIsCapping = true;
					else tTIsCapping = false;
				}
			} else {
				tTStageProgressDirection = new Vector2(teamTwoStageProgress, teamTwoStageSoftDamage);
			}				
			hudMgr.UpdateStageProgressBars(timerString, tOStageProgressDirection, tTStageProgressDirection, tOIsCapping, tTIsCapping);
		}
	}

	void GameTimeOut()
	{
		if (teamOneStage != teamTwoStage) {
			if (teamOneStage < teamTwoStage)
				OnWin(1);
			else if (teamOneStage > teamTwoStage)
				OnWin(2);
		} else {
			if(teamOneStageProgress > teamTwoStageProgress)
				OnWin(1);
			else if(teamOneStageProgress < teamTwoStageProgress)
				OnWin(2);
			else
				OnWin(0);
		}
	}
	
	void OnWin(int winningTeam)
	{
		// WIN SCORE CALCULATION

		float margin = 0;

		if(winningTeam == 1)
		{
			if (teamTwoStage == TeamStage.stage1)
				margin += 2;
			else if (teamTwoStage == TeamStage.stage2)
				margin += 1;

			margin += (1 - teamTwoStageProgress);
		}

		else if(winningTeam == 2)
		{
			if (teamOneStage == TeamStage.stage1)
				margin += 2;
			else if (teamOneStage == TeamStage.stage2)
				margin += 1;

			margin += (1 - teamOneStageProgress);
		}

		string eventName = "Match";

		var data = new Dictionary<string, object>();
		data.Add("duration", ((timeLimitMinutes * 60) - gameTimer));
		data.Add("margin", (margin));
		data.Add("playercount", (_players.Count));

		PRIRITIXAnalytics.CustomEvent(eventName, data);
		Debug.Log("OnWin triggered");
			
		if (teamOneStage == TeamStage.stage1) {
			team1StageOneTime = team1StageTimer;
		} else if (teamOneStage == TeamStage.stage2) {
			team1StageTwoTime = team1StageTimer;
		} else if (teamOneStage == TeamStage.stage3) {
			team1StageThreeTime = team1StageTimer;
		}
		
		if (teamTwoStage == TeamStage.stage1) {
			team2StageOneTime = team2StageTimer;
		} else if (teamTwoStage == TeamStage.stage2) {
			team2StageTwoTime = team2StageTimer;
		} else if (teamTwoStage == TeamStage.stage3) {
			team2StageThreeTime = team2StageTimer;
		}		
		
		
		for (int i = 0; i < _players.Count; i++) {						
			float scoreTime = Mathf.Floor(Time.time - _players[i].lastSpawnTime);			
			ScoringManager.RewardInput rewardInput = new ScoringManager.RewardInput(_players[i].netSyncer, "AutoIncome", scoreTime);
			ScoringManager.GiveReward(rewardInput);
		}
		
		ScoringManager.PreparePostGameScreen(winningTeam);
		UpdateCumulativeScores();
		byte[] winningTeamBytes = NetworkSerializer.sInt(winningTeam);
		Win(winningTeamBytes);
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "Win", winningTeamBytes);

		if (ConfigManager.ReadBool("Server", "MatchDebugLogs"))
			menuMgr.logMgr.SaveMatchLog();

		NetworkTrafficManager.ResetScores();
		newMatchSettings = null;
	}

	void UpdateCumulativeScores() {
		scoreUpdateId++;
		if (cumulativeScoreDataEntries == null)
			cumulativeScoreDataEntries = new List<CumulativeScoreData>();
		
		for (int i = 0; i < NetworkTrafficManager.connectedClients.Count; i++) {
			CumulativeScoreData data = cumulativeScoreDataEntries.Find(scoreData => scoreData.playerId == NetworkTrafficManager.connectedClients[i].id);				
			
			if ( data == null) {  // new score data entry needed
				CumulativeScoreData newData = new CumulativeScoreData();
				newData.playerName = NetworkTrafficManager.connectedClients[i].pilotName;
				newData.totalGames = 1;
				newData.totalScore = NetworkTrafficManager.connectedClients[i].score;
				newData.playerId = NetworkTrafficManager.connectedClients[i].id;
				newData.lastUpdatedId = scoreUpdateId;
				cumulativeScoreDataEntries.Add(newData);
			} else {  // update existing score data entry
				data.totalGames += 1;
				data.totalScore += NetworkTrafficManager.connectedClients[i].score;
				data.lastUpdatedId = scoreUpdateId;
			}
		}
		
		// delete any score data not update, we just got rid of these players.
		for (int i = 0; i < cumulativeScoreDataEntries.Count; i++) {
			if (cumulativeScoreDataEntries[i].lastUpdatedId != scoreUpdateId)
				cumulativeScoreDataEntries.RemoveAt(i--);
		}

		if (ConfigManager.ReadBool("Server", "AutoTeamBalance"))
			StartCoroutine(DelayedAutoTeamBalance());
	}
	
	IEnumerator DelayedAutoTeamBalance() {

		yield return new WaitForSeconds(7);

		
		PrintAverageScores();
		cumulativeScoreDataEntries.Sort( (CumulativeScoreData x, CumulativeScoreData y) => { return y.averageScore.CompareTo(x.averageScore); } );
		PrintAverageScores();
		teamOneScoreTotal = 0;
		teamTwoScoreTotal = 0;
		int teamOneCount = 0;
		int teamTwoCount = 0;
		int teamCap = Mathf.CeilToInt(_players.Count / 2f);

		// assign teams by goind to descending scores in cumulativeScoreDataEntries, considered whether teamOneScoreTotal is greater then teamTwoScore.
		for (int i = 0; i < cumulativeScoreDataEntries.Count; i++) {
			NetSyncer playerNetsyncer = NetworkTrafficManager.FindPlayerNetSyncerWithOwner(cumulativeScoreDataEntries[i].playerId);
			if (playerNetsyncer == null) continue;
			
			int teamToAssign = 0;
			if (teamOneCount >= teamCap) {
				teamToAssign = 2;
			} else if (teamTwoCount >= teamCap) {
				teamToAssign = 1;
			} else if (teamOneScoreTotal == teamTwoScoreTotal) {
				teamToAssign = 1;
			} else if (teamOneScoreTotal < teamTwoScoreTotal) {
				teamToAssign = 1;
			} else {
				teamToAssign = 2;
			}
			
			// Add rather than alternate teams
			if (teamToAssign == 1) {
				teamOneScoreTotal += cumulativeScoreDataEntries[i].averageScore;
				teamOneCount++;
			} else {
				teamTwoScoreTotal += cumulativeScoreDataEntries[i].averageScore;
				teamTwoCount++;
			}
			
			PlayerManager playerMgr = playerNetsyncer.GetComponent<PlayerManager>();
			if (playerMgr.team != teamToAssign) {
				NetworkTrafficManager.QueueRPCUpdateForClients(playerMgr.netSyncer.id, "SetTeamFromServer", NetworkSerializer.sInt(teamToAssign));
				SetPlayerTeam(playerMgr, teamToAssign);
			}
		}
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString("TEAMS HAVE BEEN AUTO BALANCED"));
	}
	
	void PrintAverageScores() {
		string allScoresString = "Scores:";
		for (int i = 0; i < cumulativeScoreDataEntries.Count; i++) {
			allScoresString += "\n" + cumulativeScoreDataEntries[i].playerName + " : " + cumulativeScoreDataEntries[i].averageScore ;
		}
	}
	
	string FormatFloatTimeToString(float timeToConvert) {
		int timerInt = (int)timeToConvert;
		int seconds = timerInt % 60;
		int minutes = timerInt / 60;
		string timerString = minutes.ToString("00") + ":" + seconds.ToString("00");
		
		return timerString;
	}

	void ReportWinToAsana(int winningTeam) {
		if (Application.isEditor) return;
		
		string postString = "Team " + winningTeam + " Won\n\n";
		
		int timerInt = (int)gameTimer;
		int seconds = timerInt % 60;
		int minutes = timerInt / 60;
		string timerString = minutes.ToString("00") + ":" + seconds.ToString("00");
			
		postString += "\nTimer: " + timerString;		
		
		string team1Results = "\n\nTeam1: ";
		string team2Results = "\n\nTeam2: ";
		string spectatorResults = "\n\nSpectators: ";
				
		List<NetworkTrafficManager.ClientInfo> sortedClients = NetworkTrafficManager.connectedClients;
		sortedClients.Sort();
		for (int i = 0; i < sortedClients.Count; i++) {
			if (sortedClients[i].team == 1)
				team1Results += "\nScore: " + sortedClients[i].score + " Caps: " + sortedClients[i].caps + " Deaths: " + sortedClients[i].deaths + " - \t" + sortedClients[i].pilotName + "\t\tPing: " + sortedClients[i].ping;
			else if (sortedClients[i].team == 2)
				team2Results += "\nScore: " + sortedClients[i].score + " Caps: " + sortedClients[i].caps + " Deaths: " + sortedClients[i].deaths + " - \t" + sortedClients[i].pilotName + "\t\tPing: " + sortedClients[i].ping;
			else
				spectatorResults += "\nScore: " + sortedClients[i].score + " Caps: " + sortedClients[i].caps + " Deaths: " + sortedClients[i].deaths + " - \t" + sortedClients[i].pilotName + "\t\tPing: " + sortedClients[i].ping;
		}
		
		team1Results += team2Results + spectatorResults;
		
		postString += team1Results;

		postString += "\n\nTeam 1 Stage Times:";
		postString += "\n1: " + FormatFloatTimeToString(team1StageOneTime);
		postString += "\n2: " + FormatFloatTimeToString(team1StageTwoTime);
		postString += "\n3: " + FormatFloatTimeToString(team1StageThreeTime);

		postString += "\n\nTeam 2 Stage Times:";
		postString += "\n1: " + FormatFloatTimeToString(team2StageOneTime);
		postString += "\n2: " + FormatFloatTimeToString(team2StageTwoTime);
		postString += "\n3: " + FormatFloatTimeToString(team2StageThreeTime);

		postString += "\n\nTeam One Stage: " + teamOneStage.ToString() + " at " + teamOneStageProgress;
		postString += "\n\nTeam Two Stage: " + teamTwoStage.ToString() + " at " + teamTwoStageProgress;

		WWW www = new WWW ("http://lanvalix.com/BugReporter/suggestions.php?subject="+WWW.EscapeURL("Match Results - " + System.DateTime.Now.ToString()) + "&message=" + WWW.EscapeURL(postString)); 
	}

	void ReportBandwidthToAsana() {
		if (Application.isEditor) return;

		string postString = "Stats:\n\n";
		
		int lowest = int.MaxValue;
		int highest = 0;
		int average = 0;
		for (int i=0; i<UDPManager.uploadPerSecond.Count; i++) {
			average += UDPManager.uploadPerSecond[i];
			
			if (UDPManager.uploadPerSecond[i] > highest)
				highest = UDPManager.uploadPerSecond[i];
			
			if (UDPManager.uploadPerSecond[i] < lowest)
				lowest = UDPManager.uploadPerSecond[i];
		}
		
		average = (int)(average / (float)UDPManager.uploadPerSecond.Count);
		average = average / 1024;
		lowest = lowest / 1024;
		highest = highest / 1024;
		
		postString += "Upload Avg: " + average + "KB/s\n";
		postString += "Upload Min: " + lowest + "KB/s\n";
		postString += "Upload Max: " + highest + "KB/s\n\n";
		
		lowest = int.MaxValue;
		highest = 0;
		average = 0;
		for (int i=0; i<UDPManager.downloadPerSecond.Count; i++) {
			average += UDPManager.downloadPerSecond[i];
			
			if (UDPManager.downloadPerSecond[i] > highest)
				highest = UDPManager.downloadPerSecond[i];
			
			if (UDPManager.downloadPerSecond[i] < lowest)
				lowest = UDPManager.downloadPerSecond[i];
		}
		
		average = (int)(average / (float)UDPManager.downloadPerSecond.Count);
		average = average / 1024;
		lowest = lowest / 1024;
		highest = highest / 1024;
		
		postString += "Download Avg: " + average + "KB/s\n";
		postString += "Download Min: " + lowest + "KB/s\n";
		postString += "Download Max: " + highest + "KB/s\n\n";
		
		WWW www = new WWW ("http://lanvalix.com/BugReporter/suggestions.php?subject="+WWW.EscapeURL("Match Bandwidth - " + System.DateTime.Now.ToString()) + "&message=" + WWW.EscapeURL(postString)); 
		
		SendMessage("StopTrackingBandwidth");
	}

	public void Win(byte[] winningTeamBytes) {
		int winningTeam = NetworkSerializer.dInt(winningTeamBytes);
		if (winningTeam == 0) {
			hudMgr.SetCenterNofication("DRAW!", 60);
		} else if (winningTeam == 3) {
			hudMgr.SetCenterNofication("MATCH ENDED", 10);
		} else {
			if (PlayerManager.localPlayerTeam == 0) {
				if (winningTeam == 1) {
					hudMgr.SetCenterNofication("Team 1 Wins!", 60);
				} else if (winningTeam == 2) {
					hudMgr.SetCenterNofication("Team 2 Wins!", 60);
				}
			} else {
				if (winningTeam == PlayerManager.localPlayerTeam) {
					hudMgr.SetCenterNofication("Victory!", 60);
					matchAudioMgr.QueueNoticeSound(matchAudioMgr.victoryNoticeSfx);
				} else {
					hudMgr.SetCenterNofication("Defeat!", 60);
					matchAudioMgr.QueueNoticeSound(matchAudioMgr.defeatNoticeSfx);
				}
			}
		}
		
		currentGameState = GameState.intermission;
		
		teamOneFlag_stage1.Deactivate();
		teamOneFlag_stage2.Deactivate();
		teamOneFlag_stage3.Deactivate();
	
		teamTwoFlag_stage1.Deactivate();
		teamTwoFlag_stage2.Deactivate();
		teamTwoFlag_stage3.Deactivate();
		
		hudMgr.SetMatchStatusText();
		hudMgr.friendlyStageProgressBarStatusText.text = string.Empty;
		hudMgr.enemyStageProgressBarStatusText.text = string.Empty;
		hudMgr.friendlyStageProgressBarLabelText.text = string.Empty;
		hudMgr.enemyStageProgressBarLabelText.text = string.Empty;
		hudMgr.matchTimerText.text = string.Empty;
		
		teamOneStageProgress = 1;
		teamTwoStageProgress = 1;
		teamTwoStageSoftDamage = 0f;
		teamOneStageSoftDamage = 0f;
		
		teamOneStage = TeamStage.stage1;
		teamTwoStage = TeamStage.stage1;

		if (UDPManager.isServer == true) {
			for (int i = 0; i < _players.Count; i++) {
				_players[i].SendMessage("ResetBurstServer");
			}
		}
		
		if (UDPManager.isServer == true) {
			for (int i = 0; i < _players.Count; i++) {
				NetworkTrafficManager.QueueRPCUpdateForClients(_players[i].netSyncer.id, "ResetHealth");
				_players[i].burstMgr.ResetBurstServer();		
			}
		} else if (UDPManager.isServer == false) {
			_localPlayerMgr.ReinitializeLoadout();			
			if (winningTeam != 0)
				_localPlayerMgr.loadoutMgr.CalculateEquippableWinRate(gameTimer, winningTeam != PlayerManager.localPlayerTeam);
		}
		
		StartIntermission();
	}

	public void SetFlagColors() {
		if (PlayerManager.localPlayerTeam == 1) {
			teamOneFlag_stage1.SetColor(friendlyColor);
			teamOneFlag_stage2.SetColor(friendlyColor);
			teamOneFlag_stage3.SetColor(friendlyColor);

			teamTwoFlag_stage1.SetColor(enemyColor);
			teamTwoFlag_stage2.SetColor(enemyColor);
			teamTwoFlag_stage3.SetColor(enemyColor);
		} else {
			teamOneFlag_stage1.SetColor(enemyColor);
			teamOneFlag_stage2.SetColor(enemyColor);
			teamOneFlag_stage3.SetColor(enemyColor);

			teamTwoFlag_stage1.SetColor(friendlyColor);
			teamTwoFlag_stage2.SetColor(friendlyColor);
			teamTwoFlag_stage3.SetColor(friendlyColor);
		}
		
		SetTeamSignColors();
		
	}
	
	void SetTeamSignColors (){
		TeamSign[] teamSigns = FindObjectsOfType(typeof(TeamSign)) as TeamSign[];
		for (int i = 0; i < teamSigns.Length; i++) {
			teamSigns[i].SetColor();
		}		
	}	
	
	void CheckForFinalFlagDepositing() {
		CheckForFinalFlagDeposit(activeTeamOneFlag);
		CheckForFinalFlagDeposit(activeTeamTwoFlag);
	}

	void CheckForFinalFlagDeposit(Flag targetFlag) {
		// If the flag isn't the final flag, return
		if (targetFlag.stage != 3) return;
		
		Flag opposingFlag = activeTeamTwoFlag;
		
		if (targetFlag.teamId == 1)
			opposingFlag = activeTeamTwoFlag;
		else if (targetFlag.teamId == 2)
			opposingFlag = activeTeamOneFlag;
		
		// Check if the flag is within the distance
		if (Vector3.Distance(targetFlag.transform.position, opposingFlag.standPos) <= flagDepositMaxDistance) {
			// Check if we should start depositing
			if (!targetFlag.isDepositing) {
				// don't start depositing if the enemy is holding their flag
				if (opposingFlag.currentStatus == Flag.status.home) {
					// Check if the flag us away at a stand or at the base
					if (targetFlag.currentStatus == Flag.status.away || targetFlag.currentStatus == Flag.status.held) {
						// Start depositing
						targetFlag.StartDepositing();
					}
				}
			} else {
				if (opposingFlag.currentStatus != Flag.status.home) {  // This is for if our flag already started depositing, but then the enemy decides to pickup their flag
					targetFlag.StopDepositing();
				}
			}
		} else {
			// Check if we should stop depositing
			if (targetFlag.isDepositing) {
				targetFlag.StopDepositing();
			}			
		}
	
		if (targetFlag.isDepositing) {
			float deltaThisFrame = ((Time.deltaTime / flagDepositDuration));
			
			if (targetFlag.currentStatus == Flag.status.away) {
				// Deposit at the reduced rate
				deltaThisFrame *= droppedFlagDepositModifier;
			} else if (targetFlag.currentStatus == Flag.status.held) { 
				targetFlag.TrackSeepingForScore(deltaThisFrame);		
			}

			targetFlag.pointValue -= deltaThisFrame;
			if (targetFlag.teamId == 1) {
				teamOneStageSoftDamage = targetFlag.pointValue;
				teamOneStageProgress -= deltaThisFrame;
				if (teamOneStageProgress <= 0f) {
					targetFlag.StopDepositing();
					OnWin(opposingFlag.teamId);
				}
			} else if (targetFlag.teamId == 2) {
				teamTwoStageSoftDamage = targetFlag.pointValue;
				teamTwoStageProgress -= deltaThisFrame;
				if (teamTwoStageProgress <= 0f) {
					targetFlag.StopDepositing();
					OnWin(opposingFlag.teamId);
				}
			}

			BroadcastNewProgressValues();
		}
	}
	
	void CheckForFlagSoaking() {
		CheckFlagSoak(activeTeamOneFlag);
		CheckFlagSoak(activeTeamTwoFlag);
	}
	
	void CheckFlagSoak(Flag targetFlag) {
		// If the flag should be able to soak...
		if (targetFlag.currentStatus == Flag.status.held && targetFlag.stage != 3){
			// if the point value is greater than max, then set the value back to max
			if (targetFlag.pointValue > maxDataFlagScoreValue){
				targetFlag.pointValue = maxDataFlagScoreValue;
				if (targetFlag.isSoaking) targetFlag.StopSoaking();
			}
		
			// if the point value is at max, stop soaking
			if (targetFlag.pointValue == maxDataFlagScoreValue){
				if (targetFlag.isSoaking) targetFlag.StopSoaking();
				// is this flag close enough to its stand?
				if (Vector3.Distance(targetFlag.transform.position, targetFlag.standPos) < maxSoakDistance){
					targetFlag.canSoak = true;
				} else {
					targetFlag.canSoak = false;
				}
			} else {
				if (Vector3.Distance(targetFlag.transform.position, targetFlag.standPos) < maxSoakDistance){
					targetFlag.canSoak = true;
					if (targetFlag.teamId == 1) {
						if (targetFlag.pointValue > teamOneStageProgress){  // if your team has dropped below the flag's value, we should stop the flag from soaking
							if (targetFlag.isSoaking) targetFlag.StopSoaking();
						} else {  // otherwise let the flag soak
							float deltaThisFrame = ((maxDataFlagScoreValue - dataFlagScoreValue)/ timeToSoakMax) * Time.deltaTime;
							targetFlag.pointValue += deltaThisFrame;
							BroadcastNewProgressValues();
							if (!targetFlag.isSoaking) targetFlag.StartSoaking();
						}
					} else if (targetFlag.teamId == 2) {
						if (targetFlag.pointValue > teamTwoStageProgress){  // if your team has dropped below the flag's value, we should stop the flag from soaking
							if (targetFlag.isSoaking) targetFlag.StopSoaking();
						} else {  // otherwise let the flag soak		
							float deltaThisFrame = ((maxDataFlagScoreValue - dataFlagScoreValue)/ timeToSoakMax) * Time.deltaTime;
							targetFlag.pointValue += deltaThisFrame;
							BroadcastNewProgressValues();
							if (!targetFlag.isSoaking) targetFlag.StartSoaking();
						}
					} else {
						Debug.LogError("Invalid team id");
					}				
				} else {
					targetFlag.canSoak = false;
					if (targetFlag.isSoaking) targetFlag.StopSoaking();
				}
			}
		}		
	}
	
	void ChangeToNextChallenge()
	{
		List<NetworkTrafficManager.ClientInfo> sortedClients = new List<NetworkTrafficManager.ClientInfo>(NetworkTrafficManager.connectedClients);
		sortedClients.Sort();
		string alertString = "Time Over.";
		for (int i=0; i<Mathf.Min(3, sortedClients.Count); i++)  // Display top 3 racers
		{
			// If they didn't finish last, display them
			if (sortedClients[i].raceTime != 9999)
			{
				if (i == 0)  // 1st place
					alertString += " 1st: " + sortedClients[i].pilotName;
				else if (i == 1)  // 2nd place
					alertString += ", 2nd: " + sortedClients[i].pilotName;
				else if (i == 2)  // 3rd place
					alertString += ", 3rd: " + sortedClients[i].pilotName;
			}
		}

		GlobalAlert(alertString);
		NetworkTrafficManager.QueueRPCUpdateForClients(0,"EventNotification",NetworkSerializer.sString(alertString));

		currentServerChallenge++;
		if (currentServerChallenge > onlineChallenges.Count-1) {
		    currentServerChallenge = 0;
		}
		if (onlineChallenges.Count < 1) {
			Debug.LogError("No challenges to load");
			return;
		}
		
		NetworkTrafficManager.ResetScores();
		menuMgr.UpdateScores();
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "EnableChallengeModeByname", NetworkSerializer.sString(onlineChallenges[currentServerChallenge].challengeName) );
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString("Challenge changed to "+onlineChallenges[currentServerChallenge].challengeName) );
		challengeTimer = ConfigManager.ReadFloat("Server","ChallengeTimer");
	}

	void Update() {
		_currentGameState = currentGameState;
		if (currentGameState == GameState.game) {    // this is the main part of the match. 
			UpdateFlagPositions();
			if (UDPManager.isServer == true) {
				gameTimer -= Time.deltaTime;
				team1StageTimer += Time.deltaTime;
				team2StageTimer += Time.deltaTime;
				int timerInt = (int)gameTimer;
				int seconds = timerInt % 60;
				int minutes = timerInt / 60;
				string timerString = minutes.ToString("00") + ":" + seconds.ToString("00");

				if (gameTimer <= 0) {				
					GameTimeOut();
				}
				AutoTick();
				CheckStages();
				CheckForFlagSoaking();
				CheckForFinalFlagDepositing();
			}
		} else if (currentGameState == GameState.intermission) {
			if (UDPManager.isServer == true){
				if (endlessIntermission == false){
					gameTimer -= Time.deltaTime;

					int timerInt = (int)gameTimer;
					int seconds = timerInt % 60;
					int minutes = timerInt / 60;
					string timerString = minutes.ToString("00") + ":" + seconds.ToString("00");

					if (gameTimer <= 0) {
						if (_players.Count >= ConfigManager.ReadInt("Server", "MinimumPlayersToAutoStart")) {
							AttemptToBeginMatch();
						} else {
							gameTimer = 60;  // wait another minute before checking again
						}
					}
					intermissionTimerUpdateTimer += Time.deltaTime;
					if (intermissionTimerUpdateTimer > 1) {
						intermissionTimerUpdateTimer = 0;
						BroadcastNewProgressValues();
					}
				}
				
				if (challengeMgr != null){
					challengeTimer-=Time.deltaTime;		
					
					if (challengeTimer <= 0){
						ChangeToNextChallenge();	
					}
				}

			}else if (UDPManager.isServer == false){
				if (inputReadyUp == true){
					_localPlayerMgr.ToggleReadyStatus();
				}
			}
		}
	}
	
	void UpdateFlagPositions() {
		if (teamOneStage == TeamStage.stage1) {
			currentFlagPosition_team1 = teamOneFlag_stage1.rendererT.transform.position;
		} else if (teamOneStage == TeamStage.stage2) {
			currentFlagPosition_team1 = teamOneFlag_stage2.rendererT.transform.position;		
		} else if (teamOneStage == TeamStage.stage3) {
			currentFlagPosition_team1 = teamOneFlag_stage3.rendererT.transform.position;
		}
		
		if (teamTwoStage == TeamStage.stage1) {
			currentFlagPosition_team2 = teamTwoFlag_stage1.rendererT.transform.position;
		} else if (teamTwoStage == TeamStage.stage2) {
			currentFlagPosition_team2 = teamTwoFlag_stage2.rendererT.transform.position;		
		} else if (teamTwoStage == TeamStage.stage3) {
			currentFlagPosition_team2 = teamTwoFlag_stage3.rendererT.transform.position;
		}
	}
	
	void AutoTick()
	{				
		if (teamOneStage != TeamStage.stage3) {
			float deadline = 0f;
			if (teamOneStage == TeamStage.stage1) {
				deadline = stageOneDeadlineSeconds;
			} else if (teamOneStage == TeamStage.stage2) {
				deadline = stageTwoDeadlineSeconds;
			}
			
			float timeRemaining = gameTimer - deadline;
			float tickRate = (teamOneStageProgress/timeRemaining) * Time.deltaTime;
			if (activeTeamOneFlag.currentStatus == Flag.status.home) {  // no autotick while some has the flag
				if (acceleratedProgress)
					teamOneStageProgress -= Time.deltaTime/8f;
				else
					teamOneStageProgress -= tickRate;
			}
			
			if (PlayerManager.localPlayerTeam == 0) {
				friendlyStageProgressBar.material.SetFloat("_Progress", teamOneStageProgress);
				friendlyStageProgressBar.material.SetFloat("_SoftProgress", teamOneStageSoftDamage);
			} else if (PlayerManager.localPlayerTeam == 1) {
				friendlyStageProgressBar.material.SetFloat("_Progress", teamOneStageProgress);
				friendlyStageProgressBar.material.SetFloat("_SoftProgress", teamOneStageSoftDamage);
			} else {
				enemyStageProgressBar.material.SetFloat("_Progress", teamOneStageProgress);
				enemyStageProgressBar.material.SetFloat("_SoftProgress", teamOneStageSoftDamage);
			}
		}
		
		if (teamTwoStage != TeamStage.stage3) {
			float deadline = 0f;
			if (teamTwoStage == TeamStage.stage1) {
				deadline = stageOneDeadlineSeconds;
			} else if (teamTwoStage == TeamStage.stage2) {
				deadline = stageTwoDeadlineSeconds;
			}
			float timeRemaining = gameTimer - deadline;
			float tickRate = (teamTwoStageProgress/timeRemaining) * Time.deltaTime;
			
			if (tickRate < 0)
				ConsoleLog.Instance.Log("AutotickRate: " + tickRate + " gameTimer: " + gameTimer + " deadline: " + deadline);
			
			if (activeTeamTwoFlag.currentStatus == Flag.status.home){  // no autotick while some has the flag
				if (acceleratedProgress)
					teamTwoStageProgress -= Time.deltaTime/8f;
				else
					teamTwoStageProgress -= tickRate;
			}
			if (PlayerManager.localPlayerTeam == 0) {
				enemyStageProgressBar.material.SetFloat("_Progress", teamTwoStageProgress);
				enemyStageProgressBar.material.SetFloat("_SoftProgress", teamTwoStageSoftDamage);
			} else if (PlayerManager.localPlayerTeam == 2) {
				friendlyStageProgressBar.material.SetFloat("_Progress", teamTwoStageProgress);
				friendlyStageProgressBar.material.SetFloat("_SoftProgress", teamTwoStageSoftDamage);
			} else {
				enemyStageProgressBar.material.SetFloat("_Progress", teamTwoStageProgress);
				enemyStageProgressBar.material.SetFloat("_SoftProgress", teamTwoStageSoftDamage);
			}
		}
		
		progressBroadcastTimer += Time.deltaTime;
		if (progressBroadcastTimer > progressBroadcastFrequency) {
			BroadcastNewProgressValues();
			progressBroadcastTimer = 0f;
		}
	}
	
	void CheckStages()
	{
		if (teamOneStage != TeamStage.stage3 && teamOneStageProgress <= 0f && activeTeamOneFlag.currentStatus == Flag.status.home ) {
			if (teamOneStage == TeamStage.stage1){
				BroadcastAdvanceToStage2(1);
			} else if (teamOneStage == TeamStage.stage2){
				BroadcastAdvanceToStage3(1);
			} 
		}
		
		if (teamTwoStage != TeamStage.stage3 && teamTwoStageProgress <= 0f && activeTeamTwoFlag.currentStatus == Flag.status.home ) {
			if (teamTwoStage == TeamStage.stage1){
				BroadcastAdvanceToStage2(2);
			} else if (teamTwoStage == TeamStage.stage2){
				BroadcastAdvanceToStage3(2);
			}
		}
	}
	
	void BroadcastAdvanceToStage2(int teamId) {
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "ToAdv2", NetworkSerializer.sInt(teamId));
		AdvanceToStage2(teamId);
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString("Primary firewall for team " + teamId + " breached"));
	}
	
	void BroadcastAdvanceToStage3(int teamId) {		
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "ToAdv3", NetworkSerializer.sInt(teamId));
		AdvanceToStage3(teamId);
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString("Secondary firewall for team " + teamId + " breached"));
	}
	
	public void ToAdv1(byte[] teamIdBytes) {
		int teamId = NetworkSerializer.dInt(teamIdBytes);
		AdvanceToStage1(teamId);
	}
	
	public void ToAdv2(byte[] teamIdBytes) {
		int teamId = NetworkSerializer.dInt(teamIdBytes);
		AdvanceToStage2(teamId);
	}
	
	public void ToAdv3(byte[] teamIdBytes) {
		int teamId = NetworkSerializer.dInt(teamIdBytes);
		AdvanceToStage3(teamId);
	}
	
	public void SetStageIcons() {
		if (challengeMgr != null) return;

		if (PlayerManager.localPlayerTeam == 1) {
			hudMgr.SetTeamStage(true, teamOneStage);
			hudMgr.SetTeamStage(false, teamTwoStage);
		} else if (PlayerManager.localPlayerTeam == 2) {
			hudMgr.SetTeamStage(false, teamOneStage);
			hudMgr.SetTeamStage(true, teamTwoStage);
		}
	}

	public void SetFlagStatusTexts() {		
		teamOneFlag_stage1.UpdateStatusText();
		teamOneFlag_stage2.UpdateStatusText();
		teamOneFlag_stage3.UpdateStatusText();
		teamTwoFlag_stage1.UpdateStatusText();
		teamTwoFlag_stage2.UpdateStatusText();
		teamTwoFlag_stage3.UpdateStatusText();
	}
	
	public void SetSpawnProtectionTrigger(bool shouldBeTrigger)
	{
		for (int s=0; s<spawnProtectionColliders.Length; s++)
			spawnProtectionColliders[s].isTrigger = shouldBeTrigger;
	}
	
	public void ToggleChallengeMode() {
		if (UDPManager.isServer == true) {
			if (challengeMgr == null)
			{
				if (currentGameState == GameState.intermission){					
					if (challengeMgr == null){
						EnableChallengeIntermission();
					} else {
						DisableChallengeMode();
					}
				}				
			} else {
				DisableChallengeMode();
			}
		} else if (UDPManager.isServer == false) {
			NetworkTrafficManager.QueueLocalRPCUpdate(0, "AdminToggleChallengeMode", true);
		}
	}
	
	public void ToggleSpawnProtection(bool newState) {
		stageOneProtectionTeam1.SetActive(newState);
		stageOneProtectionTeam2.SetActive(newState);

		stageTwoProtectionTeam1.SetActive(newState);
		stageTwoProtectionTeam2.SetActive(newState);
	}
	
	void CheckForTestChallenge()
	{
		Challenge testChallenge = (Challenge)FindObjectOfType(typeof(Challenge));
		
		if(testChallenge != null)
		{	
			EnableChallengeMode(testChallenge);
			Destroy(testChallenge.gameObject);
		}
	}
	
	public int GetLocalPlayerFlagStage()
	{
		if (_localPlayerMgr.team == 1)
			return activeTeamOneFlag.stage;
		else if (_localPlayerMgr.team == 2)
			return activeTeamTwoFlag.stage;
		else
			return -1;
	}
	
	public void EnableChallengeIntermission() 
	{
		if (challengeMgr == null)
		{
			if (UDPManager.isServer == true){
				currentServerChallenge++;
				if (currentServerChallenge > onlineChallenges.Count-1) {
					currentServerChallenge = 0;
				}
				if (onlineChallenges.Count < 1) {
					Debug.LogError("No challenges to load");
					return;
				}
				NetworkTrafficManager.ResetScores();
				menuMgr.UpdateScores();
				NetworkTrafficManager.QueueRPCUpdateForClients(0, "EnableChallengeModeByname", NetworkSerializer.sString(onlineChallenges[currentServerChallenge].challengeName) );
				NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString("Challenge Mode Enabled"));
				NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString(onlineChallenges[currentServerChallenge].challengeName));			
				
			}
			GameObject gObj = Instantiate(challengeMgrPrefab, Vector3.zero, Quaternion.identity) as GameObject;    // create new if we are a server/challenge intermission or challenge mode server
			challengeMgr = gObj.GetComponent<ChallengeManager>();			
		}
		else
		{
			return;
		}	
	}
	

	public void OnReceivedPersonalBest(LeaderboardManager.LeaderboardEntry myEntry) {
		if (myEntry.scoreString == string.Empty)
			myEntry.scoreString = "--:--:---";
		
		hudMgr.Challenge_UpdateMyBestTime(myEntry.scoreString);

	}
	
	public void OnReceivedNextBest(LeaderboardManager.LeaderboardEntry myEntry) {
		if (myEntry.scoreString == string.Empty)
			myEntry.scoreString = "--:--:---";
		
		hudMgr.Challenge_UpdateNextBestTime(myEntry);
	}
		
	public void UpdatePersonalBestDisplay() {
		hudMgr.Challenge_UpdateMyBestTime("--:--:---");
		LeaderboardManager.ReadScore(challengeMgr.currentChallenge.GetLeaderboardName(),Sys.accountId, OnReceivedPersonalBest, false);
		LeaderboardManager.ReadScore(challengeMgr.currentChallenge.GetLeaderboardName(), Sys.accountId, OnReceivedNextBest, true);
	}
	
	
	public void EnableChallengeModeByname(byte[] challengeNameBytes) {
		string challengeName = NetworkSerializer.dString(challengeNameBytes);
		
		if (challengeMgr != null)
		{
			DisableChallengeMode(false);
		}
		
		for (int i=0; i<menuMgr.challenges.Count; i++) {
			if (menuMgr.challenges[i].challengeName == challengeName)
			{
				EnableChallengeMode(menuMgr.challenges[i]);
			}
		}
		
		UpdatePersonalBestDisplay();
	}

	public void ToggleOtherPlayerColliders(bool newVal) {
		if (UDPManager.isServer == true) {
			for (int i=0; i < _players.Count; i++) {
				Collider pCollider =_players[i].physicalCollider;
				_players[i].hitbox.collider.enabled = newVal;
				pCollider.enabled = newVal;
			}
			
		} else {
			for (int i=0; i < _players.Count; i++) {						
				if (_localPlayerMgr != null)
					if (_localPlayerMgr != _players[i]) {			
						if (_players[i].team == _localPlayerMgr.team ) {
							Collider pCollider =_players[i].physicalCollider;
							_players[i].hitbox.collider.enabled = false;
							pCollider.enabled = false;
						} else {
							Collider pCollider =_players[i].physicalCollider;
							_players[i].hitbox.collider.enabled = newVal;
							pCollider.enabled = newVal;
						}
						_players[i].isPainted = !newVal;
					}
			}
		}
	}
	
	public void SetChallengeTimeLabels(){
		
	}

	public void EnableChallengeMode(Challenge newChallenge)
	{
		if (challengeMgr == null) {		
			ToggleOtherPlayerColliders(false);
			ToggleSpawnProtection(false);
			GameObject gObj = Instantiate(challengeMgrPrefab, Vector3.zero, Quaternion.identity) as GameObject;  // create new if we are a server/challenge intermission or challenge mode server
			challengeMgr = gObj.GetComponent<ChallengeManager>();
			challengeMgr.challengePrefab = newChallenge.gameObject;
				
			challengeMgr.Initialize();
			hudMgr.Challenge_ToggleChallengeHUD(true);
			UpdatePersonalBestDisplay();
			hudMgr.Challenge_UpdateCurrentChallengeInfo(challengeMgr.currentChallenge.challengeName,-1);
		}
	}

	// The form the server's "DisableChallengeMode" RPC reaches on clients (a message without an argument).
	public void DisableChallengeMode() { DisableChallengeMode(false); }

	public void DisableChallengeMode(bool locally=false)
	{
		if (UDPManager.isServer == true && !locally) {
			NetworkTrafficManager.QueueRPCUpdateForClients(0, "DisableChallengeMode");
			NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString("Challenge Mode Disabled"));
		}

		hudMgr.Challenge_ToggleChallengeHUD(false);
		ToggleOtherPlayerColliders(true);
		hudMgr.speedDeltaIndicator.gameObject.SetActive(false);
		ToggleSpawnProtection(true);		
		if (challengeMgr != null) {
			Destroy(challengeMgr.gameObject);
		}		
		challengeMgr = null;
	}

	void AdvanceToStage1(int teamId) {
		Debug.Log("Advancing to stage 1 for team: " + teamId);
		if (teamId == 1) {
			team1StageTimer = 0;
			teamOneFlag_stage1.Activate();
			teamOneFlag_stage2.Deactivate();
			teamOneFlag_stage3.Deactivate();
			teamOneStageProgress = 1;
			teamOneStage = TeamStage.stage1;
			currentFlagStandPosition_team1 = teamOneFlag_stage1.standPos;
			teamOneStageSoftDamage = 0f;
			activeTeamOneFlag = teamOneFlag_stage1;
			stageOneProtectionTeam1.SetActive(true);
			currentFlagStatusDetailTeam1 = string.Empty;
			currentFlagStatusTeam1 = homeFlagStatusString;
		} else if (teamId == 2) {
			team2StageTimer = 0;
			teamTwoFlag_stage1.Activate();
			teamTwoFlag_stage2.Deactivate();
			teamTwoFlag_stage3.Deactivate();
			teamTwoStageProgress = 1;
			teamTwoStage = TeamStage.stage1;
			currentFlagStandPosition_team2 = teamTwoFlag_stage1.standPos;
			teamTwoStageSoftDamage = 0f;
			activeTeamTwoFlag = teamTwoFlag_stage1;
			stageOneProtectionTeam2.SetActive(true);
			currentFlagStatusDetailTeam2 = string.Empty;
			currentFlagStatusTeam2 = homeFlagStatusString;
		}
		
		if (PlayerManager.localPlayerTeam == 0) {
			if (teamId == 1) {
				friendlyStageIndicator.material.mainTexture = stageOneIcon;
			} else if (teamId == 2) {
				enemyStageIndicator.material.mainTexture = stageOneIcon;
			}
		} else {
			if (teamId == PlayerManager.localPlayerTeam) {
				friendlyStageIndicator.material.mainTexture = stageOneIcon;
			} else {
				enemyStageIndicator.material.mainTexture = stageOneIcon;
				_localPlayerMgr.SendMessage("CheckForFlag");
			}
		}
		hudMgr.UpdateFlagStatusText();
		SetStageIcons();
	}
	
	void AdvanceToStage2(int teamId) {
		Debug.Log("Advancing to stage 2 for team: " + teamId);
		if (teamId == 1) {
			team1StageOneTime = team1StageTimer;
			team1StageTimer = 0;
			teamOneFlag_stage1.Deactivate();
			teamOneFlag_stage2.Activate();
			teamOneFlag_stage3.Deactivate();
			teamOneStageProgress = 1;
			teamOneStage = TeamStage.stage2;
			currentFlagStandPosition_team1 = teamOneFlag_stage2.standPos;
			teamOneStageSoftDamage = 0f;
			activeTeamOneFlag = teamOneFlag_stage2;
			stageOneProtectionTeam1.SetActive(false);
			currentFlagStatusDetailTeam1 = string.Empty;
			currentFlagStatusTeam1 = homeFlagStatusString;
		} else if (teamId == 2) {
			team2StageOneTime = team2StageTimer;
			team2StageTimer = 0;
			teamTwoFlag_stage1.Deactivate();
			teamTwoFlag_stage2.Activate();
			teamTwoFlag_stage3.Deactivate();
			teamTwoStageProgress = 1;
			teamTwoStage = TeamStage.stage2;
			currentFlagStandPosition_team2 = teamTwoFlag_stage2.standPos;
			teamTwoStageSoftDamage = 0f;
			activeTeamTwoFlag = teamTwoFlag_stage2;
			stageOneProtectionTeam2.SetActive(false);
			currentFlagStatusDetailTeam2 = string.Empty;
			currentFlagStatusTeam2 = homeFlagStatusString;
		}
		
		if (PlayerManager.localPlayerTeam == 0) {
		
			if (teamId == 1) {
				friendlyStageIndicator.material.mainTexture = stageTwoIcon;
				hudMgr.AdvanceStageBars(true);
			} else if (teamId == 2) {
				enemyStageIndicator.material.mainTexture = stageTwoIcon;
				hudMgr.AdvanceStageBars(false);
			}
		} else {
			if (teamId == PlayerManager.localPlayerTeam) {
				friendlyStageIndicator.material.mainTexture = stageTwoIcon;
				hudMgr.AdvanceStageBars(true);
				hudMgr.SetCenterNofication("Your team's Primary Firewall has been breached!", stageAdvanceNotificationDuration);
				hudMgr.AddAlert("The <color=#ENEMY>enemy</color> has breached our <color=#FRIENDLY>Primary Firewall</color>!");
				matchAudioMgr.QueueNoticeSound(matchAudioMgr.enemyTeamBrokeFirstFirewallNoticeSfx);
			} else {
				enemyStageIndicator.material.mainTexture = stageTwoIcon;
				hudMgr.AdvanceStageBars(false);
				hudMgr.SetCenterNofication("We've broken through the Enemy's Primary Firewall!", stageAdvanceNotificationDuration);
				hudMgr.AddAlert("<color=#FRIENDLY>Our team</color> has breached the enemy's <color=#ENEMY>Primary Firewall</color>!");
				_localPlayerMgr.SendMessage("CheckForFlag");
				matchAudioMgr.QueueNoticeSound(matchAudioMgr.yourTeamBrokeFirstFirewallNoticeSfx);
			}
		}
		hudMgr.UpdateFlagStatusText();
	}
	
	public void OnUpdateDetail(byte[] newDetailBytes) {
		string newDetail = NetworkSerializer.dString(newDetailBytes);
		int teamId = int.Parse(newDetail.Substring(0,1));
		string detailString = newDetail.Substring(1);
		if (teamId == 1) {
			currentFlagStatusDetailTeam1 = detailString;
		} else if (teamId == 2) {
			currentFlagStatusDetailTeam2 = detailString;
		}
		hudMgr.UpdateFlagStatusText();
	}
	
	void AdvanceToStage3(int teamId) {
		Debug.Log("Advancing to stage 3 for team: " + teamId);

		if (teamId == 1) {
			team1StageTwoTime = team1StageTimer;
			team1StageTimer = 0;
			teamOneFlag_stage1.Deactivate();
			teamOneFlag_stage2.Deactivate();
			teamOneFlag_stage3.Activate();
			teamOneStageProgress = 1;
			teamOneStage = TeamStage.stage3;
			currentFlagStandPosition_team1 = teamOneFlag_stage3.standPos;
			heldFinalDataTickRateTeam1 = heldDataTickRate / 5;
			teamOneStageSoftDamage  = 0f;
			activeTeamOneFlag = teamOneFlag_stage3;
			stageOneProtectionTeam1.SetActive(false);
			currentFlagStatusDetailTeam1 = string.Empty;
			currentFlagStatusTeam1 = homeFlagStatusString;
		} else if (teamId == 2) {
			team2StageTwoTime = team2StageTimer;
			team2StageTimer = 0;
			teamTwoFlag_stage1.Deactivate();
			teamTwoFlag_stage2.Deactivate();
			teamTwoFlag_stage3.Activate();
			teamTwoStageProgress = 1;
			teamTwoStage = TeamStage.stage3;
			currentFlagStandPosition_team2 = teamTwoFlag_stage3.standPos;
			heldFinalDataTickRateTeam2 = heldDataTickRate / 5;
			teamTwoStageSoftDamage = 0f;
			activeTeamTwoFlag = teamTwoFlag_stage3;
			stageOneProtectionTeam2.SetActive(false);
			currentFlagStatusDetailTeam2 = string.Empty;
			currentFlagStatusTeam2 = homeFlagStatusString;
		}
		
		if (PlayerManager.localPlayerTeam == 0) {
			if (teamId == 1) {
				friendlyStageIndicator.material.mainTexture = stageThreeIcon;
				friendlyStageProgressBar.material.SetFloat("_Progress", teamOneStageProgress);
				friendlyStageProgressBar.material.SetFloat("_SoftProgress", teamOneStageSoftDamage);				
			} else if (teamId == 2) {
				enemyStageIndicator.material.mainTexture = stageThreeIcon;
				enemyStageProgressBar.material.SetFloat("_Progress", teamTwoStageProgress);
				enemyStageProgressBar.material.SetFloat("_SoftProgress", teamTwoStageSoftDamage);
			}
		} else {
			if (teamId == PlayerManager.localPlayerTeam) {
				friendlyStageIndicator.material.mainTexture = stageThreeIcon;
				hudMgr.AdvanceStageBars(true);
				hudMgr.SetCenterNofication("Your team's Backup Firewall has been breached!\nYour final flag is exposed!", stageAdvanceNotificationDuration);			
				hudMgr.AddAlert("The <color=#ENEMY>enemy</color> has breached our <color=#FRIENDLY>Backup Firewall</color>!");				
				matchAudioMgr.QueueNoticeSound(matchAudioMgr.enemyTeamBrokeSecondFirewallNoticeSfx);
			} else {
				enemyStageIndicator.material.mainTexture = stageThreeIcon;
				hudMgr.AdvanceStageBars(false);
				hudMgr.SetCenterNofication("We've broken through the Enemy's Backup Firewall!\nCapture their final flag!", stageAdvanceNotificationDuration);			
				hudMgr.AddAlert("<color=#FRIENDLY>Our team</color> has breached the enemy's <color=#ENEMY>Backup Firewall</color>!");			
				_localPlayerMgr.SendMessage("CheckForFlag");
				matchAudioMgr.QueueNoticeSound(matchAudioMgr.yourTeamBrokeSecondFirewallNoticeSfx);
			}
			
			if (PlayerManager.localPlayerTeam == 1) {
				friendlyStageProgressBar.material.SetFloat("_Progress", teamOneStageProgress);
				friendlyStageProgressBar.material.SetFloat("_SoftProgress", teamOneStageSoftDamage);
			} else {
				enemyStageProgressBar.material.SetFloat("_Progress", teamOneStageProgress);
				enemyStageProgressBar.material.SetFloat("_SoftProgress", teamOneStageSoftDamage);
			}
			
			if (PlayerManager.localPlayerTeam == 2) {
				friendlyStageProgressBar.material.SetFloat("_Progress", teamTwoStageProgress);
				friendlyStageProgressBar.material.SetFloat("_SoftProgress", teamTwoStageSoftDamage);
			} else {
				enemyStageProgressBar.material.SetFloat("_Progress", teamTwoStageProgress);
				enemyStageProgressBar.material.SetFloat("_SoftProgress", teamTwoStageSoftDamage);
			}
		}
		hudMgr.UpdateFlagStatusText();
	}
	
	#region Static functions
	public static void AddPlayer(PlayerManager newPlayer) {
		if (!_players.Contains(newPlayer)) {
			_players.Add(newPlayer);
		}
				
		if (!_damageables.Contains(newPlayer)) {						
			_damageables.Add(newPlayer);		
		}
	}
	
	public static void RemovePlayer(GameObject playerToRemove) {
		int dIndex = _damageables.IndexOf(playerToRemove.GetComponent<Damageable>());
		if (dIndex == -1) {
			return;
		}
		
		_players.Remove(playerToRemove.GetComponent<PlayerManager>());
		_damageables.Remove(playerToRemove.GetComponent<Damageable>());
	}
	
	public static void AddNonPlayerDamageable(Damageable newPlayer) {
		_damageables.Add(newPlayer);
	}
	
	public static void RemoveNonPlayerDamageable(Damageable playerToRemove) {
		_damageables.Remove(playerToRemove.GetComponent<Damageable>());
	}
	#endregion
	
	#region Team & Score Management
	public void OnClientRequestTeam(byte[] teamRequestBytes) {
		Vector3 teamRequest = NetworkSerializer.dVector3(teamRequestBytes);
		int networkId = (int)teamRequest.x;
		int requestedTeam = (int)teamRequest.y;
		Transform player = NetworkTrafficManager.FindNetTransform(networkId);
		if (player == null) return;
		PlayerManager playerMgr = player.gameObject.GetComponent<PlayerManager>();
		
		int teamOneCount = 0;
		int teamTwoCount = 0;
		for (int i = 0; i < _players.Count; i++) {			
			int tempTeam = _players[i].playerTeam;
			if (tempTeam == 1) {
				teamOneCount++;
			} else if ( tempTeam == 2) {
				teamTwoCount++;				
			} else if ( tempTeam != 0) {
				Debug.LogWarning("We have player on team: " + tempTeam);
			}
		}

		if (requestedTeam == 0) {  // Auto Assign		
			if(teamOneCount > teamTwoCount)
			{
				NetworkTrafficManager.QueueRPCUpdateForClients(networkId, "SetTeamFromServer", NetworkSerializer.sInt(2));
				SetPlayerTeam(playerMgr, 2);
			}
			else if(teamOneCount < teamTwoCount)
			{
				NetworkTrafficManager.QueueRPCUpdateForClients(networkId, "SetTeamFromServer", NetworkSerializer.sInt(1));
				SetPlayerTeam(playerMgr, 1);
			}
			else
			{
				if (currentGameState == GameState.intermission)
				{
					if (teamOneScoreTotal > teamTwoScoreTotal) {
						NetworkTrafficManager.QueueRPCUpdateForClients(networkId, "SetTeamFromServer", NetworkSerializer.sInt(2));
						SetPlayerTeam(playerMgr, 2);
					}
					else {
						NetworkTrafficManager.QueueRPCUpdateForClients(networkId, "SetTeamFromServer", NetworkSerializer.sInt(1));
						SetPlayerTeam(playerMgr, 1);
					}
				}
				else if (currentGameState == GameState.game) {
					if (teamOneStage == teamTwoStage) {
						if (teamOneStageProgress > teamTwoStageProgress) {
							NetworkTrafficManager.QueueRPCUpdateForClients(networkId, "SetTeamFromServer", NetworkSerializer.sInt(2));
							SetPlayerTeam(playerMgr, 2);
						} else {
							NetworkTrafficManager.QueueRPCUpdateForClients(networkId, "SetTeamFromServer", NetworkSerializer.sInt(1));
							SetPlayerTeam(playerMgr, 1);
						}
					} else if (teamOneStage > teamTwoStage) {
						// set to team one...
						NetworkTrafficManager.QueueRPCUpdateForClients(networkId, "SetTeamFromServer", NetworkSerializer.sInt(1));
						SetPlayerTeam(playerMgr, 1);
					} else {
						// set to team two...
						NetworkTrafficManager.QueueRPCUpdateForClients(networkId, "SetTeamFromServer", NetworkSerializer.sInt(2));
						SetPlayerTeam(playerMgr, 2);
					}
				}	
			}
			
		} else if (requestedTeam == 1 && teamOneCount < 5) {				
			NetworkTrafficManager.QueueRPCUpdateForClients(networkId, "SetTeamFromServer", NetworkSerializer.sInt(1));
			SetPlayerTeam(playerMgr, 1);
		} else if (requestedTeam == 2 && teamTwoCount < 5) {
			NetworkTrafficManager.QueueRPCUpdateForClients(networkId, "SetTeamFromServer", NetworkSerializer.sInt(2));
			SetPlayerTeam(playerMgr, 2);
		} else {
			Debug.Log("Team requested is full");
		}
	}
	
	void SetPlayerTeam(PlayerManager targetPlayerMgr, int newTeam) {
		
		targetPlayerMgr.SetTeam(newTeam);
		
		NetworkTrafficManager.GetClientFromOwner(targetPlayerMgr.netSyncer.owner).team = newTeam;
		gameObject.SendMessage("UpdateScores");
		string playerTeamChanged = targetPlayerMgr.pilotName + " joined team " + newTeam;
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString(playerTeamChanged));
		
	}
	#endregion
	
	public class CumulativeScoreData {
		public int totalScore = 0;
		public int totalGames = 0;	
		public string playerName = "n/a";
		public int playerId = -1;
		public int lastUpdatedId = -1;
		
		public float averageScore { 
			get {  return (float)totalScore / (float)totalGames; }
		}
	}
}
