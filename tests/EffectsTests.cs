// Effects, demos and dev tests that nothing in src calls, run as components under the engine stand-in (one test per family).
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EffectsTests
{
	static void Near(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + " got " + actual);
	}

	[Fact]
	public void Animators_TurnMoveAndSnap()
	{
		using (GameWorld w = new GameWorld(null, 0.1f))
		{
			Rotator rotator = GameWorld.Add<Rotator>();
			rotator.axis = new Vector3(0, 5, 0);
			rotator.spd = 90;
			RotateAround orbiter = GameWorld.Add<RotateAround>();
			orbiter.Target = new GameObject("centre").transform;
			orbiter.Speed = 90;
			orbiter.transform.position = new Vector3(1, 0, 0);
			DemoPlatformMover platform = GameWorld.Add<DemoPlatformMover>();
			platform.MoveSpeed = 10;
			RandomPos wanderer = GameWorld.Add<RandomPos>();
			wanderer.transform.position = new Vector3(50, 0, 0);
			ProFlares.Zoom zoom = GameWorld.Add<ProFlares.Zoom>();
			GameObject snapper = new GameObject("snapper");
			snapper.SetActive(false);
			snapper.AddComponent<PositionSetter>().posToSet = new Vector3(3, 4, 5);
			snapper.SetActive(true);
			Input.HostSetKey(KeyCode.UpArrow, true);

			w.Frames(5);
			Near(new Vector3(0, 5, 0), platform.transform.position); // 10 units each way at 10/s: half way up
			w.Frames(5);
			Near(new Vector3(0, 90, 0), rotator.transform.eulerAngles);
			Near(new Vector3(0, 0, -1), orbiter.transform.position);
			Near(new Vector3(0, 10, 0), platform.transform.position);
			Near(new Vector3(0, 0, 1), zoom.transform.localPosition); // 0.1 a frame while the key is held
			Near(new Vector3(3, 4, 5), snapper.transform.position);

			w.Frames(5);
			Near(new Vector3(0, 5, 0), platform.transform.position); // on its way back
			w.Frames(15);
			Near(new Vector3(0, 0, 3), zoom.transform.localPosition); // clamped
			Vector3 offset = wanderer.transform.position - new Vector3(50, 0, 0);
			Assert.NotEqual(Vector3.zero, offset); // moved within 2.5 s, within range of its first place
			Assert.True(Mathf.Abs(offset.x) <= 2 && Mathf.Abs(offset.y) <= 2 && Mathf.Abs(offset.z) <= 2, offset.ToString());
		}
	}

	[Fact]
	public void Effects_SmokeExplosionsAndFlare()
	{
		using (GameWorld w = new GameWorld(null, 0.1f))
		{
			GameObject puff = GameObject.CreatePrefab("Puff");
			SmokePuff puffScript = puff.AddComponent<SmokePuff>();
			puffScript.sizeCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			puffScript.driftDirection = Vector3.up;
			puffScript.maxSize = 2;
			SmokeStack stack = GameWorld.Add<SmokeStack>();
			stack.smokePrefab = puff;
			stack.frequency = 0.5f;

			FireDissolveExplosion fire = GameWorld.Add<MeshRenderer>("fire").gameObject.AddComponent<FireDissolveExplosion>();
			fire.gameObject.AddComponent<AudioSource>();
			fire.scaleRange = new Vector2(1, 5);
			fire.duration = 0.5f;
			VolumetricExplosion volume = GameWorld.Add<MeshRenderer>("volume").gameObject.AddComponent<VolumetricExplosion>();
			GenericExplosion generic = GameWorld.Add<GenericExplosion>();
			generic.dissipationDuration = 1;

			w.Frames(3);
			Assert.Equal(2.6f, fire.transform.localScale.x, 3);
			Assert.Equal(0.4f, fire.GetComponent<Renderer>().material.GetFloat("_Dissolve"), 3);
			Vector4 channels = volume.GetComponent<Renderer>().material.GetVector("_ChannelFactor");
			Assert.Equal(1f, channels.x + channels.y + channels.z, 3);

			w.Frames(8); // 1.1 s
			Assert.True(generic != null);
			SmokePuff[] puffs = Object.FindObjectsOfType<SmokePuff>();
			Assert.InRange(puffs.Length, 2, 3); // one every 0.5 s after the first, each lasting 1 s
			Assert.Contains(puffs, p => p.transform.position.y > 0.1f && p.transform.localScale.x > 0.1f && p.transform.localScale.x < 2f);
			w.Frames(7);
			Assert.True(generic == null); // 0.15 s to grow, 1 s to fade
			Assert.True(fire == null); // a second after the dissolve ended
			stack.enabled = false;
			w.Frames(15);
			Assert.Empty(Object.FindObjectsOfType<SmokePuff>());

			// The close flare dims with the local pilot's distance (clients only).
			UDPManager.isServer = false;
			GameObject pilot = new GameObject("pilot");
			pilot.SetActive(false);
			PlayerManager pm = pilot.AddComponent<PlayerManager>();
			pm.hitbox = pilot.AddComponent<PlayerHitbox>();
			CombatManager._localPlayerMgr = pm;
			try
			{
				LensFlare lens = GameWorld.Add<LensFlare>("flare");
				CloseFlareController flare = lens.gameObject.AddComponent<CloseFlareController>();
				flare.distanceRange = new Vector2(0, 10);
				flare.brightnessRange = new Vector2(0, 1);
				flare.brightnessCurve = AnimationCurve.Linear(0, 0, 1, 1);
				lens.transform.position = new Vector3(2.5f, 0, 0);
				w.Frames(1);
				Assert.Equal(0.75f, lens.brightness, 3);
				lens.transform.position = new Vector3(20, 0, 0);
				w.Frames(1);
				Assert.Equal(0f, lens.brightness, 3);
			}
			finally { CombatManager._localPlayerMgr = null; }
		}
	}

	static Mesh Quad()
	{
		Mesh m = new Mesh();
		m.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0) };
		m.triangles = new[] { 0, 2, 1, 1, 2, 3 };
		return m;
	}

	[Fact]
	public void MeshTools_ColourDeformAndBuildFromTerrain()
	{
		using (GameWorld w = new GameWorld(null, 0.1f))
		{
			Mesh shared = Quad();
			MeshFilter whole = GameWorld.Add<MeshFilter>("whole");
			whole.sharedMesh = shared;
			whole.gameObject.AddComponent<ColorChanger>();
			MeshFilter perVertex = GameWorld.Add<MeshFilter>("perVertex");
			perVertex.sharedMesh = shared;
			perVertex.gameObject.AddComponent<ColorChangerVertex>();
			MeshFilter wobble = GameWorld.Add<MeshFilter>("wobble");
			wobble.sharedMesh = shared;
			wobble.gameObject.AddComponent<RecalculateNormals>();

			Terrain terrain = GameWorld.Add<Terrain>();
			terrain.terrainData.heightmapResolution = 3;
			terrain.terrainData.size = new Vector3(4, 10, 4);
			float[,] heights = new float[3, 3];
			heights[2, 1] = 0.5f; // x 1, z 2
			terrain.terrainData.SetHeights(0, 0, heights);
			Material mat = new Material(Shader.Find("Standard"));
			GameObject planeObject = new GameObject("plane");
			planeObject.SetActive(false);
			planeObject.AddComponent<DrawPlane>().mat = mat;
			planeObject.SetActive(true);

			w.Frames(20);
			Color[] colours = whole.mesh.colors;
			Assert.Equal(4, colours.Length);
			Assert.All(colours, c => Assert.Equal(colours[0], c));
			Assert.NotEqual(Color.black, colours[0]);
			Color[] vertexColours = perVertex.mesh.colors;
			Assert.NotEqual(vertexColours[0], vertexColours[3]);
			Assert.Empty(shared.colors); // each object coloured its own copy

			Vector3[] moved = wobble.mesh.vertices;
			Vector3[] original = shared.vertices;
			for (int i = 0; i < 4; i++)
			{
				Assert.Equal(original[i].x, moved[i].x);
				Assert.Equal(original[i].y, moved[i].y);
			}
			Assert.Contains(moved, v => v.z != 0f);
			Assert.Equal(4, wobble.mesh.normals.Length);

			Mesh plane = planeObject.GetComponent<MeshFilter>().mesh;
			Assert.Equal(9, plane.vertexCount);
			Assert.Equal(24, plane.triangles.Length);
			Assert.Equal(new Vector3(2, 5, 4), plane.vertices[2 + 1 * 3]); // 2 units a sample; height 0.5 × 10
			Assert.Same(mat, planeObject.GetComponent<Renderer>().sharedMaterial);
		}
	}

	[Fact]
	public void ImageEffects_PixelBoyDrawsToTheCameraTargetAndBlitterToTheScreen()
	{
		using (GameWorld w = new GameWorld())
		{
			RenderTexture target = new RenderTexture(640, 360, 24);
			Camera pixelCam = GameWorld.Add<Camera>("pixelCam");
			pixelCam.targetTexture = target;
			pixelCam.gameObject.AddComponent<PixelBoy>().cam = pixelCam;
			RenderTexture.active = null;
			w.Frames(2);
			Assert.Same(target, RenderTexture.active);

			pixelCam.gameObject.SetActive(false);
			Camera blitCam = GameWorld.Add<Camera>("blitCam");
			blitCam.targetTexture = target;
			blitCam.gameObject.AddComponent<CameraBlitter>();
			w.Frames(2);
			Assert.Null(RenderTexture.active); // it ignores the target and draws to the screen
		}
	}

	[Fact]
	public void Testers_CollisionZoneCubeMapAndRadius()
	{
		using (GameWorld w = new GameWorld(null, 0.1f))
		{
			GameObject wall = new GameObject("wall");
			wall.AddComponent<BoxCollider>();
			wall.transform.position = new Vector3(0, 0, 5);
			CollisionTest collision = GameWorld.Add<CollisionTest>();
			collision.movingObject = new GameObject("mover").transform;
			collision.desiredPositionGuide = new GameObject("guide").transform;
			collision.desiredPositionGuide.position = new Vector3(0, 0, 10);
			w.Frames(7);
			// Stopped in front of the wall's face (z 4.5) by the radius 0.5 plus the skin 0.1.
			Near(new Vector3(0, 0, 3.9f), collision.movingObject.position);
			Object.Destroy(collision.gameObject);

			GameObject zone = new GameObject("zone");
			zone.AddComponent<BoxCollider>().size = new Vector3(10, 10, 10);
			zone.layer = LayerManager.normGravZoneVolumeInt;
			Assert.True(ZoneTester.CheckNormGravZone(new Vector3(1, 2, 3)));
			Assert.False(ZoneTester.CheckNormGravZone(new Vector3(-20, -20, -20)));
			Assert.Equal(2, ZoneTester.lastHitPositions.Count);
			Assert.False(ZoneTester.CheckNormGravZone(new Vector3(0, 0, 40)));
			// A thin zone whose face lies within a unit before the zone's own face on the line does not hide that face.
			GameObject slab = new GameObject("slab");
			slab.AddComponent<BoxCollider>().size = new Vector3(100, 100, 0.3f);
			slab.transform.position = new Vector3(0, 0, 5.35f);
			slab.layer = LayerManager.normGravZoneVolumeInt;
			Assert.True(ZoneTester.CheckNormGravZone(new Vector3(1, 2, 3)));

			CubeMapGenerator cubeMap = GameWorld.Add<CubeMapGenerator>();
			Input.HostPressKey(KeyCode.K, 0.05f);
			w.Frames(2);
			Near(new Vector3(0, 270, 0), cubeMap.transform.eulerAngles); // first face: right
			w.Frames(5);
			Near(new Vector3(0, 180, 0), cubeMap.transform.eulerAngles); // sixth face: back

			RadiusChecker radius = GameWorld.Add<RadiusChecker>();
			radius.transform.localScale = Vector3.one * 2;
			radius.target = new GameObject("target").transform;
			radius.target.position = new Vector3(0, 0, 5);
			List<string> logs = new List<string>();
			Application.LogCallback cb = (text, stack, type) => logs.Add(text);
			Application.logMessageReceived += cb;
			w.Frames(1);
			Application.logMessageReceived -= cb;
			Assert.Contains("Radius 2 distance: 5", logs);
		}
	}
}
