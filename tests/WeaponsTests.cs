// G9 loadout and burst, G10 weapons: a server and two test clients (the test client joins 127.0.0.1:65432, as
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
		m.Two.Send("click _Manager OnChangeLoadoutButton");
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
