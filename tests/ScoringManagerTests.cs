// ScoringManager, the server's match rewards and post-game scores.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ScoringManagerTests
{
	/// <summary>
	/// Registers the client in connectedClients so rewards and the post-game screen can find it by
	/// id; its NetworkPlayer is a default one.
	/// </summary>
	static NetworkTrafficManager.ClientInfo Client(int id, string name, int team)
	{
		NetworkTrafficManager.ClientInfo c = new NetworkTrafficManager.ClientInfo(new NetworkPlayer());
		c.id = id;
		c.pilotName = name;
		c.team = team;
		NetworkTrafficManager.connectedClients.Add(c);
		return c;
	}

	/// <summary>
	/// The syncer's owner is the client id that a reward on this syncer credits.
	/// </summary>
	static NetSyncer Syncer(int owner)
	{
		NetSyncer s = GameWorld.Add<NetSyncer>("Player" + owner);
		s.owner = owner;
		return s;
	}

	[Fact]
	public void Rewards_ScoreTheEarnerAndEndInThePostGamePayload()
	{
		using (new GameWorld())
		{
			// Rewards are granted only on the server, and the RPC buffer is reset so the post-game
			// RPC can be found by name below.
			UDPManager.isServer = true;
			NetworkTrafficManager.connectedClients = new List<NetworkTrafficManager.ClientInfo>();
			NetworkTrafficManager.rpcBuffer = new List<NetworkTrafficManager.RPCUpdate>();
			NetworkTrafficManager.ClientInfo ann = Client(1, "Ann", 0);
			NetworkTrafficManager.ClientInfo bob = Client(2, "Bob", 1);
			// A stored ping of 80 shows up as 40 in the payload entry checked below.
			ann.ping = 80;

			ScoringManager.GiveReward(new ScoringManager.RewardInput(Syncer(2), "Kill", 1));
			ScoringManager.GiveReward(new ScoringManager.RewardInput(Syncer(1), "FlagCapture", 1));
			// FlagData scales its amount by 1000, so 0.35 gives 350; Kill gives 100, FlagCapture
			// gives 200 plus one cap, and AutoIncome adds its amount unchanged, so Ann ends with
			// 200 + 350 + 12 = 562.
			ScoringManager.GiveReward(new ScoringManager.RewardInput(Syncer(1), "FlagData", 0.35f));
			ScoringManager.GiveReward(new ScoringManager.RewardInput(Syncer(1), "AutoIncome", 12));
			Assert.Equal(100, bob.score);
			Assert.Equal(200 + 350 + 12, ann.score);
			Assert.Equal(1, ann.caps);
			Assert.Equal(0, bob.caps);

			// The argument becomes the payload's winnerTeam; the scores leave as an
			// OnReceivePostGameData RPC whose params hold the serialized payload.
			ScoringManager.PreparePostGameScreen(1);
			NetworkTrafficManager.RPCUpdate rpc = NetworkTrafficManager.rpcBuffer.Find(r => r.rpcName == "OnReceivePostGameData");
			ScoreboardEntry.PostGamePayload payload = (ScoreboardEntry.PostGamePayload)NetworkSerializer.dClass(rpc.rpcParams, typeof(ScoreboardEntry.PostGamePayload));
			Assert.Equal(1, payload.winnerTeam);
			Assert.Equal(new[] { "Ann", "Bob" }, System.Array.ConvertAll(payload.scoreEntries, e => e.name));
			Assert.Equal(562, payload.scoreEntries[0].score);
			Assert.Equal(40, payload.scoreEntries[0].ping);
			Assert.Equal(1, payload.scoreEntries[1].team);
		}
	}

	[Fact]
	public void Rewards_IgnoredOffServerUnknownTypeOrNoEarner()
	{
		using (new GameWorld())
		{
			NetworkTrafficManager.connectedClients = new List<NetworkTrafficManager.ClientInfo>();
			NetworkTrafficManager.ClientInfo ann = Client(1, "Ann", 0);
			UDPManager.isServer = false;
			// Off the server this Kill is dropped.
			ScoringManager.GiveReward(new ScoringManager.RewardInput(Syncer(1), "Kill", 1));
			UDPManager.isServer = true;
			// An unknown reward type, a null earner syncer and a null input are each ignored
			// without throwing, so the score stays at zero.
			ScoringManager.GiveReward(new ScoringManager.RewardInput(Syncer(1), "Dance", 1));
			ScoringManager.GiveReward(new ScoringManager.RewardInput(null, "Kill", 1));
			ScoringManager.GiveReward(null);
			Assert.Equal(0, ann.score);
		}
	}
}
