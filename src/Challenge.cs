/*
 * Defines one challenge: medal times, type, loadout, start conditions, gates and drones. On Awake
 * it moves to the origin and, when useSpawn is set, finds its spawn by name. On destroy it removes
 * its gates and drones and unregisters the drones from CombatManager._damageables.
 */
using UnityEngine;
using System.Collections.Generic;

public class Challenge : MonoBehaviour {
	
	public enum ChallengeType {tutorial, race, weapon, equipment};

	public string challengeName = "null";
	public float goldTime;
	public float silverTime;
	public float bronzeTime;

	public ChallengeType challengeType;
	public bool offlineOnly = false;

	public bool needToKillDrones = true;

	public string loadout = "0101";
	
	public int startingItem = 3;

	public PlayerSpawn startSpawn;

	public Vector3 startPosition;
	public Vector3 startRotation;
	public float startSpeed;
	public bool startInGravity;
	
	public string spawnChoice = "A";
	public string guideURL = "";

	public List<ChallengeGate> gates;

	[HideInInspector]
	public int currentActiveGate;

	public GameObject gatePrefab;

	public int useSpawn = 0;
	public PlayerSpawn spawnToUse;
	
	public List<ChallengeDrone> drones;
	
	public bool itemRestricted = false;
	
	void Awake() {
		Debug.Log("Starting challenge: " + challengeName);
		
		transform.position = Vector3.zero;

		// Example: useSpawn 2 with spawnChoice "A" finds "PlayerSpawn_Stage2A". That object must
		// exist, and gates needs at least one entry, whose position is then set to a fixed point.
		if(useSpawn > 0) {
			string spawnString = "PlayerSpawn_Stage" + useSpawn + spawnChoice;
			spawnToUse = GameObject.Find(spawnString).GetComponent<PlayerSpawn>();
			gates[0].transform.position = new Vector3(1554, -103, 67);
		}
		
	}
	
	/// <summary>
	/// Example: a race named "Canyon Run" gives "RACE_Canyon_Run"; only the type is uppercased.
	/// </summary>
	public string GetLeaderboardName() {
		string newLeaderboardName = ((challengeType.ToString().ToUpper() + "_" + challengeName).Replace(' ', '_'));
		return newLeaderboardName;
	}
	
	void Update () {
		
	}
	
	void OnDestroy() {
		for(int i=0; i<gates.Count; i++){
			Destroy(gates[i].gameObject);
		}
		
		for(int i=0; i<drones.Count; i++){
			// Removed from the damageable list before destruction so combat code holds no
			// reference to a destroyed drone.
			CombatManager._damageables.Remove(drones[i]);
			Destroy(drones[i].gameObject);
		}
	}
}
