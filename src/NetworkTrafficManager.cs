using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using System.Net.Sockets;
using System.IO;
using System.Xml.Serialization;
using ProtoBuf;

using UdpKit;
using Vectrosity;


public class NetworkTrafficManager : MonoBehaviour
{
	//All network messages, including client to client, are here in the singleton
	public NetSyncer primaryNetSyncer;
	
	public static Snapshot nextSnapshotToSendToServer;
	public static Snapshot nextSnapshotToSendToClients;
	public static Snapshot receivedSnapshot;
	public string buildDate = string.Empty;
	public int sendrate = 20;
	public static int lastNetSyncerAllocated = 0;
	public static List<NetSyncer> netSyncers;
	// Bandwidth tracking variables
	private float durationToTrack = 10.0f;
	private int receivedSequenceIdsBufferSize = 200;
	
	private float updatePingDuration = 3.0f;
	public int packetLossCheckFrequency = 3;
	public float packetLossPercentKickThreshold = 10f/100f; //0-1f
	public static float avgUpload, avgDownload;
	private float trackerTimer;
	private int currentTrackedUpload;
	private int currentTrackedDownload;
	// End
	
	// Closing the gap
	private int ACKbufferSize = 50;
	public List<int> receivedSequenceIds;
	private bool freePassPacketLossUsed;
	private int nextSnapshotIdFromServer;
	private int pendingPieceSequenceId = -1;
	private List<Snapshot> snapshotBacklog;
	private List<Snapshot> failedSnapshotsToResend;
	// End
	
    public static List<ClientInfo> connectedClients;
    private int nextClientId = 1;

    private float networkDeltaTime;
	private float updatePingTimer;
	
	public List<NetSyncer> netSyncersPublic;
	public static List<Snapshot> catchupSnapshotPool;
	
    public static float networkTime = 0;
    public static float networktimeOffset = 0;
    public GameObject[] networkPrefabs;
	
	public static int localId = -1;

    private float packetLossCheckTimer;
    private float timeUpdateTimer;
	
	public MasterServerManager masterServerMgr;
	public static ServerListItem.ServerInfo activeServerInfo;
	
	private int maxPacketRPCsSize = 300;
	private int maxRPCfromBuffer = 6;
	
	public MenuManager menuMgr;
	public static List<RPCUpdate> rpcBuffer;
	// The RPCs a client sends (QueueLocalRPCUpdate and the resend request): the server runs no other name a client gives.
	static readonly HashSet<string> clientRPCNames = new HashSet<string> {
		"AddRemoteExternalAreaImpulseForce", "AdminAttemptToBeginMatch", "AdminAttemptToEndMatch", "AdminAttemptToSaveLog",
		"AdminToggleChallengeMode", "BuyBurstLevelNetwork", "ChangeName", "ClientNameReport", "DbugRelay",
		"DisableBurstNetwork", "EnableBurstNetwork", "ExecuteRemoteRPC", "HaltBurstNetwork", "NetworkAbortCharge",
		"NetworkAnimateLightning", "NetworkBeginCharging", "NetworkChainSphereRoutine", "NetworkChangeLoadout",
		"NetworkChargeBladeExplosion", "NetworkDeploy", "NetworkDisableBeam", "NetworkExplode", "NetworkExplodeProjectile",
		"NetworkFire", "NetworkFireSynchronizedRocket", "NetworkFireToggle", "NetworkGrappleClawHit", "NetworkLightningShot",
		"NetworkNormGravBoost", "NetworkOnReload", "NetworkOrbFire", "NetworkOverheatToSmg", "NetworkResetBlade",
		"NetworkResetTeleportOrb", "NetworkSecondaryExplosion", "NetworkSemiToSmg", "NetworkSetTarget", "NetworkSmgToOverheat",
		"NetworkSmgToSemi", "NetworkSpawnHealEffect", "NetworkStab", "NetworkTeleport", "NetworkTeleportPlayer",
		"NetworkThunderParticles", "NetworkThunderParticlesColor", "NetworkThunderShot", "NetworkZeroGravBoost",
		"OnClientCommunicationEvent", "OnClientDamage", "OnClientDrop", "OnClientEventNotification",
		"OnClientRequestHealPoints", "OnClientRequestResend", "OnClientRequestSpawn", "OnClientRequestTeam",
		"OnClientSpentExp", "OnClientUpdateReadyStatus", "OnFullAutoToggleOff", "OnNetworkSpiderToZeroGrav",
		"OnNetworkZeroGravToNormGrav", "OnNetworkZeroGravToSpider", "OnNewClientTime", "OnSaveLogForBugReport", "OnSpawn",
		"OnThrow", "OnThrusterStatusUpdate", "ReceiveNewInheritancePkg", "ReinitializeWeapons", "RequestPlayerSpawn",
		"ResetGrappleNetwork", "ResetWeapons", "ServerChallengeReset", "SetIsGrounded", "SetIsNotGrounded",
		"SetIsNotGroundedJump", "SetJumpChargeFalse", "SetJumpChargeTrue", "SetLight", "SetSelection", "SubmitTeamChange",
		"UpdateStatusNetwork"
	};
	public UDPManager udpMgr;

    //Server
    private int lookingForACK;
	
	//Client
	private bool hasReceivedCatchupSnapshot;
	private int receivedCatchupId = -200;
	public static bool hasSentname;

	//All
	public static int lastSequenceIdFromServer = -1;
	private int currentSnapshotSequenceId;
	private int snapshotBufferLength = 500;
	private List<Snapshot> snapshotBuffer;
	private List<Snapshot> clientSnapshotsToUnpack;
	
	private int pingBufferSize = 10;
	private List<float>[] pingBuffers;
	private bool highPingCooldown;
	
	public void DbugRelay(byte[] debugLogBytes)
	{
		if(Application.isEditor)
		{
			Debug.Log(NetworkSerializer.dString(debugLogBytes));
		}
		
		if(UDPManager.isServer == true)
		{
			QueueRPCUpdateForClients(0, "DbugRelay", debugLogBytes);
		}
	}
	
	private Quaternion NetQuaternionToQuaternion(NetQuaternion input)
	{
		return new Quaternion(input.x, input.y, input.z, input.w);
	}
	
	private Vector3 NetVector3ToVector3(NetVector3 input)
	{
		return new Vector3(input.x, input.y, input.z);
	}
	
    void ResetStaticVariables()
    {
		connectedClients = new List<ClientInfo>();
		netSyncers = new List<NetSyncer>();
		primaryNetSyncer.id = 0;
		primaryNetSyncer.owner = 0;
    	localId = -1;
		netSyncers.Add(primaryNetSyncer);

		lastNetSyncerAllocated = 0;
		receivedSnapshot = null;
		nextSnapshotToSendToClients = null;
		nextSnapshotToSendToServer = null;
		catchupSnapshotPool = new List<Snapshot>();
		lastSequenceIdFromServer = -1;
		networkTime = 0;
		networktimeOffset = 0;
		hasSentname = false;
		avgUpload = 0;
		avgDownload = 0;
    }

    void Awake()
    {
        rpcBuffer = new List<RPCUpdate>();
		Debug.Log("Arms of Telos is booting up");
		Debug.Log("Arms of Telos Version: " + Sys.buildVersion);
        ResetStaticVariables();
        StartCoroutine(FixedNetworkUpdate());
    }
	
	public static void AddNetSyncer(NetSyncer newNetSyncer)
	{
		if(netSyncers.Contains(newNetSyncer))
		{
			return;
		}
		else
		{
			netSyncers.Add(newNetSyncer);
		}
	}
	
	public static void RemoveNetSyncer(NetSyncer netSyncerToRemove)
	{
		netSyncers.Remove(netSyncerToRemove);
	}

    void TrackBandwidth(bool isUpload, int size)
    {
        if (isUpload)
        {
        	currentTrackedUpload += size;
        }
        else
        {
        	currentTrackedDownload += size;
        }
    }

    void UpdateBandwidthTracker(float deltaTime)
    {
        trackerTimer += Time.deltaTime;

       
        if (trackerTimer > durationToTrack)
        {
		    avgUpload = Mathf.Floor(currentTrackedUpload/durationToTrack/1024f*8f);
		    avgDownload = Mathf.Floor(currentTrackedDownload/durationToTrack/1024f*8f);

	
	        trackerTimer = 0;
	        currentTrackedUpload = 0;
	        currentTrackedDownload = 0;
        }
    }

    public void ReceiveSnapshot(object newSnapshotObj, UdpConnection udpConnection)
    {
		Snapshot newSnapshot = (Snapshot)newSnapshotObj;
		
		if(UDPManager.isServer == false)
		{
			if(newSnapshot.sequenceId == receivedCatchupId)
			{
				ReceiveServerSnapshot(newSnapshot);
				return;
			}
			
			if(newSnapshot.sequenceId == pendingPieceSequenceId)
			{
				ReceiveSnapshotPiece(newSnapshot);
				return;
			}
			
			if(nextSnapshotIdFromServer != 0 && newSnapshot.sequenceId < nextSnapshotIdFromServer)
			{
				return;
			}
			networkTime = newSnapshot.timestamp + (newSnapshot.ping/2);
		}
		if(UDPManager.isServer == true)
		{
			if(Sys.buildType == Sys.BuildType.testServer && Dbug._simulatedPacketLoss > 0)
			{
				int packetLossRoll = UnityEngine.Random.Range(0,101);
				
				if(packetLossRoll < Dbug._simulatedPacketLoss)
				{
					Debug.Log("Simulated packet loss " + System.DateTime.Now);
					return;
				}
			}
			
			ReceiveClientSnapshot(newSnapshot, udpConnection);
		}
		else if(UDPManager.isServer == false)
		{
			if(Sys.buildType == Sys.BuildType.testClient)
			{
				if(Dbug._simulatedPacketLoss > 0)
				{
					int packetLossRoll = UnityEngine.Random.Range(0,101);
					
					if(packetLossRoll < Dbug._simulatedPacketLoss)
					{
						return;
					}
				}
			
				if(Dbug._simulatedLatency > 0)
				{
					StartCoroutine(SimulateLatency(newSnapshot, Dbug._simulatedLatency));
					return;
				}
			}

			DecideToProcess(newSnapshot);
		}
    }
	
	private void DecideToProcess(Snapshot newSnapshot)
	{
		if(nextSnapshotIdFromServer != 0)
		{
			if(newSnapshot.sequenceId == nextSnapshotIdFromServer)
			{
				if(snapshotBacklog != null)
				{
					ReceiveServerSnapshot(newSnapshot);

					if(newSnapshot.rpcUpdates != null && newSnapshot.rpcUpdates.Count == maxRPCfromBuffer)
					{
						pendingPieceSequenceId = newSnapshot.sequenceId;
					}

					int currentSequence = 0;

					for (int i = 0; i < snapshotBacklog.Count; i++) 
					{

						if(snapshotBacklog[i].sequenceId == nextSnapshotIdFromServer)
						{
							ReceiveServerSnapshot(snapshotBacklog[i]);
							currentSequence = i + 1;
						}
						else
						{
							InsertResendRequest(nextSnapshotIdFromServer);
							break;
						}
					}
					
					snapshotBacklog.RemoveRange(0,currentSequence);

					if(snapshotBacklog.Count == 0)
					{
						snapshotBacklog = null;
					}
				}
				else
				{
					ReceiveServerSnapshot(newSnapshot);
				}
			}
			else
			{
				if(freePassPacketLossUsed == true)
				{
					if(snapshotBacklog == null)
					{
						InsertResendRequest(nextSnapshotIdFromServer);
						snapshotBacklog = new List<Snapshot>();
						InsertIntoBacklog(newSnapshot);
						ReceiveServerSnapshot(newSnapshot, false);
					}
					else
					{
						InsertIntoBacklog(newSnapshot);
					}
				}
				else
				{
					freePassPacketLossUsed = true;
					ReceiveServerSnapshot(newSnapshot);
				}
			}
		}
		else
		{
			ReceiveServerSnapshot(newSnapshot);
		}
	}
	
	private void InsertIntoBacklog(Snapshot newSnapshot)
	{
		if(newSnapshot.sequenceId < nextSnapshotIdFromServer)
		{
			return;
		}
		
		for (int i = 0; i < snapshotBacklog.Count; i++) 
		{
			if(newSnapshot.sequenceId == snapshotBacklog[i].sequenceId)
			{
				return;
			}
		}
		
		
		
		snapshotBacklog.Add(newSnapshot);
		snapshotBacklog.Sort(delegate(Snapshot x, Snapshot y) {
			return x.sequenceId.CompareTo(y.sequenceId);
		});
	}
	
	private void ReceiveSnapshotPiece(Snapshot piece)
	{
		if(piece.rpcUpdates == null || piece.rpcUpdates.Count < maxRPCfromBuffer)
		{
			pendingPieceSequenceId = -1;
		}
		receivedSnapshot = piece;
		UnpackSnapshotFromServer();
	}
	
	public void OnClientRequestResend(PackageWithHeader pkgWithHeader)
	{
		int resendId = NetworkSerializer.dInt(pkgWithHeader.bytePackage);
		for (int i = 0; i < snapshotBuffer.Count; i++) 
		{
			if(snapshotBuffer[i].sequenceId == resendId)
			{
				List<Snapshot> snapshotsToSend = GetSnapshotList(snapshotBuffer[i]);

				for (int j = 0; j < snapshotsToSend.Count; j++) 
				{
					udpMgr.SendToClient(snapshotsToSend[j], GetClientFromOwner(pkgWithHeader.header.clientId).udpConnection);
				}
				
				return;
			}
		}
		
		Debug.Log("server didn't have snapshot with id: " + resendId);
        Debug.Log("Kicking player for bad connection");
        GetClientFromOwner(pkgWithHeader.header.clientId).udpConnection.Disconnect();
	}

    private IEnumerator SimulateLatency(Snapshot delayedSnapshot, int msDelay)
    {
		float delay = msDelay*0.001f;
        yield return new WaitForSeconds(delay*2);
		DecideToProcess(delayedSnapshot);
    }
	
	private void ReceiveServerSnapshot(Snapshot newSnapshot, bool processRPCs = true)
	{
		if(receivedSequenceIds == null)
		{
			receivedSequenceIds = new List<int>();
		}
		
		receivedSequenceIds.Insert(0, newSnapshot.sequenceId);
		if(receivedSequenceIds.Count > receivedSequenceIdsBufferSize)
		{
			receivedSequenceIds.RemoveAt(receivedSequenceIds.Count -1);
		}

		receivedSnapshot = newSnapshot;
		
		if(localId != -1)
			lastSequenceIdFromServer = newSnapshot.sequenceId;

		UnpackSnapshotFromServer(processRPCs);
		
		if(processRPCs)
		{
			nextSnapshotIdFromServer = newSnapshot.sequenceId +1;
		}
		
	}


    IEnumerator FixedNetworkUpdate()
    {
        float tickWaitTime = 1f / sendrate;
		
        while (true)
        {

			udpMgr.UpdateTick();
			if (UDPManager.isServer == false){ ClientFixedUpdate(); }
            else if (UDPManager.isServer == true){ ServerFixedUpdate(); }
            yield return new WaitForSeconds(tickWaitTime);
        }
    }

    
    public static NetSyncer FindPlayerNetSyncerWithOwner(int netSyncerOwner)
    {
		for (int i = 0; i < netSyncers.Count; i++) 
		{
			if(netSyncerOwner == netSyncers[i].owner && netSyncers[i].gameObject.name.Contains("Player"))
			{
                return netSyncers[i];
            }
        }
        return null;
    }
	
	public static Transform FindNetTransform(int netSyncerId)
	{
		for (int i = 0; i < netSyncers.Count; i++) 
		{
			if(netSyncers[i].id == netSyncerId)
			{
				if(netSyncers[i] != null)
				{
					return netSyncers[i].transform;
				}
				else
				{
					Debug.LogWarning("Found netsyncer is on null object with index " + i);
					netSyncers.RemoveAt(i);
					return null;
				}
			}
		}
		Debug.LogWarning("Did NOT find netsyncer with index: " + netSyncerId);
		return null;
	}
	
	public static int FindNetSyncerId(Transform target)
	{
		for (int i = 0; i < netSyncers.Count; i++) 
		{
			if(netSyncers[i] == null)
				continue;
			
			if(netSyncers[i].transform == null)
				continue;
				
			if(netSyncers[i].transform == target)
			{
				return netSyncers[i].id;
			}
		}
		Debug.LogError("Did NOT find netsyncer id for given transform");
		return -500;
	}
	
	public static NetSyncer FindNetSyncer(int netSyncerId)
	{
		for (int i = 0; i < netSyncers.Count; i++) 
		{
			if(netSyncers[i].id == netSyncerId)
			{
				return netSyncers[i];
			}
		}
		return null;
	}
	
	
	public static byte[] StreamToByteArray(Stream targetStream)
	{
		targetStream.Position = 0;
	    byte[] buffer = new byte[targetStream.Length];
	    int totalBytesCopied = 0;
	    while(totalBytesCopied < targetStream.Length)
	        totalBytesCopied += targetStream.Read(buffer, totalBytesCopied, (int)targetStream.Length - totalBytesCopied); //long can't fit in a int
	    return buffer;
	}
	
	public static Stream ByteArrayToStream(byte[] targetByteArray)
	{
		return new MemoryStream(targetByteArray);
	}
	
	private void InitializeNetworkTime()
	{
		NetSyncer netSync = GetComponent<NetSyncer>();
		
		if(UDPManager.isServer == true)
		{
			Debug.Log("Server networktime initialized");
			networktimeOffset = Time.time;
			networkTime = 0;
			netSync.owner = 0;
		}
	}
	
	private void UpdatePings()
	{
		updatePingTimer += Time.deltaTime;
		
		if(updatePingTimer > updatePingDuration)
		{
			updatePingTimer = 0;

			for (int i = 0; i < connectedClients.Count; i++) 
			{
				connectedClients[i].ping = Network.GetAveragePing(connectedClients[i].networkPlayer);
			}
		}
		
	}

    private void CheckForExcessivePacketLoss()
    {
        packetLossCheckTimer += Time.deltaTime;
        if (packetLossCheckTimer > packetLossCheckFrequency)
        {
            List<int> clientsToKick = new List<int>();

            int checkedSnapshots = sendrate * packetLossCheckFrequency;

            for (int i = 0; i < connectedClients.Count; i++)
            {
                float calculatedPacketLossPercentage = (float)connectedClients[i].packetsLost / (float)checkedSnapshots;

                if (calculatedPacketLossPercentage > packetLossPercentKickThreshold)
                {
                    Debug.Log("Booting " + connectedClients[i].pilotName + " for " + PRIRITIX_Utilities.ConvertFloatToPercent(calculatedPacketLossPercentage) + " packet loss");
                    clientsToKick.Add(i);
                }
                else
                {
                    connectedClients[i].packetsLost = 0;
                }
            }

            for (int i = 0; i < clientsToKick.Count; i++)
            {
                connectedClients[clientsToKick[i]].udpConnection.Disconnect();
            }

            packetLossCheckTimer = 0;
        }
    }

    void Update()
    {
		netSyncersPublic = netSyncers;
		UpdatePings();
		
        if (Sys.buildType == Sys.BuildType.testServer)
        {
            if (UDPManager.isServer == true && Input.GetKey(KeyCode.Space))
            {
                if (Input.GetKeyDown(KeyCode.UpArrow))
                {
                    Dbug._simulatedPacketLoss += 5;
                    Dbug._simulatedPacketLoss = Mathf.Clamp(Dbug._simulatedPacketLoss, 0, 100);
                    Debug.Log("Simulated packet loss: " + Dbug._simulatedPacketLoss + "%");

                }

                if (Input.GetKeyDown(KeyCode.DownArrow))
                {
                    Dbug._simulatedPacketLoss -= 5;
                    Dbug._simulatedPacketLoss = Mathf.Clamp(Dbug._simulatedPacketLoss, 0, 100);
					Debug.Log("Simulated packet loss: " + Dbug._simulatedPacketLoss + "%");
                }
            }
        }

        if(UDPManager.isServer == true)
            CheckForExcessivePacketLoss();

        UpdateBandwidthTracker(Time.deltaTime);
        UpdateNetworkTime();
    }

    void UpdateNetworkTime()
    {
        networkTime = Time.time - networktimeOffset;
        timeUpdateTimer += Time.deltaTime;
    }

    int GetClientIndexByNetworkPlayer(UdpConnection requestedNetworkPlayer)
    {
        int index = -1;

        for (int i = 0; i < connectedClients.Count; i++)
        {
            if (requestedNetworkPlayer == connectedClients[i].udpConnection)
            {
                index = connectedClients[i].id;
            }
        }

        return index;
    }


    int GetClientIndexByUdpConnection(UdpConnection requestedNetworkPlayer)
    {
        int index = -1;

        for (int i = 0; i < connectedClients.Count; i++)
        {
            if (requestedNetworkPlayer == connectedClients[i].udpConnection)
            {
                index = connectedClients[i].id;
            }
        }

        return index;
    }

    void SetDeltaTimeUdp(byte[] serverTimeBytes, float serverTimestamp)
    {
    }


    void SetOwnerIdUdp(byte[] myOwnerIdBytes)
    {
        int newClientId = NetworkSerializer.dInt(myOwnerIdBytes);
        Debug.Log("SETTING local id to " + newClientId);

        NetSyncer netSync = GetComponent<NetSyncer>();
        netSync.owner = newClientId;
        localId = newClientId;
    }

    public void OnUdpServerInitialized()
    {

        if (UDPManager.isServer == true)
        {
            menuMgr.isConnected = true;
            menuMgr.status = "Server started";
            InitializeNetworkTime();

            menuMgr.combatMgr.OnServerStarted();


            activeServerInfo = new ServerListItem.ServerInfo(ConfigManager.ReadString("Server", "ServerName"), ConfigManager.ReadString("Server", "IP"), ConfigManager.ReadString("Server", "Port"), udpMgr.clients.Count, false);

			Debug.Log("preparing to register server with port " + activeServerInfo.externalPort);
            if (ConfigManager.ReadBool("Server", "LAN"))
            {
				menuMgr.lanBroadcaster.StartAnnounceBroadCasting();
            }
            else
            {
                if (Sys.buildType == Sys.BuildType.testClient || Application.isEditor)
                {
					Debug.Log("Test server, not registering with master server");
                }
                else
                {
					if(activeServerInfo.externalIP == "0.0.0.0")
					{
						StartCoroutine(RegisterWithPublicIP());
					}
					else
					{
						masterServerMgr.RegisterWithMasterServer(activeServerInfo);
					}
                }
            }
        }
    }
	
	IEnumerator RegisterWithPublicIP()
	{
		WWW ipFetchWWW = new WWW("http://checkip.dyndns.org");
		
		if(ipFetchWWW == null)
		{
			yield break;
		}
		
		yield return ipFetchWWW;
		string myIpString = ipFetchWWW.text;   
		myIpString = myIpString.Substring(myIpString.IndexOf(":") + 1);
		myIpString = myIpString.Substring(0,myIpString.IndexOf("<"));

		activeServerInfo.externalIP = myIpString;
		
		masterServerMgr.RegisterWithMasterServer(activeServerInfo);
	}
	
	void OnDestroy()
	{
		masterServerMgr.OnDisconnectServer();
	}

	public void OnUdpConnectedToServer()
	{
		menuMgr.OnUdpConnectedToServer();
	}

    public static void QueueLocalPositionUpdate(NetSyncer target, Vector3 newPosition)
    {
        if (UDPManager.isServer == true)
        {
            Debug.LogError("SERVER TRYING TO SEND CLIENT POS UPDATE");
            return;
        }

        if (target == null)
        {
            if(hasSentname)
            {
                Debug.LogWarning("Target for local position update is null");
            }
            return;
        }

        if (nextSnapshotToSendToServer == null)
        {
            nextSnapshotToSendToServer = new Snapshot();
        }
        if (nextSnapshotToSendToServer.positionUpdates == null)
        {
            nextSnapshotToSendToServer.positionUpdates = new List<PositionUpdate>();
        }

        int existingPosUpdateIndex = -1;

        //Check for ones we've built upon
        for (int i = 0; i < nextSnapshotToSendToServer.positionUpdates.Count; i++)
        {
            if (target.id == nextSnapshotToSendToServer.positionUpdates[i].netSyncerId)
            {
                existingPosUpdateIndex = i;
            }
        }

        if (existingPosUpdateIndex == -1)
        {
            if (nextSnapshotToSendToServer == null)
            {
                Debug.LogWarning("nextSnapshotToSendToServer for position update is null");
                return;
            }
            PositionUpdate newPosUpdate = new PositionUpdate(target.id, newPosition);
            if (newPosUpdate == null)
            {
                Debug.LogWarning("newPosUpdate for position update is null");
            }
            nextSnapshotToSendToServer.positionUpdates.Add(newPosUpdate);
        }
        else
        {
            nextSnapshotToSendToServer.positionUpdates[existingPosUpdateIndex] = new PositionUpdate(target.id, newPosition);
        }
    }

    public static void QueueLocalRotationUpdate(NetSyncer target, Quaternion newRotation)
    {
        if (UDPManager.isServer == true)
        {
            Debug.LogError("SERVER TRYING TO SEND CLIENT ROT UPDATE");
            return;
        }

        if (target == null)
        {
            return;
        }


        if (nextSnapshotToSendToServer == null)
        {
            nextSnapshotToSendToServer = new Snapshot();
        }
        if (nextSnapshotToSendToServer.rotationUpdates == null)
        {
            nextSnapshotToSendToServer.rotationUpdates = new List<RotationUpdate>();
        }

        int existingRotUpdateIndex = -1;

        //Check for ones we've built upon
        for (int i = 0; i < nextSnapshotToSendToServer.rotationUpdates.Count; i++)
        {
            if (target.id == nextSnapshotToSendToServer.rotationUpdates[i].netSyncerId)
            {
                existingRotUpdateIndex = i;
            }
        }

        if (existingRotUpdateIndex == -1)
        {
            nextSnapshotToSendToServer.rotationUpdates.Add(new RotationUpdate(target.id, newRotation));
        }
        else
        {
            nextSnapshotToSendToServer.rotationUpdates[existingRotUpdateIndex] = new RotationUpdate(target.id, newRotation);
        }
    }

    public static void QueueLocalRPCUpdate(int netSyncerId, string rpcName)
    {
        if (UDPManager.isServer == true)
        {
            Debug.LogError("QueueLocalRPCUpdate run on server for " + rpcName);
            return;
        }

        if (nextSnapshotToSendToServer == null)
        {
            nextSnapshotToSendToServer = new Snapshot();
        }
        if (nextSnapshotToSendToServer.rpcUpdates == null)
        {
            nextSnapshotToSendToServer.rpcUpdates = new List<RPCUpdate>();
        }

        rpcBuffer.Add(new RPCUpdate(netSyncerId, rpcName));
    }


    public static void QueueLocalRPCUpdate(int netSyncerId, string rpcName, byte[] rpcParams)
    {
        if (UDPManager.isServer == true)
        {
            Debug.LogError("QueueLocalRPCUpdate run on server for " + rpcName);
            return;
        }

        if (nextSnapshotToSendToServer == null)
        {
            nextSnapshotToSendToServer = new Snapshot();
        }
        if (nextSnapshotToSendToServer.rpcUpdates == null)
        {
            nextSnapshotToSendToServer.rpcUpdates = new List<RPCUpdate>();
        }

        rpcBuffer.Add(new RPCUpdate(netSyncerId, rpcName, rpcParams));
    }


    public static void QueueLocalRPCUpdate(int netSyncerId, string rpcName, bool shouldIncludeHeader)
    {
        if (UDPManager.isServer == true)
        {
            Debug.LogError("QueueLocalRPCUpdate run on server for " + rpcName);
            return;
        }

        if (nextSnapshotToSendToServer == null)
        {
            nextSnapshotToSendToServer = new Snapshot();
        }
        if (nextSnapshotToSendToServer.rpcUpdates == null)
        {
            nextSnapshotToSendToServer.rpcUpdates = new List<RPCUpdate>();
        }

        rpcBuffer.Add(new RPCUpdate(netSyncerId, rpcName, shouldIncludeHeader));
    }

    public static void QueueLocalRPCUpdate(int netSyncerId, string rpcName, byte[] rpcParams, bool shouldIncludeHeader)
    {
        if (UDPManager.isServer == true)
        {
            Debug.LogError("QueueLocalRPCUpdate run on server for " + rpcName);
            return;
        }

        if (nextSnapshotToSendToServer == null)
        {
            nextSnapshotToSendToServer = new Snapshot();
        }
        if (nextSnapshotToSendToServer.rpcUpdates == null)
        {
            nextSnapshotToSendToServer.rpcUpdates = new List<RPCUpdate>();
        }

        rpcBuffer.Add(new RPCUpdate(netSyncerId, rpcName, rpcParams, shouldIncludeHeader));
    }

    public static void QueueLocalPositionUpdateForClients(NetSyncer target, Vector3 newPosition)
    {
        if (UDPManager.isServer != true)
        {
            Debug.LogError("QueueLocalPositionUpdateForClients run on client");
            return;
        }

        if (target == null)
        {
            Debug.LogWarning("Target for position update is null");
            return;
        }

        if (nextSnapshotToSendToClients == null)
        {
            nextSnapshotToSendToClients = new Snapshot();
        }
        if (nextSnapshotToSendToClients.positionUpdates == null)
        {
            nextSnapshotToSendToClients.positionUpdates = new List<PositionUpdate>();
        }

        int existingPosUpdateIndex = -1;

        for (int i = 0; i < nextSnapshotToSendToClients.positionUpdates.Count; i++)
        {
            if (target.id == nextSnapshotToSendToClients.positionUpdates[i].netSyncerId)
            {
                existingPosUpdateIndex = i;
            }
        }

        if (existingPosUpdateIndex == -1)
        {
            if (nextSnapshotToSendToClients == null)
            {
                Debug.LogWarning("nextSnapshotToSendToServer for position update is null");
            }
            if (nextSnapshotToSendToClients.positionUpdates == null)
            {
                Debug.LogWarning("positionUpdates for position update is null");
            }
            PositionUpdate newPosUpdate = new PositionUpdate(target.id, newPosition);
            if (newPosUpdate == null)
            {
                Debug.LogWarning("newPosUpdate for position update is null");
            }
            nextSnapshotToSendToClients.positionUpdates.Add(newPosUpdate);
        }
        else
        {
            nextSnapshotToSendToClients.positionUpdates[existingPosUpdateIndex] = new PositionUpdate(target.id, newPosition);
        }
    }

    public static void QueueRPCUpdateForClients(int netSyncerId, string rpcName)
    {
        if (UDPManager.isServer != true)
        {
            Debug.LogError("QueueRPCUpdateForClients run on client for " + rpcName);
            return;
        }

        if (nextSnapshotToSendToClients == null)
        {
            nextSnapshotToSendToClients = new Snapshot();
        }
        if (nextSnapshotToSendToClients.rpcUpdates == null)
        {
            nextSnapshotToSendToClients.rpcUpdates = new List<RPCUpdate>();
        }

        rpcBuffer.Add(new RPCUpdate(netSyncerId, rpcName));
    }

    public static void QueueRPCUpdateForClients(int netSyncerId, string rpcName, byte[] rpcParams)
    {
        if (UDPManager.isServer != true)
        {
            Debug.LogError("QueueRPCUpdateForClients run on client for " + rpcName);
            return;
        }

        if (nextSnapshotToSendToClients == null)
        {
            nextSnapshotToSendToClients = new Snapshot();
        }
        if (nextSnapshotToSendToClients.rpcUpdates == null)
        {
            nextSnapshotToSendToClients.rpcUpdates = new List<RPCUpdate>();
        }

        rpcBuffer.Add(new RPCUpdate(netSyncerId, rpcName, rpcParams));
    }


    void SendUpdateToServer()
    {
        if (UDPManager.isServer == true)
        {
            Debug.LogError("THis is the server, we shouldn't be sending anything to the server!");
            Debug.Break();
        }

        nextSnapshotToSendToServer.timestamp = networkTime;
        nextSnapshotToSendToServer.sequenceId = lastSequenceIdFromServer;
        nextSnapshotToSendToServer.ACKs = new List<bool>();
        for (int i = 0; i < ACKbufferSize; i++)
        {
        	int desiredACK = lastSequenceIdFromServer - i;

        	if(receivedSequenceIds.Count - 1 < i)
        	{
        		nextSnapshotToSendToServer.ACKs.Add(true);
        	}
        	else if(receivedSequenceIds.Contains(desiredACK))
        	{
        		nextSnapshotToSendToServer.ACKs.Add(true);
        	}
        	else
        	{
        		nextSnapshotToSendToServer.ACKs.Add(false);
        	}
        }

        if(nextSnapshotToSendToServer.rpcUpdates == null)
            nextSnapshotToSendToServer.rpcUpdates = new List<RPCUpdate>();


        //Insert resend request
        if(snapshotBacklog != null)
        {
        	InsertResendRequest(nextSnapshotIdFromServer);
        }

        int amountOfRPcsToAdd = GetRPCCountBySize();

        for (int i = 0; i < amountOfRPcsToAdd; i++)
        {
            nextSnapshotToSendToServer.rpcUpdates.Add(rpcBuffer[i]);
        }

        rpcBuffer.RemoveRange(0,amountOfRPcsToAdd);

        
        AddSnapshotToBuffer(nextSnapshotToSendToServer);
        udpMgr.SendToServer(nextSnapshotToSendToServer);
        nextSnapshotToSendToServer = null;
    }
    
    private void InsertResendRequest(int resendId)
    {
    	RPCUpdate resendRequest = new RPCUpdate(0, "OnClientRequestResend", NetworkSerializer.sInt(resendId), true);
        bool alreadyScheduled = false;
    	for (int i = 0; i < rpcBuffer.Count; i++)
        {
            if (rpcBuffer[i].rpcName == "OnClientRequestResend" && resendId == NetworkSerializer.dInt(rpcBuffer[i].rpcParams))
            {
                alreadyScheduled = true;
            }
        }
        //Don't schedule more than one resend for the same snapshot
        if (!alreadyScheduled)
        {
            rpcBuffer.Insert(0, resendRequest);
        }
    }

    void UnpackSnapshotFromServer(bool processRPCs = true)
    {
        if (receivedSnapshot == null)
        {
            return;
        }

		//RPCs
        if (processRPCs && receivedSnapshot.rpcUpdates != null)
        {
            for (int i = 0; i < receivedSnapshot.rpcUpdates.Count; i++)
            {
                Transform target = FindNetTransform(receivedSnapshot.rpcUpdates[i].netSyncerId);
                if (target == null)
                {
                    Debug.Log("Couldn't find target for " + receivedSnapshot.rpcUpdates[i].rpcName + " with id " + receivedSnapshot.rpcUpdates[i].netSyncerId);
                }
				else if (receivedSnapshot.rpcUpdates[i].rpcParams == null)
                {
                    target.gameObject.SendMessage(receivedSnapshot.rpcUpdates[i].rpcName, SendMessageOptions.RequireReceiver);
                }
                else
                {
                    target.gameObject.SendMessage(receivedSnapshot.rpcUpdates[i].rpcName, receivedSnapshot.rpcUpdates[i].rpcParams, SendMessageOptions.RequireReceiver);
                }
            }
        }
		
		if(receivedSnapshot.sequenceId < nextSnapshotIdFromServer)
		{
			receivedSnapshot = null;
			return;
		}
		
        //Position updates
        if (receivedSnapshot.positionUpdates != null)
        {
            for (int i = 0; i < receivedSnapshot.positionUpdates.Count; i++)
            {
                Vector3 receivedPosition = NetVector3ToVector3(receivedSnapshot.positionUpdates[i].position);
                Transform target = FindNetTransform(receivedSnapshot.positionUpdates[i].netSyncerId);
                if (target != null)
                {
                    if (FindNetSyncer(receivedSnapshot.positionUpdates[i].netSyncerId).owner != localId)
                    {
                        target.gameObject.SendMessage("UpdateNetworkPosition", receivedPosition);
                    }
                    else if (target.gameObject.name != "Player")
                    {
                        Debug.Log("ignoring pos update for " + target.gameObject.name);
                    }
                }
                else
                {
                    Debug.Log("Cannot find transform from " + receivedSnapshot.positionUpdates[i].netSyncerId);

                }
            }
        }

        //Rotation updates
        if (receivedSnapshot.rotationUpdates != null)
        {
            for (int i = 0; i < receivedSnapshot.rotationUpdates.Count; i++)
            {
                Quaternion receivedRotation = NetQuaternionToQuaternion(receivedSnapshot.rotationUpdates[i].rotation);
                Transform target = FindNetTransform(receivedSnapshot.rotationUpdates[i].netSyncerId);
                if (target != null)
                {
                    if (FindNetSyncer(receivedSnapshot.rotationUpdates[i].netSyncerId).owner != localId)
                    {
                        if(target.gameObject.layer == LayerManager.playerInt)
                        {
                            target.rotation = Quaternion.Euler(receivedRotation.x, receivedRotation.y, receivedRotation.z);
                            target.gameObject.SendMessage("UpdatePivot", receivedRotation.w);
                        }
                        else
                        {
                            target.rotation = receivedRotation;
                        }
                        target.gameObject.SendMessage("UpdateNetworkRotation");
                    }
                }
                else
                {
                    Debug.Log("Cannot find transform from " + receivedSnapshot.rotationUpdates[i].netSyncerId);

                }
            }
        }

		
        receivedSnapshot = null;
    }


    void ClientFixedUpdate()
    {
        if (UDPManager.isServer == false)
        {
            if (nextSnapshotToSendToServer == null)
            {
                nextSnapshotToSendToServer = new Snapshot();
            }

            SendUpdateToServer();
        }
    }

    public static int GetNetSyncerId()
    {
        lastNetSyncerAllocated++;
        return lastNetSyncerAllocated;
    }
	
	//Find a client by net player ID
	public static ClientInfo GetClientFromOwner(int targetOwner)
	{
        for (int i = 0; i < connectedClients.Count; i++)
        {
			if(targetOwner == connectedClients[i].id)
			{
				return connectedClients[i];
			}
		}
		return null;
	}

    public int GetNewClientId()
    {
        int newId = nextClientId;
        nextClientId++;
        return newId;
    }
	
	public static void ResetScores()
	{
		for (int i = 0; i < connectedClients.Count; i++) 
		{
			connectedClients[i].ResetScore();
		}
	}
	
	public static ClientInfo FindClientWithNetworkPlayer(UdpConnection targetNetworkPlayer)
	{
		for (int i = 0; i < connectedClients.Count; i++) 
		{
			if(targetNetworkPlayer == connectedClients[i].udpConnection)
			{
				return connectedClients[i];
			}
		}
		return null;
	}

    void OnApplicationQuit()
    {
        if (Application.isEditor)
        {
            for (int i = 0; i < connectedClients.Count; i++)
            {
                connectedClients[0].udpConnection.Disconnect();
            }
        }
    }

    public void OnUdpPlayerConnected(UdpConnection targetPlayer)
    {
        if (UDPManager.isServer == true)
        {
            //If we don't cool down here, we're going to overflow the server
            StartCoroutine(HighPingCooldown());
            Debug.Log("OnUdpPlayerConnected ran on server");
            connectedClients.Add(new ClientInfo(targetPlayer, GetNewClientId()));
			
			activeServerInfo.playerCount = udpMgr.clients.Count;
			if(!ConfigManager.ReadBool("Server", "LAN"))
			{
                masterServerMgr.OnPlayerCountUpdate();
			}

			int netSyncerId = GetNetSyncerId();
			int destroyIdX = GetNetSyncerId();
			int destroyIdY = GetNetSyncerId();
			int destroyIdZ = GetNetSyncerId();
			int destroyIdRoll = GetNetSyncerId();
			
			NetSyncer.NetSyncerContainer newPlayerContainer = new NetSyncer.NetSyncerContainer();
			
			newPlayerContainer.id = netSyncerId;
			newPlayerContainer.owner = GetClientIndexByNetworkPlayer(targetPlayer);
			
			//Serialize spawn code
			Stream memoryStream = new MemoryStream();
			Serializer.Serialize<NetSyncer.NetSyncerContainer>(memoryStream, newPlayerContainer);
			byte[] newPlayerSerializationBytes = StreamToByteArray(memoryStream);

            if (nextSnapshotToSendToClients == null)
            {
                nextSnapshotToSendToClients = new Snapshot();
            }
            if (nextSnapshotToSendToClients.rpcUpdates == null)
            {
                nextSnapshotToSendToClients.rpcUpdates = new List<RPCUpdate>();
            }

            rpcBuffer.Add(new RPCUpdate(0, "SpawnPlayer", newPlayerSerializationBytes));
			gameObject.SendMessage("SpawnPlayer", newPlayerSerializationBytes, SendMessageOptions.RequireReceiver); //Spawn locally
        }
    }

    public void OnUdpPlayerDisconnected(UdpConnection targetPlayer)
    {
        if (UDPManager.isServer == true)
        {
            string name = FindClientWithNetworkPlayer(targetPlayer).pilotName;
			if(name != string.Empty && name.ToLower() != "null")
            QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString(name + " DISCONNECTED"));
			
			
			
			int checkingOwner = GetClientIndexByNetworkPlayer(targetPlayer);
			
			for (int i = 0; i < netSyncers.Count; i++) 
			{
				if(netSyncers[i].owner == checkingOwner)
				{
					menuMgr.TellClientsToDestroy(netSyncers[i].id);
				}
			}
			
			
			CleanUpAfterPlayer(FindClientWithNetworkPlayer(targetPlayer));
			menuMgr.UpdateScores();
        }
    }
	
	/// <summary>
	/// Removes all references of a disconnecting player, including their netsyncer and clientinfo.
	/// </summary>
	/// <param name="targetPlayer">The ClientInfo of the player being disconencted.</param>
	private void CleanUpAfterPlayer(ClientInfo targetPlayer)
	{
		if(targetPlayer == null)
		{
			Debug.Log("Was given null ClientInfo");
			return;
		}
		
		int ownerToCheck = GetClientIndexByNetworkPlayer(targetPlayer.udpConnection);
		netSyncers.RemoveAll(syncer => syncer.owner == ownerToCheck);

        connectedClients.Remove(targetPlayer);
	}

    int GetRPCCountBySize()
    {
        int bufferSize = 0;
        int rpcsCounted = 0;
        int failSafe = 0;

        while (bufferSize < maxPacketRPCsSize && failSafe < rpcBuffer.Count)
        {
            byte[] rpcBytes = NetworkSerializer.sClass(rpcBuffer[failSafe], typeof(Snapshot));
            bufferSize += rpcBytes.Length;
			if(bufferSize < maxPacketRPCsSize)
			{
				rpcsCounted++;
			}
			else
			{
				bufferSize -= rpcBytes.Length;
				
				bufferSize += rpcBytes.Length;
			}
            failSafe++;
        }

        //Snippet to break up large snapshots
        if (rpcBuffer.Count > 0 && rpcsCounted == 0)
        {
            rpcsCounted = 1;
            LogManager.SendReport("Snapshot too big: " + rpcBuffer[0].rpcName);
        }

        return rpcsCounted;
    }

    void SendUpdateToClients()
    {
        currentSnapshotSequenceId++;
        nextSnapshotToSendToClients.timestamp = networkTime;
        nextSnapshotToSendToClients.sequenceId = currentSnapshotSequenceId;

        int amountOfRPcsToAdd = GetRPCCountBySize();

        for (int i = 0; i < amountOfRPcsToAdd; i++)
        {
            nextSnapshotToSendToClients.rpcUpdates.Add(rpcBuffer[i]);
        }

        rpcBuffer.RemoveRange(0, amountOfRPcsToAdd);

        AddSnapshotToBuffer(nextSnapshotToSendToClients);

        for (int i = 0; i < udpMgr.clients.Count; i++)
        {
            ClientInfo targetClient = FindClientWithNetworkPlayer(udpMgr.clients[i]);

            int lastClientAck = targetClient.lastSnapshotConfirmed;

            Snapshot snapToSend;
            if (lastClientAck == currentSnapshotSequenceId - 1)
            {
                snapToSend = new Snapshot(nextSnapshotToSendToClients);
            }
            else
            {
                if (lastClientAck == -1)
                {
                    Snapshot catchupSnapshot = GenerateCatchupSnapshot();

                    int newClientIndex = GetClientIndexByNetworkPlayer(udpMgr.clients[i]);
                    catchupSnapshot.rpcUpdates.Insert(0, new RPCUpdate(0, "SetOwnerIdUdp", NetworkSerializer.sInt(newClientIndex)));
                    catchupSnapshot.rpcUpdates.Insert(0, new RPCUpdate(0, "CheckVersion", NetworkSerializer.sString(Sys.buildVersion.ToString())));
                    FindClientWithNetworkPlayer(udpMgr.clients[i]).lastSnapshotConfirmed = -2;

                    catchupSnapshot.ping = FindClientWithNetworkPlayer(udpMgr.clients[i]).ping;

                    catchupSnapshot.ACKs = new List<bool>();
					
					if(targetClient.returnedSequenceIds == null)
					{
						targetClient.returnedSequenceIds = new List<int>();
					}
					
					for (int k = 0; k < ACKbufferSize; k++)
					{
						int desiredACK = lastClientAck - k;
						
						if(targetClient.returnedSequenceIds.Count - 1 < k)
						{
							catchupSnapshot.ACKs.Add(true);
						}
						else if(targetClient.returnedSequenceIds.Contains(desiredACK))
						{
							catchupSnapshot.ACKs.Add(true);
						}
						else
						{
							catchupSnapshot.ACKs.Add(false);
						}
					}
					
					
                    List<Snapshot> snapshotsToSend = GetSnapshotList(catchupSnapshot);

                    for (int j = 0; j < snapshotsToSend.Count; j++)
                    {
                        snapshotsToSend[j].isCatchup = true;
                        udpMgr.SendToClient(snapshotsToSend[j], udpMgr.clients[i]);
                    }

                    //Skip to next ClientInfo
                    continue;
                }
                else
                {
                    snapToSend = BuildUpdateSnapshot(lastClientAck);
                }
            }

            snapToSend.ping = FindClientWithNetworkPlayer(udpMgr.clients[i]).ping;

            snapToSend.ACKs = new List<bool>();
			
			if(targetClient.returnedSequenceIds == null)
			{
				targetClient.returnedSequenceIds = new List<int>();
			}
			
			for (int k = 0; k < ACKbufferSize; k++)
			{
				int desiredACK = lastClientAck - k;
				
				if(targetClient.returnedSequenceIds.Count - 1 < k)
				{
					snapToSend.ACKs.Add(true);
				}
				else if(targetClient.returnedSequenceIds.Contains(desiredACK))
				{
					snapToSend.ACKs.Add(true);
				}
				else
				{
					snapToSend.ACKs.Add(false);
				}
			}
			
            udpMgr.SendToClient(snapToSend, udpMgr.clients[i]);

        }

        nextSnapshotToSendToClients = null;
    }
	
	/// <summary>
	/// This function runs when the snapshot can't make it through MTU
	/// </summary>
	public void OnCatchupFailed(object newSnapshotObj, UdpConnection udpConnection)
	{
		Snapshot newSnapshot = (Snapshot)newSnapshotObj;
		if(UDPManager.isServer == true)
		{
			int clientIndex = connectedClients.IndexOf(FindClientWithNetworkPlayer(udpConnection));
			
			if(clientIndex == -1 || clientIndex > connectedClients.Count -1)
			{
				Dbug.LogError("Caught bad index " + clientIndex);
				return;
			}
			
			if(newSnapshot.isCatchup)
			{
				udpMgr.SendToClient(newSnapshot, udpConnection);
				Debug.Log("Resent catchup snapshot to " + udpConnection.RemoteEndPoint.Address);
			}
			
			connectedClients[clientIndex].packetsLost++;
		}
		else if(UDPManager.isServer == false)
		{
			udpMgr.SendToServer(newSnapshot);
			Debug.Log("Resent failed packet to server");
		}
	}
	
	/// <summary>
	/// Takes a snapshot and breaks it up into smaller pieces if it is too big, and returns them in sequential order
	/// </summary>
	/// <returns>The snapshot list.</returns>
	/// <param name="originalSnapshot">Original snapshot.</param>
	private List<Snapshot> GetSnapshotList(Snapshot originalSnapshot)
	{
		int maxAmountPerChunk = maxRPCfromBuffer;
		
		List<Snapshot> orderedSnapshots = new List<Snapshot>();
		
		if (originalSnapshot.rpcUpdates != null && originalSnapshot.rpcUpdates.Count > maxAmountPerChunk)
        {
			List<RPCUpdate> bufferCopy = new List<RPCUpdate>(originalSnapshot.rpcUpdates);
			int numberOfSnapshots = Mathf.CeilToInt(originalSnapshot.rpcUpdates.Count/maxAmountPerChunk) + 1;
			for (int i = 0; i < numberOfSnapshots; i++) 
			{
				if(i == 0)
				{
					//Keep the original snapshot which keeps its positions  updates
					originalSnapshot.rpcUpdates = new List<RPCUpdate>();
					for (int j = 0; j < maxAmountPerChunk; j++) 
					{
						originalSnapshot.rpcUpdates.Add(bufferCopy[0]);
						bufferCopy.RemoveAt(0);
					}
				}
				else
				{
					Snapshot newPiece = new Snapshot(originalSnapshot);
					newPiece.positionUpdates = new List<PositionUpdate>();
					newPiece.rotationUpdates = new List<RotationUpdate>();
					newPiece.rpcUpdates = new List<RPCUpdate>();
					int amountToProcess = Mathf.Min(maxAmountPerChunk, bufferCopy.Count);
					for (int j = 0; j < amountToProcess; j++) 
					{
						newPiece.rpcUpdates.Add(bufferCopy[0]);
						bufferCopy.RemoveAt(0);
					}
					
					orderedSnapshots.Add(newPiece);
				}
			}
        }
		
		orderedSnapshots.Insert(0,originalSnapshot); //Stick in the first snapshot that must contain position updates
		return orderedSnapshots;
	}
	
	public void CheckVersion(byte[] versionBytes)
	{
		System.Version recvdVersion = new System.Version(NetworkSerializer.dString(versionBytes));
		
		if(!PRIRITIX_Utilities.CheckIfUpToDate(Sys.buildVersion, recvdVersion, false))
		{
			if(Application.isEditor)
			{
				return;
			}
			Debug.Log("Outdated client, disconnecting");
			udpMgr.Disconnect();
		}
	}
	
	private Snapshot BuildUpdateSnapshot(int lastACK)
	{
		return new Snapshot(nextSnapshotToSendToClients);
	}

    private Snapshot GenerateDeltaSnapshot(List<Snapshot> deltaBuffer)
    {
        return nextSnapshotToSendToClients;
    }

    public static void QueueRPCUpdateForCatchupSnapshot(int catchupId, int netSyncerId, string rpcName)
    {
        if (catchupSnapshotPool[catchupId].rpcUpdates == null)
        {
            catchupSnapshotPool[catchupId].rpcUpdates = new List<RPCUpdate>();
        }

        catchupSnapshotPool[catchupId].rpcUpdates.Add(new RPCUpdate(netSyncerId, rpcName));
    }

    public static void QueueRPCUpdateForCatchupSnapshot(int catchupId, int netSyncerId, string rpcName, byte[] rpcParams)
    {
        if (catchupSnapshotPool[catchupId].rpcUpdates == null)
        {
            catchupSnapshotPool[catchupId].rpcUpdates = new List<RPCUpdate>();
        }

        catchupSnapshotPool[catchupId].rpcUpdates.Add(new RPCUpdate(netSyncerId, rpcName, rpcParams));
    }


    public void OnCatchUp(byte[] catchupIdBytes)
    {
		int receivedId = NetworkSerializer.dInt(catchupIdBytes);
		if(receivedCatchupId != -200)
		{
			return;
		}
		
		receivedCatchupId = receivedId;
		hasReceivedCatchupSnapshot = true;
		
		StartCoroutine(WaitOnLocalSpawn());
    }
	
	private IEnumerator WaitOnLocalSpawn()
	{
		while(CombatManager._localPlayerMgr.netSyncer == null)
		{
			yield return null;
		}
		
		CombatManager._localPlayerMgr.loadoutMgr.BroadcastLoadout();
	}

    private Snapshot GenerateCatchupSnapshot()
    {
        Snapshot catchupSnapshot = new Snapshot();

        catchupSnapshotPool.Add(new Snapshot());
        int snapshotId = catchupSnapshotPool.Count - 1;

        catchupSnapshot.sequenceId = currentSnapshotSequenceId - 1; //-1 so they will request the next snapshot

        catchupSnapshot.rpcUpdates.Add(new RPCUpdate(0, "OnCatchUp", NetworkSerializer.sInt(catchupSnapshot.sequenceId)));

        for (int i = 0; i < netSyncers.Count; i++)
        {
            Transform netTransform = FindNetTransform(netSyncers[i].id);
            if (netTransform != null)
            {
                netTransform.gameObject.SendMessage("SubmitCatchupRPC", snapshotId, SendMessageOptions.DontRequireReceiver);
            }
        }

        for (int i = 0; i < netSyncers.Count; i++)
        {
            if (netSyncers[i].isImportant)
            {
                NetSyncer.NetSyncerContainer newPlayerContainer = new NetSyncer.NetSyncerContainer();
                newPlayerContainer.id = netSyncers[i].id;
                newPlayerContainer.owner = netSyncers[i].owner;

                Stream memoryStream = new MemoryStream();
                Serializer.Serialize<NetSyncer.NetSyncerContainer>(memoryStream, newPlayerContainer);
                byte[] newPlayerSerializationBytes = StreamToByteArray(memoryStream);
                catchupSnapshot.rpcUpdates.Add(new RPCUpdate(0, "SpawnPlayer", newPlayerSerializationBytes));
            }
        }


        for (int i = 0; i < CombatManager._players.Count; i++)
        {
            PlayerManager tmpPlayerMgr = CombatManager._players[i];

            if (tmpPlayerMgr != null)
            {
                catchupSnapshot.rpcUpdates.Add(new RPCUpdate(tmpPlayerMgr.netSyncer.id, "SetTeamFromServer", NetworkSerializer.sInt(tmpPlayerMgr.playerTeam)));

                LoadoutManager.Loadout playerLoadout = new LoadoutManager.Loadout(tmpPlayerMgr.loadoutMgr.currentSlot0,
                    tmpPlayerMgr.loadoutMgr.currentSlot1, tmpPlayerMgr.loadoutMgr.currentSlot2,
                    tmpPlayerMgr.loadoutMgr.currentSlot3);

                catchupSnapshot.rpcUpdates.Add(new RPCUpdate(tmpPlayerMgr.netSyncer.id, "NetworkChangeLoadout", NetworkSerializer.sClass(playerLoadout, typeof(LoadoutManager.Loadout))));

                catchupSnapshot.rpcUpdates.Add(new RPCUpdate(tmpPlayerMgr.netSyncer.id, "SetSelection", NetworkSerializer.sInt(tmpPlayerMgr.weaponMgr.currentActiveWeaponSlot)));
            }
            else
            {
                Debug.Log("tmpPlayerMgr is null");
            }
        }
		
		for (int i = 0; i < catchupSnapshotPool[snapshotId].rpcUpdates.Count; i++) 
		{
			catchupSnapshot.rpcUpdates.Add(catchupSnapshotPool[snapshotId].rpcUpdates[i]);
		}

		catchupSnapshotPool.RemoveAt(snapshotId);
		
		catchupSnapshot.rpcUpdates.Add(new RPCUpdate(0, "ServerNameRequest"));

        catchupSnapshot.timestamp = networkTime;  
        return catchupSnapshot;
    }
	
	public void ServerNameRequest()
	{
		if(Sys.buildType == Sys.BuildType.testClient)
		{
			CombatManager._localPlayerMgr.pilotName = "Tester" + UnityEngine.Random.Range(1000,9999);
			QueueLocalRPCUpdate(0, "ClientNameReport", NetworkSerializer.sString(CombatManager._localPlayerMgr.pilotName), true);
		}
		else
		{
			QueueLocalRPCUpdate(0, "ClientNameReport", NetworkSerializer.sString(PlayerPrefs.GetString("LocalPlayerName")), true);
		}
		hasSentname = true;
		Debug.Log("Finished receiving catchup snapshot");
	}
	
	public void ClientNameReport(PackageWithHeader rpcPackage)
	{
		string receivedName = NetworkSerializer.dString(rpcPackage.bytePackage);
		Debug.Log("New player's name: " + receivedName);
		
		GetClientFromOwner(rpcPackage.header.clientId).pilotName = receivedName;
		NetSyncer playerNetSync = FindPlayerNetSyncerWithOwner(rpcPackage.header.clientId);
        PlayerManager playerMgr = playerNetSync.gameObject.GetComponent<PlayerManager>();
        playerMgr.pilotName = playerMgr.displayName = receivedName;
		QueueRPCUpdateForClients(playerNetSync.id, "SetName", NetworkSerializer.sString(receivedName));
		GameObject.Find("_Manager").SendMessage("UpdateScores");
		QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString(receivedName + " CONNECTED"));
	}

    void UnpackSnapshotsFromClients()
    {
        if (clientSnapshotsToUnpack == null)
        {
            return;
        }
		
		if(clientSnapshotsToUnpack.Count > 1000)
		{
			Debug.LogError("Over 100 snapshots to unpack?!  Sounds like we have a bug");
			string snapShotLog = string.Empty;
			if(clientSnapshotsToUnpack == null)
			{
				snapShotLog = "Client snapshot list was null\n";
			}
			else
			{
				for (int i = 0; i < clientSnapshotsToUnpack.Count; i++) 
				{
					if(clientSnapshotsToUnpack[i] == null)
					{
						snapShotLog = "client snapshot at index " + i + " is null\n";
					}
					else
					{
						snapShotLog += "Source: " + clientSnapshotsToUnpack[i].source + "\n";
						
						
						if(clientSnapshotsToUnpack[i].positionUpdates == null)
						{
							snapShotLog += "client snapshot positions update list at index " + i + " is null\n";
						}
						else
						{
							snapShotLog += "Position update count: " + clientSnapshotsToUnpack[i].positionUpdates.Count + "\n";
						}
						
						if(clientSnapshotsToUnpack[i].rotationUpdates == null)
						{
							snapShotLog += "client snapshot rotations update list at index " + i + " is null\n";
						}
						else
						{
							snapShotLog += "Rotation update count: " + clientSnapshotsToUnpack[i].rotationUpdates.Count + "\n";
						}
						
						if(clientSnapshotsToUnpack[i].rpcUpdates == null)
						{
							snapShotLog += "client snapshot RPC update list at index " + i + " is null\n";
						}
						else
						{
							snapShotLog += "client snapshot " + i + " RPC count: " + clientSnapshotsToUnpack[i].rpcUpdates.Count + "\n";
							for (int j = 0; j < clientSnapshotsToUnpack[i].rpcUpdates.Count; j++) 
							{
								if(clientSnapshotsToUnpack[i].rpcUpdates[j] == null)
								{
									snapShotLog += "client snapshot " + i + " RPC update at index " + j + " is null\n";
								}
								else if(clientSnapshotsToUnpack[i].rpcUpdates[j].rpcName == null)
								{
									snapShotLog += "client snapshot " + i + " RPC update name at index " + j + " is null\n";
								}
								else
								{
									snapShotLog += clientSnapshotsToUnpack[i].rpcUpdates[j].rpcName + "\n";
								}
							}
						}
					}
				}
			}
			
			Debug.Log("Bugged list:\n" + snapShotLog);
                    menuMgr.TellServerToSaveLog("1000_snapshot_pileup_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
		}

		clientSnapshotsToUnpack.Sort();

        //Make a new snapshot to send to all clients
        if (nextSnapshotToSendToClients == null)
        {
            nextSnapshotToSendToClients = new Snapshot();
        }

        for (int i = 0; i < clientSnapshotsToUnpack.Count; i++) 
        {
            //RPCs
            if (clientSnapshotsToUnpack[i].rpcUpdates != null)
            {
                for (int j = 0; j < clientSnapshotsToUnpack[i].rpcUpdates.Count; j++)
                {
					if(clientSnapshotsToUnpack[i].rpcUpdates[j].netSyncerId == -1)
					{

						Debug.LogError("RPC update for object with invalid netsyncer id -1, discard RPC " + clientSnapshotsToUnpack[i].rpcUpdates[j].rpcName);
					}
					else if(!clientRPCNames.Contains(clientSnapshotsToUnpack[i].rpcUpdates[j].rpcName))
					{
						Debug.LogError("RPC update with a name no client sends, discard RPC " + clientSnapshotsToUnpack[i].rpcUpdates[j].rpcName);
					}
					else
					{
		                Transform target = FindNetTransform(clientSnapshotsToUnpack[i].rpcUpdates[j].netSyncerId);
		                if (target == null)
		                {
		                    Debug.Log("Target network transform is null!  NetID: " + clientSnapshotsToUnpack[i].rpcUpdates[j].netSyncerId + " For RPC " + clientSnapshotsToUnpack[i].rpcUpdates[j].rpcName);
		                }
		                else if (clientSnapshotsToUnpack[i].rpcUpdates[j].rpcParams == null)
		                {
		                    if (clientSnapshotsToUnpack[i].rpcUpdates[j].includeHeader)
		                    {
		                        //Get header
		                        RPCHeader newRpcHeader = new RPCHeader(clientSnapshotsToUnpack[i].source);
		                        PackageWithHeader newPackageWithHeader = new PackageWithHeader(newRpcHeader, null);
		                        target.gameObject.SendMessage(clientSnapshotsToUnpack[i].rpcUpdates[j].rpcName, newPackageWithHeader, SendMessageOptions.DontRequireReceiver);
		                    }
		                    else
		                    {
		                        target.gameObject.SendMessage(clientSnapshotsToUnpack[i].rpcUpdates[j].rpcName, SendMessageOptions.DontRequireReceiver);
		                    }
		                }
		                else if (target == null)
		                {
		                    Debug.LogError("Target network transform is null!");
		                }
		                else if (clientSnapshotsToUnpack[i].rpcUpdates[j].includeHeader)
		                {
		                    //Get header
		                    RPCHeader newRpcHeader = new RPCHeader(clientSnapshotsToUnpack[i].source);
		                    PackageWithHeader newPackageWithHeader = new PackageWithHeader(newRpcHeader, clientSnapshotsToUnpack[i].rpcUpdates[j].rpcParams);
		                    target.gameObject.SendMessage(clientSnapshotsToUnpack[i].rpcUpdates[j].rpcName, newPackageWithHeader, SendMessageOptions.DontRequireReceiver);
		                }
		                else
		                {
		                    target.gameObject.SendMessage(clientSnapshotsToUnpack[i].rpcUpdates[j].rpcName, clientSnapshotsToUnpack[i].rpcUpdates[j].rpcParams, SendMessageOptions.DontRequireReceiver);
		                }
					}

                }
            }

            //Position updates
            if (clientSnapshotsToUnpack[i].positionUpdates != null)
            {
                for (int j = 0; j < clientSnapshotsToUnpack[i].positionUpdates.Count; j++)
                {
                    Vector3 receivedPosition = NetVector3ToVector3(clientSnapshotsToUnpack[i].positionUpdates[j].position);
					if(clientSnapshotsToUnpack[i].positionUpdates[j].netSyncerId == -1)
					{
						Debug.Log("Pos update from -1, discard");
						clientSnapshotsToUnpack[i].positionUpdates.RemoveAt(j);
						j--;

					}
					else
					{
	                    Transform target = FindNetTransform(clientSnapshotsToUnpack[i].positionUpdates[j].netSyncerId);
	                    if (target != null)
	                    {
	                        target.gameObject.SendMessage("UpdateNetworkPosition", receivedPosition);
	                    }
	                    else
	                    {
	                        Debug.Log("Cannot find transform from " + clientSnapshotsToUnpack[i].positionUpdates[j].netSyncerId);
	                    }


	                    //Add to next snapshot we send out
	                    if (nextSnapshotToSendToClients.positionUpdates == null)
	                    {
	                        nextSnapshotToSendToClients.positionUpdates = new List<PositionUpdate>();
	                    }

	                    int existingPosUpdateIndex = -1;

	                    //Check for ones we've built upon
	                    for (int k = 0; k < nextSnapshotToSendToClients.positionUpdates.Count; k++)
	                    {
	                        if (clientSnapshotsToUnpack[i].positionUpdates[j].netSyncerId == nextSnapshotToSendToClients.positionUpdates[k].netSyncerId)
	                        {
	                            existingPosUpdateIndex = k;
	                        }
	                    }

	                    if (existingPosUpdateIndex == -1)
	                    {
	                        nextSnapshotToSendToClients.positionUpdates.Add(clientSnapshotsToUnpack[i].positionUpdates[j]);
	                    }
	                    else
	                    {
	                        nextSnapshotToSendToClients.positionUpdates[existingPosUpdateIndex] = clientSnapshotsToUnpack[i].positionUpdates[j];
	                    }
					}
                }
            }




            //Rotation updates
            if (clientSnapshotsToUnpack[i].rotationUpdates != null)
            {
                for (int j = 0; j < clientSnapshotsToUnpack[i].rotationUpdates.Count; j++)
                {
                    Quaternion receivedRotation = NetQuaternionToQuaternion(clientSnapshotsToUnpack[i].rotationUpdates[j].rotation);
					if(clientSnapshotsToUnpack[i].rotationUpdates[j].netSyncerId == -1)
					{
						Debug.Log("Rot update from -1, discard");
						clientSnapshotsToUnpack[i].rotationUpdates.RemoveAt(j);
						j--;
						
					}
					else
					{
	                    Transform target = FindNetTransform(clientSnapshotsToUnpack[i].rotationUpdates[j].netSyncerId);
	                    if (target != null)
	                    {
	                        if (target.gameObject.layer == LayerManager.playerInt)
	                        {
	                            target.rotation = Quaternion.Euler(receivedRotation.x, receivedRotation.y, receivedRotation.z);
	                            target.gameObject.SendMessage("UpdatePivot", receivedRotation.w);
	                        }
	                        else
	                        {
	                            target.rotation = receivedRotation;
	                        }
	                        target.gameObject.SendMessage("UpdateNetworkRotation");
	                    }
	                    else
	                    {
	                        Debug.Log("Cannot find transform from " + clientSnapshotsToUnpack[i].rotationUpdates[j].netSyncerId);
	                    }

	                    //Add to next snapshot we send out
	                    if (nextSnapshotToSendToClients.rotationUpdates == null)
	                    {
	                        nextSnapshotToSendToClients.rotationUpdates = new List<RotationUpdate>();
	                    }

	                    int existingRotUpdateIndex = -1;

	                    //Check for ones we've built upon
	                    for (int k = 0; k < nextSnapshotToSendToClients.rotationUpdates.Count; k++)
	                    {
	                        if (clientSnapshotsToUnpack[i].rotationUpdates[j].netSyncerId == nextSnapshotToSendToClients.rotationUpdates[k].netSyncerId)
	                        {
	                            existingRotUpdateIndex = k;

	                        }
	                    }

	                    if (existingRotUpdateIndex == -1)
	                    {
	                        nextSnapshotToSendToClients.rotationUpdates.Add(clientSnapshotsToUnpack[i].rotationUpdates[j]);
	                    }
	                    else
	                    {
	                        nextSnapshotToSendToClients.rotationUpdates[existingRotUpdateIndex] = clientSnapshotsToUnpack[i].rotationUpdates[j];
	                    }
					}
                }
            }

        }
		clientSnapshotsToUnpack = null;
    }

    void AddSnapshotToBuffer(Snapshot newSnapshot)
    {
        if (snapshotBuffer == null)
        {
            snapshotBuffer = new List<Snapshot>();
        }

        snapshotBuffer.Add(newSnapshot);

        if (snapshotBuffer.Count > snapshotBufferLength)
        {
            snapshotBuffer.RemoveAt(0);
        }

    }

    void ReceiveClientSnapshot(Snapshot newSnapshot, UdpConnection sender)
    {
        //Get client
        ClientInfo snapshotSender = FindClientWithNetworkPlayer(sender);

        if (clientSnapshotsToUnpack == null)
        {
            clientSnapshotsToUnpack = new List<Snapshot>();
        }

        newSnapshot.source = snapshotSender.id;
        clientSnapshotsToUnpack.Add(newSnapshot);

        //Mark ACK
        snapshotSender.lastSnapshotConfirmed = newSnapshot.sequenceId;
		if(snapshotSender.returnedSequenceIds == null)
		{
			snapshotSender.returnedSequenceIds = new List<int>();
		}
		
		snapshotSender.returnedSequenceIds.Insert(0, newSnapshot.sequenceId);
		if(snapshotSender.returnedSequenceIds.Count > receivedSequenceIdsBufferSize)
		{
			snapshotSender.returnedSequenceIds.RemoveAt(snapshotSender.returnedSequenceIds.Count -1);
		}

        //Ping
        CalculatePing(sender, newSnapshot.sequenceId, networkTime);
	}
	
	/// <summary>
	/// Iterates through saved snapshots and compares their id against the id passed into this function. When it gets a match, it compares the timestamp the server created it versus the client acknowledging it to calculate the ping.
	/// </summary>
	/// <param name="clientConnection">The client who acknowledged the snapshot.</param>
	/// <param name="snapshotId">The unique id of a snapshot.</param>
	/// <param name="ackTimestamp">Ack timestamp.</param>
	void CalculatePing(UdpConnection clientConnection, int snapshotId, float ackTimestamp)
	{
		if(snapshotBuffer == null)
		{
			return;
		}
		for (int i = 0; i < snapshotBuffer.Count; i++) 
		{
			if(snapshotBuffer[i].sequenceId == snapshotId)
			{
                float pingDifference = (ackTimestamp - snapshotBuffer[i].timestamp) * 1000;

                //Latest ping assumes its own ping is the average
                if (FindClientWithNetworkPlayer(clientConnection).ping == -1)
                {
                    FindClientWithNetworkPlayer(clientConnection).ping = pingDifference;
                }
                else
                {
                    float difference = pingDifference - FindClientWithNetworkPlayer(clientConnection).ping;
                    float lerp = difference * 0.1f;

                    FindClientWithNetworkPlayer(clientConnection).ping += lerp;
                }
			}
		}
	}

    public void OnUdpDisconnectedFromServer()
    {
        udpMgr.Disconnect();

        UDPManager.isServer = null;
        Application.LoadLevel("_MultiplayerMap");

        if (Sys.buildType == Sys.BuildType.testClient)
        {
            Application.Quit();
        }
    }
	
	private void UpdatePing(UdpConnection sender, int sequence, float timeReceived)
	{
        if(snapshotBuffer == null)
        {
            return;
        }

		if(pingBuffers == null)
		{
			pingBuffers = new List<float>[10];
			for (int i = 0; i < pingBuffers.Length; i++) 
			{
				pingBuffers[i] = new List<float>();
			}
		}
		Snapshot tmpSnapshot = new Snapshot();
		for (int i = 0; i < snapshotBuffer.Count; i++) 
		{
			if(snapshotBuffer[i].sequenceId == sequence)
			{
				tmpSnapshot = snapshotBuffer[i];
			}
		}
		float timeSinceOriginalSnapshot = timeReceived - tmpSnapshot.timestamp;
		
		timeSinceOriginalSnapshot *= 100;

		int clientSlot = int.Parse(sender.ToString());
		
		pingBuffers[clientSlot].Add(timeSinceOriginalSnapshot);
		if(pingBuffers[clientSlot].Count > pingBufferSize)
		{
			pingBuffers[clientSlot].RemoveAt(0);
		}

        FindClientWithNetworkPlayer(sender).ping = -1;
	}

    public void OnUdpFailedToConnect(bool refused = false)
    {
		menuMgr.isConnected = false;
        menuMgr.status = "Failed to connect";
		
		if(refused)
		{
			menuMgr.OnFailedConnectionAttempt();
		}
		else
		{
			menuMgr.OnFailedConnectionAttempt();
		}
    }
	
	private IEnumerator HighPingCooldown()
	{
		highPingCooldown = true;
		yield return new WaitForSeconds(5f);
		highPingCooldown = false;
	}

    void ServerFixedUpdate()
    {
        UnpackSnapshotsFromClients();

        if (nextSnapshotToSendToClients != null)
        {
            SendUpdateToClients();
        }
    }

	[ProtoContract(SkipConstructor = true)]
	public class Snapshot : System.IComparable<Snapshot>
	{
		[ProtoMember(1)]
		public int sequenceId;
		[ProtoMember(2)]
	    public float timestamp;
		[ProtoMember(3)]
		public List<RPCUpdate> rpcUpdates;
		[ProtoMember(4)]
		public List<PositionUpdate> positionUpdates;
		[ProtoMember(5)]
		public List<RotationUpdate> rotationUpdates;
		[ProtoMember(6)]
		public int source;
		[ProtoMember(7)]
		public float ping;
		[ProtoMember(8)]
		public List<bool> ACKs;
		[ProtoMember(9)]
		public bool isCatchup;

		public Snapshot()
		{
			rpcUpdates = new List<RPCUpdate>();
			positionUpdates = new List<PositionUpdate>();
			rotationUpdates = new List<RotationUpdate>();
			
		}
		
		public Snapshot(Snapshot exampleSnapshot)
		{
			sequenceId = exampleSnapshot.sequenceId;
			timestamp = exampleSnapshot.timestamp;
			rpcUpdates = exampleSnapshot.rpcUpdates;
			positionUpdates = exampleSnapshot.positionUpdates;
			rotationUpdates = exampleSnapshot.rotationUpdates;
			source = exampleSnapshot.source;
			ping = exampleSnapshot.ping;
		}
		
		public int CompareTo(Snapshot other)
		{ 
			return this.timestamp.CompareTo(other.timestamp);
	    } 
	}

	[ProtoContract(SkipConstructor = true)]
	public class NetVector3
	{
		[ProtoMember(1)]
		public float x;
		[ProtoMember(2)]
		public float y;
		[ProtoMember(3)]
		public float z;
		
		public NetVector3(float X, float Y, float Z)
		{
			x = X;
			y = Y;
			z = Z;
		}

		public NetVector3(Vector3 source) : this(source.x, source.y, source.z)
		{
		}

		public Vector3 vector3
		{
			get { return new Vector3(x, y, z); }
		}
	}

	[ProtoContract(SkipConstructor = true)]
	public class NetQuaternion
	{
		[ProtoMember(1)]
		public float w;
		[ProtoMember(2)]
		public float x;
		[ProtoMember(3)]
		public float y;
		[ProtoMember(4)]
		public float z;
		
		public NetQuaternion(float W, float X, float Y, float Z)
		{
			w = W;
			x = X;
			y = Y;
			z = Z;
		}
	}

	[ProtoContract(SkipConstructor = true)]
	public class PositionUpdate
	{
		[ProtoMember(1)]
		public int netSyncerId;
		[ProtoMember(2)]
		public NetVector3 position;
		
		public PositionUpdate()
		{
			netSyncerId = -1;
			position = new NetVector3(0,0,0);
		}
		
		public PositionUpdate(int NetSyncerId, Vector3 Position)
		{
			netSyncerId = NetSyncerId;
			position = new NetVector3(Position.x, Position.y, Position.z);
		}
	}

	[ProtoContract(SkipConstructor = true)]
	public class RotationUpdate
	{
		[ProtoMember(1)]
		public int netSyncerId;
		[ProtoMember(2)]
		public NetQuaternion rotation;
		
		public RotationUpdate()
		{
			netSyncerId = -1;
			rotation = new NetQuaternion(0,0,0,0);
		}
		
		public RotationUpdate(int NetSyncerId, Quaternion Rotation)
		{
			netSyncerId = NetSyncerId;
			rotation = new NetQuaternion(Rotation.w, Rotation.x, Rotation.y, Rotation.z);
		}
	}

	public class RPCHeader
	{
		public int clientId;

		public RPCHeader(int ClientId)
		{
			clientId = ClientId;
		}
	}

	public class PackageWithHeader
	{
		public RPCHeader header;
		public byte[] bytePackage;

		public PackageWithHeader(RPCHeader Header, byte[] BytePackage)
		{
			header = Header;
			bytePackage = BytePackage;
		}
	}

	[ProtoContract(SkipConstructor = true)]
	public class RPCUpdate
	{
		[ProtoMember(1)]
		public int netSyncerId;
		[ProtoMember(2)]
		public string rpcName;
		[ProtoMember(3)]
		public byte[] rpcParams;
		[ProtoMember(4)]
		public bool includeHeader;
		
		public RPCUpdate()
		{
			netSyncerId = -1;
			rpcName = string.Empty;
			rpcParams = null;
			includeHeader = false;
		}
		
		public RPCUpdate(int NetSyncerId, string RPCName)
		{
			netSyncerId = NetSyncerId;
			rpcName = RPCName;
			rpcParams = null;
			includeHeader = false;
		}
		
		public RPCUpdate(int NetSyncerId, string RPCName, bool IncludeHeader)
		{
			netSyncerId = NetSyncerId;
			rpcName = RPCName;
			rpcParams = null;
			includeHeader = IncludeHeader;
		}
		
		public RPCUpdate(int NetSyncerId, string RPCName, byte[] RPCParams)
		{
			netSyncerId = NetSyncerId;
			rpcName = RPCName;
			rpcParams = RPCParams;
			includeHeader = false;
		}

		public RPCUpdate(int NetSyncerId, string RPCName, byte[] RPCParams, bool IncludeHeader)
		{
			netSyncerId = NetSyncerId;
			rpcName = RPCName;
			rpcParams = RPCParams;
			includeHeader = IncludeHeader;
		}
	}

	public class ClientInfo : System.IComparable<ClientInfo>
	{
		public NetworkPlayer networkPlayer;
		public UdpConnection udpConnection;
		public int id;
		public float ping = -1;
		public string pilotName = "null";
		public int lastSnapshotConfirmed;
		
		public int score;
		public int kills;
		public int supportPoints;
		public int deaths;
		public float raceTime = 9999;
	    public int team;

	    public int caps;
		public int packetsLost = 0;
		public List<int> returnedSequenceIds;
		
		public ClientInfo(NetworkPlayer newNetworkPlayer) //For local testing, no udplib
		{
			networkPlayer = newNetworkPlayer;
			lastSnapshotConfirmed = -1;
		}

	    public ClientInfo(UdpConnection newUdpConnection, int newId) //Usually used for udplib
	    {
	        udpConnection = newUdpConnection;
			lastSnapshotConfirmed = -1;
			id = newId;
	    }
		
		public int CompareTo(ClientInfo other)
		{
			float sortScore = score;
	        float otherScore = other.score;

	        if (sortScore == 0 && otherScore == 0)
	        {
	            return raceTime.CompareTo(other.raceTime);
	        }
	        else
	        {
	            return otherScore.CompareTo(sortScore);
	        }
		}
		
		public void ResetScore()
		{
			score = 0;
			kills = 0;
			supportPoints = 0;
			deaths = 0;
			raceTime = 9999;
			caps = 0;
		}
	}
}
