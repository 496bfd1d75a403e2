/*
 * Forwards player-layer trigger entries, tagged with this collider's zone type, to a GravBarrier
 * on the parent. If there is none, it logs an error and destroys its own object.
 */
using UnityEngine;

public class GravBarrierCollider : MonoBehaviour {

	public enum ZoneType{
		NormGrav,
		ZeroGrav
	}

	public ZoneType zoneType;


	GravBarrier hub;

	void Start () {
		hub = transform.parent.GetComponent<GravBarrier>();

		if (hub == null) {
			Debug.LogError("GravBarrierCollider not set up correctly!");
			Destroy(this.gameObject);
		}
	}

	void OnTriggerEnter(Collider other) {
		if (other.gameObject.layer == LayerManager.playerInt) {
			hub.OnTrigger(zoneType, other.gameObject);
		}
	}

}
