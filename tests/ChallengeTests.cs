// G14 challenges (scratch).
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class ChallengeTests
{
	readonly ITestOutputHelper output;
	public ChallengeTests(ITestOutputHelper o) { output = o; }

	[Fact]
	public void Explore()
	{
		List<string> log = new List<string>();
		Application.LogCallback cb = (t, st, ty) => { lock (log) log.Add(ty + ": " + t + (ty == LogType.Exception ? "\n" + st : "")); };
		Application.logMessageReceived += cb;
		try
		{
			using (GameWorld w = new GameWorld(Scenes.Game))
			{
				w.Frames(5);
				MenuManager menu = GameObject.Find("_Manager").GetComponent<MenuManager>();
				menu.OnPlayOfflineButton();
				w.Frames(5);
				ChallengeListItem[] items = menu.challengeScrollList.GetComponentsInChildren<ChallengeListItem>();
				log.Add("items " + items.Length);
				items[2].OnClick();
				w.Frames(5);
				CombatManager combat = menu.combatMgr;
				ChallengeManager cm = combat.challengeMgr;
				log.Add("cm " + cm + " gates " + cm.currentChallenge.gates.Count);
				PlayerManager p = CombatManager._localPlayerMgr;
				for (int g = 0; g < cm.currentChallenge.gates.Count; g++)
				{
					ChallengeGate gate = cm.currentChallenge.gates[g];
					log.Add("gate " + g + " " + gate.transform.position + " " + gate.gateType + " active " + gate.isCurrentlyActive + " layer " + gate.gameObject.layer);
				}
				log.Add("player " + p.transform.position + " status " + cm.currentChallengeStatus);
			}
		}
		finally { Application.logMessageReceived -= cb; foreach (string l in log) output.WriteLine(l); }
	}
}
