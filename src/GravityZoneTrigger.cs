/*
 * Sends EnterGravZone or LeaveGravZone to player-layer colliders crossing this trigger.
 * DontRequireReceiver means objects without the handler raise no error.
 */
using UnityEngine;

public class GravityZoneTrigger : MonoBehaviour {

	void OnTriggerEnter (Collider other) {
		if(other.gameObject.layer == LayerManager.playerInt)
		other.SendMessage("EnterGravZone", SendMessageOptions.DontRequireReceiver);
	}

	void OnTriggerExit (Collider other) {
		if(other.gameObject.layer == LayerManager.playerInt)
		other.SendMessage("LeaveGravZone", SendMessageOptions.DontRequireReceiver);
	}
}
