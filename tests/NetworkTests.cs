// The dedicated server, a test client joining and leaving, two clients replicating, the test player: the host as
// child processes (test clients always join 127.0.0.1:65432); then the rules under them (catch-up order, resend on a
// gap, version check, connection limit) in one process against a bare UdpKit peer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using UdpKit;
using UnityEngine;
using Xunit;
using Snapshot = NetworkTrafficManager.Snapshot;
using RPCUpdate = NetworkTrafficManager.RPCUpdate;

/// <summary>
/// The first group of tests starts the built host and servers programs as child processes and reads
/// their log lines. The second group runs the game scene in this process as a GameWorld and drives
/// it frame by frame. Tests that share a port call WaitPortFree first, so a port still held by an
/// earlier test does not fail the bind.
/// </summary>
public class NetworkTests
{
	/// <summary>
	/// Clients connect to this port. PacketLossKick puts a LossyRelay on it instead and moves the
	/// server to another port, so the client's traffic passes through the relay.
	/// </summary>
	const int LocalPort = 65432;

	/// <summary>
	/// Each child gets its own folder under root, named by name, so the Data and Persistent folders
	/// that StartHost derives from it never collide. A null servers argument sends its WWW traffic
	/// to GameWorld.NoServer.
	/// </summary>
	static ChildProcess Host(string root, string name, params string[] args)
	{
		return ChildProcess.StartHost(Directory.CreateDirectory(Path.Combine(root, name)).FullName, null, args);
	}

	static ChildProcess Server(string root, int port)
	{
		// A server from the previous test may still hold the port.
		WaitPortFree(port);
		ChildProcess p = Host(root, "server", "server", "-CustomArgs:ip=127.0.0.1;port=" + port);
		// This returns only after the networktime line, so callers can start clients right away.
		p.WaitFor("^Server networktime initialized$", 30);
		return p;
	}

	static void WaitPortFree(int port)
	{
		// Binding succeeds only on a free port, and the probe socket is released at once. Failures
		// retry every 0.5 s; after 62 failed attempts (i = 0 to 61, about 30.5 s of sleeps) the
		// last SocketException is rethrown.
		for (int i = 0; ; i++)
		{
			try { using (new UdpClient(new IPEndPoint(IPAddress.Loopback, port))) return; }
			catch (SocketException) { if (i > 60) throw; Thread.Sleep(500); }
		}
	}

	/// <summary>
	/// A show verb prints state only at the moment it is sent, so the verb is resent each round and
	/// each reply gets 1 s. With tries = 30 there are up to 31 sends before the last
	/// TimeoutException propagates. Non-matching lines are skipped for good, because WaitFor's scan
	/// position moves past them.
	/// </summary>
	static string Eventually(ChildProcess p, string verb, string pattern, int tries = 30)
	{
		for (int i = 0; ; i++)
		{
			p.Send(verb);
			try { return p.WaitFor(pattern, 1); }
			catch (TimeoutException) { if (i >= tries) throw; }
		}
	}

	// Neither a new copy's place (-1000s) nor a joined player's (1000, 1000, -1000).
	const string Moved = @"^Player\(Clone\) active=True position=\((?!-?1000\.0, -?1000\.0, -1000\.0)";

	[Fact]
	public void Server_RegistersAfterIpLookup_MatchStartsAtMinimumPlayers()
	{
		string root = TempFolder.Create("net-server");
		// This port is separate from LocalPort.
		int port = 41020;
		WaitPortFree(port);
		using (ChildProcess servers = ChildProcess.StartServers(root, Path.Combine(root, "uploads")))
		{
			string dir = Path.Combine(root, "server");
			Directory.CreateDirectory(Path.Combine(dir, "cfg"));
			// The config is written before the server starts. MinimumPlayersToAutoStart = 0 lets
			// the match start with no client joined.
			File.WriteAllText(Path.Combine(dir, "cfg", "server.ini"), "[Server]\nMinimumPlayersToAutoStart = 0\n");
			using (ChildProcess server = ChildProcess.StartHost(dir, servers, "server", "-CustomArgs:ip=127.0.0.1;port=" + port))
			{
				server.WaitFor("^Starting server at 127.0.0.1:" + port + "$", 30);
				servers.WaitFor("checkip.dyndns.org/ -> public ip 127.0.0.1");
				// Registered under the server name the server wrote to its server.ini.
				string name = Regex.Match(File.ReadAllText(Path.Combine(dir, "cfg", "server.ini")), @"ServerName\s*=\s*(.*)").Groups[1].Value.Trim();
				// The name comes from a file, so it is escaped before going into the pattern.
				servers.WaitFor(@"masterserver/register -> register gameType=""FlagMatchUdpServer"" gameName=""" + Regex.Escape(name) + @""" comment=""1.0"" port=""65432""");
				// This allows up to 16 tries.
				Eventually(server, "show notificationText", "MATCH STARTED!", 15);
				server.Send("quit");
				// quit must end the process by itself within 20 s.
				Assert.True(server.WaitForExit(20));
			}
		}
		// This is reached only if nothing above threw, so a failing test leaves its folder behind.
		TempFolder.Delete(root);
	}

	[Fact]
	public void TestClient_JoinsAndSpawnsOnBothSides_LeavingDestroysItsPlayer()
	{
		string root = TempFolder.Create("net-join");
		using (ChildProcess server = Server(root, LocalPort))
		{
			using (ChildProcess client = Host(root, "client", "client"))
			{
				// WaitFor scans forward from its last match, so these three lines must appear in
				// this order.
				client.WaitFor("^Connecting to server at 127.0.0.1:65432$", 30);
				client.WaitFor("^SETTING local id to 1$");
				client.WaitFor("^Finished receiving catchup snapshot$");
				// The generated player name from the server log is what the client's CONNECTED
				// notification must contain.
				string name = Regex.Match(server.WaitFor(@"^New player's name: Tester\d+$"), @"Tester\d+").Value;
				Eventually(client, "show notificationText", name + " CONNECTED");
				client.Send("show Player");
				client.WaitFor(@"^Player active=True position=\(1000\.0, 1000\.0, -1000\.0\)");
				server.Send("show Player(Clone)");
				server.WaitFor(@"^Player\(Clone\) active=True");
				client.Send("quit");
				Assert.True(client.WaitForExit(20));
			}
			// The server's copy of the player is gone only after the client quits, so this polls
			// until show reports no object.
			Eventually(server, "show Player(Clone)", @"no object Player\(Clone\)");
		}
		TempFolder.Delete(root);
	}

	[Fact]
	public void TwoClients_SeeEachOtherMoveUnderLoss_AndLeave()
	{
		string root = TempFolder.Create("net-replication");
		using (ChildProcess server = Server(root, LocalPort))
		using (ChildProcess one = Host(root, "one", "client"))
		using (ChildProcess two = Host(root, "two", "client"))
		{
			one.WaitFor("^Finished receiving catchup snapshot$", 30);
			two.WaitFor("^Finished receiving catchup snapshot$", 30);
			// The second WaitFor continues after the first match, so this reads two different join
			// lines, in order, as whole log lines.
			string[] names = { server.WaitFor("New player's name"), server.WaitFor("New player's name") };
			// Two drops a fifth of what reaches it once it holds the other's copy: the game lets its first loss go unasked.
			Eventually(two, "show Player(Clone)", @"^Player\(Clone\) active=True");
			// This opens the console with BackQuote, types "loss 20" into the input field, submits
			// it with Return, and closes the console again.
			two.Send("key BackQuote\nwait 0.3\ntype ConsoleInputField loss 20\nkey Return\nwait 0.3\nkey BackQuote");
			// Each respawns at its team's spawn; the other sees its copy leave the join position.
			Eventually(one, "show Player(Clone)", Moved, 40);
			Eventually(two, "show Player(Clone)", Moved, 40);
			one.Send("quit");
			Assert.True(one.WaitForExit(20));
			string gone = Eventually(two, "show notificationText", @"Tester\d+ DISCONNECTED");
			// names holds whole log lines, such as "New player's name: Tester7", so EndsWith
			// matches the bare name taken from the notification.
			Assert.Contains(names, n => n.EndsWith(Regex.Match(gone, @"Tester\d+").Value));
			Eventually(two, "show Player(Clone)", @"no object Player\(Clone\)");
		}
		TempFolder.Delete(root);
	}

	[Fact]
	public void PacketLossKick()
	{
		string root = TempFolder.Create("net-kick");
		int port = 41021;
		using (ChildProcess server = Server(root, port))
		using (LossyRelay relay = new LossyRelay(LocalPort, port, 0.3))
		using (ChildProcess client = Host(root, "client", "client"))
		{
			server.WaitFor("^OnUdpPlayerConnected ran on server$", 30);
			server.WaitFor(@"^Booting Tester\d+ for \d+% packet loss$", 30);
		}
		TempFolder.Delete(root);
	}

	[Fact]
	public void TestPlayer_WasdMoveReachesTheOtherClient()
	{
		string root = TempFolder.Create("net-test-player");
		using (ChildProcess server = Server(root, LocalPort))
		using (ChildProcess mover = Host(root, "mover", "--scene", "NetworkTestPlayer", "client"))
		using (ChildProcess watcher = Host(root, "watcher", "client"))
		{
			mover.WaitFor("^Finished receiving catchup snapshot$", 30);
			watcher.WaitFor("^Finished receiving catchup snapshot$", 30);
			Eventually(watcher, "show Player(Clone)", @"^Player\(Clone\) active=True position=\(1000\.0, 1000\.0, -1000\.0\)");
			mover.Send("key W 1");
			mover.Send("wait 1.5");
			mover.Send("show Player");
			// Starting at z = -1000, the mover is expected to end at exactly z = -999 with x and y
			// unchanged. The watcher must then see the same position on its copy.
			mover.WaitFor(@"^Player active=True position=\(1000\.0, 1000\.0, -999\.0\)");
			Eventually(watcher, "show Player(Clone)", @"^Player\(Clone\) active=True position=\(1000\.0, 1000\.0, -999\.0\)");
		}
		TempFolder.Delete(root);
	}

	// ---- rules, in one process: the game on one side, a bare UdpKit peer with the game's serializer on the other ----

	// The game scene in this process as the given role. Sys reads the role from the command line too, where the test
	// host's own "client" argument stands, so the role is set again (and the config opened for it) before Start runs.
	// MenuManager.isServer_S outlives a server world; a client would see a role change and disconnect.
	static GameWorld World(Sys.BuildType role, int port)
	{
		GameWorld w = new GameWorld();
		MenuManager.isServer_S = false;
		Directory.CreateDirectory(w.File("cfg"));
		// Each in-process test passes its own port (41030 to 41034), so a socket left from an
		// earlier test cannot clash. The file is written before LoadScene so the scene reads this
		// IP and port.
		File.WriteAllText(w.File("cfg/server.ini"), "[Server]\nIP = 127.0.0.1\nPort = " + port + "\n");
		EngineLoop.LoadScene(Scenes.Game);
		Sys.buildType = role;
		ConfigManager.Initialize();
		return w;
	}

	static UdpSocket Peer(int port = 0)
	{
		// The peer uses the game's SnapshotSerializer, so its received objects are Snapshots. Port
		// 0 binds any free port. Client tests pass the game's configured port, so the peer listens
		// where the client will connect.
		UdpSocket s = UdpSocket.Create<UdpPlatformManaged, UDPManager.SnapshotSerializer>(new UdpConfig());
		s.Start(UdpEndPoint.Parse("127.0.0.1:" + port));
		return s;
	}

	// Runs frames no faster than their 0.02 s of game time, collecting the peers' events, until the condition holds:
	// game-time timers (a notification shows for 10 s) never run out while the sockets wait.
	static List<UdpEvent> Run(GameWorld w, Func<List<UdpEvent>, bool> until, params UdpSocket[] peers)
	{
		List<UdpEvent> seen = new List<UdpEvent>();
		DateTime end = DateTime.UtcNow.AddSeconds(10);
		// until is checked before each frame, so a condition that already holds runs no frames.
		// The deadline is 10 s of wall time, and each call starts a fresh event list, so it never
		// sees events from an earlier Run.
		while (!until(seen))
		{
			Assert.True(DateTime.UtcNow < end, "timed out; events: " + string.Join(",", seen.Select(e => e.EventType)));
			w.Frames(1);
			Thread.Sleep(20);
			UdpEvent ev;
			foreach (UdpSocket p in peers) while (p.Poll(out ev)) seen.Add(ev);
		}
		return seen;
	}

	/// <summary>
	/// This keeps only ObjectReceived events and casts each payload to Snapshot.
	/// </summary>
	static IEnumerable<Snapshot> Got(List<UdpEvent> evs) { return evs.Where(e => e.EventType == UdpEventType.ObjectReceived).Select(e => (Snapshot)e.Object); }

	/// <summary>
	/// This builds a snapshot with just a sequence id and RPCs; its position and rotation lists
	/// stay empty.
	/// </summary>
	static Snapshot With(int seq, params RPCUpdate[] rpcs) { Snapshot s = new Snapshot(); s.sequenceId = seq; s.rpcUpdates.AddRange(rpcs); return s; }

	[Fact]
	public void Server_CatchUpOrder_ResendOnRequest_KickOnUnknownId()
	{
		using (GameWorld w = World(Sys.BuildType.testServer, 41030))
		{
			UdpSocket peer = Peer();
			peer.Connect(UdpEndPoint.Parse("127.0.0.1:41030"));
			// This runs until ServerNameRequest arrives, which the asserts below require to be the
			// last catch-up RPC.
			List<UdpEvent> evs = Run(w, e => Got(e).Any(x => x.rpcUpdates.Any(r => r.rpcName == "ServerNameRequest")), peer);
			List<Snapshot> catchup = Got(evs).ToList();
			Assert.All(catchup, s => Assert.True(s.isCatchup));
			// Every catch-up snapshot carries one shared sequence id.
			Assert.All(catchup, s => Assert.Equal(catchup[0].sequenceId, s.sequenceId));
			List<RPCUpdate> rpcs = catchup.SelectMany(s => s.rpcUpdates).ToList();
			Assert.Equal(new[] { "CheckVersion", "SetOwnerIdUdp", "OnCatchUp" }, rpcs.Take(3).Select(r => r.rpcName));
			Assert.Equal("1.0.0.0", NetworkSerializer.dString(rpcs[0].rpcParams));
			// The first peer to join gets owner id 1.
			Assert.Equal(1, NetworkSerializer.dInt(rpcs[1].rpcParams));
			List<string> names = rpcs.Select(r => r.rpcName).ToList();
			Assert.True(names.IndexOf("SpawnPlayer") < names.IndexOf("SetTeamFromServer"));
			Assert.True(names.IndexOf("SetTeamFromServer") < names.IndexOf("NetworkChangeLoadout"));
			Assert.Equal("ServerNameRequest", names.Last());

			// The client asks again for a snapshot it missed: the server sends it again from its buffer.
			int missed = Got(Run(w, e => Got(e).Any(x => !x.isCatchup), peer)).Last().sequenceId;
			// The connection comes from the first Run's events, because later Runs start with
			// empty lists.
			UdpConnection link = evs.First(e => e.EventType == UdpEventType.Connected).Connection;
			link.Send(With(missed, new RPCUpdate(0, "OnClientRequestResend", NetworkSerializer.sInt(missed), true)));
			Run(w, e => Got(e).Any(x => x.sequenceId == missed), peer);

			// One it never had: the player is kicked for a bad connection.
			link.Send(With(missed, new RPCUpdate(0, "OnClientRequestResend", NetworkSerializer.sInt(999999), true)));
			Run(w, e => e.Any(x => x.EventType == UdpEventType.Disconnected), peer);
			peer.Close();
		}
		MenuManager.isServer_S = false;
	}

	[Fact]
	public void Server_RefusesConnectionsPastItsLimitOfTen()
	{
		using (GameWorld w = World(Sys.BuildType.testServer, 41031))
		{
			// Eleven peers are created but only ten connect at first. The eleventh connects only
			// after all ten are confirmed, so it is the one past the limit.
			UdpSocket[] peers = Enumerable.Range(0, 11).Select(i => Peer()).ToArray();
			for (int i = 0; i < 10; i++) peers[i].Connect(UdpEndPoint.Parse("127.0.0.1:41031"));
			Run(w, e => e.Count(x => x.EventType == UdpEventType.Connected) == 10, peers);
			peers[10].Connect(UdpEndPoint.Parse("127.0.0.1:41031"));
			// Both conditions must hold: the eleventh is refused, and the server still counts
			// exactly ten clients.
			Run(w, e => e.Any(x => x.EventType == UdpEventType.ConnectRefused) && NetworkTrafficManager.connectedClients.Count == 10, peers[10]);
			foreach (UdpSocket p in peers) p.Close();
		}
		MenuManager.isServer_S = false;
	}

	// A client (joined through the console's `connect <ip> <port>` route) with the peer as its server.
	static UdpConnection JoinClient(GameWorld w, UdpSocket server, int port)
	{
		GameObject.Find("_Manager").GetComponent<MenuManager>().ConnectIPandPort("127.0.0.1", port.ToString());
		// The server-side connection this returns is what the test uses to push snapshots to the
		// client.
		return Run(w, e => e.Any(x => x.EventType == UdpEventType.Connected), server).First(x => x.EventType == UdpEventType.Connected).Connection;
	}

	/// <summary>
	/// Notifications appear here one per line, which is why the tests compare against "a\nc" and
	/// similar strings.
	/// </summary>
	static string Notifications() { return GameObject.Find("notificationText").GetComponent<UnityEngine.UI.Text>().text; }

	[Fact]
	public void Client_AsksForTheMissingSnapshotOnASecondGap_ThenRunsInOrder()
	{
		using (GameWorld w = World(Sys.BuildType.client, 41032))
		{
			UdpSocket server = Peer(41032);
			UdpConnection link = JoinClient(w, server, 41032);
			Func<int, string, Snapshot> note = (seq, text) => With(seq, new RPCUpdate(0, "EventNotification", NetworkSerializer.sString(text)));
			link.Send(note(10, "a"));
			// Sequence 11 is skipped here.
			link.Send(note(12, "c"));    // first gap: let through
			Run(w, e => Notifications() == "a\nc", server);
			// After 12, sequences 13 and 14 are missing. The client holds 15 and asks for 13, the
			// first missing id.
			link.Send(note(15, "f"));    // second gap: held back, 13 asked for
			Run(w, e => Got(e).Any(x => x.rpcUpdates.Any(r => r.rpcName == "OnClientRequestResend" && NetworkSerializer.dInt(r.rpcParams) == 13)), server);
			Assert.Equal("a\nc", Notifications());
			link.Send(note(13, "d"));
			link.Send(note(14, "e"));
			// Once 13 and 14 arrive, the held 15 runs after them, so f comes last.
			Run(w, e => Notifications() == "a\nc\nd\ne\nf", server);
			server.Close();
		}
	}

	[Fact]
	public void Client_OtherPlayer_PositionAndRotationAsEulerWithAimPitch()
	{
		using (GameWorld w = World(Sys.BuildType.client, 41034))
		{
			UdpSocket server = Peer(41034);
			UdpConnection link = JoinClient(w, server, 41034);
			NetSyncer.NetSyncerContainer spawn = new NetSyncer.NetSyncerContainer { id = 20, owner = 5 };
			link.Send(With(1, new RPCUpdate(0, "SpawnPlayer", NetworkSerializer.sClass(spawn, typeof(NetSyncer.NetSyncerContainer)))));
			Snapshot moved = With(2);
			moved.positionUpdates.Add(new NetworkTrafficManager.PositionUpdate(20, new Vector3(1, 2, 3)));
			// The rotation update carries Euler angles in x, y and z and the aim pitch in w. Here
			// (10, 90, 0, 30) should give a body rotation of Euler(10, 90, 0) and a pitch of 30.
			moved.rotationUpdates.Add(new NetworkTrafficManager.RotationUpdate(20, new Quaternion(10, 90, 0, 30)));
			link.Send(moved);
			// FindNetSyncer is checked for null first, because the spawn may not have run yet.
			Run(w, e => NetworkTrafficManager.FindNetSyncer(20) != null && NetworkTrafficManager.FindNetSyncer(20).transform.position == new Vector3(1, 2, 3), server);
			PlayerManager other = NetworkTrafficManager.FindNetSyncer(20).GetComponent<PlayerManager>();
			Assert.Contains(other, CombatManager._players);
			Assert.True(Quaternion.Angle(Quaternion.Euler(10, 90, 0), other.transform.rotation) < 0.1f);
			Assert.Equal(30f, other.aimPivot.localEulerAngles.x, 2);
			server.Close();
		}
	}

	[Fact]
	public void Client_VersionCheck_IgnoresLastPart_DisconnectsOnOther()
	{
		using (GameWorld w = World(Sys.BuildType.client, 41033))
		{
			UdpSocket server = Peer(41033);
			UdpConnection link = JoinClient(w, server, 41033);
			link.Send(With(1, new RPCUpdate(0, "CheckVersion", NetworkSerializer.sString("1.0.0.7"))));
			link.Send(With(2, new RPCUpdate(0, "EventNotification", NetworkSerializer.sString("still here"))));
			// The client is still connected if a later snapshot's notification shows and no
			// Disconnected event was seen.
			List<UdpEvent> evs = Run(w, e => Notifications() == "still here", server);
			Assert.DoesNotContain(evs, x => x.EventType == UdpEventType.Disconnected);
			// A difference in the second part must drop the connection.
			link.Send(With(3, new RPCUpdate(0, "CheckVersion", NetworkSerializer.sString("1.1.0.0"))));
			Run(w, e => e.Any(x => x.EventType == UdpEventType.Disconnected), server);
			server.Close();
		}
	}

	// Passes a client's datagrams to the server and drops a share of the server's replies.
	sealed class LossyRelay : IDisposable
	{
		/// <summary>
		/// front listens where the client connects; back sends to the server from an ephemeral
		/// port.
		/// </summary>
		readonly UdpClient front, back;
		readonly Thread thread;
		/// <summary>
		/// stop is volatile because Dispose sets it from another thread while the loop reads it.
		/// </summary>
		volatile bool stop;

		public LossyRelay(int listenPort, int serverPort, double drop)
		{
			WaitPortFree(listenPort);
			front = new UdpClient(new IPEndPoint(IPAddress.Loopback, listenPort));
			back = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
			IPEndPoint server = new IPEndPoint(IPAddress.Loopback, serverPort);
			// A fixed seed makes the same datagrams drop on every run.
			System.Random random = new System.Random(1);
			thread = new Thread(() =>
			{
				// Replies go to the last client that sent to front. Server replies that arrive
				// before any client datagram are dropped.
				IPEndPoint client = null, from = null;
				while (!stop)
				{
					try
					{
						// Client datagrams are handled first. A reply passes when NextDouble() >=
						// drop, so with drop = 0.3 about 70% get through. Socket errors are
						// swallowed so the loop runs until stop is set.
						if (front.Available > 0) { byte[] d = front.Receive(ref from); client = from; back.Send(d, d.Length, server); }
						else if (back.Available > 0) { byte[] d = back.Receive(ref from); if (client != null && random.NextDouble() >= drop) front.Send(d, d.Length, client); }
						else Thread.Sleep(1);
					}
					catch (SocketException) { }
				}
			});
			// As a background thread it cannot keep the test process alive.
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Join comes before Close, so the loop is no longer using the sockets when they are
		/// closed.
		/// </summary>
		public void Dispose() { stop = true; thread.Join(); front.Close(); back.Close(); }
	}
}
