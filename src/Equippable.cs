/*
 * Implements the shared behaviour of a held item: ammo and reloading, fire-rate gating, full-auto
 * loops, projectile spawning with spread, kickback and sound, and take-out and put-away swings of
 * a parent rotator. Subclasses pass a FireInfo and a callback to TryFire, which runs the callback,
 * starts CanFireCooldown and may register a FireInfoSet that Update keeps firing. Coroutines
 * coordinate through shared flags (canFire, isActive, isReloading, queuedReload, abortReload,
 * checkForPrimaryFire). Networked actions follow one pattern: the owning client acts locally and
 * queues an RPC, the server applies it and re-queues it to other clients, and the owner ignores
 * the echo.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using ProtoBuf;
using System;

public class Equippable : MonoBehaviour 
{
	[Header("Equippable Settings")]
	public Transform barrelT;
	public NetSyncer netSyncer;
	public WeaponManager weaponMgr;
	public Sprite thumbnail;

	/// <summary>
	/// This field hides the inherited object name, so uses of name in this class and its subclasses
	/// read this string, not the GameObject's name.
	/// </summary>
	public string name = "Equippable";
	/// <summary>
	/// A clipSize of -1 disables the owner's empty-clip check in TryFire, so firing never forces a
	/// reload.
	/// </summary>
	public int clipSize;
	public int currentClip;
	public int reserveSize;
	public int currentReserve;
	public bool canFire = true;
	public Transform hubRotator;
	public bool isActive;
	public TooltipUI.TooltipData tooltipData;

	public float takeOutDuration = 0.125f;
	public float putAwayDuration = 0.125f;
	public float reloadDuration = 2f;

	public Vector3 awayEulers = new Vector3(30f, 300f, 8f);
	public Vector3 regularEulerAngles = new Vector3(0.01f, 359.9f, 0.01f);
	public Vector3 reloadEulerAngles = new Vector3(10f, -60f, 15f);
	/// <summary>
	/// Server-side history of the latest inheritance package per projectile field, replayed by
	/// SubmitCatchupRPC; it stays null until the server first receives one.
	/// </summary>
	List<NetworkInheritancePackage> networkInheritancePackages;

	public bool activeFullAuto;

	public bool isReloading;
	public AudioClip reloadSfx;
	/// <summary>
	/// PutAway sets this so a running ReloadRoutine stops on its next frame and clears it.
	/// </summary>
	public bool abortReload;
	/// <summary>
	/// ConsumeAmmo sets this when it empties the clip; the next CanFireCooldown to finish turns it
	/// into a reload.
	/// </summary>
	public bool queuedReload;
	public FireInfoSet activeFireInfoSet;
	/// <summary>
	/// When true, PrimaryFireContinue restarts firing if the fire input is still held.
	/// </summary>
	public bool checkForPrimaryFire;

	#region Network Structures

	// Used to update damage values on clients to match server
	[ProtoContract(SkipConstructor = true)]
	public class NetworkInheritancePackage
	{
		/// <summary>
		/// ProtoMember numbers are the wire tags. SkipConstructor makes deserialized instances skip
		/// constructors and field initializers, so fieldName's empty default applies only to
		/// instances created in code.
		/// </summary>
		[ProtoMember(1)]
		public float strength;
		[ProtoMember(2)]
		public Inheritance.InheritanceType inheritanceType;
		[ProtoMember(3)]
		public string fieldName = string.Empty;


		public NetworkInheritancePackage(float Strength, Inheritance.InheritanceType InheritanceType, string FieldName)
		{
			strength = Strength;
			inheritanceType = InheritanceType;
			fieldName = FieldName;
		}

		/// <summary>
		/// Copies strength and type from a local package and tags them with the ProjectileInfo
		/// field name that ReceiveNewInheritancePkg looks up by reflection.
		/// </summary>
		public NetworkInheritancePackage(string FieldName, Inheritance.InheritancePackage pkg)
		{
			strength = pkg.strength;
			inheritanceType = pkg.inheritanceType;
			fieldName = FieldName;				
		}
	}	
	#endregion

	#region Data Structures

	// Projectile structures
	[System.Serializable]
	public class FireInfo 
	{
		/// <summary>
		/// SemiAuto and SemiAutoHold get no special handling here. FullAuto keeps firing through
		/// Update while registered. FullAutoToggle plays its sound as a continuous clip and syncs
		/// through NetworkFireToggle.
		/// </summary>
		public enum FireType { SemiAuto, SemiAutoHold, FullAuto, FullAutoToggle };
		public FireType fireType;
		public float fireRate;
		/// <summary>
		/// This amount is subtracted from the clip per shot; a value of 0 or less makes
		/// FireProjectile skip ConsumeAmmo.
		/// </summary>
		public int ammoConsumption = 1; 
		/// <summary>
		/// Maximum spread in degrees, applied as a random rotation of the barrel.
		/// </summary>
		public float fireConeRadius;
		public float kickbackRotation;
		public float kickbackMovement;
		public AudioClip sfx;
	}

	[System.Serializable]
	public class ProjectileInfo 
	{
		public GameObject projectilePrefab;
		public Projectile.ProjectileData data;
	}
	
	public delegate void FireCallback();

	public class FireInfoSet 
	{
		/// <summary>
		/// Pairs continuous-fire settings with the subclass callback that spawns the shot, so
		/// Update can repeat it.
		/// </summary>
		public FireInfo fireInfo;
		public FireCallback callback;

		public FireInfoSet(FireInfo newFireInfo, FireCallback newFireCallback) 
		{
			fireInfo = newFireInfo;
			callback = newFireCallback;
		}
	}

	// Used on both sides for damage processing
	[System.Serializable]
	[ProtoContract(SkipConstructor = true)]
	public class DamagePackage
	{
		[ProtoMember(1)]
		public float playerDamage = 10f;
		[ProtoMember(2)]
		public float equipmentDamage = 10f;
		[ProtoMember(3)]
		public float softDamage;
		[ProtoMember(4)]
		public float softDamageRecoveryTime;
		[ProtoMember(5)]
		public float minDamageFactor;
		[ProtoMember(6)]
		public float strength = 1f;

		/// <summary>
		/// Copies field by field, so the new package can be changed without touching the source.
		/// </summary>
		public DamagePackage(Equippable.DamagePackage existingDamagePackage)
		{
			playerDamage = existingDamagePackage.playerDamage;
			equipmentDamage = existingDamagePackage.equipmentDamage;
			softDamage = existingDamagePackage.softDamage;
			softDamageRecoveryTime = existingDamagePackage.softDamageRecoveryTime;
			minDamageFactor = existingDamagePackage.minDamageFactor;
			strength = existingDamagePackage.strength;
		}
	}

	[System.Serializable]
	[ProtoContract(SkipConstructor = true)]
	public class SplashDamagePackage 
	{
		[ProtoMember(1)]
		public float splashRadius = 20f;
		[ProtoMember(2)]
		public float maxImpulse = 100f;
		[ProtoMember(3)]
		public float minSplashFactor = 0.1f;
		[ProtoMember(4)]
		public DamagePackage damagePackage;

		public SplashDamagePackage(Equippable.SplashDamagePackage existingSplashDamagePackage)
		{
			splashRadius = existingSplashDamagePackage.splashRadius;
			maxImpulse = existingSplashDamagePackage.maxImpulse;
			minSplashFactor = existingSplashDamagePackage.minSplashFactor;
			// The nested damage package is copied too, so it is not shared with the source.
			damagePackage = new Equippable.DamagePackage(existingSplashDamagePackage.damagePackage);
		}
	}

	#endregion

	/// <summary>
	/// Instance fields of the runtime type whose type is exactly ProjectileInfo are visited. Private
	/// fields declared on base classes are not returned by GetFields, and each matching field must
	/// hold an instance.
	/// </summary>
	public void GetProjectileInfos (object obj) 
	{
		// Each matching ProjectileInfo is stamped with the owner's net syncer and this equippable
		// as its source before any shot uses it.
		FieldInfo[] fieldsInfo = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		for (int i = 0; i < fieldsInfo.Length; i++) 
		{
			FieldInfo info = fieldsInfo[i];
			if (info.FieldType == (typeof (Equippable.ProjectileInfo))) 
			{
				ProjectileInfo projectileInfo = info.GetValue(obj) as ProjectileInfo;
				projectileInfo.data.ownerNetSyncer = weaponMgr.playerMgr.netSyncer;
				projectileInfo.data.sourceEquippable = this;

				// Inheritance
				if (weaponMgr.playerMgr.isMine && projectileInfo.data.inheritanceConfigPrefix != string.Empty)
				{
					// Read config
					string strengthKey = projectileInfo.data.inheritanceConfigPrefix + "InheritanceStrength";
					string typeKey = projectileInfo.data.inheritanceConfigPrefix + "InheritanceType";
					// Only the owning player reads the config, and only for projectiles with a
					// config prefix. The keys are the prefix plus InheritanceStrength and
					// InheritanceType in the Loadout section, passed to SetDefault with the prefab
					// values before being read back.
					ConfigManager.ini.Open (ConfigManager.configFilepath);
					ConfigManager.SetDefault("Loadout", strengthKey, projectileInfo.data.inheritanceDefaults.strength);
					ConfigManager.SetDefault("Loadout", typeKey, projectileInfo.data.inheritanceDefaults.inheritanceType.ToString());
					ConfigManager.ini.Close ();
					// Clamp01 keeps strength in 0..1, e.g. a stored 1.7 becomes 1 and -0.2 becomes
					// 0. Enum.Parse below throws if the stored type text is not a member name.
					projectileInfo.data.inheritanceDefaults.strength = Mathf.Clamp01(ConfigManager.ReadFloat("Loadout", strengthKey));
					Inheritance.InheritanceType inheritanceTypeValue = (Inheritance.InheritanceType)Enum.Parse (typeof(Inheritance.InheritanceType), ConfigManager.ReadString ("Loadout", typeKey));
					projectileInfo.data.inheritanceDefaults.inheritanceType = inheritanceTypeValue;

					// Send to server
					// Called on server and client
					if (UDPManager.isServer == false)
					{						
						// Clients send the chosen values keyed by field name; when running as
						// server, no RPC is queued here.
						NetworkInheritancePackage pkg = new NetworkInheritancePackage(info.Name, projectileInfo.data.inheritanceDefaults);
						NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "ReceiveNewInheritancePkg", NetworkSerializer.sClass(pkg, typeof(NetworkInheritancePackage)));
					}
				}
			}
		}
	}

	public virtual void SubmitCatchupRPC (int catchupId) 
	{
		// There is nothing to replay until the server has received at least one package.
		if (networkInheritancePackages == null)
		{
			return;
		}
		else
		{
			for (int i = 0; i < networkInheritancePackages.Count; i++)
			{
				// Each stored package is queued as a ReceiveNewInheritancePkg call in the catch-up
				// snapshot for catchupId, so the receiving client ends with the latest value per
				// field.
				NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot (catchupId, netSyncer.id, 
					"ReceiveNewInheritancePkg", 
					NetworkSerializer.sClass(networkInheritancePackages[i], typeof(NetworkInheritancePackage)));
			}
		}
	}

	public virtual void ReceiveNewInheritancePkg (byte[] newInheritancePkgBytes)
	{
		// If the weapon is not yet wired to a manager and player, the package is dropped with a
		// log line.
		if (weaponMgr == null)
		{
			Debug.Log ("weaponMgr is null..? " + gameObject.name);
			return;
		}

		if (weaponMgr.playerMgr == null)
		{
			Debug.Log ("weaponMgr's playerMgr is null..? " + gameObject.name);
			return;
		}

		// The owner already applied these values locally, so the server's echo is ignored.
		if (weaponMgr.playerMgr.isMine == true)
		{
			return;
		}

		NetworkInheritancePackage pkg = NetworkSerializer.dClass(newInheritancePkgBytes, typeof(NetworkInheritancePackage)) as Equippable.NetworkInheritancePackage;
		Inheritance.InheritancePackage inheritancePkg = new Inheritance.InheritancePackage(pkg.strength, pkg.inheritanceType);

		// Find the field and update inheritance data
		FieldInfo[] fieldsInfo = this.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		// Every field whose name equals the package's fieldName is read as a ProjectileInfo and
		// gets the new defaults.
		for (int i = 0; i < fieldsInfo.Length; i++) 
		{
			FieldInfo info = fieldsInfo[i];
			if (info.Name == pkg.fieldName)
			{
				ProjectileInfo projectileInfo = info.GetValue(this) as ProjectileInfo;
				projectileInfo.data.inheritanceDefaults = inheritancePkg;
			}
		}

		// Re-queue for all other clients (and save to history)
		if (UDPManager.isServer == true)
		{	
			// The original bytes are forwarded unchanged to the other clients.
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "ReceiveNewInheritancePkg", newInheritancePkgBytes);
			if (networkInheritancePackages == null)
			{
				networkInheritancePackages = new List<NetworkInheritancePackage>();
			}

			// Search for an old instance to replace
			bool foundOldInstance = false;
			// Replacing by field name keeps one entry per field, so repeated changes to one
			// projectile do not grow the catch-up history.
			for (int i = 0 ; i < networkInheritancePackages.Count; i++)
			{	
				if (pkg.fieldName == networkInheritancePackages[i].fieldName)
				{
					networkInheritancePackages[i] = pkg;
					foundOldInstance = true;
				}
			}

			// Add it to the list if never added before
			if (foundOldInstance == false)
			{
				networkInheritancePackages.Add (pkg);
			}
		}
	}

	public virtual void SetFOV (float newFOVFactor = -1f)
	{
		float playerFOV = MenuManager._fieldOfView;

		// Both -1 (the default) and 1 mean no zoom: the menu FOV and normal sensitivity. Any other
		// factor scales both, e.g. 0.5 with a 90 degree FOV gives 45 degrees and half the mouse
		// sensitivity.
		if (newFOVFactor == -1f || newFOVFactor == 1f)
		{
			weaponMgr.playerMgr.mouseSensitivityFactor = 1f;
			LocalCameraManager.SetFOV (playerFOV);
		}
		else
		{
			LocalCameraManager.SetFOV (newFOVFactor * playerFOV);
			weaponMgr.playerMgr.mouseSensitivityFactor = newFOVFactor;
		}
	}


	#region Reloading Code



	public virtual void OnReload () 
	{
		// Ignored while already reloading or when the clip is full.
		if (isReloading == true || currentClip == clipSize)
		{
			return;
		}

		// Stops continuous fire first, so Update does not keep calling TryFire during the reload.
		PrimaryFireEnd ();

		// Called on Clients
		if (UDPManager.isServer == false)
		{
			// Clients tell the server, but the reload itself starts locally right away.
			NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkOnReload");
		}

		StartCoroutine (ReloadRoutine ());
	}

	public virtual void NetworkOnReload ()
	{
		// The owner ignores the echo because OnReload already started the reload there.
		if (weaponMgr.playerMgr.isMine == true)
		{
			return;
		}

		PrimaryFireEnd ();

		// Start reload routine
		StartCoroutine (ReloadRoutine ());	

		// Re-queue for all other clients
		if (UDPManager.isServer == true)
		{	
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkOnReload");
		}
	}

	public virtual IEnumerator ReloadRoutine () 
	{
		// This second guard is needed because NetworkOnReload starts the routine without
		// OnReload's checks.
		if (isReloading == true)
		{
			yield break;
		}

		// Useful for detecting when to restore crosshair after auto-stab
		if (activeFireInfoSet != null)
		{
			// A toggled loop has its audio stopped and is cleared, so it does not resume after the
			// reload.
			if (activeFireInfoSet.fireInfo.fireType == FireInfo.FireType.FullAutoToggle)
			{
				GetComponent<AudioSource>().Stop ();
				activeFireInfoSet = null;
			}
		}

		// Play SFX
		if (reloadSfx != null)
		{
			GetComponent<AudioSource>().PlayOneShot (reloadSfx);
		}

		// canFire stays false for the whole reload; CanFireCooldown also leaves it false while
		// isReloading is set.
		canFire = false;
		queuedReload = false;
		isReloading = true;

		// Needs to remove ammo count
		if (weaponMgr.playerMgr.isMine == true)
		{
			// The HUD is given -1 while the reload runs and the real count when it finishes.
			weaponMgr.hudMgr.UpdateAmmo (-1);
		}

		if (hubRotator == null)
			hubRotator = transform.parent;

		Quaternion regularRotation = Quaternion.identity;
		Quaternion reloadRotation = Quaternion.Euler (reloadEulerAngles);

		float lerper = 0f;
		// lerper grows by frame time over reloadDuration, so with 2 s at 60 fps it gains about
		// 0.0083 per frame and the loop runs about 120 frames.
		while (lerper < 1f) 
		{
			// An abort from PutAway ends the routine without refilling the clip or setting
			// canFire; TakeOut sets canFire again later.
			if (abortReload == true)
			{
				abortReload = false;
				isReloading = false;
				yield break;
			}

			// The manager's curve shapes the motion between the regular and reload Euler angles,
			// interpolated as vectors rather than as a rotation.
			hubRotator.localEulerAngles = Vector3.Slerp (regularEulerAngles, reloadEulerAngles, weaponMgr.reloadRotationCurve.Evaluate (lerper));
			lerper += Time.deltaTime / reloadDuration;
			yield return null;
		}

		// Snaps to identity because the loop's last frame stops short of lerper 1.
		hubRotator.localRotation = regularRotation;
		currentClip = clipSize;

		if (weaponMgr.playerMgr.isMine == true)
		{
			weaponMgr.hudMgr.UpdateAmmo (currentClip);
		}

		isReloading = false;
		canFire = true;

		// Lets PrimaryFireContinue resume firing if the button is still held.
		checkForPrimaryFire = true;
	}
	#endregion

	#region Firing Code
	public virtual void TryFire (FireInfo fireInfo, FireCallback callback, bool syncOverNet = true) 
	{
		// Nothing happens during a cooldown, reload, take-out or put-away, since each of these
		// clears one of these flags.
		if (canFire == false || isActive == false)
			return;

		// Can't fire without ammo
		if (weaponMgr.playerMgr.isMine == true && (currentClip - fireInfo.ammoConsumption < 0) && clipSize != -1)
		{
			// Only the owner checks ammo. A shot that would take the clip below zero starts a
			// reload instead, e.g. clip 1 with consumption 2 gives -1, while a clip equal to the
			// consumption still fires.
			OnReload ();
			return;
		}

		// Called on client
		callback();

		// cancel auto-fire engagement while we're firing semi-autos
		checkForPrimaryFire = false;

		// Sync across network
		if (weaponMgr.playerMgr.isMine == true)
		{
			// Only a non-server owner syncs, and only when syncOverNet is set. The callback's
			// method name is sent so remote copies can invoke the same method.
			if (UDPManager.isServer == false && syncOverNet == true)
			{
				if (fireInfo.fireType == FireInfo.FireType.FullAutoToggle)
				{
					NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkFireToggle", NetworkSerializer.sString(callback.Method.Name));
				}
				else
				{
					NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkFire", NetworkSerializer.sString(callback.Method.Name));
				}
			}
		}

		// Report back to player manager that we can fire as fast as our weapon allows
		bool continuousFire = false;
		// In full-auto modes, CanFireCooldown re-arms PrimaryFireContinue when no loop is
		// registered.
		if (fireInfo.fireType == FireInfo.FireType.FullAuto || fireInfo.fireType == FireInfo.FireType.FullAutoToggle)
		{
			continuousFire = true;
		}
		// fireRate is the delay in seconds before canFire is set again.
		StartCoroutine (CanFireCooldown (fireInfo.fireRate, continuousFire));

		// Add to continuous fire loop
		if (fireInfo.fireType == FireInfo.FireType.FullAuto)
		{		
			// Only FullAuto registers here; Update then retries every frame, and the cooldown
			// limits the actual rate.
			activeFireInfoSet = new FireInfoSet (fireInfo, callback);
		}
	}

	// Fire callbacks are parameterless void methods declared by the concrete weapon types
	private bool IsFireCallbackName (string methodName)
	{
		if (string.IsNullOrEmpty (methodName))
		{
			return false;
		}

		// Walks from the runtime type up to, but not including, Equippable, looking for a
		// parameterless instance method declared at each level; the first match decides.
		for (Type t = GetType(); t != null && t != typeof(Equippable); t = t.BaseType)
		{
			MethodInfo method = t.GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (method != null)
			{
				// The base definition must come from a subclass, so overrides of Equippable's own
				// virtual methods are refused. For example, an overriding PrimaryFireStart has its
				// base definition on Equippable, which is not a subclass of itself.
				return method.ReturnType == typeof(void) && method.GetBaseDefinition ().DeclaringType.IsSubclassOf (typeof(Equippable));
			}
		}
		return false;
	}

	public void NetworkFireToggle (byte[] callbackNameBytes)
	{
		if (weaponMgr.playerMgr.isMine == true)
		{
			return;
		}
		else
		{
			string callbackName = NetworkSerializer.dString (callbackNameBytes);
			// Names that fail the check are dropped, because SendMessage calls a matching method
			// on every component of this GameObject.
			if (IsFireCallbackName (callbackName) == false)
			{
				return;
			}
			gameObject.SendMessage (callbackName);
		}

		// Re-queue for all other clients
		if (UDPManager.isServer == true)
		{	
			// The server forwards the same bytes to other clients after running the callback
			// itself.
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkFireToggle" , callbackNameBytes);
		}
	}

	public void NetworkFire (byte[] callbackNameBytes)
	{
		if (weaponMgr.playerMgr.isMine == true)
		{
			return;
		}
		else
		{
			string callbackName = NetworkSerializer.dString (callbackNameBytes);
			if (IsFireCallbackName (callbackName) == false)
			{
				return;
			}
			gameObject.SendMessage (callbackName);
		}

		// Re-queue for all other clients
		if (UDPManager.isServer == true)
		{	
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkFire" , callbackNameBytes);
		}
	}
		
	public virtual void ConsumeAmmo (int amountToConsume) 
	{
		// Runs on every copy that fires, owner or remote, so remote clip counts follow the
		// owner's.
		currentClip -= amountToConsume;

		// Only call UI command for local player
		if (weaponMgr.playerMgr.isMine == true)
		{
			weaponMgr.hudMgr.UpdateAmmo (currentClip);
		}

		// If we run out of ammo, set a queued reload
		if (currentClip == 0)
		{
			// Only an exact zero queues a reload; CanFireCooldown performs it when the shot's
			// cooldown ends.
			queuedReload = true;
		}
	}

	public virtual Projectile FireProjectile(FireInfo fireInfo, ProjectileInfo projectileInfo)
	{
		// Resetting the barrel first keeps spread from adding up across shots.
		barrelT.localEulerAngles = Vector3.zero;

		if (fireInfo.fireConeRadius > 0.0f)
		{
			// insideUnitSphere scaled by the radius is used as Euler angles, so each shot deviates
			// by a rotation whose vector length is at most fireConeRadius degrees, e.g. at most 3
			// for a radius of 3.
			barrelT.Rotate(UnityEngine.Random.insideUnitSphere * fireInfo.fireConeRadius);
		}

		GameObject projectileObj = Instantiate(projectileInfo.projectilePrefab, barrelT.position, barrelT.rotation) as GameObject;
		Projectile proj = projectileObj.GetComponent<Projectile>();
		// The projectile's data is set from the ProjectileInfo, then its active inheritance is
		// computed from this player's state at the moment of firing.
		proj.SetData(projectileInfo.data);
		proj.myData.activeInheritance = Inheritance.CalculateInheritance (proj.myData.inheritanceDefaults, weaponMgr.playerMgr);

		// Add Kickback
		weaponMgr.playerIkMgr.m_PositionSpring.AddSoftForce(Vector3.forward * -fireInfo.kickbackMovement, 5.0f);
		// Kickback pushes the position spring backward and the rotation spring about the x axis by
		// the FireInfo amounts.
		weaponMgr.playerIkMgr.m_RotationSpring.AddSoftForce(Vector3.right * -fireInfo.kickbackRotation, 5.0f);

		// Play SFX
		if (fireInfo.sfx != null)
		{
			if (fireInfo.fireType != FireInfo.FireType.FullAutoToggle)
			{
				// DisableRenderers may have disabled the source, and a disabled AudioSource does
				// not play.
				if (GetComponent<AudioSource>().enabled == false)
				{
					GetComponent<AudioSource>().enabled = true;
				}

				GetComponent<AudioSource>().PlayOneShot (fireInfo.sfx);
			}
			else if (fireInfo.fireType == FireInfo.FireType.FullAutoToggle)
			{
				// For a toggled loop, the clip keeps playing across shots and restarts only when a
				// different sound is requested.
				if (GetComponent<AudioSource>().isPlaying == true)
				{
					if (GetComponent<AudioSource>().clip != fireInfo.sfx)
					{
						GetComponent<AudioSource>().Stop ();
						GetComponent<AudioSource>().clip = fireInfo.sfx;
						GetComponent<AudioSource>().Play ();
					}
				}
				else
				{
					GetComponent<AudioSource>().clip = fireInfo.sfx;
					GetComponent<AudioSource>().Play ();
				}
			}
		}

		// Consume Ammo
		if (fireInfo.ammoConsumption > 0)
		{
			ConsumeAmmo(fireInfo.ammoConsumption);
		}

		return proj;
	}

	public virtual IEnumerator CanFireCooldown (float duration, bool allowContinuous = false)
	{
		// Firing is blocked for the full duration, e.g. a fireRate of 0.1 allows at most ten shots
		// per second.
		canFire = false;
		yield return new WaitForSeconds (duration);

		// A reload started in the meantime owns canFire and re-enables it itself.
		if (isReloading == false)
		{
			canFire = true;
		}

		// For full-auto fire with no registered loop, this lets PrimaryFireContinue re-check the
		// held button.
		if (activeFireInfoSet == null && allowContinuous == true)
		{
			checkForPrimaryFire = true;
		}

		// Check for queued reload
		if (queuedReload == true)
		{
			// OnReload ignores the call if a reload is already running or the clip is full.
			OnReload ();
		}
	}

	#endregion

	public virtual void Start () 
	{
		// Projectile data is wired to owner and source before any shot, and the clip starts full.
		GetProjectileInfos (this);
		currentClip = clipSize;
	}

	public virtual void Update () 
	{
		if (activeFireInfoSet != null)
		{
			// FullAuto shots are synced one by one, while FullAutoToggle repeats without sending
			// further RPCs.
			if (activeFireInfoSet.fireInfo.fireType == FireInfo.FireType.FullAuto)
			{
				TryFire (activeFireInfoSet.fireInfo, activeFireInfoSet.callback);
			}
			else if (activeFireInfoSet.fireInfo.fireType == FireInfo.FireType.FullAutoToggle)
			{
				TryFire (activeFireInfoSet.fireInfo, activeFireInfoSet.callback, false);
			}
		}
	}

	/// <summary>
	/// Outside the game state the result is idle. Both flags home gives idle and both away gives
	/// stalemate. With exactly one away, the result depends on this player's team: if team one's
	/// flag is home and team two's is away, a team 1 player gets weHaveFlag and a team 2 player
	/// enemyHasFlag, and the reverse case mirrors this.
	/// </summary>
	public virtual CombatManager.StateOfFlags GetStateOfFlags ()
	{
		if (weaponMgr.playerMgr.combatMgr.currentGameState != CombatManager.GameState.game)
		{
			return CombatManager.StateOfFlags.idle;
		}

		// What's the general state of my team's flags
		if (weaponMgr.playerMgr.combatMgr.activeTeamOneFlag.currentStatus == Flag.status.home && weaponMgr.playerMgr.combatMgr.activeTeamTwoFlag.currentStatus == Flag.status.home)
		{
			return CombatManager.StateOfFlags.idle;
		}
		else if (weaponMgr.playerMgr.combatMgr.activeTeamOneFlag.currentStatus == Flag.status.home && weaponMgr.playerMgr.combatMgr.activeTeamTwoFlag.currentStatus != Flag.status.home || weaponMgr.playerMgr.combatMgr.activeTeamOneFlag.currentStatus != Flag.status.home && weaponMgr.playerMgr.combatMgr.activeTeamTwoFlag.currentStatus == Flag.status.home)
		{
			if (weaponMgr.playerMgr.combatMgr.activeTeamOneFlag.currentStatus == Flag.status.home)
			{
				// Do I have a weapon equipped
				if (weaponMgr.playerMgr.playerTeam == 1)
				{
					return CombatManager.StateOfFlags.weHaveFlag;
				}
				else
				{
					return CombatManager.StateOfFlags.enemyHasFlag;
				}
			}
			else if (weaponMgr.playerMgr.combatMgr.activeTeamTwoFlag.currentStatus == Flag.status.home)
			{				
				// Do I have a weapon equipped
				if (weaponMgr.playerMgr.playerTeam == 2)
				{
					return CombatManager.StateOfFlags.weHaveFlag;
				}
				else
				{
					return CombatManager.StateOfFlags.enemyHasFlag;
				}
			}
			else
			{
				Debug.Log ("Unknown flag status?" + weaponMgr.playerMgr.combatMgr.activeTeamOneFlag.currentStatus + "/" + weaponMgr.playerMgr.combatMgr.activeTeamTwoFlag.currentStatus);
				return CombatManager.StateOfFlags.idle;
			}
		}
		else if (weaponMgr.playerMgr.combatMgr.activeTeamOneFlag.currentStatus != Flag.status.home && weaponMgr.playerMgr.combatMgr.activeTeamTwoFlag.currentStatus != Flag.status.home)
		{
			return CombatManager.StateOfFlags.stalemate;
		}
		else
		{
			Debug.Log ("Unknown flag status??" + weaponMgr.playerMgr.combatMgr.activeTeamOneFlag.currentStatus + "/" + weaponMgr.playerMgr.combatMgr.activeTeamTwoFlag.currentStatus);
			return CombatManager.StateOfFlags.idle;
		}
	}

	public virtual void SetWeaponManager (WeaponManager newWeaponManager)
	{
		weaponMgr = newWeaponManager;
	}

	public virtual void PrimaryFireStart () {
		// Called on Player's Left Mouse Down
	}
	public virtual void PrimaryFireContinue () {
		// Called when cooldown has expired
		if (checkForPrimaryFire == true)
		{
			// Fire restarts only while the input is still held; otherwise the re-check is off
			// until a cooldown, reload or take-out sets it again.
			if (weaponMgr.inputPrimaryFire == true)
			{
				PrimaryFireStart ();
			}
			else
				checkForPrimaryFire = false;
		}	
	}
	public virtual void PrimaryFireEnd () {
		// Called on Player's Left Mouse Up
		if (activeFireInfoSet != null)
		{
			// Turning a toggle off is always sent through the local RPC queue, and its loop audio
			// is stopped.
			if (activeFireInfoSet.fireInfo.fireType == FireInfo.FireType.FullAutoToggle)
			{
				// Call on client
				NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "OnFullAutoToggleOff");
				GetComponent<AudioSource>().Stop ();
			}
		}				

		// We handle ending fire on the client out of responsivness
		activeFireInfoSet = null;
	}

	public virtual void OnFullAutoToggleOff ()
	{
		// The owner already stopped locally; remote copies clear the loop and audio, and the
		// server forwards the message.
		if (weaponMgr.playerMgr.isMine == true)
		{
			return;
		}
		else
		{
			activeFireInfoSet = null;
			GetComponent<AudioSource>().Stop ();
		}

		// Re-queue for all other clients
		if (UDPManager.isServer == true)
		{	
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "OnFullAutoToggleOff");
		}
	}

	public virtual void SecondaryFireStart () { 
		// Called on Player's Right Mouse Down

	}
	public virtual void SecondaryFireContinue () { 
		// Called during fixed update when right mouse button is held down
	}
	public virtual void SecondaryFireEnd () { 
		// Called on Player's Right Mouse Up
	}

	public virtual IEnumerator TakeOut () 
	{ 
		// Firing stays blocked until the swing finishes; with no manager, the item is left
		// inactive.
		isActive = false;
		canFire = false;

		if (weaponMgr == null)
		{
			yield break;
		}

		weaponMgr.EnableRenderers(gameObject);

		if (weaponMgr.playerMgr.isMine == true)
		{
			weaponMgr.hudMgr.UpdateAmmo (currentClip);
		}

		// Waits for the swing in from awayEulers to identity before allowing fire.
		yield return StartCoroutine (RotationRoutine (takeOutDuration, true));
		isActive = true;
		canFire = true;
		checkForPrimaryFire = true;

		// Reload if our clip is empty
		if (currentClip <= 0)
		{
			// An empty clip starts reloading as soon as the item is out.
			OnReload ();
		}
	}

	public void UpdateAmmo ()
	{
		if (weaponMgr == null)
		{
			return;
		}

		if (weaponMgr.playerMgr == null)
		{
			return;
		}

		if (weaponMgr.playerMgr.isMine == true)
		{
			weaponMgr.hudMgr.UpdateAmmo (currentClip);
		}
	}

	public virtual void Reselect ()
	{
		
	}
		
	public virtual IEnumerator RotationRoutine (float duration, bool isTakingOut) 
	{ 
		// Duration is scaled by the player's burst switch-speed modifier, e.g. 0.125 s times 0.5
		// gives 0.0625 s.
		duration *= weaponMgr.playerMgr.burstWeaponSwitchSpeedModifier.remoteVal(weaponMgr.playerMgr.burstMgr);

		canFire = false;

		// Falls back to the parent transform when no rotator is assigned.
		if (hubRotator == null)
			hubRotator = transform.parent;

		Quaternion startRot = Quaternion.identity;
		Quaternion endRot = Quaternion.identity;

		// Taking out swings from the away pose to identity, and putting away swings the reverse
		// way.
		if (isTakingOut == true) 
		{
			startRot = Quaternion.Euler (awayEulers);
		} 
		else 
		{
			endRot = Quaternion.Euler (awayEulers);
		}

		hubRotator.localRotation = startRot;

		float lerper = 0f;
		while (lerper < 1f) 
		{
			hubRotator.localRotation = Quaternion.Slerp (startRot, endRot, lerper);
			lerper += Time.deltaTime / duration;
			yield return null;
		}
		// Snaps to the exact end pose because the loop stops just short of it.
		hubRotator.localRotation = endRot;
	}

	public virtual void ResetRotator ()
	{
		if (hubRotator == null)
		{
			hubRotator = transform.parent;
		}
		hubRotator.localRotation = Quaternion.identity;
	}

	public virtual IEnumerator PutAway () 
	{
		if (weaponMgr == null)
		{
			yield break;
		}

		if (isReloading == true)
		{
			// The reload routine sees this on its next frame and stops.
			abortReload = true;
		}

		PrimaryFireEnd ();
		isActive = false;
		yield return StartCoroutine (RotationRoutine (putAwayDuration, false));
		// One extra frame passes before the manager's putting-away flag is cleared and the
		// renderers are hidden.
		yield return null;
		weaponMgr.isPuttingAway = false;
		weaponMgr.DisableRenderers (gameObject);
	}

	public virtual void PutAwayImmediately ()
	{
		if (weaponMgr == null)
		{
			return;
		}

		PrimaryFireEnd ();
		// Hides the item at once, without the put-away swing.
		weaponMgr.DisableRenderers (gameObject);
	}

	public virtual void Reset () 
	{
		// Refills clip and reserve; UpdateAmmo refreshes the HUD only for the owner and returns
		// quietly if the wiring is missing.
		currentClip = clipSize;
		currentReserve = reserveSize;

		UpdateAmmo ();
	}

	public virtual void Reinitialize () 
	{
		Reset ();
	}
		
	public virtual void EnableRenderers () 
	{
		// By default, GetComponentsInChildren covers this object and its active children only.
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer> ();
		for (int i = 0 ; i < renderers.Length ; i++) 
		{
			renderers[i].enabled = true;
		}

		AudioSource[] audioSources = gameObject.GetComponentsInChildren<AudioSource> ();
		for (int i = 0 ; i < audioSources.Length ; i++) 
		{
			audioSources[i].enabled = true;
		}
	}

	public Vector3 ConvertPositionForFOV (Vector3 barrelPosition)
	{
		// If we don't have references to the cameras
		if (weaponMgr.playerMgr.viewCam == null || weaponMgr.playerMgr.normCam == null)
		{
			return barrelPosition;
		}

		// Maps the point into the view camera's viewport and back to world space through the
		// normal camera. Viewport z is distance from the camera, so a point at the view camera's
		// screen centre 5 units out lands at the normal camera's centre 5 units out.
		Vector3 viewScreenPos = weaponMgr.playerMgr.viewCam.WorldToViewportPoint(barrelPosition);
		Vector3 convertedBarrelPosition = weaponMgr.playerMgr.normCam.ViewportToWorldPoint(viewScreenPos);

		return convertedBarrelPosition;
	}

	public virtual void RefreshBurstAttributes ()
	{}
	
	public virtual void DisableRenderers () 
	{
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer> ();
		for (int i = 0 ; i < renderers.Length ; i++) 
		{
			renderers[i].enabled = false;
		}

		AudioSource[] audioSources = gameObject.GetComponentsInChildren<AudioSource> ();
		for (int i = 0 ; i < audioSources.Length ; i++) 
		{
			audioSources[i].enabled = false;
		}
	}

	public virtual void OnDestroy () 
	{
		
	}
		
	public virtual void SetSyncerId () 
	{
		// The syncer comes from this GameObject, and its id keys every RPC this class queues.
		netSyncer = gameObject.GetComponent<NetSyncer>();
	}

}
