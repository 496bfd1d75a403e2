/*
 * Moves or spins this object from coroutines using one of three timing modes, and shows the
 * running total on a text mesh every five seconds. In update mode each step is scaled by
 * Time.deltaTime and taken once per frame. In fixedUpdate mode each step is scaled by
 * Time.fixedDeltaTime and taken after each WaitForFixedUpdate. In customInterp mode the coroutine
 * advances a logical position, currentPosition, once per fixed tick, and Update places the visible
 * transform ahead of it by extrapolating from the last two ticks. Awake seeds those positions
 * before any coroutine or Update reads them.
 */
using UnityEngine;
using System.Collections;

public class CustomInterpTest : MonoBehaviour {

    /// <summary>
    /// Start reacts only to mover and rotator. With both, no motion coroutine is started and only
    /// the stats routine runs.
    /// </summary>
    public enum MovementType {rotator, mover, both };
    public enum TesterType {customInterp, update, fixedUpdate };

    public MovementType currentMovementType;
    public TesterType currentTesterType;
    public TextMesh myTextMesh;

    private float distanceTraveled = 0;
    private float rotationRotated = 0;

    private Vector3 previousPosition = Vector3.zero;
    private Vector3 currentPosition = Vector3.zero;

    private float previousTimestamp = 0;
    private float currentTimestamp = 0;

    /// <summary>
    /// These work out to 8 units per second and 60 degrees per second. With a fixedDeltaTime of
    /// 0.02, one fixed step moves 0.16 units.
    /// </summary>
    private float movementSpeed = 4.0f * 2.0f;
    private float rotationSpeed = 30.0f * 2.0f;

    // Use this for initialization
    void Awake () {

        // Seeding both positions with the same value gives a zero velocity, so CustomInterp leaves
        // the object where it is until the first tick is recorded.
        currentPosition = previousPosition = transform.position;

    }
    void Start () {

        if (currentMovementType == MovementType.mover)
        {
            StartCoroutine(MovementRoutine());
        }
        else if (currentMovementType == MovementType.rotator)
        {
            StartCoroutine(RotationRoutine());
        }

        // The stats routine runs whatever the movement type is.
        StartCoroutine(CheckInStats());

    }

    // Update is called once per frame, but what's the rate this thing is being ran at?
    void Update () {

        // Only customInterp writes the position from Update. In the other two modes the coroutines
        // alone place the object.
        if (currentTesterType == TesterType.customInterp)
        {
            CustomInterp();
        }
         
    }
    void CustomInterp()
    {

        /// Weird interp magic that may or may not work 
        /// it may or may not work because even if what I do here is right
        /// that doesn't matter because unity updates at a "random" rate 
        /// so to be able to find a common time I gotta know when unity 
        /// is goin to fixedupdate the position of a transform.
        /// Which is like, not known. So I have to test every system's outcome.
        /// I can eat the fact that movements are pretty slow. It can be fast 
        /// at least but then I have no way of doing collisions properly and not being really
        /// sure that the time values are getting good results. 

        float factor = Mathf.InverseLerp(currentTimestamp, currentTimestamp + Time.fixedDeltaTime, Time.time);

        // factor is the fraction of a fixed step that has passed since the last recorded tick,
        // clamped to 0..1 by InverseLerp. For example, currentTimestamp 1.00, fixedDeltaTime 0.02
        // and Time.time 1.01 give 0.5. Rotation has no interpolation here.
        if (currentMovementType == MovementType.mover)
        {

            // velocity is a displacement per tick, not per second. nextTickPos assumes the next
            // tick repeats the last one, so at a turnaround the guess points the wrong way for one
            // tick.
            Vector3 velocity = currentPosition - previousPosition;
            Vector3 nextTickPos = currentPosition + velocity;

            // Example: previous x 0, current x 0.16, so nextTickPos is 0.32. With factor 0.5 the
            // object is drawn at x 0.24.
            Vector3 nextPos = Vector3.Lerp(currentPosition, nextTickPos, factor);

            Debug.Log("currentTimestamp: " + currentTimestamp + ", nextTimestamp: " + (currentTimestamp + Time.fixedDeltaTime) + ", time: " + Time.time + ", factor: " + factor);
            Debug.Log("prevPos: " + previousPosition + ", currentPos: " + currentPosition + ", nextTickPos: " + nextTickPos + ", nextPos: " + nextPos);

            // This compares exact floats, so rounding alone can make the message appear even
            // though nextTickPos is built from the same displacement.
            if (Vector3.Distance(previousPosition, currentPosition) != Vector3.Distance(currentPosition, nextTickPos))
            {
                Debug.Log("Not equal distances!");
            }

            // Red shows the last tick, yellow the predicted tick and green the offset actually
            // applied. The lines are visible in the Scene view.
            Debug.DrawLine(previousPosition, currentPosition, Color.red);
            Debug.DrawLine(currentPosition, nextTickPos, Color.yellow);
            Debug.DrawLine(currentPosition, nextPos, Color.green);

            transform.position = nextPos;

        }

    }
    /// <summary>
    /// Every five seconds mover shows distanceTraveled and rotator shows rotationRotated. With
    /// both, the text is never set. myTextMesh must be assigned, or the first update throws.
    /// </summary>
    IEnumerator CheckInStats()
    {
        while (true)
        {
            if (currentMovementType == MovementType.mover)
            {
                myTextMesh.text = distanceTraveled.ToString();
            }
            else if (currentMovementType == MovementType.rotator)
            {
                myTextMesh.text = rotationRotated.ToString();
            }

            yield return new WaitForSeconds(5);
        }
    }
    void Move(bool right)
    {

        
    }
    /// <summary>
    /// Goes right until x passes 5, then left until x passes -8, and repeats forever.
    /// distanceTraveled is added to only in the leftward loop.
    /// </summary>
    IEnumerator MovementRoutine()
    {
        while (true)
        {
            bool movingRight = true;
            while (movingRight)
            {

                float movementAmount = 0;

                if (currentTesterType == TesterType.update)
                {
                    movementAmount = movementSpeed * Time.deltaTime;
                    transform.Translate(Vector3.right * movementAmount);
                }
                else if (currentTesterType == TesterType.fixedUpdate)
                {
                    movementAmount = movementSpeed * Time.fixedDeltaTime;
                    transform.Translate(Vector3.right * movementAmount);
                }
                else
                {
                    // In customInterp the step starts from currentPosition, not
                    // transform.position, because Update has already moved the transform to an
                    // interpolated point.
                    previousPosition = currentPosition;
                    previousTimestamp = Time.time;

                    movementAmount = movementSpeed * Time.fixedDeltaTime;
                    transform.position = currentPosition + Vector3.right * movementAmount;
                }

                // The bound is checked after the step, so x can overshoot 5 by up to one step
                // before the direction flips.
                if (transform.position.x > 5) { movingRight = false; }


                if (currentTesterType == TesterType.update)
                {
                    yield return null;
                }
                else if (currentTesterType == TesterType.fixedUpdate)
                {
                    // WaitForFixedUpdate resumes after the next physics step, which gives exactly
                    // one step per fixed tick.
                    yield return new WaitForFixedUpdate(); 
                }
                else
                {
                    // The logical position and its time are recorded right after the step and
                    // before yielding. Update interpolates from this pair until the next tick
                    // replaces it.
                    currentPosition = transform.position;
                    currentTimestamp = Time.time;
                    yield return new WaitForFixedUpdate();
                }

            }
            while (!movingRight)
            {

                float movementAmount = 0;
                
                if (currentTesterType == TesterType.update)
                {
                    movementAmount = movementSpeed * Time.deltaTime;
                    transform.Translate(Vector3.right * -movementAmount); 
                }
                else if (currentTesterType == TesterType.fixedUpdate)
                {
                    movementAmount = movementSpeed * Time.fixedDeltaTime;
                    transform.Translate(Vector3.right * -movementAmount);
                }
                else
                {
                    previousPosition = currentPosition;
                    previousTimestamp = Time.time;

                    movementAmount = movementSpeed * Time.fixedDeltaTime;
                    // The leftward mirror of the customInterp step: start from the logical
                    // position and subtract one step.
                    transform.position = currentPosition + Vector3.right * -movementAmount;
                }

                // movementAmount is always non-negative, so the total grows by the step length
                // whatever the direction.
                distanceTraveled += movementAmount; 

                if (transform.position.x < -8) { movingRight = true; }

                if (currentTesterType == TesterType.update)
                {
                    yield return null;
                }
                else if (currentTesterType == TesterType.fixedUpdate)
                {
                    yield return new WaitForFixedUpdate(); 
                }
                else
                {
                    currentPosition = transform.position;
                    currentTimestamp = Time.time;
                    yield return new WaitForFixedUpdate();
                }

            }

        }
    }
    /// <summary>
    /// Spins by (a, 2a, 5a) degrees per step, where a is rotationSpeed times the frame or fixed
    /// delta. With a fixedDeltaTime of 0.02 that is 1.2, 2.4 and 6 degrees. The fixedUpdate and
    /// customInterp branches compute the same amount.
    /// </summary>
    IEnumerator RotationRoutine()
    {
        while (true)
        {

            float rotationAmount = 0;

            if (currentTesterType == TesterType.update)
            {
                rotationAmount = rotationSpeed * Time.deltaTime;

            }
            else if (currentTesterType == TesterType.fixedUpdate)
            {
                rotationAmount = rotationSpeed * Time.fixedDeltaTime;

            }
            else
            {
                rotationAmount = rotationSpeed * Time.fixedDeltaTime;
                
            }

            transform.Rotate(new Vector3(rotationAmount, rotationAmount * 2, rotationAmount * 5));

            // Only the x-axis amount is added to the total.
            rotationRotated += rotationAmount;


            // The yield sets the cadence: every frame for update, every fixed tick for the other
            // two modes.
            if (currentTesterType == TesterType.update)
            {
                yield return null;
            }
            else if (currentTesterType == TesterType.fixedUpdate)
            {
                yield return new WaitForFixedUpdate();
            }
            else
            {
                yield return new WaitForFixedUpdate();
            }


        }
    }
	
}
