/*
 * Moves this object with the W, A, S and D keys, but only on the machine whose local id matches
 * the owner of the attached NetSyncer, and queues the new position for network sync every frame
 * that check passes.
 */
using UnityEngine;

public class NetworkTestPlayer : MonoBehaviour {

	public NetSyncer netSyncer;	
	public float moveSpeed = 1f;

	void Start () {
		netSyncer = this.gameObject.GetComponent<NetSyncer>();
	}

	void Update() {
		// Both tests must hold, so an owner of -1 never moves, even when localId is also -1.
		if(NetworkTrafficManager.localId == netSyncer.owner && netSyncer.owner != -1) {
			if(Input.GetKey(KeyCode.W)) {
				transform.Translate(transform.forward * moveSpeed * Time.deltaTime, Space.World);
			}
			if(Input.GetKey(KeyCode.A)) {
				transform.Translate(-transform.right * moveSpeed * Time.deltaTime, Space.World);
			}
			if(Input.GetKey(KeyCode.S)) {
				transform.Translate(-transform.forward * moveSpeed * Time.deltaTime, Space.World);
			}
			if(Input.GetKey(KeyCode.D)) {
				transform.Translate(transform.right * moveSpeed * Time.deltaTime, Space.World);
			}
			NetworkTrafficManager.QueueLocalPositionUpdate (netSyncer, transform.position);
		}
	}
		
}
