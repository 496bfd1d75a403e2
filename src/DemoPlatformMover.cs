/*
 * Moves the object back and forth along the straight line from Min to Max at MoveSpeed; Start sets
 * the round-trip period and Update folds elapsed time into it.
 */
using UnityEngine;

public class DemoPlatformMover : MonoBehaviour {

    public Vector3 Min = new Vector3(0, 0, 0);
    public Vector3 Max = new Vector3(0, 10, 0);
    public float MoveSpeed = 1.0f;
    private float travelTime;
    private float startTime;
    private float moveTime;
    void Start()
    {
        startTime = 0;
        // Full there-and-back period, e.g. distance 10 at speed 1 gives 20 seconds.
        moveTime = (Max - Min).magnitude / MoveSpeed * 2.0f;
        transform.position = Min;
    }

    // Update is called once per frame
    void Update()
    {
        travelTime += Time.deltaTime;
        float time = travelTime - startTime;
        time = Mathf.Repeat(time, moveTime);
        // In the second half of the period, time is mirrored so the object heads back toward Min.
        if (time > moveTime / 2.0f)
            time = moveTime - time;

        transform.position = Vector3.Lerp(Min, Max, time / (moveTime / 2));
    }
}
