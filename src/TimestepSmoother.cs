/*
 * Draws a separate renderer transform smoothly between physics or network updates, while this
 * transform holds the real pose. Each frame, Update works out what fraction of the current step
 * has passed and hands it to interpolation or extrapolation. Offline, FixedUpdate records the pose
 * and velocity before each physics step. Once a network update method is called, the object stays
 * in networked mode, and those methods record the previous pose, timings and velocities instead.
 */
using UnityEngine;
using Launchie;

// used to interpolate player movement between the fixed timesteps
// on a high refresh rate display
public class TimestepSmoother : MonoBehaviour
{
    public enum SmoothingMode
    {
        interpolation, // this allows the display to trail behind the actual position by one timestep
        extrapolation  // this speculatively guesses at the actual position
    }

    public Transform rendererT;
	public PlayerManager player;
    public SmoothingMode smoothingMode;
    public bool rotation = false;
	public float smoothing = 10.0f;
	
	/// <summary>
	/// Pose at the start of the current step, written by FixedUpdate offline and by the network
	/// update methods otherwise.
	/// </summary>
	Vector3 previousPosition = Vector3.zero;
    Quaternion previousRotation = Quaternion.identity;
	Vector3 currentVelocity = Vector3.zero;

	/// <summary>
	/// Where the renderer was drawn last frame in networked mode, used as the lerp start and for
	/// velocity.
	/// </summary>
	Vector3 lastrendererTPosition;
	Quaternion lastrendererTRotation;
    
    float lastNetworkPositionUpdateTimestamp = 0;
    float lastNetworkRotationUpdateTimestamp = 0;
    float networkPositionDeltaTime = 0;
    float networkRotationDeltaTime = 0;
	Vector3 networkVelocity;
    Quaternion networkAngularVelocity;

    bool isNetworked = false;

	private void Update()
	{
        float lerpFactor = 0;

        if (!isNetworked)
        {
            // Fraction of the fixed step that has elapsed: with 0.02 s steps, 0.005 s after the
            // last step gives 0.25.
            lerpFactor = (Time.time - Time.fixedTime) / Time.fixedDeltaTime;
        }
        else
        {
            // Time since the last network position update over the interval between the last two
            // updates: 0.05 s into a 0.1 s interval gives 0.5.
            lerpFactor = (Time.time - lastNetworkPositionUpdateTimestamp) / networkPositionDeltaTime;
        }
        
        if (smoothingMode == SmoothingMode.interpolation)
            Interpolate(lerpFactor);
        else if (smoothingMode == SmoothingMode.extrapolation)
            Extrapolate(lerpFactor);
    }

    // set position authoritatively (used in respawning)
    public void SetAbsolutePosition(Vector3 newPos)
    {
        Debug.Log("Setting absolute position");
        // Resetting the previous position and timestamp stops the next network update from reading
        // the respawn jump as velocity.
        transform.position = previousPosition = newPos;
        rendererT.transform.localPosition = Vector3.zero;
        networkVelocity = Vector3.zero;
        lastNetworkPositionUpdateTimestamp = Time.time;
    }
	
    private void FixedUpdate()
    {
        // enable the player's rendererT positional updates (client, server, offline)
        if (isNetworked)
        {
            // Networked mode detaches the renderer so it can be placed in world space, then
            // returns before recording the pose, which the network update methods own.
            rendererT.transform.parent = null;
            rotation = true;
            return;
        }

        previousPosition = transform.position;
        previousRotation = transform.rotation;
        
        // player-specific velocity
        if (player != null)
        {
            currentVelocity = player.currentVelocity;
        }
        else if (GetComponent<Rigidbody>().isKinematic == false)
        {
            currentVelocity = GetComponent<Rigidbody>().velocity;
        }
        else
            Debug.LogWarning("Smoothing cannot find velocity for kinematic rigidbodies");
    }
  	
    private void Interpolate(float lerpFactor)
    {
        if (!isNetworked)
        {
            rendererT.transform.position = Vector3.Lerp(previousPosition, transform.position, lerpFactor);

            if(rotation)
                rendererT.transform.rotation = Quaternion.Lerp(previousRotation, transform.rotation, lerpFactor);
        }
        else
        {
            // Gaps over 30 units are jumped to directly. Otherwise the renderer moves a deltaTime
            // × smoothing share of the way each frame, for example 0.016 × 10 = 16%.
            if (Vector3.Distance(lastrendererTPosition, transform.position) > 30)
            {
                // snap it
                rendererT.transform.position = transform.position;
                lastrendererTPosition = rendererT.transform.position;
            }
            else
            {
                //smooth!
                rendererT.transform.position = Vector3.Lerp(lastrendererTPosition, transform.position, Time.deltaTime * smoothing);
            }
            
            if (player != null)
            {
                // Divides by the frame time: 0.1 units moved in a 0.02 s frame
                // gives 5.
                player.currentVelocity = (rendererT.transform.position - lastrendererTPosition) / (Time.deltaTime);
                // Acceleration is the change in that velocity since the previous frame, not
                // divided by time.
                player.currentAcceleration = player.currentVelocity - player.lastVelocity;
                player.lastVelocity = player.currentVelocity;
            }

            lastrendererTPosition = rendererT.transform.position;
            
            if (rotation)
            {
                rendererT.transform.rotation = Quaternion.Lerp(lastrendererTRotation, transform.rotation, Time.deltaTime * smoothing);
                lastrendererTRotation = rendererT.transform.rotation;
            }
        }
    }

    private void Extrapolate(float lerpFactor)
    {
        if (!isNetworked)
        {
            // The offset is velocity times the elapsed share of a fixed step: 5 units/s at lerp
            // 0.5 with 0.02 s steps puts it 0.05 units ahead.
            rendererT.transform.position = transform.position + (transform.GetComponent<Rigidbody>().velocity * lerpFactor * Time.fixedDeltaTime);

            if (rotation)
            {
                rendererT.transform.rotation = transform.rotation * Quaternion.Euler(transform.GetComponent<Rigidbody>().angularVelocity * lerpFactor * Time.fixedDeltaTime * 60f);
            }
        }
        else
        {
            // Projects forward from the latest network position using the last per-update
            // displacement, scaled by lerpFactor and the update interval.
            rendererT.transform.position = transform.position + ((networkVelocity) * lerpFactor * networkPositionDeltaTime);
            
            if (rotation)
            {
                rendererT.transform.rotation = transform.rotation * ScaleRotation(networkAngularVelocity, lerpFactor * networkRotationDeltaTime * 60f);
            }
        }
    }
	
    private static Quaternion ScaleRotation(Quaternion q, float scale)
    {
        float angle;
        Vector3 axis;
        q.ToAngleAxis(out angle, out axis);
        // Mapping angles above 180 to negative keeps the shorter turn: 350° becomes -10°, so half
        // of it is -5°, not 175°.
        if (angle > 180f)
            angle -= 360f;
        return Quaternion.AngleAxis(angle * scale, axis);
    }

    // these are called when the smartPhysics component receives network updates
    public void UpdateNetworkPosition(Vector3 newPos) 
    {
        transform.position = newPos;

        // A second update in the same frame keeps the old interval instead of writing zero, which
        // Update divides by.
        if (Time.time == lastNetworkPositionUpdateTimestamp)
        {
            networkVelocity = transform.position - previousPosition;
            
            previousPosition = transform.position;
            lastNetworkPositionUpdateTimestamp = Time.time;
        }
        else
        {
            networkVelocity = transform.position - previousPosition;
            networkPositionDeltaTime = Time.time - lastNetworkPositionUpdateTimestamp;
            previousPosition = transform.position;
            lastNetworkPositionUpdateTimestamp = Time.time;
        }
        
        isNetworked = true;
    }

    // used only to push velocity at the moment
    public void UpdateNetworkRotation()
    {
        // Rotation change since the last call, so transform.rotation must already hold the new
        // rotation.
        networkAngularVelocity = transform.rotation * Quaternion.Inverse(previousRotation);
        networkRotationDeltaTime = Time.time - lastNetworkRotationUpdateTimestamp;
        isNetworked = true;
        previousRotation = transform.rotation;
        lastNetworkRotationUpdateTimestamp = Time.time;
    }
}
