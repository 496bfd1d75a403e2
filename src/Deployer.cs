using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

public class Deployer : Equippable
{
	[ProtoContract(SkipConstructor=true)]
	public class DeployInfo
    {
		[ProtoMember(1)]
		public float spawnX;
		[ProtoMember(2)]
		public float spawnY;
		[ProtoMember(3)]
		public float spawnZ;
		[ProtoMember(4)]
		public int team;
		[ProtoMember(5)]
		public int id;
		[ProtoMember(6)]
		public bool skipBuilder;
		[ProtoMember(7)]
		public string uniqueName = "null";

		public DeployInfo(Vector3 SpawnPos, int Team, int Id, string UniqueName)
		{
			this.spawnX = SpawnPos.x;
			this.spawnY = SpawnPos.y;
			this.spawnZ = SpawnPos.z;
			this.team = Team;
			this.id = Id;
			this.uniqueName = UniqueName;
		}

		public DeployInfo(Vector3 SpawnPos, int Team, int Id, string UniqueName, bool SkipBuilder)
		{
			this.spawnX = SpawnPos.x;
			this.spawnY = SpawnPos.y;
			this.spawnZ = SpawnPos.z;
			this.team = Team;
			this.id = Id;
			this.uniqueName = UniqueName;
			this.skipBuilder = SkipBuilder;
		}

		public Vector3 spawnPos{ get { return new Vector3(spawnX, spawnY, spawnZ); } }
	}

	[ProtoContract(SkipConstructor=true)]
	public class RemoteRPCInfo
    {
		[ProtoMember(1)]
		public int targetId;
		[ProtoMember(2)]
		public string methodName;
		[ProtoMember(3)]
		public byte[] parameterBytes;

		public RemoteRPCInfo(int TargetId, string MethodName)
		{
			this.targetId = TargetId;
			this.methodName = MethodName;
		}

		public RemoteRPCInfo(int TargetId, string MethodName, byte[] ParameterBytes)
		{
			this.targetId = TargetId;
			this.methodName = MethodName;
			this.parameterBytes = ParameterBytes;
		}
	}

	public GameObject deployablePrefab;
	public List<Deployable> activeDeployables;
	public int currentIdIndex;


	//--------------------------------

	public Color idleColor;
	public Color emptyColor;
	public Color deconstructColor;
	public Color previewAllowedColor;
	public Color previewNotAllowedColor;
	public Renderer colorIndicatorRenderer;

	public GameObject targetDeployable;
	public GameObject deployableBuilderPrefab;
	public GameObject deathEffectPrefab;
	public Renderer previewRenderer;

	private string deployableName;

	public int maxDeployables = 1;
	public float interactWithDeployablesMaxRange = 30f;
	public float previewRadius = 21f;

	private string[] callsigns = 
    {
    "Echo",
    "Delta",
    "Lima",
    "November",
    "Zulu",
    "Sierra",
    "Tango",
    "Maverick",
    "Stardust",
    "Crystal",
    "Cedar",
    "Tempo",
    "Dynamo",
    "Swordfish",
    "Halo",
    "Sundance",
    "Phoenix",
    "Baja",
    "Baton",
    "Bison",
    "Mesa",
    "Brave",
    "Carbon",
    "Cheetah",
    "Cobalt",
    "Disco",
    "Dice",
    "Dragon",
    "Domino",
    "Flash",
    "Ghost",
    "Havoc",
    "Hydra",
    "Omega",
    "Pelican",
    "Ringo",
    "Prince",
    "Chrome"
    };

	//--------------------------------
	public enum DeployerState
	{
		idle,
		deconstruct,
		cooldown,
		previewAllowed,
		previewNotAllowed
	}
	//--------------------------------
	public DeployerState currentDeployerState;
	private float cooldownCountdown;
	public float afterDeconstructModeCooldown = 0.5f;
	//--------------------------------


	void Start ()
	{
		base.Start();

		previewRenderer.enabled = false;
		previewRenderer.transform.localScale = Vector3.one * previewRadius;

		clipSize = maxDeployables;
		currentClip = maxDeployables;

		deployableName = deployablePrefab.GetComponent<Deployable>().name;
	}

	void LateUpdate ()
	{
		RaycastHit hit;
		if (Physics.Raycast(weaponMgr.playerMgr.aimPivot.position, weaponMgr.playerMgr.aimPivot.forward, out hit, interactWithDeployablesMaxRange, (int)LayerManager.deployerHitbox))
		{
			if (currentDeployerState == DeployerState.idle || currentDeployerState == DeployerState.cooldown)
			{
				Deployable deployable = hit.collider.gameObject.transform.root.gameObject.GetComponent<Deployable>();
				if (activeDeployables.Contains(deployable))
				{
					currentDeployerState = DeployerState.deconstruct;
					OnChangeDeployableStateToDeconstruct();
					targetDeployable = deployable.gameObject;
				}
			}
		}
		else
		{
			if (currentDeployerState == DeployerState.deconstruct)
			{
				currentDeployerState = DeployerState.cooldown;
				OnChangeDeployableStateToIdle();
				cooldownCountdown = 0f;
				targetDeployable = null;
			}
			else if (currentDeployerState == DeployerState.cooldown)
			{
				cooldownCountdown += Time.deltaTime / afterDeconstructModeCooldown;
				if (cooldownCountdown > 1f)
				{
					currentDeployerState = DeployerState.idle;
				}
			}
		}
	}



	#region VISUALS
	public virtual void OnChangeDeployableStateToDeconstruct()
	{
		colorIndicatorRenderer.material.color = deconstructColor;
	}

	public virtual void StartPreview()
	{
		previewRenderer.enabled = true;
		if (CheckIfOverlap())
		{
			previewRenderer.material.SetColor("_FresnelColor", previewNotAllowedColor);
			currentDeployerState = DeployerState.previewNotAllowed;
		}
		else
		{
			previewRenderer.material.SetColor("_FresnelColor", previewAllowedColor);
			currentDeployerState = DeployerState.previewAllowed;
		}
	}

	public virtual void EndPreview()
	{
		previewRenderer.enabled = false;
		currentDeployerState = DeployerState.idle;
	}

	public virtual void OnChangeDeployableStateToIdle()
	{
		colorIndicatorRenderer.material.color = idleColor;
	}
	#endregion

	//--------------------------------
	//-------DEPLOY-------------------

	private string GetRandomCallsign()
	{
		bool callsignIsUnused = false;
		string newCallsign = string.Empty;
		while (!callsignIsUnused)
		{
			newCallsign = callsigns[UnityEngine.Random.Range(0, callsigns.Length)];
			callsignIsUnused = true;
			for (int i = 0; i < activeDeployables.Count; i++)
			{
				if (activeDeployables[i].uniqueName.Contains(newCallsign))
				{
					callsignIsUnused = false;
				}
			}
		}
		return newCallsign;
	}

	public virtual string GenerateUniqueName()
	{
		if (maxDeployables == 1)
		{
			deployableName = deployablePrefab.GetComponent<Deployable>().name;
			return weaponMgr.playerMgr.displayName + "'s " + deployableName;
		}
		else
		{
			deployableName = deployablePrefab.GetComponent<Deployable>().name;
			return weaponMgr.playerMgr.displayName + "'s " + deployableName + " " + GetRandomCallsign();
		}
	}

	public virtual void LocalDeploy()
	{
		if (currentClip <= 0)
		{
			return;
		}

		DeployInfo sendDeployInfo = new DeployInfo(barrelT.position, weaponMgr.playerMgr.playerTeam, currentIdIndex, GenerateUniqueName());
		currentIdIndex++;
		Deploy(sendDeployInfo);
		ConsumeAmmo(1);

		if (UDPManager.isServer == false && weaponMgr.playerMgr.challengeMgr == null)
		{
			NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "NetworkDeploy", NetworkSerializer.sClass(sendDeployInfo, typeof(DeployInfo)));
		}
	}

	public override void OnReload(){}

	public virtual void NetworkDeploy(byte[] deployInfoBytes)
	{
		if (weaponMgr.playerMgr.isMine)
		{
			return;
		}

		DeployInfo deployInfo = NetworkSerializer.dClass(deployInfoBytes, typeof(DeployInfo)) as DeployInfo;
		Deploy(deployInfo);

		if (UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "NetworkDeploy", NetworkSerializer.sClass(deployInfo, typeof(DeployInfo)));
		}
	}



	public virtual void QueueRemoteRPC(RemoteRPCInfo remoteRPCInfo)
	{
		if (UDPManager.isServer == false)
		{
			NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "ExecuteRemoteRPC", NetworkSerializer.sClass(remoteRPCInfo, typeof(RemoteRPCInfo)));
		}
		else
		if (UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "ExecuteRemoteRPC", NetworkSerializer.sClass(remoteRPCInfo, typeof(RemoteRPCInfo)));
		}
	}

	// The remote RPCs a client sends (QueueRemoteRPC on a client): the server runs no other name a client gives.
	static readonly string[] clientRemoteRPCNames = { "BroadcastUse", "NetworkPlayFireEffect", "OnClientDamage", "OnSlowPlayer", "ServerDeconstruct", "TellTargeterToEngage" };

	public virtual void ExecuteRemoteRPC(byte[] remoteRPCInfoBytes)
	{
		RemoteRPCInfo rPCInfo = NetworkSerializer.dClass(remoteRPCInfoBytes, typeof(RemoteRPCInfo)) as RemoteRPCInfo;
		if (UDPManager.isServer == true && System.Array.IndexOf(clientRemoteRPCNames, rPCInfo.methodName) < 0)
		{
			Debug.LogError("Remote RPC with a name no client sends, discard RPC " + rPCInfo.methodName);
			return;
		}

		for (int i = 0; i < activeDeployables.Count; i++)
		{
			if (activeDeployables[i].id == rPCInfo.targetId)
			{
				if (activeDeployables[i] == null)
				{
					Debug.Log("Active deployable missing, likely destroyed, ignore");
				}
				else
				if (rPCInfo.parameterBytes != null && rPCInfo.parameterBytes.Length > 0)
				{
					activeDeployables[i].SendMessage(rPCInfo.methodName, rPCInfo.parameterBytes);
				}
				else
				{
					activeDeployables[i].SendMessage(rPCInfo.methodName);
				}
			}
		}

		if (UDPManager.isServer == true)
		{
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "ExecuteRemoteRPC", remoteRPCInfoBytes);
		}
	}

	public virtual void Deploy(DeployInfo newDeployInfo)
	{
		GameObject spawnedObj = Instantiate(deployablePrefab, newDeployInfo.spawnPos, weaponMgr.playerMgr.aimPivot.rotation) as GameObject;
		Deployable newDeployable = spawnedObj.GetComponent<Deployable>();

		if (activeDeployables == null)
		{
			activeDeployables = new List<Deployable>();
		}

		//---AUDIO---
		AudioSource au = GetComponent<AudioSource>();
		au.Play();
		//---AUDIO---

		activeDeployables.Add(newDeployable);
		newDeployable.SetId(newDeployInfo.id);
		newDeployable.SetTeam(newDeployInfo.team);
		newDeployable.myDeployer = this;

		//no build time for this deployer, or a catch-up copy that stands built
		if (newDeployable.buildTime == 0 || newDeployInfo.skipBuilder)
		{
			newDeployInfo.skipBuilder = true;
		}
		else
		{
			newDeployInfo.skipBuilder = false;
		}

		if (newDeployInfo.skipBuilder == false)
		{
			newDeployable.HideWhileBuilding();
		}
		else
		{
			newDeployable.currentHP = newDeployable.maxHP;
		}
		newDeployable.SetUniqueName(newDeployInfo.uniqueName);

		//---ONLY IF THIS WEAPON BELONGS TO ME---
		//SHOW ON HUD
		if (weaponMgr.playerMgr.isMine)
		{
			newDeployable.hudElement = weaponMgr.playerMgr.hudMgr.AddDeployableElement();
			StartCoroutine(FillHUDHealthBar(newDeployable.hudElement, newDeployable.buildTime));
			newDeployable.hudElement.SetName(newDeployInfo.uniqueName.Substring(newDeployInfo.uniqueName.IndexOf("'")+3));
		}
	}

	private IEnumerator FillHUDHealthBar(DeployableHUDElement hudElement, float duration)
	{
		if (duration == 0)
		{
			hudElement.SetHealth(1);
			yield break;
		}

		float lerper = 0;
		while (lerper < 1)
		{
			hudElement.SetHealth(lerper);
			lerper += Time.deltaTime / duration;

			yield return null;
		}
		yield break;
	}

    public override void SubmitCatchupRPC(int catchupId)
    {
        base.SubmitCatchupRPC(catchupId);
        for (int i = 0; i < activeDeployables.Count; i++)
        {
            DeployInfo catchupDeployInfo = new DeployInfo(activeDeployables[i].transform.position, activeDeployables[i].team, activeDeployables[i].id, activeDeployables[i].uniqueName);
            catchupDeployInfo.skipBuilder = true;
            NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, netSyncer.id, "NetworkDeploy", NetworkSerializer.sClass(catchupDeployInfo, typeof(DeployInfo)));
        }
    }

	public override IEnumerator TakeOut()
	{
		EndPreview();
		isActive = false;
		canFire = false;
		if (weaponMgr == null)
		{
			yield break;
		}
		weaponMgr.EnableRenderers(gameObject);
		EndPreview();

		//---ONLY IF THIS WEAPON BELONGS TO ME---
		if (weaponMgr.playerMgr.isMine)
		{
			//SHOW MY CLIP ON HUD
			weaponMgr.hudMgr.UpdateAmmo(currentClip);
		}


		yield return StartCoroutine(RotationRoutine(takeOutDuration, true));
		isActive = true;
		canFire = true;

		currentDeployerState = DeployerState.idle;
		if (currentClip <= 0)
		{
			OnReload();
		}
	}

	public virtual void PreviewIsFree()
	{
		if (currentDeployerState == DeployerState.previewNotAllowed)
		{
			previewRenderer.material.SetColor("_FresnelColor", previewAllowedColor);
			currentDeployerState = DeployerState.previewAllowed;
		}
	}

	public virtual void PreviewIsObstructed()
	{
		if (currentDeployerState == DeployerState.previewAllowed)
		{
			previewRenderer.material.SetColor("_FresnelColor", previewNotAllowedColor);
			currentDeployerState = DeployerState.previewNotAllowed;
		}
	}

	public override void Update()
	{
		base.Update();
		if (currentDeployerState == DeployerState.previewAllowed || currentDeployerState == DeployerState.previewNotAllowed)
		{
			if (CheckIfOverlap())
			{
				PreviewIsObstructed();
			}
			else
			{
				PreviewIsFree();
			}
		}
	}

	private bool CheckIfOverlap()
	{
		Collider[] hitColliders = Physics.OverlapSphere(barrelT.position, previewRadius);
		string debugString = "Touching: ";
		for (int i = 0; i < hitColliders.Length; i++)
		{
			debugString += hitColliders[i].gameObject.name + ", ";
		}
		if (hitColliders.Length > 0)
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	public virtual void OnDeployableDeath(int deployableId)
	{
		Deployable deadDeployable = null;
		for (int i = 0; i < activeDeployables.Count; i++)
		{
			if (activeDeployables[i].id == deployableId)
			{
				if (activeDeployables[i] == null)
				{
					Debug.Log("Active deployable already destroyed? not good");
				}
				else
				{
					deadDeployable = activeDeployables[i];
				}
			}
		}

		// A death for an id not in the list (one already removed) returns no charge.
		if (deadDeployable == null)
		{
			return;
		}

		activeDeployables.Remove(deadDeployable);
		Destroy(deadDeployable.gameObject);

		currentClip++;
		UpdateAmmo();
	}

	public override void Reinitialize()
	{
		if (activeDeployables != null && activeDeployables.Count > 0)
		{
			for (int i = 0; i < activeDeployables.Count; i++)
			{
				if (weaponMgr.playerMgr.isMine)
				{
					if (activeDeployables[i].hudElement != null)
					{
						weaponMgr.hudMgr.RemoveDeployableElement(activeDeployables[i].hudElement);
					}
				}
				Destroy(activeDeployables[i].gameObject);
			}
		}

		activeDeployables = new List<Deployable>();
		currentClip = clipSize;
	}

	public override void OnDestroy()
	{
		if (activeDeployables != null && activeDeployables.Count > 0)
		{
			Debug.Log("Deployer destroyed with active deployable, owned by " + weaponMgr.playerMgr.netSyncer.owner);
			for (int i = 0; i < activeDeployables.Count; i++)
			{
				if (weaponMgr.playerMgr.isMine)
				{
					if (activeDeployables[i].hudElement != null)
					{
						weaponMgr.hudMgr.RemoveDeployableElement(activeDeployables[i].hudElement);
					}
				}
				Destroy(activeDeployables[i].gameObject);
			}
		}
	}
}
