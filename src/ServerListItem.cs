/*
 * Holds one server's listing and shows it as a browser row; clicking the row passes the row itself
 * to the join callback stored by SetData, so SetData must run before OnClick. ServerInfo is built
 * from Unity master-server HostData, from a name, address and port for the client browser, or from
 * a name and guid. Every constructor sets maxPlayers to 10 and ping to -1, and SetData shows a
 * negative ping as "?".
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the server browser. ChallengeListItem is the same row for a challenge.
/// </summary>
public class ServerListItem : MonoBehaviour {

	public class ServerInfo
	{
		public string serverName = "null";
		public int playerCount = -1;
		public int maxPlayers = 10;
		public int ping = -1;

		public string externalIP = "null";
		public string externalPort = "null";	//in string form for my sanity
		public string guid = "null";
		public bool isLAN = false;

		public ServerInfo(HostData unityHostData)
		{
			serverName = unityHostData.gameName;
			playerCount = unityHostData.connectedPlayers;
			string refIP = string.Empty;
			// The address parts are joined with no separator, so a one-entry ip array gives that
			// address unchanged.
			for(int i=0; i<unityHostData.ip.Length; i++)
			{
				refIP += unityHostData.ip[i];
			}
			externalIP = refIP;
			externalPort = unityHostData.port.ToString();
			maxPlayers = 10;
			ping = -1;
		}
		public ServerInfo(string ServerName, string ExternalIP, string ExternalPort, int PlayerCount, bool IsLAN)
		{	//for client server browser
			serverName = ServerName;
			externalIP = ExternalIP;
			externalPort = ExternalPort;
			playerCount = PlayerCount;
			// This guid is the local player's Network guid, not the listed server's.
			guid = Network.player.guid;
			maxPlayers = 10;
			ping = -1;
			isLAN = IsLAN;
		}
		public ServerInfo(string ServerName, int PlayerCount, string Guid)
		{
			serverName = ServerName;
			playerCount = PlayerCount;
			guid = Guid;
			maxPlayers = 10;
			ping = -1;
		}
	}

	public ServerInfo serverInfo;

	public Text serverNameText;
	public Text playerCountText;
	public Text pingText;
	MenuManager.MenuManagerJoinCallback serverJoinCallback;
	public Image buttonImage;

	public void SetData(ServerInfo newServerInfo, MenuManager.MenuManagerJoinCallback menuMgrCallback)
	{
		serverNameText.text = newServerInfo.serverName;
		playerCountText.text = newServerInfo.playerCount + "/" + newServerInfo.maxPlayers;
		pingText.text = newServerInfo.ping < 0 ? "?" : newServerInfo.ping.ToString();
		serverInfo = newServerInfo;
		serverJoinCallback = menuMgrCallback;
	}

	public virtual void OnClick()
	{
		serverJoinCallback(this);
	}

	public void ToggleHighlight(bool highlight)
	{
		// Only the button's alpha changes: a highlighted row is about twice as opaque as a plain
		// one.
		if(highlight)
		{
			buttonImage.color = new Color(1f, 1f, 1f, 0.3921f);
		}
		else
		{
			buttonImage.color = new Color(1f, 1f, 1f, 0.196f);
		}
	}
}
