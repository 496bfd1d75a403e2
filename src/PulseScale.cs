/*
 * Sets a uniform scale every frame that swings between pulseRange.x and pulseRange.y along a
 * cosine of game time.
 */
using UnityEngine;

public class PulseScale : MonoBehaviour {

    public Vector2 pulseRange;
    public float pulseFrequency = 1;
	
	// Update is called once per frame
	void Update () {
        Pulsate();
	}

    void Pulsate()
    {
        float val = Mathf.Cos(Time.time * pulseFrequency);
        // Maps the cosine from -1..1 to 0..1; at time 0 it is 1, giving pulseRange.y.
        val = val * 0.5f + 0.5f;

        float scaleFactor = Mathf.Lerp(pulseRange.x, pulseRange.y, val);

        Vector3 scaleVector = scaleFactor * Vector3.one;

        transform.localScale = scaleVector;
    }
}
