/*
 * Runs a timed gate course for the local player. Initialize spawns the challenge prefab, swaps its
 * placeholder gates and drones for fresh prefab instances and links itself to the player. Gates
 * report hits through ReportGate: the start gate begins a run, each checkpoint stores a split time
 * and advances currentChallenge.currentActiveGate, and the end gate calls FinishChallenge. Update
 * advances challengeTimer while the status is active and aims the waypoint pointer.
 * InitializeGates shares the status and active index with all of these: it sets the status to
 * idle, sets the index to 0 and lights only gate 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChallengeManager : MonoBehaviour
{   
    public PlayerManager player;
    public Challenge currentChallenge;
    
    public GameObject challengePrefab;
    
    public AudioClip startSfx, checkpointSfx, finishSfx, errorSfx;

    /// <summary>
    /// Starts at positive infinity so the first finished run is always faster. ReportGate checks
    /// for infinity to tell whether an earlier run exists to compare splits against.
    /// </summary>
    float sessionBest = float.PositiveInfinity;
    /// <summary>
    /// The value -1 means a run has not started. On the first active frame Update raises any
    /// negative value to 0 before adding frame time.
    /// </summary>
    public float challengeTimer;
    
    public ChallengeStatus currentChallengeStatus;
	
	public enum ChallengeStatus
	{
	    idle, active
	}
    
    string recordsFilename;

    public MenuManager menuMgr;

    float sessionStartTime;

    /// <summary>
    /// Holds one timer value for each checkpoint passed in the current run, in gate order.
    /// FinishChallenge copies the reference into sessionBestCheckpointTimes when the run is the
    /// session's fastest, and ReportGate compares splits by the same list position.
    /// </summary>
    List<float> currentCheckpointTimes;
    List<float> sessionBestCheckpointTimes;
    public Transform waypointPointer;

    /// <summary>
    /// Is true while WaitForDrones is polling. TryToActivateNextGate returns early while it is set.
    /// StartChallenge clears it, which stops a running WaitForDrones from re-lighting a gate when
    /// it ends.
    /// </summary>
    bool waitingOnDrones;

    public GameObject gatePrefab;

    public GameObject dronePrefab;

    /// <summary>
    /// Waits one frame, then hides the three enemy and three friendly stage progress bars and
    /// clears both labels. Initialize performs the same reset immediately.
    /// </summary>
    IEnumerator DelayedBarHide()
    {
        yield return null;
        menuMgr.hudMgr.enemyStageProgressBar1.enabled = false;
        menuMgr.hudMgr.enemyStageProgressBar2.enabled = false;
        menuMgr.hudMgr.enemyStageProgressBar3.enabled = false;
        menuMgr.hudMgr.friendlyStageProgressBar1.enabled = false;
        menuMgr.hudMgr.friendlyStageProgressBar2.enabled = false;
        menuMgr.hudMgr.friendlyStageProgressBar3.enabled = false;
        menuMgr.hudMgr.friendlyStageProgressBarLabelText.text = string.Empty;
        menuMgr.hudMgr.enemyStageProgressBarLabelText.text = string.Empty;
    }

    /// <summary>
    /// Creates the challenge instance, so it must run before anything reads currentChallenge. Gates
    /// are rebuilt by SetUpGates before InitializeGates lights gate 0. If the order were reversed,
    /// the gates being destroyed would be activated instead of their replacements.
    /// </summary>
    public void Initialize()
    {
        menuMgr = GameObject.Find("_Manager").GetComponent<MenuManager>();
        
        menuMgr.hudMgr.enemyStageProgressBar1.enabled = false;
        menuMgr.hudMgr.enemyStageProgressBar2.enabled = false;
        menuMgr.hudMgr.enemyStageProgressBar3.enabled = false;
        menuMgr.hudMgr.friendlyStageProgressBar1.enabled = false;
        menuMgr.hudMgr.friendlyStageProgressBar2.enabled = false;
        menuMgr.hudMgr.friendlyStageProgressBar3.enabled = false;
        menuMgr.hudMgr.friendlyStageProgressBarLabelText.text = string.Empty;
        menuMgr.hudMgr.enemyStageProgressBarLabelText.text = string.Empty;
        
        
        GameObject c = Instantiate(challengePrefab, Vector3.zero, Quaternion.identity) as GameObject;
        currentChallenge = c.GetComponent<Challenge>();

        // The pointer is skipped when isServer is true. Otherwise it is fetched from the local
        // player and shown one frame later.
        if (UDPManager.isServer != true)
        {
            StartCoroutine(DelayedPointerActivation());
        }
        
        player = CombatManager._localPlayerMgr;

        SetUpGates();
        InitializeGates();
        
        SetUpDrones();

        player.challengeMgr = this;

        sessionBest = float.PositiveInfinity;

        // Only with isServer null and the local player mid-respawn is the respawn completed here.
        if (UDPManager.isServer == null && CombatManager._localPlayerMgr.isRespawning == true)
        {
            CombatManager._localPlayerMgr.ExecuteRespawn();
        }

        if (currentChallenge.guideURL != string.Empty)
        {
            StartCoroutine(SetUpGuideURL());
        }
    }

    /// <summary>
    /// Downloads the text at guideURL. The menu's guide link is updated only if the response
    /// contains "http"; any other response leaves the link as it was.
    /// </summary>
    IEnumerator SetUpGuideURL()
    {
        WWW guideWWW = new WWW(currentChallenge.guideURL);

        if (guideWWW == null)
        {
            yield break;
        }

        yield return guideWWW;

        string actualGuideURL = guideWWW.text;

        if (actualGuideURL.Contains("http") == true)
        {
            menuMgr.currentGuideURL = actualGuideURL;
        }
    }
    
    IEnumerator DelayedPointerActivation()
    {
        yield return null;
        waypointPointer = CombatManager._localPlayerMgr.waypointPointer;
        waypointPointer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Always destroys the spawned challenge instance. On clients it also clears the top alert,
    /// hides the player's pointer and blanks the guide link; the server returns before those steps.
    /// </summary>
    void OnDestroy()
    {
        if (currentChallenge != null)
        {
            Destroy(currentChallenge.gameObject);
        }

        if (UDPManager.isServer == true) return;
        menuMgr.hudMgr.RemoveTopAlert(0);
        player.waypointPointer.gameObject.SetActive(false);
        menuMgr.currentGuideURL = string.Empty;
    }

    void Update()
    {
        if (UDPManager.isServer == true) return;
        // Reset input is ignored while the player is respawning or the console panel is open, so
        // console typing cannot restart the run.
        if (CombatManager._localPlayerMgr.isRespawning == false && menuMgr.inputChallengeReset == true && menuMgr.UIConsolePanel.activeInHierarchy == false)
        {
            ResetChallengePlayer();
            menuMgr.dialogController.Hide();
        }

        if (UDPManager.isServer == null)
        {
            menuMgr.hudMgr.UpdateFlagStatusText();    
        }

        // isServer has three states here: null passes -1 as the second timer value, false passes
        // the combat manager's game timer, and true has already returned above.
        if (UDPManager.isServer == null)
        {
            menuMgr.hudMgr.Challenge_UpdateMainTimer(challengeTimer, -1f);
        }
        else if (UDPManager.isServer == false)
        {
            menuMgr.hudMgr.Challenge_UpdateMainTimer(challengeTimer, menuMgr.combatMgr.gameTimer);
        }

        if (currentChallengeStatus == ChallengeStatus.active)
        {
            // This clamp makes the run count from 0. For example, a timer of -1 with a frame time
            // of 0.016 becomes 0 and then 0.016.
            if (challengeTimer < 0)
            {
                challengeTimer = 0f;
            }
            
            challengeTimer += Time.deltaTime;

            // Half the gate's scale magnitude serves as its radius. A gate scaled (2,2,2) has a
            // magnitude of about 3.46, giving a range of about 1.73.
            float currentGateRange =
                currentChallenge.gates[currentChallenge.currentActiveGate].transform.localScale.magnitude / 2f;

            // Inside that range of the active gate, the pointer turns early toward the following
            // gate, provided one exists. At the last gate, or outside the range, it points at the
            // active gate.
            if ((currentChallenge.currentActiveGate + 1 < currentChallenge.gates.Count) && (Vector3.Distance(player.transform.position, currentChallenge.gates[currentChallenge.currentActiveGate].transform.position) < currentGateRange))
            {
                if (waypointPointer != null)
                {
                    waypointPointer.LookAt(currentChallenge.gates[currentChallenge.currentActiveGate+1].transform.position);
                }
            }
            else
            {
                if (waypointPointer != null)
                {
                    waypointPointer.LookAt(currentChallenge.gates[currentChallenge.currentActiveGate].transform.position);
                }
            }
        }
        else if (currentChallengeStatus == ChallengeStatus.idle)
        {
            // While idle the pointer targets gate 0, the gate a run starts from.
            if (waypointPointer != null)
            {
                waypointPointer.LookAt(currentChallenge.gates[0].transform.position);
            }
        }

    }

    /// <summary>
    /// Builds a per-session file name in the persistent data folder from the email field, with "@"
    /// replaced, and the current time. It then resets the session best and start time and enables
    /// the drones.
    /// </summary>
    public void InitializeChallenge()
    {
        string emailShortenedFilename = menuMgr.expoEmail.Replace("@", ".at.");
        recordsFilename = Application.persistentDataPath + "/" + emailShortenedFilename + "_" + Time.time + ".txt";

        sessionBest = float.PositiveInfinity;
        sessionStartTime = Time.time;
        
        EnableDrones();
    }

    void UpdateBestTime(float newBest)
    {
        sessionBest = newBest;
        // The PlayerPrefs key includes the challenge name, so each challenge keeps its own stored
        // best across sessions.
        PlayerPrefs.SetFloat("Challenge_" + currentChallenge.challengeName, newBest);
    }

    /// <summary>
    /// Puts the player back at the start, restores health, loadout and weapons, sets the run to
    /// idle and re-enables the drones.
    /// </summary>
    public void ResetChallengePlayer()
    {
        if (Sys.buildType == Sys.BuildType.server || Sys.buildType == Sys.BuildType.testServer) return; //only the headless server gets an early pass
        player.hasBeenManuallyMoved = true;

        // Without a spawn point, the player is placed at the challenge's start pose with half the
        // start speed along the aim direction; a start speed of 20 gives 10. DelayedGravityChange
        // then applies the same pose again a frame later.
        if (currentChallenge.spawnToUse == null)
        {
            GameObject.Find("_Manager").SendMessage("ToggleRespawnCam", false);
            player.transform.position = currentChallenge.startPosition;
            player.transform.eulerAngles = currentChallenge.startRotation;
            player.currentVelocity = (currentChallenge.startSpeed / 2f) * player.aimPivot.transform.forward.normalized;

            StartCoroutine(DelayedGravityChange());
        }
        else
        {

            currentChallenge.spawnToUse.Spawn(CombatManager._localPlayerMgr);
        }

        // Status idle and timer -1 make Update stop counting until the start gate is crossed
        // again.
        currentChallengeStatus = ChallengeStatus.idle;
        challengeTimer = -1f;
        
        player.ChallengeReset();
        
        player.currentHealth = 100;
        player.currentSoftDamage = 0f;
        player.currentSoftDamageRecoveryTime = 0f;
        player.RefreshHealthDisplay();
        menuMgr.hudMgr.RemoveTopAlert(0);

        if (currentChallenge.loadout != string.Empty)
        {
            player.loadoutMgr.SwitchLoadouts(currentChallenge.loadout);
        }
        
        player.weaponMgr.ResetWeapons();

        // InitializeGates runs one frame later. Until then the gates keep their previous active
        // state.
        StartCoroutine(DelayedGateReset());
        
        // A starting item of -1 means no weapon is selected here.
        if (currentChallenge.startingItem != -1)
        {
            player.weaponMgr.SelectWeapon(currentChallenge.startingItem, true);
        }
        
        if (player.isMine == true)
        {
            player.hitbox.collider.enabled = true;
        }
        
        EnableDrones();
    }

    IEnumerator DelayedGateReset()
    {
        yield return null;
        InitializeGates();
    }

    /// <summary>
    /// A frame after the reset, switches the player to normal or zero gravity according to
    /// startInGravity and queues the matching network RPC. It then makes the rigidbody
    /// non-kinematic and re-applies the start position, rotation and half-speed velocity after the
    /// switch.
    /// </summary>
    IEnumerator DelayedGravityChange()
    {
        yield return null;

        if (currentChallenge.startInGravity == true)
        {
            player.OnZeroGravToNormGrav();
            NetworkTrafficManager.QueueLocalRPCUpdate(player.netSyncer.id, "OnNetworkZeroGravToNormGrav");
        }
        else
        {
            player.OnNormGravToZeroGrav();
            NetworkTrafficManager.QueueLocalRPCUpdate(player.netSyncer.id, "OnNetworkSpiderToZeroGrav");
        }
        player.GetComponent<Rigidbody>().isKinematic = false;
        player.transform.position = currentChallenge.startPosition;
        player.transform.eulerAngles = currentChallenge.startRotation;
        player.currentVelocity = (currentChallenge.startSpeed / 2f) * player.aimPivot.transform.forward.normalized;
    }
    

    /// <summary>
    /// Begins a run with a new checkpoint list and the timer at -1, which Update clamps to 0.
    /// ActivateNextGate then moves the active index from the start gate, 0, to gate 1. The
    /// notification and start sound play for every challenge type; the alert appears only for
    /// races.
    /// </summary>
    public void StartChallenge()
    {
        currentCheckpointTimes = new List<float>();
        waitingOnDrones = false;
        EnableDrones();
        ActivateDrones();
        
        challengeTimer = -1f;
        currentChallengeStatus = ChallengeStatus.active;
        ActivateNextGate();
        menuMgr.EventNotification(NetworkSerializer.sString("Challenge started!"));
      	if(currentChallenge.challengeType == Challenge.ChallengeType.race)
        	menuMgr.hudMgr.AddAlert("Challenge \"" + currentChallenge.challengeName + "\" started!");

        GetComponent<AudioSource>().PlayOneShot(startSfx);
    }


    /// <summary>
    /// EnableDrones, DisableDrones and ActivateDrones each call one method on every drone of the
    /// current challenge. An empty drone list does nothing.
    /// </summary>
    public void EnableDrones()
    {
        for (int i = 0; i < currentChallenge.drones.Count; i++)
        {
            currentChallenge.drones[i].Enable();
        }
    }
    
    public void DisableDrones()
    {
        for (int i = 0; i < currentChallenge.drones.Count; i++)
        {
            currentChallenge.drones[i].Disable();
        }
    }
    
    public void ActivateDrones()
    {
        for (int i = 0; i < currentChallenge.drones.Count; i++)
        {
            currentChallenge.drones[i].Activate();
        }
    }


    /// <summary>
    /// Ends a run. The time goes out over the network, the gates return to idle, alerts and an
    /// analytics event are issued, and the score is submitted with its checkpoint string.
    /// SendScoresConfirmed is the submission callback.
    /// </summary>
    void FinishChallenge()
    {
        bool newBestTime = false;

        string finalTimeFormatted = PRIRITIX_Utilities.FormatTimerToMilliSeconds(challengeTimer);

        if (challengeTimer < sessionBest)
        {
            // The reference is kept, not copied. StartChallenge gives the next run a new list, so
            // this one keeps the finished run's splits.
            sessionBestCheckpointTimes = currentCheckpointTimes;
            sessionBest = challengeTimer;
        }

        NetworkTrafficManager.QueueLocalRPCUpdate(0, "OnNewClientTime", NetworkSerializer.sFloat(challengeTimer), true);
        NetworkTrafficManager.QueueLocalRPCUpdate(0, "OnClientEventNotification", NetworkSerializer.sString(CombatManager._localPlayerMgr.pilotName + " finished: " + finalTimeFormatted));
        
        if (UDPManager.isServer == null && currentChallenge.challengeType != Challenge.ChallengeType.tutorial)
        {
            menuMgr.EventNotification(NetworkSerializer.sString("Challenge completed! " + finalTimeFormatted));
        }
        
        // Setting the status back to idle stops Update from advancing the timer. challengeTimer
        // still holds the final time for the score sent below.
        InitializeGates();

        if (currentChallenge.challengeType != Challenge.ChallengeType.tutorial)
        {   
			if (newBestTime)
            {
                menuMgr.hudMgr.AddAlert("New personal record!!! Your time: " + finalTimeFormatted + ". Press [Enter] to try again!", 8f);

            }
            else
            {
					menuMgr.hudMgr.AddAlert("Challenge completed! Your time: " + finalTimeFormatted + ". Press [Enter] to try again!", 8f);
			}
                
                
        }
        GetComponent<AudioSource>().PlayOneShot(finishSfx);

        // A tutorial counts as passed only below bronzeTime. For example, with a bronze time of
        // 60, a time of 58.2 passes and 60.0 does not.
        if (currentChallenge.challengeType == Challenge.ChallengeType.tutorial)
        {
            bool beatTarget = false;
            if (challengeTimer < currentChallenge.bronzeTime)
            {
                menuMgr.OnTutorialFinished(true);
                beatTarget = true;
            }
            else
            {
                menuMgr.OnTutorialFinished(false);
                beatTarget = false;
            }
            
            // Holds the last menu entry whose name matches, or -1 if no entry does.
            int lessonIndex = -1;
            for (int i = 0; i < menuMgr.challenges.Count; i++)
            {
                if (menuMgr.challenges[i].challengeName == currentChallenge.challengeName)
                {
                    lessonIndex = i;
                }
            }
                
            string eventName = "FinishedTutorialLesson";
            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties.Add("LessonIndex", lessonIndex);
            properties.Add("BeatTarget", beatTarget);
            PRIRITIXAnalytics.CustomEvent(eventName, properties);
            
        }

        else
        {
            string eventName = "Challenge";
            
            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties.Add("name", currentChallenge.challengeName);
            PRIRITIXAnalytics.CustomEvent(eventName, properties);
        }

        LeaderboardManager.SendScore(currentChallenge.GetLeaderboardName(), challengeTimer, GetCheckpointTimesString(), SendScoresConfirmed);

    }

    public void SendScoresConfirmed()
    {
        menuMgr.combatMgr.UpdatePersonalBestDisplay();
    }

    /// <summary>
    /// Joins checkpoint times with commas using the invariant culture, so decimals always use a
    /// dot. For example, [12.5, 30.25] gives "12.5,30.25", and an empty list gives an empty string.
    /// </summary>
    string GetCheckpointTimesString()
    {
        string finalString = string.Empty;
        for (int i = 0; i < currentCheckpointTimes.Count; i++)
        {
            finalString += currentCheckpointTimes[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (i != currentCheckpointTimes.Count - 1)
            {
                finalString += ",";
            }
        }
        return finalString;
    }

    public void ReportGate(ChallengeGate reportedGate)
    {
        // A null gate (a hit on the transition layer that is no gate) is logged and dropped; a null
        // challenge is only logged.
        if (reportedGate == null)
        {
            Debug.Log("Reported gate is null");
            return;
        }
        
        if (currentChallenge == null)
        {
            Debug.Log("Current challenge is null");
        }

        // An index past the last gate is logged as an error and the hit is ignored.
        if (currentChallenge.currentActiveGate >= currentChallenge.gates.Count)
        {
            Debug.LogError("gate index " + currentChallenge.currentActiveGate + " out of range of " + currentChallenge.gates.Count + " for " + currentChallenge.challengeName);
            return;
        }
        
        if (currentChallenge.gates[currentChallenge.currentActiveGate] == null)
        {
            Debug.Log("currentChallenge.gates[currentChallenge.currentActiveGate] is null");
        }
                
        // Only a hit on the gate at the active index counts. If that gate is currently inactive,
        // for example while WaitForDrones holds it dark, the error sound plays instead.
        if (currentChallenge.gates[currentChallenge.currentActiveGate] == reportedGate)
        {
            if (currentChallenge.gates[currentChallenge.currentActiveGate].isCurrentlyActive == false)
            {
                GetComponent<AudioSource>().PlayOneShot(errorSfx);
                return;
            }
            // While idle, only a start-type gate at the active index begins a run. Any other type
            // there does nothing.
            if (currentChallengeStatus == ChallengeStatus.idle && reportedGate.gateType == ChallengeGate.GateType.start)
            {
                StartChallenge();
            }
            else if (currentChallengeStatus == ChallengeStatus.active)
            {
                if (reportedGate.gateType == ChallengeGate.GateType.checkpoint)
                {
                    if (currentCheckpointTimes == null)
                    {
                        currentCheckpointTimes = new List<float>();
                    }

                    currentCheckpointTimes.Add(challengeTimer);
                    menuMgr.EventNotification(NetworkSerializer.sString("Checkpoint " + currentChallenge.currentActiveGate + ": " + PRIRITIX_Utilities.FormatTimerToMilliSeconds(challengeTimer)));
                    // Splits are compared only once a best run exists. A positive difference shows
                    // red with "+", and zero or negative shows green with "-". For example, 31.2
                    // now against 30.0 best shows red +1.2.
                    if (sessionBest != float.PositiveInfinity)
                    {
                        int index = currentCheckpointTimes.Count - 1;
                        float difference = currentCheckpointTimes[index] -
                                           (sessionBestCheckpointTimes[index]);
                        if (difference > 0)
                        {
                            menuMgr.hudMgr.AddAlert("Checkpoint!  <color=#ff0000ff>+" +
                                                    PRIRITIX_Utilities
                                                        .FormatTimerToMilliSecondsWithoutMinutes(Mathf.Abs(
                                                            difference)) + "</color>");
                        }
                        else
                        {
                            menuMgr.hudMgr.AddAlert("Checkpoint!  <color=#00ff00ff>-" +
                                                    PRIRITIX_Utilities
                                                        .FormatTimerToMilliSecondsWithoutMinutes(Mathf.Abs(
                                                            difference)) + "</color>");
                        }
                    }

                    ActivateNextGate();

                    GetComponent<AudioSource>().PlayOneShot(checkpointSfx);
                }
                else if (reportedGate.gateType == ChallengeGate.GateType.end)
                {
                    FinishChallenge();
                }
            }
        }
        else if (reportedGate.gateType == ChallengeGate.GateType.start)
        {
            InitializeGates();
            StartChallenge();
        }
        else
        {
            // Any other gate that is not the active one is a wrong gate and plays the error sound.
            GetComponent<AudioSource>().PlayOneShot(errorSfx);
        }
    }
    
    /// <summary>
    /// Returns while a drone wait is running. When the challenge needs its drones killed, it starts
    /// WaitForDrones instead of advancing; otherwise it advances.
    /// </summary>
    void TryToActivateNextGate()
    {
        if (waitingOnDrones == true)
            return;

        if (currentChallenge.drones.Count > 0 && currentChallenge.needToKillDrones == true)
        {
            StartCoroutine(WaitForDrones(-1));
        }
        else
        {
            ActivateNextGate();
        }
    }

    void ActivateNextGate()
    {
        currentChallenge.currentActiveGate += 1;
        for (int i = 0; i < currentChallenge.gates.Count; i++)
        {
            if (i == currentChallenge.currentActiveGate)
            {
                currentChallenge.gates[i].Activate();
            }
            else
            {
                currentChallenge.gates[i].Deactivate();
            }
        }
        
        // After the index moves, a challenge that needs its drones killed keeps the new gate dark
        // until no enemy drone has HP left.
        if (currentChallenge.drones.Count > 0 && currentChallenge.needToKillDrones == true)
        {
            StartCoroutine(WaitForDrones(-1));
        }
        
    }

    /// <summary>
    /// Deactivates the active gate and polls once per frame until DronesAreAlive returns false. It
    /// then re-reads the active index and lights that gate, unless waitingOnDrones was cleared in
    /// the meantime.
    /// </summary>
    IEnumerator WaitForDrones(int gateIndex)
    {
        waitingOnDrones = true;
        currentChallenge.gates[currentChallenge.currentActiveGate].Deactivate();

        while (DronesAreAlive(gateIndex) == true)
        {
            yield return null;
        }

        if (waitingOnDrones == true)
        {
            currentChallenge.gates[currentChallenge.currentActiveGate].Activate();
        }

        waitingOnDrones = false;
    }


    /// <summary>
    /// Returns true while any drone on a team other than the local player's has HP above zero.
    /// Friendly drones never keep a gate closed.
    /// </summary>
    bool DronesAreAlive(int gateIndex)
    {
        bool controlDronesAreAlive = false;
        for (int i = 0; i < currentChallenge.drones.Count; i++)
        {
            if (currentChallenge.drones[i].team != CombatManager._localPlayerMgr.team && currentChallenge.drones[i].currentHP > 0)
            {
                controlDronesAreAlive = true;
            }
        }

        return controlDronesAreAlive;
    }
    
    /// <summary>
    /// Called on initialize, on finish, on reset and on a start-gate restart.
    /// </summary>
    void InitializeGates()
    {
        currentChallengeStatus = ChallengeStatus.idle;
        currentChallenge.currentActiveGate = 0;
        for (int i = 0; i < currentChallenge.gates.Count; i++)
        {
            if (i == 0)
            {
                currentChallenge.gates[i].Activate();
            }
            else
            {
                currentChallenge.gates[i].Deactivate();
            }
        }
    }


    /// <summary>
    /// Replaces each gate with a gatePrefab instance at the old gate's local position, rotation and
    /// scale, and copies its gate type. The list entry is reassigned in place, so index order, and
    /// with it the course order, is kept.
    /// </summary>
    void SetUpGates()
    {
        for (int i = 0; i < currentChallenge.gates.Count; i++)
        {
            GameObject newGate = Instantiate(gatePrefab, currentChallenge.gates[i].transform.localPosition,
                currentChallenge.gates[i].transform.localRotation) as GameObject;
            ChallengeGate newChallengeGate = newGate.GetComponent<ChallengeGate>();
            newGate.transform.localScale = currentChallenge.gates[i].transform.localScale;
            newChallengeGate.gateType = currentChallenge.gates[i].gateType;
            
            Destroy(currentChallenge.gates[i].gameObject);
            currentChallenge.gates[i] = newChallengeGate;
            newChallengeGate.Initialize();
        }
    }

    /// <summary>
    /// Replaces each drone with a dronePrefab instance, carrying over its data, waypoints and mover
    /// settings, then names it, initializes it and registers it with CombatManager's damageables.
    /// </summary>
    void SetUpDrones()
    {
        for (int i = 0; i < currentChallenge.drones.Count; i++)
        {
            GameObject newDrone = Instantiate(dronePrefab, currentChallenge.drones[i].transform.localPosition, currentChallenge.drones[i].transform.localRotation) as GameObject;
            ChallengeDrone newChallengeDrone = newDrone.GetComponent<ChallengeDrone>();
            newChallengeDrone.myData = currentChallenge.drones[i].myData;
            newChallengeDrone.physicsMover.waypointNodes.nodes = currentChallenge.drones[i].physicsMover.waypointNodes.nodes;
            newChallengeDrone.physicsMover.acceleration = currentChallenge.drones[i].physicsMover.acceleration;
            newChallengeDrone.physicsMover.waypointDistanceThreshold = currentChallenge.drones[i].physicsMover.waypointDistanceThreshold;
            newChallengeDrone.physicsMover.turnSpeed = currentChallenge.drones[i].physicsMover.turnSpeed;

            Destroy(currentChallenge.drones[i].gameObject);
            currentChallenge.drones[i] = newChallengeDrone;

            string namePrefix = "Friend ";
            // Naming compares the drone data's team with the local player's playerTeam. Numbering
            // is 1-based, so the enemy drone at index 1 becomes "Enemy Drone 2".
            if (newChallengeDrone.myData.team != CombatManager._localPlayerMgr.playerTeam)
            {
                namePrefix = "Enemy ";
            }
            
            newChallengeDrone.displayName = namePrefix + "Drone " + (i+1);
            
            newChallengeDrone.Initialize();
            
            CombatManager._damageables.Add(newChallengeDrone);

        }
    }
}
