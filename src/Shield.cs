/*
 * Runs a held shield whose hub can be fixated to the holder, free, or detached, and tracks its
 * health, regeneration and a fading shader override. Primary fire pins the hub and releasing it
 * frees the hub again. A client owner applies each change locally first, then sends a serialized
 * ShieldState to UpdateStatusNetwork, which other players apply and a server relays to clients.
 * Damage goes through OnLocalDamage, either into a local simulation or to the server's
 * OnClientDamage, which broadcasts the new health and any kill. Secondary fire deploys shield
 * spheres through the base Deployer, and each sphere death returns one clip charge after
 * sphereCooldown.
 */
using UnityEngine;
using System.Collections;

using ProtoBuf;

public class Shield : Deployer {

	/// <summary>
	/// Wire message for status changes. Because SkipConstructor skips the constructor on
	/// deserialization, fields absent from the stream stay zero. The receiver reads rotation only
	/// for free and detached, and position only for detached.
	/// </summary>
	[ProtoContract(SkipConstructor = true)]
	public class ShieldState 
	{
		[ProtoMember(1)]
		public float posX;

		[ProtoMember(2)]
		public float posY;

		[ProtoMember(3)]
		public float posZ;


		[ProtoMember(4)]
		public float rotX;

		[ProtoMember(5)]
		public float rotY;

		[ProtoMember(6)]
		public float rotZ;

		/// <summary>
		/// Holds a ShieldStatus cast to int.
		/// </summary>
		[ProtoMember(7)]
		public int status;

		public ShieldState(int Status)
		{
			status = Status;
		}

		public ShieldState(float RotX, float RotY, float RotZ, int Status)
		{
			rotX = RotX;
			rotY = RotY;
			rotZ = RotZ;
			status = Status;
		}

		public ShieldState(float PosX, float PosY, float PosZ, float RotX, float RotY, float RotZ, int Status)
		{
			posX = PosX;
			posY = PosY;
			posZ = PosZ;

			rotX = RotX;
			rotY = RotY;
			rotZ = RotZ;
			status = Status;
		}
	}

	public Transform shieldHubT;
	public GameObject shieldColliderG;

	public ShieldStatus currentShieldStatus;
	/// <summary>
	/// Underlying values 0, 1 and 2 are what ShieldState.status carries, so reordering these
	/// members changes the wire meaning.
	/// </summary>
	public enum ShieldStatus
	{
		fixated = 0,
		free,
		detached
	}

	public BurstManager.BurstFloat shieldScale;
	/// <summary>
	/// Update adds deltaTime / shieldRegenRate, so at 15, health rising from 0.5 to 1 takes 7.5
	/// seconds.
	/// </summary>
	public float shieldRegenRate = 15; //seconds to regen 100% health
	public float shieldRegenDuration = 2; //time to wait before starting regen routine
	public float overrideDecayDuration = 0.5f; //time for override to fully fade
	/// <summary>
	/// Normalized to 0..1. Update only regenerates strictly between 0 and 1, so a dead shield at 0
	/// stays dead until ReviveShield sets it to 1.
	/// </summary>
	private float shieldHealth = 0.5f;
	/// <summary>
	/// Cleared by HealCooldownRoutine on every hit and set again after healCooldown.
	/// </summary>
	private bool canHeal = true; //if hit, cant heal
	public float healCooldown = 2; //time to wait after taking damage before you can heal

	public BurstManager.BurstFloat shieldAbsorption;
	public Equippable.FireInfo deployFireInfo;

	public Renderer shieldEnergyR;
	public Renderer shieldCenterEnergyR;

	/// <summary>
	/// Drives the _Override shader float. Attach changes set it to 1 and hits set it to 0.5, and
	/// Update fades it to 0 over overrideDecayDuration.
	/// </summary>
	public float currentOverride;
	public Gradient healthGradient;

	/// <summary>
	/// Set when a revive arrives while the shield is neither detached nor active, and applied by
	/// TakeOut.
	/// </summary>
	private bool queuedRevive;
	public int nodeCount = 16;

	public float deployDelay = 3;
	public float deployDuration = 2;
	public float duration = 10;
	public float maxHP = 300;
	public float radius = 15;
	public float initialRadius = 1; //radius when starting to deploy
	public float movementSlowFactor = 0.6f;
	public float sphereCooldown = 10; //delay in seconds before deploying another sphere

	public AudioClip hitSfx;
	public AudioClip reviveSfx;
	public AudioClip deadSfx;
	public AudioSource shieldAS;

	public GameObject sphereNodePrefab;
	public GameObject sphereHubPrefab;
	public ShieldSphere activeShield;

	#region BURST ATTRIBUTES
	public override void RefreshBurstAttributes()
	{
	}
	#endregion

	public void UpdateStatusNetwork(byte[] stateBytes)
	{
		// The owner already applied this change locally when it sent it, so it ignores its own
		// echo.
		if (weaponMgr.playerMgr.isMine) {
			return;
		}
		
		ShieldState s = (ShieldState)NetworkSerializer.dClass(stateBytes, typeof(ShieldState));
		// A fixate or free message arriving while detached reattaches the hub rather than just
		// changing status. Status values outside the enum are ignored.
		if (s.status == (int)ShieldStatus.fixated) {
			if (currentShieldStatus == ShieldStatus.detached) {
				Reattach(true);
			} else {
                StartFixed();
            }
		} else if (s.status == (int)ShieldStatus.free) {
			if (currentShieldStatus == ShieldStatus.detached) {
				Reattach(false);
			} else {
				EndFixed();
			}
			shieldHubT.eulerAngles = new Vector3(s.rotX, s.rotY, s.rotZ);
		} else if (s.status == (int)ShieldStatus.detached) {
			Detach();
			shieldHubT.position = new Vector3(s.posX, s.posY, s.posZ);
			shieldHubT.eulerAngles = new Vector3(s.rotX, s.rotY, s.rotZ);
		} else {
			
		}

        // The server applies the change first, then forwards the same bytes so every client
        // converges on it.
        if(UDPManager.isServer == true)
        {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "UpdateStatusNetwork", stateBytes);
        }
	}


	//------------------ INIT ------------------//
	public override void Start()
	{
		base.Start();
		currentShieldStatus = ShieldStatus.free;
		currentClip = clipSize;
	}

	//------------------ INPUT ------------------//
	public override void PrimaryFireStart()
	{
		// Local state changes immediately. Only status is sent, because receivers fixate using
		// their own copy of the holder transform through LateUpdate.
		if (currentShieldStatus != ShieldStatus.detached) {
			StartFixed();
		} else {
			Reattach(true);
		}

		if (weaponMgr.playerMgr.isMine) {
			if(UDPManager.isServer == false)
            {
                Shield.ShieldState s = new Shield.ShieldState((int)ShieldStatus.fixated);
                NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "UpdateStatusNetwork", NetworkSerializer.sClass(s, typeof(Shield.ShieldState)));
            }
		}
	}

	public override void PrimaryFireContinue()
	{
		
	}

	public override void PrimaryFireEnd()
	{
		// Releasing while detached does nothing. Otherwise the free message carries the hub's
		// current euler angles, so remote hubs stop at the same rotation.
		if (currentShieldStatus != ShieldStatus.detached) {
			EndFixed();
			if (weaponMgr.playerMgr.isMine) {
				if(UDPManager.isServer == false)
                {
                    ShieldState s = new ShieldState(shieldHubT.eulerAngles.x, shieldHubT.eulerAngles.y, shieldHubT.eulerAngles.z, (int)ShieldStatus.free);
				    NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "UpdateStatusNetwork", NetworkSerializer.sClass(s, typeof(ShieldState)));
                }
			}
		}
	}
	

	public virtual void SecondaryFireStart()
	{
		// TryFire calls DeployShieldSphere, which calls LocalDeploy, only if the fire attempt
		// succeeds.
		if (activeShield != null) {
			Destroy(activeShield);
		}
		TryFire(deployFireInfo, DeployShieldSphere, false);
	}


	

	//------------------ STATUS HELPERS ------------------//

	private void StartFixed()
	{
		currentShieldStatus = ShieldStatus.fixated;
	}

	private void EndFixed()
	{
		currentShieldStatus = ShieldStatus.free;
	}

	/// <summary>
	/// The hub leaves the owner's view layer. The collider becomes solid only for players on
	/// another team when there is no challengeMgr, so teammates pass through the trigger.
	/// </summary>
	private void Detach()
	{
		currentShieldStatus = ShieldStatus.detached;

		TransformExtensions.SetLayer(shieldHubT, LayerManager.defaultLayer);
		shieldColliderG.layer = LayerManager.bulletBlockerInt;
        if (weaponMgr.playerMgr.playerTeam != CombatManager._localPlayerMgr.playerTeam && weaponMgr.playerMgr.combatMgr.challengeMgr == null) //If its not a friendly, make the collider solid
        {
            shieldColliderG.GetComponent<Collider>().isTrigger = false;
        }
		currentOverride = 1;
	}

	/// <summary>
	/// Snaps the hub back to the holder's rotation and makes the collider a trigger again. Only the
	/// owner's hub goes back onto the viewFov layer.
	/// </summary>
	private void Reattach(bool isFixed)
	{
		if (isFixed) {
			currentShieldStatus = ShieldStatus.fixated;
		} else {
			currentShieldStatus = ShieldStatus.free;
		}

		if (weaponMgr.playerMgr.isMine) {
			TransformExtensions.SetLayer(shieldHubT, LayerManager.viewFovInt);
		}
		shieldHubT.rotation = transform.rotation;
		shieldColliderG.layer = LayerManager.bulletBlockerInt;
		shieldColliderG.GetComponent<Collider>().isTrigger = true;
		currentOverride = 1;
	}



	//------------------ UPDATE ------------------//
	public override void Update()
	{
		//UPDATE THE SHIELD HUB
		if (currentShieldStatus == ShieldStatus.fixated) {
		} else if (currentShieldStatus == ShieldStatus.free) {
		}
			
		//UPDATE HEALTH
		if (shieldHealth > 0 && shieldHealth < 1 && canHeal) {
			// At 60 fps with rate 15, each frame adds about 0.0011.
			shieldHealth += Time.deltaTime / shieldRegenRate;
			if (shieldHealth > 1) {
				shieldHealth = 1;
			}
			UpdateShieldColor();
		}

		//UPDATE OVERRIDE
		if (currentOverride > 0) {
			// At 0.5 seconds, a hit's 0.5 override fades in 0.25 seconds, and a full 1 fades in
			// 0.5 seconds.
			currentOverride -= Time.deltaTime / overrideDecayDuration;
			if (currentOverride < 0) {
				currentOverride = 0;
			}
			shieldEnergyR.material.SetFloat("_Override", currentOverride);
		}
	}

	void LateUpdate()
	{
		// Runs after Update, so the hub follows the holder's final transform for the frame. Free
		// copies only position and keeps its own rotation, and a detached hub is left where it is.
		if (currentShieldStatus == ShieldStatus.fixated) {
			shieldHubT.position = transform.position;
			shieldHubT.rotation = transform.rotation;
		} else if (currentShieldStatus == ShieldStatus.free) {
			shieldHubT.position = transform.position;
		}
	}

	void FixedUpdate()
	{
		if (currentShieldStatus == ShieldStatus.fixated) {
		
		}
	}


	//------------------ EQUIP & UNEQUIP ------------------//
	public override IEnumerator TakeOut()
	{
		// A detached shield only resets the rotator. Otherwise firing stays blocked until
		// RotationRoutine finishes the take-out animation, and only then are the collider and any
		// queued revive restored.
		if (weaponMgr == null) {
			yield break;
		}
		
		if (currentShieldStatus == ShieldStatus.detached) 
		{
			ResetRotator();
		} 
		else 
        {
			if (weaponMgr.playerMgr.isMine) {
				TransformExtensions.SetLayer(shieldHubT, LayerManager.viewFovInt);
			}

			shieldHubT.rotation = transform.rotation;
			isActive = false;
			canFire = false;

			if (weaponMgr == null) {
				yield break;
			}

			weaponMgr.EnableRenderers(gameObject);
			// If health is 0, the energy renderers are hidden again after EnableRenderers.
			if (shieldHealth > 0) {
			} else {
				shieldEnergyR.enabled = shieldCenterEnergyR.enabled = false;
			}
			if (weaponMgr.playerMgr.isMine) {
				weaponMgr.hudMgr.UpdateAmmo(currentClip);
			}

			yield return StartCoroutine(RotationRoutine(takeOutDuration, true));
			isActive = true;
			canFire = true;
			checkForPrimaryFire = true;
			shieldColliderG.GetComponent<Collider>().enabled = true;
			shieldColliderG.layer = LayerManager.bulletBlockerInt; //Only use this form to avoid issues with non-mine players
			shieldColliderG.GetComponent<Collider>().isTrigger = true;
			if (queuedRevive) {
				ReviveShield();
			}
		}
		
		// Both paths unparent the hub, so from here on it moves only through LateUpdate or network
		// updates.
		shieldHubT.parent = null;
		shieldColliderG.layer = LayerManager.bulletBlockerInt;
		currentOverride = 1;
		yield return null;
	}


	//We only get asked to put away when we have switched to another weapon
	//So no need to double check whether we are still in puttingaway
	public override IEnumerator PutAway()
    {
		// A detached shield stays in the world. Otherwise the base put-away runs, and the hub is
		// re-parented with its collider off. isPuttingAway is cleared in both cases.
		if (weaponMgr == null) {
			yield break;
		}
		
		yield return null;
		
		if (currentShieldStatus == ShieldStatus.detached) {
		}
		else
        {
			yield return StartCoroutine(base.PutAway());

			shieldHubT.parent = transform;
			shieldColliderG.GetComponent<Collider>().enabled = false;
		}
		
		weaponMgr.isPuttingAway = false;
		weaponMgr.DisableRenderers(gameObject);
    }




	//------------------ UPDATE HIT ------------------//
	public void OnLocalDamage(PlayerManager.DamageData newDamage)
	{
		// When isServer is null, damage is resolved locally. A client instead sends the hit to the
		// server, and a server owner does neither here.
		if (UDPManager.isServer == null) {
			SimulateOnlineDamageLocally(newDamage);
		}

        if(UDPManager.isServer == false)
        {
            NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "OnClientDamage", NetworkSerializer.sClass(newDamage, typeof(PlayerManager.DamageData)));
        }
	}

    public override void OnDeployableDeath(int deployableId)
    {
		Deployable spawned = null;
		// Every entry is scanned and the last matching id wins. Null entries are logged and
		// skipped.
		for (int i = 0; i < activeDeployables.Count; i++) {
			if (activeDeployables[i] == null) {
				Debug.Log("Active deployable already destroyed? not good");
				continue;
			}
			if (activeDeployables[i].id == deployableId) {
				spawned = activeDeployables[i];
			}
		}

		// A death for an id not in the list (a sphere already removed) returns no charge.
		if (spawned != null) {
			activeDeployables.Remove(spawned);
			Destroy(spawned.gameObject);
			// The charge returns only after sphereCooldown, through DeployCooldownRoutine.
			StartCoroutine(DeployCooldownRoutine());
		}
    }

	IEnumerator DeployCooldownRoutine()
	{
		yield return new WaitForSeconds(sphereCooldown);

		// Adds one charge per dead sphere, with no upper bound checked here.
		currentClip += 1;
		UpdateAmmo();
		if (weaponMgr.playerMgr.isMine)
        {
			weaponMgr.hudMgr.AddAlert("<color=#FRIENDLY>Shield Sphere</color> Ready");
		}
	}

	private void SimulateOnlineDamageLocally(PlayerManager.DamageData newDamage)
	{
		// Matches OnClientDamage, but calls OnServerDamage directly instead of broadcasting it.
		// For example, equipmentDamage 40, minDamageFactor 0.5 and strength 0.5 give Lerp(20, 40,
		// 0.5) = 30. With absorption 1 that removes 0.3 health.
		int damageAmt = (int)newDamage.damagePackage.equipmentDamage;
		if (newDamage.damagePackage.strength < 1) {
			damageAmt = (int)Mathf.Lerp(newDamage.damagePackage.minDamageFactor*newDamage.damagePackage.equipmentDamage, newDamage.damagePackage.equipmentDamage, newDamage.damagePackage.strength);
		}

		// The int cast truncates, so a scaled hit below 1 does nothing.
		if (damageAmt > 0) { //If shot is not excessive
			shieldHealth -= ((float)damageAmt / 100) * shieldAbsorption.remoteVal(weaponMgr.playerMgr.burstMgr); //Dim shield
			shieldHealth = Mathf.Clamp01(shieldHealth);

			byte[] healthBytes = NetworkSerializer.sFloat(shieldHealth);
			OnServerDamage(healthBytes);
			if (shieldHealth <= 0) {
				KillShield();
			}
			StartCoroutine(HealCooldownRoutine());
		}
	}

	public void OnClientDamage(byte[] dmgBytes)
	{
		// This is the server-side resolution. It sends clients the clamped health and then a kill,
		// and applies the kill on the server too.
		PlayerManager.DamageData newDamage = (PlayerManager.DamageData)NetworkSerializer.dClass(dmgBytes, typeof(PlayerManager.DamageData));

		int damageAmt = (int)newDamage.damagePackage.equipmentDamage;
		if (newDamage.damagePackage.strength < 1) {
			damageAmt = (int)Mathf.Lerp(newDamage.damagePackage.minDamageFactor*newDamage.damagePackage.equipmentDamage, newDamage.damagePackage.equipmentDamage, newDamage.damagePackage.strength);
		}

		if (damageAmt > 0) { //If shot is not excessive
			shieldHealth -= ((float)damageAmt / 100) * shieldAbsorption.remoteVal(weaponMgr.playerMgr.burstMgr); //Dim shield
			shieldHealth = Mathf.Clamp01(shieldHealth);

			byte[] healthBytes = NetworkSerializer.sFloat(shieldHealth);

			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "OnServerDamage", healthBytes);
			if (shieldHealth <= 0) {
				KillShield();
				NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "KillShield");
			}
			StartCoroutine(HealCooldownRoutine());
		}
	}

    /// <summary>
    /// Health comes from the sender rather than being recomputed. The override is set to 0.5 and
    /// healing is paused.
    /// </summary>
    public void OnServerDamage(byte[] healthBytes)
    {
		shieldHealth = NetworkSerializer.dFloat(healthBytes);

		UpdateShieldColor();
		currentOverride = 0.5f;
		StartCoroutine(HealCooldownRoutine());

		shieldAS.PlayOneShot(hitSfx);
    }

	private IEnumerator HealCooldownRoutine()
	{
		canHeal = false;
		yield return new WaitForSeconds(healCooldown);
		canHeal= true;
	}


	public void KillShield()
	{
		// Hides and disables the shield. Only the server (isServer true) or local play (isServer
		// null) schedules a revive; a client waits for the server's ReviveShield call.
		shieldEnergyR.enabled = shieldCenterEnergyR.enabled = false;
		shieldColliderG.GetComponent<Collider>().enabled = false;
		if (UDPManager.isServer == true) {
            StartCoroutine(ReviveShieldRoutine());
        } else if(UDPManager.isServer == null) {
			StartCoroutine(OfflineReviveShieldRoutine());
		}
		shieldAS.PlayOneShot(deadSfx);
	}

	IEnumerator ReviveShieldRoutine()
	{
		yield return new WaitForSeconds(shieldRegenDuration);
		ReviveShield();
		// The server revives its own copy before telling clients, so both follow the same timing.
		NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "ReviveShield");
	}

	IEnumerator OfflineReviveShieldRoutine()
	{
		yield return new WaitForSeconds(shieldRegenDuration);
		ReviveShield();
	}

	public void ReviveShield()
	{
		// Applies immediately if the shield is detached or active. Otherwise it waits for TakeOut,
		// which checks queuedRevive.
		if (currentShieldStatus == ShieldStatus.detached || isActive == true) { //if shield is detached or currently active, apply revive now
			shieldEnergyR.enabled = shieldCenterEnergyR.enabled = true;
			shieldHealth = 1;
			shieldColliderG.GetComponent<Collider>().enabled = true;
			UpdateShieldColor();
			shieldAS.PlayOneShot(reviveSfx);
			queuedRevive = false;
		} else { //otherwise revive upon takeout
			queuedRevive = true;
		}
	}

	private void UpdateShieldColor()
	{
		// Evaluates the gradient at health 0..1, so full health uses the gradient's right end.
		// Both materials get the same color.
		Color newColor = healthGradient.Evaluate(shieldHealth);
		shieldEnergyR.material.SetColor("_EnergyColor", newColor);
		shieldCenterEnergyR.material.SetColor("_TintColor", newColor);
	}

	public override void Reset()
	{
		// A detached shield is left as it is on reset.
		if (currentShieldStatus != ShieldStatus.detached) {
			ReviveShield();
		}
	}

    public override void Reinitialize()
    {
        base.Reinitialize();

        // Always returns the hub to the holder in the free state.
        Reattach(false);
    }

    public override void OnDestroy()
	{
		base.OnDestroy();
		// TakeOut unparents the hub, so it would outlive this object unless it is destroyed
		// explicitly.
		shieldHubT.parent = transform;
		Destroy(shieldHubT.gameObject);
    }


	public override void PutAwayImmediately()
	{
		if (weaponMgr == null)
        {
            return;
        }

		isActive = false;
		// Same as PutAway without the base animation. It also leaves weaponMgr.isPuttingAway
		// untouched.
		if (currentShieldStatus == ShieldStatus.detached) {
		} else {
			shieldHubT.parent = transform;
      		shieldColliderG.GetComponent<Collider>().enabled = false;
		} 
		
	    weaponMgr.DisableRenderers(gameObject);
	}


	public void DeployShieldSphere()
	{
		LocalDeploy();
	}
}
