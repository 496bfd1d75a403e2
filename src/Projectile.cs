/*
 * Moves a fired projectile in fixed steps, tests the path it swept for hits, and runs its single
 * explosion with damage, splash and effects. SetData has to run first: it seeds both tracked
 * positions from the owner, and until then Move treats a zero lastPosition as not ready and does
 * nothing. Each FixedUpdate calls Move, which advances along forward plus any inherited velocity
 * and then picks the thin-line or sphere hit test by width. A hit that passes the team check, or
 * the lifespan timer started in Start, calls Explode, which damages only on the client whose local
 * id matches the owner, reports to the source equippable by SendMessage, and destroys the object.
 */
using UnityEngine;
using System.Collections;

public class Projectile : MonoBehaviour
{
    /// <summary>
    /// While true, Move returns at once, so the projectile neither travels nor checks for hits.
    /// </summary>
    public bool sleeping = false;

    /// <summary>
    /// Stays -1 until SetId is called; -1 selects the full bullet mask and forces the sphere hitbox
    /// test whoever owns the projectile.
    /// </summary>
    public int id = -1;

    public GameObject projectileExplosion;
    public GameObject splashExplosion;

    private LineRenderer myTrail;
    public float trailLength = 10f;
    public ProjectileData myData;
    public Renderer myRenderer;

    /// <summary>
    /// Seconds the renderer stays hidden after Start; Awake disables it and DelayedShow turns it
    /// back on.
    /// </summary>
    public float renderDelay = 0.01f;

    /// <summary>
    /// False only until the first Move completes; after that the hit tests start from lastLastPos.
    /// </summary>
    public bool hasCheckedClose = false;

    /// <summary>
    /// Keeps Explode to one run, since both the lifespan timer and a hit can call it.
    /// </summary>
    private bool hasExploded = false;

    [System.Serializable]
    public class ProjectileData
    {
        public bool netsynced;

        /// <summary>
        /// Forward speed in units per second; Move multiplies it by the fixed timestep.
        /// </summary>
        public float spd;

        /// <summary>
        /// Seconds, counted after renderDelay, before DelayedShow calls Explode with no hit.
        /// </summary>
        public float lifeSpan = 20f;

        public Equippable.DamagePackage damagePackage;

        public float gravity;
        /// <summary>
        /// Exactly zero selects the line test; any other value is the sphere radius used for hitbox
        /// tests.
        /// </summary>
        public float width;

        public Inheritance.InheritancePackage inheritanceDefaults;
        public string inheritanceConfigPrefix;
        /// <summary>
        /// Extra world-space velocity added every step on top of the forward motion.
        /// </summary>
        public Vector3 activeInheritance;

        /// <summary>
        /// Only RemoteExplode reads this; Explode decides on splash from splashPackage.splashRadius
        /// instead.
        /// </summary>
        public bool hasSplash;
        public Equippable.SplashDamagePackage splashPackage;

        public bool doesBounce;

        public Equippable sourceEquippable;
        public NetSyncer ownerNetSyncer;
    }

    /// <summary>
    /// Positions at the start of the current and the previous step; Move treats lastPosition equal
    /// to Vector3.zero as not yet set.
    /// </summary>
    public Vector3 lastPosition = Vector3.zero;
    public Vector3 lastLastPos;

    public NetSyncer owner;

    public void SetId(int newId)
    {
        id = newId;
    }

    public void SetData(ProjectileData newData)
    {
        myData = newData;

        owner = newData.ownerNetSyncer;
        // Both start at the owner's position, so the first hit test sweeps from the shooter to the
        // end of the first step.
        lastPosition = lastLastPos = newData.ownerNetSyncer.transform.position;
    }

    void Awake()
    {
        if (myRenderer == null)
        {
            myRenderer = GetComponent<Renderer>();

        }

        myRenderer.enabled = false;
    }

    public virtual void Start ()
    {
        if( myRenderer == null )
        {
            myRenderer = GetComponent<Renderer>();
        }

        myTrail = gameObject.GetComponent<LineRenderer>();

        // Lifespan timer: Explode runs after renderDelay plus lifeSpan unless a hit has already
        // destroyed the object, which also stops this coroutine.
        StartCoroutine(DelayedShow());
    }

    IEnumerator DelayedShow()
    {
        yield return new WaitForSeconds(renderDelay);

        myRenderer.enabled = true;

        yield return new WaitForSeconds(myData.lifeSpan);

        // A default RaycastHit has no transform, so Explode takes its hit-nothing path at the
        // current position.
        Explode();
    }

    void FixedUpdate()
    {
        Move();
    }

    public virtual void Move()
    {
        if (lastPosition == Vector3.zero || sleeping)
        {
            return;
        }

        // Shifts the history before moving: with positions P0 (owner), P1 and P2 after two steps,
        // the third call sets lastLastPos to P1 and lastPosition to P2, then moves to P3.
        if (hasCheckedClose)
        {
            lastLastPos = lastPosition;

            lastPosition = transform.position;

        }

        if (myData.activeInheritance != Vector3.zero)
        {
            transform.position += transform.forward * myData.spd * Time.fixedDeltaTime + myData.activeInheritance * Time.fixedDeltaTime;
        }
        else
        {
            transform.position += transform.forward * myData.spd * Time.fixedDeltaTime;
        }

        if (myData.width == 0f)
        {
            CheckForHit_NoWidth();
        }
        else
        {
            CheckForHit_WithWidth();
        }


        // From the next step on, the hit tests start from lastLastPos instead of lastPosition.
        hasCheckedClose = true;


    }

    /// <summary>
    /// Thin-line hit test; projectiles with an id fired by a remote player use the mask without
    /// dynamic colliders, all others the full bullet mask. After the first step it casts the
    /// previous segment, lastLastPos to lastPosition, and only if that finds nothing the current
    /// one; a hit rejected by the team check ends the test without trying the current segment.
    /// </summary>
    void CheckForHit_NoWidth()
    {
        LayerMask whichMask;
        if (id != -1)
        {
            if (myData.sourceEquippable.weaponMgr.playerMgr.isMine)
            {
                whichMask = LayerManager.bulletCollisions;
            }
            else
            {
                whichMask = LayerManager.bulletCollisionsWithoutDynamics;
            }
        }
        else
        {
            whichMask = LayerManager.bulletCollisions;
        }

        RaycastHit hit;

        if (hasCheckedClose 
            && Physics.Linecast(lastLastPos, lastPosition, out hit, whichMask.value))
        {
            if (!LayerManager.CheckIfShouldIgnoreTeam(hit.collider, myData.sourceEquippable.weaponMgr.playerMgr.team))
            {
                Explode(hit);
            }
        }
        else if (Physics.Linecast(lastPosition, transform.position, out hit, whichMask.value))
        {
            if (!LayerManager.CheckIfShouldIgnoreTeam(hit.collider, myData.sourceEquippable.weaponMgr.playerMgr.team))
            {
                Explode(hit);
            }
        }
    }

    /// <summary>
    /// Sphere test against hitboxes, run only for the local player's projectiles or ones without an
    /// id; all others go straight to the line test. It first takes the closest hitbox already
    /// inside a sphere of radius width at the segment start and only if none is there casts the
    /// sphere along the segment, using the previous segment once the first step is done. If no
    /// hitbox hit is accepted, a thin linecast against bulletCollisionsWithoutDynamics follows over
    /// that same segment.
    /// </summary>
    void CheckForHit_WithWidth()
    {
        RaycastHit hit;

        bool didHit = false;

        if (myData.sourceEquippable.weaponMgr.playerMgr.isMine || id == -1)
        {
            if (hasCheckedClose)
            {
                hit = PRIRITIX_Utilities.GetClosestHitInSphere(lastLastPos, myData.width, LayerManager.hitboxes);
                if (hit.transform != null)
                {
                    if (!LayerManager.CheckIfShouldIgnoreTeam(hit.collider, myData.sourceEquippable.weaponMgr.playerMgr.team))
                    {
                        Explode(hit);
                        didHit = true;
                    }
                    
                }
                else
                {
                    hit = PRIRITIX_Utilities.SphereLineCast(lastLastPos, lastPosition, myData.width, LayerManager.hitboxes);
                    if (hit.collider != null)
                    {
                        if (!LayerManager.CheckIfShouldIgnoreTeam(hit.collider, myData.sourceEquippable.weaponMgr.playerMgr.team))
                        {
                            Explode(hit);
                            didHit = true;
                        }
                    }
                }
            }
            else
            {
                hit = PRIRITIX_Utilities.GetClosestHitInSphere(lastPosition, myData.width, LayerManager.hitboxes);
                if (hit.transform != null)
                {
                    if (!LayerManager.CheckIfShouldIgnoreTeam(hit.collider, myData.sourceEquippable.weaponMgr.playerMgr.team))
                    {
                        Explode(hit);
                        didHit = true;
                    }
                }
                else
                {
                    hit = PRIRITIX_Utilities.SphereLineCast(lastPosition, transform.position, myData.width, LayerManager.hitboxes);
                    if (hit.collider != null)
                    {
                        if (!LayerManager.CheckIfShouldIgnoreTeam(hit.collider, myData.sourceEquippable.weaponMgr.playerMgr.team))
                        {
                            Explode(hit);
                            didHit = true;
                        }
                    }
                }
            }
        }
        

        // Also reached when a hitbox was found but the team check rejected it.
        if (!didHit)
        {
            if (hasCheckedClose)
            {
                if (Physics.Linecast(lastLastPos, lastPosition, out hit, LayerManager.bulletCollisionsWithoutDynamics.value))
                {
                    if (!LayerManager.CheckIfShouldIgnoreTeam(hit.collider, myData.sourceEquippable.weaponMgr.playerMgr.team))
                    {
                        Explode(hit);
                    }
                }
            }
            else if (Physics.Linecast(lastPosition, transform.position, out hit, LayerManager.bulletCollisionsWithoutDynamics.value))
            {
                if (!LayerManager.CheckIfShouldIgnoreTeam(hit.collider, myData.sourceEquippable.weaponMgr.playerMgr.team))
                {
                    Explode(hit);
                }
            }
        }

        
    }

    /// <summary>
    /// Only the client whose local id owns the projectile tells its equippable; DontRequireReceiver
    /// means a missing handler raises no error.
    /// </summary>
    void BroadcastLocalExplosionForRemotePlayers()
    {
        if (owner != null && owner.owner == NetworkTrafficManager.localId && myData != null)
        {
            myData.sourceEquippable.gameObject.SendMessage("ProjectileReportedExplosion", this, SendMessageOptions.DontRequireReceiver );
        }
    }

    /// <summary>
    /// The default empty RaycastHit takes the hit-nothing path and explodes at the current
    /// position; hasExploded makes any later call return at once.
    /// </summary>
    public virtual void Explode(RaycastHit hit = new RaycastHit())
    {
        if (hasExploded)
        {
            return;
        }
        hasExploded = true;

        if (hit.transform != null)
        {
            if (owner != null)
            {
                if (owner.owner == NetworkTrafficManager.localId)
                {
                    // Direct damage is sent only by the owning client and only to player,
                    // bullet-blocker or equipment hitbox layers; other surfaces are reported as
                    // static explosions instead.
                    if (hit.transform.gameObject.layer == LayerManager.playerHitboxInt
                        || hit.transform.gameObject.layer == LayerManager.bulletBlockerInt
                        || hit.transform.gameObject.layer == LayerManager.equipmentHitboxInt)
                    {
                        PlayerManager.DamageData data = new PlayerManager.DamageData(myData.damagePackage, owner.owner);

                        hit.transform.gameObject.SendMessage("OnLocalDamage", data, SendMessageOptions.DontRequireReceiver );

                        BroadcastLocalExplosionForRemotePlayers();
                    }
                    else
                    {
                        myData.sourceEquippable.gameObject.SendMessage("ProjectileReportedStaticExplosion", this, SendMessageOptions.DontRequireReceiver );
                    }
                }
                else
                {
                    // Non-owning clients apply no damage and only report the impact.
                    myData.sourceEquippable.gameObject.SendMessage("ProjectileReportedStaticExplosion", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            else //No owner, so show minor effect
            {
                // With no owner, only the hit object's particle reaction is requested.
                hit.transform.gameObject.SendMessage("ShowHitParticles", SendMessageOptions.DontRequireReceiver);
            }
        }
        else //Hit nothing
        {
            // Gives splash and effects a position; with no transform, the effect code below uses
            // identity rotation.
            hit.point = transform.position;
            hit.normal = Vector3.zero;

            if (owner != null && owner.owner == NetworkTrafficManager.localId)
            {
                BroadcastLocalExplosionForRemotePlayers();
            }
            else if (owner != null)
            {
                myData.sourceEquippable.gameObject.SendMessage("ProjectileReportedStaticExplosion", this, SendMessageOptions.DontRequireReceiver);
            }
        }


        

        if (myData.splashPackage.splashRadius > 0 )
        {

            // Effect size grows with damage strength, e.g. splashRadius 4, minSplashFactor 0.5 and
            // strength 0.25 give Lerp(2, 4, 0.25) = 2.5; Mathf.Lerp clamps strength to 0..1.
            float scaleFactor = Mathf.Lerp(myData.splashPackage.minSplashFactor*myData.splashPackage.splashRadius, myData.splashPackage.splashRadius, myData.splashPackage.damagePackage.strength);

            if (owner != null && myData.ownerNetSyncer.owner == NetworkTrafficManager.localId)
            {

                // Pulls the blast centre 0.2 units back along the travel direction, onto the side
                // the projectile came from.
                Vector3 explosionVector = hit.point + (transform.forward * myData.spd + myData.activeInheritance).normalized * -0.2f;

                if (hit.transform == null)
                {
                    TelosUtilities.AreaDamage(myData.ownerNetSyncer, explosionVector, myData.splashPackage, null);
                }
                else if (hit.transform.gameObject.layer == LayerManager.playerHitboxInt)
                {
                    // The player whose hitbox was struck is passed along; every other case passes
                    // null.
                    PlayerManager hitPlayer = hit.transform.gameObject.GetComponent<PlayerHitbox>().playerMgr;
                    TelosUtilities.AreaDamage(myData.ownerNetSyncer, explosionVector, myData.splashPackage, hitPlayer);
                }
                else
                {
                    TelosUtilities.AreaDamage(myData.ownerNetSyncer, explosionVector, myData.splashPackage, null);
                }

                TelosUtilities.AreaImpulse(myData.ownerNetSyncer, explosionVector, myData.splashPackage);
            }

            // Effects play on every client; only the damage and impulse above are limited to the
            // owner.
            if (splashExplosion != null)
            {
                if (hit.transform == null)
                {
                    // Each effect instance is destroyed after one second.
                    GameObject tempExp = Instantiate(splashExplosion, hit.point, Quaternion.identity) as GameObject;
                    tempExp.SendMessage("SetEffectScale", scaleFactor, SendMessageOptions.DontRequireReceiver);
                    Destroy(tempExp, 1f);
                }
                else
                {
                    GameObject tempExp = Instantiate(splashExplosion, hit.point, Quaternion.LookRotation(hit.normal)) as GameObject;
                    tempExp.SendMessage("SetEffectScale", scaleFactor, SendMessageOptions.DontRequireReceiver);
                    Destroy(tempExp, 1f);
                }
            }

        }

        if (projectileExplosion != null)
        {
            if (hit.transform == null)
            {
                GameObject tempExp = Instantiate(projectileExplosion, hit.point, Quaternion.identity) as GameObject;
                Destroy(tempExp, 1f);
            }
            else
            {
                GameObject tempExp = Instantiate(projectileExplosion, hit.point, Quaternion.LookRotation(hit.normal)) as GameObject;
                Destroy(tempExp, 1f);
            }
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Plays only the visual explosion at the current position, with no damage or reports, then
    /// destroys the projectile.
    /// </summary>
    public void RemoteExplode()
    {
        RaycastHit hit;
        hit = new RaycastHit();
        hit.point = transform.position;
        hit.normal = Vector3.zero;

        if( myData.hasSplash )
        {
            Quaternion explosionRotation = Random.rotation;

            // The normal is always zero here, so the random rotation is kept.
            if (hit.normal != Vector3.zero)
            {
                explosionRotation = Quaternion.LookRotation(hit.normal);
            }

            GameObject tempExp = Instantiate(splashExplosion, hit.point, explosionRotation) as GameObject;
            Destroy(tempExp, 1f);
        }

        if (projectileExplosion != null)
        {
            GameObject tempExp = Instantiate(projectileExplosion, hit.point, Quaternion.LookRotation(hit.normal)) as GameObject;
            Destroy(tempExp, 1f);
        }

        Destroy(gameObject);
    }

    public void NetworkExplode()
    {
    }


    /// <summary>
    /// Replaces the owner taken from SetData; Explode compares this owner's id with the local id to
    /// decide who applies direct damage.
    /// </summary>
    public void SetOwner(NetSyncer newOwner)
    {
        owner = newOwner;
    }

}
