/*
 * Runs a grappling hook: primary fire resets any previous attach and fires a reused claw
 * projectile, and OnGrappleClawHit anchors the claw and starts a swing. While attached,
 * FixedUpdate on the local player feeds the force from UpdateGrappleLength into the player as a
 * rope constraint plus an optional pull toward the claw. ResetGrapple returns the claw to the
 * barrel and raises shouldAbort, which stops any shooting coroutine that is still moving the claw.
 * The RPC handlers (NetworkGrappleClawHit, ShootGrappleNetwork, ResetGrappleNetwork) ignore calls
 * on the owner, replay the action locally, and on the server relay the same bytes to clients.
 * isGrappling, currentGrappleDistance, previousClawPosition and grappleSet carry state between the
 * hit, the physics steps and the reset.
 */
using UnityEngine;
using System.Collections;

using Launchie;

using ProtoBuf;
using System.Collections.Generic;

public class Grapple : Equipment {

    public enum GrappleState {
        idle,
        firing,
        swinging,
        retracting
    }
    [Header("Settings")]
    public FireInfo clawFireInfo;
    public ProjectileInfo clawProjectileInfo;

    /// <summary>
    /// pullStrength.localVal sets the size of the per-step pull toward the claw, and
    /// maxPullSpeed.localVal sets the speed measure above which the pull only redirects velocity.
    /// </summary>
    public BurstManager.BurstFloat pullStrength;
    public BurstManager.BurstFloat maxPullSpeed;

    [Header("Runtime Variables")]
    public GrappleState grappleState;
    /// <summary>
    /// Set false when each shot starts and true by ResetGrapple; the shooting coroutines check it
    /// every fixed step.
    /// </summary>
    bool shouldAbort;

    [Header("Object References")]
    public Projectile claw;
    public AudioClip pull;
    public AudioClip reset;
    public AudioClip idle;
    public AudioClip attach;
    public AudioClip shootSfx;
    public AudioSource sfxSource;
    public ParticleSystem pullEffect;
    public AudioSource grapplePullAudioSrc;

    /// <summary>
    /// Cleared on every fire and set true at the end of each UpdateGrappleLength call, so the
    /// zero-gravity speed-keeping step only applies from the second physics step after an attach.
    /// </summary>
    bool grappleSet = false;

    [Header("To Organize")]
    public Color shootingColor;
    public Color swingingColor;

    bool specialGrapple;


    public LineRenderer grappleLineRenderer;

    bool isGrappling;

    /// <summary>
    /// Rope length. It is set on attach, can only shrink toward the real distance, is floored at
    /// minimumSwingDistance while swinging, and is 0 after a reset.
    /// </summary>
    float currentGrappleDistance;
    private float currentPullSPeed;
    public BurstManager.BurstFloat shootSpeed;
    public float reelSpeed = 20f;

    Vector3 forceToSend = Vector3.zero;

    private float minimumSwingDistance = 10;


    /// <summary>
    /// Claw position from the previous physics step, used to predict where the claw will move next.
    /// </summary>
    Vector3 previousClawPosition = Vector3.zero;

    float grappleReach = 2000f;

    public Vector2 pullSpeed = new Vector2(1, 2);
    public float acceleration = 0.05f;
    public float deceleration = 0.2f;

    public override void Start() {
        base.Start();
        // Puts the barrel on the claw's starting spot, which is where ResetGrapple later parks the
        // claw.
        barrelT.transform.position = claw.transform.position;
    }

    public override void PrimaryFireStart() {
        // Resetting first clears any current attach and raises shouldAbort, so a shot still in
        // flight stops before the new one begins.
        ResetGrapple();
        TryFire(clawFireInfo, ClawFireCallback, true);
    }

    public override void PrimaryFireEnd() {
        ResetGrapple();
    }

    public void ClawFireCallback() {
        FireProjectile(clawFireInfo, clawProjectileInfo);
    }

    public void OnGrappleClawHit(RaycastHit hit = new RaycastHit()) {
        grappleLineRenderer.SetColors(swingingColor, swingingColor);
        // The rope length is floored. For example, a hit 4 units from the barrel gives a length of
        // 10.
        currentGrappleDistance = Mathf.Max(Vector3.Distance(barrelT.position, hit.point), minimumSwingDistance);

        claw.transform.position = hit.point;
        previousClawPosition = claw.transform.position;
        claw.sleeping = true;
        isGrappling = true;

        sfxSource.PlayOneShot(attach);
        GetComponent<AudioSource>().volume = 1;
        grappleState = GrappleState.swinging;

        if (weaponMgr.playerMgr.isMine) {
            // Only a non-server owner sends the hit point; a server-side owner sends nothing here.
            if (!UDPManager.isServer == true) {
                NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkGrappleClawHit", NetworkSerializer.sVector3(hit.point));
            }
        }
    }

    /// <summary>
    /// On the owner this returns at once, because the owner already applied the hit. Other peers
    /// rebuild a RaycastHit that carries only the point.
    /// </summary>
    public void NetworkGrappleClawHit(byte [] clawHitPointBytes) {


        if (weaponMgr.playerMgr.isMine) {
            return;
        }

        RaycastHit hit = new RaycastHit();
        hit.point = NetworkSerializer.dVector3(clawHitPointBytes);

        // Calling this on a peer that is not the owner does not send again, because isMine is
        // false there.
        OnGrappleClawHit(hit);

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkGrappleClawHit", clawHitPointBytes);
        }

    }

    public override Projectile FireProjectile(FireInfo fireInfo, ProjectileInfo projectileInfo) {
        barrelT.localEulerAngles = Vector3.zero;

        // Random.insideUnitSphere scaled by the radius gives Euler offsets whose vector length is
        // at most fireConeRadius degrees.
        if (fireInfo.fireConeRadius > 0) {
            barrelT.Rotate(Random.insideUnitSphere * fireInfo.fireConeRadius);
        }

        claw.SetData(clawProjectileInfo.data);
        claw.myData.activeInheritance = Inheritance.CalculateInheritance(clawProjectileInfo.data.inheritanceDefaults, weaponMgr.playerMgr);

        grappleSet = false;
        // The same claw object is reused rather than spawned, and it is unparented so it moves in
        // world space until ResetGrapple reparents it.
        claw.transform.parent = null;

        if (weaponMgr.playerMgr.isMine) {
            // While flying, the local claw goes on the default layer; ResetGrapple puts it back on
            // the player layer.
            claw.gameObject.layer = LayerManager.defaultLayer;
        }

        grappleLineRenderer.enabled = true;

        sfxSource.PlayOneShot(shootSfx);

        shouldAbort = false;

        claw.transform.rotation = barrelT.rotation;
        claw.sleeping = false;
        grappleState = GrappleState.firing;

        weaponMgr.playerIkMgr.m_PositionSpring.AddSoftForce(Vector3.forward * -fireInfo.kickbackMovement, 5f);
        weaponMgr.playerIkMgr.m_RotationSpring.AddSoftForce(Vector3.right * -fireInfo.kickbackRotation, 5f);

        GetComponent<AudioSource>().PlayOneShot(fireInfo.sfx);
        return claw;
    }

    /// <summary>
    /// Only the owner, or an object with no syncer, fades the pull sound. It rises only while
    /// secondary fire is held, the cinematic camera is off and the claw is attached. The volume is
    /// clamped to 0–0.2, so with a fixedDeltaTime of 0.02 it reaches full volume from silence in 10
    /// frames.
    /// </summary>
    public override void Update() {
        if (netSyncer != null && netSyncer.owner != NetworkTrafficManager.localId) {
            return;
        }

        if (!weaponMgr.playerMgr.inputSecondaryFire) {
            grapplePullAudioSrc.volume -= Time.fixedDeltaTime;
        }
        else if (weaponMgr.playerMgr.inputSecondaryFire
            && !CinemaCam.isEnabled
            && isGrappling
            ) {
            grapplePullAudioSrc.volume += Time.fixedDeltaTime;
        }
        else {
            grapplePullAudioSrc.volume -= Time.fixedDeltaTime;
        }

        grapplePullAudioSrc.volume = Mathf.Clamp(grapplePullAudioSrc.volume, 0f, 0.2f);
    }

    /// <summary>
    /// Runs after movement so both line ends match this frame. The owner's start point goes through
    /// ConvertPositionForFOV.
    /// </summary>
    void LateUpdate() {
        if (weaponMgr.playerMgr.isMine) {
            grappleLineRenderer.SetPosition(0, ConvertPositionForFOV(barrelT.transform.position));
        }
        else {
            grappleLineRenderer.SetPosition(0, barrelT.transform.position);
        }
        grappleLineRenderer.SetPosition(1, claw.transform.position);
    }

    void FixedUpdate() {
        if (isGrappling) {
            // Only the local player applies the rope force, and holding secondary fire acts as the
            // pull input.
            if (weaponMgr.playerMgr.isMine) {
                weaponMgr.playerMgr.AddExternalForce(UpdateGrappleLength(weaponMgr.playerMgr.inputSecondaryFire));
            }
        }
    }
    /// <summary>
    /// Casts from the player toward the claw. If anything lies in between, the anchor moves to that
    /// first obstruction, which shortens the effective rope.
    /// </summary>
    void CheckForGrappleBreak() {
        Vector3 dirOfClawFromMe = claw.transform.position - transform.position;
        float clawDistFromMe = Vector3.Distance(transform.position, claw.transform.position);
        Ray ray = new Ray(transform.position, dirOfClawFromMe.normalized);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, clawDistFromMe, LayerManager.nonGrapple | LayerManager.spider | LayerManager.zero)) {
            claw.transform.position = previousClawPosition = hit.point;
        }
    }

    public void ShootGrappleNetwork( byte[] posRot) {

        if (netSyncer.owner == NetworkTrafficManager.localId) {
            return;
        }

        // Decodes the protobuf GrappleShootInfo built from the shooter's position and Euler
        // rotation.
        GrappleShootInfo grappleInfo = ProtoBuf.Serializer.Deserialize<GrappleShootInfo>(NetworkTrafficManager.ByteArrayToStream(posRot));

        StartCoroutine(ShootGrappleNetwork(grappleInfo));

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "ShootGrappleNetwork", posRot);
        }
    }

    /// <summary>
    /// Replays a shot on a remote peer, starting from the position and aim in the message. If the
    /// raycast misses, the coroutine ends early. Unlike ShootGrapple, the rope length here has no
    /// minimum and the zero-gravity speed-up is not applied.
    /// </summary>
    IEnumerator ShootGrappleNetwork(GrappleShootInfo newGrappleInfo) {

        claw.transform.parent = null;
        grappleLineRenderer.enabled = true;


        Vector3 originPos = new Vector3(newGrappleInfo.posX, newGrappleInfo.posY, newGrappleInfo.posZ);
        Quaternion originRot = Quaternion.Euler(newGrappleInfo.rotX, newGrappleInfo.rotY, newGrappleInfo.rotZ);
        barrelT.transform.rotation = originRot; 

        sfxSource.PlayOneShot(shootSfx);

        shouldAbort = false;
        Vector3 originPoint = originPos;
        Vector3 impactPoint = Vector3.zero;

        Ray ray = new Ray(originPoint, barrelT.transform.forward);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, grappleReach, LayerManager.nonGrapple | LayerManager.spider | LayerManager.zero)) {
            // Hits on layer 12 take their impact point from GrappleSphere.GetLinePosition rather
            // than the raw hit point, and specialGrapple records which case occurred.
            if (hit.transform.gameObject.layer == 12) {
                specialGrapple = true;
                GrappleSphere grappleObjectScript = hit.transform.gameObject.GetComponent<GrappleSphere>();
                impactPoint = grappleObjectScript.GetLinePosition(hit.point);
            }
            else {
                specialGrapple = false;
                impactPoint = hit.point;
            }
        }
        else {
            yield break;
        }

        float shotDistance = Vector3.Distance(originPoint, impactPoint);
        // The travel time scales with distance. For example, 100 units at shoot speed 200 gives
        // 0.5 s, so mover grows by 0.04 per 0.02 s fixed step and the claw arrives after 25 steps.
        float duration = shotDistance / shootSpeed.remoteVal(weaponMgr.playerMgr.burstMgr);

        Vector3 startPos = originPoint;

        float mover = 0;
        bool abort = false;

        grappleLineRenderer.SetColors(shootingColor, shootingColor);
        while (mover < 1) {
            // A reset during travel ends the replay without attaching.
            if (shouldAbort) {
                mover = 1;
                abort = true;
                break;
            }

            claw.transform.position = Vector3.Lerp(startPos, impactPoint, mover);
            mover += Time.fixedDeltaTime / duration;
            yield return new WaitForFixedUpdate();
        }

        grappleLineRenderer.SetColors(swingingColor, swingingColor);
        if (abort) {
            yield break;
        }

        currentGrappleDistance = Vector3.Distance(originPoint, impactPoint);

        claw.transform.position = impactPoint;
        previousClawPosition = claw.transform.position;

        isGrappling = true;
        sfxSource.PlayOneShot(attach);
        GetComponent<AudioSource>().volume = 1;

        yield return null;
    }

    /// <summary>
    /// Aims the ray from this transform along its forward direction, but the claw visibly travels
    /// from the barrel to the impact point.
    /// </summary>
    IEnumerator ShootGrapple() {

        grappleSet = false;
        claw.transform.parent = null;

        if (weaponMgr.playerMgr.isMine) {
            claw.gameObject.layer = LayerManager.defaultLayer;
        }

        if (weaponMgr.playerMgr.isMine) {
            grappleLineRenderer.enabled = true;
        }

        sfxSource.PlayOneShot(shootSfx);

        shouldAbort = false;
        Vector3 originPoint = transform.position;
        Vector3 impactPoint = Vector3.zero;

        Ray ray = new Ray(transform.position, transform.forward);

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, grappleReach, LayerManager.nonGrapple | LayerManager.spider | LayerManager.zero)) {
            if (hit.transform.gameObject.layer == 12) {
                specialGrapple = true;
                GrappleSphere grappleObjectScript = hit.transform.gameObject.GetComponent<GrappleSphere>();
                impactPoint = grappleObjectScript.GetLinePosition(hit.point);
            }
            else {
                specialGrapple = false;
                impactPoint = hit.point;
            }
        }
        else {
            yield break;
        }

        float shotDistance = Vector3.Distance(barrelT.transform.position, impactPoint);
        float duration = shotDistance / shootSpeed.remoteVal(weaponMgr.playerMgr.burstMgr);

        if (weaponMgr.playerMgr.currentPlayerState == PlayerManager.PlayerState.ZeroGrav) {
            // In zero gravity the claw travels twice as fast.
            duration /= 2;
        }

        Vector3 startPos = barrelT.transform.position;

        float mover = 0;
        bool abort = false;

        grappleLineRenderer.SetColors(shootingColor, shootingColor);
        while (mover < 1) {
            if (shouldAbort) {
                mover = 1;
                abort = true;
                break;
            }
            claw.transform.position = Vector3.Lerp(startPos, impactPoint, mover);
            mover += Time.fixedDeltaTime / duration;
            yield return new WaitForFixedUpdate();
        }

        // shouldAbort is checked again because a reset can happen during the last fixed-step wait,
        // after the loop has already finished.
        if (abort || shouldAbort) {
            yield break;
        }

        grappleLineRenderer.SetColors(swingingColor, swingingColor);
        currentGrappleDistance = Mathf.Max(Vector3.Distance(originPoint, impactPoint), minimumSwingDistance);
        claw.transform.position = impactPoint;
        previousClawPosition = claw.transform.position;

        isGrappling = true;
        sfxSource.PlayOneShot(attach);
        GetComponent<AudioSource>().volume = 1;
    }

    /// <summary>
    /// Returns the force, in force-like units, that keeps the player within the rope length and
    /// optionally pulls them in. In Spider state it only tracks the length and returns zero.
    /// Otherwise it predicts the player and claw positions for the next step and corrects along the
    /// rope whenever the predicted distance exceeds the length. It then divides the velocity change
    /// by fixedDeltaTime and, in zero-gravity states, may rescale the result to keep the player's
    /// speed.
    /// </summary>
    Vector3 UpdateGrappleLength(bool isPulling) {

        if (pullEffect.isPlaying && !isPulling) {
            pullEffect.Stop();
        }
        else if (!pullEffect.isPlaying && isPulling) {
            pullEffect.Play();
        }

        float grappleLength = Vector3.Distance(transform.position, claw.transform.position);
        if (weaponMgr.playerMgr.currentPlayerState == PlayerManager.PlayerState.Spider) {
            currentGrappleDistance = grappleLength;
            return Vector3.zero;
        }

        Vector3 posClawToMe = claw.transform.position - transform.position;
        Vector3 playerAssistForce = Vector3.zero;
        if (isPulling) {

            Vector3 externalForceFromPullStrength = posClawToMe.normalized * pullStrength.localVal;

            // Below the threshold the full pull is added. Above it, the pull only turns the
            // velocity toward the claw and keeps its magnitude.
            if (weaponMgr.playerMgr.currentVelocity.sqrMagnitude / Time.fixedDeltaTime < maxPullSpeed.localVal) {
                playerAssistForce = externalForceFromPullStrength;
            }
            else {
                //clamp by using the player magnitude, their accel, n stuff
                Vector3 currVelocity = weaponMgr.playerMgr.currentVelocity;
                Vector3 intendedForce = externalForceFromPullStrength / Time.fixedDeltaTime;
                Vector3 intendedVelocity = weaponMgr.playerMgr.currentVelocity + intendedForce * Time.fixedDeltaTime;

                // Example: velocity (10,0,0) and a pull of (0,10,0) give an intended velocity of
                // (10,10,0), rescaled to about (7.07,7.07,0), so the assist is about
                // (-2.93,7.07,0).
                Vector3 newIntendedVelocity = intendedVelocity.normalized * currVelocity.magnitude;
                playerAssistForce = newIntendedVelocity - currVelocity;

            }

        }

        // The rope only ever shortens to the actual distance, never lengthens, and is floored at
        // the minimum swing distance.
        if (grappleLength < currentGrappleDistance) {
            currentGrappleDistance = grappleLength;
        }
        currentGrappleDistance = Mathf.Max(currentGrappleDistance, minimumSwingDistance);

        if (weaponMgr.playerMgr.currentPlayerState == PlayerManager.PlayerState.Spider) {
            currentGrappleDistance = grappleLength;
        }


        // The player's next position is extrapolated from current velocity, and the claw's from
        // how far it moved last step.
        Vector3 futurePosPlayer = transform.position + weaponMgr.playerMgr.currentVelocity * Time.deltaTime;

        Vector3 clawDifference = claw.transform.position - previousClawPosition;
        Vector3 futurePosClaw = claw.transform.position + clawDifference;

        float currClawDistFromPlayer = Vector3.Distance(claw.transform.position, transform.position);
        float futureClawDistFromPlayer = Vector3.Distance(futurePosClaw, futurePosPlayer);

        previousClawPosition = claw.transform.position;

        Vector3 dirFuturePosClawToFuturePosPlayer = futurePosClaw - futurePosPlayer;
        float futureDistance = Vector3.Distance(futurePosClaw, futurePosPlayer);

        // Unit vector from the predicted player position toward the predicted claw position.
        Vector3 normDirOfClawFromPlayer = (1 / futureDistance) * dirFuturePosClawToFuturePosPlayer;
        float dotPlayerVelocityMagnitudeAndGrapple = Vector3.Dot(clawDifference - weaponMgr.playerMgr.currentVelocity, normDirOfClawFromPlayer);

        // Example: a rope of 20 and a predicted distance of 22 give 2. With no relative velocity
        // along the rope, that becomes a force of 2/0.02 = 100 toward the claw when fixedDeltaTime
        // is 0.02.
        float strandForce = futureDistance - currentGrappleDistance;

        float correction = dotPlayerVelocityMagnitudeAndGrapple + strandForce;
        float appliedCorrection = correction;

        // When the player is moving closer to the claw, no correction is applied, so the rope
        // pulls but never pushes.
        if (futureClawDistFromPlayer < currClawDistFromPlayer) {
            appliedCorrection = 0;
        }

        Vector3 forceToClamp = normDirOfClawFromPlayer * appliedCorrection;

        Vector3 playerVelocity = weaponMgr.playerMgr.currentVelocity;

        Vector3 forceToSend = ((forceToClamp + playerAssistForce)) / Time.fixedDeltaTime;
        Vector3 fts = forceToSend;

        if (weaponMgr.playerMgr.currentPlayerState == PlayerManager.PlayerState.NormGravToZeroGrav
            || weaponMgr.playerMgr.currentPlayerState == PlayerManager.PlayerState.SpiderToZeroGrav
            || weaponMgr.playerMgr.currentPlayerState == PlayerManager.PlayerState.ZeroGrav) {
            Vector3 intendedForce = forceToSend ;
            Vector3 intendedVelocity = weaponMgr.playerMgr.currentVelocity + intendedForce * Time.fixedDeltaTime;


            float velDif = playerVelocity.magnitude - intendedVelocity.magnitude;

            // If the correction would lower the player's speed, the new velocity keeps the old
            // speed and only takes the new direction. This is skipped on the first step after an
            // attach.
            if (velDif > 0) { // if you slow down
                if (grappleSet) {
                    Vector3 newIntendedVelocity = intendedVelocity.normalized * playerVelocity.magnitude;
                    fts = (newIntendedVelocity - playerVelocity) / Time.fixedDeltaTime; 
                }

            }
            
        }

        grappleSet = true;

        // Within the minimum swing distance, no force is applied at all.
        if (grappleLength > minimumSwingDistance) {
            return fts;
        }
        else {
            return Vector3.zero;
        }

    }

    void ResetGrapple() {
        // it was attached if claw wasn't on the barrel, so play retract sfx
        if (claw.transform.parent != barrelT.transform && sfxSource.enabled == true ) {
            sfxSource.PlayOneShot(reset);
        }
        // Puts the claw back on the barrel, stops swinging, raises shouldAbort to stop shot
        // coroutines, zeroes the rope and hides the line.
        grappleState = GrappleState.idle;

        claw.sleeping = true;
        claw.transform.position = barrelT.transform.position;
        claw.transform.parent = barrelT.transform;
        isGrappling = false;

        shouldAbort = true;
        currentGrappleDistance = 0;

        if (weaponMgr.playerMgr.isMine) {
            claw.gameObject.layer = LayerManager.playerInt;
        }
        grappleLineRenderer.enabled = false;

        GetComponent<AudioSource>().volume = 0;

        if (netSyncer != null) {
            // Only the owner broadcasts the reset. Since PrimaryFireStart resets first, every new
            // shot also sends one reset RPC.
            if (netSyncer.owner == NetworkTrafficManager.localId) {
                NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "ResetGrappleNetwork");
            }
        }
    }

    /// <summary>
    /// The owner ignores its own echo. Other peers reset, which does not resend because they are
    /// not the owner, and the server relays to clients.
    /// </summary>
    public void ResetGrappleNetwork() {

        if (netSyncer.owner == NetworkTrafficManager.localId) {
            return;
        }
        ResetGrapple();

        if (UDPManager.isServer == true) {
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "ResetGrappleNetwork");
        }

    }

    public override IEnumerator TakeOut() {
        yield return StartCoroutine(base.TakeOut());

        // The line renderer is hidden after the base take-out so it stays off until the next shot.
        grappleLineRenderer.enabled = false;
    }

    /// <summary>
    /// Only the owner resets before the base put-away, waiting one frame in between.
    /// </summary>
    public override IEnumerator PutAway() {
        if (weaponMgr.playerMgr.isMine) {
            ResetGrapple();
        }

        yield return null;

        yield return StartCoroutine(base.PutAway());

    }

    public override void PutAwayImmediately() {
        if (weaponMgr.playerMgr.isMine) {
            ResetGrapple();
        }
        weaponMgr.DisableRenderers(gameObject);
    }

    public override void Reset() {
        ResetGrapple();
    }

    /// <summary>
    /// Protobuf message for a remote shot: a world position and Euler angles. The field numbers set
    /// the wire layout that all peers must share, and SkipConstructor means deserialization does
    /// not run the constructor.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class GrappleShootInfo {
        //Weapon state
        [ProtoMember(1)] public float posX;
        [ProtoMember(2)] public float posY;
        [ProtoMember(3)] public float posZ;
        [ProtoMember(4)] public float rotX;
        [ProtoMember(5)] public float rotY;
        [ProtoMember(6)] public float rotZ;

        public GrappleShootInfo(float PosX, float PosY, float PosZ, float RotX, float RotY, float RotZ) {
            posX = PosX;
            posY = PosY;
            posZ = PosZ;
            rotX = RotX;
            rotY = RotY;
            rotZ = RotZ;
        }

    }
}
