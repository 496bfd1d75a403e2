/*
 * Holds an inspector-set list of points and a lockZ flag as data for other code; the component
 * runs nothing itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaypointNodes : MonoBehaviour
{
	public List<Vector3> nodes;

	public bool lockZ = true;
}
