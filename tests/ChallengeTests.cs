// Challenges: offline and expo play through the challenge list to a finish time, the leaderboard
// stand-in (submit, personal best, scores), the gate rules (order, checkpoints, drones, restart), and the
// server running challenges in intermission.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class ChallengeTests
{
	static MenuManager Menu { get { return GameObject.Find("_Manager").GetComponent<MenuManager>(); } }
	static PlayerManager Pilot { get { return CombatManager._localPlayerMgr; } }

	// The game scene as an ordinary client (the test runner's own "client" argument would make it a test client
	// that joins 127.0.0.1:65432 after four seconds).
	static GameWorld Offline()
	{
		GameWorld w = new GameWorld(Scenes.Game);
		Sys.buildType = Sys.BuildType.client;
		return w;
	}

	// Play offline and pick a challenge from the list (0 is "None"), then leave the list: the pilot goes to its start.
	static ChallengeManager PlayOffline(GameWorld w, int item)
	{
		w.Frames(3);
		Menu.OnPlayOfflineButton();
		w.Frames(3);
		Menu.challengeScrollList.GetComponentsInChildren<ChallengeListItem>()[item].OnClick();
		Menu.OnBackFromChallengeMenuButton();
		w.Frames(3);
		return Menu.combatMgr.challengeMgr;
	}

	// Flies the pilot through gate i (put just before it, then just past it), as flying there would.
	static void Through(GameWorld w, ChallengeManager cm, int i)
	{
		Vector3 at = cm.currentChallenge.gates[i].transform.position;
		Pilot.hasBeenManuallyMoved = true;
		Pilot.transform.position = at - Vector3.forward * 10f;
		w.Frames(1);
		Pilot.transform.position = at + Vector3.forward * 10f;
		w.Frames(2);
	}

	// A hit from the pilot's weapon on the drone.
	static void Shoot(ChallengeDrone drone, float damage)
	{
		Equippable.DamagePackage hit = new Equippable.DamagePackage(drone.damageData);
		hit.playerDamage = damage;
		drone.SendMessage("OnLocalDamage", new PlayerManager.DamageData(hit, Pilot.netSyncer.id));
	}

	static bool Until(GameWorld w, Func<bool> condition, double seconds = 10)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.UtcNow > end) return false;
			w.Frames(1);
			Thread.Sleep(5);
		}
		return true;
	}

	static List<string> Logs(Action action)
	{
		List<string> lines = new List<string>();
		Application.LogCallback cb = (text, stack, t) => { lock (lines) lines.Add(t + ": " + text); };
		Application.logMessageReceived += cb;
		try { action(); }
		finally { Application.logMessageReceived -= cb; }
		return lines;
	}

	[Fact]
	public void Offline_RaceFromList_BeatDrone_FinishTimeShown()
	{
		Sys.accountId = -1;
		using (GameWorld w = Offline())
		{
			List<string> log = Logs(() =>
			{
				w.Frames(3);
				Menu.OnPlayOfflineButton();
				w.Frames(3);
				Assert.True(Menu.UIChallengeBrowserPanel.activeInHierarchy);
				ChallengeListItem[] items = Menu.challengeScrollList.GetComponentsInChildren<ChallengeListItem>();
				Assert.Equal(new[] { "None", "Tutorial: Basic Movement", "Race" }, items.Select(i => i.serverNameText.text));
				items[2].OnClick();
				Menu.OnBackFromChallengeMenuButton();
				w.Frames(3);
				ChallengeManager cm = Menu.combatMgr.challengeMgr;
				Assert.Equal("Race", cm.currentChallenge.challengeName);
				Assert.Equal(new Vector3(0f, 0f, -100f), Pilot.transform.position);
				Assert.Equal(4, cm.currentChallenge.gates.Count);
				Assert.Equal("Enemy Drone 1", cm.currentChallenge.drones[0].displayName);

				Through(w, cm, 0);
				Assert.Equal(ChallengeManager.ChallengeStatus.active, cm.currentChallengeStatus);
				Shoot(cm.currentChallenge.drones[0], 100f);
				w.Frames(2);
				for (int i = 1; i < 4; i++) Through(w, cm, i);
				Assert.Equal(ChallengeManager.ChallengeStatus.idle, cm.currentChallengeStatus);
				string time = PRIRITIX_Utilities.FormatTimerToMilliSeconds(cm.challengeTimer);
				Assert.Contains("Challenge completed! Your time: " + time, Menu.hudMgr.alertText.text);
				Assert.Equal(time, Menu.hudMgr.mainTimerLabel.text);
			});
			Assert.Contains("Log: Did not submit to leaderboards because we're not logged in.", log);
			Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
		}
	}

	[Fact]
	public void Expo_LessonSubmitsTime_PersonalBestReadBack_DialogContinueAndRetry()
	{
		string dir = TempFolder.Create("challenge-servers");
		using (ChildProcess servers = ChildProcess.StartServers(dir, dir))
		using (GameWorld w = Offline())
		{
			Environment.SetEnvironmentVariable("GAME_WWW_REDIRECT", servers.BaseUrl);
			w.Frames(3);
			Menu.loginUsernameInputField.text = "pilot@example.com";
			Menu.OnExpoPlayButton();
			w.Frames(3);
			ChallengeManager cm = Menu.combatMgr.challengeMgr;
			Assert.Equal("Basic Movement", cm.currentChallenge.challengeName);
			Through(w, cm, 0);
			w.Frames(10);
			Through(w, cm, 1);
			string time = PRIRITIX_Utilities.FormatTimerToMilliSeconds(cm.challengeTimer);
			Assert.Equal("Lesson Complete", Menu.dialogController.titleText.text);
			Assert.True(Menu.dialogController.hub.activeSelf);

			// The submit is confirmed, then the personal best is read back from the stand-in.
			Assert.True(Until(w, () => Menu.hudMgr.personalBestTimeLabel.text == "Personal best: " + time), Menu.hudMgr.personalBestTimeLabel.text);
			servers.WaitFor("submit challengetitle=\"TUTORIAL_Basic_Movement\" userid=\"" + Sys.accountId + "\" username=\"pilot@example.com\" kit=\"0101\" challengetime=\"[0-9.]+\" checkpoints=\"\".* kept", 1);
			Assert.Equal("You hold the world record!", Menu.hudMgr.nextBestTimeLabel.text);
			LeaderboardManager.LeaderboardEntry[] scores = null;
			LeaderboardManager.ReadScores("TUTORIAL_Basic_Movement", 0, 10, e => scores = e);
			Assert.True(Until(w, () => scores != null));
			Assert.Equal("1. pilot@example.com " + time, string.Join(";", scores.Select(s => s.index + ". " + s.username + " " + s.scoreString)));

			// Retry puts the pilot back at the start; Continue past the last lesson ends the tutorials.
			Menu.dialogController.OnButtonLeftClicked();
			w.Frames(3);
			Assert.Equal(cm.currentChallenge.startPosition, Pilot.transform.position);
			Assert.Equal(-1f, cm.challengeTimer);
			Through(w, cm, 0);
			Through(w, cm, 1);
			Menu.dialogController.OnButtonRightClicked();
			Assert.True(Until(w, () => Menu.dialogController.titleText.text == "All Tutorials Finished", 2));
		}
		Sys.accountId = -1;
		TempFolder.Delete(dir);
	}

	// A run of the race: its start, then checkpoints in order, the drone in the way, a restart from the start gate.
	[Fact]
	public void Rules_GateOrder_Checkpoints_DronesGateTheGates()
	{
		using (GameWorld w = Offline())
		{
			ChallengeManager cm = PlayOffline(w, 2);
			Challenge race = cm.currentChallenge;
			ChallengeDrone drone = race.drones[0];
			Through(w, cm, 2);
			Assert.Equal(ChallengeManager.ChallengeStatus.idle, cm.currentChallengeStatus);
			Assert.False(drone.isCurrentlyActive);

			Through(w, cm, 0);
			Assert.Equal(ChallengeManager.ChallengeStatus.active, cm.currentChallengeStatus);
			Assert.Equal(1, race.currentActiveGate);
			// The drone patrols and fires at the pilot; the next gate stays shut while it lives.
			Vector3 from = drone.transform.position;
			Assert.True(w.RunUntil(() => Pilot.currentHealth < 100, 200), "pilot health " + Pilot.currentHealth);
			Assert.True(drone.transform.position.z > from.z + 1f, drone.transform.position.ToString());
			Assert.False(race.gates[1].isCurrentlyActive);
			Through(w, cm, 1);
			Assert.Equal(1, race.currentActiveGate);
			Shoot(drone, 40f);
			w.Frames(2);
			Assert.False(race.gates[1].isCurrentlyActive);
			Shoot(drone, 60f);
			w.Frames(2);
			Assert.True(race.gates[1].isCurrentlyActive);

			// Out of order: gate 2 before gate 1 does nothing; then checkpoint 1 moves on to gate 2.
			Through(w, cm, 2);
			Assert.Equal(1, race.currentActiveGate);
			Through(w, cm, 1);
			Assert.Equal(2, race.currentActiveGate);
			w.Frames(2);
			Assert.True(race.gates[2].isCurrentlyActive);

			// The start gate mid-run starts again from the top.
			Through(w, cm, 0);
			Assert.Equal(1, race.currentActiveGate);
			Assert.True(cm.challengeTimer < 0.1f, "timer " + cm.challengeTimer);
			Assert.True(drone.currentHP > 0);
			Shoot(drone, 100f);
			w.Frames(2);
			for (int i = 1; i < 4; i++) Through(w, cm, i);
			Assert.Equal(ChallengeManager.ChallengeStatus.idle, cm.currentChallengeStatus);

			// The next run's checkpoints are compared with the best run's splits.
			Through(w, cm, 0);
			Shoot(drone, 100f);
			w.Frames(30);
			Through(w, cm, 1);
			Assert.Matches(@"Checkpoint!  <color=#ff0000ff>\+[0-9:]+</color>", Menu.hudMgr.alertText.text);
		}
	}

	[Fact]
	public void Rules_RestartKey_PutsPilotAtStart_ResetsRunAndDrones()
	{
		using (GameWorld w = Offline())
		{
			ChallengeManager cm = PlayOffline(w, 2);
			Through(w, cm, 0);
			Shoot(cm.currentChallenge.drones[0], 100f);
			w.Frames(20);
			Assert.Equal(ChallengeManager.ChallengeStatus.active, cm.currentChallengeStatus);
			Input.HostPressKey(KeyCode.Return, 0f);
			w.Frames(3);
			Assert.Equal(ChallengeManager.ChallengeStatus.idle, cm.currentChallengeStatus);
			Assert.Equal(cm.currentChallenge.startPosition, Pilot.transform.position);
			Assert.Equal(0, cm.currentChallenge.currentActiveGate);
			Assert.True(cm.currentChallenge.gates[0].isCurrentlyActive);
			Assert.Equal(100f, cm.currentChallenge.drones[0].currentHP);
			Assert.False(cm.currentChallenge.drones[0].isCurrentlyActive);
		}
	}

	// Something else on the transition layer crossed mid-run is no gate: logged, and the run goes on.
	[Fact]
	public void Rules_NonGateOnTransitionLayer_IsDropped()
	{
		using (GameWorld w = Offline())
		{
			ChallengeManager cm = PlayOffline(w, 1);
			Through(w, cm, 0);
			GameObject other = new GameObject("Marker");
			other.layer = LayerManager.transitionTriggersInt;
			other.AddComponent<BoxCollider>().size = new Vector3(40f, 40f, 2f);
			other.transform.position = new Vector3(0f, 0f, 50f);
			List<string> log = Logs(() => { Pilot.transform.position = new Vector3(0f, 0f, 60f); w.Frames(2); });
			Assert.Contains("Log: Reported gate is null", log);
			Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
			Through(w, cm, 1);
			Assert.Equal("Lesson Complete", Menu.dialogController.titleText.text);
		}
	}

	// The server (child process, challenge intermission on, challenges rotated every 8 s) and this test's
	// client: challenge mode reaches the client, its time is reported and ranked, the rotation and m.challenge.
	[Fact]
	public void Server_ChallengeIntermission_ClientReportsTime_RotationAndToggle()
	{
		string dir = TempFolder.Create("challenge-server");
		Directory.CreateDirectory(Path.Combine(dir, "cfg"));
		File.WriteAllText(Path.Combine(dir, "cfg", "server.ini"), "[Server]\nLAN = 0\nIntermissionTime = 0\nChallengeTimer = 8\n");
		int port = ChildProcess.FreeUdpPort();
		using (ChildProcess server = ChildProcess.StartHost(dir, null, "server", "-CustomArgs:ip=127.0.0.1;port=" + port))
		using (GameWorld w = new GameWorld())
		{
			server.WaitFor("Server networktime initialized");
			EngineLoop.LoadScene(Scenes.Game);
			Sys.buildType = Sys.BuildType.testClient;
			w.Frames(3);
			// The test client's join (ConnectLocal) on this run's port; the first spawn takes 300 frames (6 s of game time).
			Menu.udpMgr.Connect("127.0.0.1", port.ToString());
			Assert.True(Until(w, () => Menu.combatMgr.challengeMgr != null && Pilot.playerTeam != 0 && !Pilot.isRespawning, 30));
			string name = server.WaitFor("New player's name: ").Substring(19);
			// The run starts as a challenge comes in, so that it ends within that challenge's 8 s.
			ChallengeManager cm = Menu.combatMgr.challengeMgr;
			Assert.True(Until(w, () => Menu.combatMgr.challengeMgr != null && Menu.combatMgr.challengeMgr != cm, 12));
			cm = Menu.combatMgr.challengeMgr;
			Input.HostPressKey(KeyCode.Return, 0f);
			w.Frames(3);
			Through(w, cm, 0);
			if (cm.currentChallenge.drones.Count > 0) Shoot(cm.currentChallenge.drones[0], 100f);
			w.Frames(3);
			for (int i = 1; i < cm.currentChallenge.gates.Count; i++) Through(w, cm, i);
			string time = PRIRITIX_Utilities.FormatTimerToMilliSeconds(cm.challengeTimer);
			Assert.True(Until(w, () => Menu.hudMgr.alertText.text.Contains(name + " took 1st place with time: " + time), 3), Menu.hudMgr.alertText.text);

			string first = cm.currentChallenge.challengeName;
			Assert.True(Until(w, () => Menu.hudMgr.alertText.text.Contains("Time Over. 1st: " + name), 10), Menu.hudMgr.alertText.text);
			Assert.True(Until(w, () => Menu.combatMgr.challengeMgr != null && Menu.combatMgr.challengeMgr.currentChallenge.challengeName != first, 6));

			Menu.ConsoleInputField.text = "m.challenge";
			Menu.OnSubmitConsoleCommand();
			Assert.True(Until(w, () => Menu.combatMgr.challengeMgr == null, 3));
			Menu.ConsoleInputField.text = "m.challenge";
			Menu.OnSubmitConsoleCommand();
			Assert.True(Until(w, () => Menu.combatMgr.challengeMgr != null, 3));
			server.Send("quit");
			Assert.True(server.WaitForExit(10));
		}
		TempFolder.Delete(dir);
	}
}
