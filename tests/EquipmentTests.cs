// G11 equipment (Healer, Shield, Grapple, SpeedGateDeployer) and G12 deployables: offline play in the game scene
// for each item and the rules, and a server with test clients for a speed gate placed, synced, used and removed.
using System.IO;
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
		}
	}

	// G12 online: a speed gate placed by one test client builds on every side and reaches a late joiner; a teammate
	// flying through is boosted and its owner told; the owner aims at it and removes it, and gets the charge back.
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
				srv.Send("click _Manager AttemptToBeginMatch");
				c1.WaitFor("Advancing to stage 1 for team: 2", 20);
				c2.WaitFor("Advancing to stage 1 for team: 2", 20);
				// Both join team one and respawn at its stage-one spawn (x = -600); asked again if the first answer was lost.
				foreach (ChildProcess c in new[] { c1, c2 }) JoinTeamOne(c);
				foreach (ChildProcess c in new[] { c1, c2 })
				{
					if (c.WaitFor("^Player active", 20).Contains("position=(-600")) continue;
					JoinTeamOne(c);
					c.WaitFor("^Player active=True position=\\(-600", 20);
				}
				c1.Send("key Alpha3");
				c1.Send("wait 1.5");
				c1.Send("key Mouse0 0.5");
				c1.Send("wait 3.5");
				c1.Send("show SpeedGate(Clone)");
				c1.Send("show clipText");
				float gate = Z(c1.WaitFor("^SpeedGate\\(Clone\\) active=True position=\\(-600"));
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
				for (int i = 0; i < 10; i++)
				{
					c1.Send("wait 0.5");
					c1.Send("show alertText");
				}
				c2.Send("key W 3");
				c2.Send("wait 3.2");
				c2.Send("show Player");
				c2.Send("wait 0.5");
				c2.Send("show Player");
				float z1 = Z(c2.WaitFor("^Player active")), z2 = Z(c2.WaitFor("^Player active"));
				Assert.InRange(z2 - z1, 60f, 110f); // 140/s for 0.5 s, or longer when a frame is late
				c1.WaitFor("used <color=#[0-9a-f]+>Speed Gate");
				// The owner flies to within reach (a burst, the brake; a shorter burst while the gate is over 25 m ahead, as a
				// slow frame shortens a burst), aims at its gate and removes it.
				for (int i = 0; i < 3; i++)
				{
					string burst = i == 0 ? "0.4" : "0.2";
					c1.Send("key W " + burst);
					c1.Send("wait " + burst);
					c1.Send("key LeftShift 5");
					c1.Send("wait 5.5");
					c1.Send("show Player");
					if (gate - Z(c1.WaitFor("^Player active")) < 25f) break;
				}
				c1.Send("key Mouse1 0.3");
				c1.Send("wait 2");
				c1.Send("show clipText");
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

	static void JoinTeamOne(ChildProcess c)
	{
		c.Send("click _Manager OnRequestTeamButton 1");
		c.Send("wait 2");
		c.Send("click _Manager OnRespawnButton");
		c.Send("wait 1");
		c.Send("key LeftShift 6");
		c.Send("wait 6");
		c.Send("show Player");
	}

	static float Z(string showLine)
	{
		string pos = showLine.Substring(showLine.IndexOf("position=(") + 10);
		return float.Parse(pos.Substring(0, pos.IndexOf(')')).Split(',')[2], System.Globalization.CultureInfo.InvariantCulture);
	}
}
