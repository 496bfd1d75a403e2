using UnityEngine;

/// <summary>
/// Physics mover. Uses velocity accumulation for smooth moving.
/// </summary>
public class PhysicsMover : MonoBehaviour
{
	public WaypointNodes	waypointNodes;						// waypoint nodes
	/// <summary>
	/// Index into waypointNodes.nodes; it must be in range before MoveTowardWaypoint reads it.
	/// </summary>
	public int				currentNode		= 0;				// current node
	public Rigidbody		myRigidbody;						// rigidbody component
	public float			acceleration	= 1f;				// move acceleration
	public float			waypointDistanceThreshold = 10f;	// switch waypoints distance
	public Quaternion		activeMoveDirection;				// current move direction
	/// <summary>
	/// Slerp factor per second, clamped by Slerp; turnSpeed * deltaTime at 1 or above snaps
	/// straight to the waypoint direction.
	/// </summary>
	public float			turnSpeed	= 1f;					// turn speed

	
	void Start ()
	{

	}

	/// <summary>
	/// Move to current waypoint.
	/// </summary>
	public void MoveTowardWaypoint()
	{
		// check distance
		if (Vector3.Distance(waypointNodes.nodes[currentNode], transform.position) < waypointDistanceThreshold)
		{
			// switch node
			NextNode();			
		}

		// direction to waypoint
		var waypointMoveDirection = (waypointNodes.nodes[currentNode] - transform.position).normalized;

		// move direction quaternion
		var waypointMoveQuat = Quaternion.LookRotation(waypointMoveDirection);
		
		// smooth move direction turning
		activeMoveDirection = Quaternion.Slerp(activeMoveDirection, waypointMoveQuat, turnSpeed * Time.deltaTime);
		
		// add force to rigidbody body
		myRigidbody.AddForce(activeMoveDirection * (Vector3.forward * acceleration));

	}


	/// <summary>
	/// Wraps to 0 after the last node, so the path loops; e.g. with 4 nodes, index 3 goes to 0.
	/// </summary>
	private void NextNode()
	{
		// simple hop
		if (currentNode + 1 < waypointNodes.nodes.Count)
		{
			currentNode ++;
			return;
		}
		// go first node
		else
		{
			currentNode = 0;
			return;
		}

	}
}
