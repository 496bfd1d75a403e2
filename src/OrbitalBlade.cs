/*
 * Drives a melee-and-teleport weapon with two independent systems, both ticked from Update. The
 * primary button stabs: a target is picked from CombatManager's damageables by range, aim cone and
 * line of sight, then charged while the player keeps aim until it explodes, after which the blade
 * cools down back to idle. The secondary button launches an orb that travels for a fixed lifespan,
 * and releasing the button moves the player's root to the orb, applying any gravity transition it
 * crossed. Every action runs locally on the owning copy and is mirrored through Network* handlers:
 * the owner queues an RPC, remote copies ignore it when they are the owner, and the server relays
 * it to clients.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Blade states advance idle, stabbing, then charging or cooldown, and back to idle; a new stab is
/// only accepted in idle.
/// </summary>
public class OrbitalBlade : Weapon {
    public enum OrbitalBladeState {
        idle,
        stabbing,
        charging,
        cooldown
    }

    /// <summary>
    /// Gravity change recorded while the orb crosses a GravityTransition trigger and applied to the
    /// player when they teleport to the orb.
    /// </summary>
    public enum QueuedGravityTransition {
        none,
        normG,
        zeroG
    }
    
    public Equippable.ProjectileInfo orbProjectileInfo;
    public GameObject customCrosshairPrefab;
    public Vector3 bladeIdlePos;
    public Vector3 bladeIdleRot;
    public Vector3 bladeStabPos;
    public Vector3 bladeStabRot;
    public Vector3 bladeChargePos;
    public Vector3 bladeChargeRot;
    public Transform bladeT;
    public Renderer blinker;
    private vp_Spring bladePositionSpring;
    private vp_Spring bladeRotationSpring;
    public AudioClip stabSfx;
    public AudioClip cooldownSfx;
    public AudioClip chargingSfx;
    public AudioClip teleportSfx;
    public AudioClip orbFireSfx;
    public AudioClip stabConfirmSfx;
    public AudioClip confirmStuck;
    public AudioClip warnStuck;
    public Image crosshair;
    public Image crosshairGradient;
    public Image crosshairGuideLeft;
    public Image crosshairGuideRight;
    public OrbitalBladeState currentOrbitalBladeState;
    public Transform bladeGem;
    /// <summary>
    /// Sampled from teleportOrbSpeed each time an orb is fired, so one flight keeps a single speed.
    /// </summary>
    private float currentTeleportOrbSpeed;
    /// <summary>
    /// Start point of the linecast against gravity transition triggers; seeded with the player's
    /// position at fire time, then advanced to the orb each frame.
    /// </summary>
    private Vector3 lastPosition;
    public QueuedGravityTransition currentGravityTransition;
    public AudioClip teleportRegenSfx;

    public override void SetWeaponManager(WeaponManager newWeaponManager)
    {
        base.SetWeaponManager(newWeaponManager);
        CreateCustomCrosshair();
    }

    private void CreateCustomCrosshair()
    {
        // worldPositionStays is false so the crosshair adopts the hub's space instead of keeping
        // its world placement; the next three lines then center it and clear any rotation or scale
        // from the prefab.
        crosshair.rectTransform.SetParent(weaponMgr.customCrosshairHub, false);

        crosshair.rectTransform.anchoredPosition3D = Vector3.zero;
        crosshair.rectTransform.localRotation = Quaternion.identity;
        crosshair.rectTransform.localScale = Vector3.one;
    }

    private void InitializeHitbox()
    {
    } 
    
    /// <summary>
    /// Both alphas are kept in 0..1; they rise while charging and fall by 2 per second otherwise,
    /// so a full fade takes 0.5 seconds.
    /// </summary>
    private float crosshairGradientAlpha;
    private float crosshairGuideAlpha;
    /// <summary>
    /// Anchored-position offset the two guides start from on each side; they slide to 0 as the
    /// charge fills.
    /// </summary>
    private float guideHorizontalStart = 72f;
    /// <summary>
    /// Written by ChargeExplosion from the aim at the current target and read by UpdateCrosshair to
    /// tint the gradient.
    /// </summary>
    private float crosshairAimFactor;
    /// <summary>
    /// Candidate currently highlighted in the world; it is kept between frames and only replaced
    /// after it fails a range, aim or sight check.
    /// </summary>
    private Damageable potentialTarget;
    private float currentGemRotateSpeed;
    public float stabDuration = 0.1f;
    public float bladeRange = 10f;
    public float bladeWidth = 3f;
    public float gemRotateSpeed = 1f;

    private bool abortedStab = false;

    public float idleBladeWidth = 0.2f;
    public Transform bladeOne;
    public Transform bladeTwo;
    /// <summary>
    /// Last width given to SetBladeWidth, used as the starting point of the next MoveBlade
    /// interpolation.
    /// </summary>
    private float currentBladeWidth;

    public float stabRange = 22f;
    /// <summary>
    /// Threshold on GetAimFactorWithDistance's result; a candidate must score above it to be
    /// picked, and below it to be dropped.
    /// </summary>
    public float stabConeTolerance = 0.5f;

    public Transform stabEffectScaler;
    public Renderer stabEffectRenderer;
    private Color stabEffectColor;

    public float stabBladeWidth = 1f;
    public float chargeBladeWidth = 0.75f;
    public float cooldownBladeWidth = 0.5f;

    public DamagePackage stabDamagePackage;
    public BurstManager.BurstInt stabDamage;

    public float stabWaitTime = 0.1f;
    public float resetDuration = 0.1f;
    public float cooldownDuration = 2f;

    public BurstManager.BurstInt explosionDamage;

    public GameObject blinkerPrefab;
    /// <summary>
    /// Blinker instance parented to the current target for one charge; ResetBlade and
    /// PutAwayImmediately destroy it.
    /// </summary>
    private GameObject currentBlinkerHub;
    
    public Transform energyBlade;
    /// <summary>
    /// Negative, against the positive gemRotateSpeed, so the gem spins the other way while cooling
    /// down and then eases back.
    /// </summary>
    public float maxCooldownGemSpeed = -150f;
    public ParticleSystem chargeParticles;

    public Damageable currentTarget;

    /// <summary>
    /// Seconds between blinker toggles: x applies at an empty charge and y at a full one,
    /// interpolated by chargeLerper.
    /// </summary>
    public Vector2 blinkFrequencyRange;
    private float blinkTimer;

    private float chargeStartTime;
    public AudioClip chargeErrorSfx;

    public Renderer bladeBlinker;

    public DamagePackage explosionDamagePackage;
    public SplashDamagePackage explosionSplashPackage;

    public GameObject explosionPrefab;
    /// <summary>
    /// Charge progress in 0..1; the target explodes when it reaches 1 on the owning copy.
    /// </summary>
    private float chargeLerper;
    public BurstManager.BurstFloat chargeDuration;

    public Transform teleportOrb;
    public Material swipeMaterial;
    public Material teleportMaterial;
    public Material chargeMaterial;
    
    private Vector3 teleportOrbStartPos;
    private Vector3 teleportOrbDirection;
    private float setupLerper;
    /// <summary>
    /// Fraction of teleportOrbLifespan the current orb has flown; values above 1 end the flight.
    /// </summary>
    private float movementLerper;
    private bool canOrb = true;
    public float teleportOrbSetupDuration = 0.1f;
    public float teleportOrbLifespan = 2f;
    public float orbCooldown = 0.75f;
    public BurstManager.BurstFloat teleportOrbSpeed;
    public float teleportDuration = 0.15f;

    public float teleportDistance = 60f;
    public float teleportRegenTime = 3f;
    /// <summary>
    /// Regeneration stops adding charges once currentClip reaches this count.
    /// </summary>
    public int teleportChargeCount = 4;
    
    /// <summary>
    /// Seconds until the next teleport charge is restored; only counted down on the owning copy.
    /// </summary>
    private float currentRegenTimer;
    // Extra movement the orb inherits from the player when it is fired
    private Vector3 activeOrbInheritance = Vector3.zero;
    public float teleportWarningDuration = 0.2f;
    public float teleportArtifactFrequency = 5f;
    private Vector3 teleportOrigin;
    
    public Color teleportingColor;
    public Color teleportingColorWarning;
    public ParticleSystem orbParticles;
    public ParticleSystem orbWarningParticles;
    /// <summary>
    /// hasWarned makes the warning fire once per flight; warningFactor is the movementLerper value
    /// where it fires.
    /// </summary>
    private bool hasWarned;
    private float warningFactor;

    public Renderer teleportingEffect;
    private Color teleportingEffectColor;

    /// <summary>
    /// Kept in 0..1 and used to fade the teleporting effect's tint in and out.
    /// </summary>
    private float teleportingEffectTransparency;
    public float teleportingEffectRotationSpeed = 10f;

    /// <summary>
    /// Set when an orb expires or hits something, so holding the button does not refire; a fresh
    /// press clears it.
    /// </summary>
    private bool waitedTooLong = false;
    public ParticleSystem oldPosParticles;

    public Material artifactM;
    private float artifactFadeDuration = 1f;

    /// <summary>
    /// Orb position on the previous frame, used as the start of the collision linecast.
    /// </summary>
    private Vector3 lastOrbPos;
    /// <summary>
    /// Compared with movementLerper, so it is a fraction of the lifespan: with the defaults, 0.4 of
    /// 2 seconds means the orb must fly 0.8 seconds before a teleport is allowed.
    /// </summary>
    public float minimumTeleportDistance = 0.4f;
    /// <summary>
    /// True while an orb is in flight or a teleport routine is moving the player; blocks new orbs.
    /// </summary>
    private bool isTeleporting;
    public Renderer orbGuide;
    public AudioClip teleportErrorSfx;
    /// <summary>
    /// Set when the button is released too early; Update then teleports as soon as the orb passes
    /// the minimum.
    /// </summary>
    private bool autoTeleport;

    public GameObject visuals;
    public Material highlightMat;

    public override void Start (){
		base.Start();
        currentClip = clipSize;
        teleportingEffect.gameObject.SetActive(false);
        orbGuide.enabled = false;

        // The effect's original tint is captured before UpdateTeleportingEffect starts fading it,
        // since that fade lerps from clear to this stored color.
        teleportingEffectColor = teleportingEffect.material.GetColor("_TintColor");

        teleportOrbStartPos = new Vector3(0.6679916f, -0.7725754f, 0.8015747f);
        teleportOrb.localPosition = teleportOrbStartPos;

        // The stab effect's color is stored and then cleared, so the effect is invisible until
        // StabEffectRoutine fades it back in.
        stabEffectColor = stabEffectRenderer.material.GetColor("_TintColor");
        stabEffectRenderer.material.SetColor("_TintColor", Color.clear);
        InitializeHitbox();
		currentOrbitalBladeState = OrbitalBladeState.idle;
		bladeT.localPosition = bladeIdlePos;
		bladeT.localEulerAngles = bladeIdleRot;
	}

	public override void Update (){
        if (isTeleporting)
        {
            // With a 2 second lifespan, each second adds 0.5, so the orb expires after 2 seconds
            // unless something ends it sooner.
            movementLerper += Time.deltaTime/teleportOrbLifespan;
            // Check for collision
            RaycastHit hit;
            LayerMask collisionMask = LayerManager.zero | LayerManager.spider;

            // Only the zero and spider layers stop the orb; a hit forces movementLerper to 2,
            // which in this same frame triggers the warning and then the expiry branch, resetting
            // the orb without teleporting.
            if (Physics.Linecast(lastOrbPos, teleportOrb.position, out hit, collisionMask))
            {
                movementLerper = 2;
            }
            lastOrbPos = teleportOrb.position;

            // Example: lifespan 2 and warning duration 0.2 give warningFactor 0.9, so the orb
            // turns the warning color and emits particles after 1.8 seconds.
            if (movementLerper > warningFactor && !hasWarned)
            {
                hasWarned = true;
                teleportOrb.GetComponent<Renderer>().material.color = teleportingColorWarning;
                orbWarningParticles.Emit(10);
            }

            // Expiry takes priority over auto teleport, so an orb that runs out of time or
            // collides never moves the player.
            if (movementLerper > 1)
            {
                waitedTooLong = true;
                ResetTeleportOrb();
            }
            else if (movementLerper > minimumTeleportDistance && autoTeleport)
            {
                AttemptToTeleportOrb();
            }
            else
            {
                // Movement combines the fixed launch direction at currentTeleportOrbSpeed with the
                // inherited velocity, both scaled by frame time, in world space because the orb
                // was unparented at launch.
                teleportOrb.Translate((teleportOrbDirection * Time.deltaTime * currentTeleportOrbSpeed) + (activeOrbInheritance*Time.deltaTime), Space.World);
                if (Physics.Linecast(lastPosition, teleportOrb.position, out hit, LayerManager.transitionTriggers))
                {
                    GravityTransition newTransitioner = hit.transform.gameObject.GetComponent<GravityTransition>();
                    if (newTransitioner != null)
                    {
                        // The trigger's local direction is taken into world space and dotted with
                        // the vector from the orb back to its previous position; a positive result
                        // queues zero gravity, otherwise normal gravity. Only the last trigger
                        // crossed counts.
                        Vector3 transVec = newTransitioner.transform.TransformDirection(newTransitioner.direction);
                        Vector3 travelVec = (lastPosition - teleportOrb.position).normalized;
                        float alignFactor = Vector3.Dot(travelVec, transVec);
                        if (alignFactor > 0)
                        {
                            currentGravityTransition = QueuedGravityTransition.zeroG;
                        }
                        else
                        {
                            currentGravityTransition = QueuedGravityTransition.normG;
                        }
                    }


                }
                lastPosition = teleportOrb.position;
            }
        }

        // Owner-only regeneration: when the timer crosses zero one charge is added and the HUD
        // updated, and the timer restarts only while the clip is below teleportChargeCount, so
        // charges return one every teleportRegenTime seconds.
        if (weaponMgr.playerMgr.isMine && currentRegenTimer > 0)
        {
            currentRegenTimer -= Time.deltaTime;
            if (currentRegenTimer < 0)
            {
                GetComponent<AudioSource>().PlayOneShot(teleportRegenSfx);
                currentClip++;
                UpdateAmmo();
                if (currentClip < teleportChargeCount)
                {
                    currentRegenTimer = teleportRegenTime;
                }
            }
        }

        UpdateTeleportingEffect();

		// While charging, ChargeExplosion owns the blade pose and gem; in every other state the
		// gem just spins at currentGemRotateSpeed.
		if (currentOrbitalBladeState == OrbitalBladeState.charging)
		{ 
			ChargeExplosion();
		}
		else
		{
			bladeGem.Rotate(Vector3.forward * currentGemRotateSpeed * Time.deltaTime);
            // Fresnel strength ping-pongs between 0.75 and 1.7 driven by Time.time, giving the gem
            // a pulse.
            bladeGem.GetComponent<Renderer>().material.SetFloat("_FresnelStrength",Easer.PingPong(EaserEase.InOutCubic, .75f, 1.7f, Time.time));
        }

        if (weaponMgr == null)
        {
            return;
        }
        // The crosshair is only driven for the local player while this weapon is drawn.
        if (weaponMgr.playerMgr.isMine && isActive)
        {
			UpdateCrosshair();
		}
    }

    private void UpdateTeleportingEffect()
    {
        // The effect tumbles on all three axes, twice as fast around Z.
        float rotChange = teleportingEffectRotationSpeed * Time.deltaTime;

        // The effect fades in over half the orb lifespan and out over a quarter: with a 2 second
        // lifespan, 1 second in and 0.5 seconds out.
        if (isTeleporting)
        {
            teleportingEffectTransparency += Time.deltaTime / (teleportOrbLifespan / 2);
        }
        else
        {
            teleportingEffectTransparency -= Time.deltaTime / (teleportOrbLifespan / 4);

        }

        if (teleportingEffectTransparency > 0)
        {
            teleportingEffect.transform.Rotate(new Vector3(1 * rotChange, 1 * rotChange, 2 * rotChange));
        }

        teleportingEffectTransparency = Mathf.Clamp01(teleportingEffectTransparency);
        teleportingEffect.material.SetColor("_TintColor", Color.Lerp(Color.clear, teleportingEffectColor, teleportingEffectTransparency));
        // The GameObject is only switched when the clamped transparency crosses zero, so it is
        // inactive whenever fully transparent.
        if (teleportingEffectTransparency == 0 && teleportingEffect.gameObject.activeSelf)
        {
            teleportingEffect.gameObject.SetActive(false);
        }
        else if (teleportingEffectTransparency > 0 && !teleportingEffect.gameObject.activeSelf)
        {
            teleportingEffect.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the cached candidate, or scans for one when none is cached; remote copies never pick
    /// targets and always get null.
    /// </summary>
    private Damageable CheckForPotentialTarget()
    {
        if (!weaponMgr.playerMgr.isMine)
        {
			return null;
		}

		if(potentialTarget == null) {
            // The scan takes the first damageable in list order that passes every check, not the
            // nearest or best aimed, highlights it and stops.
            for (int i = 0; i < CombatManager._damageables.Count; i++)
            {
                if (CombatManager._damageables[i] != null)
                {
                    // A candidate must be on another team, have canBeHealed set, be closer than
                    // stabRange, score above stabConeTolerance on aim, and be in line of sight.
                    if (weaponMgr.playerMgr.team != CombatManager._damageables[i].team && CombatManager._damageables[i].canBeHealed
                        && Vector3.Distance(weaponMgr.playerMgr.visualTransform.position, CombatManager._damageables[i].visualTransform.position) < stabRange
                        && GetAimFactorWithDistance(CombatManager._damageables[i].visualTransform.gameObject, stabRange) > stabConeTolerance && CheckLineOfSight(CombatManager._damageables[i].visualTransform.gameObject))
                    {
                        potentialTarget = CombatManager._damageables[i];
						potentialTarget.EnableHighlight(highlightMat);
						break;
					}
				}
			}
		}
		else
		{
			// A cached candidate is dropped on the first failed check, and no new scan runs this
			// call, so null is returned for that frame and a new target can only be found on the
			// next call.
			if(Vector3.Distance(potentialTarget.visualTransform.position, weaponMgr.playerMgr.visualTransform.position) > stabRange)
			{
				potentialTarget.DisableHighlight();
				potentialTarget = null;
			}
			else if(GetAimFactorWithDistance(potentialTarget.visualTransform.gameObject, stabRange) < stabConeTolerance)
			{
				potentialTarget.DisableHighlight();
				potentialTarget = null;
			}
			else if(!CheckLineOfSight(potentialTarget.visualTransform.gameObject))
			{
				potentialTarget.DisableHighlight();
				potentialTarget = null;
			}
		}
		return potentialTarget;
	} 

	/// <summary>
	/// Traces from the weapon to the target against bullet collisions: nothing in between, or a
	/// first hit whose root object is the target, counts as visible; any other blocker does not.
	/// </summary>
	private bool CheckLineOfSight(GameObject target)
	{
        RaycastHit hit;

        if (Physics.Linecast(transform.position, target.transform.position, out hit, LayerManager.bulletCollisions))
        {
            if (hit.transform.root.gameObject == target)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return true;
        }
	} 

	private void UpdateCrosshair()
	{
		// Idle shows green when a stab would land on a candidate, white otherwise; the guides and
		// gradient fade out in every state except charging.
		if(currentOrbitalBladeState == OrbitalBladeState.idle)
		{
			if(CheckForPotentialTarget() == null)
			{
				crosshair.color = Color.white;
			}
			else
			{
				crosshair.color = Color.green;
			}
			crosshairGradientAlpha -= Time.deltaTime * 2;
			crosshairGuideAlpha -= Time.deltaTime * 2;
		}
		else if(currentOrbitalBladeState == OrbitalBladeState.charging)
		{
			crosshair.color = Color.white;
			crosshairGradientAlpha = crosshairAimFactor;
			crosshairGuideAlpha = 1f;
			// Guides slide inward with the charge: at chargeLerper 0.5 and a 72 start they sit at
			// -36 and 36.
			crosshairGuideLeft.rectTransform.anchoredPosition = new Vector2(Mathf.Lerp(-guideHorizontalStart, 0, chargeLerper), 0f);
			crosshairGuideRight.rectTransform.anchoredPosition = new Vector2(Mathf.Lerp(guideHorizontalStart, 0, chargeLerper), 0f);
		}
		else
		{
			crosshair.color = Color.white;
			crosshairGradientAlpha -= Time.deltaTime * 2;
			crosshairGuideAlpha -= Time.deltaTime * 2;
		}
		crosshairGradientAlpha = Mathf.Clamp01(crosshairGradientAlpha);
		crosshairGuideAlpha = Mathf.Clamp01(crosshairGuideAlpha);

		// The gradient uses half the alpha, so even perfect aim (1) reaches only 0.5 of the way to
		// red.
		float gradientColorAlpha = Mathf.Clamp01(crosshairGradientAlpha/2);
		crosshairGradient.color = Color.Lerp(PRIRITIX_Utilities.ClearWhite(), Color.red, gradientColorAlpha); 

		Color crosshairColor = Color.Lerp(PRIRITIX_Utilities.ClearWhite(), Color.white, crosshairGuideAlpha);
        crosshairGuideRight.color = crosshairColor;
        crosshairGuideLeft.color = crosshairColor;
	}

    
    /// <summary>
    /// Remote copies start a charge on the given target, mirroring the owner's charging setup,
    /// including the blade blinker.
    /// </summary>
    public void NetworkSetDeployableTarget(Damageable newTarget)
    {
        if (weaponMgr.playerMgr.isMine)
        {
            return;
        }
        currentTarget = newTarget;
        SpawnBlinker();
        chargeStartTime = Time.time;
        chargeLerper = 0f;
        blinkTimer = 0f;
        blinker.enabled = bladeBlinker.enabled = true;
        currentOrbitalBladeState = OrbitalBladeState.charging;

    }

	/// <summary>
	/// Measures how closely the weapon's forward ray passes the target: the point at the target's
	/// distance along forward is compared with the target. Example: target 10 away and that point 2
	/// from it gives (10 - 2) / 10 = 0.8; dead ahead gives 1, and a miss of 10 or more gives 0.
	/// </summary>
	private float GetAimFactor(GameObject target)
	{
		float targetDistance = Vector3.Distance(target.transform.position, transform.position);
		Vector3 potentialShot = transform.position + (transform.forward * targetDistance); 
        float potentialDistance = Vector3.Distance(potentialShot, target.transform.position);
		float aimFactor = Mathf.Clamp01((targetDistance - potentialDistance)/(targetDistance));
		return aimFactor;
	} 

	/// <summary>
	/// Same aim measure, but any nonzero aim is raised to a closeness score. Example with range 22:
	/// a target 11 away has distanceFactor 0.5, so an aim of 0.3 becomes 0.5, while an aim of 0
	/// stays 0. A target beyond the range gets a negative distanceFactor, which never wins the Max.
	/// </summary>
	private float GetAimFactorWithDistance(GameObject target, float range)
	{
        float targetDistance = Vector3.Distance(target.transform.position, transform.position);
		float distanceFactor = 1f - (targetDistance/range);
		Vector3 potentialShot = transform.position + (transform.forward * targetDistance); 
        float potentialDistance = Vector3.Distance(potentialShot, target.transform.position);
		float aimFactor = Mathf.Clamp01((targetDistance - potentialDistance)/(targetDistance));
		if(aimFactor > 0)
		{
			aimFactor = Mathf.Max(distanceFactor, aimFactor);
		}
		return aimFactor;
	} 

	private IEnumerator MoveBlade(float width, float duration)
	{
		// Starts from currentBladeWidth, so a later call picks up wherever an earlier one left the
		// width.
		float lerper = 0;
		float startWidth = currentBladeWidth;
		while (lerper < 1)
        {
			SetBladeWidth(Mathf.Lerp(startWidth, width, lerper));
			lerper += Time.deltaTime / duration;
			yield return null;
		}
        // The final set lands exactly on the target width, since the loop stops with lerper just
        // below or past 1.
        SetBladeWidth(width);
	} 

	private void SetBladeWidth(float width)
	{
		// The two blade halves sit symmetrically on X: a width of 1 puts them at 0.5 and -0.5.
		float adjustedWidth = width/2f;
        bladeOne.localPosition = Vector3.right * adjustedWidth;
        bladeTwo.localPosition = Vector3.right * -adjustedWidth;
		currentBladeWidth = width;
	} 

	private IEnumerator StabEffectRoutine()
	{
		// Each phase lasts stabDuration plus stabWaitTime, 0.2 seconds with the defaults: first
		// the effect fades in while growing from flat to full height, then fades out while
		// stretching to 1.5 times its height.
		float duration = stabDuration + stabWaitTime;
        Vector3 startScale = new Vector3(1, 0, 1);
        Vector3 extendScale = new Vector3(1, 1.5f, 1);
        stabEffectScaler.localScale = startScale;
		GetComponent<AudioSource>().PlayOneShot(stabSfx);
		float lerper = 0;
        while (lerper < 1)
        {
			stabEffectRenderer.material.SetColor("_TintColor", Color.Lerp(Color.clear, stabEffectColor, lerper));
            stabEffectScaler.localScale = Vector3.Lerp(startScale, Vector3.one, lerper);
			lerper += Time.deltaTime / duration;
			yield return null;
		}

		lerper = 0;

        while (lerper < 1)
        {
			stabEffectRenderer.material.SetColor("_TintColor", Color.Lerp(stabEffectColor, Color.clear, lerper));
			stabEffectScaler.localScale = Vector3.Lerp(Vector3.one, extendScale, lerper);
			lerper += Time.deltaTime / duration;
			yield return null;
		}
		stabEffectRenderer.material.SetColor("_TintColor", Color.clear);
        // Scaled to zero after fading so nothing of the effect remains visible until the next
        // stab.
        stabEffectScaler.localScale = Vector3.zero;
	} 

	private IEnumerator StabRoutine()
	{
		// The energy blade and gem disappear for the stab; BladeCooldown grows them back.
		energyBlade.localScale = Vector3.zero;
		bladeGem.localScale = Vector3.zero;
		currentOrbitalBladeState = OrbitalBladeState.stabbing;
		abortedStab = false;
		StartCoroutine(MoveBlade(stabBladeWidth, stabDuration));
		StartCoroutine(StabEffectRoutine());
		// The target is chosen once at stab start; the confirmation sound only plays for the
		// owner, since remote copies get null from CheckForPotentialTarget.
		currentTarget = CheckForPotentialTarget();
		if(weaponMgr.playerMgr.isMine && currentTarget != null )
		{
			GetComponent<AudioSource>().PlayOneShot(stabConfirmSfx);
		}
		
		float lerper = 0;
        while (lerper < 1)
        {
            bladeT.localPosition = Vector3.Lerp(bladeIdlePos, bladeStabPos, lerper);
			bladeT.localEulerAngles = Vector3.Lerp(bladeIdleRot, bladeStabRot, lerper);
			lerper += Time.deltaTime / stabDuration;
			yield return null;
		}
		bladeT.localPosition = bladeStabPos;
		bladeT.localEulerAngles = bladeStabRot;
        // Damage is only sent when no challengeMgr exists, or when UDPManager.isServer compares
        // equal to null.
        PlayerManager.DamageData newDamage = new PlayerManager.DamageData(stabDamagePackage, weaponMgr.playerMgr.netSyncer.owner);
		if(currentTarget != null)
		{
            if (weaponMgr.playerMgr.combatMgr.challengeMgr == null)
            {
                currentTarget.SendMessage("OnLocalDamage", newDamage, SendMessageOptions.DontRequireReceiver);
            }
            else if (UDPManager.isServer == null)
            {
                currentTarget.SendMessage("OnLocalDamage", newDamage, SendMessageOptions.DontRequireReceiver);
            }
        }
		// During this wait, releasing the button sets abortedStab through PrimaryFireEnd, and a
		// target that died to the stab also aborts; either way the blade resets instead of
		// charging.
		yield return new WaitForSeconds(stabWaitTime);
		if((currentTarget != null && currentTarget.currentHP <= 0) || currentTarget == null)
		{
			abortedStab = true;
		}
		if(abortedStab)
		{
			StartCoroutine(ResetBlade());
		}
		else if(currentTarget != null)
        {
            SpawnBlinker();

            chargeStartTime = Time.time;
            chargeLerper = 0f;
            blinkTimer = 0f;
            blinker.enabled = true;
            currentOrbitalBladeState = OrbitalBladeState.charging;

            // currentTarget is the same object as the highlighted candidate here, so its highlight
            // is removed once the charge locks on.
            if (weaponMgr.playerMgr.isMine)
            {
                potentialTarget.DisableHighlight();
                GetComponent<AudioSource>().PlayOneShot(confirmStuck);
            }

			// Player targets are announced with an RPC carrying the victim, while deployables are
			// notified directly with this weapon's netSyncer id.
			if (weaponMgr.playerMgr.isMine && UDPManager.isServer == false)
            {
				if (currentTarget.myType == Damageable.DamageableType.player)
				{
					NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkChargeBladeExplosion",NetworkSerializer.sNetSyncerObject(currentTarget.gameObject));
				}
				else if (currentTarget.myType == Damageable.DamageableType.deployable)//Ping cooldown
				{
					currentTarget.SendMessage("OnBeingTargeted", netSyncer.id);
				}
            }
        }
        else
        {
            StartCoroutine(ResetBlade());
        }
	}
 
	/// <summary>
	/// Remote handler for a charge on a player: resolves the victim from its serialized netSyncer,
	/// starts charging locally, and lets the server forward the same bytes to clients.
	/// </summary>
	public void NetworkChargeBladeExplosion(byte[] victimBytes)
	{
        if (weaponMgr.playerMgr.isMine)
        {
            return;
        }
        currentTarget = NetworkSerializer.dNetSyncerObject(victimBytes).GetComponent<Damageable>();
        SpawnBlinker();
        chargeStartTime = Time.time;
        chargeLerper = 0f;
        blinkTimer = 0f;
        blinker.enabled = bladeBlinker.enabled = true;
        currentOrbitalBladeState = OrbitalBladeState.charging;

        if (UDPManager.isServer == true)
        {

            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkChargeBladeExplosion", victimBytes);
        }
	}

    /// <summary>
    /// Remote handler that runs the same reset as the owner and lets the server relay it.
    /// </summary>
    public void NetworkResetBlade()
    {
        if (weaponMgr.playerMgr.isMine)
        {
            return;
        }
        StartCoroutine(ResetBlade());
        if (UDPManager.isServer == true)
        {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkResetBlade");
        }
    }

	private void SpawnBlinker()
	{
		// The blinker hub is parented to the target and placed at its origin so it follows the
		// target; its child named Quad is the renderer BlinkBlinker toggles.
		currentBlinkerHub = Instantiate(blinkerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		currentBlinkerHub.transform.parent = currentTarget.transform;
		currentBlinkerHub.transform.localPosition = Vector3.zero;
		blinker = currentBlinkerHub.transform.Find("Quad").GetComponent<Renderer>();
		// On a remote copy aiming at the local player, the hub is told it is on the viewer
		// themselves.
		if (!weaponMgr.playerMgr.isMine && currentTarget.myType == Damageable.DamageableType.player && currentTarget.GetComponent<PlayerManager>().isMine)
        {
			currentBlinkerHub.SendMessage("OnSelfTarget");
		}
    }

    /// <summary>
    /// Moves the blade back to idle over resetDuration, then runs the width change and
    /// BladeCooldown together; with the defaults the weapon is idle again after about 0.1 + 2 + 0.1
    /// + 0.5 = 2.7 seconds.
    /// </summary>
    private IEnumerator ResetBlade()
    {
        // Setting cooldown before the first yield stops Update from calling ChargeExplosion again
        // in the same frame sequence.
        currentOrbitalBladeState = OrbitalBladeState.cooldown;
        bladeBlinker.enabled = false;
        Destroy(currentBlinkerHub);
        GetComponent<AudioSource>().pitch = 1f;
        Vector3 startPos = bladeT.localPosition;
        Quaternion startRot = bladeT.localRotation;
        float lerper = 0;
        while (lerper < 1)
        {
            bladeT.localPosition = Vector3.Lerp(startPos, bladeIdlePos, lerper);
            lerper += Time.deltaTime / resetDuration;
            yield return null;
        }

        bladeT.localPosition = bladeIdlePos;
        bladeT.localRotation = Quaternion.Euler(bladeIdleRot);

        StartCoroutine(MoveBlade(cooldownBladeWidth, resetDuration));
        StartCoroutine(BladeCooldown());
        GetComponent<AudioSource>().PlayOneShot(cooldownSfx);
		// Only the owner announces the reset, so copies running it from NetworkResetBlade do not
		// echo it back.
		if(weaponMgr.playerMgr.isMine && UDPManager.isServer == false)
		{
			NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkResetBlade");
		}
    }

	private void ResetBladeInstantly()
	{
	} 

    /// <summary>
    /// Stops the looping weapon sound, regrows the gem over cooldownDuration while spinning it up
    /// to maxCooldownGemSpeed, narrows the blade to idle width, then regrows the energy blade over
    /// 0.5 seconds while easing the spin back to gemRotateSpeed. Only the final step returns the
    /// state to idle.
    /// </summary>
    private IEnumerator BladeCooldown()
    {
		GetComponent<AudioSource>().Stop();
        currentOrbitalBladeState = OrbitalBladeState.cooldown;
        chargeParticles.Play();
        float lerper = 0;
        while (lerper < 1)
        {
            bladeGem.localScale = Vector3.one * Mathf.Lerp(0f, 1f, lerper);
            currentGemRotateSpeed = Mathf.Lerp(0, maxCooldownGemSpeed, lerper);
            lerper += Time.deltaTime / cooldownDuration;
            yield return null;
        }

        bladeGem.localScale = Vector3.one;
        chargeParticles.Stop();
        yield return StartCoroutine(MoveBlade(idleBladeWidth, resetDuration));
        lerper = 0;
        while (lerper < 1)
        {
            energyBlade.localScale = new Vector3(1f, Mathf.Lerp(0f, 1f, lerper), 1f);
            currentGemRotateSpeed = Mathf.Lerp(maxCooldownGemSpeed, gemRotateSpeed, lerper);
            lerper += Time.deltaTime / 0.5f;
            yield return null;
        }
        energyBlade.localScale = Vector3.one;
        currentOrbitalBladeState = OrbitalBladeState.idle;
		GetComponent<AudioSource>().Play();
    }
    /// <summary>
    /// Called every frame while charging; fills chargeLerper by aim quality and line of sight,
    /// drains it otherwise, animates the blade and blinker, and triggers the explosion.
    /// </summary>
    private void ChargeExplosion()
    {
        // A target that was destroyed mid-charge ends the charge through the normal reset.
        if (currentTarget == null)
        {
            StartCoroutine(ResetBlade());
            return;
        }
        float aimFactor = crosshairAimFactor = GetAimFactor(currentTarget.visualTransform.gameObject);
		float chargeDurationValue = chargeDuration.remoteVal(weaponMgr.playerMgr.burstMgr);
        if ( aimFactor > 0)
        {
            RaycastHit hit;
            LayerMask collisionMask = LayerManager.zero | LayerManager.spider | LayerManager.bulletBlocker;

            // Gain per frame is frame time over the charge duration, scaled by aim. Example:
            // duration 2 and aim 0.5 fill 0.25 per second, 4 seconds in total. A blocked line or
            // no aim drains at the unscaled rate, 0.5 per second with a duration of 2.
            if (Physics.Linecast(transform.position, currentTarget.visualTransform.position, out hit, collisionMask))
            {
                if (hit.transform.root.gameObject == currentTarget.visualTransform.gameObject)
                {
                    chargeLerper += Time.deltaTime /chargeDurationValue * aimFactor;
                }
                else
                {
                    chargeLerper -= (Time.deltaTime / chargeDurationValue);
                }
            }
            else
            {
                chargeLerper += Time.deltaTime /chargeDurationValue * aimFactor;
            }
        }
        else
        {
            chargeLerper -= Time.deltaTime / chargeDurationValue;
        }
        chargeLerper = Mathf.Clamp01(chargeLerper);

        // Only the owner aborts on an empty charge, and only after 0.5 seconds, because the charge
        // starts at 0 and would otherwise abort on its first frame.
        if (weaponMgr.playerMgr.isMine && chargeLerper <= 0 && Time.time - chargeStartTime > 0.5f)
        {
            GetComponent<AudioSource>().PlayOneShot(chargeErrorSfx);
            StartCoroutine(ResetBlade());
            return;
        }

        // The blade returns from the stab pose to the idle pose within the first tenth of the
        // charge: at chargeLerper 0.05 it is halfway.
        float modLerp = Mathf.Clamp01(chargeLerper * 10);

        bladeT.localPosition = Vector3.Lerp(bladeStabPos, bladeIdlePos, modLerp);
        bladeT.localEulerAngles = Vector3.Lerp(bladeStabRot, bladeIdleRot, modLerp);

        float blinkFrequency = Mathf.Lerp(blinkFrequencyRange.x, blinkFrequencyRange.y, chargeLerper);

        // The blinker toggles each time blinkTimer exceeds the current interval, so its rhythm
        // changes as the charge fills.
        blinkTimer += Time.deltaTime;
        if (blinkTimer > blinkFrequency)
        {
            BlinkBlinker();
            blinkTimer = 0f;
        }

        // Only the owner decides the explosion; remote copies explode when NetworkExplode arrives.
        if (chargeLerper >= 1 && weaponMgr.playerMgr.isMine && currentTarget != null)
        {
            Explode();
            chargeLerper = -100f;
            if (UDPManager.isServer == false)
            {
                NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkExplode");
            }
        }
    }

    private void BlinkBlinker()
    {
        if (blinker != null)
        {
            blinker.enabled = !blinker.enabled;
        }

        if (bladeBlinker != null)
        {
            bladeBlinker.enabled = !bladeBlinker.enabled;
        }
    }

    /// <summary>
    /// Remote handler that plays the explosion locally and lets the server relay it to clients.
    /// </summary>
    public void NetworkExplode()
    {
        if (weaponMgr.playerMgr.isMine)
        {
            return;
        }
        Explode();
        if (UDPManager.isServer == true)
        {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkExplode");
        }
    }

    /// <summary>
    /// Area damage and impulse are applied only by the owner, at the target's position; every copy
    /// spawns the explosion effect with a random rotation and resets the blade.
    /// </summary>
    public void Explode()
    {
        if (weaponMgr.playerMgr.isMine)
        {
            TelosUtilities.AreaDamage(weaponMgr.playerMgr.netSyncer, currentTarget.transform.position, explosionSplashPackage, null);
            TelosUtilities.AreaImpulse(weaponMgr.playerMgr.netSyncer, currentTarget.transform.position, explosionSplashPackage);
        }
        if (currentTarget != null)
        {
            Instantiate(explosionPrefab, currentTarget.transform.position, PRIRITIX_Utilities.GetRandomQuaternionRotation());
        }
        StartCoroutine(ResetBlade());
    }

    /**************************************************
	 * SHARED WEAPON BUTTON METHODS
	 **************************************************/
    public override void PrimaryFireStart()
    {
        // Presses while stabbing, charging or cooling down are ignored.
        if (currentOrbitalBladeState != OrbitalBladeState.idle)
        {
            return;
        }
		StartCoroutine(StabRoutine());
        if(weaponMgr.playerMgr.isMine && UDPManager.isServer == false)
        {
            NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkStab");
        }
    }
	public override void PrimaryFireContinue()
    {}

    /// <summary>
    /// Remote handler for a stab; it runs only the visual part of the stab, since targeting and
    /// damage belong to the owner.
    /// </summary>
    public void NetworkStab()
    {
        if(weaponMgr.playerMgr.isMine)
        {
            return;
        }
        StartCoroutine(NetworkStabRoutine());
        if(UDPManager.isServer == true)
        {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkStab");
        }
    }

	/// <summary>
	/// Mirrors the pose and effects of StabRoutine without picking a target, dealing damage or
	/// deciding between charge and reset; those arrive through later RPCs.
	/// </summary>
	private IEnumerator NetworkStabRoutine()
	{

		energyBlade.localScale = Vector3.zero;
		bladeGem.localScale = Vector3.zero;
		currentOrbitalBladeState = OrbitalBladeState.stabbing;
		abortedStab = false;
		StartCoroutine(MoveBlade(stabBladeWidth, stabDuration));
		StartCoroutine(StabEffectRoutine());

		float lerper = 0;
        while (lerper < 1)
        {
            bladeT.localPosition = Vector3.Lerp(bladeIdlePos, bladeStabPos, lerper);
			bladeT.localEulerAngles = Vector3.Lerp(bladeIdleRot, bladeStabRot, lerper);
			lerper += Time.deltaTime / stabDuration;
			yield return null;
		}
		bladeT.localPosition = bladeStabPos;
		bladeT.localEulerAngles = bladeStabRot;
		yield return new WaitForSeconds(stabWaitTime);
	} 

	private void TriggerExplosion()
	{
	} 

	/// <summary>
	/// Releasing the button cancels an active charge, and sets abortedStab so a stab still inside
	/// its wait resets instead of charging.
	/// </summary>
	public override void PrimaryFireEnd()
    {
        if (currentOrbitalBladeState == OrbitalBladeState.charging)
        {
            StartCoroutine(ResetBlade());
        }
        abortedStab = true;
    }
	
	/// <summary>
	/// Remote handler for an orb launch; it uses the owner's serialized inherited velocity and this
	/// copy's forward direction, then lets the server relay the bytes.
	/// </summary>
	public void NetworkOrbFire (byte[] activeOrbInheritanceTickBytes)
	{
		if (weaponMgr.playerMgr.isMine)
		{
			return;
		}
		activeOrbInheritance = NetworkSerializer.dVector3(activeOrbInheritanceTickBytes);
		
		currentTeleportOrbSpeed = teleportOrbSpeed.remoteVal(weaponMgr.playerMgr.burstMgr);

        orbParticles.Play();
		teleportOrb.localEulerAngles = Vector3.zero;
		teleportOrb.parent = null;
        teleportOrbDirection = transform.forward.normalized;
		movementLerper = 0;
		isTeleporting = true;
		GetComponent<AudioSource>().PlayOneShot(orbFireSfx);
		teleportOrb.GetComponent<AudioSource>().Play();

		if(UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkOrbFire",activeOrbInheritanceTickBytes);
		}
	}

    /// <summary>
    /// Blocks new orbs for orbCooldown seconds after each launch, 0.75 with the defaults.
    /// </summary>
    private IEnumerator OrbCooldownRoutine()
    {
        canOrb = false;
        yield return new WaitForSeconds(orbCooldown);
        canOrb = true;
    }

    public override void OnReload()
    {
    }

    private void AttemptTeleport()
    {
		if(isTeleporting)
		{
			return;
		}

        if (currentClip < 1)
        {
            GetComponent<AudioSource>().PlayOneShot(teleportErrorSfx);
            return;
        }

        currentClip--;
        UpdateAmmo();

        weaponMgr.playerMgr.BroadcastDropFlag();
		StartCoroutine(TeleportRoutine());
        currentRegenTimer = teleportRegenTime;

    }

	private IEnumerator TeleportRoutine()
	{
        weaponMgr.playerMgr.movementOverrided = isTeleporting = true;
        GetComponent<AudioSource>().PlayOneShot(orbFireSfx);
        weaponMgr.playerMgr.ToggleHitbox(false);

        Vector3 preTeleportVelocity = weaponMgr.playerMgr.currentVelocity;
        Vector3 teleportDirection = weaponMgr.playerMgr.aimPivot.forward.normalized;
        Vector3 startPos = weaponMgr.playerMgr.transform.position;
        float currentTeleportDuration = teleportDuration;
        Vector3 targetDestination = weaponMgr.playerMgr.transform.position + (teleportDirection * teleportDistance);
        RaycastHit hit;

        // A sphere of radius 2.7 is cast along the aim; on a hit the trip is shortened to the hit
        // distance and its duration scaled to match. Example: a hit at 30 of 60 halves 0.15
        // seconds to 0.075.
        if (Physics.SphereCast(startPos, 2.7f, teleportDirection, out hit, teleportDistance, LayerManager.bulletCollisions))
        {
            targetDestination = startPos + (teleportDirection * hit.distance);
            currentTeleportDuration = teleportDuration * (hit.distance/teleportDistance);
        }

        if (UDPManager.isServer == false)
        {
            NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkTeleport", NetworkSerializer.sFloat(currentTeleportDuration));
        }

        float lerper = 0;
        while (lerper < 1)
        {
            weaponMgr.playerMgr.transform.position = Vector3.Lerp(startPos, targetDestination, lerper);
            
            lerper += Time.deltaTime / currentTeleportDuration;
            yield return null;
        }
        weaponMgr.playerMgr.transform.position = targetDestination;
        // The velocity held before the dash is restored, and the hitbox and movement control come
        // back only after the player reaches the destination.
        weaponMgr.playerMgr.currentVelocity = preTeleportVelocity;
        weaponMgr.playerMgr.ToggleHitbox(true);
        weaponMgr.playerMgr.movementOverrided = isTeleporting = false;
    }

    /// <summary>
    /// Remote handler that hides the hitbox and overrides movement for the owner's dash duration,
    /// which arrives serialized, and lets the server relay it.
    /// </summary>
    public void NetworkTeleport(byte[] teleportInfoBytes)
    {
        if (weaponMgr.playerMgr.isMine)
        {
            return;
        }
        StartCoroutine(NetworkTeleportRoutine(NetworkSerializer.dFloat(teleportInfoBytes)));
        if (UDPManager.isServer == true)
        {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkTeleport", teleportInfoBytes);
        }
    }

    private IEnumerator NetworkTeleportRoutine(float duration)
    {
        weaponMgr.playerMgr.movementOverrided = isTeleporting = true;
        GetComponent<AudioSource>().PlayOneShot(orbFireSfx);
        weaponMgr.playerMgr.ToggleHitbox(false);
        yield return new WaitForSeconds(duration);
        weaponMgr.playerMgr.ToggleHitbox(true);
        weaponMgr.playerMgr.movementOverrided = isTeleporting = false;
    }

    /// <summary>
    /// Launches an orb unless one is already flying or the launch cooldown is running, in which
    /// case it plays the error sound.
    /// </summary>
    public override void SecondaryFireStart()
    {

        if (isTeleporting || !canOrb)
        {
            GetComponent<AudioSource>().PlayOneShot(teleportErrorSfx);
            return;
        }
        waitedTooLong = false;
        currentGravityTransition = QueuedGravityTransition.none;

        StartCoroutine(OrbCooldownRoutine());
        lastPosition = weaponMgr.playerMgr.transform.position;
        hasWarned = false;
        orbParticles.Play();
        currentTeleportOrbSpeed = teleportOrbSpeed.remoteVal(weaponMgr.playerMgr.burstMgr);

        isTeleporting = true;
        teleportOrb.localEulerAngles = Vector3.zero;
        teleportOrb.parent = null;
        orbGuide.enabled = true;
        teleportOrb.GetComponent<Renderer>().material.color = teleportingColor;
        orbGuide.gameObject.SetActive(true);

        // Example: lifespan 2 and warning duration 0.2 give 0.9, used by Update to warn 0.2
        // seconds before expiry.
        warningFactor = 1 - (teleportWarningDuration / teleportOrbLifespan);

        teleportOrbDirection = transform.forward.normalized;
        // The orb's collision trace starts from the player's root position, so anything between
        // the player and the orb's first position also stops it.
        teleportOrigin = transform.root.position;  
        movementLerper = 0;
        lastOrbPos = transform.root.position;
        GetComponent<AudioSource>().PlayOneShot(orbFireSfx);
        teleportOrb.GetComponent<AudioSource>().Play();


        // Inherited velocity is computed once from the player at launch and sent to the other
        // copies, so they reproduce the same flight.
        activeOrbInheritance = Inheritance.CalculateInheritance(orbProjectileInfo.data.inheritanceDefaults, weaponMgr.playerMgr);
        if (weaponMgr.playerMgr.isMine && UDPManager.isServer == false)
        {
            NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkOrbFire", NetworkSerializer.sVector3(activeOrbInheritance));
        }
    }

    /// <summary>
    /// Holding the button refires automatically once the previous orb is gone and the cooldown has
    /// passed, unless that orb expired or hit something.
    /// </summary>
    public override void SecondaryFireContinue()
    {
        if (!isTeleporting && canOrb && !waitedTooLong)
        {
            SecondaryFireStart();
        }
    }

    /// <summary>
    /// Applies any queued gravity transition, leaves particles and a fading body copy at the old
    /// position, flashes the view, then moves the player's root to the orb.
    /// </summary>
    private void TeleportPlayer()
    {
        weaponMgr.playerMgr.BroadcastDropFlag();
        oldPosParticles.transform.parent = null;
        oldPosParticles.transform.position = transform.root.position;
        oldPosParticles.Play();
        if (currentGravityTransition == QueuedGravityTransition.normG)
        {
            weaponMgr.playerMgr.OnZeroGravToNormGrav();
        }
        else if (currentGravityTransition == QueuedGravityTransition.zeroG)
        {
             weaponMgr.playerMgr.OnNormGravToZeroGrav();
        }
        GetComponent<AudioSource>().PlayOneShot(teleportSfx);
        StartCoroutine(TeleportArtifactRoutine());
        StartCoroutine(FlashWhite());
        transform.root.position = teleportOrb.position;

        if (weaponMgr.playerMgr.isMine)
        {
			if(UDPManager.isServer == false)
			{
				NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkTeleportPlayer", NetworkSerializer.sVector3(teleportOrb.position));
			}
		}

    }

    private IEnumerator TeleportArtifactRoutine()
    {
        // Each body renderer is cloned at its current pose; since the clone has no parent,
        // lossyScale is used as its local scale to keep its world size.
        Renderer[] artifactRenderers = new Renderer[weaponMgr.playerMgr.bodyRenderers.Length];

        for (int i = 0; i < weaponMgr.playerMgr.bodyRenderers.Length; i++)
        {
            GameObject newArtifact = Instantiate(weaponMgr.playerMgr.bodyRenderers[i].gameObject, weaponMgr.playerMgr.bodyRenderers[i].transform.position, weaponMgr.playerMgr.bodyRenderers[i].transform.rotation) as GameObject;
            newArtifact.layer = LayerManager.defaultLayer;
            newArtifact.transform.localScale = weaponMgr.playerMgr.bodyRenderers[i].transform.lossyScale;
            artifactRenderers[i] = newArtifact.GetComponent<Renderer>();
            newArtifact.GetComponent<Renderer>().material = artifactM;
        }
        // The copies fade from alpha 0.2 to 0 over artifactFadeDuration, then are destroyed.
        float startAlpha = 0.2f;
        float lerper = 0;
        while (lerper < 1)
        {
            float currentAlpha = Mathf.Lerp(startAlpha, 0, lerper);
            for (int i = 0; i < artifactRenderers.Length; i++)
            {
                artifactRenderers[i].material.color = new Color(1, 1, 1, currentAlpha);
            }
            lerper += Time.deltaTime / artifactFadeDuration;
            yield return null;
        }
        for (int i = 0; i < artifactRenderers.Length; i++)
        {
            Destroy(artifactRenderers[i].gameObject);
        }
    }

    /// <summary>
    /// Remote handler that leaves the particles and fading copy at the old position, moves the root
    /// to the serialized location, and lets the server relay it.
    /// </summary>
    public void NetworkTeleportPlayer(byte[] locationBytes)
    {
        if (weaponMgr.playerMgr.isMine)
        {
            return;
        }
        oldPosParticles.transform.parent = null;
        oldPosParticles.transform.position = transform.root.position;
        oldPosParticles.Play();

        StartCoroutine(TeleportArtifactRoutine());

        Vector3 othersPos = NetworkSerializer.dVector3(locationBytes);
        transform.root.position = othersPos;

        GetComponent<AudioSource>().PlayOneShot(teleportSfx);

        if (UDPManager.isServer == true)
        {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkTeleportPlayer",locationBytes);
        }
    }

    /// <summary>
    /// Releasing the button teleports right away if the orb has flown long enough, otherwise marks
    /// autoTeleport so Update teleports once it does.
    /// </summary>
    public override void SecondaryFireEnd()
    {
        if (!isTeleporting || !isActive)
        {
            return;
        }

        if (movementLerper > minimumTeleportDistance)
        {
            AttemptToTeleportOrb();
        }
        else
        {
            autoTeleport = true;
        }
    }

    /// <summary>
    /// For 0.1 seconds the view camera clears to its solid background color instead of keeping the
    /// depth clear, producing a flash.
    /// </summary>
    private IEnumerator FlashWhite()
    {
        weaponMgr.viewCamera.clearFlags = CameraClearFlags.SolidColor;
        yield return new WaitForSeconds(0.1f);
        weaponMgr.viewCamera.clearFlags = CameraClearFlags.Depth;
    }

    /// <summary>
    /// The orb must not overlap the zero layer within half the player's collider radius; if it
    /// does, the teleport is refused with the error sound. The orb is reset in both cases.
    /// </summary>
    private void AttemptToTeleportOrb()
    {
        autoTeleport = false;

        if (Physics.CheckSphere(teleportOrb.position, weaponMgr.playerMgr.playerColliderRadius / 2, LayerManager.zero))
        {
            GetComponent<AudioSource>().PlayOneShot(teleportErrorSfx);
        }
        else
        {
            TeleportPlayer();
        }

        ResetTeleportOrb();
    }

    /// <summary>
    /// Stops the orb's particles and sound, restores its color, and reparents it under the visuals
    /// at its resting position; the owner also tells the other copies.
    /// </summary>
    private void ResetTeleportOrb()
    {

        orbParticles.Stop();
        movementLerper = 0;
        isTeleporting = false;
        orbGuide.enabled = false;
        teleportOrb.GetComponent<Renderer>().material.color = teleportingColor;
        teleportOrb.parent = visuals.transform;
        teleportOrb.localPosition = teleportOrbStartPos;
        teleportOrb.GetComponent<AudioSource>().Stop();
        if (weaponMgr.playerMgr.isMine)
        {
            if(UDPManager.isServer == false && netSyncer != null)
            {
                NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkResetTeleportOrb");
            }
        }
    }

    /// <summary>
    /// Remote handler that resets the orb locally and lets the server relay the reset.
    /// </summary>
    private void NetworkResetTeleportOrb()
    {
        if (weaponMgr.playerMgr.isMine)
        {
            return;
        }
        ResetTeleportOrb();
        teleportOrb.GetComponent<AudioSource>().Stop();
        if (UDPManager.isServer == true)
        {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkResetTeleportOrb");
        }
    }


    /// <summary>
    /// All crosshair parts are cleared to transparent first, so when re-enabled they fade in from
    /// the UpdateCrosshair alphas instead of flashing old colors.
    /// </summary>
    private void ToggleCrosshair(bool shouldEnable)
    {
        crosshairGuideRight.color = Color.clear;
        crosshairGuideLeft.color = Color.clear;
        crosshairGradient.color = Color.clear;
        crosshairGuideRight.enabled = shouldEnable;
        crosshairGuideLeft.enabled = shouldEnable;
        crosshairGradient.enabled = shouldEnable;
        crosshair.enabled = shouldEnable;
    }

    #region ANIMATION METHODS
    /// <summary>
    /// Swaps the default crosshair for this weapon's and shows the ammo count on the owner, then
    /// hides the orb guide before and after the base animation.
    /// </summary>
    public override IEnumerator TakeOut()
    {
        if (weaponMgr.playerMgr.isMine)
        {
            weaponMgr.hudMgr.ToggleDefaultCrosshair(false);
            ToggleCrosshair(true);
            weaponMgr.hudMgr.UpdateAmmo(currentClip);
        }
        teleportingEffect.gameObject.SetActive(false);
        EnableRenderers();
        orbGuide.gameObject.SetActive(false);
        yield return StartCoroutine(base.TakeOut());
        orbGuide.gameObject.SetActive(false);
        isActive = true;
        // Clearing the cache forces a fresh scan, so a candidate is highlighted as soon as the
        // weapon is drawn.
        potentialTarget = null;
        CheckForPotentialTarget();

        if (weaponMgr.playerMgr.isMine)
        {
            weaponMgr.hudMgr.UpdateAmmo(currentClip);
        }
    }

    /// <summary>
    /// Stops the orb and, on the owner, drops the highlight and target, restores the default
    /// crosshair and resets the orb before the base put-away animation.
    /// </summary>
    public override IEnumerator PutAway()
    {
        isActive = false;
        isTeleporting = false;
        if (weaponMgr.playerMgr.isMine)
        {
            if (potentialTarget != null)
            {
                potentialTarget.DisableHighlight();
            }
            // Writing chargeLerper outside 0..1 does no harm, because a new charge always starts
            // by setting it to 0.
            chargeLerper = -1f;
            currentTarget = null;
            weaponMgr.hudMgr.ToggleDefaultCrosshair(true);
            ToggleCrosshair(false);
            ResetTeleportOrb();
        }
        yield return StartCoroutine(base.PutAway());
    }

	/// <summary>
	/// Like PutAway without an animation; it also turns off the blade blinker, destroys any blinker
	/// hub, and hides the visuals and sounds at once.
	/// </summary>
	public override void PutAwayImmediately()
	{
		isActive = false;
		if(weaponMgr.playerMgr.isMine)
		{
            if (potentialTarget != null)
            {
                potentialTarget.DisableHighlight();
            }
            chargeLerper = -1f;
            currentTarget = null;
            ResetTeleportOrb();
            weaponMgr.hudMgr.ToggleDefaultCrosshair(true);
            ToggleCrosshair(false);
            bladeBlinker.enabled = false;
            if (currentBlinkerHub != null)
            {
                Destroy(currentBlinkerHub);
            }
		}
		DisableRenderers();
	} 

	/// <summary>
	/// Shows the visuals and re-enables every child audio source that DisableRenderers turned off.
	/// </summary>
	public override void EnableRenderers()
	{
		visuals.SetActive(true);
		var audioSources = gameObject.GetComponentsInChildren<AudioSource>();
        for (int i = 0; i < audioSources.Length; i++) 
		{
			audioSources[i].enabled = true;
		}
	} 

    void OnDestroy()
    {
        // The crosshair was reparented to the HUD hub, so it would outlive this weapon unless
        // destroyed here.
        if (crosshair != null)
        {
            Destroy(crosshair.gameObject);
        }

        if (weaponMgr.playerMgr.isMine)
        {
            weaponMgr.hudMgr.ToggleDefaultCrosshair(true);
        }
    }

	/// <summary>
	/// Drops any highlight and returns the orb to rest.
	/// </summary>
	public override void Reset()
	{
		ResetBladeInstantly();
		if (potentialTarget != null)
        {
            potentialTarget.DisableHighlight();
        } 
		ResetTeleportOrb();
	} 

    /// <summary>
    /// Hides the visuals and disables every child audio source so no sound plays from a hidden
    /// weapon.
    /// </summary>
    public override void DisableRenderers()
    {
		visuals.SetActive(false);

		var audioSources = gameObject.GetComponentsInChildren<AudioSource>();
        for (int i = 0; i < audioSources.Length; i++) 
		{
			audioSources[i].enabled = false;
		}
    }

    #endregion

}
