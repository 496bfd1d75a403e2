/*
 * Drives procedural inverse kinematics for a four-legged rig and a spring-driven weapon mount.
 * Each LateUpdate it picks a solver by the current IK mode. The solver places a disc of foot
 * targets beneath the body, drops each target to the ground by raycast or leaves it in the air,
 * and CalculateIK bends each two-segment limb toward it. FixedUpdate separately feeds mouse and
 * vertical motion into two springs on weaponHub. Coroutines blend limb poses between the stored
 * normal- and zero-gravity rotation sets, holding the mode at none while they own the bones.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

public class PlayerIKManager : MonoBehaviour
{
    /// <summary>
    /// Degrees added to every foot's disc angle, so changing it rotates the whole four-foot pattern
    /// around the disc's up axis.
    /// </summary>
    public float discAngle;
    public float discRadius = 1;
    public float discHeight = 1;
    public float zOffset = 0.5f;
    public float defaultFrontAngle = 45;
    public float defaultBackAngle = 130;
    public float maxDistance = 200;
    /// <summary>
    /// World-space centre of the foot disc, recomputed each frame before any foot target is
    /// sampled.
    /// </summary>
    Vector3 discCenter = Vector3.zero;

    public Transform[] upperLimbs;
    public Transform[] lowerLimbs;
    public Transform[] feet;
    public Transform[] jointTargets;

    /// <summary>
    /// World-space foot targets indexed like the limb arrays: 0 and 1 are the front pair at
    /// -/+defaultFrontAngle, 2 and 3 the back pair at -/+defaultBackAngle.
    /// </summary>
    Vector3[] targetFeetPositions = new Vector3[4];

    public float maxRotation = 100;
    public float rotationInfluence = 1;
    public float maxAcceleration = 100;
    public float accelerationInfluence = 1;
    public float rotationSpringStiffness = 1;
    public float rotationSpringDamping = 1;
    public float accelerationSpringStiffness = 1;
    public float accelerationSpringDamping = 1;
    public float maxSlopeDip = 1;
    public float slopeDipSmoothing = 1;

    Quaternion[] upperLimbStartRotations;
    Quaternion[] lowerLimbStartRotations;
    Quaternion[] feetStartRotations;
    PlayerManager playerMgr;

    Transform discCenterTransform;

    bool isLocalPlayer = true;

    enum IKMode
    {
        none,
        normGrav,
        zeroGrav,
        spider
    }

    float transitionTime = 0.35f;

    public Quaternion[] upperLimbNormGravRotations;
    public Quaternion[] lowerLimbNormGravRotations;
    public Quaternion[] feetNormGravRotations;

    public Quaternion[] upperLimbZeroGravRotations;
    public Quaternion[] lowerLimbZeroGravRotations;
    public Quaternion[] feetZeroGravRotations;
    public float maxDrag = 6;
    public float smoothValue = 10;

    public Vector3 PositionOffset;
    public Vector3 RotationOffset;

    public vp_Spring m_RotationSpring;
    public vp_Spring m_PositionSpring;
    public float maxTwistAngle = 10;
    public float maxTwistInput = 0.5f;
    float debugMover;

    public Vector2 verticalDiscRange;
    public Vector2 forwardDiscRange;
    public Vector2 sideDiscRange;
    public Vector2 discRadiusRange;

    float verticalDrag;
    float forwardDrag;
    float sideDrag;
    float largestRecorded;
    float smallestRecorded;
    float smoothedForwardDrag;
    float smoothedSideDrag;
    float vertMovement;
    public Transform hub;
    public Vector2 hubHeightRange;

    float currentSlopeDip;
    IKMode currentIK;
    public Transform weaponHub;
    public int discSegments = 32;
    /// <summary>
    /// |mouse X| as a 0..1 fraction of maxRotation, written in FixedUpdate and read by
    /// SetDiscCenter to widen the grounded disc while turning.
    /// </summary>
    float rotationRadiusFactor;
    Transform[] limbBaseHelpers;
    Transform[] upperArmAxisCorrections;
    Transform[] forearmAxisCorrections;
    Transform[] handAxisCorrections;
    /// <summary>
    /// Positive only while SoftLanding runs; SetHubHeight then caps the hub height at -landingMover
    /// to make the body dip.
    /// </summary>
    float landingMover = 0f;
    /// <summary>
    /// Previous world position of a remote player, used to derive its vertical movement from
    /// frame-to-frame displacement.
    /// </summary>
    Vector3 lastPosition = Vector3.zero;

    void Start()
    {
        // The helper transforms must exist before the first LateUpdate, because CalculateIK
        // reparents bones under them.
        CreateTemporaryGameObjects();

        m_PositionSpring = new vp_Spring(weaponHub, vp_Spring.UpdateMode.Position, true);
        m_PositionSpring.RestState = PositionOffset;

        m_RotationSpring = new vp_Spring(weaponHub, vp_Spring.UpdateMode.Rotation, true);
        m_RotationSpring.RestState = RotationOffset;

        m_PositionSpring.Stiffness = Vector3.one * accelerationSpringStiffness;
        m_PositionSpring.Damping = Vector3.one * accelerationSpringDamping;

        m_RotationSpring.Stiffness = Vector3.one * rotationSpringStiffness;
        m_RotationSpring.Damping = Vector3.one * rotationSpringDamping;

        currentIK = IKMode.normGrav;

        PlaceJointTargets();

        // Unparented transform that carries the disc's position and the body's rotation, so disc
        // points can be built in local space and converted with TransformPoint.
        discCenterTransform = new GameObject("DiscCenter").GetComponent<Transform>();

        // Requires this component to sit directly under the object holding PlayerManager; Start
        // throws if the parent lacks one.
        playerMgr = transform.parent.GetComponent<PlayerManager>();

        //initialize limb base rotations
        upperLimbStartRotations = new Quaternion[4];
        lowerLimbStartRotations = new Quaternion[4];
        feetStartRotations = new Quaternion[4];
        // Assumes exactly four entries in upperLimbs, lowerLimbs and feet; shorter arrays throw
        // here and in every IK pass.
        for (int i = 0; i < 4; i++)
        {
            upperLimbStartRotations[i] = upperLimbs[i].rotation;
            lowerLimbStartRotations[i] = lowerLimbs[i].rotation;
            feetStartRotations[i] = feet[i].rotation;
        }
    }

    void HeldMovement()
    {
        // Reapplied every physics step so stiffness and damping edits made at runtime take effect
        // without restarting.
        m_PositionSpring.Stiffness = Vector3.one * accelerationSpringStiffness;
        m_PositionSpring.Damping = Vector3.one * accelerationSpringDamping;

        m_RotationSpring.Stiffness = Vector3.one * rotationSpringStiffness;
        m_RotationSpring.Damping = Vector3.one * rotationSpringDamping;


        Vector3 accelerationInput = playerMgr.currentAcceleration;
        float normalizedYInput = Mathf.Clamp(playerMgr.normalizedMouseInput.y, -maxRotation, maxRotation);
        float normalizedXInput = Mathf.Clamp(playerMgr.normalizedMouseInput.x, -maxRotation, maxRotation);

        // Example: with maxRotation 100 and mouse X of 5, the factor is 0.05, and SetDiscCenter's
        // ×10 clamp turns that into half of the extra 0.5 disc radius.
        rotationRadiusFactor = Mathf.InverseLerp(0, maxRotation, Mathf.Abs(normalizedXInput));
        // Vertical mouse input pitches and horizontal input yaws the weapon with the sign flipped;
        // 0.025 scales raw input down to a spring force.
        m_RotationSpring.AddForce(new Vector3(normalizedYInput * (rotationInfluence * 0.025f), normalizedXInput * (rotationInfluence * -0.025f), 0));
        // Rising movement pushes the weapon down and falling pushes it up, giving it a lag against
        // vertical motion.
        m_PositionSpring.AddForce(new Vector3(0, -(vertMovement * (accelerationInfluence * 0.0016f)), 0));

        // Steps both springs once per physics tick from this component's own FixedUpdate.
        m_RotationSpring.FixedUpdate();
        m_PositionSpring.FixedUpdate();
    }

    void FixedUpdate()
    {
        HeldMovement();
    }


    void LateUpdate()
    {
        // The server skips all animation, audio and IK work.
        if (UDPManager.isServer == true)
        {
            return;
        }

        if (playerMgr.isMine)
        {
            vertMovement = playerMgr.verticalMovement;
        }
        else
        {
            // Remote players have no movement input here, so vertical movement is the frame's
            // displacement projected on the body's up axis.
            vertMovement = Vector3.Dot((transform.position - lastPosition), transform.up);
            lastPosition = transform.position;
            // A squared speed of 0.1 is a speed of about 0.316; below that the loop is silenced by
            // volume rather than stopped, so it resumes without restarting.
            if (playerMgr.currentVelocity.sqrMagnitude > 0.1f)
            {
                playerMgr.loopAudioSrc.volume = 1;
                if (playerMgr.loopAudioSrc.isPlaying == false)
                {
                    playerMgr.loopAudioSrc.Play();
                }
            }
            else
            {
                playerMgr.loopAudioSrc.volume = 0;
            }
        }

        // Remote players farther than maxDistance from the local player keep their last pose to
        // save IK work.
        if (!playerMgr.isMine && UDPManager.isServer == false && Vector3.Distance(CombatManager._localPlayerMgr.transform.position, playerMgr.transform.position) > maxDistance)
        {
            return;
        }

        // LateUpdate runs after animation, so the IK result overrides animated limb poses; in none
        // mode a transition coroutine owns the bones and nothing runs here.
        if (currentIK == IKMode.normGrav)
        {
            // The local player gets the simpler solver without acceleration-based disc drag.
            if (playerMgr.isMine)
            {
                FirstPersonIK();
            }
            else
            {
                NormGravIK();
            }
        }
        else if (currentIK == IKMode.zeroGrav)
        {
        }
        else if (currentIK == IKMode.spider)
        {
            SpiderIK();
        }

    }


    void InitializeIK()
    {

    }

    /// <summary>
    /// Creates four child transforms on a circle of radius 50 at height 10, using the same angle
    /// convention as the foot disc. Example: with defaultBackAngle 130, index 2 sits at x =
    /// 50·sin(-130°) ≈ -38.3, z = 50·cos(-130°) ≈ -32.1.
    /// </summary>
    void PlaceJointTargets()
    {
        float jointRadius = 50f;
        float height = 10;

        jointTargets = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            jointTargets[i] = new GameObject("Joint_" + i).GetComponent<Transform>();
            jointTargets[i].parent = transform;
            float angle = 0f;
            if (i == 0)
            {
                angle = -defaultFrontAngle;
            }
            else if (i == 1)
            {
                angle = defaultFrontAngle;
            }
            else if (i == 2)
            {
                angle = -defaultBackAngle;
            }
            else if (i == 3)
            {
                angle = defaultBackAngle;
            }


            float x = jointRadius * Mathf.Sin(angle * Mathf.Deg2Rad);
            float z = jointRadius * Mathf.Cos(angle * Mathf.Deg2Rad);
            jointTargets[i].localPosition = new Vector3(x, height, z);
        }
    }

    void SetHubHeight()
    {
        float groundAngle = playerMgr.currentGroundAngle;
        // Slope as a fraction of the steepest walkable angle, e.g. 15° on a 45° maxSlope gives
        // 0.33 before clamping.
        float normalizedSlope = groundAngle / playerMgr.maxSlope;
        if (playerMgr.isMine)
        {
            normalizedSlope = groundAngle / playerMgr.maxSlope;
        }
        else
        {
            //for others, we need to go raycast down since their collider has no orientation data
            RaycastHit hit;
            Vector3 origin = playerMgr.chasis.position;
            // Casts along the chassis down axis only as far as standing height plus step-down,
            // against the zero, spider and nonGrapple layers.
            Physics.Raycast(origin, -playerMgr.chasis.up, out hit, playerMgr.standingHeight + playerMgr.maxStepDown, (int)LayerManager.zero | (int)LayerManager.spider | (int)LayerManager.nonGrapple);
            normalizedSlope = Vector3.Angle(hit.normal, playerMgr.chasis.up) / playerMgr.maxSlope;
        }
        // Steeper-than-max ground still dips by no more than maxSlopeDip.
        normalizedSlope = Mathf.Clamp(normalizedSlope, 0, 1);
        // Eases toward the target dip at a frame-rate-scaled rate instead of snapping, so slope
        // changes sink the body gradually.
        currentSlopeDip = Mathf.Lerp(currentSlopeDip, normalizedSlope * (maxSlopeDip), Time.deltaTime * slopeDipSmoothing);
        // Jump charge clamped to 0..1 eases the hub from hubHeightRange.x toward hubHeightRange.y.
        float processedHeight = Mathf.SmoothStep(hubHeightRange.x, hubHeightRange.y, Mathf.Clamp01(playerMgr.jumpCharge));
        float hubHeight = processedHeight;
        // During a landing the height is limited to -landingMover, so a dip of 0.5 holds the hub
        // at or below -0.5 before the slope dip is subtracted.
        hub.localPosition = Vector3.zero + Vector3.up * ((landingMover > 0f ? Mathf.Min(hubHeight, -landingMover) : hubHeight) - currentSlopeDip);
    }

    /// <summary>
    /// Positions the foot disc for remote players in normal gravity, shifting it against
    /// acceleration so feet trail, and resizing it between grounded and airborne shapes.
    /// </summary>
    void SetDiscCenter()
    {
        // Maps vertical movement from -2..2 onto 0..1, e.g. rising at 1 gives 0.75; values outside
        // the range clamp.
        verticalDrag = Mathf.InverseLerp(-2, 2, vertMovement);

        float oldForwardDrag = smoothedForwardDrag;
        float oldSideDrag = smoothedSideDrag;
        // Forward acceleration clamped to ±maxDrag and normalized to -1..1; with maxDrag 6, a
        // forward acceleration of 3 gives 0.5.
        forwardDrag = Mathf.Clamp(Vector3.Dot(playerMgr.currentAcceleration, transform.forward), -maxDrag, maxDrag) / maxDrag;
        sideDrag = Mathf.Clamp(Vector3.Dot(playerMgr.currentAcceleration, transform.right), -maxDrag, maxDrag) / maxDrag;
        if (playerMgr.isMine == false)
        {
            smoothValue = 5;
        }
        // SmoothStep clamps its t, so at 60 fps with smoothValue 10 the t of 0.167 eases to about
        // 0.074, moving roughly 7% of the way to the new drag each frame.
        smoothedForwardDrag = Mathf.SmoothStep(oldForwardDrag, forwardDrag, Time.deltaTime * smoothValue);
        smoothedSideDrag = Mathf.SmoothStep(oldSideDrag, sideDrag, Time.deltaTime * smoothValue);

        if (forwardDrag > largestRecorded)
        {
            largestRecorded = forwardDrag;
        }
        else if (forwardDrag < smallestRecorded)
        {
            smallestRecorded = forwardDrag;
        }

        // The drag fraction scales a reach chosen by vertical motion, and the disc centre is then
        // offset by its negative so feet lag behind acceleration.
        float forwardMover = Mathf.Lerp(forwardDiscRange.x, forwardDiscRange.y, verticalDrag) * smoothedForwardDrag;
        float sideMover = Mathf.Lerp(sideDiscRange.x, sideDiscRange.y, verticalDrag) * smoothedSideDrag;

        // Called before the disc is sized, so the hub height uses this frame's slope and jump
        // charge.
        SetHubHeight();

        if (playerMgr.isGrounded)
        {

            // Grounded radius is 4.5, plus up to 0.5 once turning input reaches a tenth of
            // maxRotation.
            discRadius = 4.5f + Mathf.Lerp(0, 0.5f, Mathf.Clamp(rotationRadiusFactor * 10, 0, 1));
            discHeight = 3;
        }
        else
        {
            // Airborne the disc moves from the .y ends toward the .x ends of its ranges as
            // vertical motion goes from falling to rising.
            discHeight = Mathf.Lerp(verticalDiscRange.y, verticalDiscRange.x, verticalDrag);
            discRadius = Mathf.Lerp(discRadiusRange.y, discRadiusRange.x, verticalDrag);
        }
        discCenter = transform.position + transform.up * -discHeight + transform.forward * -zOffset + transform.forward * -forwardMover + transform.right * -sideMover;

        discCenterTransform.position = discCenter;
        discCenterTransform.rotation = transform.rotation;



    }


    public void OnLanding(float landingForce)
    {
        StartCoroutine(SoftLanding(landingForce));
    }

    /// <summary>
    /// Dips and restores the hub over two equal halves whose size and duration scale with impact.
    /// Example: a landingForce of 50 gives a dip factor of 0.5 and 0.1 seconds per half.
    /// </summary>
    IEnumerator SoftLanding(float landingForce)
    {
        var dipFactor = Mathf.Abs(landingForce) / 100;
        var dipDistance = hubHeightRange.y * -dipFactor;
        // A force of zero makes the duration zero, so each loop divides by zero, gets infinity and
        // ends after one frame.
        var dipDuration = 0.2f * dipFactor;
        var lerper = 0f;

        while (lerper < 1f)
        {
            landingMover = Mathf.SmoothStep(0, dipFactor, lerper);
            lerper += Time.deltaTime / dipDuration;
            yield return null;
        }

        lerper = 0f;

        while (lerper < 1f)
        {
            landingMover = Mathf.SmoothStep(dipFactor, 0, lerper);
            lerper += Time.deltaTime / dipDuration;
            yield return null;
        }
        // The loops stop with lerper just past 1 without applying that value, so the dip is
        // cleared explicitly.
        landingMover = 0;

    }

    /// <summary>
    /// Places all four targets on the disc with no ground projection, leaving the feet hanging
    /// while airborne.
    /// </summary>
    void PositionFeetInAir()
    {
        targetFeetPositions[0] = FindWorldDiscPos(-defaultFrontAngle + discAngle);
        targetFeetPositions[1] = FindWorldDiscPos(defaultFrontAngle + discAngle);
        targetFeetPositions[2] = FindWorldDiscPos(-defaultBackAngle + discAngle);
        targetFeetPositions[3] = FindWorldDiscPos(defaultBackAngle + discAngle);
    }

    public void SetNetworkMode(bool newState)
    {
        isLocalPlayer = newState;
    }

    public void OnNormToZeroG()
    {
        StartCoroutine(NormToZeroG());
    }

    public void OnZeroToNormG()
    {
        StartCoroutine(ZeroToNormG());
    }

    public void OnZeroToSpider()
    {
        StartCoroutine(ZeroToSpider());
    }

    IEnumerator NormToZeroG()
    {
        // Set to none first so LateUpdate stops running IK while this coroutine writes the bones.
        currentIK = IKMode.none;

        //save start values
        Vector3 hubStartPos = hub.localPosition;
        // Local copies taken at the moment the transition starts, in local space, so the blend
        // begins from the live pose.
        Quaternion[] upperLimbStartRotations = new Quaternion[4];
        Quaternion[] lowerLimbStartRotations = new Quaternion[4];
        Quaternion[] feetStartRotations = new Quaternion[4];
        for (int i = 0; i < 4; i++)
        {
            upperLimbStartRotations[i] = upperLimbs[i].localRotation;
            lowerLimbStartRotations[i] = lowerLimbs[i].localRotation;
            feetStartRotations[i] = feet[i].localRotation;
        }

        //move to predetermined values
        float lerper = 0f;

        while (lerper < 1f)
        {

            for (int i = 0; i < 4; i++)
            {
                upperLimbs[i].localRotation = Quaternion.Slerp(upperLimbStartRotations[i], upperLimbZeroGravRotations[i], lerper);
                lowerLimbs[i].localRotation = Quaternion.Slerp(lowerLimbStartRotations[i], lowerLimbZeroGravRotations[i], lerper);
                feet[i].localRotation = Quaternion.Slerp(feetStartRotations[i], feetZeroGravRotations[i], lerper);
            }

            // The hub slides back to its rest position while the limbs fold.
            hub.transform.localPosition = Vector3.Lerp(hubStartPos, Vector3.zero, lerper);

            // The blend reaches 1 after transitionTime seconds regardless of frame rate.
            lerper += Time.deltaTime / transitionTime;
            yield return null;
        }
        //set final state

        for (int i = 0; i < 4; i++)
        {
            // Snaps to the exact target pose, since the loop exits before writing a lerper of 1.
            upperLimbs[i].localRotation = upperLimbZeroGravRotations[i];
            lowerLimbs[i].localRotation = lowerLimbZeroGravRotations[i];
            feet[i].localRotation = feetZeroGravRotations[i];
        }

        hub.transform.localPosition = Vector3.zero;

        currentIK = IKMode.zeroGrav;
    }

    IEnumerator ZeroToNormG()
    {
        currentIK = IKMode.none;
        //transition values
        float lerper = 0f;

        while (lerper < 1f)
        {

            for (int i = 0; i < 4; i++)
            {
                // Blends from the stored zero-gravity pose rather than the current bones, so any
                // change made to them in zeroGrav mode jumps back to that pose on the first frame.
                upperLimbs[i].localRotation = Quaternion.Slerp(upperLimbZeroGravRotations[i], upperLimbNormGravRotations[i], lerper);
                lowerLimbs[i].localRotation = Quaternion.Slerp(lowerLimbZeroGravRotations[i], lowerLimbNormGravRotations[i], lerper);
                feet[i].localRotation = Quaternion.Slerp(feetZeroGravRotations[i], feetNormGravRotations[i], lerper);
            }

            lerper += Time.deltaTime / transitionTime;
            yield return null;
        }
        //set final state

        for (int i = 0; i < 4; i++)
        {
            upperLimbs[i].localRotation = upperLimbNormGravRotations[i];
            lowerLimbs[i].localRotation = lowerLimbNormGravRotations[i];
            feet[i].localRotation = feetNormGravRotations[i];
        }

        currentIK = IKMode.normGrav;
    }

    IEnumerator ZeroToSpider()
    {
        currentIK = IKMode.none;
        //transition values
        float lerper = 0f;

        while (lerper < 1f)
        {

            for (int i = 0; i < 4; i++)
            {
                upperLimbs[i].localRotation = Quaternion.Slerp(upperLimbZeroGravRotations[i], upperLimbNormGravRotations[i], lerper);
                lowerLimbs[i].localRotation = Quaternion.Slerp(lowerLimbZeroGravRotations[i], lowerLimbNormGravRotations[i], lerper);
                feet[i].localRotation = Quaternion.Slerp(feetZeroGravRotations[i], feetNormGravRotations[i], lerper);
            }

            lerper += Time.deltaTime / transitionTime;
            yield return null;
        }
        //set final state

        for (int i = 0; i < 4; i++)
        {
            upperLimbs[i].localRotation = upperLimbNormGravRotations[i];
            lowerLimbs[i].localRotation = lowerLimbNormGravRotations[i];
            feet[i].localRotation = feetNormGravRotations[i];
        }

        // Spider mode starts only after the limbs reach the normal-gravity pose.
        currentIK = IKMode.spider;

        // A force of 1 gives a dip factor of 0.01 over 0.002 seconds, so each half ends after a
        // single frame.
        OnLanding(1);
    }

    /// <summary>
    /// Runs the grounded solver with a fixed disc and no drag or slope dip; it zeroes the shared
    /// ground angle on PlayerManager so SetHubHeight adds no slope dip for the local player.
    /// </summary>
    void SpiderIK()
    {
        playerMgr.currentGroundAngle = 0;
        currentSlopeDip = 0;
        discRadius = 4;
        discHeight = 3;
        discCenter = transform.position + transform.up * -discHeight + transform.forward * -zOffset;
        discCenterTransform.position = discCenter;
        discCenterTransform.rotation = transform.rotation;
        SetHubHeight();



        if (playerMgr.isGrounded)
        {
            targetFeetPositions[0] = FindGroundedWorldDiscPos(-defaultFrontAngle + discAngle);
            targetFeetPositions[1] = FindGroundedWorldDiscPos(defaultFrontAngle + discAngle);
            targetFeetPositions[2] = FindGroundedWorldDiscPos(-defaultBackAngle + discAngle);
            targetFeetPositions[3] = FindGroundedWorldDiscPos(defaultBackAngle + discAngle);
        }
        else
        {
            PositionFeetInAir();
        }

        for (int i = 0; i < 4; i++)
        {
            CalculateIK(i);
        }
    }

    void FirstPersonIK()
    {
        // Drag is recomputed here because FirstPersonIK skips SetDiscCenter, and the airborne disc
        // sizing below reads it.
        verticalDrag = Mathf.InverseLerp(-2, 2, vertMovement);
        SetHubHeight();

        if (playerMgr.isGrounded)
        {
            discRadius = 4;
            discHeight = 3;
        }
        else
        {
            discHeight = Mathf.Lerp(verticalDiscRange.y, verticalDiscRange.x, verticalDrag);
            // Airborne radius starts from 4, the grounded value, so leaving the ground does not
            // change the disc size abruptly.
            discRadius = Mathf.Lerp(4, discRadiusRange.x, verticalDrag);
        }
        discCenter = transform.position + transform.up * -discHeight + transform.forward * -zOffset;
        discCenterTransform.position = discCenter;
        discCenterTransform.rotation = transform.rotation;



        // Targets are sampled only after discCenterTransform is updated, because both disc lookups
        // read it.
        if (playerMgr.isGrounded)
        {
            targetFeetPositions[0] = FindGroundedWorldDiscPos(-defaultFrontAngle + discAngle);
            targetFeetPositions[1] = FindGroundedWorldDiscPos(defaultFrontAngle + discAngle);
            targetFeetPositions[2] = FindGroundedWorldDiscPos(-defaultBackAngle + discAngle);
            targetFeetPositions[3] = FindGroundedWorldDiscPos(defaultBackAngle + discAngle);
        }
        else
        {
            PositionFeetInAir();
        }

        for (int i = 0; i < 4; i++)
        {
            CalculateIK(i);
        }
    }

    void NormGravIK()
    {
        SetDiscCenter();

        if (playerMgr.isGrounded)
        {
            targetFeetPositions[0] = FindGroundedWorldDiscPos(-defaultFrontAngle + discAngle);
            targetFeetPositions[1] = FindGroundedWorldDiscPos(defaultFrontAngle + discAngle);
            targetFeetPositions[2] = FindGroundedWorldDiscPos(-defaultBackAngle + discAngle);
            targetFeetPositions[3] = FindGroundedWorldDiscPos(defaultBackAngle + discAngle);
        }
        else
        {
            PositionFeetInAir();
        }

        for (int i = 0; i < 4; i++)
        {
            CalculateIK(i);
        }
    }

    /// <summary>
    /// Two-bone solver for limb i: the hip-to-target distance and the two segment lengths give, by
    /// the law of cosines, how far the upper limb must tilt off the direct line. Temporary axis
    /// helpers then aim the upper and lower segments, and the bones keep their new world rotations.
    /// </summary>
    void CalculateIK(int i)
    {
        Transform H = upperLimbs[i];
        Transform K = lowerLimbs[i];
        Transform A = feet[i];
        float a = Vector3.Distance(H.position, K.position);
        float c = Vector3.Distance(K.position, A.position);
        //approximate, since slightly curved when straight
        float max_length = a + c;
        float l = a;
        float dst = Vector3.Distance(H.position, targetFeetPositions[i]);
        // Keeping the distance just under full reach holds r/l at or below 1 so the arccosine
        // stays defined; an out-of-reach target straightens the limb and points it at the target.
        dst = Mathf.Min(dst, max_length - 0.0001f);
        // r is the distance from hip along the hip-to-target line to the knee's projection.
        // Example: a=3, c=4, dst=5 gives r=(9-16+25)/10=1.8, r/l=0.6 and h=acos(0.6)≈53.1°.
        float r = (Mathf.Pow(l, 2) - Mathf.Pow(c, 2) + Mathf.Pow(dst, 2)) / (2 * dst);
        float h = Mathf.Acos(r / l) * Mathf.Rad2Deg;

        Vector3 v = targetFeetPositions[i];
        Vector3 e = jointTargets[i].position;

        Transform parentH = H.parent;
        Transform parentK = K.parent;
        Transform parentA = A.parent;
        // Local scale and position are saved because reparenting keeps world values and changes
        // local ones; they are restored after the original parents return.
        Vector3 StartScaleH = H.localScale;
        Vector3 StartScaleK = K.localScale;
        Vector3 StartScaleA = A.localScale;
        Vector3 startPositionH = H.localPosition;
        Vector3 startPositionK = K.localPosition;
        Vector3 startPositionA = A.localPosition;
        Quaternion StartRotationH = H.rotation;
        Quaternion StartRotationK = K.rotation;
        Quaternion StartRotationA = A.rotation;
        limbBaseHelpers[i].position = H.position;
        // This helper is never parented, so it is its own root, and root.up below is the body's up
        // axis used as the LookAt up hint.
        limbBaseHelpers[i].rotation = transform.rotation;

        upperArmAxisCorrections[i].position = H.position;
        upperArmAxisCorrections[i].LookAt(K.position, limbBaseHelpers[i].root.up);
        upperArmAxisCorrections[i].parent = limbBaseHelpers[i];
        // Rebuilds the bone chain under helper transforms aligned with each segment, so rotating a
        // helper swings its bone whatever the bone's own axis layout.
        H.parent = upperArmAxisCorrections[i];

        forearmAxisCorrections[i].position = K.position;
        forearmAxisCorrections[i].LookAt(A.position, limbBaseHelpers[i].root.up);
        forearmAxisCorrections[i].parent = upperArmAxisCorrections[i];
        K.parent = forearmAxisCorrections[i];

        handAxisCorrections[i].position = A.position;
        handAxisCorrections[i].parent = forearmAxisCorrections[i];
        A.parent = handAxisCorrections[i];






        // First aims the upper segment straight at the target; the h-degree tilt below then bends
        // the knee off that line.
        upperArmAxisCorrections[i].LookAt(targetFeetPositions[i], limbBaseHelpers[i].root.up);

        // A target too close to the hip pushes r/l outside -1..1 and makes h NaN; in that case the
        // tilt is skipped for this frame.
        if (float.IsNaN(upperArmAxisCorrections[i].localRotation.eulerAngles.x - h) == false && float.IsNaN(upperArmAxisCorrections[i].localRotation.eulerAngles.y) == false && float.IsNaN(upperArmAxisCorrections[i].localRotation.eulerAngles.z) == false)
        {
            upperArmAxisCorrections[i].localEulerAngles = new Vector3(upperArmAxisCorrections[i].localRotation.eulerAngles.x - h, upperArmAxisCorrections[i].localRotation.eulerAngles.y, upperArmAxisCorrections[i].localRotation.eulerAngles.z);
        }
        else
        {
            UnityEngine.Debug.LogWarning("Ignored value because NaN");
        }

        // With the knee now moved, aiming the lower segment at the target places the foot on it
        // when it is within reach.
        forearmAxisCorrections[i].LookAt(targetFeetPositions[i], limbBaseHelpers[i].root.up);

        //put stuff back
        H.parent = parentH;
        K.parent = parentK;
        A.parent = parentA;
        H.localScale = StartScaleH;
        K.localScale = StartScaleK;
        A.localScale = StartScaleA;
        H.localPosition = startPositionH;
        K.localPosition = startPositionK;
        A.localPosition = startPositionA;
    }

    /// <summary>
    /// Four unparented helper sets, one per limb; CalculateIK repositions and reparents them every
    /// call instead of allocating objects.
    /// </summary>
    void CreateTemporaryGameObjects()
    {
        int limbAmount = 4;
        limbBaseHelpers = new Transform[limbAmount];
        upperArmAxisCorrections = new Transform[limbAmount];
        forearmAxisCorrections = new Transform[limbAmount];
        handAxisCorrections = new Transform[limbAmount];
        for (int i = 0; i < limbAmount; i++)
        {
            GameObject tempLimbBaseHelper = new GameObject("limbBaseHelper" + i);
            limbBaseHelpers[i] = tempLimbBaseHelper.transform;
            GameObject tempUpperArmAxisCorrection = new GameObject("upperArmAxisCorrection" + i);
            upperArmAxisCorrections[i] = tempUpperArmAxisCorrection.transform;
            GameObject tempForearmAxisCorrection = new GameObject("forearmAxisCorrection" + i);
            forearmAxisCorrections[i] = tempForearmAxisCorrection.transform;
            GameObject tempHandAxisCorrection = new GameObject("handAxisCorrection" + i);
            handAxisCorrections[i] = tempHandAxisCorrection.transform;
        }
    }

    [Conditional("DBUG")]
    void DrawDisc()
    {
        if (Input.GetKey(KeyCode.I))
        {
            debugMover = Mathf.PingPong(Time.time, 1);
            discRadius = Mathf.Lerp(1, 5.5f, debugMover);
            discHeight = Mathf.Lerp(6, 1.5f, debugMover);
        }

        Vector3[] points = new Vector3[discSegments];
        //make disc
        for (int i = 0; i < discSegments; i++)
        {
            // Samples the disc evenly, e.g. 32 segments put points every 11.25 degrees.
            points[i] = FindWorldDiscPos(Mathf.Lerp(0, 360, (float)i / ((float)discSegments)));
        }

        for (int i = 0; i < discSegments; i++)
        {
            if (i == (discSegments - 1))
            {
                continue;
            }
        }

        for (int i = 0; i < 4; i++)
        {
        }
    }

    /// <summary>
    /// Angle 0 points along the disc's forward axis and positive angles turn toward its right.
    /// Example: radius 4 at 45° gives local (2.83, 0, 2.83) before conversion to world space.
    /// </summary>
    Vector3 FindWorldDiscPos(float angle)
    {
        float x = discRadius * Mathf.Sin(angle * Mathf.Deg2Rad);
        float z = discRadius * Mathf.Cos(angle * Mathf.Deg2Rad);
        Vector3 localPosition = new Vector3(x, 0, z);
        return discCenterTransform.TransformPoint(localPosition);
    }

    Vector3 FindGroundedWorldDiscPos(float angle)
    {
        float x = discRadius * Mathf.Sin(angle * Mathf.Deg2Rad);
        float z = discRadius * Mathf.Cos(angle * Mathf.Deg2Rad);
        Vector3 localPosition = new Vector3(x, 0, z);
        Vector3 desiredPos = discCenterTransform.TransformPoint(localPosition);
        // The ray starts 3 units above the disc point, so feet can find ground slightly higher
        // than the disc.
        Vector3 newPos = desiredPos + transform.up * 3;
        Vector3 newDir = -transform.up;
        RaycastHit hit;
        LayerMask toHit = (int)LayerManager.zero | (int)LayerManager.spider;
        // A 20-unit ray against the zero and spider layers snaps the foot to the hit point; a miss
        // leaves the foot on the disc.
        if (Physics.Raycast(newPos, newDir, out hit, 20, (int)toHit))
        {
            return hit.point;
        }
        return desiredPos;
    }

}
