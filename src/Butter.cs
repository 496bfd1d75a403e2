/*
 * Implements a three-mode weapon: single-shot semi mode, full-auto smg mode, and an overheated
 * full-auto mode with a limited shot reserve. Each auto shot adds heat. Heat drains after a delay.
 * If heat crosses overheatThreshold in smg mode, SmgToOverheat starts, and when heat falls back to
 * 0, OverheatToSmg runs. Reselect switches between semi and smg through coroutines that animate
 * movingObjects between parallel pose arrays. The isTransforming and canFire flags gate both
 * firing and further switches. The owner's copy queues an RPC for each transition, and the
 * Network* methods replay it on other copies, with the server relaying it to clients.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Butter : Weapon {

	public FireInfo semiFireInfo;
	public ProjectileInfo semiProjectileInfo;
	public FireInfo smgFireInfo;
	public ProjectileInfo smgProjectileInfo;
	public FireInfo overheatFireInfo;
	public ProjectileInfo overheatProjectileInfo;

	public Transform muzzleFlashT;
	public Renderer muzzleFlashR;
	public float semiMuzzleFlashScale = 8f;
	public float smgMuzzleFlashScale = 4f;
	public float overheatMuzzleFlashScale = 5f;
	public float semiMuzzleFlashThickness = 1f;
	public float smgMuzzleFlashThickness = 1.6f;
	public float overheatMuzzleFlashThickness = 2f;
	public Color smgMuzzleFlashColor;
	public Color overheatMuzzleFlashColor;
	public Color semiMuzzleFlashColor;
	/// <summary>
	/// Set to 1 by each shot and drained toward 0 over muzzleFlashShrinkDuration seconds.
	/// UpdateMuzzleFlash does nothing while it is 0.
	/// </summary>
	private float muzzleFlashLerper = 0f;
	public float muzzleFlashSmoother = 10f;
	public float muzzleFlashShrinkDuration = 0.5f;
	public float transformDuration = 0.5f;
	public float overheatTransitionDuration = 0.1f;

	/// <summary>
	/// Each position and rotation array is indexed in parallel with movingObjects, so all six pose
	/// arrays need at least as many entries as movingObjects.
	/// </summary>
	public Transform[] movingObjects;
	public Vector3[] semiAutoPositions;
	public Quaternion[] semiAutoRotations;
	public Vector3[] smgPositions;
	public Quaternion[] smgRotations;
	public Vector3[] overheatPositions;
	public Quaternion[] overheatRotations;
	public bool isSemiMode = true;
	/// <summary>
	/// Heat stays within 0..1 through Clamp01. With heatGain 0.06 and a threshold of 0.5, the ninth
	/// auto shot in a row brings heat to 0.54 and crosses it, while eight shots reach only 0.48.
	/// </summary>
	public float overheatThreshold = 0.5f;
	public float heatGain = 0.06f;
	public float heatLoss = 0.01f;
	public float heatMeterSmoothing = 1f;
	public float manualOverheatDuration = 0.3f;
	public AnimationCurve modeSwitchCurve;
	
	public Color semiColor;
	public Color smgColor;
	public Color overheatColor;

	public Renderer butterBall;
	public Transform heatMeter;
	public bool isOverheated = false;
	public float currentHeat;
	private float smoothHeatRotation;

	public Material semiReadyMeterMaterial;
	public Material semiBusyMeterMaterial;
	public Material smgMeterMaterial;

	public AudioClip shootSemi;
	public AudioClip semiReady;
	public AudioClip semiToAuto;
	public AudioClip autoToSemi;
	public AudioClip autoToOverheat;
	public AudioClip overheatToAuto;

	public float delayBeforeCooldown;
	private float delayBeforeCooldownTimer;

	private bool canOverheatRegen;
	private float overheatRegenTimer;
	public float overheatRegenTick = 0.1f;
	/// <summary>
	/// Overheat shots remaining. It is filled to overheatLimit when SmgToOverheat finishes, drops
	/// by one per overheat shot, and regains one per overheatRegenTick.
	/// </summary>
	private int currentOverheatLimit;
	public int overheatLimit = 50;

	public BurstManager.BurstInt semiDamage;
	public BurstManager.BurstInt smgDamage;
	public BurstManager.BurstInt overheatDamage;

	private bool isZooming;
	private bool isZoomed;
	public float zoomDuration = 0.1f;
	private float lastFireTimestamp;
	private bool isManuallyOverheating;

	/// <summary>
	/// Records a mode switch requested while canFire was false. Update replays it through Reselect
	/// once canFire is true again, and any auto shot cancels it.
	/// </summary>
	private bool queuedTransform;
	private bool isTransforming;
	/// <summary>
	/// Set by Reset so that the next Reselect call is swallowed instead of switching modes. TakeOut
	/// also clears it.
	/// </summary>
	private bool isResetting;
	
	/// <summary>
	/// When the lerper is 1 the flash length is 0. At 0.5 in semi mode, s = Lerp(8, 24, 0.5) = 16,
	/// so the z scale is 0.5 * 16 = 8, while the tint fades toward clear. Semi mode is checked
	/// first, then isOverheated, and smg is the fallback.
	/// </summary>
	private void UpdateMuzzleFlash () {
		if (muzzleFlashLerper == 0f) {
			return;
		}

		float s = 0f;
		if (isSemiMode) {
			s = Mathf.Lerp(semiMuzzleFlashScale, semiMuzzleFlashScale * 3f, 1f - muzzleFlashLerper);
			muzzleFlashR.material.SetColor("_TintColor", Color.Lerp(Color.clear, semiMuzzleFlashColor, muzzleFlashLerper));
		}else if (isOverheated) {
			s = Mathf.Lerp(overheatMuzzleFlashScale, overheatMuzzleFlashScale * 3f, 1f - muzzleFlashLerper);
			muzzleFlashR.material.SetColor("_TintColor", Color.Lerp(Color.clear, overheatMuzzleFlashColor, muzzleFlashLerper));
		} else {
			s = Mathf.Lerp(smgMuzzleFlashScale, smgMuzzleFlashScale * 3f, 1f - muzzleFlashLerper);
			muzzleFlashR.material.SetColor("_TintColor", Color.Lerp(Color.clear, smgMuzzleFlashColor, muzzleFlashLerper));
		}
		muzzleFlashT.localScale = new Vector3(muzzleFlashT.localScale.x, muzzleFlashT.localScale.y, (1f - muzzleFlashLerper) * s);
		muzzleFlashLerper -= Time.deltaTime / muzzleFlashShrinkDuration;
		muzzleFlashLerper = Mathf.Clamp01(muzzleFlashLerper);
	}

	private void UpdateMuzzleFlashGrowShrink () {
		float s = 0f;
		if (isSemiMode) {
			s = Mathf.Lerp(0f, semiMuzzleFlashScale, muzzleFlashLerper);
		} else if (isOverheated) {
			s = Mathf.Lerp(0f, overheatMuzzleFlashScale, muzzleFlashLerper);
		} else {
			s = Mathf.Lerp(0f, smgMuzzleFlashScale, muzzleFlashLerper);
		}

		float zScale = Mathf.Lerp(muzzleFlashT.localScale.z, s, Time.deltaTime * muzzleFlashSmoother);
		muzzleFlashT.localScale = new Vector3(muzzleFlashT.localScale.x, muzzleFlashT.localScale.y, zScale);

		muzzleFlashLerper -= Time.deltaTime / muzzleFlashShrinkDuration;
		muzzleFlashLerper = Mathf.Clamp01(muzzleFlashLerper);
	}
	
	private void SetMuzzleFlashRotation () {
		// A random roll around the flash axis keeps successive shots from showing an identical
		// flash.
		muzzleFlashT.localEulerAngles = new Vector3(28f, 270f, UnityEngine.Random.Range(0f, 360f));
	}

	private void UpdateMuzzleFlashThickness (float newThickness) {
		muzzleFlashT.localScale = new Vector3(newThickness, newThickness, muzzleFlashT.localScale.z);
	}

	/// <summary>
	/// Waits for any running transition to finish, drops back from overheat to smg, and clears heat
	/// before the base reload runs.
	/// </summary>
	public override IEnumerator ReloadRoutine () {
		while (isTransforming) {
			yield return null;
		}
		if (isOverheated) {
			yield return StartCoroutine(OverheatToSmg());
		}
		currentHeat = 0f;
		yield return StartCoroutine(base.ReloadRoutine());
	}

	public override void Start () {
		base.Start ();

		smgMuzzleFlashColor = smgColor;
		semiMuzzleFlashColor = semiColor;
		overheatMuzzleFlashColor = overheatColor;

		// The flash starts fully transparent until the first shot sets muzzleFlashLerper.
		muzzleFlashT.GetComponent<Renderer>().material.SetColor("_TintColor", Color.clear);

		UpdateMuzzleFlashThickness(semiMuzzleFlashThickness);

		netSyncer = gameObject.GetComponent<NetSyncer>();

		semiReadyMeterMaterial.color = semiColor;
		butterBall.material.color = semiColor;
		heatMeter.localEulerAngles = new Vector3(270f, 90f, 0f);
		heatMeter.GetComponent<Renderer>().material = semiReadyMeterMaterial;
	}

	/// <summary>
	/// Re-arms firing on enable, because a transition coroutine halted by deactivation would
	/// otherwise leave isTransforming true and canFire false.
	/// </summary>
	private void OnEnable () {
		isTransforming = false;
		canFire = true;
	}

	/// <summary>
	/// Shows the busy material and sweeps the meter from 270 to 180 degrees over one
	/// semiFireInfo.fireRate. It then swaps in the ready material and plays the ready sound. Both
	/// the rotation and the final swap are skipped if the weapon has left semi mode in the
	/// meantime.
	/// </summary>
	private IEnumerator SemiMeterRoutine () {
		heatMeter.localEulerAngles = new Vector3(270f, 90f, 0f);
		heatMeter.GetComponent<Renderer>().material = semiBusyMeterMaterial;
		float lerper = 0f;
		while (lerper < 1f) {
			if(isSemiMode){
				float heatRotation = Mathf.Lerp(270f, 180f, modeSwitchCurve.Evaluate(lerper));
				heatMeter.localEulerAngles = new Vector3(heatRotation, 90f, 0f);
			}
			lerper += Time.deltaTime / semiFireInfo.fireRate;
			yield return null;
		}
		if(isSemiMode){
			heatMeter.localEulerAngles = new Vector3(180f, 90f, 0f);
			heatMeter.GetComponent<Renderer>().material = semiReadyMeterMaterial;

			GetComponent<AudioSource>().PlayOneShot(semiReady);
		}
	}

	public override void Update () {
		base.Update ();

		UpdateMuzzleFlash();

		// Replays a queued mode switch. This runs on every copy, before the ownership check below.
		if (canFire && queuedTransform) {
			Reselect();
		}

		// Heat, meter and cooldown logic below this point run only for the owning player.
		if (!weaponMgr.playerMgr.isMine) {
			return;
		}

		// Cooldown control
		if (weaponMgr.playerMgr.isMine && isOverheated && !isSemiMode && canFire) {
			if (canOverheatRegen) {
				overheatRegenTimer += Time.deltaTime;
				if (overheatRegenTimer > overheatRegenTick) {
					overheatRegenTimer -= overheatRegenTick;
					if (currentOverheatLimit < overheatLimit) {
						currentOverheatLimit++;
					}
					SetOverheatBallColor();
				}
			}else {
				if (weaponMgr.inputPrimaryFireUp) {
					canOverheatRegen = true;
					delayBeforeCooldownTimer = 0f;
				}
			}
		}				

		// The meter maps heat onto 180..270 degrees relative to the threshold. For example, heat
		// 0.25 with a threshold of 0.5 gives 225. Mathf.Lerp clamps, so any heat at or above the
		// threshold shows 270. In semi mode the meter only moves while canFire or isTransforming
		// is true.
		if (isSemiMode) {
			if(canFire || isTransforming) {
				float heatRotation = Mathf.Lerp(180f, 270f, currentHeat/overheatThreshold);
				smoothHeatRotation = Mathf.Lerp(smoothHeatRotation, heatRotation, Time.deltaTime * heatMeterSmoothing);
				heatMeter.localEulerAngles = new Vector3(smoothHeatRotation, 90f, 0f);
			}
		} else {
			float heatRotation = Mathf.Lerp(180f, 270f, currentHeat/overheatThreshold);
			smoothHeatRotation = Mathf.Lerp(smoothHeatRotation, heatRotation, Time.deltaTime * heatMeterSmoothing);
			heatMeter.localEulerAngles = new Vector3(smoothHeatRotation, 90f, 0f);
		}		

		if(canFire || isTransforming){
			// Heat changes only while no auto burst is active. Holding secondary fire in smg mode
			// raises heat by deltaTime/manualOverheatDuration, so 0.3 goes from 0 to 0.5 in 0.15
			// seconds. Otherwise heat waits delayBeforeCooldown seconds, then drops by heatLoss
			// per second.
			if (activeFireInfoSet == null && weaponMgr.playerMgr.isMine) {
				if (isManuallyOverheating && !isTransforming && !isSemiMode) {
					currentHeat += Time.deltaTime / manualOverheatDuration;
					currentHeat = Mathf.Clamp01(currentHeat);
					if (currentHeat > overheatThreshold && !isOverheated) {
						StartCoroutine(SmgToOverheat());
					}
				} else if (delayBeforeCooldownTimer < delayBeforeCooldown) {
					delayBeforeCooldownTimer += Time.deltaTime;
				} else {
					currentHeat -= heatLoss * Time.deltaTime;
					currentHeat = Mathf.Clamp01(currentHeat);
					// Overheat ends only when heat reaches exactly 0. In semi mode or
					// mid-transition the flag is simply cleared without the animation.
					if (currentHeat == 0f) {
						if (isOverheated) {
							if (!isSemiMode && !isTransforming) {
								StartCoroutine(OverheatToSmg());
							} else {
								isOverheated = false;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// In semi mode this fires single shots. In auto mode it refuses to fire mid-transition. Heat
	/// above the threshold or the overheat flag selects overheat fire, which needs a remaining
	/// currentOverheatLimit; otherwise it uses smg fire.
	/// </summary>
	public override void PrimaryFireStart () {
		if(!canFire || !isActive){
			return;
		}
		if (isSemiMode) {
			TryFire(semiFireInfo, new FireCallback(FireSemiProjectileCallback), true);
		} else {
			if(isTransforming){
				return;
			}
			if (currentHeat > overheatThreshold || isOverheated) {
				if(currentOverheatLimit > 0){
					TryFire(overheatFireInfo, new FireCallback(OverheatFireStarted), true);
				}
			} else {
				TryFire(smgFireInfo, new FireCallback(SmgFireStarted), true);
			}
		}
	}

	public void OverheatFireStarted () {
		AutoFireStarted(true);
		canOverheatRegen = false;
	}

	public void SmgFireStarted () {
		AutoFireStarted(false);

	}

	/// <summary>
	/// Stores a FireInfoSet whose callback keeps firing the same projectile type. It fires the
	/// first shot immediately, then applies the per-shot bookkeeping.
	/// </summary>
	private void AutoFireStarted (bool overheated) {
		if (overheated) {
			activeFireInfoSet = new FireInfoSet(overheatFireInfo, new FireCallback(FireOverheatProjectileCallback));
			FireProjectile(overheatFireInfo, overheatProjectileInfo);
			FullAutoFire(true);
		} else {
			activeFireInfoSet = new FireInfoSet(smgFireInfo, new FireCallback(FireSmgProjectileCallback));
			FireProjectile(smgFireInfo, smgProjectileInfo);
			FullAutoFire(false);
		}
	}

	public void FireOverheatProjectileCallback () {
		FireProjectile(overheatFireInfo, overheatProjectileInfo);
		FullAutoFire(true);
	}

	public void FireSmgProjectileCallback () {
		FireProjectile(smgFireInfo, smgProjectileInfo);
		FullAutoFire(false);
	}

	private void SetOverheatBallColor () {
		butterBall.material.color = Color.Lerp(Color.black, overheatColor, (float)currentOverheatLimit/(float)overheatLimit);
	}

	/// <summary>
	/// Runs once per auto shot and restarts the flash. For the owner it also spends one overheat
	/// charge, ending the burst at 0. It then cancels any queued switch, adds heatGain, and starts
	/// the overheat transition once heat crosses the threshold.
	/// </summary>
	private void FullAutoFire (bool overheated) {
		muzzleFlashLerper = 1f;
		SetMuzzleFlashRotation();
		if (weaponMgr.playerMgr.isMine) {
			if (overheated) {
				currentOverheatLimit--;
				SetOverheatBallColor();
				if (currentOverheatLimit <= 0) {
					PrimaryFireEnd();
				}
			}
			queuedTransform = false;
			currentHeat += heatGain;
			currentHeat = Mathf.Clamp01(currentHeat);
			if (currentHeat > overheatThreshold && !isOverheated) {
				StartCoroutine(SmgToOverheat());
			}
		}
	}

	/// <summary>
	/// Semi shots add no heat. Instead, the meter routine displays the fire-rate cooldown.
	/// </summary>
	public void FireSemiProjectileCallback () {
		FireProjectile(semiFireInfo, semiProjectileInfo);
		
		muzzleFlashLerper = 1f;
		SetMuzzleFlashRotation();
		StartCoroutine(SemiMeterRoutine());
	}

	/// <summary>
	/// Moves the SetFOV argument between 1 and 0.5 over zoomDuration along modeSwitchCurve. A
	/// zoom-in turns into a zoom-out if a transition starts partway through. A zoom-out ends with
	/// SetFOV(-1) rather than 1.
	/// </summary>
	private IEnumerator ZoomRoutine (bool zoomOut) {
		isZooming = true;
		float lerper = 0f;
		while (lerper < 1f) {
			if(!zoomOut && isTransforming){
				zoomOut = true;
			}
			if (zoomOut) {
				SetFOV(Mathf.Lerp(0.5f, 1f, modeSwitchCurve.Evaluate(lerper)));
			} else {
				SetFOV(Mathf.Lerp(1f, 0.5f, modeSwitchCurve.Evaluate(lerper)));
			}
			lerper += Time.deltaTime / zoomDuration;
			yield return null;
		}
		if (zoomOut) {
			SetFOV(-1f);
			isZoomed = false;
		} else {
			SetFOV(0.5f);
			isZoomed = true;
		}
		isZooming = false;
	}

	/// <summary>
	/// In semi mode, secondary fire toggles zoom and is ignored while a zoom is already running. In
	/// auto mode it holds manual overheating until SecondaryFireEnd.
	/// </summary>
	public override void SecondaryFireStart () {
		if (isSemiMode) {
			if(isZooming){
				return;
			}
			if (isZoomed) {
				StartCoroutine(ZoomRoutine(true));
			} else {
				StartCoroutine(ZoomRoutine(false));
			}
		} else {
			isManuallyOverheating = true;
		}
	}

	public override void SecondaryFireEnd () {
		if (isSemiMode) {

		} else {
			isManuallyOverheating = false;
		}
	}

	/// <summary>
	/// Toggles between semi and smg. It is ignored during an auto burst, and the first call after
	/// Reset is swallowed. If firing is blocked outside a transition, the request is queued for
	/// Update instead.
	/// </summary>
	public override void Reselect () {
		if (activeFireInfoSet != null) {
			return;
		}
		if(isResetting){
			isResetting = false;
			return;
		}
		queuedTransform = false;
		if (isTransforming || !canFire) {
			if(!isTransforming){
				queuedTransform = true;
			}
			return;
		}
		if (isSemiMode) {
			StartCoroutine(SemiToSmg());
		} else {
			StartCoroutine(SmgToSemi());
		}
	}

	/// <summary>
	/// Clears heat and overheat, forces a zoom-out and blocks firing. It then animates every moving
	/// object and the ball color from the semi pose to the smg pose over transformDuration, and
	/// finally re-enables fire in smg mode. Only a non-server owner queues the RPC.
	/// </summary>
	private IEnumerator SemiToSmg () {
		if (weaponMgr == null) {
			yield break;
		}
		if (weaponMgr.playerMgr.isMine) {
			if (UDPManager.isServer == false) {
				NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkSemiToSmg");
			}
		}
		isManuallyOverheating = false;
		currentHeat = 0f;
		isOverheated = false;
		if (isZoomed) {
			StartCoroutine(ZoomRoutine(true));
		}
		UpdateMuzzleFlashThickness(smgMuzzleFlashThickness);
		isTransforming = true;
		canFire = false;
		heatMeter.GetComponent<Renderer>().material = smgMeterMaterial;
		
		GetComponent<AudioSource>().PlayOneShot(semiToAuto);
		float lerper = 0f;
		while (lerper < 1f) {
			for (int i = 0; i < movingObjects.Length; i ++) {
				movingObjects[i].localPosition = Vector3.Lerp(semiAutoPositions[i], smgPositions[i], modeSwitchCurve.Evaluate(lerper));
				movingObjects[i].localRotation = Quaternion.Slerp(semiAutoRotations[i], smgRotations[i], modeSwitchCurve.Evaluate(lerper));
			}
			butterBall.material.color = Color.Lerp(semiColor, smgColor, modeSwitchCurve.Evaluate(lerper));
			lerper += Time.deltaTime / transformDuration;
			yield return null;
		}
		butterBall.material.color = smgColor;
		isSemiMode = false;
		isTransforming = false;
		canFire = true;
		checkForPrimaryFire = true;
	}

	/// <summary>
	/// Refuses to leave auto mode while overheated, so heat must drain to 0 or a reload must run
	/// first.
	/// </summary>
	private IEnumerator SmgToSemi () {
		if (isOverheated) {
			yield break;
		}
		if (weaponMgr.playerMgr.isMine) {
			NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkSmgToSemi");
		}
		UpdateMuzzleFlashThickness(semiMuzzleFlashThickness);
		heatMeter.GetComponent<Renderer>().material = semiReadyMeterMaterial;
		isTransforming = true;
		canFire = false;

		GetComponent<AudioSource>().Stop();
		GetComponent<AudioSource>().PlayOneShot(autoToSemi);
		float lerper = 0f;
		while (lerper < 1f) {
			for (int i = 0; i < movingObjects.Length; i ++) {
				movingObjects[i].localPosition = Vector3.Lerp(smgPositions[i], semiAutoPositions[i], modeSwitchCurve.Evaluate(lerper));
				movingObjects[i].localRotation = Quaternion.Slerp(smgRotations[i], semiAutoRotations[i], modeSwitchCurve.Evaluate(lerper));
				butterBall.material.color = Color.Lerp(smgColor, semiColor, modeSwitchCurve.Evaluate(lerper));
			}
			lerper += Time.deltaTime / transformDuration;
			yield return null;
		}
		butterBall.material.color = semiColor;
		isSemiMode = true;
		isTransforming = false;
		canFire = true;
		checkForPrimaryFire = true;
	}

	/// <summary>
	/// isOverheated is set before the first yield, so it is already true when StartCoroutine
	/// returns. If a burst is active, its FireInfoSet is swapped so that later callbacks fire
	/// overheat shots. Overheat charges refill only when the animation ends.
	/// </summary>
	private IEnumerator SmgToOverheat () {
		if (weaponMgr.playerMgr.isMine) {
			NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkSmgToOverheat");
		}
		UpdateMuzzleFlashThickness(overheatMuzzleFlashThickness);
		isTransforming = true;
		
		GetComponent<AudioSource>().PlayOneShot(autoToOverheat);
		if (activeFireInfoSet != null) {
			activeFireInfoSet = new FireInfoSet(overheatFireInfo, new FireCallback(FireOverheatProjectileCallback));
		}
		isOverheated = true;
		butterBall.material.color = overheatColor;
		float lerper = 0f;
		while (lerper < 1f) {
			for (int i = 0; i < movingObjects.Length; i ++) {
				movingObjects[i].localPosition = Vector3.Lerp(smgPositions[i], overheatPositions[i], modeSwitchCurve.Evaluate(lerper));
				movingObjects[i].localRotation = Quaternion.Slerp(smgRotations[i], overheatRotations[i], modeSwitchCurve.Evaluate(lerper));
				butterBall.material.color = Color.Lerp(smgColor, overheatColor, modeSwitchCurve.Evaluate(lerper));
			}
			lerper += Time.deltaTime / overheatTransitionDuration;
			yield return null;
		}
		currentOverheatLimit = overheatLimit;
		isTransforming = false;
	}

	/// <summary>
	/// Skipped while another transition runs. Update starts it again on a later frame if heat is
	/// still 0 and the weapon is still overheated.
	/// </summary>
	private IEnumerator OverheatToSmg () {
		if(isTransforming){
			yield break;
		}
		if (weaponMgr.playerMgr.isMine) {
			NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkOverheatToSmg");
		}
		isTransforming = true;
		UpdateMuzzleFlashThickness(smgMuzzleFlashThickness);
		GetComponent<AudioSource>().PlayOneShot(overheatToAuto);
		float lerper = 0f;
		while (lerper < 1f) {
			for (int i = 0; i < movingObjects.Length; i ++) {
				movingObjects[i].localPosition = Vector3.Lerp(overheatPositions[i], smgPositions[i], modeSwitchCurve.Evaluate(lerper));
				movingObjects[i].localRotation = Quaternion.Slerp(overheatRotations[i], smgRotations[i], modeSwitchCurve.Evaluate(lerper));
				butterBall.material.color = Color.Lerp(overheatColor, smgColor, modeSwitchCurve.Evaluate(lerper));
			}
			lerper += Time.deltaTime / overheatTransitionDuration;
			yield return null;
		}
		isOverheated = false;
		butterBall.material.color = smgColor;
		isTransforming = false;
	}

	/// <summary>
	/// Replays the owner's transition. The owner's own copy ignores it, other copies run the
	/// coroutine, and the server forwards it to clients.
	/// </summary>
	public void NetworkSemiToSmg () {
		if (weaponMgr.playerMgr.isMine) {
			return;
		}
		StartCoroutine(SemiToSmg());
		if (UDPManager.isServer == true) {
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkSemiToSmg");
		}
	}

	public void NetworkSmgToSemi () {
		if (weaponMgr.playerMgr.isMine) {
			return;
		}
		StartCoroutine(SmgToSemi());
		if (UDPManager.isServer == true) {
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkSmgToSemi");
		}
	}

	public void NetworkSmgToOverheat () {
		if (weaponMgr.playerMgr.isMine) {
			return;
		}
		StartCoroutine(SmgToOverheat());
		isOverheated = true;
		if (UDPManager.isServer == true) {
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkSmgToOverheat");
		}
	}

	public void NetworkOverheatToSmg () {
		if (weaponMgr.playerMgr.isMine) {
			return;
		}
		StartCoroutine(OverheatToSmg());
		isOverheated = false;
		if (UDPManager.isServer == true) {
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkOverheatToSmg");
		}
	}

	/// <summary>
	/// Clearing isResetting after the base take-out keeps a Reset from lingering and swallowing a
	/// later Reselect.
	/// </summary>
	public override IEnumerator TakeOut () {
		yield return StartCoroutine(base.TakeOut());
		if(isResetting){
			isResetting = false;
		}
	}

	/// <summary>
	/// Waits for any running zoom and zooms out before the base put-away, so the view is not left
	/// zoomed.
	/// </summary>
	public override IEnumerator PutAway () {
		while (isZooming) {
			yield return null;
		}
		if (isZoomed) {
			yield return StartCoroutine(ZoomRoutine(true));
		}
		isManuallyOverheating = false;
		yield return StartCoroutine(base.PutAway());
	}

	/// <summary>
	/// Skips the zoom animation and restores the FOV directly, only for the owner.
	/// </summary>
	public override void PutAwayImmediately () {
		if (weaponMgr.playerMgr.isMine) {
			SetFOV(-1f);
			isZoomed = false;
		}
		isManuallyOverheating = false;
		GetComponent<AudioSource>().Stop();
		weaponMgr.DisableRenderers(gameObject);
	}

	/// <summary>
	/// A value of 0 selects semi and 1 selects smg. A switch runs only if it changes the mode, and
	/// any other value is ignored.
	/// </summary>
	public void SetCurrentMode (byte[] modeBytes) {
		int val = NetworkSerializer.dInt(modeBytes);
		if(val == 0){
			if(isSemiMode){
				return;
			}
			StartCoroutine(SmgToSemi());
		}else if(val == 1){
			if(!isSemiMode){
				return;
			}
			StartCoroutine(SemiToSmg());
		}
	}

	/// <summary>
	/// Snaps the moving objects and ball color to the current mode's pose without animating, and
	/// clears the overheat, transition and manual-overheat flags. Heat is cleared only in smg mode.
	/// </summary>
	public override void Reset () {
		base.Reset();
		isResetting = true;
		isOverheated = false;
		isTransforming = false;
		isManuallyOverheating = false;
		if (isSemiMode) {
			for(int i = 0; i < movingObjects.Length; i ++){
				movingObjects[i].localPosition = semiAutoPositions[i];
				movingObjects[i].localRotation = semiAutoRotations[i];
			}
			butterBall.material.color = semiColor;
		} else {
			currentHeat = 0f;
			for(int i = 0; i < movingObjects.Length; i ++){
				movingObjects[i].localPosition = smgPositions[i];
				movingObjects[i].localRotation = smgRotations[i];
			}
			butterBall.material.color = smgColor;
			isOverheated = false;
		}
	}
}
