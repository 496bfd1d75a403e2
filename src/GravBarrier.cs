using UnityEngine;


//	THIS IS THE CODE FOR A GRAV BARRIER. 
//	THE GRAV BARRIER HAS TWO COLIDERS, 
//	BOTH TRIGGERS, POINTING OPPISITE DIREIONS, 
//	WITH A TRIGGER SCRIPT EACH THAT CALLS 
//	"OnTrigger(ZoneType, GameObject)" ON THIS SCIPT.



public class GravBarrier : MonoBehaviour {

	/// <summary>
	/// One shared state for the whole barrier, not per player.
	/// </summary>
	bool midSequence = false;
	GravBarrierCollider.ZoneType lastColliderZoneType;


	public void OnTrigger(GravBarrierCollider.ZoneType zoneType, GameObject target) {

		Debug.Log("target: " + target);

		// The first trigger, or a repeat of the same zone, starts or restarts a crossing. Hitting
		// the other zone's trigger next ends it.
		if (!midSequence || lastColliderZoneType == zoneType) {
			lastColliderZoneType = zoneType;
			midSequence = true;
		} else {
			midSequence = false;
		}
	}


}
