using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Server-side match rewards. Each reward adds score to the earner's ClientInfo (shown on the
/// scoreboard, which MenuManager refreshes on its own timer) and credits to their BurstManager,
/// which sends the new balance to clients. After a match the final scores go to every client.
/// </summary>
public static class ScoringManager
{
	public class RewardInput
	{
		public NetSyncer earner;
		public string rewardType;
		public float amount;

		public RewardInput(NetSyncer Earner, string RewardType, float Amount)
		{
			earner = Earner;
			rewardType = RewardType;
			amount = Amount;
		}
	}

	/// <summary>
	/// Score and credits per unit of each reward. Units: Kill and FlagCapture count events,
	/// AutoIncome counts seconds alive, FlagData counts stage progress (a full data flag is 0.35),
	/// HealOther counts 5 HP healed, ShieldSphereSlow and SpeedGateUse count uses.
	/// </summary>
	static readonly Dictionary<string, Vector2> rewardValues = new Dictionary<string, Vector2>()
	{
		{ "Kill", new Vector2(100, 100) },
		{ "AutoIncome", new Vector2(1, 1) },
		{ "FlagData", new Vector2(1000, 1000) },
		{ "FlagCapture", new Vector2(200, 200) },
		{ "HealOther", new Vector2(10, 10) },
		{ "ShieldSphereSlow", new Vector2(5, 5) },
		{ "SpeedGateUse", new Vector2(10, 10) },
	};

	public static void GiveReward(RewardInput reward)
	{
		if (UDPManager.isServer != true || reward == null)
		{
			return;
		}

		if (reward.earner == null)
		{
			Debug.LogWarning("Reward " + reward.rewardType + " has no earner");
			return;
		}

		Vector2 value;
		if (!rewardValues.TryGetValue(reward.rewardType, out value))
		{
			Debug.LogWarning("Unknown reward type " + reward.rewardType);
			return;
		}

		int points = Mathf.RoundToInt(reward.amount * value.x);
		int credits = Mathf.RoundToInt(reward.amount * value.y);

		NetworkTrafficManager.ClientInfo client = NetworkTrafficManager.GetClientFromOwner(reward.earner.owner);
		if (client != null)
		{
			client.score += points;
			if (reward.rewardType == "FlagCapture")
			{
				client.caps += (int)reward.amount;
			}
		}

		PlayerManager playerMgr = reward.earner.GetComponent<PlayerManager>();
		if (playerMgr != null && playerMgr.burstMgr != null && credits > 0)
		{
			playerMgr.burstMgr.EarnExp(credits);
		}
	}

	/// <summary>
	/// Sends the finished match's scores, best first, to every client (MenuManager.OnReceivePostGameData).
	/// Runs before the scores are reset.
	/// </summary>
	public static void PreparePostGameScreen(int winningTeam)
	{
		if (UDPManager.isServer != true)
		{
			return;
		}

		List<NetworkTrafficManager.ClientInfo> clients = new List<NetworkTrafficManager.ClientInfo>(NetworkTrafficManager.connectedClients);
		clients.Sort();

		ScoreboardEntry.ScoreEntryData[] entries = new ScoreboardEntry.ScoreEntryData[clients.Count];
		for (int i = 0; i < clients.Count; i++)
		{
			// the ping is round trip, half of it is the way to the client
			entries[i] = new ScoreboardEntry.ScoreEntryData(clients[i].pilotName, (int)(clients[i].ping / 2), clients[i].score, clients[i].team);
		}

		ScoreboardEntry.PostGamePayload payload = new ScoreboardEntry.PostGamePayload(entries, winningTeam);
		NetworkTrafficManager.QueueRPCUpdateForClients(0, "OnReceivePostGameData", NetworkSerializer.sClass(payload, typeof(ScoreboardEntry.PostGamePayload)));
	}
}
