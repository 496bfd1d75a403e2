/*
 * Runs the life of a placed deployable: it starts hidden behind a DeployableBuilder, then holds
 * health that can drain over time, take damage or healing, and finally die. Health changes follow
 * a client-to-server path. Clients forward hits through OnLocalDamage as RPCs queued on
 * myDeployer, the server applies them in OnClientDamage, and the server sends the resulting health
 * back to OnServerDamage. The server also decides death and sends KillDeployable, while the
 * owner's HUD element and any nametag mirror the health. UDPManager.isServer picks the branch each
 * method takes, and myDeployer must be set before Start because almost every path reads through
 * it.
 */
using UnityEngine;
public class Deployable : Damageable {
	public int id = -1;
	public GameObject deathEffectPrefab;
	public Deployer myDeployer;
	public float buildTime = 2f;
	public float duration;
	public DeployableHUDElement hudElement;
	public string name = "null";
	public string uniqueName = "null";
	/// <summary>
	/// Drain rate derived in Start as maxHP/duration. For example, maxHP 100 and duration 20 give 5
	/// HP per second.
	/// </summary>
	float hpToRemovePerSecond;
	float autoTickTimer;
	public Color nametagHealthBarColor = new Color(1,1,1,0.7f);
	/// <summary>
	/// Seconds between drain ticks. At 0.1 each tick removes hpToRemovePerSecond * 0.1, so the
	/// example above loses 0.5 HP per tick and empties in 20 seconds.
	/// </summary>
	float autoTickFrequency = 0.1f;
	public bool isActive;

	public GameObject deployableBuilderPrefab;
	public DeployableHitbox hitbox;

	//base functions

	public virtual void Start(){

		InitializeDeployable();
		// Computed after InitializeDeployable has filled currentHP. Update only uses it when
		// duration > 0.
		hpToRemovePerSecond = maxHP/duration;
	}

    public override void Update() {
        base.Update();
		
		if(duration > 0 && isActive)
		{
			autoTickTimer += Time.deltaTime;
			
			if(autoTickTimer > autoTickFrequency)
			{
				// Subtracting keeps the leftover time instead of resetting to zero. At most one
				// tick fires per frame, and any surplus carries into later frames.
				autoTickTimer -= autoTickFrequency;

				currentHP -= hpToRemovePerSecond * autoTickFrequency;

				if(activeNameTag != null)
					if(UDPManager.isServer == false)
						activeNameTag.UpdateHealthBar(currentHP/maxHP*100,0);
				
				if(myDeployer.weaponMgr.playerMgr.isMine)
				{
					hudElement.SetHealth(currentHP/maxHP);
				}

				// The server is the authority for timed death: it kills locally and tells remote
				// copies to do the same.
				if(UDPManager.isServer == true)
				{
					if(currentHP <= 0)
					{
						KillDeployable();
                        myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "KillDeployable"));
					}		
				}else if(UDPManager.isServer == false){

					// A client ends its own copy only when a challengeMgr exists. Otherwise it
					// waits for the server's KillDeployable RPC.
					if(myDeployer.weaponMgr.playerMgr.combatMgr.challengeMgr != null)
					{
						if(currentHP <= 0)
						{
							KillDeployable();
						}
					}
				}
				else{
					// Reached only when isServer is neither true nor false, so this copy decides
					// its own death.
					if(currentHP <= 0)
					{
						KillDeployable();
					}
				}
			}
		}
    }

    public void SetUniqueName(string newName) {
        uniqueName = newName;
        displayName = newName;
    }
	
	public virtual void InitializeDeployable(){
		
		// Runs on every side so the server also starts from full health. Everything after the
		// early return is client-only display and registration.
		currentHP = maxHP;
		
		
		if(UDPManager.isServer == true)
			return;
		
		
		if(myDeployer.weaponMgr.playerMgr.isMine)
		{
			hudElement.SetHealth(1);
		}

		if(hasNametag)
		{
			activeNameTag = myDeployer.weaponMgr.playerMgr.hudMgr.RegisterNametag(this,UINameTag.HealthBarType.deployable);
			activeNameTag.UpdateHealthBar(100,0);

			activeNameTag.team = team;
			activeNameTag.SetTeamColor();
			
			// Only the owner sees this deployable's health bar on its nametag.
			if(myDeployer.weaponMgr.playerMgr.isMine == false)
				activeNameTag.ToggleHealthBar(false);
		}
				
		SetUpForHighlight();
		// Makes the deployable known to CombatManager as a damage target. KillDeployable removes
		// it again.
		CombatManager.AddNonPlayerDamageable(this);
	}

	public override void Initialize() {}

    public virtual void SetTeam(int newTeam) {
        team = newTeam;
        SetTeamColor();
    }
    public virtual void SetId(int newId) {
        id = newId;
    }
	public virtual void SetTeamColor(){
		Color colorBasedOnTeam = enemyColor;
		
		// Colour is judged from the local player's view, so the same deployable shows as friendly
		// on one client and enemy on another.
		if(team == CombatManager._localPlayerMgr.playerTeam)
			colorBasedOnTeam = friendlyColor;
		
		for(int i = 0; i < teamColorRenderers.Length; i++)
			teamColorRenderers[i].material.color = colorBasedOnTeam;
	}
	

    //deployable functions

    public virtual void HideWhileBuilding() {
		// Spawns the build-progress object in this deployable's place and hands it the data it
		// needs to reactivate this object.
		var tempObj = Instantiate(deployableBuilderPrefab,transform.position,transform.rotation) as GameObject;
		
		DeployableBuilder.DeployableBuildData newBuildData = new DeployableBuilder.DeployableBuildData();
		newBuildData.buildDuration = buildTime;
		newBuildData.name = name;
		newBuildData.radius = 21f;
		newBuildData.deployableToBuild = gameObject;
		
		// Delivered by name to DeployableBuilder.SetData right after instantiation, before the
		// builder's first Update.
		tempObj.SendMessage("SetData",newBuildData);
		
		// Deactivating stops this object's Update, including the health drain, until the builder
		// calls SetActive(true).
		gameObject.SetActive(false);
	}

    public virtual void OnBeingTargeted(int healerNetId) {
        // Queues an RPC naming TellTargeterToEngage below, carrying the healer's network id as
        // bytes.
        myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id,"TellTargeterToEngage",NetworkSerializer.sInt(healerNetId)));
    }

    public virtual void TellTargeterToEngage(byte[] healerIdBytes) {
        int healerNetId = NetworkSerializer.dInt(healerIdBytes);
        // Looks up the healer's object by network id and passes this deployable to it through a
        // NetworkSetDeployableTarget message.
        NetSyncer targetSyncer = NetworkTrafficManager.FindNetSyncer(healerNetId);

        targetSyncer.gameObject.SendMessage("NetworkSetDeployableTarget", this);
    }

    public override void OnLocalDamage(PlayerManager.DamageData newDamage) {
		// Used only for the floating damage text. The amount sent to the server is the raw
		// DamageData.
		float damageAmount = PRIRITIX_Utilities.GetVariableDamage(newDamage, myType);
		
        // A client forwards two cases: positive equipment damage to an enemy deployable, or
        // negative equipment damage (healing) to a friendly one. All other combinations, including
        // zero, are ignored here.
        if (UDPManager.isServer == false && team != CombatManager._localPlayerMgr.playerTeam && newDamage.damagePackage.equipmentDamage > 0)
        {
            myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "OnClientDamage", NetworkSerializer.sClass(newDamage, typeof(PlayerManager.DamageData))));
			
			HUDManager.DamageTextInfo newDamageInfo = new HUDManager.DamageTextInfo(transform.position,damageAmount,HUDManager.DamageTextInfo.DamageTypes.equipment);
			myDeployer.weaponMgr.playerMgr.hudMgr.OnDamageText(newDamageInfo);
        } else if (UDPManager.isServer == false && team == CombatManager._localPlayerMgr.playerTeam && newDamage.damagePackage.equipmentDamage < 0) {
            myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "OnClientDamage", NetworkSerializer.sClass(newDamage, typeof(PlayerManager.DamageData))));
			HUDManager.DamageTextInfo newDamageInfo = new HUDManager.DamageTextInfo(transform.position,damageAmount,HUDManager.DamageTextInfo.DamageTypes.healEquipment);
			myDeployer.weaponMgr.playerMgr.hudMgr.OnDamageText(newDamageInfo);
        }
    }
	
	public virtual void OnLocalDeconstruct(){
		// A client asks the server to remove the deployable. When isServer is null it removes it
		// directly. When isServer is true nothing happens.
		if(UDPManager.isServer == false)
		{
			myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "ServerDeconstruct"));
		}else if(UDPManager.isServer == null){
			KillDeployable();
		}
	}
	
	public virtual void ServerDeconstruct(){
		// Kills the server copy first, then tells the remote copies.
		KillDeployable();
        myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "KillDeployable"));
	}

    public override void OnClientDamage(byte[] dmgBytes) {
        if (UDPManager.isServer == false)
            return;

        // Runs only on the server, which is the only side that changes health from forwarded hits.
        PlayerManager.DamageData newDamage = (PlayerManager.DamageData)NetworkSerializer.dClass(dmgBytes, typeof(PlayerManager.DamageData));

		//attempt equipment damage explicitly
        float finalDamage = newDamage.damagePackage.equipmentDamage;
		
        // Partial strength scales damage between the minimum factor and the full amount, truncated
        // to int. For example, 40 damage, minDamageFactor 0.5 and strength 0.5 give Lerp(20, 40,
        // 0.5) = 30. Mathf.Lerp clamps strength below 0 to the minimum.
        if (newDamage.damagePackage.strength < 1) {
            finalDamage = (int)Mathf.Lerp(newDamage.damagePackage.minDamageFactor * newDamage.damagePackage.equipmentDamage, newDamage.damagePackage.equipmentDamage, newDamage.damagePackage.strength);
        }

        if (finalDamage > 0) {
            // Clamped to 0..maxHP, then the new health is broadcast so clients can show it.
            currentHP = Mathf.Clamp(currentHP - finalDamage, 0, maxHP);

            byte[] finalHealth = NetworkSerializer.sFloat(currentHP);
            myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "OnServerDamage",finalHealth));

            if (currentHP <= 0) {
                KillDeployable();
				myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "KillDeployable"));
            }
        }else if(finalDamage < 0){
			
			// Here finalDamage is negative, so subtracting it heals, capped at maxHP.
			currentHP = Mathf.Clamp(currentHP-finalDamage, 0,maxHP);
			
			byte[] finalHealth = NetworkSerializer.sFloat(currentHP);
            myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "OnServerDamage",finalHealth));
		}
    }
	
	public void SyncHitboxState(bool newState){
      // Queues an EnableHitbox or DisableHitbox RPC so remote copies mirror the hitbox state
      // decided by the server.
      if(newState == true)
         myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "EnableHitbox"));
      else
         myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "DisableHitbox"));
	}
   public void EnableHitbox(){
      hitbox.EnableHitbox();
   }
   public void DisableHitbox(){
      hitbox.DisableHitbox();
   }
	
    public override void OnServerDamage(byte[] healthBytes) {
        float newHealth = NetworkSerializer.dFloat(healthBytes);
        // Positive when health went down and negative when it went up. The sign picks the red or
        // green flash on the owner's HUD.
        float finalDamage = currentHP - newHealth;
        currentHP = newHealth;
        if (myDeployer.weaponMgr.playerMgr.isMine) {
            hudElement.SetHealth(newHealth / maxHP);

            if (finalDamage > 0) {
                hudElement.OnHighlight(Color.red);
            } else if (finalDamage < 0) {
                hudElement.OnHighlight(Color.green);
            }
        }

		if(activeNameTag != null)
			if(UDPManager.isServer == false)
				activeNameTag.UpdateHealthBar(currentHP/maxHP*100,0);
    }
	
	public virtual void KillDeployable(){
		
		// Only the owner gets the destruction alert and loses the HUD entry.
		if(myDeployer.weaponMgr.playerMgr.isMine){
			myDeployer.weaponMgr.playerMgr.hudMgr.AddAlert("<color=#FRIENDLY>"  + this.hudElement.nameText.text + "</color>" + " <color=#ENEMY>destroyed</color>");
			myDeployer.weaponMgr.playerMgr.hudMgr.RemoveDeployableElement(hudElement);
		}
		
		
		CombatManager.RemoveNonPlayerDamageable(this);
		
		if(deathEffectPrefab != null)
			Instantiate(deathEffectPrefab,transform.position,transform.rotation);
		
		// Passes the id to the owning Deployer, which handles what happens to the deployable after
		// death.
		myDeployer.OnDeployableDeath(id);
	}
	
}
