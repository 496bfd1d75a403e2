using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Lists an internet (non-LAN) server with the master server and fetches the list for the
/// server browser. The game's traffic runs over UdpKit, so the master server is told the UDP port
/// through Network.InitializeServer and the player count from NetworkTrafficManager. Hosts carry
/// the build version without its last part as comment, which MenuManager.BuildServerList
/// compares with its own.
/// </summary>
public class MasterServerManager : MonoBehaviour
{
	public string gameType = "FlagMatchUdpServer";
	// Seconds the browser waits for the master server's answer
	public float refreshTimeout = 3f;

	private bool isRegistered;
	private bool isWaitingForList;
	private bool hostListReceived;

	public void RegisterWithMasterServer(ServerListItem.ServerInfo serverInfo)
	{
		int port = 0;
		int.TryParse(serverInfo.externalPort, out port);
		Network.InitializeServer(serverInfo.maxPlayers, port, false);
		MasterServer.dedicatedServer = true;
		MasterServer.HostSetPlayerCount(serverInfo.playerCount);

		Debug.Log("Registering " + serverInfo.serverName + " (" + serverInfo.externalIP + ":" + serverInfo.externalPort + ") with the master server");
		MasterServer.RegisterHost(gameType, serverInfo.serverName, VersionComment());
		isRegistered = true;
	}

	static string VersionComment()
	{
		return PRIRITIX_Utilities.GetVersionWithoutLast(Sys.buildVersion).ToString();
	}

	/// <summary>
	/// What a LAN server announces instead of registering: the running server's info, with the same
	/// version comment the browser filters on. Null while no server runs.
	/// </summary>
	public static HostData LanAnnounceInfo()
	{
		ServerListItem.ServerInfo info = NetworkTrafficManager.activeServerInfo;
		if (info == null)
		{
			return null;
		}
		HostData host = new HostData();
		host.gameName = info.serverName;
		host.ip = new[] { info.externalIP };
		int.TryParse(info.externalPort, out host.port);
		host.connectedPlayers = info.playerCount;
		host.playerLimit = info.maxPlayers;
		host.guid = info.guid;
		host.comment = VersionComment();
		return host;
	}

	public void OnPlayerCountUpdate()
	{
		if (isRegistered && NetworkTrafficManager.activeServerInfo != null)
		{
			// Sends the registration again with the new count.
			MasterServer.HostSetPlayerCount(NetworkTrafficManager.activeServerInfo.playerCount);
		}
	}

	public void OnDisconnectServer()
	{
		if (!isRegistered)
		{
			return;
		}

		MasterServer.UnregisterHost();
		Network.Disconnect();
		isRegistered = false;
	}

	/// <summary>
	/// Asks for the hosts of gameType and hands them to the callback when the list arrives, or what
	/// there is (maybe nothing) after refreshTimeout.
	/// </summary>
	public void OnRefreshServerList(Action<HostData[]> callback)
	{
		MasterServer.ClearHostList();
		hostListReceived = false;
		isWaitingForList = true;
		MasterServer.RequestHostList(gameType);
		StartCoroutine(WaitForHostList(callback));
	}

	IEnumerator WaitForHostList(Action<HostData[]> callback)
	{
		float timer = 0f;
		while (!hostListReceived && timer < refreshTimeout)
		{
			yield return null;
			timer += Time.deltaTime;
		}
		isWaitingForList = false;

		if (callback != null)
		{
			callback(MasterServer.PollHostList());
		}
	}

	void OnMasterServerEvent(MasterServerEvent msEvent)
	{
		if (isWaitingForList && msEvent == MasterServerEvent.HostListReceived)
		{
			hostListReceived = true;
		}
	}
}
