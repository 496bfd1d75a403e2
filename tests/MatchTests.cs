// Teams and ready-up, the flag match, the HUD: a server and two test clients as child processes; the scene
// in-process as the server, pilots joined as it joins a client and moved onto the flags; in-process as a client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UdpKit;
using UnityEngine;
using Xunit;

public class MatchTests
{
	const string Ini = "[Server]\nIP = 127.0.0.1\nPort = {0}\nLAN = 0\nChallengeIntermission = 0\nIntermissionTime = 0\nMinimumPlayersToStart = 2\nMinimumPlayersToAutoStart = 2\nAutoTeamBalance = 1\n";

	static void WriteIni(string dir, int port)
	{
		Directory.CreateDirectory(Path.Combine(dir, "cfg"));
		File.WriteAllText(Path.Combine(dir, "cfg", "server.ini"), string.Format(Ini, port));
	}

	// What `show` prints for the object (a second `show` marks the end of its lines).
	static string Show(ChildProcess host, string obj)
	{
		host.Send("show " + obj);
		host.Send("show EventSystem");
		string line = host.WaitFor("^" + obj + " active=");
		string end = host.WaitFor("^EventSystem active=");
		string[] all = host.Lines;
		for (int i = Array.LastIndexOf(all, line) + 1; i < Array.LastIndexOf(all, end); i++) line += "\n" + all[i];
		return line;
	}

	static void Has(string shown, string part) { Assert.True(shown.Contains(part), shown); }

	// Shows the object every half second until its lines hold part (up to 20 s).
	static void Poll(ChildProcess host, string obj, string part)
	{
		string shown = Show(host, obj);
		for (int i = 0; i < 40 && !shown.Contains(part); i++) { host.Send("wait 0.5"); shown = Show(host, obj); }
		Has(shown, part);
	}

	// The console opened by its key, the command typed and entered, the console closed.
	static void Console(ChildProcess host, string command)
	{
		host.Send("key BackQuote\nwait 0.3\ntype ConsoleInputField " + command + "\nkey Return\nwait 0.3\nkey BackQuote");
	}

	// The second client starts once the server has the first one's name: a name that comes while a client is still
	// taking its catch-up never reaches it (snapshots sent meanwhile are replaced by the catch-up, a first gap let by).
	static ChildProcess Second(ChildProcess server, string dir)
	{
		for (int i = 0; i < 600 && !server.Lines.Any(l => l.StartsWith("New player's name")); i++) System.Threading.Thread.Sleep(100);
		return ChildProcess.StartHost(dir, null, "client");
	}

	// Test clients always join 127.0.0.1:65432, so the server takes that port.
	[Fact]
	public void TestClients_GetTeamsReadyUpStartTheMatch_EndAndBalance()
	{
		string root = TempFolder.Create("match-online");
		string[] dirs = new[] { "server", "c1", "c2" }.Select(d => Directory.CreateDirectory(Path.Combine(root, d)).FullName).ToArray();
		WriteIni(dirs[0], 65432);
		using (ChildProcess server = ChildProcess.StartHost(dirs[0], null, "server"))
		using (ChildProcess c1 = ChildProcess.StartHost(dirs[1], null, "client"))
		using (ChildProcess c2 = Second(server, dirs[2]))
		{
			server.WaitFor("Server networktime initialized");
			Assert.DoesNotContain(server.Lines, l => l.Contains("could not bind"));
			ChildProcess[] clients = { c1, c2 };
			foreach (ChildProcess c in clients) c.WaitFor("Finished receiving catchup snapshot", 30);
			Poll(c2, "notificationText", "joined team");
			// Auto-assigned a team each (joined team notices); the other pilot's name tag is up.
			foreach (ChildProcess c in clients)
			{
				Poll(c, "HeadsUpDisplayPanel", "active=True");
				Poll(c, "nameTagParent", "nameText: \"Tester");
			}
			// ReadyUp relayed to the server; the alert comes back to every client.
			string alert = "";
			for (int i = 0; i < 10 && !alert.Contains("readied up. 1/2 ready."); i++) { c1.Send("key F4"); c1.Send("wait 0.5"); alert = Show(c1, "alertText"); }
			Has(alert, "readied up. 1/2 ready.");
			Has(Show(c1, "readyStatusText"), "Waiting until");
			c2.Send("key F4");
			foreach (ChildProcess c in clients) c.WaitFor("Advancing to stage 1 for team: 2", 20);
			Has(Show(c2, "notificationText"), "MATCH STARTED!");

			// An early end: intermission, the post-game rows from the server's scores, then the teams balanced.
			Console(c1, "m.end");
			c1.WaitFor("StartIntermission");
			Has(Show(c1, "centerNotification"), "MATCH ENDED");
			Poll(c1, "notificationText", "TEAMS HAVE BEEN AUTO BALANCED");
			// One pilot a team: a row each side of the post-game screen, from the server's scores.
			foreach (string side in new[] { "friendlyPostGamePanel", "enemyPostGamePanel" })
				Assert.Matches("nameText: \"Tester\\d+\"\n  pingText: \"\\d+\"\n  scoreText: \"\\d+\"", Show(c1, side));
			Assert.DoesNotContain(clients.Concat(new[] { server }).SelectMany(c => c.Lines), l => l.StartsWith("[Exception]"));
		}
		TempFolder.Delete(root);
	}

	sealed class Server : IDisposable
	{
		public readonly GameWorld World;
		public readonly MenuManager Menu;
		public readonly CombatManager Combat;
		public readonly List<string> Rpcs = new List<string>();
		readonly int port;
		// The clients joined over UDP by the test, by their owner id: a socket each and its link to the server.
		readonly Dictionary<int, UdpSocket> peers = new Dictionary<int, UdpSocket>();
		readonly Dictionary<UdpSocket, UdpConnection> links = new Dictionary<UdpSocket, UdpConnection>();

		public Server(int port)
		{
			this.port = port;
			World = new GameWorld();
			WriteIni(World.Folder, port);
			EngineLoop.LoadScene(Scenes.Game);
			// Sys took the test runner's own "client" argument; the scene starts as the test server.
			Sys.buildType = Sys.BuildType.testServer;
			ConfigManager.Initialize();
			GameObject manager = GameObject.Find("_Manager");
			Menu = manager.GetComponent<MenuManager>();
			Combat = manager.GetComponent<CombatManager>();
			Frames(3);
		}

		readonly HashSet<object> sent = new HashSet<object>();

		// Frames, noting the RPCs in the snapshots the server sends its clients ("name int-param"), and taking what
		// reaches the test's own clients.
		public void Frames(int count)
		{
			System.Reflection.FieldInfo field = typeof(NetworkTrafficManager).GetField("snapshotBuffer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			for (int i = 0; i < count; i++)
			{
				World.Frames(1);
				List<NetworkTrafficManager.Snapshot> snapshots = (List<NetworkTrafficManager.Snapshot>)field.GetValue(Menu.GetComponent<NetworkTrafficManager>());
				foreach (NetworkTrafficManager.Snapshot snapshot in snapshots ?? new List<NetworkTrafficManager.Snapshot>())
					if (sent.Add(snapshot))
						foreach (NetworkTrafficManager.RPCUpdate r in snapshot.rpcUpdates)
							Rpcs.Add(r.rpcName + (r.rpcParams != null && r.rpcParams.Length == 4 ? " " + BitConverter.ToInt32(r.rpcParams, 0) : ""));
				UdpEvent ev;
				foreach (UdpSocket peer in peers.Values.Concat(links.Keys).ToArray())
					while (peer.Poll(out ev))
						if (ev.EventType == UdpEventType.Connected) links[peer] = ev.Connection;
			}
		}

		// Frames in real time (sockets, child processes) until the condition holds.
		public bool Until(Func<bool> condition, double seconds = 20)
		{
			for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); !condition() && DateTime.UtcNow < end; System.Threading.Thread.Sleep(10)) Frames(1);
			return condition();
		}

		// A client joins over UDP: the server's own OnUdpPlayerConnected spawns its pilot; it then asks for a team with
		// the RPC a client sends (0: any).
		public PlayerManager Join(int team)
		{
			UdpSocket peer = UdpSocket.Create<UdpPlatformManaged, UDPManager.SnapshotSerializer>(new UdpConfig());
			peer.Start(UdpEndPoint.Parse("127.0.0.1:0"));
			peer.Connect(UdpEndPoint.Parse("127.0.0.1:" + port));
			int joined = NetworkTrafficManager.connectedClients.Count;
			links[peer] = null;
			Assert.True(Until(() => links[peer] != null && NetworkTrafficManager.connectedClients.Count > joined));
			NetworkTrafficManager.ClientInfo client = NetworkTrafficManager.connectedClients[joined];
			peers[client.id] = peer;
			Frames(2);
			PlayerManager pilot = NetworkTrafficManager.FindPlayerNetSyncerWithOwner(client.id).GetComponent<PlayerManager>();
			Send(pilot, 1, new NetworkTrafficManager.RPCUpdate(0, "OnClientRequestTeam", NetworkSerializer.sVector3(new Vector3(pilot.netSyncer.id, team, 0))));
			return pilot;
		}

		// The pilot's client sends a snapshot holding the RPC; the server confirms it.
		public void Send(PlayerManager pilot, int sequenceId, NetworkTrafficManager.RPCUpdate rpc)
		{
			NetworkTrafficManager.Snapshot snapshot = new NetworkTrafficManager.Snapshot();
			snapshot.sequenceId = sequenceId;
			snapshot.rpcUpdates.Add(rpc);
			links[peers[pilot.netSyncer.owner]].Send(snapshot);
			Assert.True(Until(() => NetworkTrafficManager.GetClientFromOwner(pilot.netSyncer.owner).lastSnapshotConfirmed == sequenceId));
			Frames(2);
		}

		// The client leaves: its link closes and the server's own OnUdpPlayerDisconnected cleans up after it.
		public void Leave(PlayerManager pilot)
		{
			int owner = pilot.netSyncer.owner;
			links[peers[owner]].Disconnect();
			Assert.True(Until(() => NetworkTrafficManager.GetClientFromOwner(owner) == null));
			Frames(2);
		}

		public void StartMatch()
		{
			Combat.AttemptToBeginMatch();
			Assert.True(World.RunUntil(() => Combat.currentGameState == CombatManager.GameState.game, 400));
		}

		// The pilot's position as its client reports it; the flags' triggers see it on the next fixed step.
		public void Move(PlayerManager pilot, Vector3 to)
		{
			pilot.transform.position = to;
			Frames(3);
		}

		public void Dispose()
		{
			foreach (UdpSocket peer in links.Keys) peer.Close();
			World.Dispose();
		}
	}

	static readonly Vector3 Away = new Vector3(0f, 500f, 0f);

	// Touch the enemy flag, carry it to the own flag at home: a capture.
	static void Capture(Server s, PlayerManager carrier, Flag enemy, Flag own)
	{
		s.Move(carrier, Away);
		s.Move(carrier, enemy.transform.position);
		Assert.Equal(Flag.status.held, enemy.currentStatus);
		Assert.Same(carrier.smoother.rendererT, enemy.transform.parent);
		s.Move(carrier, own.transform.position);
	}

	[Fact]
	public void FlagMatch_CapturesAdvanceThreeStages_FinalFlagDepositWins()
	{
		using (Server s = new Server(44011))
		{
			PlayerManager ann = s.Join(1), bob = s.Join(2);
			s.StartMatch();
			CombatManager c = s.Combat;
			// Team two passes no stage while its flag is out, as team one.
			s.Move(ann, c.activeTeamTwoFlag.transform.position);
			c.teamTwoStageProgress = 0f;
			s.Frames(2);
			Assert.Equal(CombatManager.TeamStage.stage1, c.teamTwoStage);
			c.teamTwoStageProgress = 1f;
			Flag[] enemyFlags = { c.teamTwoFlag_stage1, c.teamTwoFlag_stage2 };
			for (int stage = 0; stage < 2; stage++)
			{
				Assert.Same(enemyFlags[stage], c.activeTeamTwoFlag);
				for (int i = 0; i < 3; i++)
				{
					float before = c.teamTwoStageProgress;
					Capture(s, ann, c.activeTeamTwoFlag, c.activeTeamOneFlag);
					if (i < 2) Assert.InRange(before - c.teamTwoStageProgress, 0.34f, 0.36f);
				}
				Assert.Equal((CombatManager.TeamStage)(stage + 1), c.teamTwoStage);
				Assert.Equal(Flag.status.inactive, enemyFlags[stage].currentStatus);
				Assert.True(enemyFlags[stage].flagStand.healGem.isActive);
			}
			Assert.Equal(CombatManager.TeamStage.stage1, c.teamOneStage);
			Assert.Equal(6, NetworkTrafficManager.GetClientFromOwner(ann.netSyncer.owner).caps);
			Assert.Contains("ToAdv3 2", s.Rpcs);

			// A heal gem at a passed stand heals a hurt pilot near it.
			bob.currentHP = 50;
			s.Move(bob, c.teamTwoFlag_stage1.flagStand.healGem.transform.position + Vector3.right * 5f);
			s.Frames(60);
			Assert.True(bob.currentHP > 50);

			// The final flag is not captured but deposited at the enemy stand, draining the last progress.
			c.flagDepositDuration = 0.5f;
			s.Move(ann, Away);
			s.Move(ann, c.activeTeamTwoFlag.transform.position);
			Assert.Equal(Flag.status.held, c.teamTwoFlag_stage3.currentStatus);
			s.Move(ann, c.activeTeamOneFlag.standPos + Vector3.forward * 20f);
			for (int i = 0; i < 200 && c.currentGameState != CombatManager.GameState.intermission; i++) s.Frames(1);
			// The RPCs queued meanwhile go out a few a snapshot.
			for (int i = 0; i < 200 && !(s.Rpcs.Contains("Win 1") && s.Rpcs.Contains("OnReceivePostGameData")); i++) s.Frames(1);
			Assert.Contains("Win 1", s.Rpcs);
			Assert.Contains("OnReceivePostGameData", s.Rpcs);
			Assert.Equal(Flag.status.inactive, c.teamTwoFlag_stage3.currentStatus);
			Assert.Equal(CombatManager.TeamStage.stage1, c.teamTwoStage);
		}
	}

	[Theory]
	[InlineData(0.6f, 0.4f, 1)]
	[InlineData(0.3f, 0.5f, 2)]
	[InlineData(0.5f, 0.5f, 0)]
	public void TimeOut_LessDamagedTeamWins(float teamOneProgress, float teamTwoProgress, int winner)
	{
		using (Server s = new Server(44012))
		{
			s.Join(1);
			s.Join(2);
			s.StartMatch();
			s.Combat.teamOneStageProgress = teamOneProgress;
			s.Combat.teamTwoStageProgress = teamTwoProgress;
			s.Combat.gameTimer = 0.01f;
			s.Frames(10);
			Assert.Equal(CombatManager.GameState.intermission, s.Combat.currentGameState);
			Assert.Contains("Win " + winner, s.Rpcs);
		}
	}

	// The carrier is a test client (it joins 127.0.0.1:65432 by itself and takes the free team) that drops the flag
	// with its own keys; a team-two pilot joined by the test returns it, the second time the timer does.
	[Fact]
	public void FlagReturn_ByTeammateTouchOrTimer()
	{
		string dir = TempFolder.Create("match-drop");
		using (Server s = new Server(65432))
		using (ChildProcess client = ChildProcess.StartHost(dir, null, "client"))
		{
			PlayerManager bob = s.Join(2), ann = null;
			Assert.True(s.Until(() => (ann = Pilot(NetworkTrafficManager.connectedClients.Find(c => c.id != bob.netSyncer.owner))) != null && ann.playerTeam == 1, 40));
			s.StartMatch();
			client.Send("wait 3\nkey LeftShift 6\nwait 6\nshow Player");
			Assert.True(s.Until(() => client.Lines.Any(l => l.StartsWith("Player active")), 30));
			Flag flag = s.Combat.activeTeamTwoFlag;
			for (int i = 0; i < 2; i++)
			{
				CombatManager._flagResetTime = i == 0 ? 60f : 1f;
				s.Move(ann, flag.transform.position);
				Assert.Equal(Flag.status.held, flag.currentStatus);
				// Once the client holds it (its flag block shows), the held item (Alpha5, out when the ammo shows "--") lets
				// go of it (Mouse1); pressed again if the flag was not out yet.
				Await(s, client, "FlagBlockFrame", "FlagBlockFrame active=True");
				client.Send("key Alpha5");
				Await(s, client, "clipText", "text=\"--\"");
				BrakeToStill(s, client, ann);
				for (int k = 0; k < 3 && flag.currentStatus != Flag.status.away; k++)
				{
					client.Send("wait 0.5\nkey Mouse1");
					s.Until(() => flag.currentStatus == Flag.status.away, 4);
				}
				Assert.Equal(Flag.status.away, flag.currentStatus);
				if (i == 0)
				{
					// Dropped where its carrier stands still, the flag stays down.
					s.Until(() => false, 1.5);
					Assert.Equal(Flag.status.away, flag.currentStatus);
					s.Move(bob, flag.transform.position);
					s.Move(bob, -Away);
				}
				else Assert.True(s.Until(() => flag.currentStatus != Flag.status.away, 5));
				Assert.Equal(Flag.status.home, flag.currentStatus);
				Assert.Equal(flag.standPos, flag.transform.position);
			}
			Assert.True(s.Until(() => s.Rpcs.Contains("ReturnNotice -2"), 5));
			Assert.Contains("ReturnNotice " + bob.netSyncer.id, s.Rpcs);
		}
		TempFolder.Delete(dir);
	}

	// Runs the server while the client shows the object every half second, until a new line holds part.
	static void Await(Server s, ChildProcess client, string obj, string part)
	{
		int from = client.Lines.Length;
		DateTime next = DateTime.MinValue;
		Assert.True(s.Until(() =>
		{
			if (DateTime.UtcNow > next) { client.Send("show " + obj); next = DateTime.UtcNow.AddSeconds(0.5); }
			return client.Lines.Skip(from).Any(l => l.Contains(part));
		}), client.Output);
	}

	// The carrier brakes until the server sees it, and the flag on its smoothed model, stand still.
	static void BrakeToStill(Server s, ChildProcess client, PlayerManager pilot)
	{
		Transform model = pilot.GetComponent<TimestepSmoother>().rendererT;
		for (int i = 0; i < 10; i++)
		{
			client.Send("key LeftShift 2");
			s.Until(() => false, 2.5);
			Vector3 at = pilot.transform.position, modelAt = model.position;
			s.Until(() => false, 0.5);
			if ((pilot.transform.position - at).magnitude < 0.05f && (model.position - modelAt).magnitude < 0.05f) return;
		}
		Assert.Fail("the carrier still moves:\n" + client.Output);
	}

	static PlayerManager Pilot(NetworkTrafficManager.ClientInfo client)
	{
		NetSyncer syncer = client == null ? null : NetworkTrafficManager.FindPlayerNetSyncerWithOwner(client.id);
		return syncer == null ? null : syncer.GetComponent<PlayerManager>();
	}

	[Fact]
	public void Teams_CappedAtFive_AutoAssignFillsSmaller_BalancedByScoreAfterMatch()
	{
		using (Server s = new Server(44014))
		{
			PlayerManager[] p = new PlayerManager[7];
			for (int i = 0; i < 6; i++) p[i] = s.Join(1);
			Assert.Equal(new[] { 1, 1, 1, 1, 1, 0 }, p.Take(6).Select(x => x.playerTeam));
			p[6] = s.Join(0);
			Assert.Equal(2, p[6].playerTeam);
			// The 5th and 6th leave: four on team one with scores 1000-4000, one on team two with 500.
			s.Leave(p[4]);
			s.Leave(p[5]);
			s.StartMatch();
			// A client's RPC runs on the server only under a name that clients send: ending the match is not one.
			s.Send(p[6], 2, new NetworkTrafficManager.RPCUpdate(0, "GameTimeOut"));
			Assert.Equal(CombatManager.GameState.game, s.Combat.currentGameState);
			for (int i = 1; i <= 4; i++) NetworkTrafficManager.GetClientFromOwner(p[i - 1].netSyncer.owner).score = 1000 * i;
			NetworkTrafficManager.GetClientFromOwner(p[6].netSyncer.owner).score = 500;
			s.Combat.AttemptToEndMatch();
			s.Frames(400);
			// Highest average first, each to the team with the lower total, at most three (half, rounded up) a team.
			Assert.Equal(new[] { 1, 2, 2, 1, 1 }, new[] { p[0], p[1], p[2], p[3], p[6] }.Select(x => x.playerTeam));
		}
	}

	static string Text(string name) { return GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text; }

	[Fact]
	public void Hud_FollowsMatchFlagAndScoreRpcs()
	{
		using (GameWorld world = new GameWorld(Scenes.Game))
		{
			Sys.buildType = Sys.BuildType.client;
			world.Frames(3);
			UDPManager.isServer = false;
			GameObject manager = GameObject.Find("_Manager");
			CombatManager combat = manager.GetComponent<CombatManager>();
			PlayerManager me = CombatManager._localPlayerMgr;
			NetworkTrafficManager.localId = 1;
			me.netSyncer.id = 40;
			NetworkTrafficManager.AddNetSyncer(me.netSyncer);
			me.SendMessage("SetTeamFromServer", NetworkSerializer.sInt(1));
			manager.SendMessage("SetGameStatus", NetworkSerializer.sInt((int)CombatManager.GameState.game));
			manager.SendMessage("ToAdv1", NetworkSerializer.sInt(1));
			manager.SendMessage("ToAdv1", NetworkSerializer.sInt(2));
			world.Frames(2);
			Assert.Equal("Primary Firewall", Text("friendlyStageProgressBarLabelText"));
			Assert.Equal("MATCH IS HAPPENING!", Text("notificationText"));
			Assert.Equal("CAPTURE", Text("teamTwoFlagText"));
			Assert.False(combat.hudMgr.loadoutBlocks[4].transform.parent.gameObject.activeSelf);

			// The server gives us the enemy flag: alert, the flag's loadout block, and our flag's marker says deliver.
			combat.teamTwoFlag_stage1.SendMessage("AttachToPlayer", NetworkSerializer.sInt(40));
			world.Frames(2);
			Assert.Contains("You</color> have the <color=#ff3000>enemy flag</color>!", Text("alertText"));
			Assert.True(combat.hudMgr.loadoutBlocks[4].transform.parent.gameObject.activeSelf);
			Assert.Equal("DELIVER", Text("teamOneFlagText"));
			Assert.True(combat.hudMgr.teamOneFlagStandFieldIcon.IsVisible());

			combat.teamTwoFlag_stage1.SendMessage("Score");
			manager.SendMessage("ToAdv2", NetworkSerializer.sInt(2));
			world.Frames(2);
			Assert.Contains("have captured the", Text("alertText"));
			Assert.False(combat.hudMgr.loadoutBlocks[4].transform.parent.gameObject.activeSelf);
			Assert.Equal("Backup Firewall", Text("enemyStageProgressBarLabelText"));
			Assert.Equal("We've broken through the Enemy's Primary Firewall!", Text("centerNotification"));

			// Scoreboard rows from the server's payload, own team on the friendly side.
			ScoreboardEntry.ScoreEntryData[] rows = { new ScoreboardEntry.ScoreEntryData("Ann", 20, 750, 1), new ScoreboardEntry.ScoreEntryData("Bob", 30, 100, 2) };
			combat.menuMgr.ShowPanel(combat.menuMgr.UIScorePanel);
			manager.SendMessage("OnUpdateScoreboardData", NetworkSerializer.sClass(new ScoreboardEntry.ScorePayload(rows), typeof(ScoreboardEntry.ScorePayload)));
			ScoreboardEntry[] shown = combat.menuMgr.friendlyScorePanel.GetComponentsInChildren<ScoreboardEntry>();
			Assert.Equal("Ann", shown[0].nameText.text);
			Assert.Equal("750", shown[0].scoreText.text);
			Assert.Equal("Bob", combat.menuMgr.enemyScorePanel.GetComponentsInChildren<ScoreboardEntry>()[0].nameText.text);

			manager.SendMessage("Win", NetworkSerializer.sInt(1));
			Assert.Equal("Victory!", Text("centerNotification"));
			Assert.Equal(CombatManager.GameState.intermission, combat.currentGameState);
		}
	}
}
