/*
 * Runs a speed gate whose three rings turn about one local axis and spin about local forward each
 * frame. A local player on the gate's team entering the trigger gets a speed chosen from the flag
 * state. PlayFireEffect plays particles and sound here and queues two RPCs. Receivers replay the
 * particles, highlight the owner's HUD, alert the owner with the user's name, and on the server
 * reward the owner when someone else used the gate.
 */
using UnityEngine;
using ParticlePlayground;

public class SpeedGate : Deployable {

    public Transform outerRing;
    public Transform middleRing;
    public Transform innerRing;

    public PlaygroundParticlesC fireParticles;
    public float outerRingRotationSpeed = 10f;
    public float middleRingRotationSpeed = 10f;
    public float innerRingRotationSpeed = 10f;

    public float outerRingSpinSpeed = 10f;
    public float middleRingSpinSpeed = 10f;
    public float innerRingSpinSpeed = 10f;

    public float speedVal_idle = 140f;
    public float speedVal_enemyHasFlag = 160f;
    public float speedVal_weHaveFlag = 130f;
    public float speedVal_stalemate = 160f;

	// Update is called once per frame
	void Update () {
        // Rotate uses local space by default, so the two calls per ring compound.
        outerRing.Rotate(Vector3.up * outerRingRotationSpeed * Time.deltaTime);
        middleRing.Rotate(Vector3.right * middleRingRotationSpeed * Time.deltaTime);
        innerRing.Rotate(Vector3.up * innerRingRotationSpeed * Time.deltaTime);

        outerRing.Rotate(Vector3.forward * outerRingSpinSpeed * Time.deltaTime);
        middleRing.Rotate(Vector3.forward * middleRingSpinSpeed * Time.deltaTime); 
        innerRing.Rotate(Vector3.forward * innerRingSpinSpeed * Time.deltaTime);
	}

    public void PlayFireEffect(Quaternion playerRotation)
    {
        fireParticles.transform.rotation = playerRotation;
        fireParticles.Emit(true);

        GetComponent<AudioSource>().Play();

        // The user's name travels with the call so receivers can tell whether the owner used their
        // own gate.
        myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "BroadcastUse",
            NetworkSerializer.sString(CombatManager._localPlayerMgr.displayName)));
        myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "NetworkPlayFireEffect", NetworkSerializer.sQuaternion(playerRotation)));
    }

    public void BroadcastUse(byte[] nameBytes)
    {
        string playerName = NetworkSerializer.dString(nameBytes);
       
        // Owners are neither alerted nor rewarded for their own use, judged by comparing display
        // names.
        if(myDeployer.weaponMgr.playerMgr.isMine && playerName != myDeployer.weaponMgr.playerMgr.displayName)
        {
            myDeployer.weaponMgr.playerMgr.hudMgr.AddAlert("<color=#FRIENDLY>" + playerName + "</Color> used <color=#FRIENDLY>" + hudElement.nameText.text + "</color>");
        }

        if (UDPManager.isServer == true && playerName != myDeployer.weaponMgr.playerMgr.displayName)
        {
            var reward = new ScoringManager.RewardInput(myDeployer.weaponMgr.playerMgr.netSyncer, "SpeedGateUse", 1f);
            ScoringManager.GiveReward(reward);
        }
    }

    public void NetworkPlayFireEffect(byte[] rotBytes)
    {
        Quaternion rot = NetworkSerializer.dQuaternion(rotBytes);
        // Remote copies replay the particles with the sender's rotation but play no sound.
        fireParticles.transform.rotation = rot;
        fireParticles.Emit(true);

        if (myDeployer.weaponMgr.playerMgr.isMine)
        {
            hudElement.OnHighlight();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.layer == LayerManager.playerInt)
        {
            PlayerManager p = other.gameObject.GetComponent<PlayerManager>();
            // Only a local same-team player acts, so each machine sets speed for its own player.
            if(p.isMine == true && p.playerTeam == team)
            {
                CombatManager.StateOfFlags flagState = myDeployer.GetStateOfFlags();
                // Idle is also the fallback for unlisted states; enemyHasFlag gives 160 by
                // default.
                float speedToSet = speedVal_idle;

                if(flagState == CombatManager.StateOfFlags.idle)
                {
                    speedToSet = speedVal_idle;
                }
                else if(flagState == CombatManager.StateOfFlags.weHaveFlag)
                {
                    speedToSet = speedVal_weHaveFlag;
                }
                else if(flagState == CombatManager.StateOfFlags.enemyHasFlag)
                {
                    speedToSet = speedVal_enemyHasFlag;
                }
                else if(flagState == CombatManager.StateOfFlags.stalemate)
                {
                    speedToSet = speedVal_stalemate;
                }

                p.OnEnterSpeedGate(speedToSet, this);
            }
        }
    }
}
