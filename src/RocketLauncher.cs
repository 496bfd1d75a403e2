/*
 * Runs a weapon with two fire modes that share one state field. Holding secondary fire enters
 * loading, where Update drives LoadingTick: one rocket is added per interval and the two chambers
 * rotate in turn. Releasing the input, or ticking once more at the cap, starts
 * RocketBarrageRoutine, which fires each rocket through SynchronizedRocketFire. Each rocket is
 * serialized as a RocketInfo, so the same bytes spawn it locally and are relayed between client
 * and server. Primary input launches one held projectile whose strength ramps in Update until
 * release detonates it. activeProjectiles lets network explosion messages find rockets by id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ProtoBuf;

public class RocketLauncher : Weapon {
	public Equippable.FireInfo primaryFireInfo;
	public Equippable.ProjectileInfo primaryProjectileInfo;
	public Equippable.FireInfo secondaryFireInfo;
	public Equippable.ProjectileInfo secondaryProjectileInfo;

	public AudioClip loadRocketSfx;
	public AudioClip maxRocketWarningSfx;

	public Transform leftChamber, rightChamber;
	public AnimationCurve chamberRotationCurve;
	/// <summary>
	/// Accumulated chamber angles in degrees. The right chamber only increases and the left only
	/// decreases, and each is reset to 0 once it reaches a full turn.
	/// </summary>
	private float leftChamberRotation, rightChamberRotation;
	/// <summary>
	/// Chooses which chamber the next OnRotateChamber call turns. StartLoading resets it so every
	/// charge begins on the left chamber.
	/// </summary>
	private bool rotatingLeftChamber = true;
	/// <summary>
	/// Id written into each barrage rocket. It wraps to 0 after maxRocketId, so ids run 0 to 1000
	/// and then repeat.
	/// </summary>
	private int currentRocketId;

	public float pushbackForce = 10;
	public float chamberRotationDuration = 0.75f;
	public float chamberRotationAmount = 22.5f;
	private float loadingTimer;
	public float loadingFrequency = 0.75f;
	public int maxLoadedRockets = 12;
	private int maxRocketId = 1000;
	private int currentLoadedRockets;

	public enum RocketLauncherState{
		idle,
		holding,
		loading,
		unloading
	}

	public RocketLauncherState currentRocketLauncherState;

	/// <summary>
	/// Created on first use, which is why every method that adds to it checks for null first.
	/// </summary>
	private List<Projectile> activeProjectiles;

	private Projectile activeSecondaryProjectile;
	public float secondaryMaxStrengthWaitTime = 2f;
	/// <summary>
	/// Charge of the held projectile, kept between 0 and 1 by Update.
	/// </summary>
	private float secondaryStrength;

	public override void SecondaryFireStart(){
		// Loading can start only from idle and never while reloading, so a barrage or held
		// projectile in flight blocks a new charge.
		if (currentRocketLauncherState == RocketLauncherState.idle && !isReloading){
			StartLoading();
		}
	}

	public override void SecondaryFireEnd(){
		// Only a charge still loading is released. Letting go during unloading does not start a
		// second barrage.
		if (currentRocketLauncherState == RocketLauncherState.loading) {
			ReleaseRocketBarrage ();
		}
	}

	void OnRotateChamber(){
		if (rotatingLeftChamber) {
			StartCoroutine (RotateChamberRoutine (leftChamber));
		} else {
			StartCoroutine (RotateChamberRoutine (rightChamber));
		}
		rotatingLeftChamber = !rotatingLeftChamber;
	}

	/// <summary>
	/// Stores the target angle before animating, so a new call made while one is still running
	/// starts from the target and not from the mid-turn angle.
	/// </summary>
	IEnumerator RotateChamberRoutine(Transform chamberToRotate){
		float startZ = 0;
		float newZ = 0;
		if (chamberToRotate == rightChamber) {
			startZ = rightChamberRotation;
			newZ = startZ + chamberRotationAmount;
			rightChamberRotation = newZ;
			// With chamberRotationAmount 22.5 the right chamber reaches 360 after 16 steps. The
			// stored angle snaps to 0, while the animation still ends at 360, which is the same
			// orientation.
			if (Mathf.Approximately (rightChamberRotation, 360)) {
				rightChamberRotation = 0;
			}
		} else {
			startZ = leftChamberRotation;
			newZ = startZ - chamberRotationAmount;
			leftChamberRotation = newZ;
			if (Mathf.Approximately (leftChamberRotation, -360)) {
				leftChamberRotation = 0;
			}
		}

		float lerper = 0f;
		while (lerper < 1f) {
			chamberToRotate.localEulerAngles = Vector3.forward * PRIRITIX_Utilities.UnclampedLerp (startZ, newZ, chamberRotationCurve.Evaluate (lerper));
			lerper += Time.deltaTime / chamberRotationDuration;
			yield return null;
		}
		chamberToRotate.localEulerAngles = Vector3.forward * newZ;
	}

	public override void Reset (){
		base.Reset ();
		currentRocketLauncherState = RocketLauncherState.idle;
	}

	void StartLoading(){
		rotatingLeftChamber = true;
		OnRotateChamber ();
		// The first rocket counts as soon as loading starts, so a charge never holds zero rockets.
		currentLoadedRockets = 1;
		loadingTimer = 0;
		weaponMgr.hudMgr.UpdateAmmo (currentLoadedRockets);
		currentRocketLauncherState = RocketLauncherState.loading;
		GetComponent<AudioSource> ().PlayOneShot (loadRocketSfx);
	}

	void ReleaseRocketBarrage(){
		StartCoroutine (RocketBarrageRoutine ());
	}

	void SynchronizedRocketFire(){
		barrelT.localEulerAngles = Vector3.zero;
		// The barrel is zeroed first so spread does not pile up between shots.
		// Random.insideUnitSphere has length at most 1, so each Euler component stays within
		// fireConeRadius degrees.
		barrelT.Rotate(Random.insideUnitSphere * primaryFireInfo.fireConeRadius);
		Vector3 inheritance = Inheritance.CalculateInheritance(primaryProjectileInfo.data.inheritanceDefaults, weaponMgr.playerMgr);

		// Position, rotation, id and inheritance are packed once, so every peer spawns the same
		// rocket from these bytes instead of rolling its own spread.
		RocketInfo rocket = new RocketInfo(barrelT.position, barrelT.eulerAngles, currentRocketId, inheritance);
		currentRocketId ++;
		if(currentRocketId > maxRocketId){
			currentRocketId = 0;
		}
		byte[] bytes = NetworkSerializer.sClass (rocket, typeof(RocketInfo));
		// The local copy is spawned from the same bytes that are sent, so the owner and remote
		// peers decode identical data.
		FireSynchronizedRocket (bytes);

		//send to server
		if(UDPManager.isServer == false && UDPManager.isServer != null)
			NetworkTrafficManager.QueueLocalRPCUpdate (netSyncer.id, "NetworkFireSynchronizedRocket",  bytes);
	}

	public void NetworkFireSynchronizedRocket (byte[] rocketInfoBytes) {
		// The owner already spawned this rocket in SynchronizedRocketFire, so a returned echo is
		// ignored. The server spawns its copy and then relays it to the clients.
		if (weaponMgr.playerMgr.isMine) {
			return;
		}

		FireSynchronizedRocket (rocketInfoBytes);

		if (UDPManager.isServer == true && UDPManager.isServer != null) {
			NetworkTrafficManager.QueueRPCUpdateForClients (netSyncer.id, "NetworkFireSynchronizedRocket", rocketInfoBytes);
		}
	}

	public void FireSynchronizedRocket (byte[] rocketInfoBytes) {
		RocketInfo rocketInfo = NetworkSerializer.dClass(rocketInfoBytes, typeof(RocketInfo)) as RocketInfo;

		GetComponent<AudioSource> ().PlayOneShot (primaryFireInfo.sfx);
		GameObject rocketObj = Instantiate (primaryProjectileInfo.projectilePrefab, rocketInfo.pos.vector3, Quaternion.Euler (rocketInfo.rot.vector3)) as GameObject;
		Projectile rocket = rocketObj.GetComponent<Projectile> ();
		// The inheritance is set on the projectile info's data before SetData, so the new rocket
		// receives the sender's value.
		primaryProjectileInfo.data.activeInheritance = rocketInfo.inheritance.vector3;
		rocket.SetData (primaryProjectileInfo.data);
		rocket.id = rocketInfo.id;
		if(activeProjectiles == null){
			activeProjectiles = new List<Projectile>();
		}
		activeProjectiles.Add(rocket);

		// Only the owner runs the proximity check. Other peers learn of the explosion through
		// NetworkExplodeProjectile.
		if (weaponMgr.playerMgr.isMine) {
			StartCoroutine (CheckForAutoDetonate (rocket));
		}
	}

	IEnumerator CheckForAutoDetonate(Projectile autoRocket){
		// The loop ends once the rocket object is destroyed, because Unity then compares it equal
		// to null.
		while(autoRocket != null){
			for(int i = 0; i < CombatManager._players.Count; i++){
				if(CombatManager._players[i].team != CombatManager._localPlayerMgr.team && Vector3.Distance(autoRocket.transform.position, CombatManager._players[i].transform.position) < autoRocket.myData.splashPackage.splashRadius){
					//if an enemy is close enough to the rocket...
					Vector3 heading = CombatManager._players[i].transform.position - autoRocket.transform.position;
					float dot = Vector3.Dot(heading, autoRocket.transform.forward);
					// A negative dot means the enemy is behind the rocket's facing. For example, a
					// rocket at the origin facing +z with an enemy at (0,0,-2) inside the splash
					// radius gives a dot of -2, and the rocket detonates.
					if(dot < 0){
						//if the rocket has already passed the enemy...
						autoRocket.Explode(new RaycastHit());
					}
				}
			}
			yield return null;
		}
	}

	IEnumerator RocketBarrageRoutine(){
		currentRocketLauncherState = RocketLauncherState.unloading;
		if(activeProjectiles == null){
			activeProjectiles = new List<Projectile>();
		}
		// The count is copied because currentLoadedRockets is decremented inside the loop, which
		// would otherwise cut the loop short.
		int rocketsToUnload = currentLoadedRockets;
		for(int i = 0; i < rocketsToUnload; i++){
			// If the weapon goes inactive, the routine stops without returning to idle or
			// reloading. PutAway and Reset restore idle.
			if(!isActive)
				yield break;

			currentLoadedRockets --;
			SynchronizedRocketFire();
			weaponMgr.hudMgr.UpdateAmmo(currentLoadedRockets);
			yield return new WaitForSeconds(primaryFireInfo.fireRate);
			// The pushback comes after the wait, so each rocket's recoil lands one fire interval
			// after its shot, including the last one.
			weaponMgr.playerMgr.AddExternalForce((weaponMgr.playerMgr.transform.forward * -pushbackForce));
		}

		if(!isActive)
			yield break;
		
		currentRocketLauncherState = RocketLauncherState.idle;
		// The HUD gets -1 in place of a rocket count once the barrage is over.
		weaponMgr.hudMgr.UpdateAmmo(-1);

		//send to server
		if(UDPManager.isServer == false && UDPManager.isServer != null)
			NetworkTrafficManager.QueueLocalRPCUpdate (netSyncer.id, "NetworkOnReload");
		StartCoroutine (ReloadRoutine());
	}

	void LoadingTick(){
		loadingTimer += Time.deltaTime;
		if(loadingTimer > loadingFrequency){
			// Resetting to 0 drops the overshoot, so loading is slightly slower than exactly one
			// rocket per loadingFrequency.
			loadingTimer = 0;
			if(currentLoadedRockets < maxLoadedRockets){
				OnRotateChamber();
				currentLoadedRockets ++;
				weaponMgr.hudMgr.UpdateAmmo(currentLoadedRockets);
				GetComponent<AudioSource> ().PlayOneShot (loadRocketSfx);

				// With maxLoadedRockets at 12, the warning plays on the eleventh tick after
				// loading starts. The next tick reaches the else branch and fires the barrage
				// automatically.
				if(currentLoadedRockets == maxLoadedRockets){
					GetComponent<AudioSource> ().PlayOneShot (maxRocketWarningSfx);
				}
			}
			else{
				ReleaseRocketBarrage();
			}
		}
	}

	public void FirePrimaryRocket () {
		if (activeProjectiles == null) {
			activeProjectiles = new List<Projectile> ();
		}

		activeProjectiles.Add (FireProjectile (primaryFireInfo, primaryProjectileInfo));
	}

	/// <summary>
	/// The owner, when it is a client, reports the explosion to the server by rocket id, and every
	/// peer then drops the rocket from its list.
	/// </summary>
	public void ProjectileReportedExplosion(Projectile projectileThatExploded){
		if(weaponMgr.playerMgr.isMine){
			if (UDPManager.isServer == false && UDPManager.isServer != null) {
				NetworkTrafficManager.QueueLocalRPCUpdate (netSyncer.id, "NetworkExplodeProjectile", NetworkSerializer.sInt (projectileThatExploded.id));
			}
		}
		RemoveProjectileFromActiveList (projectileThatExploded);
	}

	/// <summary>
	/// Drops the rocket from the list without sending any network message.
	/// </summary>
	public void ProjectileReportedStaticExplosion (Projectile projectileThatExploded) {
		RemoveProjectileFromActiveList (projectileThatExploded);
	}

	public void RemoveProjectileFromActiveList(Projectile projectileToRemove){
		if(activeProjectiles.Contains(projectileToRemove)){
			activeProjectiles.Remove (projectileToRemove);
		}
	}

	/// <summary>
	/// Non-owners look up the rocket by id and run its remote explosion. The server then relays the
	/// same bytes to the clients.
	/// </summary>
	public void NetworkExplodeProjectile(byte[] indexBytes){
		if (weaponMgr.playerMgr.isMine) {
			return;
		}
		int projectileId = NetworkSerializer.dInt (indexBytes);

		for(int i = 0; i < activeProjectiles.Count; i ++){
			if(activeProjectiles[i].id == projectileId){
				activeProjectiles [i].RemoteExplode ();
				RemoveProjectileFromActiveList (activeProjectiles [i]);
			}
		}
		if (UDPManager.isServer == true && UDPManager.isServer != null) {
			NetworkTrafficManager.QueueRPCUpdateForClients (netSyncer.id, "NetworkExplodeProjectile", indexBytes);
		}
	}

	public override void Update(){
		base.Update();
		if(currentRocketLauncherState == RocketLauncherState.loading){
			LoadingTick();
		}

		if(activeSecondaryProjectile != null){
			// Strength rises from 0 to 1 over secondaryMaxStrengthWaitTime. With 2 seconds,
			// holding for 1 second gives 0.5, written to both the direct and splash damage each
			// frame.
			secondaryStrength += Time.deltaTime / secondaryMaxStrengthWaitTime;
			secondaryStrength = Mathf.Clamp01(secondaryStrength);
			activeSecondaryProjectile.myData.damagePackage.strength = activeSecondaryProjectile.myData.splashPackage.damagePackage.strength = secondaryStrength;
		}
	}

	/// <summary>
	/// protobuf-net fills the fields by the member numbers without running the constructor. The
	/// numbers set the wire layout, so they must match on every peer.
	/// </summary>
	[ProtoContract (SkipConstructor = true)]
	public class RocketInfo {
		[ProtoMember (1)]
		public NetworkTrafficManager.NetVector3 pos;
		[ProtoMember (2)]
		public NetworkTrafficManager.NetVector3 rot;
		[ProtoMember (3)]
		public int id;
		[ProtoMember (4)]
		public NetworkTrafficManager.NetVector3 inheritance;

		public RocketInfo (Vector3 Pos, Vector3 Rot, int Id, Vector3 Inheritance) {
			pos = new NetworkTrafficManager.NetVector3 (Pos);
			rot = new NetworkTrafficManager.NetVector3 (Rot);
			inheritance = new NetworkTrafficManager.NetVector3 (Inheritance);
			id = Id;
		}
	}

	public override IEnumerator TakeOut () {
		yield return StartCoroutine (base.TakeOut ());
		// If secondary fire is already held when the weapon comes out, loading starts at once
		// without a new press.
		if(weaponMgr.inputSecondaryFire){
			StartLoading();
		}
	}

	public override void PrimaryFireStart () {
		if(currentRocketLauncherState == RocketLauncherState.idle){
			// The primary input fires the secondary projectile, and only from idle.
			// FireSecondaryRocket runs if TryFire allows the shot.
			TryFire (secondaryFireInfo, FireSecondaryRocket, true);
		}
	}

	public override void PrimaryFireEnd () {
		// Releasing primary fire is ignored during loading or a barrage, so the state is not
		// forced back to idle in the middle of a charge.
		if (currentRocketLauncherState == RocketLauncherState.loading || currentRocketLauncherState == RocketLauncherState.unloading) {
			return;
		}
		if(activeSecondaryProjectile != null){
			activeSecondaryProjectile.myData.damagePackage.strength = secondaryStrength;
			activeSecondaryProjectile.Explode(new RaycastHit());
			if (UDPManager.isServer == false && UDPManager.isServer != null) {
				NetworkTrafficManager.QueueLocalRPCUpdate (netSyncer.id, "NetworkSecondaryExplosion");
			}
		}
		currentRocketLauncherState = RocketLauncherState.idle;
	}

	public override IEnumerator PutAway () {
		// A held projectile is detonated at its current strength before the weapon is put away.
		// Clearing the reference stops Update from ramping it.
		if(activeSecondaryProjectile != null){
			activeSecondaryProjectile.myData.damagePackage.strength = secondaryStrength;
			activeSecondaryProjectile.Explode(new RaycastHit());
			if (UDPManager.isServer == false && UDPManager.isServer != null) {
				NetworkTrafficManager.QueueLocalRPCUpdate (netSyncer.id, "NetworkSecondaryExplosion");
			}
		}
		activeSecondaryProjectile = null;
		currentRocketLauncherState = RocketLauncherState.idle;
		yield return StartCoroutine (base.PutAway ());
	}

	/// <summary>
	/// Remote peers explode their own held projectile. The server forwards the event to the
	/// clients, and the owner ignores the echo.
	/// </summary>
	public void NetworkSecondaryExplosion(){
		if (weaponMgr.playerMgr.isMine) {
			return;
		}

		if(activeSecondaryProjectile != null){
			activeSecondaryProjectile.Explode(new RaycastHit());
		}

		if (UDPManager.isServer == true && UDPManager.isServer != null) {
			NetworkTrafficManager.QueueRPCUpdateForClients (netSyncer.id, "NetworkSecondaryExplosion");
		}
	}

	public void FireSecondaryRocket () {
		// Holding blocks both new primary shots and secondary loading until the projectile is
		// released. Strength restarts at 0 for each shot.
		currentRocketLauncherState = RocketLauncherState.holding;
		activeSecondaryProjectile = FireProjectile (secondaryFireInfo, secondaryProjectileInfo);
		if (activeProjectiles == null) {
			activeProjectiles = new List<Projectile> ();
		}

		secondaryStrength = 0;

		activeProjectiles.Add (activeSecondaryProjectile);
	}
}
