using UnityEngine;

public class LookAtLocalPlayer : MonoBehaviour {
	private Transform target;

	/// <summary>
	/// Clients only. The frame that fetches the target does not turn.
	/// </summary>
	void Update () {
		if (UDPManager.isServer == true) return;

		if (target != null) {
			transform.LookAt(target);
		} else {
			target = CombatManager._localPlayerMgr.transform;
		}
	}

	/// <summary>
	/// Sent by OrbitalBlade when its marker is stuck on the local player: there is nothing to turn to.
	/// </summary>
	void OnSelfTarget () {
		enabled = false;
	}
}
