/*
 * Stores inspector-tuned waypoints, top speed, acceleration, arrival distance and turn rate; its
 * Start and Update hooks run no code.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaypointPhysicsMover : MonoBehaviour
{
	public List<Vector3> waypoints;

	public float maxSpeed = 200f;

	public float acceleration = 1f;

	public float waypointDistanceThreshold = 10f;

	public float turnSpeed = 1f;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
