/*
 * Stores two directions; MirrorDirection reverses only direction and leaves gravityDirection
 * unchanged.
 */
using UnityEngine;

public class GravityTransition : MonoBehaviour {

	public Vector3 gravityDirection;
	public Vector3 direction;

	public void MirrorDirection() {
		direction *= -1;
	}
}
