/*
 * Runs a healing tool with two modes. Holding primary fire attaches a curved beam to the teammate
 * nearest the crosshair and sends heal ticks to that teammate. Holding secondary fire charges a
 * self-heal; the charge lasts longer the more health is missing, and then periodic self-heal ticks
 * are applied. One HealerStatus value drives everything: the input handlers move it between
 * states, Update advances the charge and self-heal timers and fades the visuals, and LateUpdate
 * re-checks targets and redraws the beam. The owning client queues a Network* RPC for each state
 * change; remote copies apply it only when not owned, and the server relays it to the other
 * clients.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Healer : Equipment {

	/// <summary>
	/// The cross model. Its material's _Progress and _TintColor show the charge and the fade, and
	/// its yaw spins while self-healing.
	/// </summary>
	public Renderer crossRenderer;
	/// <summary>
	/// Fraction of the current self-heal charge, from 0 to 1, written to the cross material; once
	/// it exceeds 1, healing starts.
	/// </summary>
	float chargeProgress = 0;
	public AudioClip errorSfx;
	public Renderer exRenderer;
    public LineRenderer healerBeamLR;
    public ParticleSystem beamParticlesPR;
    public Damageable currentTarget;
    /// <summary>
    /// The single state value read by every input and frame method; see HealerStatus for the
    /// meaning of each value.
    /// </summary>
    HealerStatus currentHealerStatus;
    /// <summary>
    /// Seconds the current charge takes, chosen in BeginCharging from diagnoseDurationRange
    /// according to missing health.
    /// </summary>
    float currentChargeDuration;
    public BurstManager.BurstFloat maxChargeDuration;
    /// <summary>
    /// x is the charge time at 0 missing health and y the charge time at 100 missing health.
    /// </summary>
    public Vector2 diagnoseDurationRange;
    public Material healingMat;
    public Material idleMat;
    /// <summary>
    /// Yaw of the cross. It spins while healing and is eased back to frontY otherwise.
    /// </summary>
    float currentRotateY;
    public Image crosshair;
    public Image targetMarker;
    /// <summary>
    /// Kept after the beam drops involuntarily so that CheckForTarget re-attaches to the same
    /// target. It is cleared only on a voluntary release or a put-away.
    /// </summary>
    Damageable lastActiveTarget;
    /// <summary>
    /// Both width ranges hold x as the width at factor 0 and y as the width at factor 1.
    /// </summary>
    public Vector2 healBeamBaseWidthRange;
    public Vector2 healBeamEndWidthRange;
    /// <summary>
    /// Largest crosshair distance, in the units GetDistanceFromCrosshair returns, at which a target
    /// can be acquired or held; it is also the divisor for the accuracy factor.
    /// </summary>
    public float beamTargetingRadius = 500;
    public GameObject healEffectPrefab;
    /// <summary>
    /// Seconds accumulated since the last beam heal tick.
    /// </summary>
    float currentHealBeamProgress = 0;
    public BurstManager.BurstInt healBeamTickAmount;
    public DamagePackage healBeamDamagePackage;
    public AnimationCurve distanceFalloffCurve;
    /// <summary>
    /// 1 when the target is under the crosshair, falling to 0 at beamTargetingRadius.
    /// </summary>
    float latestAccuracyFactor;
    /// <summary>
    /// Heal amount accumulated toward score; every 5 units triggers one reward request.
    /// </summary>
    float healTracker;
    public Mesh thirdPersonMesh;
    /// <summary>
    /// Decides which renderer TakeOut shows: the cross in self mode, the ex renderer otherwise.
    /// </summary>
    bool inSelfMode = true;
    //alpha
    float currentHealerAlpha = 1;
    /// <summary>
    /// Degrees per second the cross spins while self-healing.
    /// </summary>
    public float healSpinSpeed = 10f;
    Color clearGreen = new Color(0, 1, 0, 0);
    public float minimumAimFactor = 0.1f;
    public float minimumDistanceFactor = 0.2f;
    /// <summary>
    /// World distance at which the distance factor for beam width reaches 1.
    /// </summary>
    public float maxDistanceFactor = 2000f;
    public int healBeamSegments = 20;
    public float healBeamStartControlDistance = 10;
    public float healBeamEndControlDistance = 10;
    int expectedHealth;
    /// <summary>
    /// Health when the charge started; if health drops below it, the charge restarts.
    /// </summary>
    int startHealth;
    public float centerSmoothing = 1;
    public float healBeamTickDuration = 0.5f;
    public DamagePackage healSelfDamagePackage;
    public int healTickAmount = 10;
    public float healFrequency = 1f;
    float healTimer;
    bool isRotating;
    /// <summary>
    /// Missing health at charge start (100 minus current health). Each self-heal tick adds
    /// healSelfDamagePackage.playerDamage, and healing ends once this is no longer positive, so the
    /// loop ends only if that value is negative.
    /// </summary>
    float neededHealth;
    /// <summary>
    /// sideY is the stowed yaw and frontY the facing-front yaw used by TakeOut, CenterCross and
    /// BeginHealing.
    /// </summary>
    float sideY = 270f;
    float frontY = 180f;
    public Renderer physicalBodyRenderer;
    public float fadeTime = 0.35f;
    private Transform proxyCrossTransform;
    /// <summary>
    /// Looked up lazily by object name in ToggleTeamNameTags.
    /// </summary>
    HUDManager hudMgr;

	public override void SetWeaponManager(WeaponManager newWeaponManager){
		base.SetWeaponManager(newWeaponManager);
	
		// Only the owner's copy moves its crosshair images into the HUD.
		if (weaponMgr.playerMgr.isMine){
			CreateCustomCrosshair();
		}
	}

    /// <summary>
    /// One assignment toggles both images, so the marker and the crosshair always appear together.
    /// </summary>
    private void ToggleCrosshair(bool shouldEnable) {
        crosshair.enabled = targetMarker.enabled = shouldEnable;
    }

    /// <summary>
    /// Must run after SetWeaponManager because it reads weaponMgr. Remote copies swap in the
    /// third-person mesh and reparent the cross. Both renderers start hidden until TakeOut shows
    /// one of them.
    /// </summary>
    public override void Start () {
		base.Start();
		currentClip = clipSize;
        currentRotateY = frontY;
        netSyncer = gameObject.GetComponent <NetSyncer>();
        currentHealerStatus = HealerStatus.idle;
        ResetHealer();

        if (!weaponMgr.playerMgr.isMine) {
            crossRenderer.gameObject.GetComponent<MeshFilter>().mesh = thirdPersonMesh;
            crossRenderer.material.SetColor("_TintColor", Color.white);
            exRenderer.gameObject.GetComponent<MeshFilter>().mesh = thirdPersonMesh;
            CreateProxyTransform();
        }
        crossRenderer.enabled = false;
        exRenderer.enabled = false;
    }

    void CreateProxyTransform() {
        // Moves the cross under this object's great-grandparent at zero local position, so it no
        // longer follows this object's own transform.
        crossRenderer.transform.parent = transform.parent.parent.parent;
        crossRenderer.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// The crosshair images live under the HUD and a remote cross lives elsewhere, so each is
    /// destroyed explicitly rather than with this object; the owner also gets the default crosshair
    /// back.
    /// </summary>
    public override void OnDestroy() {
        if (crosshair != null) {
            Destroy(crosshair.gameObject);
        }
        if (targetMarker != null) {
            Destroy(targetMarker.gameObject);
        }
        if (weaponMgr.playerMgr.isMine) {
            weaponMgr.hudMgr.ToggleDefaultCrosshair(true);
        }
        if (crossRenderer != null) {
            Destroy(crossRenderer.gameObject);
        }
    }

    /// <summary>
    /// The crosshair is centred in the hub with identity rotation and unit scale. The marker goes
    /// under the hub's parent because LateUpdate moves it by anchoredPosition to the target's
    /// screen position.
    /// </summary>
    void CreateCustomCrosshair(){
        crosshair.rectTransform.SetParent(weaponMgr.customCrosshairHub, false);
        crosshair.rectTransform.anchoredPosition3D = Vector3.zero;
        crosshair.rectTransform.localRotation = Quaternion.identity;
        crosshair.rectTransform.localScale = Vector3.one;
    
        targetMarker.rectTransform.SetParent(weaponMgr.customCrosshairHub.parent, false);
    }

    /// <summary>
    /// With no argument, scans every damageable for healable, same-team, visible and living entries
    /// and picks the one nearest the crosshair within beamTargetingRadius. With an argument, checks
    /// the held target and drops it if it is dead, out of sight, or outside the radius.
    /// </summary>
    void CheckForTarget(Damageable activeTarget = null) {
        if(activeTarget == null) {
            bool currentDamageableFound = false;
            // The best distance starts at the radius, so only candidates inside the radius can
            // win.
            float closestDamageableDistance = beamTargetingRadius;
            Damageable newTarget = null;
            for (int i = 0; i < CombatManager._damageables.Count; i++) {
                if (CombatManager._damageables[i] == null) {
                    Debug.LogError("Null damageable at " + i);
                    CombatManager._damageables.RemoveAt(i);
                    continue;
                }

                // The local player is never its own beam target.
                if (CombatManager._damageables[i] == CombatManager._localPlayerMgr) continue;

                //Healer Logic
                if (!CombatManager._damageables[i].canBeHealed) continue;
                if (CombatManager._damageables[i].team != CombatManager._localPlayerMgr.team) continue;
                if (!TelosUtilities.CheckLineOfSight(weaponMgr.playerMgr.aimPivot.position, CombatManager._damageables[i].visualTransform)) continue;
                //healee is dead
                if (CombatManager._damageables[i].currentHP < 0) continue;

                float crosshairDistance = TelosUtilities.GetDistanceFromCrosshair(weaponMgr.playerMgr.normCam, CombatManager._damageables[i].visualTransform.position, HUDManager._canvasScaler);

                // Records whether the previous target is still inside the radius, so that a
                // dropped beam can re-attach to it.
                if (crosshairDistance < beamTargetingRadius && CombatManager._damageables[i] == lastActiveTarget) {
                    currentDamageableFound = true;
                }

                // While retrying a lost beam, no replacement is chosen; only lastActiveTarget may
                // be engaged again.
                if (currentHealerStatus == HealerStatus.healingBeamAttempt && lastActiveTarget != null)  continue;

                if (crosshairDistance < closestDamageableDistance) {
                    closestDamageableDistance = crosshairDistance;
                    newTarget = CombatManager._damageables[i];
                }
            }

            // Retrying and the old target is back in range: re-engage it. Retrying with no
            // previous target: engage the nearest target, if any. Idle with no previous target:
            // only highlight the nearest. Otherwise: clear the target. Example: idle, radius 500,
            // teammate A at 120 and B at 300 gives currentTarget A and a marker, but no beam until
            // primary fire.
            if (currentDamageableFound && currentHealerStatus == HealerStatus.healingBeamAttempt) {
                currentTarget = lastActiveTarget;
                EngageHealBeamTarget();
            }
            else if(lastActiveTarget == null && currentHealerStatus == HealerStatus.healingBeamAttempt) {
                currentTarget = newTarget;
                if(currentTarget != null) EngageHealBeamTarget();
            }
            else if(lastActiveTarget == null) {
                currentTarget = newTarget;
            }
            else {
                currentTarget = null;
            }
        }
        else {
            // Each failure below disengages involuntarily, which keeps lastActiveTarget and
            // switches to healingBeamAttempt.
            if(currentTarget.currentHP < 0) {
                DisengageHealBeamTarget();
                return;
            }

            if (!TelosUtilities.CheckLineOfSight(weaponMgr.playerMgr.aimPivot.position, currentTarget.visualTransform)) {
                DisengageHealBeamTarget();
                return;
            }
            float crosshairDistance = TelosUtilities.GetDistanceFromCrosshair(weaponMgr.playerMgr.normCam, currentTarget.visualTransform.position, HUDManager._canvasScaler);

            if (crosshairDistance > beamTargetingRadius) {
                DisengageHealBeamTarget();
            }
            // Example: a distance of 125 with radius 500 gives 1 - 0.25 = 0.75; any distance
            // beyond the radius clamps to 0.
            latestAccuracyFactor = Mathf.Clamp01(1 - (crosshairDistance / beamTargetingRadius));
        }
    }

    /// <summary>
    /// Remote copies skip the targeting scan, so they recompute accuracy here each frame, for beam
    /// width only.
    /// </summary>
    void CalculateAccuracyFactor() {
        if (currentTarget != null) {
            float crosshairDistance = TelosUtilities.GetDistanceFromCrosshair(weaponMgr.playerMgr.normCam, currentTarget.visualTransform.position, HUDManager._canvasScaler);
            latestAccuracyFactor = Mathf.Clamp01(1 - (crosshairDistance / beamTargetingRadius));
        }
    }

    /// <summary>
    /// A player target is sent by netSyncer id so remote copies can resolve its PlayerManager. A
    /// deployable is told directly through SendMessage. A drone gets no notification.
    /// </summary>
    void EngageHealBeamTarget() {
        currentHealerStatus = HealerStatus.healingBeam;
        lastActiveTarget = currentTarget;
        healerBeamLR.enabled = true;
        if (currentTarget.myType == Damageable.DamageableType.player) {
            NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkSetTarget", NetworkSerializer.sInt(currentTarget.GetComponent<PlayerManager>().netSyncer.id));
        }
        else if (currentTarget.myType == Damageable.DamageableType.deployable) {
            currentTarget.SendMessage("OnBeingTargeted", netSyncer.id);
        }
        else if (currentTarget.myType == Damageable.DamageableType.drone) {
            
        }
    }

    /// <summary>
    /// Ignored on the owner. Unlike NetworkSetTarget, it does not relay from the server.
    /// </summary>
    public void NetworkSetDeployableTarget(Damageable newTarget) {
        if (weaponMgr.playerMgr.isMine) return;

        currentTarget = newTarget;

        healerBeamLR.enabled = true;
        currentHealerStatus = HealerStatus.healingBeam;
        beamParticlesPR.Play();
        GetComponent<AudioSource>().Play();
    }

    public void NetworkSetTarget(byte[] targetBytes) {
        if (weaponMgr.playerMgr.isMine) return;

        // Resolves the sent id to a PlayerManager and switches the beam on. The server forwards
        // the same bytes to the clients.
        int newID = NetworkSerializer.dInt(targetBytes);
        NetSyncer target = NetworkTrafficManager.FindNetSyncer(newID);
        currentTarget = target.gameObject.GetComponent<PlayerManager>();

        healerBeamLR.enabled = true;
        currentHealerStatus = HealerStatus.healingBeam;
        beamParticlesPR.Play();
        GetComponent<AudioSource>().Play();

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id , "NetworkSetTarget", targetBytes);
        }
    }

    /// <summary>
    /// An involuntary drop keeps lastActiveTarget and leaves particles and audio running in
    /// healingBeamAttempt, so LateUpdate keeps scanning to re-attach. A voluntary drop resets to
    /// idle. Remote copies are told to disable the beam either way.
    /// </summary>
    void DisengageHealBeamTarget(bool voluntarily = false) {
        currentTarget = null;

        healerBeamLR.enabled = false;
        if (!voluntarily) {
            currentHealerStatus = HealerStatus.healingBeamAttempt;
        }
        else {
            lastActiveTarget = null;
            currentHealerStatus = HealerStatus.idle;
            beamParticlesPR.Stop();
            GetComponent<AudioSource>().Stop();
        }

        NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkDisableBeam");
    }

    public override void Update () {
        //Alpha Lerping
        bool alphaLerping = false;
        // Alpha rises toward 1 over fadeTime seconds while charging and falls to 0 otherwise.
        // Example: with fadeTime 0.35 at 60 fps it moves about 0.048 per frame, so a full fade
        // takes about 21 frames.
        if(currentHealerStatus == HealerStatus.charging && currentHealerAlpha < 1) {
            currentHealerAlpha += Time.deltaTime / fadeTime;
            alphaLerping = true;
        }
        else if(currentHealerAlpha > 0 && currentHealerStatus != HealerStatus.charging) {
            currentHealerAlpha -= Time.deltaTime / fadeTime;
            alphaLerping = true;
        }
        currentHealerAlpha = Mathf.Clamp01(currentHealerAlpha);

        // Only the owner's cross is tinted, and not while healing, since healingMat has replaced
        // the idle material then.
        if (alphaLerping && currentHealerStatus != HealerStatus.healing && weaponMgr.playerMgr.isMine) {
            crossRenderer.material.SetColor("_TintColor", Color.Lerp(PRIRITIX_Utilities.ClearWhite(), Color.white, currentHealerAlpha));
        }

        if(currentHealerStatus == HealerStatus.healing) {
            crosshair.color = targetMarker.color = PRIRITIX_Utilities.ClearWhite();
        }
        else {
            // The crosshair and marker fade opposite to the cross: fully visible at alpha 0,
            // hidden at alpha 1.
            crosshair.color = Color.Lerp(PRIRITIX_Utilities.ClearWhite(), Color.white, 1 - currentHealerAlpha);
            targetMarker.color = Color.Lerp(clearGreen, Color.green, 1 - currentHealerAlpha);
        }
        
        //Charging
        if(currentHealerStatus == HealerStatus.charging) {
            //if player takes damage, restart the charge
            if(weaponMgr.playerMgr.currentHealth < startHealth) {
                // BeginCharging sets startHealth to the reduced health, so each hit restarts the
                // charge only once.
                BeginCharging();
            }

            // Example: with currentChargeDuration 4 s, progress grows by 0.25 per second and
            // healing begins just after 4 s.
            chargeProgress += Time.deltaTime / currentChargeDuration;
            UpdateCrossProgress();

            if (chargeProgress > 1) {
                BeginHealing();
            }
        }
        else if(currentHealerStatus == HealerStatus.healing) {
            // healTimer passes 1 every healFrequency seconds. Each pass triggers one HealTick
            // while health is still needed; otherwise the status returns to idle.
            healTimer += Time.deltaTime / healFrequency;
            if (healTimer > 1) {
                if (neededHealth > 0) {
                    healTimer = 0;
                    HealTick();
                }
                else {
                    //Heal Finished
                    currentHealerStatus = HealerStatus.idle;
                }
            }
        }

        // isRotating is set by BeginHealing. Once the status leaves healing, ResetHealer clears it
        // and starts easing the cross back, but the spin still applies on this frame.
        if (isRotating) {
            if (currentHealerStatus != HealerStatus.healing) {
                ResetHealer();
            }
            currentRotateY += healSpinSpeed * Time.deltaTime;
            // Keeps the yaw within 0 to 360.
            if (currentRotateY > 360) {
                currentRotateY = currentRotateY - 360;
            }
            PositionCross(currentRotateY);
        }

        // Remote copies reapply the current yaw every frame.
        if (!weaponMgr.playerMgr.isMine) {
            PositionCross(currentRotateY);
        }

        // Editor only: pressing H sets this healer's player health to a random value from 1 to 98,
        // since the integer Range excludes its upper bound.
        if (Application.isEditor && Input.GetKeyDown(KeyCode.H)) {
            weaponMgr.playerMgr.SetHealth(Random.Range(1, 99));
        }
    }


    /// <summary>
    /// Runs after every Update call, so targeting and the beam see this frame's state.
    /// </summary>
    void LateUpdate() {
        if(weaponMgr.playerMgr.isMine && isActive) { //Targeting
            // An idle scan only highlights a target; a scan during healingBeamAttempt may engage
            // one.
            if(currentHealerStatus == HealerStatus.idle || currentHealerStatus == HealerStatus.healingBeamAttempt) {
                CheckForTarget();
            }
            else if (currentHealerStatus == HealerStatus.healingBeam) {
                CheckForTarget(currentTarget);
            }

            // The marker tracks the target's position on screen.
            if(currentTarget != null) {
                targetMarker.rectTransform.anchoredPosition = TelosUtilities.GetFieldIconPosition(weaponMgr.playerMgr.normCam, currentTarget.visualTransform.position, HUDManager._canvasScaler);
                targetMarker.enabled = true;
            }
            else {
                targetMarker.enabled = false;
            }
        }
        else if (!weaponMgr.playerMgr.isMine) {
            CalculateAccuracyFactor();
        }


        if(currentHealerStatus == HealerStatus.healingBeam) {
            Vector3 startPoint = beamParticlesPR.transform.position;
            Vector3 firstPersonStartPoint = weaponMgr.viewCamera.transform.position;
            if (!weaponMgr.playerMgr.isMine) firstPersonStartPoint = weaponMgr.transform.position;

            //Calculate beam width
            float distanceFactor = Mathf.Clamp01(Mathf.InverseLerp(0, maxDistanceFactor, Vector3.Distance(weaponMgr.playerMgr.aimPivot.position, currentTarget.visualTransform.position)));
            float beamWidthFactorFromDistance = Mathf.Lerp(minimumDistanceFactor, 1f, distanceFalloffCurve.Evaluate(distanceFactor));
            float beamWidthFactorFromRange = Mathf.Lerp(minimumAimFactor, 1, latestAccuracyFactor);
            float finalBeamWidthFactor = beamWidthFactorFromDistance * beamWidthFactorFromRange;

            healerBeamLR.SetWidth(Mathf.Lerp(healBeamBaseWidthRange.x, healBeamBaseWidthRange.y, finalBeamWidthFactor), Mathf.Lerp(healBeamEndWidthRange.x, healBeamEndWidthRange.y, finalBeamWidthFactor));

            Vector3 firstPersonPosition = Vector3.zero;
            // Only the owner applies heal ticks; remote copies only draw the beam.
            if (weaponMgr.playerMgr.isMine) {
                currentHealBeamProgress += Time.deltaTime;
                if (currentHealBeamProgress > healBeamTickDuration) {
                    currentHealBeamProgress = 0;
                    DamagePackage newPack = healBeamDamagePackage;
                    // The tick's strength equals the width factor, so aim and distance scale each
                    // heal.
                    newPack.strength = finalBeamWidthFactor;
                    PlayerManager.DamageData beamDamageData = new PlayerManager.DamageData(newPack, weaponMgr.playerMgr.netSyncer.owner);
                    currentTarget.OnLocalDamage(beamDamageData);
                    SpawnHealEffect(currentTarget.visualTransform.position);

                    // Score is counted only while the target is still below max HP after the tick.
                    if (currentTarget.currentHP < currentTarget.maxHP) {
                        TrackHealingForScore(newPack.playerDamage * newPack.strength);
                    }
                }

                firstPersonPosition = ConvertPositionForFOV(startPoint);
            }
            else {
                firstPersonPosition = startPoint;
            }
            Vector3 endPoint = firstPersonPosition;

            if (currentTarget != null) {
                endPoint = currentTarget.beamTarget.position;

                healerBeamLR.SetVertexCount(healBeamSegments);
                // Samples a Bezier curve at healBeamSegments points, with t running from 0 to 1
                // inclusive; this needs at least 2 segments. The start control point pushes out
                // along the aim direction and the end control point pulls back toward the shooter,
                // which makes the beam bend.
                for (int i = 0; i < healBeamSegments; i++) {
                    float t = (float)i / (float)(healBeamSegments - 1);
                    Vector3 startControlPoint = firstPersonPosition + weaponMgr.playerMgr.aimPivot.forward * healBeamStartControlDistance;
                    Vector3 endControlPoint = endPoint + (weaponMgr.playerMgr.aimPivot.position - endPoint).normalized * healBeamEndControlDistance;
                    healerBeamLR.SetPosition(i, PRIRITIX_Utilities.CalculateBezierPoint(t, firstPersonPosition, startControlPoint, endPoint, endControlPoint));
                }
            }
            else {
                Debug.Log("Beam on with No target!") ;
            }
        }
    }

    /// <summary>
    /// Abs makes the sign of the heal amount irrelevant. Example: 3 + 3 = 6 &gt; 5 sends one
    /// request and leaves 1. Each call sends at most one request.
    /// </summary>
    void TrackHealingForScore(float newHealAmount) {
        healTracker += Mathf.Abs(newHealAmount);

        //Give points every 5;
        if(healTracker > 5) {
            healTracker -= 5;
            NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "OnClientRequestHealPoints");
        }
    }

    /// <summary>
    /// Reached through the RPC; gives this player's netSyncer a "HealOther" reward of 1.
    /// </summary>
    public void OnClientRequestHealPoints() {
        ScoringManager.RewardInput newInput = new ScoringManager.RewardInput(
                    weaponMgr.playerMgr.netSyncer, "HealOther", 1f);
        ScoringManager.GiveReward(newInput);
    }

    /// <summary>
    /// The owner broadcasts the position, then every copy spawns the effect locally.
    /// NetworkSpawnHealEffect skips the owner and relays on the server.
    /// </summary>
    void SpawnHealEffect(Vector3 pos) {
        if (weaponMgr.playerMgr.isMine) {
            NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkSpawnHealEffect", NetworkSerializer.sVector3(pos));
        }

        Instantiate(healEffectPrefab, pos, Quaternion.identity);
    }

    public void NetworkSpawnHealEffect(byte[] posBytes) {
        if (weaponMgr.playerMgr.isMine) return;

        SpawnHealEffect(NetworkSerializer.dVector3(posBytes));

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id , "NetworkSpawnHealEffect", posBytes);
        }
    }

    /// <summary>
    /// Only the owner applies the package to itself, but every copy advances neededHealth, so
    /// remote copies stop ticking at the same point.
    /// </summary>
    void HealTick() {
        if (weaponMgr.playerMgr.isMine) {
            PlayerManager.DamageData selfHealData = new PlayerManager.DamageData(healSelfDamagePackage, weaponMgr.playerMgr.netSyncer.owner);
            weaponMgr.playerMgr.OnLocalDamage(selfHealData);
        }
        neededHealth += healSelfDamagePackage.playerDamage;
    }
    
    /// <summary>
    /// Each frame closes deltaTime × centerSmoothing of the remaining gap to frontY, then snaps
    /// once within 0.01 degrees.
    /// </summary>
    IEnumerator CenterCross() {
        while (Mathf.Abs(currentRotateY - frontY) > 0.01f) {
            currentRotateY = Mathf.Lerp(currentRotateY, frontY, Time.deltaTime * centerSmoothing);
            PositionCross(currentRotateY);
            yield return null;
        }
        currentRotateY = frontY;
        PositionCross(currentRotateY);
    }

    /// <summary>
    /// Returns everything to idle. Called from Start, Reset, and when spinning ends after a heal.
    /// The cross is hidden only if the equipment is not active.
    /// </summary>
    void ResetHealer() {
        StartCoroutine(CenterCross());
        isRotating = false;
        crossRenderer.material = idleMat;
        if (!weaponMgr.playerMgr.isMine) {
            crossRenderer.material.SetColor("_TintColor", Color.white);
        }
        chargeProgress = 0;
        UpdateCrossProgress();
        currentHealerStatus = HealerStatus.idle;
        healerBeamLR.enabled = false;
        beamParticlesPR.Stop();
        GetComponent<AudioSource>().Stop();
        if (!isActive) {
            crossRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Example: health 40 gives neededHealth 60, so the duration is 60% of the way from x to y;
    /// with the range (1, 5) that is 3.4 s.
    /// </summary>
    void BeginCharging() {
        neededHealth = 100 - weaponMgr.playerMgr.currentHealth;
        currentChargeDuration = Mathf.Lerp(diagnoseDurationRange.x, diagnoseDurationRange.y, neededHealth / 100f);
        startHealth = weaponMgr.playerMgr.currentHealth;
        chargeProgress = 0;
        currentHealerStatus = HealerStatus.charging;
        
        if (weaponMgr.playerMgr.isMine) {
            NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkBeginCharging");
        }
    }

    /// <summary>
    /// Remote copy of BeginCharging that uses the replicated health; the server relays it.
    /// </summary>
    public void NetworkBeginCharging() {
        if (weaponMgr.playerMgr.isMine) return;

        neededHealth = 100 - weaponMgr.playerMgr.currentHealth;
        currentChargeDuration = Mathf.Lerp(diagnoseDurationRange.x, diagnoseDurationRange.y, neededHealth / 100f);
        startHealth = weaponMgr.playerMgr.currentHealth;
        chargeProgress = 0;
        currentHealerStatus = HealerStatus.charging;

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id , "NetworkBeginCharging");
        }
    }

    /// <summary>
    /// Starts spinning from the front. healingMat stays on until ResetHealer restores idleMat.
    /// </summary>
    void BeginHealing() {
        crossRenderer.material = healingMat;
        chargeProgress = 1;
        UpdateCrossProgress();
        currentHealerStatus = HealerStatus.healing;
        isRotating = true;
        currentRotateY = frontY;
    }

    /// <summary>
    /// Writes the charge fraction to the material's _Progress property.
    /// </summary>
    void UpdateCrossProgress() {
        crossRenderer.material.SetFloat("_Progress", chargeProgress);
    }

    /// <summary>
    /// Remote-only beam switch-on without a target; the server relays it.
    /// </summary>
    public void NetworkEnableBeam() {
        if (weaponMgr.playerMgr.isMine) return;

        healerBeamLR.enabled = true;
        currentHealerStatus = HealerStatus.healingBeam;
        beamParticlesPR.Play();
        GetComponent<AudioSource>().Play();

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id , "NetworkEnableBeam");
        }
    }

    /// <summary>
    /// Remote-only beam switch-off; the server relays it.
    /// </summary>
    public void NetworkDisableBeam() {
        if (weaponMgr.playerMgr.isMine) return;

        currentHealerStatus = HealerStatus.idle;
        healerBeamLR.enabled = false;
        beamParticlesPR.Stop();
        GetComponent<AudioSource>().Stop();

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id , "NetworkDisableBeam");
        }
    }

    /// <summary>
    /// Primary fire is refused during self-heal. From idle, it engages the highlighted target
    /// immediately, or enters healingBeamAttempt so LateUpdate engages the first target found;
    /// particles and audio start either way.
    /// </summary>
    public override void PrimaryFireStart() {
        if (currentHealerStatus == HealerStatus.charging || currentHealerStatus == HealerStatus.healing) {
            GetComponent<AudioSource>().PlayOneShot(errorSfx);
        }
        else if (currentHealerStatus == HealerStatus.idle ) {
            if (currentTarget == null) {
                currentHealerStatus = HealerStatus.healingBeamAttempt;
            }
            else {
                EngageHealBeamTarget();
            }
            beamParticlesPR.Play();
            GetComponent<AudioSource>().Play();
        }
    }

    public override void PrimaryFireContinue() {}

    /// <summary>
    /// Releasing ends an attached beam voluntarily, or cancels an attempt and forgets the last
    /// target.
    /// </summary>
    public override void PrimaryFireEnd() {
        if (currentHealerStatus == HealerStatus.healingBeam) {
            DisengageHealBeamTarget(true);
        }
        else if (currentHealerStatus == HealerStatus.healingBeamAttempt) {
            currentHealerStatus = HealerStatus.idle;
            beamParticlesPR.Stop();
            GetComponent<AudioSource>().Stop();
            lastActiveTarget = null;
        }
    }

    /// <summary>
    /// Refused with the error sound during a beam or self-heal, or when health is exactly 100.
    /// </summary>
    public override void SecondaryFireStart() {
        if (currentHealerStatus == HealerStatus.healingBeam || currentHealerStatus == HealerStatus.healing) {
            GetComponent<AudioSource>().PlayOneShot(errorSfx);
        }
        else if (currentHealerStatus == HealerStatus.idle ) {
            if (weaponMgr.playerMgr.currentHealth == 100) {
                GetComponent<AudioSource>().PlayOneShot(errorSfx);
                return;
            }
            else {
                BeginCharging();
            }
        }
    }

    /// <summary>
    /// Holding secondary starts a new charge whenever the status is back at idle, for example after
    /// a heal finishes while health is still below 100.
    /// </summary>
    public override void SecondaryFireContinue() {
        if (currentHealerStatus == HealerStatus.idle ) {
            if (weaponMgr.playerMgr.currentHealth == 100) {
                return;
            }
            else {
                BeginCharging();
            }
        }
    }

    /// <summary>
    /// Releasing before the charge completes cancels it; once healing has begun, releasing has no
    /// effect.
    /// </summary>
    public override void SecondaryFireEnd() {
        if (currentHealerStatus == HealerStatus.charging) {
            chargeProgress = 0;
            UpdateCrossProgress();
            currentHealerStatus = HealerStatus.idle;

            if (weaponMgr.playerMgr.isMine) {
                NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkAbortCharge");
            }
        }
    }

    public void NetworkAbortCharge() {
        if (weaponMgr.playerMgr.isMine) return;

        chargeProgress = 0;
        UpdateCrossProgress();
        currentHealerStatus = HealerStatus.idle;

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id , "NetworkAbortCharge");
        }
    }

    //For taking out / putting away equipment
	public override IEnumerator TakeOut () {
		isActive = true;
		ResetRotator();
        physicalBodyRenderer.enabled = true;
        if (inSelfMode) {
            crossRenderer.enabled = true;
        }
        else {
            exRenderer.enabled = true;
            ToggleTeamNameTags(true);
        }

        if (weaponMgr.playerMgr.isMine) {
            weaponMgr.hudMgr.UpdateAmmo(-1);
            weaponMgr.hudMgr.ToggleDefaultCrosshair(false);
            ToggleCrosshair(true);
        }

		if (weaponMgr.playerMgr.isMine){
            float lerper = 0;
            while (lerper < 1) {
                // InOutCubic easing is applied to the side-to-front sweep.
                PositionCross(Mathf.Lerp(sideY, frontY, Easer.Ease(EaserEase.InOutCubic, 0, 1, lerper)));
                lerper += Time.deltaTime / takeOutDuration;
                yield return null;
            }
        }
		yield return null;
	}

	public override IEnumerator PutAway (){
        // The owner drops the beam and any pending charge but lets a self-heal continue, then
        // waits putAwayDuration before hiding.
        if (weaponMgr.playerMgr.isMine) {
            weaponMgr.hudMgr.ToggleDefaultCrosshair(true);

            //Drop healing action
            if (currentHealerStatus == HealerStatus.healingBeam || currentHealerStatus == HealerStatus.healingBeamAttempt) {
                currentHealerStatus = HealerStatus.idle;
                healerBeamLR.enabled = false;
                lastActiveTarget = currentTarget = null;
                beamParticlesPR.Stop();
                GetComponent<AudioSource>().Stop();

                NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkDisableBeam");
            }
            //Drop charging
            if (currentHealerStatus != HealerStatus.healing) {
                chargeProgress = 0;
                UpdateCrossProgress();
                currentHealerStatus = HealerStatus.idle;

                if (weaponMgr.playerMgr.isMine) {
                    NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkAbortCharge");
                }
            }

            yield return new WaitForSeconds(putAwayDuration);
        }

        ToggleTeamNameTags(false);

        yield return null;
		// Tells the weapon manager the put-away has finished.
		weaponMgr.isPuttingAway = false;
        // The cross stays visible during a self-heal so its spin remains seen.
        if (currentHealerStatus != HealerStatus.healing) {
            crossRenderer.enabled = false;
        }
        exRenderer.enabled = false;
        isActive = false;

        if (weaponMgr.playerMgr.isMine) {
            ToggleCrosshair(false);
        }

        physicalBodyRenderer.enabled = false;
    }

    void PositionCross(float yRot) {
        // Only the yaw changes; the X angle stays fixed at 270.
        crossRenderer.transform.localEulerAngles = new Vector3(270, yRot, 0);
    }

    /// <summary>
    /// Self mode shows the cross and hides teammate tags.
    /// </summary>
    public void SetToSelfMode() {
        crossRenderer.enabled = true;
        exRenderer.enabled = false;
        inSelfMode = true;
        ToggleTeamNameTags(false);
    }

    /// <summary>
    /// Other mode shows the ex renderer and teammate tags.
    /// </summary>
    public void SetToOtherMode() {
        crossRenderer.enabled = false;
        exRenderer.enabled = true;
        inSelfMode = false;
        ToggleTeamNameTags(true);
    }

    void ToggleTeamNameTags(bool shouldShow) {
        // Affects only the owner's HUD. hudMgr is found once by the object name "_HUD" and then
        // reused.
        if (!weaponMgr.playerMgr.isMine) return;

        if(hudMgr == null) {
            hudMgr = GameObject.Find("_HUD").GetComponent<HUDManager>();
        }

        hudMgr.canSeeTeammates = shouldShow;
    }
    
    /// <summary>
    /// Remote mirror of SetToSelfMode; the server relays it.
    /// </summary>
    public void NetworkSetToSelfMode() {
        if (weaponMgr.playerMgr.isMine) return;

        SetToSelfMode();

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id , "NetworkSetToSelfMode");
        }
    }

    /// <summary>
    /// Remote mirror of SetToOtherMode; the server relays it.
    /// </summary>
    public void NetworkSetToOtherMode() {
        if (weaponMgr.playerMgr.isMine) return;

        SetToOtherMode();

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id , "NetworkSetToOtherMode");
        }
    }
    //For force putting away equipment
    public override void PutAwayImmediately() {
        if (weaponMgr.playerMgr.isMine) {
            weaponMgr.hudMgr.ToggleDefaultCrosshair(true);

            //Drop healing action
            if (currentHealerStatus == HealerStatus.healingBeam || currentHealerStatus == HealerStatus.healingBeamAttempt) {
                currentHealerStatus = HealerStatus.idle;
                healerBeamLR.enabled = false;
                lastActiveTarget = currentTarget = null;
                beamParticlesPR.Stop();
                GetComponent<AudioSource>().Stop();

                NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkDisableBeam");
            }

            PositionCross(sideY);
            //Drop charging
            chargeProgress = 0;
            UpdateCrossProgress();
            currentHealerStatus = HealerStatus.idle;

            if (weaponMgr.playerMgr.isMine && UDPManager.isServer == false) {
                NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkAbortCharge");
            }
        }

        ToggleTeamNameTags(false);

        if (currentHealerStatus != HealerStatus.healing) {
            crossRenderer.enabled = false;
        }
        exRenderer.enabled = false;
        isActive = false;
        physicalBodyRenderer.enabled = false;

        if (weaponMgr.playerMgr.isMine) {
            ToggleCrosshair(false);
        }
    }

    //For stopping all equipment coroutines
    public override void Reset () {
		ResetHealer();
	}

    /// <summary>
    /// healingBeamAttempt means fire is held with no valid target yet, while healingBeam means the
    /// beam is attached.
    /// </summary>
    public enum HealerStatus {
        idle,
        charging,
        healing,
        healingBeam,
        healingBeamAttempt
    }

}
