// Equipment (Healer, Shield, Grapple, SpeedGateDeployer) and deployables: offline play in the game scene
// for each item and the rules, and a server with test clients for a speed gate placed, synced, used and removed.
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class EquipmentTests
{
	static void Key(GameWorld w, KeyCode k, int frames) { Input.HostSetKey(k, true); w.Frames(frames); Input.HostSetKey(k, false); w.Frames(1); }

	// Offline play (the menu's offline button) with the given equipment slots; the pilot spawned and the item in slot 3 or 4 out.
	static PlayerManager Offline(GameWorld w, int slot2, int slot3, KeyCode take)
	{
		Sys.buildType = Sys.BuildType.client;
		PlayerPrefs.SetInt("SavedLoadoutSlot0", 0);
		PlayerPrefs.SetInt("SavedLoadoutSlot1", 1);
		PlayerPrefs.SetInt("SavedLoadoutSlot2", slot2);
		PlayerPrefs.SetInt("SavedLoadoutSlot3", slot3);
		w.Frames(5);
		GameObject.Find("_Manager").GetComponent<MenuManager>().OnPlayOfflineButton();
		w.Frames(5);
		Key(w, KeyCode.Escape, 1);
		PlayerManager p = CombatManager._localPlayerMgr;
		Assert.True(w.RunUntil(() => p.currentPlayerState == PlayerManager.PlayerState.ZeroGrav && p.transform.position.y < 900f, 1500));
		Key(w, take, 1);
		w.Frames(30);
		return p;
	}

	static T Item<T>(PlayerManager p, int slot) where T : Component { return p.weaponMgr.currentEquip[slot].GetComponent<T>(); }

	[Fact]
	public void Grapple_HooksTheFloor_SwingsAndPullsThePilotToIt()
	{
		using (GameWorld w = new GameWorld(Scenes.Game))
		{
			PlayerManager p = Offline(w, 2, 1, KeyCode.Alpha3);
			Grapple g = Item<Grapple>(p, 2);
			p.aimPivot.rotation = Quaternion.LookRotation(Vector3.down);
			g.PrimaryFireStart();
			Assert.Equal(Grapple.GrappleState.firing, g.grappleState);
			Assert.True(w.RunUntil(() => g.grappleState == Grapple.GrappleState.swinging, 100));
			Assert.Equal(-99f, g.claw.transform.position.y, 1);
			float rope = Vector3.Distance(p.transform.position, g.claw.transform.position);
			// Held on the rope: 80 units a second of drift becomes a swing about the claw.
			w.Frames(50);
			Assert.InRange(Vector3.Distance(p.transform.position, g.claw.transform.position), rope - 5f, rope + 2f);
			Input.HostSetKey(KeyCode.Mouse1, true);
			w.Frames(100);
			Input.HostSetKey(KeyCode.Mouse1, false);
			Assert.True(Vector3.Distance(p.transform.position, g.claw.transform.position) < rope / 2f);
			g.PrimaryFireEnd();
			Assert.Equal(g.barrelT, g.claw.transform.parent);
		}
	}

	[Fact]
	public void Healer_ChargeHealsSelf_OnlyWhenHurt_AndRestartsOnDamage()
	{
		using (GameWorld w = new GameWorld(Scenes.Game))
		{
			PlayerManager p = Offline(w, 0, 1, KeyCode.Alpha3);
			Healer h = Item<Healer>(p, 2);
			h.SecondaryFireStart();
			w.Frames(200);
			Assert.Equal(100, p.currentHealth);
			p.SetHealth(60);
			h.SecondaryFireStart();
			w.Frames(50);
			p.SetHealth(50);
			w.Frames(100);
			Assert.Equal(50, p.currentHealth);
			Assert.True(w.RunUntil(() => p.currentHealth == 100, 600));
		}
	}

	// A teammate joined as the server's spawn RPC joins a remote pilot, hurt and ahead at the crosshair: the beam locks on
	// and heals it; an enemy there is not targeted. Each 5 HP healed asks the server for a HealOther reward.
	[Fact]
	public void Healer_BeamHealsAHurtTeammateAtTheCrosshair()
	{
		using (GameWorld w = new GameWorld(Scenes.Game))
		{
			PlayerManager p = Offline(w, 0, 1, KeyCode.Alpha3);
			Healer h = Item<Healer>(p, 2);
			GameObject.Find("_Manager").GetComponent<MenuManager>().SpawnPlayer(NetworkSerializer.sClass(new NetSyncer.NetSyncerContainer { id = 50, owner = 2 }, typeof(NetSyncer.NetSyncerContainer)));
			PlayerManager mate = NetworkTrafficManager.FindPlayerNetSyncerWithOwner(2).GetComponent<PlayerManager>();
			mate.SetHealth(40);
			mate.transform.position = p.normCam.transform.position + p.normCam.transform.forward * 300f;
			mate.SetTeam(p.team + 1);
			w.Frames(2);
			Assert.Null(h.currentTarget);
			mate.SetTeam(p.team);
			w.Frames(2);
			Assert.Equal(mate, h.currentTarget);
			h.PrimaryFireStart();
			Assert.True(w.RunUntil(() => mate.currentHealth >= 50, 150));
			Assert.True(h.healerBeamLR.enabled);
			Assert.Contains(NetworkTrafficManager.rpcBuffer, r => r.rpcName == "NetworkSetTarget" && NetworkSerializer.dInt(r.rpcParams) == 50);
			Assert.Contains(NetworkTrafficManager.rpcBuffer, r => r.rpcName == "OnClientRequestHealPoints");
		}
	}

	[Fact]
	public void Shield_WallBlocksShots_DomeDeploysSlowsEnemiesExpires_ChargeReturns()
	{
		using (GameWorld w = new GameWorld(Scenes.Game))
		{
			PlayerManager p = Offline(w, 0, 1, KeyCode.Alpha4);
			Shield s = Item<Shield>(p, 3);
			w.Frames(2);
			Vector3 ahead = s.shieldHubT.position + s.shieldHubT.forward * 50f;
			RaycastHit hit;
			Assert.True(Physics.Linecast(ahead, p.transform.position, out hit, LayerManager.bulletCollisions.value));
			Assert.Equal("ShieldWall", hit.collider.name);

			s.SecondaryFireStart();
			Assert.Equal(0, s.currentClip);
			ShieldSphere dome = s.activeDeployables[0] as ShieldSphere;
			w.Frames(50);
			s.SecondaryFireStart();
			Assert.Single(s.activeDeployables);
			Assert.True(w.RunUntil(() => dome.isActive, 400));
			// An enemy inside the dome, on a client, is slowed once.
			dome.team = p.team + 1;
			UDPManager.isServer = false;
			p.transform.position = dome.transform.position;
			p.hasBeenManuallyMoved = true;
			p.currentVelocity = Vector3.forward * 20f;
			w.Frames(1);
			Assert.InRange(p.currentVelocity.magnitude, 10f, 14f);
			UDPManager.isServer = null;
			Assert.True(w.RunUntil(() => dome == null, 800));
			Assert.Equal(0, s.currentClip);
			Assert.True(w.RunUntil(() => s.currentClip == 1, 600));
		}
	}

	[Fact]
	public void SpeedGateDeployer_PlacesOnlyFromAFreePreview_UpToItsLimit_RemovalReturnsTheCharge()
	{
		using (GameWorld w = new GameWorld(Scenes.Game))
		{
			PlayerManager p = Offline(w, 3, 1, KeyCode.Alpha3);
			SpeedGateDeployer d = Item<SpeedGateDeployer>(p, 2);
			// Something inside the preview: not placed.
			GameObject block = new GameObject("Block");
			block.AddComponent<SphereCollider>();
			block.transform.position = d.barrelT.position;
			d.PrimaryFireStart();
			Assert.Equal(Deployer.DeployerState.previewNotAllowed, d.currentDeployerState);
			d.PrimaryFireEnd();
			Assert.Empty(d.activeDeployables);
			Object.Destroy(block);
			w.Frames(2);

			d.PrimaryFireStart();
			d.PrimaryFireEnd();
			Assert.Single(d.activeDeployables);
			Assert.Equal(0, d.currentClip);
			SpeedGate gate = (SpeedGate)d.activeDeployables[0];
			Assert.False(gate.gameObject.activeSelf);
			Assert.True(w.RunUntil(() => gate.gameObject.activeSelf, 200));
			w.Frames(60);
			d.PrimaryFireStart();
			Assert.Equal(Deployer.DeployerState.idle, d.currentDeployerState);
			d.LocalDeploy();
			Assert.Single(d.activeDeployables);

			gate.OnLocalDeconstruct();
			w.Frames(2);
			Assert.True(gate == null);
			Assert.Empty(d.activeDeployables);
			Assert.Equal(1, d.currentClip);
			// A late joiner's copy (catch-up, skipBuilder) stands built at once.
			d.Deploy(new Deployer.DeployInfo(d.barrelT.position, p.team, 5, "P's Speed Gate", true));
			Assert.True(d.activeDeployables[0].gameObject.activeSelf);
			// On a server, a client's remote RPC runs only under a name that clients send: removing the gate is not one.
			UDPManager.isServer = true;
			d.ExecuteRemoteRPC(NetworkSerializer.sClass(new Deployer.RemoteRPCInfo(5, "KillDeployable"), typeof(Deployer.RemoteRPCInfo)));
			UDPManager.isServer = null;
			w.Frames(2);
			Assert.Single(d.activeDeployables);
		}
	}

	// Online: a speed gate placed by one test client builds on every side and reaches a late joiner; a teammate
	// flying through is boosted and its owner told; the owner aims at it and removes it, and gets the charge back.
	// Pilots are steered by the positions they show, each move followed by the brake until they stand still.
	[Fact]
	public void SpeedGate_Online_SyncedToAllAndLateJoiner_BoostsTeammate_RemovedByOwner()
	{
		string dir = TempFolder.Create("equip-online");
		string[] names = { "srv", "c1", "c2", "c3" };
		foreach (string n in names) Directory.CreateDirectory(Path.Combine(dir, n, "Persistent"));
		File.WriteAllText(Path.Combine(dir, "c1", "Persistent", "PlayerPrefs.json"), "{\"Ints\":{\"SavedLoadoutSlot0\":0,\"SavedLoadoutSlot1\":1,\"SavedLoadoutSlot2\":3,\"SavedLoadoutSlot3\":2}}");
		using (ChildProcess srv = ChildProcess.StartHost(Path.Combine(dir, "srv"), null, "server"))
		{
			srv.WaitFor("Starting server at", 60);
			Assert.DoesNotContain("could not bind", srv.WaitFor("total challenge count", 30) + srv.Output);
			using (ChildProcess c1 = ChildProcess.StartHost(Path.Combine(dir, "c1"), null, "client"))
			using (ChildProcess c2 = ChildProcess.StartHost(Path.Combine(dir, "c2"), null, "client"))
			{
				c1.WaitFor("Finished receiving catchup snapshot", 30);
				c2.WaitFor("Finished receiving catchup snapshot", 30);
				// Both on team one (x = -600) before the owner starts the match from its console (up only with a team):
				// a pilot still without a team when the match starts is never shown the loadout to respawn from.
				foreach (ChildProcess c in new[] { c1, c2 }) WeaponsMatch.JoinTeam(c, -600f);
				c1.Send("key BackQuote\nwait 0.3\ntype ConsoleInputField m.start\nkey Return\nwait 0.3\nkey BackQuote");
				c1.WaitFor("Advancing to stage 1 for team: 2", 30);
				c2.WaitFor("Advancing to stage 1 for team: 2", 30);
				// Respawned by the match start and standing still; the owner places its gate 40 ahead.
				foreach (ChildProcess c in new[] { c1, c2 }) WeaponsMatch.JoinTeam(c, -600f);
				Vector3 owner = Stop(c1);
				Stop(c2);
				c1.Send("key Alpha3\nwait 1.5\nkey Mouse0 0.5\nwait 3.5\nshow SpeedGate(Clone)\nshow clipText");
				float gate = Z(c1.WaitFor("^SpeedGate\\(Clone\\) active=True position=\\(-600"));
				Assert.InRange(gate - owner.z, 30f, 50f);
				c1.WaitFor("^clipText .* text=\"0\"");
				c2.Send("show SpeedGate(Clone)");
				c2.WaitFor("^SpeedGate\\(Clone\\) active=True position=\\(-600");
				using (ChildProcess c3 = ChildProcess.StartHost(Path.Combine(dir, "c3"), null, "client"))
				{
					c3.WaitFor("Finished receiving catchup snapshot", 30);
					c3.Send("wait 3");
					c3.Send("show SpeedGate(Clone)");
					c3.WaitFor("^SpeedGate\\(Clone\\) active=True position=\\(-600");
				}
				// The teammate flies at the gate (from ahead of it, backwards) until the gate boosts it far past the normal
				// top speed (the speedometer shows twice the units a second); the owner is told.
				string toward = Stop(c2).z < gate ? "W" : "S";
				bool boosted = false;
				for (int i = 0; i < 30 && !boosted; i++)
				{
					c2.Send("key " + toward + " 1\nwait 1\nshow speedometer");
					boosted = Regex.IsMatch(c2.WaitFor("^speedometer "), "Speed: [2-9][0-9][0-9]");
				}
				Assert.True(boosted, c2.Output);
				Assert.True(WeaponsMatch.Poll(c1, "alertText", "used <color=#[0-9a-f]+>Speed Gate", 10));
				// The owner comes within reach (its aim ray reaches the gate's sphere up to 40 away), aims at it, removes it.
				Steer(c1, gate - 35f, gate - 15f);
				c1.Send("key Mouse1 0.3\nwait 2\nshow clipText");
				c1.WaitFor("^clipText .* text=\"1\"");
				foreach (ChildProcess c in new[] { c1, c2, srv })
				{
					c.Send("show SpeedGate(Clone)");
					c.WaitFor("no object SpeedGate\\(Clone\\)");
				}
			}
		}
		TempFolder.Delete(dir);
	}

	static Vector3 At(ChildProcess c) { return WeaponsMatch.Vector(WeaponsMatch.Position(c)); }

	// Brakes until the pilot stands still (two readings half a second apart agree).
	static Vector3 Stop(ChildProcess c)
	{
		for (int i = 0; i < 10; i++)
		{
			c.Send("key LeftShift 2\nwait 2.2");
			Vector3 a = At(c);
			c.Send("wait 0.5");
			Vector3 b = At(c);
			if ((a - b).magnitude < 0.05f) return b;
		}
		throw new System.TimeoutException("still moving:\n" + c.Output);
	}

	// Thrusts forward or back (longer the farther off), each braked to a stop, until the pilot's z is within the range.
	static void Steer(ChildProcess c, float from, float to)
	{
		for (int i = 0; i < 30; i++)
		{
			float z = Stop(c).z, off = z < from ? from - z : z - to;
			if (off <= 0f) return;
			string seconds = Mathf.Min(3f, 0.2f + off / 40f).ToString(System.Globalization.CultureInfo.InvariantCulture);
			c.Send("key " + (z < from ? "W " : "S ") + seconds + "\nwait " + seconds);
		}
		throw new System.TimeoutException("not between " + from + " and " + to + ":\n" + c.Output);
	}

	static float Z(string showLine)
	{
		string pos = showLine.Substring(showLine.IndexOf("position=(") + 10);
		return float.Parse(pos.Substring(0, pos.IndexOf(')')).Split(',')[2], System.Globalization.CultureInfo.InvariantCulture);
	}
}
