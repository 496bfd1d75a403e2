using UnityEngine;

/// <summary>
/// A loose object flying through the level (the flag after a throw or drop). The server moves it:
/// velocity plus gravity toward gravityDirection (zero in zero-g), a sphere sweep against level
/// geometry that bounces it, gravity transitions crossed on the way, and the position sent to
/// clients. Clients only take the server's positions. While awake the renderer is detached and
/// eases after the object, as TimestepSmoother does for players.
/// </summary>
public class Movable : MonoBehaviour
{
	private NetSyncer _netSyncer;
	public NetSyncer netSyncer
	{
		get
		{
			if (_netSyncer == null)
			{
				_netSyncer = GetComponent<NetSyncer>();
			}
			return _netSyncer;
		}
		set
		{
			_netSyncer = value;
		}
	}

	public Transform rendererT;

	public bool asleep = true;
	public Vector3 currentVelocity;
	public Vector3 gravityDirection;

	// Same pull as players get in a gravity zone
	public float gravityStrength = 98.1f;
	public float radius = 1f;
	// Share of the speed kept after hitting geometry
	public float bounciness = 0.3f;
	public float restSpeed = 1f;
	public float smoothing = 10f;

	private Vector3 lastSentPosition;

	void Awake()
	{
		Rigidbody body = GetComponent<Rigidbody>();
		if (body != null)
		{
			// Movement is done here, so the body must not fall on its own.
			body.useGravity = false;
		}
	}

	public virtual void Update()
	{
		if (asleep || rendererT == null)
		{
			return;
		}

		if (rendererT.parent == transform)
		{
			rendererT.parent = null;
		}

		// Gaps above 30 units (a reset or teleport) are snapped instead of eased.
		if (Vector3.Distance(rendererT.position, transform.position) > 30)
		{
			rendererT.position = transform.position;
		}
		else
		{
			rendererT.position = Vector3.Lerp(rendererT.position, transform.position, Time.deltaTime * smoothing);
		}
		rendererT.rotation = transform.rotation;
	}

	public virtual void FixedUpdate()
	{
		if (asleep || UDPManager.isServer != true)
		{
			return;
		}

		float dt = Time.fixedDeltaTime;
		Vector3 startPos = transform.position;

		currentVelocity += gravityDirection * gravityStrength * dt;
		Vector3 step = currentVelocity * dt;

		RaycastHit hit;
		if (step.sqrMagnitude > 0 && Physics.SphereCast(startPos, radius, step.normalized, out hit, step.magnitude, (int)LayerManager.levelCollisions))
		{
			transform.position = startPos + step.normalized * hit.distance;
			currentVelocity = Vector3.Reflect(currentVelocity, hit.normal) * bounciness;

			// Resting on a surface it is pulled into
			if (gravityDirection != Vector3.zero && currentVelocity.magnitude < restSpeed)
			{
				currentVelocity = Vector3.zero;
			}
		}
		else
		{
			transform.position = startPos + step;
		}

		CheckForTransition(startPos, transform.position);

		if (transform.position != lastSentPosition && netSyncer != null && netSyncer.id != -1)
		{
			lastSentPosition = transform.position;
			NetworkTrafficManager.QueueLocalPositionUpdateForClients(netSyncer, transform.position);
		}
	}

	/// <summary>
	/// Crossing a GravityTransition against its direction leaves the zone, otherwise enters it
	/// with the transition's gravity (the test PlayerManager uses).
	/// </summary>
	void CheckForTransition(Vector3 fromPos, Vector3 toPos)
	{
		if (fromPos == toPos)
		{
			return;
		}

		RaycastHit[] allHits = PRIRITIX_Utilities.LinecastAll(fromPos, toPos, LayerManager.transitionTriggers);
		for (int i = 0; i < allHits.Length; i++)
		{
			GravityTransition gT = allHits[i].transform.gameObject.GetComponent<GravityTransition>();
			if (gT == null)
			{
				continue;
			}

			Vector3 direction = gT.transform.TransformDirection(gT.direction);
			if (Vector3.Dot((fromPos - toPos).normalized, direction) > 0)
			{
				LeaveGravZone();
			}
			else
			{
				EnterGravZone(gT.gravityDirection);
			}
		}
	}

	public virtual void EnterGravZone(Vector3 newGravDir)
	{
		gravityDirection = newGravDir;
	}

	public virtual void LeaveGravZone()
	{
		gravityDirection = Vector3.zero;
	}

	/// <summary>
	/// Server position on clients (the server sends UpdateNetworkPosition through
	/// NetworkTrafficManager); the renderer catches up in Update.
	/// </summary>
	public virtual void UpdateNetworkPosition(Vector3 newPos)
	{
		transform.position = newPos;
	}
}
