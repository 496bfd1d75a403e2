// Stand-in for Unity's legacy networking types (Network, NetworkPlayer, NetworkViewID, NetworkView, HostData, ...)
// and MasterServer, which talks over HTTP to the master-server stand-in at
// <GAME_MASTER_SERVER, else GAME_WWW_REDIRECT>/masterserver/ (register, unregister, list; format in MasterServer).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }
	public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }
	public enum NetworkStateSynchronization { Off = 0, ReliableDeltaCompressed = 1, Unreliable = 2 }
	public enum NetworkConnectionError
	{
		NoError = 0, RSAPublicKeyMismatch = 21, InvalidPassword = 23, ConnectionFailed = 15, TooManyConnectedPlayers = 18,
		ConnectionBanned = 22, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1, CreateSocketOrThreadFailure = -2,
		IncorrectParameters = -3, EmptyConnectTarget = -4, InternalDirectConnectFailed = -5, NATTargetNotConnected = 69,
		NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
	}
	public enum MasterServerEvent
	{
		RegistrationFailedGameName = 0, RegistrationFailedGameType = 1, RegistrationFailedNoServer = 2,
		RegistrationSucceeded = 3, HostListReceived = 4
	}

	public struct NetworkPlayer
	{
		internal int index;
		public NetworkPlayer(string ip, int port) { index = 0; }
		/// <summary>
		/// Always the loopback address here, whatever player this is; in Unity it is the IP address
		/// of that player's connection.
		/// </summary>
		public string ipAddress { get { return "127.0.0.1"; } }
		public int port { get { return Network.listenPort; } }
		public string guid { get { return index == 0 || index == -1 ? Network.localGuid : Network.localGuid + index; } }
		public string externalIP { get { return "127.0.0.1"; } }
		public int externalPort { get { return Network.listenPort; } }
		public override string ToString() { return index.ToString(); }
		public static bool operator ==(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.index == rhs.index; }
		public static bool operator !=(NetworkPlayer lhs, NetworkPlayer rhs) { return lhs.index != rhs.index; }
		public override bool Equals(object other) { return other is NetworkPlayer && ((NetworkPlayer)other).index == index; }
		public override int GetHashCode() { return index.GetHashCode(); }
	}

	public struct NetworkViewID
	{
		internal int id;
		internal bool mine;
		public static NetworkViewID unassigned { get { return new NetworkViewID(); } }
		public bool isMine { get { return mine; } }
		/// <summary>
		/// Always the local player here; in Unity it is the player that allocated the view ID.
		/// </summary>
		public NetworkPlayer owner { get { return Network.player; } }
		public override string ToString() { return id == 0 ? "ViewID 0 (unassigned)" : "AllocatedID: " + id; }
		public static bool operator ==(NetworkViewID lhs, NetworkViewID rhs) { return lhs.id == rhs.id; }
		public static bool operator !=(NetworkViewID lhs, NetworkViewID rhs) { return lhs.id != rhs.id; }
		public override bool Equals(object other) { return other is NetworkViewID && ((NetworkViewID)other).id == id; }
		public override int GetHashCode() { return id; }
	}

	public class HostData
	{
		public bool useNat;
		public string gameType = string.Empty;
		public string gameName = string.Empty;
		public int connectedPlayers;
		public int playerLimit;
		public string[] ip = new string[0];
		public int port;
		public bool passwordProtected;
		public string comment = string.Empty;
		public string guid = string.Empty;
	}

	// No RakNet peer runs here: InitializeServer only records the role, port and limit (the port is what
	// MasterServer.RegisterHost announces); RPCs go nowhere.
	public sealed class Network
	{
		private static string s_Guid;
		private static int s_NextViewId;
		internal static int listenPort;

		internal static string localGuid
		{
			get
			{
				if (s_Guid == null)
				{
					System.Random r = new System.Random();
					ulong v = 1000000000000000000UL + (ulong)(r.NextDouble() * 8000000000000000000.0);
					s_Guid = v.ToString();
				}
				return s_Guid;
			}
		}

		public static NetworkPeerType peerType { get; private set; }
		public static bool isServer { get { return peerType == NetworkPeerType.Server; } }
		public static bool isClient { get { return peerType == NetworkPeerType.Client; } }
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
		/// <summary>
		/// Always empty here; in Unity it lists the players connected to this peer. MasterServer's
		/// default player count reads its Length.
		/// </summary>
		public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }
		public static int maxConnections { get; set; }
		public static string incomingPassword { get; set; }
		public static float sendRate { get; set; }
		public static bool isMessageQueueRunning { get; set; }
		public static int minimumAllocatableViewIDs { get; set; }
		public static bool useProxy { get; set; }
		public static string natFacilitatorIP { get; set; }
		public static int natFacilitatorPort { get; set; }
		public static string connectionTesterIP { get; set; }
		public static int connectionTesterPort { get; set; }
		/// <summary>
		/// Read from Time.realtimeSinceStartup here; Unity's Network.time is kept in step with the
		/// server while connected.
		/// </summary>
		public static double time { get { return Time.realtimeSinceStartup; } }

		static Network() { isMessageQueueRunning = true; sendRate = 15f; incomingPassword = string.Empty; }

		public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
		{
			Network.listenPort = listenPort;
			maxConnections = connections;
			peerType = NetworkPeerType.Server;
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError InitializeServer(int connections, int listenPort)
		{
			return InitializeServer(connections, listenPort, false);
		}

		/// <summary>
		/// Every Connect overload fails at once and contacts nothing, so peerType never becomes
		/// Client or Connecting. Unity starts the attempt and reports the outcome later through
		/// OnConnectedToServer or OnFailedToConnect.
		/// </summary>
		public static NetworkConnectionError Connect(string IP, int remotePort) { return NetworkConnectionError.ConnectionFailed; }
		public static NetworkConnectionError Connect(string IP, int remotePort, string password) { return NetworkConnectionError.ConnectionFailed; }
		public static NetworkConnectionError Connect(string[] IPs, int remotePort) { return NetworkConnectionError.ConnectionFailed; }
		public static NetworkConnectionError Connect(HostData hostData) { return NetworkConnectionError.ConnectionFailed; }

		public static void Disconnect() { Disconnect(200); }
		/// <summary>
		/// The timeout is ignored and the change takes effect at once; Unity waits up to timeout
		/// milliseconds for the disconnect notice to reach connected peers.
		/// </summary>
		public static void Disconnect(int timeout) { peerType = NetworkPeerType.Disconnected; listenPort = 0; }

		public static NetworkViewID AllocateViewID()
		{
			NetworkViewID v = new NetworkViewID();
			v.id = ++s_NextViewId;
			v.mine = true;
			return v;
		}

		// -1: no connection to that player (there is no Unity network peer in this stand-in).
		public static int GetAveragePing(NetworkPlayer player) { return -1; }
		/// <summary>
		/// Destroy(NetworkViewID) and both RemoveRPCs overloads do nothing here; in Unity the first
		/// destroys that view's object on all peers and the others remove buffered RPCs.
		/// </summary>
		public static void Destroy(NetworkViewID viewID) { }
		public static void Destroy(GameObject gameObject) { Object.Destroy(gameObject); }
		public static void RemoveRPCs(NetworkPlayer playerID) { }
		public static void RemoveRPCs(NetworkViewID viewID) { }

		/// <summary>
		/// The group is ignored and the copy exists only locally; Unity also instantiates it on
		/// every connected peer.
		/// </summary>
		public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
		{
			return Object.Instantiate(prefab, position, rotation);
		}
	}

	public class NetworkView : Behaviour
	{
		public NetworkViewID viewID;
		public Component observed;
		public NetworkStateSynchronization stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
		public int group;
		/// <summary>
		/// Always true here, whatever viewID holds; Unity reports whether this peer owns the view.
		/// </summary>
		public bool isMine { get { return true; } }
		public NetworkPlayer owner { get { return Network.player; } }
		public void RPC(string name, RPCMode mode, params object[] args) { }
		public void RPC(string name, NetworkPlayer target, params object[] args) { }
		/// <summary>
		/// Always null here; Unity returns the NetworkView with that ID.
		/// </summary>
		public static NetworkView Find(NetworkViewID viewID) { return null; }
	}

	// Wire format (HTTP GET to <base>/masterserver/..., values escaped with Uri.EscapeDataString):
	//   register?gameType=T&gameName=N&comment=C&port=P&players=N&limit=L&nat=0|1&password=0|1&guid=G
	//       -> 200 and a body starting "OK"; the server takes the host's ip from the request's remote address
	//          and keeps one entry per guid (a new register with the same guid replaces it).
	//   unregister?gameType=T&guid=G -> 200 "OK"
	//   list?gameType=T -> 200, text/plain UTF-8, one host per line ('\n'), ten tab-separated fields, each
	//       escaped with Uri.EscapeDataString: gameType, gameName, comment, ip (comma-separated if several),
	//       port, connectedPlayers, playerLimit, useNat (0/1), passwordProtected (0/1), guid.
	// Results reach every GameObject as OnMasterServerEvent(MasterServerEvent), failures to reach the
	// server as OnFailedToConnectToMasterServer(NetworkConnectionError), as in Unity. With neither
	// environment variable set nothing is contacted and the requests fail.
	public sealed class MasterServer
	{
		private static string s_IpAddress = "masterserver.unity3d.com";
		private static int s_Port = 23466;
		private static HostData[] s_HostList = new HostData[0];
		private static string s_GameType, s_GameName, s_Comment;
		private static int s_PlayerCount = -1;
		private static bool s_Registered;

		/// <summary>
		/// ipAddress and port are stored, but requests go to baseUrl instead; in Unity they select
		/// the master server that is contacted.
		/// </summary>
		public static string ipAddress { get { return s_IpAddress; } set { s_IpAddress = value; } }
		public static int port { get { return s_Port; } set { s_Port = value; } }
		public static int updateRate { get; set; }
		public static bool dedicatedServer { get; set; }

		static MasterServer() { updateRate = 60; }

		public static string baseUrl
		{
			get
			{
				string b = Environment.GetEnvironmentVariable("GAME_MASTER_SERVER");
				if (string.IsNullOrEmpty(b)) b = Environment.GetEnvironmentVariable("GAME_WWW_REDIRECT");
				return string.IsNullOrEmpty(b) ? null : b.TrimEnd('/') + "/masterserver/";
			}
		}

		// Not Unity API: the player count announced (Unity counts Network.connections, which stay empty
		// here because the game's traffic runs over UdpKit). Re-sends the registration when registered.
		public static void HostSetPlayerCount(int connectedPlayers)
		{
			s_PlayerCount = connectedPlayers;
			if (s_Registered) SendRegistration(false);
		}

		public static void RegisterHost(string gameTypeName, string gameName) { RegisterHost(gameTypeName, gameName, string.Empty); }

		public static void RegisterHost(string gameTypeName, string gameName, string comment)
		{
			if (string.IsNullOrEmpty(gameTypeName)) { MasterServerPump.Deliver(MasterServerEvent.RegistrationFailedGameType); return; }
			if (string.IsNullOrEmpty(gameName)) { MasterServerPump.Deliver(MasterServerEvent.RegistrationFailedGameName); return; }
			s_GameType = gameTypeName;
			s_GameName = gameName;
			s_Comment = comment ?? string.Empty;
			s_Registered = true;
			SendRegistration(true);
		}

		private static void SendRegistration(bool report)
		{
			int players = s_PlayerCount >= 0 ? s_PlayerCount : Network.connections.Length + (dedicatedServer ? 0 : 1);
			string q = "register?gameType=" + E(s_GameType) + "&gameName=" + E(s_GameName) + "&comment=" + E(s_Comment)
				+ "&port=" + Network.listenPort + "&players=" + players + "&limit=" + Network.maxConnections
				+ "&nat=0&password=" + (string.IsNullOrEmpty(Network.incomingPassword) ? "0" : "1") + "&guid=" + E(Network.player.guid);
			MasterServerPump.Request(q, www =>
			{
				bool ok = www != null && www.error == null && www.text.StartsWith("OK");
				if (!ok) s_Registered = false;
				if (!report && ok) return;
				if (www == null || www.error != null) MasterServerPump.DeliverFailure();
				MasterServerPump.Deliver(ok ? MasterServerEvent.RegistrationSucceeded : MasterServerEvent.RegistrationFailedNoServer);
			});
		}

		public static void UnregisterHost()
		{
			if (!s_Registered) return;
			s_Registered = false;
			MasterServerPump.Request("unregister?gameType=" + E(s_GameType) + "&guid=" + E(Network.player.guid), null);
		}

		// Fetches in the background; PollHostList returns the last list received.
		public static void RequestHostList(string gameTypeName)
		{
			MasterServerPump.Request("list?gameType=" + E(gameTypeName), www =>
			{
				if (www == null || www.error != null)
				{
					Debug.LogWarning("MasterServer: host list request failed: " + (www == null ? "no master server set" : www.error));
					MasterServerPump.DeliverFailure();
					return;
				}
				s_HostList = ParseList(www.text);
				MasterServerPump.Deliver(MasterServerEvent.HostListReceived);
			});
		}

		public static HostData[] PollHostList() { return (HostData[])s_HostList.Clone(); }
		public static void ClearHostList() { s_HostList = new HostData[0]; }

		internal static HostData[] ParseList(string text)
		{
			List<HostData> list = new List<HostData>();
			foreach (string raw in text.Split('\n'))
			{
				string[] f = raw.TrimEnd('\r').Split('\t');
				if (f.Length < 10) continue;
				for (int i = 0; i < f.Length; i++) f[i] = Uri.UnescapeDataString(f[i]);
				HostData h = new HostData();
				h.gameType = f[0];
				h.gameName = f[1];
				h.comment = f[2];
				h.ip = f[3].Length == 0 ? new string[0] : f[3].Split(',');
				int.TryParse(f[4], out h.port);
				int.TryParse(f[5], out h.connectedPlayers);
				int.TryParse(f[6], out h.playerLimit);
				h.useNat = f[7] == "1";
				h.passwordProtected = f[8] == "1";
				h.guid = f[9];
				list.Add(h);
			}
			return list.ToArray();
		}

		private static string E(string s) { return Uri.EscapeDataString(s ?? string.Empty); }
	}

	// Runs master-server requests from the player loop and delivers their results on the main thread.
	internal class MasterServerPump : MonoBehaviour
	{
		private static MasterServerPump s_Instance;
		private readonly List<KeyValuePair<WWW, Action<WWW>>> m_Pending = new List<KeyValuePair<WWW, Action<WWW>>>();

		private static MasterServerPump Instance
		{
			get
			{
				if (s_Instance == null)
				{
					GameObject go = new GameObject("MasterServer (stand-in)");
					go.hideFlags = HideFlags.HideAndDontSave;
					Object.DontDestroyOnLoad(go);
					s_Instance = go.AddComponent<MasterServerPump>();
				}
				return s_Instance;
			}
		}

		internal static void Request(string query, Action<WWW> done)
		{
			string b = MasterServer.baseUrl;
			if (b == null)
			{
				if (done != null) Instance.m_Pending.Add(new KeyValuePair<WWW, Action<WWW>>(null, done));
				return;
			}
			Instance.m_Pending.Add(new KeyValuePair<WWW, Action<WWW>>(new WWW(b + query), done));
		}

		internal static void Deliver(MasterServerEvent e) { Broadcast("OnMasterServerEvent", e); }
		internal static void DeliverFailure() { Broadcast("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed); }

		private static void Broadcast(string message, object arg)
		{
			HashSet<GameObject> seen = new HashSet<GameObject>();
			foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
			{
				if (mb == null || !seen.Add(mb.gameObject)) continue;
				mb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			}
		}

		private void Update()
		{
			for (int i = 0; i < m_Pending.Count; i++)
			{
				KeyValuePair<WWW, Action<WWW>> p = m_Pending[i];
				if (p.Key != null && !p.Key.isDone) continue;
				m_Pending.RemoveAt(i--);
				if (p.Value != null) p.Value(p.Key);
			}
		}
	}
}
