/*
 * Spins this object every frame about the normalized axis at spd degrees per second.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {
	public Vector3 axis;
	public float spd = 1;
	void Start () {}
	void Update () {
		transform.Rotate (axis.normalized * spd * Time.deltaTime);
	}
}
