/*
 * Runs a challenge drone that Enable and Disable reset or hide between attempts, and that Activate
 * releases to move and fire a laser. Initialize must run first: it copies team and shooting mode
 * from myData, records the start position and finds the challenge manager. Each frame while
 * active, Update asks FindTarget for the nearest live enemy in range and sight, turns toward it
 * faster the closer it is, and damages along its facing through TryToDamage. A cooldown coroutine
 * limits hits to one per damageTickFrequency seconds, and with no target the laser switches off
 * and the drone turns to its waypoint heading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChallengeDrone : Damageable 
{	//CONSTS
	public enum ShootingBehavior{none, shootDrones, shootPlayer, shootBoth}

	//REFS
	public AnimationCurve trackingCurve;
	/// <summary>
	/// Per-drone settings; Initialize copies team and shootingBehavior from it, and Enable resets
	/// HP to its startHP.
	/// </summary>
	public DroneData myData;
	/// <summary>
	/// x is the slowest and y the fastest turn rate; Update picks between them through
	/// trackingCurve, and uses y alone when turning along waypoints.
	/// </summary>
	public Vector2 trackingSpeedRange;
	public ShootingBehavior shootingBehavior;
	private Vector3 startPos;
	public AudioClip deathSfx;
	public Equippable.DamagePackage damageData;
	/// <summary>
	/// Built once from damageData in Initialize and sent with every laser hit.
	/// </summary>
	public PlayerManager.DamageData damageDatas;
	private ChallengeManager myChallengeMgr;
	public ParticleSystem dieParticles;
	public GameObject visualRoot;
	public AudioSource audioSource;
	public float damagePerTick = 5f;
	public float damageTickFrequency = 0.5f;
	public LensFlare flare1, flare2;
	public bool isCurrentlyActive = false;
	public PhysicsMover physicsMover;
	private Quaternion _lookRotation;
	private Vector3 _direction;
	public float enemyRangeDetection = 500f;
	private bool isShooting;
	public LineRenderer shootingLineRenderer;
	/// <summary>
	/// Filled by the linecast in TryToDamage; Update reads its distance to end the drawn laser at
	/// the last surface struck.
	/// </summary>
	RaycastHit hit;
	/// <summary>
	/// Cleared for damageTickFrequency seconds after each hit by DamageCooldownRoutine.
	/// </summary>
	private bool canDamage = true;

	[System.Serializable]
	public class DroneData
	{
		public int startHP = 100;
		public int team;
		public ShootingBehavior shootingBehavior;
	}

	public virtual void Initialize()
	{
		shootingLineRenderer.gameObject.SetActive(true);

		damageDatas = new PlayerManager.DamageData(damageData, -2);

		//Setup data
		shootingBehavior = myData.shootingBehavior;
		team = myData.team;
		base.Initialize();
		isPainted = true;	//SIPHON
		
		startPos = transform.position;
		// FindTarget later reads this manager's current challenge drone list.
		myChallengeMgr = GameObject.Find("_Manager").GetComponent<CombatManager>().challengeMgr;
	}

	public override void Die()
	{
		dieParticles.Play();
		// Disable hides the drone and pushes its HP far below zero, so other drones' target search
		// skips it.
		Disable();
		// Moves the audio source back to the drone before the death sound, since Update may have
		// placed it along the laser line.
		audioSource.transform.position = transform.position;
		audioSource.PlayOneShot(deathSfx);
	}
	
	public override void SetTeamColor()
	{
		Color refCol = enemyColor;
		// Drones on the local player's team take friendlyColor; every other team gets enemyColor.
		if(team == CombatManager._localPlayerMgr.playerTeam)
		{
			refCol = friendlyColor;
		}
		for(int i=0; i<teamColorRenderers.Length; i++)
		{
			teamColorRenderers[i].material.color = refCol;
		}
		flare1.color = flare2.color = refCol;
		shootingLineRenderer.SetColors(refCol, refCol);

	}
	
	public void Enable()
	{	//reset for new attempt
		// Leaves the drone visible but idle: isCurrentlyActive stays false and the rigidbody stays
		// kinematic until Activate is called.
		currentHP = myData.startHP;
		activeNameTag.UpdateHealthBar(currentHP, 0f);
		visualRoot.SetActive(true);
		activeNameTag.hidden = false;
		transform.position = startPos;
		isCurrentlyActive = false;
		physicsMover.myRigidbody.isKinematic = true;

		// Faces the first waypoint and restarts the route from it, so each attempt follows the
		// same path.
		if(physicsMover.waypointNodes.nodes.Count > 0)
		{
			transform.LookAt(physicsMover.waypointNodes.nodes[0]);
			physicsMover.currentNode = 0;
		}
	}
	
	public void Disable()
	{
		DisableShooting();
		visualRoot.SetActive(false);
		activeNameTag.hidden = true;
		isCurrentlyActive = false;
		currentHP = -100000f;	//so can't be killed
	}

	public void Activate()
	{
		isCurrentlyActive = true;
		physicsMover.myRigidbody.isKinematic = false;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// Returns null when the mode is none, when nothing qualifies, or in player mode when the
	/// player is out of range or sight; the drone modes keep only other-team, live, in-range,
	/// visible candidates and pick the nearest.
	/// </summary>
	private Damageable FindTarget()
	{
		if(shootingBehavior == ShootingBehavior.shootPlayer)
		{
			if(Vector3.Distance(CombatManager._localPlayerMgr.aimPivot.transform.position, transform.position) < enemyRangeDetection)
			{
				if(TelosUtilities.CheckLineOfSight(transform.position, CombatManager._localPlayerMgr.aimPivot.transform))
				{
					return CombatManager._localPlayerMgr;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}
		else if(shootingBehavior == ShootingBehavior.shootDrones || shootingBehavior == ShootingBehavior.shootBoth)
		{	//get a list of all targets
			List<Damageable> otherTargets = new List<Damageable>();
			for(int i=0; i<myChallengeMgr.currentChallenge.drones.Count; i++)
			{
				otherTargets.Add(myChallengeMgr.currentChallenge.drones[i]);
			}
			//Also player if necessary
			if(shootingBehavior == ShootingBehavior.shootBoth)
			{
				otherTargets.Add(CombatManager._localPlayerMgr);
			}
			//find closest with line of sight/in range
			Damageable targetObj = null;
			// Starting at infinity lets the first qualifying target in; each later one replaces it
			// only if strictly closer.
			float closestDist = float.PositiveInfinity;
			for(int i=0; i<otherTargets.Count; i++)
			{	
				if(otherTargets[i].team != team && otherTargets[i].currentHP > 0f)	//note that I've ignored the situation in which a friendly target is provided
				{
					float dist = Vector3.Distance(otherTargets[i].transform.position, transform.position);
					// Range and distance are checked first, so the line-of-sight test runs only
					// for candidates that could win.
					if(dist < enemyRangeDetection && dist < closestDist)
					{
						if(TelosUtilities.CheckLineOfSight(transform.position, otherTargets[i].transform))
						{
							targetObj = otherTargets[i];
							closestDist = dist;
						}
					}
				}
			}
			//return best enemy
			if(targetObj == null)
			{
				return null;
			}
			else
			{
				return targetObj;
			}
		}
		else
		{	//no target
			return null;
		}

	}

	private void EnableShooting()
	{	
		audioSource.Play();
		isShooting = true;
		shootingLineRenderer.enabled = true;
	}

	private void DisableShooting()
	{
		audioSource.Stop();
		isShooting = false;
		shootingLineRenderer.enabled = false;

	}

	private void TryToDamage()
	{
		if(!canDamage) { return; }
		// Casts along the drone's facing, not toward the target, so damage lands only once
		// rotation lines the beam up with something in bulletCollisions.
		if(Physics.Linecast(transform.position, transform.position + transform.forward * enemyRangeDetection, out hit, LayerManager.bulletCollisions))
		{
			hit.collider.gameObject.SendMessage("OnLocalDamage", damageDatas, SendMessageOptions.DontRequireReceiver);
			// When the collider is a child object, its root also gets the message, so a handler on
			// either receives the damage without the root being messaged twice.
			if(hit.transform.root.gameObject != hit.collider.gameObject)
			{
				hit.transform.root.gameObject.SendMessage("OnLocalDamage", damageDatas, SendMessageOptions.DontRequireReceiver);
			}
			StartCoroutine(DamageCooldownRoutine());
		}
	}

	private IEnumerator DamageCooldownRoutine()
	{
		canDamage = false;
		yield return new WaitForSeconds(damageTickFrequency);
		canDamage = true;
	}


	private void FixedUpdate()
	{
		if(physicsMover.waypointNodes.nodes.Count > 0)
		{
			physicsMover.MoveTowardWaypoint();
		}
	}
	
	private void Update()
	{
		if(isCurrentlyActive)
		{
			//Laser
			if(isShooting)
			{
				Vector3 startPos = transform.position;
				Vector3 endPos = startPos + transform.forward * enemyRangeDetection;
				shootingLineRenderer.SetPosition(0, startPos);
				shootingLineRenderer.SetPosition(1, startPos + transform.forward * hit.distance);
				// Puts the laser hum at the point on the beam closest to the player, so it is
				// heard from where the beam passes nearest.
				audioSource.transform.position = PRIRITIX_Utilities.GetClosestPointOnLine(startPos, endPos, CombatManager._localPlayerMgr.visualTransform.position);
			}

			if(shootingBehavior != ShootingBehavior.none)
			{
				Damageable targetObj = FindTarget();
				
				if(targetObj != null && targetObj.currentHP > 0f)
				{
					if(!isShooting)
					{	//Start shooting
						EnableShooting();
					}

					//Rotate toward target
					_direction = (targetObj.transform.position - transform.position).normalized;
					_lookRotation = Quaternion.LookRotation(_direction);
					// Closer targets give higher values: with range 500 and a target 100 away,
					// distPerc is 400/500 = 0.8, and the speed is trackingCurve(0.8) of the way
					// from x to y.
					float distPerc = Mathf.Clamp01((enemyRangeDetection - Vector3.Distance(targetObj.transform.position, transform.position)) / enemyRangeDetection);
					float trackingSpeed = Mathf.Lerp(trackingSpeedRange.x, trackingSpeedRange.y, trackingCurve.Evaluate(distPerc));
					// Slerp by deltaTime times speed eases in; at speed 4 and 60 fps each frame
					// closes about 7% of the remaining angle.
					transform.rotation = Quaternion.Slerp(transform.rotation, _lookRotation, Time.deltaTime * trackingSpeed);

					//Damage over time
					TryToDamage();
				}
				else
				{	//Target not found or in probelm
					if(isShooting)
					{   //End shooting if wasn't already
						DisableShooting();
					}

					//move along waypoints if present
					if(physicsMover.waypointNodes.nodes.Count > 0)
					{
						// Turns toward the mover's current heading at the fastest tracking speed.
						transform.rotation = Quaternion.Slerp(transform.rotation, physicsMover.activeMoveDirection, Time.deltaTime * trackingSpeedRange.y);
					};
				}
			} //shooting

		}

	}
}
