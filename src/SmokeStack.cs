/*
 * Spawns smokePrefab at this position every frequency seconds once an initial delay has passed.
 */
using UnityEngine;

public class SmokeStack : MonoBehaviour {

    public float delay;
    public float frequency = 2f;
    float currentTimer;
    float timeKeeper;
    public GameObject smokePrefab;
    bool beatDelay;
	// Use this for initialization
	void Start () {
        currentTimer = UnityEngine.Random.Range(0f, frequency);
	}
	
	// Update is called once per frame
	void Update () {
        timeKeeper += Time.deltaTime;

        // timeKeeper counts during the delay, so with delay 1 and a first timer of 0.5 the first
        // puff comes at 1 s.
        if (timeKeeper < delay && beatDelay == false) { return; }
        beatDelay = true;

        if (timeKeeper > currentTimer)
        {
            timeKeeper = 0;
            Instantiate(smokePrefab, transform.position, Quaternion.identity);
            currentTimer = frequency;
        }
	}
}
