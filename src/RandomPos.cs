/*
 * After every updateTime plus up to maxRandomTime seconds, places the object at a random point
 * within range on each axis of the position it had at start.
 */
using System.Collections;
using UnityEngine;

public class RandomPos : MonoBehaviour
{
    public float updateTime = 1;
    public float maxRandomTime = 1.5f;
    public float range = 2f;

    private Transform thisTransform;
    private Vector3 startPosition;

    void Start()
    {
        thisTransform = transform;
        startPosition = transform.position;
        StopAllCoroutines();
        StartCoroutine(update());
    }

    void OnEnable()
    {
        StopAllCoroutines();
        StartCoroutine(update());
    }

    IEnumerator update()
    {
        yield return new WaitForSeconds(updateTime + Random.Range(0f, maxRandomTime));
        thisTransform.position = startPosition + Vector3.left * Random.Range(-range, range) + Vector3.up * Random.Range(-range, range) + Vector3.back * Random.Range(-range, range);
        // The routine restarts itself after each move; Start and OnEnable stop existing routines
        // first, so only one loop runs.
        StartCoroutine(update());
    }
}
