/*
 * Picks a random spawn point from the array matching the player's team and that team's current
 * stage on the sibling CombatManager. With no network role the spawn happens here; on the server,
 * only the spawn object's name is sent to that player's clients by RPC.
 */
using UnityEngine;

public class SpawnDirector : MonoBehaviour {

    [Header("Team 1")]
    public PlayerSpawn[] stageOneSpawnsTeamOne;
    public PlayerSpawn[] stageTwoSpawnsTeamOne;
    public PlayerSpawn[] stageThreeSpawnsTeamOne;

    [Header("Team 2")]
    public PlayerSpawn[] stageOneSpawnsTeamTwo;
    public PlayerSpawn[] stageTwoSpawnsTeamTwo;
    public PlayerSpawn[] stageThreeSpawnsTeamTwo;

	CombatManager combatMgr;

	// Use this for initialization
	void Start () {
		combatMgr = gameObject.GetComponent<CombatManager>();
	}
	
	public void FindSpawn(PlayerManager playerToSpawn)
	{
		PlayerSpawn chosenSpawn = null;
		
		if(playerToSpawn.playerTeam == 1){

			if(combatMgr.teamOneStage == CombatManager.TeamStage.stage1){
				chosenSpawn = PickPlayerSpawn(stageOneSpawnsTeamOne);
			}else if(combatMgr.teamOneStage == CombatManager.TeamStage.stage2){
				chosenSpawn = PickPlayerSpawn(stageTwoSpawnsTeamOne);
			}else if(combatMgr.teamOneStage == CombatManager.TeamStage.stage3){
				chosenSpawn = PickPlayerSpawn(stageThreeSpawnsTeamOne);
			}
			
		}else if(playerToSpawn.playerTeam == 2){

			if(combatMgr.teamTwoStage == CombatManager.TeamStage.stage1){
				chosenSpawn = PickPlayerSpawn(stageOneSpawnsTeamTwo);
			}else if(combatMgr.teamTwoStage == CombatManager.TeamStage.stage2){
				chosenSpawn = PickPlayerSpawn(stageTwoSpawnsTeamTwo);
			}else if(combatMgr.teamTwoStage == CombatManager.TeamStage.stage3){
				chosenSpawn = PickPlayerSpawn(stageThreeSpawnsTeamTwo);
			}
		}else{

            // Team 0 is accepted only when the server flag is null. With any network role, a team
            // other than 1 or 2 logs an error and spawns nothing.
            if (UDPManager.isServer == null)
            {
                //Spawning locally for weapons demo room (which is team 0)
                chosenSpawn = PickPlayerSpawn(stageOneSpawnsTeamOne);
            }
            else
            {
                Debug.LogError("Can't spawn, invalid team: " + playerToSpawn.playerTeam);
                return;
            }
		}
		// null means no network role, so the spawn is applied directly; a client (false) does
		// nothing more here.
		if(UDPManager.isServer == null){
			chosenSpawn.Spawn(playerToSpawn);
		}else if(UDPManager.isServer == true){
			//We are a server, send playerSpawn info to client
            NetworkTrafficManager.QueueRPCUpdateForClients(playerToSpawn.netSyncer.id, "OnServerGaveSpawn", NetworkSerializer.sString(chosenSpawn.gameObject.name));
		}
	}

	private PlayerSpawn PickPlayerSpawn(PlayerSpawn[] possiblePlayerSpawns){
		// The int Range excludes the upper bound, so every array index can be chosen.
		int randomIndex = UnityEngine.Random.Range(0, possiblePlayerSpawns.Length);

		return possiblePlayerSpawns[randomIndex];
	}
}
