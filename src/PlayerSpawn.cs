/*
 * Moves players through a spawn portal one at a time. Spawn starts a coroutine for a player not
 * already in currentQueue. The coroutine waits until the last queued player is at least
 * minimumSpaceBetweenPlayers from beginT, then adds this player to the queue. The player is frozen
 * as kinematic and eased from beginT to endT along accelerationCurve over spawnDuration seconds,
 * then released with a gravity mode, a network RPC and a forward velocity. The respawn camera is
 * on while a player travels and off when the trip ends or is cancelled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayerSpawn : MonoBehaviour {

    public bool hasGravity = false;
    /// <summary>
    /// Seconds since the last spawn finished; timeOfLastSpawn is only set when a trip completes,
    /// not when it is cancelled.
    /// </summary>
    public float timeSinceLastSpawn{ get{return Time.time - timeOfLastSpawn;}}
    public float maxSpeed = 160;
    public float timeOfLastSpawn;
    public AnimationCurve accelerationCurve;
    public float spawnDuration = 6;
    public List<PlayerManager> currentQueue;
    public float minimumSpaceBetweenPlayers = 15;

    public Transform beginT;
    public Transform endT;

    void Start(){
        currentQueue = new List<PlayerManager>();
    }

    void Update () {
	}
	
    public void Spawn(PlayerManager playerMgrToSpawn){
        if(!currentQueue.Contains(playerMgrToSpawn))
        {
            StartCoroutine(SpawnRoutine(playerMgrToSpawn));
        }
    }
    
    IEnumerator SpawnRoutine(PlayerManager playerMgrToSpawn){
        if(currentQueue.Count > 0){
            // Only the most recently added player is checked, and the wait ends at once if the
            // queue empties.
            while (currentQueue.Count > 0 && Vector3.Distance(currentQueue[currentQueue.Count-1].transform.position, beginT.position) < minimumSpaceBetweenPlayers) // Wait till player ahead of me is NOT still close to the portal
            {
                yield return null;
            }
        }
        currentQueue.Add(playerMgrToSpawn);
        GameObject.Find("_Manager").SendMessage("ToggleRespawnCam", true);
        playerMgrToSpawn.currentVelocity = playerMgrToSpawn.currentAcceleration = Vector3.zero;
        playerMgrToSpawn.currentPlayerState = PlayerManager.PlayerState.kinematic;
        playerMgrToSpawn.GetComponent<Rigidbody>().isKinematic = true;
        playerMgrToSpawn.ResetPivotLocalRotation();
        playerMgrToSpawn.transform.position = beginT.position;
        playerMgrToSpawn.transform.rotation = transform.rotation;
        float lerper = 0;
        while(lerper < 1){
            // Any change of state while travelling cancels the trip and removes the player from
            // the queue, whether it comes from input or from other code.
            if (playerMgrToSpawn.currentPlayerState != PlayerManager.PlayerState.kinematic)
            { // if the user has moved themself in any way, cancel the portal code
                currentQueue.Remove(playerMgrToSpawn);
                GameObject.Find("_Manager").SendMessage("ToggleRespawnCam", false);
                yield break;
            }

            playerMgrToSpawn.transform.position = Vector3.Lerp(beginT.position, endT.position, accelerationCurve.Evaluate(lerper));
            // With the default of 6, lerper reaches 1 after about 6 seconds of frames; the last
            // position set uses a value just under 1, so the player ends near endT rather than
            // exactly on it.
            lerper += Time.deltaTime / spawnDuration;
            yield return null;
        }
        playerMgrToSpawn.hasBeenManuallyMoved = false;
        if(hasGravity)
        {
            playerMgrToSpawn.OnZeroGravToNormGrav();
            NetworkTrafficManager.QueueLocalRPCUpdate(playerMgrToSpawn.netSyncer.id, "OnNetworkZeroGravToNormGrav");
        }
        else
        {
            playerMgrToSpawn.OnNormGravToZeroGrav();
            NetworkTrafficManager.QueueLocalRPCUpdate(playerMgrToSpawn.netSyncer.id, "OnNetworkSpiderToZeroGrav");
        }

        if (playerMgrToSpawn.combatMgr.challengeMgr != null)
        {
            playerMgrToSpawn.combatMgr.challengeMgr.StartChallenge();
        }

        playerMgrToSpawn.GetComponent<Rigidbody>().isKinematic = false;
        // Launches along the spawner's forward direction at half of maxSpeed, which is 80 with the
        // default of 160.
        playerMgrToSpawn.SetSpecialVelocity(transform.forward * (maxSpeed * 0.5f));
        currentQueue.Remove(playerMgrToSpawn);
        timeOfLastSpawn = Time.time;
        GameObject.Find("_Manager").SendMessage("ToggleRespawnCam", false);
    }
}
