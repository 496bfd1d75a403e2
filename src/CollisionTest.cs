/*
 * Test harness for a sphere-cast collision resolve. Every 2.5 seconds it resets movingObject to
 * the origin, and half a second later moves it to the result of Simulate toward
 * desiredPositionGuide. R and Space trigger the same two steps by hand. Simulate returns the
 * target unless a sweep along the path hits the zero or spider layers and a ray toward the first
 * hit confirms it. In that case it casts back along that hit's normal and places the object just
 * off the surface found. Update draws each recorded hit's normal in its own color.
 */
using UnityEngine;
using System.Collections;

public class CollisionTest : MonoBehaviour 
{
	public Transform movingObject;
	public Transform desiredPositionGuide;
	
	public Color[] hitColors;
	
	float playerColliderRadius = 0.5f, collisionSkinWidth = 0.1f;
	
	void Start()
	{
		StartCoroutine(AutoSimulate());
	}

	IEnumerator AutoSimulate()
	{
		while(true)
		{
			movingObject.position = Vector3.zero;
			yield return new WaitForSeconds(0.5f);
			movingObject.position = Simulate(desiredPositionGuide.position);
			yield return new WaitForSeconds(2f);
		}
	}


	void Update()
	{
		if (Input.GetKeyDown(KeyCode.R)) movingObject.position = Vector3.zero;
		if (Input.GetKeyDown(KeyCode.Space)) movingObject.position = Simulate(desiredPositionGuide.position);
		
		if (lastHits != null)
		{
			for (int i = 0; i < lastHits.Length; i++)
			{
				if (i < hitColors.Length)
				{
					Debug.DrawRay(lastHits[i].point, (lastHits[i].normal * 2), hitColors[i]);
				}
				else
				{
					Debug.Log("Need more colors, duke!");
				}
			}
		}
	}
	
	RaycastHit[] lastHits;
	Vector3 Simulate (Vector3 desiredPosition) 
	{	
		Vector3 deltaPos = desiredPosition - movingObject.position;
		
		Vector3 currentPosition = movingObject.position;
		
		Ray desiredPositionRay = new Ray(currentPosition, (desiredPosition - currentPosition).normalized);
		float desiredDistance = Vector3.Distance(desiredPosition, currentPosition);

		
		LayerMask mask = LayerManager.zero | LayerManager.spider;
		
		RaycastHit[] hits = Physics.SphereCastAll(desiredPositionRay, playerColliderRadius, desiredDistance, mask);
		lastHits = hits;
		if (hits.Length > 0)
		{
			Debug.Log("Collision Contacts: " + hits.Length);
			for (int i = 0; i < hits.Length; i++)
			{
				Debug.Log("Collision" + i + ": " + hits[i].transform.gameObject.name);
			}
			
			Ray lookingAtOrigin = new Ray(currentPosition, (hits[0].point - currentPosition).normalized);
			RaycastHit originHit;
			if (Physics.Raycast(lookingAtOrigin, out originHit, 100,mask))
			{
				Vector3 collisionNormal = hits[0].normal;

				// The return cast starts beyond the target by the full move length along the
				// normal. It therefore sweeps back through the target toward the surface.
				Ray reverseNormalRay = new Ray(desiredPosition + (collisionNormal * deltaPos.magnitude), -collisionNormal);
				RaycastHit[] normalHits = Physics.SphereCastAll(reverseNormalRay, playerColliderRadius, Vector3.Distance(desiredPosition, reverseNormalRay.origin),mask);
				if (normalHits.Length > 0)
				{
					// With a radius of 0.5 and a skin width of 0.1, the result sits 0.6 units from
					// the hit point along its normal.
					return (normalHits[0].point + (normalHits[0].normal * (playerColliderRadius + collisionSkinWidth)));
				}
				else
				{
					return desiredPosition;
				}
			}
			else
			{
				return desiredPosition;
			}
		}
		else
		{
			return desiredPosition;
		}
		
	}
}
