/*
 * Runs one capture-the-flag flag through four states (home, held, away, inactive) and keeps a
 * shared CombatManager in step with it: status strings, countdown text, stage progress and soft
 * damage. Server-side entry points (OnTriggerEnter, OnPickUp, OnReturn, OnScore, OnDrop, OnThrow,
 * StartSoaking, StartDepositing) change state locally, then queue RPCs by method name so clients
 * run the matching methods (AttachToPlayer, Return, Score, Drop, Throw and the *Effects pair).
 * Update redraws the soak or deposit beam each frame. On the server it also runs the zero-g auto
 * brake and, while the flag is held, drains the owning team's progress into pointValue. SetNotAway
 * is the shared reset those transitions call before placing the flag. Initialize must run before
 * Activate, since Activate uses the heal gem that Initialize first binds.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// asleep, currentVelocity, gravityDirection, rendererT and netSyncer are not declared here and
/// come from Movable, along with the base Update, LeaveGravZone and UpdateNetworkPosition that are
/// overridden or called below.
/// </summary>
public class Flag : Movable 
{
  /// <summary>
  /// Takes values 1 to 3 in the code below. It picks the scene spawn in FindPosition and the model
  /// shown in Activate. Stage 3 gets the deposit beam color, a pointValue of 1 on pickup, its own
  /// drain rates, a stand that stays visible when inactive, and no scoring in OnScore.
  /// </summary>
  public int stage;
  /// <summary>
  /// SetTeam recolors only this renderer, while SetColor recolors both this one and clothData.
  /// </summary>
  public Renderer cloth;
  public Renderer clothData;
  
  /// <summary>
  /// Set by StartSoaking on the server and by StartSoakingEffects on clients; Update rebuilds the
  /// soak beam every frame while it is true.
  /// </summary>
  public bool isSoaking;

  /// <summary>
  /// Shown by Activate only for stage 3, while dataFlagRendererT is shown for stages 1 and 2.
  /// Deactivate hides both.
  /// </summary>
  public Transform flagRendererT;
  public Transform dataFlagRendererT;

  public CombatManager combatMgr;
  public FlagStand flagStand;

  public status currentStatus;
  
  /// <summary>
  /// The team that owns this flag, handled as 1 or 2. The other team is the one credited for taking
  /// or capturing it (GetScoringTeam), and most team-specific branches do nothing for any other
  /// value.
  /// </summary>
  public int teamId;
  public enum status
  {
    home = 0,
    held = 1,
    away = 2,
    inactive = 3,
  }

  [HideInInspector]
  public bool isDepositing;

  /// <summary>
  /// Cached by StartDepositingEffects from the opposing team's active flag stand and stopped by
  /// StopDepositingEffects, so the stop call relies on a start having run first.
  /// </summary>
  AudioSource standAudioSource;

  public LineRenderer soakLine;
  /// <summary>
  /// Rebuilt on every beam redraw. UpdateTextureScroll sums its segment lengths to size the
  /// texture.
  /// </summary>
  public Vector3[] flagBeamPositions;
  /// <summary>
  /// Needs at least 2, because t divides by segments minus one: with 20, t runs 0, 1/19, 2/19 ...
  /// 1, so the first and last points land exactly on the beam ends.
  /// </summary>
  public int flagBeamSegments = 20;
  public float flagBeamStandControlDistance = 10f;
  public float flagBeamPlayerControlDistance = 10f;
  public float scrollSpeed = 10;
  public float flagBeamTextureScale = 1;
  /// <summary>
  /// Kept between 0 and 1 by UpdateTextureScroll so it never grows without limit.
  /// </summary>
  private float flagBeamTextureOffset;

  /// <summary>
  /// Set by FindPosition to the flag's spawn point. Return, Score and Deactivate move the flag back
  /// here, and it is the stand end of the soak beam.
  /// </summary>
  public Vector3 standPos = Vector3.zero;
  public Collider physCollider;

  public bool canSoak = false;

  /// <summary>
  /// Accumulates the absolute amounts drained while held; TrackSeepingForScore turns each full
  /// seepPointTickThreshold into one reward.
  /// </summary>
  private float healTracker;
  private float seepPointTickThreshold = 0.01f;

  /// <summary>
  /// Cleared for 0.5 s after a throw; while false, OnTriggerEnter ignores every player contact,
  /// including pickups, returns and captures.
  /// </summary>
  private bool canPickUp = true;

  /// <summary>
  /// Value carried with the flag. AttachToPlayer sets it when the flag leaves home, the server's
  /// Update lowers it while held, and Return and Score reset it to 0. Each change is mirrored into
  /// the team's StageSoftDamage on CombatManager.
  /// </summary>
  public float pointValue = 0;

  /// <summary>
  /// The brake starts after roughly this many seconds of free zero-g flight, because the timer adds
  /// deltaTime / duration until it reaches 1.
  /// </summary>
  public float autoBrakeDuration = 3f;
  /// <summary>
  /// Multiplier applied to currentVelocity once per frame while the brake is active.
  /// </summary>
  public float autoBrakeFactor = 0.8f;
  public GameObject autoBrakeVisual;
  private float autoBrakeTimer;

  /// <summary>
  /// -2 marks no carrier. Throw and Drop reset it to that value after the local HUD check has read
  /// the previous carrier id, and SubmitCatchupRPC sends it for held flags.
  /// </summary>
  int currentCarrierId = -2;
  /// <summary>
  /// Assigned only in OnPickUp, so on the server it keeps naming the last carrier after a drop.
  /// Scoring rewards and the inherited drop velocity read it.
  /// </summary>
  private NetSyncer currentCarrierNetsyncer;
  /// <summary>
  /// Assigned in AttachToPlayer and never cleared. Throw, Drop and Score alerts, and the beam and
  /// drop-gravity code, read it to refer to the most recent carrier.
  /// </summary>
  private PlayerManager carrierPlayerMgr;

  public Transform centerT;
  private float flagNotificationDuration = 5f;

  /// <summary>
  /// Local offset under the carrier's renderer transform. It is applied in AttachToPlayer and again
  /// one frame later in DelayedFlagPosSet.
  /// </summary>
  private Vector3 carryPos = new Vector3(0, -0.5f, -3.5f);

  // Use this for initialization
  void Start () 
  {
    // Places the flag and its stand at the scene spawn for this stage and team. Both models stay
    // hidden until Activate shows the one for this stage.
    FindPosition();
    dataFlagRendererT.gameObject.SetActive(false);
    flagRendererT.gameObject.SetActive(false);

    // Set the appropriate color for the specific flag (silver/gold, red or blue)
    if (stage == 3)
    {
      // The same LineRenderer draws both the soak and the deposit beam, so its single tint is
      // chosen once here by stage.
      soakLine.material.SetColor("_TintColor", combatMgr.flagDepositBeamColor);
    }
    else
    {
      soakLine.material.SetColor("_TintColor", combatMgr.flagSoakBeamColor);
    }
  }
  
  /// <summary>
  /// Server side: the flag is set here, and clients get the audio and beam through the
  /// StartDepositingEffects RPC queued by name.
  /// </summary>
  public void StartDepositing()
  {
    isDepositing = true;
    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "StartDepositingEffects");
  }

  public void StopDepositing()
  {
    isDepositing = false;
    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "StopDepositingEffects");
  }

  public void StartDepositingEffects()
  {
    //if this flag is teams 1, flags stand is team 2.
    if (teamId == 1)
    {
      // A team 1 flag is deposited at team 2's active stand, and the reverse, so the sound plays
      // from the opposing stand.
      standAudioSource = combatMgr.activeTeamTwoFlag.flagStand.GetComponent<AudioSource>();
    }
    else if (teamId == 2)
    {
      standAudioSource = combatMgr.activeTeamOneFlag.flagStand.GetComponent<AudioSource>();
    }

    standAudioSource.clip = combatMgr.flagDepositSfx;
    standAudioSource.Play();

    isDepositing = true;

    // The trail is computed before the renderer is enabled, so the first visible frame already has
    // valid positions.
    UpdateDepositTrail();
    soakLine.enabled = true;
  }

  public void StopDepositingEffects()
  {
    // Uses the source cached by StartDepositingEffects rather than looking it up again.
    standAudioSource.Stop();

    isDepositing = false;
    soakLine.enabled = false;
  }

  // -------------Soaking--------------
  public void StartSoaking()
  {
    isSoaking = true;

    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "StartSoakingEffects");
  }

  public void StopSoaking()
  {
    isSoaking = false;

    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "StopSoakingEffects");
  }

  public void StartSoakingEffects()
  {
    // Unlike depositing, soaking plays its sound on this flag's own stand.
    flagStand.GetComponent<AudioSource>().clip = combatMgr.flagSoakSfx;
    flagStand.GetComponent<AudioSource>().Play();

    isSoaking = true;

    UpdateSoakTrail();
    soakLine.enabled = true;
  }

  public void StopSoakingEffects()
  {
    flagStand.GetComponent<AudioSource>().Stop();

    isSoaking = false;
    soakLine.enabled = false;
  }

  //this function sets up the bezier values for the soak beam
  void UpdateSoakTrail()
  {
    // Builds a Bezier curve from the carrier's beam target to this flag's stand. c1 pushes the
    // curve out along the carrier's aim, and c2 pulls it out from the stand toward the carrier's
    // aim pivot, so the beam leaves both ends smoothly. carrierPlayerMgr must already be set.
    Vector3 carrierMouthPos = carrierPlayerMgr.beamTarget.position;
    Vector3 standMouthPos = standPos;

    Vector3 c1 = carrierMouthPos + carrierPlayerMgr.aimPivot.forward * flagBeamPlayerControlDistance;
    Vector3 c2 = standMouthPos + (carrierPlayerMgr.aimPivot.position - standMouthPos).normalized * flagBeamStandControlDistance;

    //clear the line renderer, and redraw
    soakLine.SetVertexCount(flagBeamSegments);
    flagBeamPositions = new Vector3[flagBeamSegments];
    for(int i=0;i<flagBeamSegments;i++)
    {
      // Example with 20 segments: i = 0 gives t = 0 at the carrier end, and i = 19 gives t = 19/19
      // = 1 at the stand end.
      float t = (float)i / (float)(flagBeamSegments-1);

      Vector3 calculatedPosition = PRIRITIX_Utilities.CalculateBezierPoint(t, carrierMouthPos, c1, standMouthPos, c2);
      soakLine.SetPosition(i, calculatedPosition);
      flagBeamPositions[i] = calculatedPosition;
    }

    // A positive speed scrolls the texture one way; UpdateDepositTrail passes the negated speed so
    // the deposit beam flows the other way.
    UpdateTextureScroll(scrollSpeed);
  }

  //use the total calculated distance to figure out the 'proper' scale of the texture (arbitrary-multiplier, could use thought?) ega pipe contains 20 feet worth of water, not 20 circles
  //then use speed to scro'll the textrue, match world-space distance with screen space distance, but use speed to set 'scrollability' so it looks wet.
  void UpdateTextureScroll(float speed)
  {
    // Length of the drawn polyline in world units, summed over flagBeamPositions, which must
    // already be filled by the caller.
    float textureDistance = PRIRITIX_Utilities.FindTotalDistanceOfPositions(flagBeamPositions);
    flagBeamTextureOffset += Time.deltaTime * speed;
    // The offset wraps by one whole unit per frame. For example, 0.95 + 0.10 = 1.05 becomes 0.05,
    // and a negative speed taking it from 0.02 to -0.03 gives 0.97.
    if (flagBeamTextureOffset > 1)
    {
      flagBeamTextureOffset--;
    }
    else if (flagBeamTextureOffset < 0)
    {
      flagBeamTextureOffset++;
    }

    Vector2 newOffset = new Vector2(flagBeamTextureOffset, 1);
    // The tiling follows beam length, so a 12-unit beam at scale 1 repeats the texture 12 times
    // and the pattern keeps the same world size as the beam stretches.
    Vector2 newScale = new Vector2(textureDistance * flagBeamTextureScale, 1);
        
    soakLine.material.SetTextureOffset("_MainTex", newOffset);
    soakLine.material.SetTextureScale("_MainTex", newScale);
  }

  void UpdateDepositTrail()
  {
    // The target is the opposing team's active flag stand. For a teamId other than 1 or 2 it stays
    // at the origin.
    Vector3 deponentMouthPos = Vector3.zero;

    //figure out which pos to target for deponent
    if (teamId == 1)
    {
      deponentMouthPos = combatMgr.activeTeamTwoFlag.standPos;
    }
    else if (teamId == 2)
    {
      deponentMouthPos = combatMgr.activeTeamOneFlag.standPos;
    }

    //figure out which pos to start from
    Vector3 carrierMouthPos = Vector3.zero;
    // A held flag's beam starts at the carrier's beam target. Otherwise it starts at the flag's
    // own position and bends out along the flag's up axis.
    if (currentStatus == status.held)
    {
      carrierMouthPos = carrierPlayerMgr.beamTarget.position;
    }
    else
    {
      carrierMouthPos = base.transform.position;
    }

    Vector3 standMouthPos = deponentMouthPos;

    Vector3 c1 = Vector3.zero;

    if (currentStatus == status.held)
    {
      c1 = carrierMouthPos + carrierPlayerMgr.aimPivot.forward * flagBeamPlayerControlDistance;
    }
    else
    {
      c1 = carrierMouthPos + base.transform.up * flagBeamPlayerControlDistance;
    }

    // Both branches read the carrier's aim pivot, so this also needs carrierPlayerMgr set when the
    // flag is not held.
    Vector3 c2 = standMouthPos + (carrierPlayerMgr.aimPivot.position - standMouthPos).normalized * flagBeamStandControlDistance;

    //clear the line renderer, and redraw
    soakLine.SetVertexCount(flagBeamSegments);
    flagBeamPositions = new Vector3[flagBeamSegments];
    for(int i=0;i<flagBeamSegments;i++)
    {
      float t = (float)i / (float)(flagBeamSegments-1);

      Vector3 calculatedPosition = PRIRITIX_Utilities.CalculateBezierPoint(t, carrierMouthPos, c1, standMouthPos, c2);
      soakLine.SetPosition(i, calculatedPosition);
      flagBeamPositions[i] = calculatedPosition;
    }

    // The negated speed reverses the flow relative to the soak beam.
    UpdateTextureScroll(-scrollSpeed);
  }



  //this is for the de facto home for the flag - to send to the stand... or not for regular flags
  void FindPosition()
  {
    //this is for stage one and two positions
    if (stage == 1)
    {
      if (teamId == 1)
      {
        string specificPositionName = "FlagEntity1a";
        GameObject specificSpawn = GameObject.Find(specificPositionName);
        if (specificSpawn != null)
        {
          base.transform.position = specificSpawn.transform.position;
        }
        else
        {
          Debug.LogWarning("Couldn't find " + specificPositionName);
        }

      }
      else if (teamId == 2)
      {
        string specificPositionName = "FlagEntity1b";
        GameObject specificSpawn = GameObject.Find(specificPositionName);
        if (specificSpawn != null)
        {
          base.transform.position = specificSpawn.transform.position;
        }
        else
        {
          Debug.LogWarning("Couldn't find " + specificPositionName);
        }
      }
    }
    else if (stage == 2)
    {
      if (teamId == 1)
      {
        string specificPositionName = "FlagEntity2a";
        GameObject specificSpawn = GameObject.Find(specificPositionName);
        if (specificSpawn != null)
        {
          base.transform.position = specificSpawn.transform.position;
        }
        else
        {
          Debug.LogWarning("Couldn't find " + specificPositionName);
        }

      }
      else if (teamId == 2)
      {
        string specificPositionName = "FlagEntity2b";
        GameObject specificSpawn = GameObject.Find(specificPositionName);
        if (specificSpawn != null)
        {
          base.transform.position = specificSpawn.transform.position;
        }
        else
        {
          Debug.LogWarning("Couldn't find " + specificPositionName);
        }

      }
    }
    //this is for stage three positions
    else if (stage == 3)
    {
      if (teamId == 1)
      {
        string specificPositionName = "FlagEntity3a";
        GameObject specificSpawn = GameObject.Find(specificPositionName);
        if (specificSpawn != null)
        {
          base.transform.position = specificSpawn.transform.position;
        }
        else
        {
          Debug.LogWarning("Couldn't find " + specificPositionName);
        }

      }
      else if (teamId == 2)
      {
        string specificPositionName = "FlagEntity3b";
        GameObject specificSpawn = GameObject.Find(specificPositionName);
        if (specificSpawn != null)
        {
          base.transform.position = specificSpawn.transform.position;
        }
        else
        {
          Debug.LogWarning("Couldn't find " + specificPositionName);
        }
      }
    }

    // The stand and standPos always follow the flag's final position, whichever branch ran.
    flagStand.transform.position = base.transform.position;
    standPos = base.transform.position;
  }

  /// <summary>
  /// Called from Update with each frame's drain. For example, 0.004 per frame reaches 0.012 on the
  /// third frame, which grants one 0.01 reward and leaves 0.002. Only one tick is paid per call, so
  /// a drain larger than the threshold per frame leaves a growing remainder.
  /// </summary>
  public void TrackSeepingForScore(float newHealAmount)
  {
    //soaking has no currentmodel to track... so we have to track soaking elsewhere.
    healTracker += Mathf.Abs(newHealAmount);
    if (healTracker > seepPointTickThreshold)
    {
      healTracker -= seepPointTickThreshold;
      ScoringManager.RewardInput rewardForEnemyDefense = new ScoringManager.RewardInput(currentCarrierNetsyncer, "FlagData", seepPointTickThreshold);
      ScoringManager.GiveReward(rewardForEnemyDefense);
    }
  }

  /// <summary>
  /// The base update runs first; then the beams are redrawn, the auto brake is updated, and the
  /// held-flag drain runs last.
  /// </summary>
  public override void Update()
  {
    base.Update();

    if (isSoaking)
    {
      UpdateSoakTrail();
    }

    if (isDepositing)
    {
      UpdateDepositTrail();
    }

    UpdateAutoBrakeTimer();

    // An inactive flag skips the stand and progress logic entirely.
    if (currentStatus != status.inactive)
    {
      // Home and held flags are put to sleep every frame; only away flags are left awake for
      // physics.
      if (!asleep)
      {
        if (currentStatus != status.away)
        {
          asleep = true;
        }
      }

      if (!flagStand.gameObject.activeSelf)
      {
        flagStand.gameObject.SetActive(true);
      }

      if (teamId == 1)
      {
        // The stand's triangle display follows the owning team's stage progress.
        flagStand.UpdateTriangleCount(combatMgr.teamOneStageProgress);
      }
      else if (teamId == 2)
      {
        flagStand.UpdateTriangleCount(combatMgr.teamTwoStageProgress);
      }

      if (currentStatus == status.held)
      {
        if (UDPManager.isServer == true)
        {
          // The drain runs only on the server, only while held, and is paused while soaking or
          // depositing; in those cases the else branch just keeps the soft-damage bar equal to
          // pointValue.
          if (!canSoak && !isDepositing)
          {
            //held should have smaal amounts of time subtracted from totalTimeHeld, edited in inspector.
            float pointDeduction = 0;

            if (stage == 3)
            {
              if (teamId == 1)
              {
                pointDeduction = combatMgr.heldFinalDataTickRateTeam1 * Time.deltaTime;
              }
              else if (teamId == 2)
              {
                pointDeduction = combatMgr.heldFinalDataTickRateTeam2 * Time.deltaTime;
              }
            }
            else
            {
              // then we're holding a regular flag, so use the normal tick rate
              pointDeduction = combatMgr.heldDataTickRate * Time.deltaTime;
            }

            if (teamId == 1)
            {
              // Progress is floored at 0.01, and at or below that no drain happens and pointValue
              // stops falling. For example, 0.012 minus 0.005 gives 0.007 this frame, and the next
              // frame clamps it back to 0.01.
              if (combatMgr.teamOneStageProgress <= 0.01f)
              {
                combatMgr.teamOneStageProgress = 0.01f;
              }
              else
              {
                // The same deduction leaves both pointValue and the team's progress, and it also
                // feeds the seep reward through TrackSeepingForScore.
                pointValue -= pointDeduction;

                combatMgr.teamOneStageSoftDamage = pointValue;
                combatMgr.teamOneStageProgress -= pointDeduction;

                TrackSeepingForScore(pointDeduction);
              }
            }
            else if (teamId == 2)
            {
              if (combatMgr.teamTwoStageProgress <= 0.01f)
              {
                combatMgr.teamTwoStageProgress = 0.01f;
              }
              else
              {
                pointValue -= pointDeduction;

                combatMgr.teamTwoStageSoftDamage = pointValue;
                combatMgr.teamTwoStageProgress -= pointDeduction;

                TrackSeepingForScore(pointDeduction);
              }
            }
          }
          else // keep the bar up while soaking or depositing
          {
            if (teamId == 1)
            {
              combatMgr.teamOneStageSoftDamage = pointValue;
            }
            else if (teamId == 2)
            {
              combatMgr.teamTwoStageSoftDamage = pointValue;
            }
          }
        }
      }
    }
  }
  public void SetTeam(int newTeam)
  {
    // The color is chosen by comparing the new team with the local player's team before teamId is
    // stored.
    if (newTeam == PlayerManager.localPlayerTeam)
    {
      //this instantiates a new material for the flag... the only flag equip to do so... ;;
      cloth.material.color = CombatManager._friendlyColor;
    }
    else
    {
      cloth.material.color = CombatManager._enemyColor;
    }
    teamId = newTeam;
  }

  public void SubmitCatchupRPC(int catchupId)
  {
    //tell the catchup id, which flags to send what data. 
    if (currentStatus == status.away)  //for flags that are flying around, they should submit their rigidbodies. (movables)
    {
      NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, netSyncer.id, "Drop", NetworkSerializer.sVector3(transform.position));
    }
    else if (currentStatus == status.held)  //for flags that are held, they should submit their 'attachtoplayer'
    {
      NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, netSyncer.id, "AttachToPlayer", NetworkSerializer.sInt(currentCarrierId));
    }
    else if (currentStatus == status.home)
    {
      NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, netSyncer.id, "SetHome");
    }
  }

  public void SetActivated()
  {
    Activate();
  }

  //since these call twice, for some reason, just do duplicate funcitons.
  public void OnRelayTurnOnHealParticles()
  {
    flagStand.healGem.NetworkTurnOnHealParticles();
  }

  public void OnRelayTurnOffHealParticles()
  {
    flagStand.healGem.NetworkTurnOffHealParticles();
  }

  /*
   *
   * THIS IS FOR EQUIPPED FLAG TO CALL! MUST PROCESS EQUIPPED FLAG STUFF F IRST
   *
   */
  public void SetHome()
  {
    // Activate already sets home, so the assignment below matters only for flags that were not
    // inactive.
    if (currentStatus == status.inactive)
    {
      Activate();
    }
    currentStatus = status.home;
  }

  public void SetColor(Color newColor)
  {
    //for flag
    cloth.GetComponent<Renderer>().material.color = clothData.GetComponent<Renderer>().material.color = newColor;

    //this is for the flag stand text!
    flagStand.gameObject.SetActive(true);
    flagStand.SetColor(newColor);
    flagStand.gameObject.SetActive(false);
  }

  public void Initialize()
  {
    // Order matters: the stand is placed and its heal gem is created and bound before Deactivate
    // uses them. Deactivate activates the gem, and the last line turns it off again, so an
    // initialized flag is inactive with its gem off.
    FindPosition();
    flagStand.InitializeTriangles();
    flagStand.CreateHealGem();
    flagStand.healGem.SetNetsyncerId(this);
    Deactivate();
    flagStand.healGem.Deactivate();
  }

  public void Activate()
  {
    // The shared rendererT is always shown; which model is shown under it depends on the stage.
    // Rotation is reset and the status set to home, the stand goes idle, and the heal gem is
    // turned off.
    rendererT.gameObject.SetActive(true);
    if (stage == 1)
    {
      dataFlagRendererT.gameObject.SetActive(true);
    }
    else if (stage == 2)
    {
      dataFlagRendererT.gameObject.SetActive(true);
    }
    else if (stage == 3)
    {
      flagRendererT.gameObject.SetActive(true);
    }
    transform.rotation = Quaternion.identity;
    currentStatus = status.home;
    flagStand.gameObject.SetActive(true);
    flagStand.SetIdle();
    flagStand.CreateHealGem();
    flagStand.healGem.Deactivate();
  }

  public void Deactivate()
  {
    // Return runs first, so the carrier HUD, pointValue, soft damage and the stand are reset
    // before the flag is hidden. It then ends at standPos with no parent.
    Return();
    rendererT.gameObject.SetActive(false);
    dataFlagRendererT.gameObject.SetActive(false);
    flagRendererT.gameObject.SetActive(false);
    currentStatus = status.inactive;
    transform.parent = null;
    transform.position = standPos;
    //put flagEntity to null parent turn off renderers
    if (stage != 3)
    {
      flagStand.gameObject.SetActive(false);
    }
    flagStand.CreateHealGem();
    // The heal gem is on only while the flag is inactive, the opposite of Activate.
    flagStand.healGem.Activate();
  }

  #region drop
  public void OnLocalThrow(EquippedFlag.FlagThrowData throwData)
  {
    // The throw is not applied here; it is queued as an OnThrow call by name, with the throw data
    // serialized.
    NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "OnThrow", NetworkSerializer.sClass(throwData, typeof(EquippedFlag.FlagThrowData)));
  }

  IEnumerator TakeBackCooldownRoutine()
  {
    // Blocks every trigger contact for half a second, so the thrower cannot take or return the
    // flag as it leaves.
    canPickUp = false;
    yield return new WaitForSeconds(0.5f);
    canPickUp = true;
  }

  public void OnThrow(byte[] throwDataBytes)
  {
    //net traffic should be after the drop function to reset it sets away
    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "Throw", throwDataBytes);

    // Throw places the flag and sets its status to away but leaves it kinematic, because
    // SetNotAway is not undone there. The physics setup below restores the motion, which is why it
    // follows Throw.
    Throw(throwDataBytes);

    // Deserialize the player throw data to get the throw velocity
    EquippedFlag.FlagThrowData throwData = NetworkSerializer.dClass(throwDataBytes, typeof(EquippedFlag.FlagThrowData)) as EquippedFlag.FlagThrowData;

    // Resetting the timer gives every throw the full autoBrakeDuration before braking.
    autoBrakeTimer = 0;

    //then this will reset appropriate 'sets'
    GetComponent<Rigidbody>().isKinematic = false;
    currentVelocity = throwData.throwVector.vector3;
    asleep = false;

    StartCoroutine(TakeBackCooldownRoutine());
  }

  /// <summary>
  /// Shared reset used by Drop, AttachToPlayer, Return and Score: motion stops, collisions turn
  /// off, the body goes kinematic and the renderer is re-parented at local zero. Callers that want
  /// the flag to fly must turn physics back on afterward, as OnThrow, OnDrop and DelayedFlagDrop
  /// do.
  /// </summary>
  void SetNotAway()
  {	
    currentVelocity = Vector3.zero;
    asleep = true;
    physCollider.enabled = false;
    GetComponent<Rigidbody>().isKinematic = true;
    rendererT.parent = transform; 
    rendererT.transform.localPosition = Vector3.zero;
  }

  public override void LeaveGravZone()
  {
    base.LeaveGravZone();
    // Leaving or entering a gravity zone restarts the brake countdown.
    autoBrakeTimer = 0;
  }

  public override void EnterGravZone(Vector3 newGravDir)
  {
    autoBrakeTimer = 0;

    // Sets the gravity direction directly, resets the rotation locally and queues
    // OnEnterGravZoneNetwork so clients reset it too.
    gravityDirection = newGravDir;

    //Just set the rotation for the networker.
    transform.rotation = Quaternion.identity;

    //Queue up a network update with the current information.
    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "OnEnterGravZoneNetwork");
  }

  public void OnEnterGravZoneNetwork()
  {
    transform.rotation = Quaternion.identity;
  }

  void UpdateAutoBrakeTimer()
  {
    // Server only. Braking needs an awake flag and zero gravity. Example with a duration of 3: the
    // timer reaches 1 after about 3 s, and from then on velocity is multiplied by 0.8 every frame,
    // so after 10 frames about 0.8^10, roughly 0.11, of it remains.
    if (UDPManager.isServer == true)
    {
      // Only run auto brake if zero g is on, and the player isn't against the wall... 
      if (!asleep && gravityDirection == Vector3.zero)
      {
        if (autoBrakeTimer < 1)
        {
          // The visual is toggled and sent to clients only when its state changes, so each
          // transition costs one RPC rather than one per frame.
          if (autoBrakeVisual.activeInHierarchy)
          {
            autoBrakeVisual.SetActive(false);
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "SetAutoBrakeVisual", NetworkSerializer.sBool(false));
          }

          autoBrakeTimer += Time.deltaTime / autoBrakeDuration;
        }
        else
        {
          // Display the visuals for auto brake
          if (!autoBrakeVisual.activeInHierarchy)
          {
            autoBrakeVisual.SetActive(true);
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "SetAutoBrakeVisual", NetworkSerializer.sBool(true));
          }
          // Auto brake is now active, find current velocity and reduce it.
          currentVelocity *= autoBrakeFactor;
        }
      }
      else
      {
        // The timer is not reset here; throws, drops and gravity zone changes reset it.
        if (autoBrakeVisual.activeInHierarchy)
        {
          autoBrakeVisual.SetActive(false);
          NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "SetAutoBrakeVisual", NetworkSerializer.sBool(false));
        }
      }
    }
  }

  public void SetAutoBrakeVisual(byte[] boolBytes)
  {
    autoBrakeVisual.SetActive(NetworkSerializer.dBool(boolBytes));
  }

  //drop RPC queue should be here
  public void Throw(byte[] throwDataBytes)
  {
    EquippedFlag.FlagThrowData throwData = NetworkSerializer.dClass(throwDataBytes, typeof(EquippedFlag.FlagThrowData)) as EquippedFlag.FlagThrowData;
    Vector3 throwPos = throwData.throwPos.vector3;

    if (carrierPlayerMgr == CombatManager._localPlayerMgr)
    {
      combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>You</color> threw the <color=#ENEMY>enemy flag</color>!");
    }
    else if (teamId == PlayerManager.localPlayerTeam)
    {
      combatMgr.hudMgr.AddAlert("<color=#ENEMY>" + carrierPlayerMgr.displayName + "</color> has thrown <color=#FRIENDLY>our flag</color>!");
      combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.enemyTeamDroppedFlagNoticeSfx);
    }
    else
    {
      combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>" + carrierPlayerMgr.displayName + "</color> has thrown the <color=#ENEMY>enemy flag</color>!");
      combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.yourTeamDroppedFlagNoticeSfx);
    }

    // Clients clear the HUD if their own player was the carrier, while the server stops any
    // soaking. This check reads currentCarrierId before it is reset at the end.
    if (UDPManager.isServer != true)
    {
      if (currentCarrierId == CombatManager._localPlayerMgr.netSyncer.id)
      {
        combatMgr.hudMgr.SetFlagHUD(false);
      }
    }
    else
    {
      if (UDPManager.isServer == true)
      {
        if (isSoaking)
        {
          StopSoaking();
        }
      }
    }

    asleep = false;

    physCollider.enabled = true;

    // Gravity comes from the thrower's zero-g flag in the throw data rather than from the
    // carrier's player state.
    if (throwData.zeroG == false)
    {
      gravityDirection = Vector3.down;
    }
    else
    {
      gravityDirection = Vector3.zero;
    }

    transform.parent = null;
    currentStatus = status.away;
    transform.position = throwPos;
    SetStatusText(combatMgr.awayFlagStatusString);

    transform.rotation = Quaternion.identity;

    // The return countdown starts on every machine. Only the server actually returns the flag, but
    // each one updates its countdown text.
    StartCoroutine(AutoReturnRoutine());

    currentCarrierId = -2;
    transform.localScale = Vector3.one;
  }
  public void OnLocalDrop()
  {
    // Queues OnClientDrop by name with the flag's current world position rather than dropping
    // directly.
    NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "OnClientDrop", NetworkSerializer.sVector3(transform.position));
  }

  public void OnClientDrop(byte[] locationBytes)
  {
    // Drop places the flag but leaves it kinematic, with the collider off, until DelayedFlagDrop
    // restores physics 0.25 s later.
    Drop(locationBytes);
    StartCoroutine(AutoReturnRoutine());
    //net traffic should be after the drop function to reset it sets away
    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "Drop", locationBytes);
    NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString("Team " + GetScoringTeam() + " dropped the flag"));
    
    // The carrier's velocity is read now and applied after the delay; currentCarrierNetsyncer
    // still names that carrier because only OnPickUp changes it.
    StartCoroutine(DelayedFlagDrop(currentCarrierNetsyncer.gameObject.GetComponent<PlayerManager>().currentVelocity));
  }

  IEnumerator DelayedFlagDrop(Vector3 newVel)
  {
    yield return new WaitForSeconds(0.25f);
    autoBrakeTimer = 0;

    GetComponent<Rigidbody>().isKinematic = false;
    currentVelocity = newVel;
    asleep = false;

    physCollider.enabled = true;

    // Normal gravity, or a player going from zero g to normal gravity, makes the flag fall; any
    // other player state leaves it in zero g.
    if (carrierPlayerMgr.currentPlayerState == PlayerManager.PlayerState.NormGrav || carrierPlayerMgr.currentPlayerState == PlayerManager.PlayerState.ZeroGravToNormGrav)
    {
      gravityDirection = Vector3.down;
    }
    else
    {
      gravityDirection = Vector3.zero;
    }
  }

  /// <summary>
  /// Maps 1 to 2 and 2 to 1, the team credited for taking this flag; any other teamId gives 0.
  /// </summary>
  int GetScoringTeam()
  {
    if (teamId == 1)
    {
      return 2;
    }
    else if (teamId == 2)
    {
      return 1;
    }
    //else we're an error
    return 0;
  }

  public void OnDrop(bool inheritVelocity = true)
  {
    // The drop point is the root of the hierarchy, which is the carrier while the flag is parented
    // under them. With inheritVelocity false, Drop is skipped here, so status, parent and position
    // stay as they are and only the physics and RPCs below apply.
    if (inheritVelocity)
    {
      Drop(NetworkSerializer.sVector3(transform.root.position));
    }
    StartCoroutine(AutoReturnRoutine());

    autoBrakeTimer = 0;

    //then this will reset appropriate 'sets'
    GetComponent<Rigidbody>().isKinematic = false;
    if (inheritVelocity)
    {
      currentVelocity = currentCarrierNetsyncer.gameObject.GetComponent<PlayerManager>().currentVelocity;
    }
    else
    {
      currentVelocity = Vector3.zero;
    }
    asleep = false;

    physCollider.enabled = true;

    if (carrierPlayerMgr.currentPlayerState == PlayerManager.PlayerState.NormGrav || carrierPlayerMgr.currentPlayerState == PlayerManager.PlayerState.ZeroGravToNormGrav)
    {
      gravityDirection = Vector3.down;
    }
    else
    {
      gravityDirection = Vector3.zero;
    }

    // Sent after Drop, so the position here is the unparented drop point.
    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "Drop", NetworkSerializer.sVector3(transform.position));
    NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString("Team " + GetScoringTeam() + " dropped the flag"));
  }

  IEnumerator AutoReturnRoutine()
  {
    float timer = 0;
    // Loops once per frame until the status leaves away. Example with a reset time of 90: at 14.6
    // s, 75.4 truncates to 75 and shows as 01:15.
    while (currentStatus == status.away)
    {
      timer += Time.deltaTime;

      int totalSeconds = (int)(CombatManager._flagResetTime - timer);
      int seconds = totalSeconds % 60;
      int minutes = totalSeconds / 60;

      string time = minutes.ToString("00") + ":" + seconds.ToString("00");

      if (teamId == 1)
      {
        combatMgr.currentFlagStatusDetailTeam1 = time;
      }
      else if (teamId == 2)
      {
        combatMgr.currentFlagStatusDetailTeam2 = time;
      }

      if (UDPManager.isServer == true)
      {
        // Only the server returns the flag. OnReturn sets home, which ends this loop on its next
        // check.
        if (timer > CombatManager._flagResetTime)
        {
          OnReturn();
        }
      }

      yield return null;
    }
  }

  /// <summary>
  /// Shared by the server and clients. An inactive flag is activated first so its models and stand
  /// are visible.
  /// </summary>
  public void Drop(byte[] locationBytes)
  {
    if (currentStatus == status.inactive)
    {
      Activate();
    }

    // Alerts need a previous carrier to name; a flag that was never carried drops silently.
    if (carrierPlayerMgr != null)
    {
      if (carrierPlayerMgr == CombatManager._localPlayerMgr)
      {
        combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>You</color> dropped the <color=#ENEMY>enemy flag</color>!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.yourTeamDroppedFlagNoticeSfx);
      }
      else if (teamId == PlayerManager.localPlayerTeam)
      {
        combatMgr.hudMgr.AddAlert("<color=#ENEMY>" + carrierPlayerMgr.displayName + "</color> has dropped <color=#FRIENDLY>our flag</color>!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.enemyTeamDroppedFlagNoticeSfx);
      }
      else
      {
        combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>" + carrierPlayerMgr.displayName + "</color> has dropped the <color=#ENEMY>enemy flag</color>!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.yourTeamDroppedFlagNoticeSfx);
      }
    }

    // Runs before currentCarrierId is reset below, so a client can still tell its own player lost
    // the flag.
    CheckForLocalFlagLost();

    Vector3 dropPos = NetworkSerializer.dVector3(locationBytes);

    // Leaves the flag kinematic with the collider off. Only callers that re-enable physics, or
    // network position updates while away, move it afterward.
    SetNotAway();

    if (UDPManager.isServer != true)
    {
      if (currentCarrierId == CombatManager._localPlayerMgr.netSyncer.id)
      {
        combatMgr.hudMgr.SetFlagHUD(false);
      }
    }
    else
    {
      if (UDPManager.isServer == true)
      {
        if (isSoaking)
        {
          StopSoaking();
        }
      }
    }

    transform.parent = null;
    currentStatus = status.away;
    transform.position = dropPos;
    SetStatusText(combatMgr.awayFlagStatusString);
    StartCoroutine(AutoReturnRoutine());
    currentCarrierId = -2;
    transform.localScale = Vector3.one;
  }


  void OnPickUp(PlayerManager newCarrier)
  {
    // Server side: the carrier's id is serialized once, applied locally through AttachToPlayer,
    // and the same bytes are then sent to clients.
    byte[] attachRpcBytes = NetworkSerializer.sInt(newCarrier.netSyncer.id);

    AttachToPlayer(attachRpcBytes);
    currentCarrierNetsyncer = newCarrier.netSyncer;
    combatMgr.BroadcastNewProgressValues();

    //net traffic should be after the 'setting' function to reset it sets pickup
    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "AttachToPlayer", attachRpcBytes);
    //network the status text
    NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString("Team " + GetScoringTeam() + " took the flag"));
  }

  public void AttachToPlayer(byte[] newCarrierNetsyncerIdBytes)
  {
    if (currentStatus == status.inactive)
    {
      Activate();
    }
    //restore basic settings if 'thrown'

    SetNotAway();

    // Only a pickup from home sets pointValue: 1 for stage 3 and the configured data value
    // otherwise. Re-taking a dropped flag keeps whatever value it had left.
    if (currentStatus == status.home)
    {
      flagStand.SetAggrevated();
      if (stage == 3)
      {
        pointValue = 1;
      }
      else
      {
        pointValue = combatMgr.dataFlagScoreValue;
      }
      flagStand.SetDamagedTriangles(pointValue);

      if (UDPManager.isServer == true)
      {
        if (teamId == 1)
        {
          combatMgr.teamOneStageSoftDamage = pointValue;
        }
        else if (teamId == 2)
        {
          combatMgr.teamTwoStageSoftDamage = pointValue;
        }
      }
    }

    int newCarrierNetsyncerId = NetworkSerializer.dInt(newCarrierNetsyncerIdBytes);
    Transform playerNetTransform = NetworkTrafficManager.FindNetTransform(newCarrierNetsyncerId);
    TimestepSmoother playerSmoother = playerNetTransform.gameObject.GetComponent<TimestepSmoother>();

    // Parented under the player's smoothed renderer transform, so the flag follows what is drawn
    // for that player.
    transform.parent = playerSmoother.rendererT;
    transform.localEulerAngles = Vector3.zero;
    transform.localPosition = carryPos;
    currentStatus = status.held;
    currentCarrierId = newCarrierNetsyncerId;
    carrierPlayerMgr = playerNetTransform.gameObject.GetComponent<PlayerManager>();

    if (UDPManager.isServer == true)
    {
      NetworkTrafficManager.ClientInfo ownerInfo = NetworkTrafficManager.GetClientFromOwner(playerNetTransform.gameObject.GetComponent<NetSyncer>().owner);
      string ownerPlayerName = ownerInfo.pilotName;

      //then team 1, flag 2
      if (teamId == 1)
      {
        // The detail text is the team digit followed by the pilot's name; for example, a team 1
        // flag carried by a pilot named Sam sends 1Sam.
        NetworkTrafficManager.QueueRPCUpdateForClients(0, "OnUpdateDetail", NetworkSerializer.sString("1" + ownerPlayerName));
      }
      else if (teamId == 2)
      {
        NetworkTrafficManager.QueueRPCUpdateForClients(0, "OnUpdateDetail", NetworkSerializer.sString("2" + ownerPlayerName));
      }
    }

    if (carrierPlayerMgr == CombatManager._localPlayerMgr)
    {
      combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>You</color> have the <color=#ENEMY>enemy flag</color>!");
      combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.yourTeamTookFlagNoticeSfx);
      combatMgr.hudMgr.SetFlagHUD(true);
    }
    else if (teamId == PlayerManager.localPlayerTeam)
    {
      combatMgr.hudMgr.AddAlert("<color=#ENEMY>" + carrierPlayerMgr.displayName + "</color> has <color=#FRIENDLY>our flag</color>!");
      combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.enemyTeamTookFlagNoticeSfx);
    }
    else
    {
      combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>" + carrierPlayerMgr.displayName + "</color> has the <color=#ENEMY>enemy flag</color>!");
      combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.yourTeamTookFlagNoticeSfx);
    }

    SetStatusText(combatMgr.heldFlagStatusString);

    // The local pose is applied here and again one frame later.
    StartCoroutine(DelayedFlagPosSet());
  }

  //it's like the changes when networking the object, culls the changes from attachtoplayer.
  IEnumerator DelayedFlagPosSet()
  {
    // Waits exactly one frame before reapplying the carry pose.
    yield return null;
    transform.localEulerAngles = Vector3.zero;
    transform.localPosition = carryPos;
  }

  void OnReturn(int returnerNetId = -2)
  {
    // Server side: resets locally, rebroadcasts progress, then tells clients to Return and to show
    // who returned it. The default id of -2 means no player, as when the return timer runs out.
    Return();
    combatMgr.BroadcastNewProgressValues();
    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "Return");

    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "ReturnNotice", NetworkSerializer.sInt(returnerNetId));
  }

  public virtual void UpdateNetworkPosition(Vector3 newPos)
  {
    // Network positions are applied only while away. A held flag follows its parent, and a home or
    // inactive one stays at its stand.
    if (currentStatus == status.away)
    {
      base.UpdateNetworkPosition(newPos);
    }
  }

  public void ReturnNotice(byte[] returnIdBytes)
  {
    int returnerId = NetworkSerializer.dInt(returnIdBytes);
    // -2 gives a timed-out return message; any other id is looked up as the returning player.
    if (returnerId == -2)
    {
      if (teamId == PlayerManager.localPlayerTeam)
      {
        combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>Our flag</color> has been returned!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.yourTeamReturnedFlagNoticeSfx);
      }
      else
      {
        combatMgr.hudMgr.AddAlert("<color=#ENEMY>Enemy flag</color> has been returned!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.enemyTeamReturnedFlagNoticeSfx);
      }
    }
    else
    {
      PlayerManager returningPlayer = NetworkTrafficManager.FindNetSyncer(returnerId).GetComponent<PlayerManager>();
      if (returningPlayer == CombatManager._localPlayerMgr)
      {
        combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>You</color> returned <color=#FRIENDLY>our flag</color>!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.yourTeamReturnedFlagNoticeSfx);
      }
      else if (teamId == PlayerManager.localPlayerTeam)
      {
        combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>" + returningPlayer.displayName + "</color> returned <color=#FRIENDLY>our flag</color>!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.yourTeamReturnedFlagNoticeSfx);
      }
      else
      {
        combatMgr.hudMgr.AddAlert("<color=#ENEMY>" + returningPlayer.displayName + "</color> returned the <color=#FRIENDLY>enemy flag</color>!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.enemyTeamReturnedFlagNoticeSfx);
      }
    }
  }

  public void Return()
  {
    // The carrier checks run before SetNotAway and the position reset below.
    CheckForLocalFlagLost();

    if (UDPManager.isServer != true)
    {
      if (currentCarrierId == CombatManager._localPlayerMgr.netSyncer.id)
      {
        combatMgr.hudMgr.SetFlagHUD(false);
      }
    }

    SetNotAway();
    transform.parent = null;
    transform.position = standPos;
    currentStatus = status.home;
    transform.rotation = Quaternion.identity;

    SetStatusText(combatMgr.homeFlagStatusString);

    if (teamId == 1)
    {
      combatMgr.currentFlagStatusDetailTeam1 = string.Empty;
    }
    else if (teamId == 2)
    {
      combatMgr.currentFlagStatusDetailTeam2 = string.Empty;
    }

    combatMgr.hudMgr.UpdateFlagStatusText();

    //reset fill
    pointValue = 0;

    transform.localScale = Vector3.one;

    if (teamId == 1)
    {
      combatMgr.teamOneStageSoftDamage = pointValue;
    }
    else if (teamId == 2)
    {
      combatMgr.teamTwoStageSoftDamage = pointValue;
    }

    flagStand.SetIdle();
  }
  #endregion

  #region score
  /// <summary>
  /// Reached on the server through the SendMessage in OnTriggerEnter, on the enemy flag the player
  /// carries. Stage 3 flags never score here.
  /// </summary>
  public void OnScore()
  {
    if (stage == 3)
    {
      return;
    }

    // Rewards and combatMgr.OnScore use pointValue before Score resets it to 0, so this order must
    // be kept.
    GiveFlagScorePoints();

    int scoreTeam = 0;
    if (teamId == 1)
    {
      scoreTeam = 2;
    }
    else if (teamId == 2)
    {
      scoreTeam = 1;
    }

    combatMgr.OnScore(scoreTeam, pointValue);
    Score();
    NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "Score");
    NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString("Team " + scoreTeam + " captured a flag"));
    combatMgr.BroadcastNewProgressValues();
  }
  /// <summary>
  /// Pays the last carrier twice: a fixed 1 for the capture, plus the flag's remaining pointValue
  /// as data.
  /// </summary>
  void GiveFlagScorePoints()
  {
    ScoringManager.RewardInput rewardForFlagCapture = new ScoringManager.RewardInput(currentCarrierNetsyncer, "FlagCapture", 1);
    ScoringManager.GiveReward(rewardForFlagCapture);

    // Award points for the data carried with the flag
    ScoringManager.RewardInput rewardForEnemyDefense = new ScoringManager.RewardInput(currentCarrierNetsyncer, "FlagData", pointValue);
    ScoringManager.GiveReward(rewardForEnemyDefense);
  }

  void CheckForLocalFlagLost()
  {
    // Clients only: if the local player was the carrier, the player object is told by message to
    // recheck for the flag.
    if (UDPManager.isServer != true)
    {
      if (CombatManager._localPlayerMgr.netSyncer.id == currentCarrierId)
      {
        //call the alert, which will update hud.
        CombatManager._localPlayerMgr.SendMessage("CheckForFlag");
      }
    }
  }

  /// <summary>
  /// Runs on the server from OnScore and on clients through the Score RPC. It resets the flag to
  /// home and clears the carried value and status text; capture alerts are skipped during
  /// intermission.
  /// </summary>
  public void Score()
  {
    CheckForLocalFlagLost();

    if (UDPManager.isServer != true)
    {
      if (currentCarrierId == CombatManager._localPlayerMgr.netSyncer.id)
      {
        combatMgr.hudMgr.SetFlagHUD(false);
      }
    }

    SetNotAway();

    if (combatMgr.currentGameState != CombatManager.GameState.intermission)
    {
      if (carrierPlayerMgr == CombatManager._localPlayerMgr)
      {
        combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>You</color> have captured the <color=#ENEMY>enemy flag</color>!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.yourTeamCapturedFlagNoticeSfx);
      }
      else if (teamId == PlayerManager.localPlayerTeam)
      {
        combatMgr.hudMgr.AddAlert("<color=#ENEMY>" + carrierPlayerMgr.displayName + "</color> has captured <color=#FRIENDLY>our flag</color>!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.enemyTeamCapturedFlagNoticeSfx);
      }
      else
      {
        combatMgr.hudMgr.AddAlert("<color=#FRIENDLY>" + carrierPlayerMgr.displayName + "</color> has captured the <color=#ENEMY>enemy flag</color>!");
        combatMgr.matchAudioMgr.QueueNoticeSound(combatMgr.matchAudioMgr.yourTeamCapturedFlagNoticeSfx);
      }
    }

    pointValue = 0;
    if (teamId == 1)
    {
      combatMgr.teamOneStageSoftDamage = pointValue;
      combatMgr.currentFlagStatusDetailTeam1 = string.Empty;
    }
    else if (teamId == 2)
    {
      combatMgr.teamTwoStageSoftDamage = pointValue;
      combatMgr.currentFlagStatusDetailTeam2 = string.Empty;
    }

    combatMgr.hudMgr.UpdateFlagStatusText();

    transform.parent = null;
    transform.position = standPos;
    transform.localScale = Vector3.one;
    currentStatus = status.home;
    SetStatusText(combatMgr.homeFlagStatusString);
    flagStand.SetIdle();

    // A capture during intermission also deactivates the flag, which runs Return and hides it.
    if (combatMgr.currentGameState == CombatManager.GameState.intermission)
    {
      Deactivate();
    }
  }

  #endregion

  public void UpdateStatusText()
  {
    // An inactive flag leaves its status text unchanged.
    if (currentStatus == status.away)
    {
      SetStatusText(combatMgr.awayFlagStatusString);
    }
    else if (currentStatus == status.held)
    {
      SetStatusText(combatMgr.heldFlagStatusString);
    }
    else if (currentStatus != status.inactive)
    {
      SetStatusText(combatMgr.homeFlagStatusString);
    }
  }

  void SetStatusText(string newString)
  {
    // Only teams 1 and 2 have status slots on CombatManager.
    if (teamId == 1)
    {
      combatMgr.currentFlagStatusTeam1 = newString;
    }
    else if (teamId == 2)
    {
      combatMgr.currentFlagStatusTeam2 = newString;
    }
  }

  void OnTriggerEnter(Collider other)
  {
    //all this should be happening on the host for OUR flag, all of hte time ... 
    if (UDPManager.isServer == true)
    {
      // Server only. Contacts are ignored during the post-throw cooldown and for non-player
      // layers, and only home or away flags react.
      if (canPickUp == false)
      {
        return;
      }

      if (other.gameObject.layer == LayerManager.playerInt)
      {
        if (currentStatus == status.home || currentStatus == status.away)
        {
          RaycastHit obstruction;
          // Level geometry between the flag center and the player blocks the contact, so a flag
          // cannot be grabbed or returned through a wall.
          if (Physics.Linecast(centerT.position, other.transform.position, out obstruction, (int)LayerManager.levelCollisions))
          {
            return;
          }

          PlayerManager otherPlayerMgr = other.gameObject.GetComponent<PlayerManager>();

          //otherwise 'grab' flag
          if (otherPlayerMgr.playerTeam != teamId)
          {
            if (otherPlayerMgr.canDamage)
              OnPickUp(otherPlayerMgr);
          }
          else
          {
            //all the functions set the flag's netsyncer, so we should be able to set the player environment/score/health/etc stats from here
            if (currentStatus == status.away)
            {
              OnReturn(other.gameObject.GetComponent<NetSyncer>().id);
            }
            else if (currentStatus == status.home)
            {
              TimestepSmoother otherSmoother = other.gameObject.GetComponent<TimestepSmoother>();
              Transform otherFlagT = otherSmoother.rendererT.FindChild("Flag");

              if (otherFlagT != null)
              {
                otherFlagT.gameObject.SendMessage("OnScore");
              }
            }
          }
        }
      }
    }
  }
}
