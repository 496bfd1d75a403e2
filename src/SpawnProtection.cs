/*
 * Tells the root object of anything entering this trigger that it is in this team's spawn
 * protection, and tells it again on leaving.
 */
using UnityEngine;

public class SpawnProtection : MonoBehaviour {

    public int myTeam = 0; // 1 or 2

	// Use this for initialization
	void Start () {
	}

    void OnTriggerEnter(Collider other)
    {
        other.transform.root.gameObject.SendMessage("SpawnProtection", myTeam);
    }

    void OnTriggerExit(Collider other)
    {
        other.transform.root.gameObject.SendMessage("OnExitSpawnProtection");
    }
}
