/*
 * Animates one smoke puff: random orientation, size following sizeCurve up to maxSize over
 * duration seconds, optional world-space drift, then self-destruction.
 */
using UnityEngine;
using System.Collections;

public class SmokePuff : MonoBehaviour {

    public float maxSize = 1f;
    public AnimationCurve sizeCurve;
    public float duration = 1f;
    public Vector3 driftDirection;
    public float riseSpeed = 1f;

	// Use this for initialization
	void Start () {
        StartCoroutine(PuffRoutine());
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    IEnumerator PuffRoutine()
    {
        transform.eulerAngles = UnityEngine.Random.insideUnitSphere * 360;
        float lerper = 0f;
        while (lerper < 1f)
        {
            transform.localScale = Vector3.one * Mathf.Lerp(0f, maxSize, sizeCurve.Evaluate(lerper));
            // A zero direction skips drift; otherwise it moves riseSpeed times the direction's
            // length per second.
            if (driftDirection != Vector3.zero)
            {
                transform.Translate(driftDirection * riseSpeed * Time.deltaTime, Space.World);
            }
            lerper += Time.deltaTime / duration;
            yield return null;
        }

        Destroy(gameObject);
    }
}
