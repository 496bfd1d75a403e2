// Fly and walk: the pilot in offline play (the Play Offline button, then Escape out of the challenge list
// respawns it), moved by the movement keys through InputManager and PlayerManager under the engine's plain physics.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class FlyTests
{
	// Offline play as a client (no role argument): spawned at PlayerSpawn_Stage1A and launched forward in zero-g.
	static PlayerManager Fly(GameWorld world)
	{
		Sys.buildType = Sys.BuildType.client;
		world.Frames(3);
		GameObject.Find("_Manager").GetComponent<MenuManager>().OnPlayOfflineButton();
		world.Frames(3);
		Hold(world, KeyCode.Escape, 1);
		PlayerManager p = CombatManager._localPlayerMgr;
		Assert.True(world.RunUntil(() => p.currentPlayerState == PlayerManager.PlayerState.ZeroGrav, 400));
		return p;
	}

	static void Hold(GameWorld world, KeyCode key, int frames)
	{
		Input.HostSetKey(key, true);
		world.Frames(frames);
		Input.HostSetKey(key, false);
		world.Frames(1);
	}

	// Puts the pilot somewhere still (as a teleport does: the transition check starts again from there).
	static void Place(GameWorld world, PlayerManager p, Vector3 at, Quaternion rotation)
	{
		p.transform.position = at;
		p.transform.rotation = rotation;
		p.currentVelocity = Vector3.zero;
		p.hasBeenManuallyMoved = true;
		world.Frames(2);
	}

	[Fact]
	public void MovementKeys_BrakeThrustRollAndBoostInZeroG()
	{
		using (GameWorld world = new GameWorld("_MultiplayerMap"))
		{
			PlayerManager p = Fly(world);
			Assert.Equal(80f, Vector3.Dot(p.currentVelocity, p.transform.forward), 1);
			float z = p.transform.position.z;
			world.Frames(10);
			Assert.True(p.transform.position.z > z + 15f);

			Hold(world, KeyCode.LeftShift, 50);
			Assert.True(p.currentVelocity.magnitude < 1f);

			Hold(world, KeyCode.W, 50);
			Assert.Equal(Mathf.Sqrt(p.normalMaxSpeed), Vector3.Dot(p.currentVelocity, p.transform.forward), 1);

			Hold(world, KeyCode.Q, 25);
			Assert.True(Vector3.Angle(p.transform.up, Vector3.up) > 30f);
			world.Frames(10);
			Vector3 up = p.transform.up;
			world.Frames(20);
			Assert.True(Vector3.Angle(p.transform.up, up) < 1f);

			Hold(world, KeyCode.F, 1);
			Assert.Equal(120f, Vector3.Dot(p.currentVelocity, p.transform.forward), 1);
			Assert.Equal(100, p.currentHealth);
			Assert.True(p.currentSoftDamage > 19f);
		}
	}

	// The boost hurts the pilot itself, so its damage becomes soft damage that wears off; none while too hurt.
	[Fact]
	public void Boost_CostsSoftDamageThatRecovers_AndIsDeniedWhenTooHurt()
	{
		using (GameWorld world = new GameWorld("_MultiplayerMap"))
		{
			PlayerManager p = Fly(world);
			Hold(world, KeyCode.F, 1);
			Assert.Equal(100, p.currentHealth);
			Assert.InRange(p.currentSoftDamage, 19f, 20f);
			world.Frames(50);
			Assert.InRange(p.currentSoftDamage, 9f, 11f);
			world.Frames(60);
			Assert.Equal(0f, p.currentSoftDamage);

			// Online the client sends the boost as damage from the pilot's own owner; the server keeps it soft.
			p.netSyncer.owner = 3;
			PlayerManager.localPlayerTeam = 1;
			UDPManager.isServer = false;
			Hold(world, KeyCode.F, 1);
			List<NetworkTrafficManager.Snapshot> sent = (List<NetworkTrafficManager.Snapshot>)typeof(NetworkTrafficManager)
				.GetField("snapshotBuffer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameObject.Find("_Manager").GetComponent<NetworkTrafficManager>());
			byte[] boost = sent.SelectMany(x => x.rpcUpdates).Concat(NetworkTrafficManager.rpcBuffer).First(r => r.rpcName == "OnClientDamage").rpcParams;
			UDPManager.isServer = true;
			NetworkTrafficManager.connectedClients = new List<NetworkTrafficManager.ClientInfo> { new NetworkTrafficManager.ClientInfo(new NetworkPlayer()) { id = 3 } };
			p.currentSoftDamage = 0f;
			p.OnClientDamage(boost);
			Assert.Equal(100, p.currentHealth);
			Assert.True(p.currentSoftDamage > 0f);
			UDPManager.isServer = null;

			p.SetHealth(10);
			p.currentSoftDamage = 15f;
			p.currentSoftDamageRecoveryTime = 10f;
			Hold(world, KeyCode.LeftShift, 50);
			Hold(world, KeyCode.F, 1);
			Assert.True(p.currentVelocity.magnitude < 1f);
			Assert.Equal(10, p.currentHealth);
		}
	}

	// Down through the transition slab on top of the gravity zone: the pilot turns to the zone's gravity, falls,
	// stands on the floor, walks, and a full jump carries it back up through the slab into zero-g.
	[Fact]
	public void GravityTransition_EnterWalkJumpAndLeave()
	{
		using (GameWorld world = new GameWorld("_MultiplayerMap"))
		{
			PlayerManager p = Fly(world);
			Place(world, p, new Vector3(0f, -30f, 800f), Quaternion.identity);
			Input.HostSetKey(KeyCode.LeftControl, true);
			Assert.True(world.RunUntil(() => p.currentPlayerState == PlayerManager.PlayerState.ZeroGravToNormGrav, 150));
			Input.HostSetKey(KeyCode.LeftControl, false);
			Assert.InRange(p.transform.position.y, -46f, -44f);
			Assert.True(world.RunUntil(() => p.isGrounded, 150));
			Assert.Equal(PlayerManager.PlayerState.NormGrav, p.currentPlayerState);
			Assert.Equal(-96f, p.transform.position.y, 1);

			float z = p.transform.position.z;
			Hold(world, KeyCode.W, 50);
			Assert.True(p.transform.position.z > z + 1f);
			Assert.Equal(-96f, p.transform.position.y, 1);

			Hold(world, KeyCode.Space, 30);
			Assert.False(p.isGrounded);
			Assert.True(world.RunUntil(() => p.currentPlayerState == PlayerManager.PlayerState.ZeroGrav, 100));
			Assert.InRange(p.transform.position.y, -56f, -44f);
			Assert.True(p.currentVelocity.y > 0f);
		}
	}

	// Into the zone's side (no transition on the way): its trigger volume turns gravity on.
	[Fact]
	public void GravityZoneVolume_EnteredFromTheSide()
	{
		using (GameWorld world = new GameWorld("_MultiplayerMap"))
		{
			PlayerManager p = Fly(world);
			Place(world, p, new Vector3(210f, -80f, 800f), Quaternion.Euler(0f, -90f, 0f));
			Input.HostSetKey(KeyCode.W, true);
			Assert.True(world.RunUntil(() => p.currentPlayerState != PlayerManager.PlayerState.ZeroGrav, 100));
			Input.HostSetKey(KeyCode.W, false);
			Assert.InRange(p.transform.position.x, 200f, 202f);
			Assert.True(world.RunUntil(() => p.isGrounded, 150));
			Assert.Equal(PlayerManager.PlayerState.NormGrav, p.currentPlayerState);
		}
	}

	// Aiming down at the spider surface from within reach, the spider key lands the pilot on it (standing height
	// over its top); it walks there and jumps off into zero-g. Upside down, the same key boosts instead.
	[Fact]
	public void SpiderSurface_LandWalkAndJumpOff_NotUpsideDown()
	{
		using (GameWorld world = new GameWorld("_MultiplayerMap"))
		{
			PlayerManager p = Fly(world);
			Place(world, p, new Vector3(0f, 30f, -800f), Quaternion.Euler(45f, 0f, 180f));
			Hold(world, KeyCode.F, 1);
			Assert.Equal(PlayerManager.PlayerState.ZeroGrav, p.currentPlayerState);
			Assert.True(p.currentSoftDamage > 0f);

			Place(world, p, new Vector3(0f, 30f, -800f), Quaternion.Euler(45f, 0f, 0f));
			world.Frames(30);
			Hold(world, KeyCode.F, 1);
			Assert.Equal(PlayerManager.PlayerState.ZeroGravToSpider, p.currentPlayerState);
			Assert.True(world.RunUntil(() => p.currentPlayerState == PlayerManager.PlayerState.Spider, 100));
			world.Frames(10);
			Assert.Equal(4f, p.transform.position.y, 1);
			Assert.True(Vector3.Angle(p.transform.up, Vector3.up) < 1f);

			float z = p.transform.position.z;
			Hold(world, KeyCode.W, 50);
			Assert.True(p.transform.position.z > z + 1f);
			Assert.Equal(PlayerManager.PlayerState.Spider, p.currentPlayerState);

			Hold(world, KeyCode.Space, 10);
			Assert.Equal(PlayerManager.PlayerState.ZeroGrav, p.currentPlayerState);
		}
	}
}
