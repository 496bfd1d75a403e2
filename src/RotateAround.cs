/*
 * Orbits this object about the world up axis around Target's position, captured once at Start, at
 * Speed degrees per second.
 */
using UnityEngine;

public class RotateAround : MonoBehaviour {
	
	public Transform Target;
	protected Vector3 m_TargetPosition;
	public float Speed = 1f;

	// Use this for initialization
	void Start () {
		m_TargetPosition = Target.position;
	}

	// Update is called once per frame
	void Update () {
		// rotate the game object around m_TargetPosition, using the Vector3.up axis,
		// at Speed degrees per second
		transform.RotateAround(m_TargetPosition, Vector3.up, Time.deltaTime * Speed);
	}
}
