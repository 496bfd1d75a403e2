// Loadout and burst, weapons: a server and two test clients (the test client joins 127.0.0.1:65432, as
// the code has it) for the loadout sync and a kill; then the rules in-process: the server's damage packages,
// soft damage and team-fire filter, and the exp a client spends on loadout changes, burst levels and respawns.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// Server + two test clients in intermission (no challenge), both clients spawned and braked to a stop.
public sealed class WeaponsMatch : IDisposable
{
	public readonly string Dir = TempFolder.Create("weapons");
	public readonly ChildProcess Server, One, Two;

	public WeaponsMatch()
	{
		Directory.CreateDirectory(Path.Combine(Dir, "srv", "cfg"));
		File.WriteAllText(Path.Combine(Dir, "srv", "cfg", "server.ini"), "[Server]\nChallengeIntermission = False\nLAN = False\n");
		Server = ChildProcess.StartHost(Path.Combine(Dir, "srv"), null, "server");
		Server.WaitFor("Server networktime initialized", 30);
		One = Client("one");
		Two = Client("two");
		One.WaitFor("TEST CLIENT REQUESTING TEAM", 30);
		Two.WaitFor("TEST CLIENT REQUESTING TEAM", 30);
		// The spawn portal (x = -600 or 600) carries each pilot out for a few seconds; then the brake holds them.
		for (int i = 0; i < 40 && !(Spawned(One) && Spawned(Two)); i++) Thread.Sleep(500);
		for (int i = 0; i < 12; i++)
		{
			One.Send("key LeftShift 2"); Two.Send("key LeftShift 2");
			Thread.Sleep(2500);
			string before = Position(One) + Position(Two);
			Thread.Sleep(700);
			if (before == Position(One) + Position(Two)) break;
		}
	}

	static bool Spawned(ChildProcess p) { return Math.Abs(Vector(Position(p)).x) == 600f; }

	ChildProcess Client(string name)
	{
		string dir = Path.Combine(Dir, name);
		Directory.CreateDirectory(dir);
		return ChildProcess.StartHost(dir, null, "client");
	}

	public static string Show(ChildProcess p, string obj)
	{
		p.Send("show " + obj);
		return p.WaitFor("^" + Regex.Escape(obj) + " active=|^host: show " + Regex.Escape(obj));
	}

	public static string Position(ChildProcess p) { return Regex.Match(Show(p, "Player"), @"position=\(([^)]*)\)").Groups[1].Value; }

	public static Vector3 Vector(string text)
	{
		string[] v = text.Split(',');
		return new Vector3(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture));
	}

	// Polls obj on p until its line matches pattern.
	public static bool Poll(ChildProcess p, string obj, string pattern, int seconds)
	{
		for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(300))
			if (Regex.IsMatch(Show(p, obj), pattern)) return true;
		return false;
	}

	// Until the pilot stands at the spawn (x) of the team: a test client takes the free team, so one at the other spawn
	// changes team in the escape menu; one left without a pilot asks for the team on the team panel, or presses
	// respawn, where those show.
	public static void JoinTeam(ChildProcess c, float spawnX)
	{
		int team = spawnX < 0f ? 1 : 2;
		for (DateTime end = DateTime.UtcNow.AddSeconds(90); DateTime.UtcNow < end; )
		{
			float x = Vector(Position(c)).x;
			if (x == spawnX) return;
			if (x == -spawnX) c.Send("key Escape\nwait 0.3\nclick _Manager OnChangeTeamButton\nwait 3");
			else c.Send("wait 2\nclick _Manager OnRequestTeamButton " + team + "\nclick loadoutRespawnButton Press\nwait 1");
		}
		throw new TimeoutException("not on team " + team + ":\n" + c.Output);
	}

	public void Dispose()
	{
		foreach (ChildProcess p in new[] { Two, One, Server }) if (p != null) p.Dispose();
		TempFolder.Delete(Dir);
	}
}

public class WeaponsMatchTests : IClassFixture<WeaponsMatch>
{
	readonly WeaponsMatch m;
	public WeaponsMatchTests(WeaponsMatch match) { m = match; }

	[Fact]
	public void Loadout_PickedInMenu_IsSavedAndReachesEverySide()
	{
		foreach (string verb in new[] { "key L", "wait 0.3", "click _Manager OnChangeCurrentLoadoutButton 1", "click _Manager OnSelectedNewSlotButton 2", "wait 0.3" })
			m.Two.Send(verb);
		WeaponsMatch.Show(m.Two, "LoadoutSlot1");
		m.Two.WaitFor("nameText: \"Orbital Blade\"", 5);
		m.Two.Send("click changeLoadoutButton Press");
		m.Two.Send("key L");
		Assert.True(WeaponsMatch.Poll(m.Two, "alertText", "Changed Kit", 5));
		// Saved for the next start, and rebuilt on the server and the other client.
		Assert.Matches("\"SavedLoadoutSlot1\": 2", File.ReadAllText(Path.Combine(m.Dir, "two", "Persistent", "PlayerPrefs.json")));
		Assert.True(WeaponsMatch.Poll(m.Server, "OrbitalBlade(Clone)", " active=", 5));
		Assert.True(WeaponsMatch.Poll(m.One, "OrbitalBlade(Clone)", " active=", 5));
	}

	[Fact]
	public void Butter_ShotsKillTheEnemy_CreditAndRespawnFollow()
	{
		// Turn the first pilot (spawned facing +z) to the second and hold the trigger.
		Vector3 from = WeaponsMatch.Vector(WeaponsMatch.Position(m.One)), to = WeaponsMatch.Vector(WeaponsMatch.Position(m.Two));
		float yaw = Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg;
		m.One.Send("axis Mouse X " + (yaw / 0.5f).ToString(CultureInfo.InvariantCulture));
		m.One.Send("wait 0.3");
		m.One.Send("key Mouse0 3");
		// The server takes the hits, kills the second pilot and credits the first.
		Assert.True(WeaponsMatch.Poll(m.Two, "notificationText", "KILLED", 12));
		Assert.True(WeaponsMatch.Poll(m.Two, "loadoutRespawnTimerText", "Click to respawn", 15));
		Assert.True(WeaponsMatch.Poll(m.Two, "HeadsUpDisplayPanel", "active=True", 5));
		Assert.True(WeaponsMatch.Poll(m.One, "currentCreditsLabel", "Cr: [1-9]", 5));
	}
}

// The rules, in-process on the built scene: the scene's pilot is the server's copy of a client's player.
public class WeaponsRulesTests
{
	static PlayerManager Pilot(int owner, int team, params int[] teams)
	{
		UDPManager.isServer = true;
		NetworkTrafficManager.connectedClients = new List<NetworkTrafficManager.ClientInfo>();
		NetworkTrafficManager.netSyncers = new List<NetSyncer>();
		for (int i = 0; i < teams.Length; i++)
		{
			NetworkTrafficManager.ClientInfo c = new NetworkTrafficManager.ClientInfo(new NetworkPlayer());
			c.id = i + 1; c.team = teams[i]; c.pilotName = "P" + (i + 1);
			NetworkTrafficManager.connectedClients.Add(c);
			NetSyncer s = GameWorld.Add<NetSyncer>("Player" + (i + 1));
			s.owner = i + 1; s.id = 10 + i;
			NetworkTrafficManager.netSyncers.Add(s);
		}
		PlayerManager pilot = GameObject.Find("Player").GetComponent<PlayerManager>();
		pilot.netSyncer.owner = owner;
		pilot.playerTeam = team;
		return pilot;
	}

	static void Hit(PlayerManager victim, int shooter, float damage, float strength = 1f, float minFactor = 0f)
	{
		Equippable.DamagePackage pkg = new Equippable.DamagePackage(victim.boostDamagePackage) { playerDamage = damage, strength = strength, minDamageFactor = minFactor, softDamage = 0f };
		victim.OnClientDamage(NetworkSerializer.sClass(new PlayerManager.DamageData(pkg, shooter), typeof(PlayerManager.DamageData)));
	}

	[Fact]
	public void ServerDamage_PackagesSoftDamageAndTeamFire()
	{
		using (new GameWorld(Scenes.Game))
		{
			PlayerManager pilot = Pilot(1, 1, 1, 2, 1);
			Hit(pilot, 2, 30f);
			Assert.Equal(70, pilot.currentHealth);
			// Strength scales between minDamageFactor and full: 40 at 0.5 strength, factor 0.5 -> 30; a graze still takes 1.
			Hit(pilot, 2, 40f, 0.5f, 0.5f);
			Assert.Equal(40, pilot.currentHealth);
			Hit(pilot, 2, 1f, 0.1f);
			Assert.Equal(39, pilot.currentHealth);
			// A teammate's shot is filtered out; a heal from one is not.
			Hit(pilot, 3, 30f);
			Assert.Equal(39, pilot.currentHealth);
			Hit(pilot, 3, -10f);
			Assert.Equal(49, pilot.currentHealth);
			// Own splash is soft damage (half), and the next enemy hit takes the soft damage with it.
			Hit(pilot, 1, 20f);
			Assert.Equal(49, pilot.currentHealth);
			Assert.Equal(10f, pilot.currentSoftDamage);
			Hit(pilot, 2, 5f);
			Assert.Equal(34, pilot.currentHealth);
			Assert.Equal(0f, pilot.currentSoftDamage);
			// The killing hit: a kill for the shooter, a death for the victim, spared while it respawns.
			Hit(pilot, 2, 50f);
			Assert.Equal(1, NetworkTrafficManager.GetClientFromOwner(2).kills);
			Assert.Equal(1, NetworkTrafficManager.GetClientFromOwner(1).deaths);
			Assert.False(pilot.canDamage);
			// A kill by a shooter who has left (no client, no pilot) still counts the death.
			pilot.canDamage = true;
			Hit(pilot, 9, 200f);
			Assert.Equal(2, NetworkTrafficManager.GetClientFromOwner(1).deaths);
		}
	}

	[Fact]
	public void ExpSpending_LoadoutChangeBurstLevelsAndQuickRespawn()
	{
		using (GameWorld world = new GameWorld(Scenes.Game))
		{
			world.Frames(2);
			PlayerManager pilot = GameObject.Find("Player").GetComponent<PlayerManager>();
			BurstManager burst = pilot.burstMgr;
			CombatManager combat = GameObject.Find("_Manager").GetComponent<CombatManager>();
			combat.currentGameState = CombatManager.GameState.game;
			// Short of the step's cost (50 of 33), the loadout panel's change button is greyed out: a press spends nothing.
			MenuManager menu = combat.GetComponent<MenuManager>();
			burst.currentExp = 33;
			burst.currentLoadoutChangeCostIndex = 1;
			pilot.loadoutMgr.currentSlot0 = 2;
			menu.ShowPanel(menu.UILoadoutPanel);
			HostProgram.RunVerb("click changeLoadoutButton Press");
			Assert.Equal(33, burst.currentExp);
			Assert.False(pilot.loadoutMgr.paidForLoadoutChange);
			// In a match each kit change costs the current step and moves up to the last one.
			burst.currentExp = 510;
			menu.SetChangeLoadoutButtonStatus();
			HostProgram.RunVerb("click changeLoadoutButton Press");
			Assert.Equal(2, burst.currentLoadoutChangeCostIndex);
			pilot.loadoutMgr.PayForLoadoutChange();
			pilot.loadoutMgr.PayForLoadoutChange();
			Assert.Equal(510 - 50 - 100 - 200, burst.currentExp);
			Assert.Equal(3, burst.currentLoadoutChangeCostIndex);
			Assert.True(pilot.loadoutMgr.paidForLoadoutChange);

			// Burst levels: 100 each, two in stage 1, three per type at most (six in intermission); none while active.
			burst.currentExp = 1000;
			burst.BuyBurstLevel((int)BurstManager.BurstType.attack);
			burst.BuyBurstLevel((int)BurstManager.BurstType.speed);
			burst.BuyBurstLevel((int)BurstManager.BurstType.defense);
			Assert.Equal(2, burst.currentTotalBurstLevels);
			combat.currentGameState = CombatManager.GameState.intermission;
			for (int i = 0; i < 3; i++) burst.BuyBurstLevel((int)BurstManager.BurstType.attack);
			Assert.Equal(3, burst.currentAtk);
			Assert.Equal(1000 - 400, burst.currentExp);
			burst.ToggleBurstMode();
			Assert.Equal(BurstManager.BurstStatus.active, burst.currentBurstStatus);
			burst.BuyBurstLevel((int)BurstManager.BurstType.speed);
			Assert.Equal(600, burst.currentExp);
			burst.ToggleBurstMode();
			Assert.Equal(BurstManager.BurstStatus.halting, burst.currentBurstStatus);

			// A quick respawn costs the stage's base along the curve of the wait left, free once it is over.
			pilot.team = 1;
			combat.activeTeamOneFlag = combat.teamOneFlag_stage2;
			burst.CalculateQuickRespawnCost(10, 10);
			Assert.Equal(900, burst.currentQuickRespawnCost);
			burst.CalculateQuickRespawnCost(10, 5);
			Assert.Equal(450, burst.currentQuickRespawnCost);
			burst.CalculateQuickRespawnCost(10, 0);
			Assert.Equal(0, burst.currentQuickRespawnCost);

			// The server takes a client's spend only when it is within the balance.
			UDPManager.isServer = true;
			burst.OnClientSpentExp(NetworkSerializer.sInt(700));
			burst.OnClientSpentExp(NetworkSerializer.sInt(-50));
			burst.OnClientSpentExp(NetworkSerializer.sInt(150));
			Assert.Equal(450, burst.currentExp);
		}
	}

	// Offline range: the scene's pilot holds the weapon of slot 1 or 2, a pilot of the other team stands ahead.
	static PlayerManager Range(GameWorld world, int weapon, int slot, float distance, out PlayerManager target)
	{
		NetworkTrafficManager.netSyncers = new List<NetSyncer>();
		world.Frames(3);
		PlayerManager pilot = GameObject.Find("Player").GetComponent<PlayerManager>();
		// Off the origin: a shot starting from (0, 0, 0) reads as one with no data yet and never moves.
		pilot.transform.position = new Vector3(0f, 0f, -300f);
		if (slot == 1) pilot.loadoutMgr.currentSlot0 = weapon; else pilot.loadoutMgr.currentSlot1 = weapon;
		pilot.loadoutMgr.ChangeLoadout();
		GameObject prefab = GameObject.Find("_Manager").GetComponent<MenuManager>().playerPrefab;
		target = ((GameObject)UnityEngine.Object.Instantiate(prefab, pilot.transform.position + pilot.transform.forward * distance, pilot.transform.rotation)).GetComponent<PlayerManager>();
		target.isMine = false;
		target.netSyncer.owner = 2;
		pilot.team = pilot.playerTeam = 1;
		target.team = target.playerTeam = 2;
		CombatManager._damageables.Add(target);
		pilot.weaponMgr.SelectWeapon(slot, true);
		world.Frames(20);
		return pilot;
	}

	[Fact]
	public void RocketLauncher_ChargedRocketFliesAndHits()
	{
		using (GameWorld world = new GameWorld(Scenes.Game))
		{
			PlayerManager target;
			PlayerManager pilot = Range(world, 3, 1, 60f, out target);
			pilot.weaponMgr.currentEquip[0].SendMessage("PrimaryFireStart");
			Assert.True(world.RunUntil(() => target.currentHealth < 100, 100));
		}
	}

	[Fact]
	public void Thunder_BoltHitsAlongTheAimToTheWall()
	{
		using (GameWorld world = new GameWorld(Scenes.Game))
		{
			PlayerManager target;
			PlayerManager pilot = Range(world, 1, 2, 60f, out target);
			GameObject wall = GameWorld.Add<BoxCollider>("Wall").gameObject;
			wall.transform.position = pilot.transform.position + pilot.transform.forward * 100f;
			wall.GetComponent<BoxCollider>().size = new Vector3(200f, 200f, 2f);
			world.Frames(1);
			pilot.weaponMgr.currentEquip[1].SendMessage("PrimaryFireStart");
			Assert.Equal(70, target.currentHealth);
		}
	}

	[Fact]
	public void Thunder_BoltHitsAnEnemyWithOpenSkyBehind()
	{
		using (GameWorld world = new GameWorld(Scenes.Game))
		{
			PlayerManager target;
			PlayerManager pilot = Range(world, 1, 2, 60f, out target);
			pilot.weaponMgr.currentEquip[1].SendMessage("PrimaryFireStart");
			Assert.Equal(70, target.currentHealth);
		}
	}

	[Fact]
	public void OrbitalBlade_StabsTheTargetInReach()
	{
		using (GameWorld world = new GameWorld(Scenes.Game))
		{
			PlayerManager target;
			PlayerManager pilot = Range(world, 2, 1, 15f, out target);
			pilot.weaponMgr.currentEquip[0].SendMessage("PrimaryFireStart");
			Assert.True(world.RunUntil(() => target.currentHealth < 100, 50));
			Assert.Equal(75, target.currentHealth);
		}
	}
}
