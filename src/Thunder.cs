/*
 * Runs a two-stage beam weapon with a charged chain attack. Primary fire casts an instant
 * lightning pierce toward the aim point and starts ShotRoutine. If the button is still held when
 * that routine ends, static particles mark a latent thunder beam whose charge grows in Update, and
 * releasing the button fires ThunderRoutine, a wider ring-of-rays pierce along the same line.
 * Enemy hits fill chainshotExp; once it is full, holding secondary fire charges ChainShot, which
 * strikes the aimed player, jumps between enemies in ChainRoutine and leaves damaging spheres. A
 * spinning wheel gates firing, because canFire comes back only when Update spins the wheel down to
 * zero, and remote copies replay each effect through the Network methods, which the server relays
 * to clients.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Thunder : Weapon
{
	public LineRenderer thunderBeamLR;
	public float lightningBeamDuration = 0.5f;
	public float thunderBeamDuration = 0.5f;
	public float shotCooldown = 2f;
	public BurstManager.BurstFloat  thunderDelay;
	public LayerMask hitMask;
	public float lightningScale = 0.025f;
	public float thunderScale = 0.01f;
	public int lightningDamage = 30;
	public int thunderDamage = 70;
	public Renderer wheelR;
	public Transform wheelT;
	public float maxWheelSpeed = 50f;
	private float wheelSpinDownDuration;
	public float minimumThunderDamage = 15f;
	public float chainshotExp = 0f;
	public float thunderChargeDuration = 3f;
	public AudioClip lightningShotSfx;
	public AudioClip thunderShotSfx;
	public AudioClip chainSphereStartSfx;
	public AudioSource chargeLowAS;
	public BurstManager.BurstFloat maxmimumThunderDamage;
	public float chargePitchMax = 1.4f;
	public float chargePitchMin = 0.5f;
	public float postThunderCooldown = 0.3f;
	/// <summary>
	/// Latent thunder charge from 0 to 1. ShotRoutine resets it, Update grows it over
	/// thunderChargeDuration, and ThunderRoutine uses it as the damage strength and to blend the
	/// exp reward.
	/// </summary>
	private float thunderCharge = 0f;
	public Vector2 thunderParticleDensityRange;
	public Material normalWheelMat;
    public Material chargedWheelMat;
	public AudioSource rayAudio;
	/// <summary>
	/// Wheel spin in degrees per second; while it is above zero the weapon cannot fire again,
	/// because Update restores canFire only when it drops below zero.
	/// </summary>
	private float currentWheelSpeed;
	/// <summary>
	/// Exp added for each enemy collider a lightning shot pierces, so five such hits fill an empty
	/// bar (5 × 0.2 = 1).
	/// </summary>
	private float lightningChainshotExpValue = 0.2f;
	public Vector2 thunderChainShotExpValue;
	public ParticleSystem staticParticles;
	public Renderer expBar;
	public BurstManager.BurstFloat idleChainExpFillRate;
	/// <summary>
	/// Set by ThunderRoutine so the wheel spins down over postThunderCooldown instead of
	/// shotCooldown; Update clears it when the wheel stops.
	/// </summary>
	private bool isThunderCooldown;
	private bool isWarningColor = false;
	public Color staticParticlesIdleColor;
	public Color staticParticlesWarnColor;
	private float staticParticlesWidth = 10f;
	public float emissionDensity = 100f;
	private bool isHoldingLeftClick;
	public DamagePackage lightningDamagePackage;
	public DamagePackage thunderDamagePackage;
	public DamagePackage chainLightningDamagePackage;
	public DamagePackage chainSphereDamagePackage;
	public SplashDamagePackage chainSphereSplashPackage;
	public int chainLightningDamage = 50;
	public int chainSphereDamage = 40; 
	public float chainShotChargeDuration = 0.6f;
	public float chainRadius = 500f;
	public float chainSphereGrowDuration = 0.2f;

	/// <summary>
	/// Chain shot charge from 0 to 1. While it is above zero the exp bar shows it instead of the
	/// stored exp.
	/// </summary>
	private float chainShotCharger;
	private bool isChargingChain;
	/// <summary>
	/// Beam ends of the last lightning shot. Latent thunder, its hit test, its particles and the
	/// thunder shot all reuse these, so ShotRoutine must set them before any of those run.
	/// </summary>
	private Vector3 currentStartPos = Vector3.zero;
	private Vector3 currentEndPos = Vector3.zero;
	public float thunderShotRadius = 2f;
	public float chainDelay = 0.1f;
	public float chainSphereLerper;
	private bool isGrowingChainSphere;
	public float defaultChainSphereRadius = 300f;

	private bool isSpinning;
	/// <summary>
	/// True between the end of ShotRoutine with the button held and either the release that fires
	/// thunder or CancelThunder.
	/// </summary>
	private bool hasLatentThunder;
	/// <summary>
	/// Players already struck by the current chain shot. ChainRoutine skips them, which keeps a
	/// chain from hitting anyone twice.
	/// </summary>
	private List<Transform> victimTransforms;
	public GameObject lightningPrefab;

	public GameObject chainSpherePrefab;
	/// <summary>
	/// A single field, so spheres running at the same time share one tick timer and each new sphere
	/// resets it.
	/// </summary>
	private float chainSphereDamageTickTimer;
	public float chainSphereDuration = 2f;
	public float chainSphereWaitDuration = 0.1f;
	public float chainSphereExplosionDuration = 0.2f;
	public float chainSphereExplosionScaleFactor = 2f;
	public int chainSphereTickDamage = 10;
	public float chainSphereTickRate = 0.1f;
	public float minimumThunderWait = 0.5f;
	
	/// <summary>
	/// Switches the wheel between its charged and normal materials; it is the only visible sign
	/// that the chain shot is ready.
	/// </summary>
	void SetWheelStatus(bool isCharged)
	{
		if (isCharged)
		{
			wheelR.material = chargedWheelMat;
        }
        else
        {
            wheelR.material = normalWheelMat;
        }
	}
	
	public override void Start()
	{
		base.Start();
		// Detaches the ray audio source so it can be placed anywhere along a beam in world space;
		// OnDestroy removes it separately for that reason.
		rayAudio.transform.parent = null;
		rayAudio.enabled = true;
		thunderBeamLR.enabled = false;
		currentClip = clipSize;
		SetWheelStatus(false);
		chargeLowAS.volume = 0f;

		// Cooldown left after the thunder delay and both beam durations, for example 2 − 0.5 − 0.5
		// = 1 minus the burst-dependent delay.
		wheelSpinDownDuration = shotCooldown - thunderDelay.remoteVal(weaponMgr.playerMgr.burstMgr) - lightningBeamDuration - thunderBeamDuration;


		UpdateProgressBar();
	}
	
	/// <summary>
	/// RPC target that mirrors the owner's wheel light on remote copies. On the server it also
	/// forwards the same bytes to every client.
	/// </summary>
	public void SetLight(byte[] lightBoolBytes)
	{
		if (weaponMgr.playerMgr.isMine)
			return;
		
		bool isLight = NetworkSerializer.dBool(lightBoolBytes);
		SetWheelStatus(isLight);
		if (UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "SetLight", lightBoolBytes);
		}
	}
	
	public override void RefreshBurstAttributes()
	{
		wheelSpinDownDuration = shotCooldown - thunderDelay.remoteVal(weaponMgr.playerMgr.burstMgr) - lightningBeamDuration - thunderBeamDuration;
	}
	
	/// <summary>
	/// Adds exp, clamps it at 1 and lights the wheel. The alert appears only on the call that
	/// crosses from below 1 to full, for example 0.9 + 0.2 = 1.1, clamped to 1. Once the bar is
	/// full, each later call sets the charged material again and, on a client, queues another
	/// SetLight update.
	/// </summary>
	private void IncreaseChainshotExp(float newExp)
	{
		bool hasBeenCharged = true;
		if (chainshotExp < 1f)
		{
			hasBeenCharged = false;
		}
		chainshotExp += newExp;
		UpdateProgressBar();
		if (chainshotExp >= 1f)
		{
			if (!hasBeenCharged)
			{
				weaponMgr.playerMgr.hudMgr.AddAlert("Storm Shot charged");
			}
			chainshotExp = 1f;
			SetWheelStatus(true);
			if (UDPManager.isServer == false)
			{
				NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "SetLight", NetworkSerializer.sBool(true));
			}
		}
	}
	
	public override void Update()
	{
		// While spinning, the wheel is held at full speed. Otherwise it loses maxWheelSpeed once
		// per cooldown period: with 50 and a shotCooldown of 2 that is 25 per second, so 2 seconds
		// from full, or 0.3 seconds after a thunder shot.
		if (!isSpinning)
		{
			if (currentWheelSpeed > 0f)
			{
				if (isThunderCooldown)
				{
					currentWheelSpeed -= Time.deltaTime / postThunderCooldown * maxWheelSpeed;
				}
				else
				{
					currentWheelSpeed -= Time.deltaTime / shotCooldown * maxWheelSpeed;
				}
			}
		}
		else
		{
			currentWheelSpeed = maxWheelSpeed;
		}
		
		
		// Exp fills passively only while the owner's burst is active with attack above zero and
		// this weapon is drawn.
		if (weaponMgr.playerMgr.burstMgr.currentAtk > 0 && weaponMgr.playerMgr.burstMgr.currentBurstStatus == BurstManager.BurstStatus.active && isActive)
		{
			IncreaseChainshotExp(Time.deltaTime * idleChainExpFillRate.remoteVal(weaponMgr.playerMgr.burstMgr));
		}
		
		// Holding secondary fire fills the charger over chainShotChargeDuration (0.6 seconds by
		// default) and fires the chain shot once it passes 1. After release it drains at the same
		// rate, and the low hum's volume and pitch follow it either way.
		if (isChargingChain)
		{
			chainShotCharger += Time.deltaTime / chainShotChargeDuration;
			if (chainShotCharger > 1f)
			{
				ChainShot();
			}
			
			UpdateProgressBar();
			chargeLowAS.volume = chainShotCharger;
			chargeLowAS.pitch = Mathf.Lerp(chargePitchMin, chargePitchMax, chainShotCharger);
		}
		else if (chainShotCharger > 0f)
		{
			chainShotCharger -= Time.deltaTime / chainShotChargeDuration;
			if (chainShotCharger < 0f)
				chainShotCharger = 0f;
			UpdateProgressBar();
			chargeLowAS.volume = chainShotCharger;
			chargeLowAS.pitch = Mathf.Lerp(chargePitchMin, chargePitchMax, chainShotCharger);
		}
		else
		{
			chargeLowAS.volume = 0f;
		}
		
		if (Application.isEditor && Input.GetKeyDown(KeyCode.I))
		{
			IncreaseChainshotExp(Random.Range(0.1f, 0.4f));
		}
		
		// Latent thunder charges up to 1 over thunderChargeDuration, and particle emission
		// thickens with it, scaled by the beam length per 25 units.
		if (hasLatentThunder)
		{
			if (thunderCharge < 1f)
			{
				thunderCharge += Time.deltaTime / thunderChargeDuration;
				if (thunderCharge > 1f)
				{
					thunderCharge = 1f;
				}
				
				float density = Mathf.Lerp(thunderParticleDensityRange.x, thunderParticleDensityRange.y, thunderCharge);
				staticParticles.emissionRate = Vector3.Distance(currentStartPos, currentEndPos) / 25f * density;
			}
			
			// Only the owner tests whether enemies sit inside the thunder volume. Color updates
			// are sent only when the result changes, not every frame.
			if (weaponMgr.playerMgr.isMine)
			{
				bool isWarning = CheckForThunderHit();
				if (isWarning && !isWarningColor)
				{
					staticParticles.startColor = staticParticlesWarnColor;
					isWarningColor = true;
					if (UDPManager.isServer == false)
					{
						NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkThunderParticlesColor", NetworkSerializer.sBool(true));
					}
				}
				else if (!isWarning && isWarningColor)
				{
					isWarningColor = false;
					staticParticles.startColor = staticParticlesIdleColor;
					if (UDPManager.isServer == false)
					{
						NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkThunderParticlesColor", NetworkSerializer.sBool(false));
					}
				}
			}
		}
		
		
		
		
		// Reaching zero ends the cooldown. Every lockout that comes from a shot or thunder is
		// lifted here.
		if (currentWheelSpeed < 0f)
		{
			currentWheelSpeed = 0f;
			canFire = true;
			isSpinning = false;
			isThunderCooldown = false;
		}
		
		if (currentWheelSpeed > 0f)
			wheelT.Rotate(Vector3.forward * currentWheelSpeed * Time.deltaTime);
	}

	/// <summary>
	/// Draws the weapon, then re-lights the wheel if the chain shot is already full. canFire is set
	/// here only when the wheel has stopped; otherwise Update sets it once the spin-down finishes.
	/// </summary>
	public override IEnumerator TakeOut()
	{
		if (weaponMgr == null)
			yield break;

		weaponMgr.EnableRenderers(gameObject);
		if (weaponMgr.playerMgr.isMine)
		{
			weaponMgr.hudMgr.UpdateAmmo(currentClip);
		}
		
		yield return StartCoroutine(RotationRoutine(takeOutDuration, true));

		
		if (chainshotExp >= 1f)
		{
			SetWheelStatus(true);
			if (UDPManager.isServer == false)
			{
				NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "SetLight", NetworkSerializer.sBool(true));
			}
		}
		
		isActive = true;
		if (currentWheelSpeed == 0f)
		{
			canFire = true;
		}
	}

	/// <summary>
	/// Cancelling the latent thunder first means a later button release cannot fire thunder from a
	/// holstered weapon.
	/// </summary>
	public override IEnumerator PutAway()
	{
		isActive = false;
		SetWheelStatus(false);
		CancelThunder();
		yield return StartCoroutine(base.PutAway());
	}
	
	public override void PutAwayImmediately()
	{
		CancelThunder();
		isActive = false;
		SetWheelStatus(false);
		DisableRenderers();
	}
	
	/// <summary>
	/// The audio source and particle system were detached from this object, so they are not
	/// destroyed with it and must be removed here.
	/// </summary>
	void OnDestroy()
	{
		Destroy(rayAudio.gameObject);
		if (staticParticles != null)
		{
			Destroy(staticParticles.gameObject);
		}
	}

	/// <summary>
	/// Picks the aim point with a camera ray that ignores dynamic colliders. If that ray hits
	/// nothing, or hits a collider the team check says to ignore, the aim point is 99999 units
	/// along the view.
	/// </summary>
	public override void PrimaryFireStart()
	{
		if (!canFire)
			return;
		
		isHoldingLeftClick = true;
		
		Vector3 startPos = weaponMgr.viewCamera.transform.position;
		Vector3 endPos = barrelT.position;

		RaycastHit viewHit;
		Physics.Raycast(
			weaponMgr.viewCamera.transform.position, 
			weaponMgr.viewCamera.transform.forward, out viewHit, Mathf.Infinity, LayerManager.bulletCollisionsWithoutDynamics.value);
		Vector3 leakedHit;
		if (viewHit.transform == null)
		{
			leakedHit = weaponMgr.viewCamera.transform.position + weaponMgr.viewCamera.transform.forward * 99999f;
		}
		else if (!LayerManager.CheckIfShouldIgnoreTeam(viewHit.collider, weaponMgr.playerMgr.team))
		{
			leakedHit = viewHit.point;
		}
		else
		{
			leakedHit = weaponMgr.viewCamera.transform.position + weaponMgr.viewCamera.transform.forward * 99999f;
		}
		
		Thunder.ThunderShot newShot = new Thunder.ThunderShot(endPos, leakedHit);
		
		// One damage record is built for the whole shot and sent to every distinct object pierced.
		PlayerManager.DamageData newDamageData = new PlayerManager.DamageData(lightningDamagePackage, weaponMgr.playerMgr.netSyncer.owner);
		
		List<GameObject> thunderVictims = new List<GameObject>();
		int victimCount = 0;
		
		// The length is the distance to leakedHit plus a small margin, so the pierce stops at the
		// first non-dynamic surface, or reaches far out when the camera ray hit nothing.
		RaycastHit[] hits = Physics.RaycastAll(startPos, (leakedHit - startPos).normalized, Vector3.Distance(startPos, leakedHit) + 0.001f, LayerManager.bulletCollisions.value);
		for (int i = 0; i < hits.Length; i++)
		{
			// Hits on the shooter's own hierarchy are skipped. Every other object is damaged once,
			// whatever its tag, while victimCount counts enemy hits per collider, so one enemy
			// with two hit colliders adds exp twice.
			if (hits[i].transform.root != weaponMgr.playerMgr.transform)
			{
				if (!thunderVictims.Contains(hits[i].transform.gameObject))
				{
					thunderVictims.Add(hits[i].transform.gameObject);
					
				}
				if (hits[i].collider.gameObject.tag == "Player")
				{
					bool? didHit = CombatManager.DidHitEnemy(weaponMgr.playerMgr, hits[i]);
					if (didHit == true)
					{
						victimCount++;
					}
				}
				else if (hits[i].collider.gameObject.tag == "Equipment")
				{
					bool? didHit = CombatManager.DidHitEnemyDeployable(weaponMgr.playerMgr, hits[i]);
					if (didHit == true)
					{
						victimCount++;
					}
				}
			}
		}
		
		for (int i = 0; i < thunderVictims.Count; i++)
		{
			thunderVictims[i].transform.SendMessage("OnLocalDamage", newDamageData, SendMessageOptions.DontRequireReceiver);
		}
		if (victimCount > 0)
		{
			IncreaseChainshotExp(lightningChainshotExpValue * victimCount);
		}
		// The visible beam runs from the barrel rather than the camera, while damage was traced
		// from the camera.
		StartCoroutine(ShotRoutine(endPos, leakedHit));
		
		byte[] newShotBytes = NetworkSerializer.sClass(newShot, typeof(ThunderShot));
		if (UDPManager.isServer == false)
		{
			NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkLightningShot", newShotBytes);
		}
	}
	
	/// <summary>
	/// Releasing primary fire turns an armed latent thunder into a thunder shot. Without one,
	/// releasing only clears the held flag that ShotRoutine reads.
	/// </summary>
	public override void PrimaryFireEnd()
	{
		isHoldingLeftClick = false;
		if (hasLatentThunder)
		{
			StartCoroutine(ThunderRoutine());
		}
	}
	
	/// <summary>
	/// Detaches the particles and stretches them into a box along the beam: centered at the
	/// midpoint, facing the end, 2 × thunderShotRadius wide and as long as the shot. A 100-unit
	/// beam at density 100 emits 100 / 25 × 100 = 400.
	/// </summary>
	private void SetUpStaticParticles(Vector3 startPos, Vector3 endPos)
	{
		if (staticParticles.transform.parent != null)
		{
			staticParticles.transform.parent = null;
		}
		
		staticParticles.transform.position = (startPos + endPos) / 2f;
		staticParticles.transform.LookAt(endPos);
		float shotDist = Vector3.Distance(startPos, endPos);
		
		staticParticles.transform.localScale = new Vector3(thunderShotRadius * 2f, thunderShotRadius * 2f, shotDist);
		staticParticles.emissionRate = (shotDist / 25f) * emissionDensity;
		staticParticles.Play();
	}
	
	/// <summary>
	/// The bar shows the chain charge while charging or draining, and the remaining exp (1 −
	/// chainshotExp) otherwise.
	/// </summary>
	private void UpdateProgressBar()
	{
		if (chainShotCharger > 0f)
		{
			expBar.material.SetFloat("_SoftProgress", chainShotCharger);
		}
		else
		{
			expBar.material.SetFloat("_SoftProgress", 1f - chainshotExp);
		}
	}
	
	public override void SecondaryFireEnd()
	{
		isChargingChain = false;
	}
	
	/// <summary>
	/// Spends the full exp bar and resets the charger before the routine starts, so the bar and
	/// wheel show empty at once.
	/// </summary>
	void ChainShot()
	{
		SetWheelStatus(false);
		if (UDPManager.isServer == false)
		{
			NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "SetLight", NetworkSerializer.sBool(false));
		}
		chainshotExp = 0f;
		chainShotCharger = 0f;
		UpdateProgressBar();
		isChargingChain = false;
		
		StartCoroutine(ChainShotRoutine());
	}
	
	/// <summary>
	/// The chain shot can start charging only with a full bar and the wheel stopped.
	/// </summary>
	public override void SecondaryFireStart()
	{
		if (!canFire || chainshotExp < 1f)
			return;
		
		isChargingChain = true;
	}
	
	public void ProblemRPC()
	{
		Debug.Log("Problem RPC note received");
	}
	
	/// <summary>
	/// Replays a remote player's lightning shot visually. Damage is dealt only on the owner in
	/// PrimaryFireStart.
	/// </summary>
	public void NetworkLightningShot(byte[] thunderShotBytes)
	{
		if (weaponMgr.playerMgr.isMine)
			return;
		
		ThunderShot receivedShot = (ThunderShot)NetworkSerializer.dClass(thunderShotBytes, typeof(ThunderShot));
		
		StartCoroutine(ShotRoutine(receivedShot.startPos, receivedShot.endPos));
		if (UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkLightningShot", thunderShotBytes);
		}
	}
	
	/// <summary>
	/// Relies on the ShotRoutine started by the earlier NetworkLightningShot to have set
	/// currentStartPos and currentEndPos, so the two updates must arrive in that order.
	/// </summary>
	public void NetworkThunderParticles()
	{
		if (weaponMgr.playerMgr.isMine)
			return;
		
		SetUpStaticParticles(currentStartPos, currentEndPos);
		hasLatentThunder = true;
		
		if (UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkThunderParticles");
		}
	}
	
	public void NetworkThunderParticlesColor(byte[] colorBoolBytes)
	{
		if (weaponMgr.playerMgr.isMine)
			return;
		
		bool isWarning = NetworkSerializer.dBool(colorBoolBytes);
		if (isWarning)
		{
			staticParticles.startColor = staticParticlesWarnColor;
		}
		else
		{
			staticParticles.startColor = staticParticlesIdleColor;
		}
		
		if (UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkThunderParticlesColor", colorBoolBytes);
		}
	}
	
	public void NetworkThunderShot()
	{
		if (weaponMgr.playerMgr.isMine)
			return;
		
		StartCoroutine(ThunderRoutine());
		if (UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkThunderShot");
		}
	}
	
	private void DrawDebugLine(Vector3 startPos, Vector3 dir)
	{
		Debug.DrawRay(startPos, dir, Color.green, 5f);
	}
	
	/// <summary>
	/// Stores the beam ends, locks firing and spins the wheel while the three-frame lightning
	/// plays. It then waits until at least minimumThunderWait has passed in total: with a beam of
	/// 0.2 and a minimum of 0.5 the extra wait is 0.3, and with the 0.5 defaults it is 0.
	/// </summary>
	IEnumerator ShotRoutine(Vector3 startPos, Vector3 endPos)
	{
		currentStartPos = startPos;
		currentEndPos = endPos;
		
		thunderCharge = 0f;
		canFire = false;
		
		if (UDPManager.isServer != true)
		{
			// Places the sound at the point on the beam closest to the local player. The server
			// skips this, as it plays no audio.
			rayAudio.transform.position = PRIRITIX_Utilities.GetClosestPointOnLine(currentStartPos, currentEndPos, CombatManager._localPlayerMgr.visualTransform.position);
			rayAudio.PlayOneShot(lightningShotSfx);
		}
		
		isSpinning = true;

		StartCoroutine(AnimateLightning(ConvertPositionForFOV(startPos), endPos, 0));

		// Three equal waits match the three texture frames AnimateLightning shows.
		float lightningFrameCount = 3f;
		yield return new WaitForSeconds(lightningBeamDuration / lightningFrameCount);
		yield return new WaitForSeconds(lightningBeamDuration / lightningFrameCount);
		yield return new WaitForSeconds(lightningBeamDuration / lightningFrameCount);
		yield return new WaitForSeconds(Mathf.Clamp(minimumThunderWait - lightningBeamDuration, 0f, minimumThunderWait + lightningBeamDuration));
		
		
		// Only a button still held after the wait arms the latent thunder. Otherwise spinning
		// stops here, and the wheel begins its spin-down.
		if (isHoldingLeftClick)
		{
			SetUpStaticParticles(startPos, endPos);
			hasLatentThunder = true;
			if (weaponMgr.playerMgr.isMine)
			{
				if (UDPManager.isServer == false)
				{
					NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkThunderParticles");
				}
			}
		}
		else
		{
			isSpinning = false;
		}
		thunderBeamLR.transform.position = (startPos + endPos) / 2f;
		
	}
	
	/// <summary>
	/// Runs the same 13-ray volume test as ThunderRoutine without dealing damage, returning whether
	/// any ray reaches an enemy player or enemy deployable.
	/// </summary>
	bool CheckForThunderHit()
	{
		// check hitbox
		List<GameObject> thunderVictims = new List<GameObject>();
		
		Vector3 dir = (currentEndPos - currentStartPos).normalized;
		float shotDistance = Vector3.Distance(currentStartPos, currentEndPos);
		
		bool foundEnemy = false;
		int thunderShotSegments = 12;
		for (int i = 0; i < thunderShotSegments; i++)
		{
			// Twelve ray origins on a circle of thunderShotRadius at 0, 30, …, 330 degrees, laid
			// out in the barrel's local XY plane and shifted so the circle sits around
			// currentStartPos.
			float angle = Mathf.Lerp(0f, 360f, (float)i / (float)thunderShotSegments);
			float xPos = thunderShotRadius * Mathf.Sin(angle * Mathf.Deg2Rad);
			float zPos = thunderShotRadius * Mathf.Cos(angle * Mathf.Deg2Rad);
			Vector3 localPos = new Vector3(xPos, zPos, 0f);

			Vector3 posDifference = currentStartPos - barrelT.position;
			Vector3 rayPos = barrelT.TransformPoint(localPos) + posDifference;

			RaycastHit[] hits = Physics.RaycastAll(rayPos, dir, shotDistance, LayerManager.bulletCollisions.value);
			
			for (int j = 0; j < hits.Length; j++)
			{
				if (hits[j].transform.root != weaponMgr.playerMgr.transform)
				{
					if (!thunderVictims.Contains(hits[j].transform.gameObject))
					{
						thunderVictims.Add(hits[j].transform.gameObject);
					}
					if (hits[j].collider.gameObject.tag == "Player")
					{
						bool? didHitPlayer = CombatManager.DidHitEnemy(weaponMgr.playerMgr, hits[j]);
						if (didHitPlayer == true)
						{
							foundEnemy = true;
						}
					}
					else if (hits[j].collider.gameObject.tag == "Equipment")
					{
						bool? didHitDeployable = CombatManager.DidHitEnemyDeployable(weaponMgr.playerMgr, hits[j]);
						if (didHitDeployable == true)
						{
							foundEnemy = true;
						}
					}
				}
			}
		}
		
		// A thirteenth ray down the center line catches targets narrower than the ring.
		RaycastHit[] originHits = Physics.RaycastAll(currentStartPos, dir, shotDistance, LayerManager.bulletCollisions.value);
		
		for (int j = 0; j < originHits.Length; j++)
		{
			if (originHits[j].transform.root != weaponMgr.playerMgr.transform)
			{
				if (!thunderVictims.Contains(originHits[j].transform.gameObject))
				{
					thunderVictims.Add(originHits[j].transform.gameObject);
				}
				if (originHits[j].collider.gameObject.tag == "Player")
				{
					bool? didHitPlayer = CombatManager.DidHitEnemy(weaponMgr.playerMgr, originHits[j]);
					if (didHitPlayer == true)
					{
						foundEnemy = true;
					}
				}
				else if (originHits[j].collider.gameObject.tag == "Equipment")
				{
					bool? didHitDeployable = CombatManager.DidHitEnemyDeployable(weaponMgr.playerMgr, originHits[j]);
					if (didHitDeployable == true)
					{
						foundEnemy = true;
					}
				}
			}
		}
		
		return foundEnemy;
	}
	
	/// <summary>
	/// Fires the armed thunder. The owner damages every object touched by the 13 rays, scaled by
	/// the charge, and earns exp; every copy draws the beam and fades it out.
	/// </summary>
	IEnumerator ThunderRoutine()
	{
		hasLatentThunder = false;
		float shotDistance = Vector3.Distance(currentStartPos, currentEndPos);
		staticParticles.Stop();
		
		if (UDPManager.isServer != true)
		{
			rayAudio.transform.position = PRIRITIX_Utilities.GetClosestPointOnLine(currentStartPos, currentEndPos, CombatManager._localPlayerMgr.visualTransform.position);
			rayAudio.PlayOneShot(thunderShotSfx);
		}
		
		// Makes Update spin the wheel down over postThunderCooldown once isSpinning is cleared
		// below.
		isThunderCooldown = true;
		
		
		if (weaponMgr.playerMgr.isMine)
		{
			if (UDPManager.isServer == false)
			{
				NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkThunderShot");
			}
			
			
			bool didHit = false;
			List<GameObject> thunderVictims = new List<GameObject>();
			
			Vector3 dir = (currentEndPos - currentStartPos).normalized;
			int thunderShotSegments = 12;

			for (int i = 0; i < thunderShotSegments; i++)
			{
				float angle = Mathf.Lerp(0f, 360f, (float)i / (float)thunderShotSegments);
				float xPos = thunderShotRadius * Mathf.Sin(angle * Mathf.Deg2Rad);
				float zPos = thunderShotRadius * Mathf.Cos(angle * Mathf.Deg2Rad);
				Vector3 localPos = new Vector3(xPos, zPos, 0f);

				Vector3 posDifference = currentStartPos - barrelT.position;
				Vector3 rayPos = barrelT.TransformPoint(localPos) + posDifference;
				
				RaycastHit[] secondaryHits = Physics.RaycastAll(rayPos, dir, shotDistance, LayerManager.bulletCollisions.value);
				
				for (int j = 0; j < secondaryHits.Length; j++)
				{
					DrawDebugLine(rayPos, dir * shotDistance);
					
					if (secondaryHits[j].transform.root != weaponMgr.playerMgr.transform)
					{
						if (!thunderVictims.Contains(secondaryHits[j].transform.gameObject))
						{
							thunderVictims.Add(secondaryHits[j].transform.gameObject);
						}
						if (secondaryHits[j].collider.gameObject.tag == "Player")
						{
							bool? didHitPlayer = CombatManager.DidHitEnemy(weaponMgr.playerMgr, secondaryHits[j]);
							if (didHitPlayer == true)
							{
								didHit = true;
							}
						}
						else if (secondaryHits[j].collider.gameObject.tag == "Equipment")
						{
							bool? didHitDeployable = CombatManager.DidHitEnemyDeployable(weaponMgr.playerMgr, secondaryHits[j]);
							if (didHitDeployable == true)
							{
								didHit = true;
							}
						}
					}
				}
			}
			
			RaycastHit[] hits = Physics.RaycastAll(currentStartPos, dir, shotDistance, LayerManager.bulletCollisions.value);
				
				for (int i = 0; i < hits.Length; i++)
				{
					if (hits[i].transform.root != weaponMgr.playerMgr.transform)
					{
						if (!thunderVictims.Contains(hits[i].transform.gameObject))
						{
							thunderVictims.Add(hits[i].transform.gameObject);
						}
						if (hits[i].collider.gameObject.tag == "Player")
						{
							bool? didHitPlayer = CombatManager.DidHitEnemy(weaponMgr.playerMgr, hits[i]);
							if (didHitPlayer == true)
							{
								didHit = true;
							}
						}
						else if (hits[i].collider.gameObject.tag == "Equipment")
						{
							bool? didHitDeployable = CombatManager.DidHitEnemyDeployable(weaponMgr.playerMgr, hits[i]);
							if (didHitDeployable == true)
							{
								didHit = true;
							}
						}
					}
				}
				
				// The charge fraction, 0 to 1, becomes the damage strength, so releasing early
				// deals a weaker thunder.
				thunderDamagePackage.strength = thunderCharge;
				PlayerManager.DamageData newDamageData = new PlayerManager.DamageData(thunderDamagePackage, weaponMgr.playerMgr.netSyncer.owner);
				
				for (int i = 0; i < thunderVictims.Count; i++)
				{
					thunderVictims[i].transform.SendMessage("OnLocalDamage", newDamageData, SendMessageOptions.DontRequireReceiver);
				}
		
		
		
		
			if(didHit)
			{
				// Exp scales with charge: x at zero charge, y at full, and the midpoint at half
				// charge.
				IncreaseChainshotExp(Mathf.Lerp(thunderChainShotExpValue.x, thunderChainShotExpValue.y, thunderCharge));
			}
		}
		
		isSpinning = false;
		thunderBeamLR.SetPosition(0, currentStartPos);
		thunderBeamLR.SetPosition(1, currentEndPos);
		// The texture repeats with beam length; a 200-unit beam at 0.01 tiles twice.
		thunderBeamLR.material.mainTextureScale = new Vector2(shotDistance * thunderScale, 1f);
		thunderBeamLR.enabled = true;

		float lerper = 0f;
		// Since lerper grows by raw delta time, the fade from white to clear takes about one
		// second.
		while (lerper < 1f)
		{
			thunderBeamLR.material.SetColor("_TintColor", Color.Lerp(Color.white, Color.clear, lerper));
			lerper += Time.deltaTime;
			yield return null;
		}

		thunderBeamLR.enabled = false;
	}
	
	IEnumerator ChainShotRoutine()
	{
		// Starts a separate cooldown on firing, alongside the wheel.
		StartCoroutine(CanFireCooldown(2f, false));
		victimTransforms = new List<Transform>();
		if (UDPManager.isServer != true)
		{
			rayAudio.transform.position = PRIRITIX_Utilities.GetClosestPointOnLine(currentStartPos, currentEndPos, CombatManager._localPlayerMgr.visualTransform.position);
			rayAudio.PlayOneShot(lightningShotSfx);
		}
		
		Vector3 startPos = barrelT.position;
		RaycastHit hit;
		Physics.Raycast(weaponMgr.viewCamera.transform.position, weaponMgr.viewCamera.transform.forward, out hit, Mathf.Infinity, LayerManager.bulletCollisions.value);

		
		// Aims the beam from the barrel toward the camera's hit point, extended one unit past the
		// camera's hit distance.
		Vector3 endPos = startPos + ((hit.point - startPos).normalized * (hit.distance + 1f));
		if (hit.collider == null)
		{
			endPos = weaponMgr.viewCamera.transform.position + weaponMgr.viewCamera.transform.forward * 99999f;
		}

		ThunderShot newShot = new ThunderShot(startPos, endPos);
		
		// If the camera ray hits nothing, the beam is drawn to a far point and no sphere is left.
		if (hit.collider != null && hit.collider.gameObject.tag == "Player")
		{
			bool? didHit = CombatManager.DidHitEnemy(weaponMgr.playerMgr, hit);
			if (didHit == true)
			{

				if (weaponMgr.playerMgr.isMine)
				{
					PlayerManager.DamageData newDamageData = new PlayerManager.DamageData(chainLightningDamagePackage, weaponMgr.playerMgr.netSyncer.owner);
					hit.transform.SendMessage("OnLocalDamage", newDamageData, SendMessageOptions.DontRequireReceiver);
				}
				
				victimTransforms.Add(hit.transform);
				StartCoroutine(ChainSphereRoutine(hit.transform.position, defaultChainSphereRadius));
				
				StartCoroutine(ChainRoutine(hit.transform.position));
			}
			else
			{
				StartCoroutine(ChainSphereRoutine(hit.point, defaultChainSphereRadius));
			}
		}
		else if (hit.collider != null && hit.collider.gameObject.tag == "Equipment")
		{
			StartCoroutine(ChainSphereRoutine(hit.collider.gameObject.transform.position, defaultChainSphereRadius));
		}
		
		else if (hit.collider != null)
		{
			StartCoroutine(ChainSphereRoutine(hit.point, defaultChainSphereRadius));
		}
		
		isSpinning = true;
		StartCoroutine(AnimateLightning(ConvertPositionForFOV(startPos), endPos, 0));

		float lightningFrameCount = 3f;
		yield return new WaitForSeconds(lightningBeamDuration / lightningFrameCount);
		yield return new WaitForSeconds(lightningBeamDuration / lightningFrameCount);
		yield return new WaitForSeconds(lightningBeamDuration / lightningFrameCount);
		isSpinning = false;
	}
	
	/// <summary>
	/// Replays one chain jump's beam on remote copies; the server also forwards it to clients.
	/// </summary>
	public void NetworkAnimateLightning(byte[] dataBytes)
	{
		if (weaponMgr.playerMgr.isMine)
			return;
		
		ThunderShot receivedShot = (ThunderShot)NetworkSerializer.dClass(dataBytes, typeof(ThunderShot));
		
		StartCoroutine(AnimateLightning(receivedShot.startPos, receivedShot.endPos, 0));
		if (UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkAnimateLightning", dataBytes);
		}
	}
	
	/// <summary>
	/// Replays a sphere on remote copies at the received position, always with the default radius.
	/// </summary>
	public void NetworkChainSphereRoutine(byte[] posBytes)
	{
		
		if (weaponMgr.playerMgr.isMine)
			return;
		
		StartCoroutine(ChainSphereRoutine(NetworkSerializer.dVector3(posBytes), defaultChainSphereRadius));
		
		if (UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkChainSphereRoutine", posBytes);
		}
	}
	
	
	
	/// <summary>
	/// Jumps from the current point to the nearest valid enemy, then repeats from that enemy after
	/// chainDelay. Every pass adds a new victim and victims are never revisited, so the chain ends
	/// after at most one jump per player.
	/// </summary>
	IEnumerator ChainRoutine(Vector3 newPos)
	{
		
		yield return new WaitForSeconds(chainDelay);
		
		bool ranOutOfTargets = false;
		int iteration = 0;
		
		while (!ranOutOfTargets)
		{
			bool foundTarget = false;
			iteration++;
			
			
			// Rebuilt on every pass so distances use the players' current positions.
			Transform[] transformArray = new Transform[CombatManager._players.Count];
			for (int i = 0; i < transformArray.Length; i++)
			{
				transformArray[i] = CombatManager._players[i].hitbox.transform.root;
			}

			Transform[] sortedPotentialTargets = PRIRITIX_Utilities.ReorderClosestTransform(transformArray, newPos);

			for (int i = 0; i < sortedPotentialTargets.Length; i++)
			{
				// Skips anyone within 3 units of the current point, which includes the player just
				// struck.
				if (Vector3.Distance(newPos, sortedPotentialTargets[i].position) < 3f)
					continue;

				if (victimTransforms.Contains(sortedPotentialTargets[i]))
					continue;
					
				if (!CombatManager.CheckForEnemy(weaponMgr.playerMgr, sortedPotentialTargets[i]))
					continue;
					
				// The break assumes the reordered array runs nearest first, so the first enemy
				// beyond chainRadius ends the whole chain.
				if (Vector3.Distance(newPos, sortedPotentialTargets[i].position) > chainRadius)
				{
					ranOutOfTargets = true;
					break;
				}
					
				if (TelosUtilities.CheckLineOfSight(newPos, sortedPotentialTargets[i]))
				{
					victimTransforms.Add(sortedPotentialTargets[i]);
					StartCoroutine(AnimateLightning(newPos, sortedPotentialTargets[i].position, victimTransforms.Count - 1));
					
					if (weaponMgr.playerMgr.isMine)
					{
						if (UDPManager.isServer == false)
						{
							byte[] newDamageInfo = NetworkSerializer.sClass((new ThunderShot(newPos, sortedPotentialTargets[i].position)), typeof(ThunderShot));
							NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkAnimateLightning", newDamageInfo);
						}
					}
					
					PlayerManager.DamageData newDamageData = new PlayerManager.DamageData(chainLightningDamagePackage, weaponMgr.playerMgr.netSyncer.owner);
					sortedPotentialTargets[i].gameObject.SendMessage("OnLocalDamage", newDamageData, SendMessageOptions.DontRequireReceiver);
				
					
					newPos = sortedPotentialTargets[i].position;
					foundTarget = true;
					
					StartCoroutine(ChainSphereRoutine(sortedPotentialTargets[i].position, defaultChainSphereRadius));
					
					// After a jump, the wait and break restart the scan from the new victim's
					// position.
					yield return new WaitForSeconds(chainDelay);
					
					
					break;

					
				}
			}
			
			// No candidate passed every check or had line of sight, so the chain stops.
			if (!foundTarget)
			{
				ranOutOfTargets = true;
			}
			
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Applies one area-damage tick around newPos using the chain sphere's splash package.
	/// </summary>
	private void CheckSphereDamage(Vector3 newPos, float radius, int damage)
	{
		TelosUtilities.AreaDamage(weaponMgr.playerMgr.netSyncer, newPos, chainSphereSplashPackage, null);
	}
	
	/// <summary>
	/// Spawns a sphere at newPos sized to the given radius: 300 gives a scale of 600. It fades in
	/// while the owner applies tick damage, deals one last tick, flashes white, then swells and
	/// fades. The object is destroyed only after its sound finishes.
	/// </summary>
	IEnumerator ChainSphereRoutine(Vector3 newPos, float radius)
	{
		if (weaponMgr.playerMgr.isMine)
		{
			if (UDPManager.isServer == false)
			{
				NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkChainSphereRoutine", NetworkSerializer.sVector3(newPos));
			}
		}
		GameObject newChainSphere = Instantiate(chainSpherePrefab, newPos, Quaternion.identity) as GameObject;
		newChainSphere.transform.localScale = Vector3.one * radius * 2f;
		Renderer newChainSphereR = newChainSphere.GetComponent<Renderer>();

		chainSphereDamageTickTimer = 0f;
		float lerper = 0f;
		while (lerper < 1f)
		{
			newChainSphereR.material.color = Color.Lerp(Color.clear, Color.black, lerper); 
			newChainSphereR.material.SetFloat("_MinimumTransparency", lerper);
			
			if (weaponMgr.playerMgr.isMine)
			{
				chainSphereDamageTickTimer += Time.deltaTime;
				// Ticks fire once the timer passes chainSphereTickRate and only on the owner, so
				// remote copies never deal damage.
				if (chainSphereDamageTickTimer > chainSphereTickRate)
				{
					chainSphereDamageTickTimer = 0f;
					CheckSphereDamage(newPos, radius, chainSphereTickDamage);
				}
			}
			
			// The fade-in lasts chainSphereDuration minus the wait, 2 − 0.1 = 1.9 seconds by
			// default.
			lerper += Time.deltaTime / (chainSphereDuration - chainSphereWaitDuration);
			yield return null;
		}
		newChainSphereR.material.color = Color.black;
		newChainSphereR.material.SetFloat("_MinimumTransparency", 1f);
		newChainSphere.GetComponent<ParticleSystem>().Stop();
		yield return new WaitForSeconds(chainSphereWaitDuration);
		
		if (weaponMgr.playerMgr.isMine)
		{
			CheckSphereDamage(newPos, radius, chainSphereTickDamage);
		}
		
		newChainSphere.GetComponent<AudioSource>().clip = thunderShotSfx;
		newChainSphere.GetComponent<AudioSource>().Play();
		float startScale = newChainSphere.transform.localScale.x;
		// The explosion grows the sphere by the scale factor; with the defaults, 600 becomes 1200.
		float endScale = newChainSphere.transform.localScale.x * chainSphereExplosionScaleFactor;
		 newChainSphereR.material.color = Color.white;
		
		yield return new WaitForSeconds(0.05f);
		
		lerper = 0f;
		while (lerper < 1f)
		{
			newChainSphereR.material.color = Color.Lerp(Color.white, Color.clear, lerper); 
			newChainSphereR.material.SetFloat("_MinimumTransparency", 1f - lerper);
			newChainSphere.transform.localScale = Vector3.one * Mathf.Lerp(startScale, endScale, lerper);
			
			
			lerper += Time.deltaTime / chainSphereExplosionDuration;
			yield return null;
		}
		newChainSphereR.material.color = Color.clear;
		
		// Waiting for the sound keeps Destroy from cutting it off.
		while(newChainSphere.GetComponent<AudioSource>().isPlaying)
		{
			yield return null;
		}
		Destroy(newChainSphere);
	}
	
	/// <summary>
	/// Spawns a short-lived beam that steps through a three-frame vertical texture sheet, showing
	/// the frames at offsets 2/3, 1/3 and 0, each for a third of lightningBeamDuration. It then
	/// destroys the beam.
	/// </summary>
	IEnumerator AnimateLightning(Vector3 startPos, Vector3 endPos, int iteration)
	{
		GameObject newBeam = Instantiate(lightningPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		LineRenderer newBeamLR = newBeam.GetComponent<LineRenderer>();
		
		float shotDistance = Vector3.Distance(startPos, endPos);
		newBeamLR.SetPosition(0, startPos);
		newBeamLR.SetPosition(1, endPos);
		
		float lightningFrameCount = 3f;
		// Horizontal tiling follows the beam length. The vertical scale of one third shows one
		// frame of the sheet at a time.
		newBeamLR.material.mainTextureScale = new Vector2(shotDistance * lightningScale, 1f / lightningFrameCount);
		newBeamLR.enabled = true;
		
		newBeamLR.material.mainTextureOffset = new Vector2(0f, 2f/3f);

		yield return new WaitForSeconds(lightningBeamDuration / lightningFrameCount);
		
		newBeamLR.material.mainTextureOffset = new Vector2(0f, 1f/3f);

		yield return new WaitForSeconds(lightningBeamDuration / lightningFrameCount);
		
		newBeamLR.material.mainTextureOffset = new Vector2(0f, 0f);
		
		yield return new WaitForSeconds(lightningBeamDuration / lightningFrameCount);
		
		Destroy(newBeam);
	}
	
	/// <summary>
	/// Drops any armed thunder and stops the wheel being held at speed, so Update begins spinning
	/// it down.
	/// </summary>
	private void CancelThunder()
	{
		hasLatentThunder = false;
		isHoldingLeftClick = false;
		isSpinning = false;
		staticParticles.Stop();
	}
	
	/// <summary>
	/// Empties the exp bar and clears any armed thunder.
	/// </summary>
	public override void Reset()
	{
		chainshotExp = 0f;
		UpdateProgressBar();
		CancelThunder();
	}
	
	/// <summary>
	/// Network payload holding the two beam ends as six floats. SkipConstructor makes protobuf-net
	/// fill the fields without running the constructor.
	/// </summary>
	[ProtoBuf.ProtoContractAttribute(SkipConstructor = true)]
	public class ThunderShot
	{
		[ProtoBuf.ProtoMember(1)]
		public float startX;
		[ProtoBuf.ProtoMember(2)]
		public float startY;
		[ProtoBuf.ProtoMember(3)]
		public float startZ;
		
		[ProtoBuf.ProtoMember(4)]
		public float endX;
		[ProtoBuf.ProtoMember(5)]
		public float endY;
		[ProtoBuf.ProtoMember(6)]
		public float endZ;
		
		
		public ThunderShot(Vector3 StartPos, Vector3 EndPos)
		{
			startX = StartPos.x;
			startY = StartPos.y;
			startZ = StartPos.z;
			
			endX = EndPos.x;
			endY = EndPos.y;
			endZ = EndPos.z;
		}
		
		/// <summary>
		/// Rebuilds the vectors from the serialized floats on every read.
		/// </summary>
		public Vector3 startPos
		{
			get
			{
				return new Vector3(startX, startY, startZ);
			}
		}
		
		public Vector3 endPos
		{
			get
			{
				return new Vector3(endX, endY, endZ);
			}
		}
	}
	
	public class ChainShotInfo
	{
		public int[] victims;
		public float sphereX;
		public float sphereY;
		public float sphereZ;
		public float sphereRadius;
		
		public ChainShotInfo()
		{
		}
	}

}
