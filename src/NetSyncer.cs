using UnityEngine;
using ProtoBuf;

/// <summary>
/// Network identity of an object: NetworkTrafficManager routes RPCs and position/rotation updates
/// by id, and owner is the client id that drives it (0 is the server, -1 means nobody; -1 as id
/// means not registered yet). On a player it also announces the owner's own position and
/// rotation to the server.
/// </summary>
public class NetSyncer : MonoBehaviour
{
	public int id = -1;
	public int owner = -1;

	/// <summary>
	/// Important syncers are spawned again for late joiners: the server's catch-up snapshot sends
	/// a SpawnPlayer with their id and owner.
	/// </summary>
	public bool isImportant;

	// Spawn code sent with SpawnPlayer
	[ProtoContract(SkipConstructor = true)]
	public class NetSyncerContainer
	{
		[ProtoMember(1)]
		public int id;
		[ProtoMember(2)]
		public int owner;
	}

	/// <summary>
	/// Sent by MenuManager.SpawnPlayer once id and owner are set and the syncer is registered.
	/// The player prefab is a copy of the local pilot, so copies owned by others are turned into
	/// remote players here.
	/// </summary>
	public void InitializeNetworkPlayer()
	{
		PlayerManager playerMgr = GetComponent<PlayerManager>();
		if (playerMgr == null)
		{
			return;
		}

		isImportant = true;
		playerMgr.netSyncer = this;
		playerMgr.isMine = UDPManager.isServer != true && owner == NetworkTrafficManager.localId;

		if (!playerMgr.isMine && playerMgr.activeNameTag == null)
		{
			playerMgr.Initialize();
		}

		CombatManager.AddPlayer(playerMgr);
	}

	/// <summary>
	/// The owning client queues its player's transform every frame; NetworkTrafficManager keeps
	/// only the latest one per syncer and sends it at its own rate. Players (layer 8) carry the
	/// aim pivot's pitch in w, with the body rotation as Euler angles in x, y, z.
	/// </summary>
	void LateUpdate()
	{
		if (UDPManager.isServer != false || id == -1 || owner == -1 || owner != NetworkTrafficManager.localId)
		{
			return;
		}

		if (gameObject.layer != LayerManager.playerInt)
		{
			return;
		}

		NetworkTrafficManager.QueueLocalPositionUpdate(this, transform.position);

		PlayerManager playerMgr = GetComponent<PlayerManager>();
		float pivot = 0;
		if (playerMgr != null && playerMgr.aimPivot != null)
		{
			pivot = playerMgr.aimPivot.localEulerAngles.x;
		}
		Vector3 euler = transform.rotation.eulerAngles;
		NetworkTrafficManager.QueueLocalRotationUpdate(this, new Quaternion(euler.x, euler.y, euler.z, pivot));
	}
}
