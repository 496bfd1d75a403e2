// IXTENORConfig through its example component Test, and PRIRITIX_Utilities, TelosUtilities, MemoryManager.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EngineHostedTests
{
	// Errors and warnings logged while the action runs.
	static List<string> Logged(Action action, LogType type)
	{
		List<string> lines = new List<string>();
		Application.LogCallback cb = (text, stack, t) => { if (t == type) lines.Add(text); };
		Application.logMessageReceived += cb;
		try { action(); }
		finally { Application.logMessageReceived -= cb; }
		return lines;
	}

	/// <summary>
	/// The config values are static and shared by every test, so each test sets these starting
	/// values before and after it runs.
	/// </summary>
	static void ResetConfig()
	{
		IXTENORConfig.TestBool = false;
		IXTENORConfig.TestFloat = 1f;
		IXTENORConfig.TestString = "TestString";
		IXTENORConfig.HelpKey = KeyCode.F1;
		IXTENORConfig.TestInt = -1;
	}

	[Fact]
	public void TestComponent_LoadsGameConfigThenUserFileThenString()
	{
		ResetConfig();
		using (new GameWorld())
		{
			// The asset sets four values, and the quotes around its string are expected to be
			// removed.
			Resources.Register("GameConfig", new TextAsset("TestBool=1\nTestFloat=2.5\nTestString=\"from asset\"\nHelpKey=F2"));
			// The user file, with CRLF line ends and a comment line, overrides only TestString,
			// and the asset's other values must survive it.
			File.WriteAllText(Application.persistentDataPath + "/GameConfig.txt", "// user file\r\nTestString=from file\r\n");
			// One frame after adding the component lets it load the asset, the file and the
			// string, and its warnings are collected along the way.
			List<string> warnings = Logged(() => { GameWorld.Add<Test>(); EngineLoop.Frame(); }, LogType.Warning);
			Assert.Contains(" --- After simple ProcessString --- ", warnings);
			Assert.True(IXTENORConfig.TestBool);
			Assert.Equal(2.5f, IXTENORConfig.TestFloat);
			Assert.Equal("from file", IXTENORConfig.TestString);
			Assert.Equal(KeyCode.F2, IXTENORConfig.HelpKey);
			// TestInt appears in neither the asset nor the file, so 4321 is expected from the
			// string the component processes last.
			Assert.Equal(4321, IXTENORConfig.TestInt);
		}
		ResetConfig();
	}

	[Fact]
	public void BadLinesAreLoggedOrSkipped()
	{
		ResetConfig();
		using (GameWorld w = new GameWorld())
		{
			string text = "// TestInt=5\n\nno equals sign\n=7\nTestFloat=\nTestInt=abc\nNoSuchSetting=3\nTestBool=2\nTestString=\"open quote\nTestInt=12";
			List<string> errors = Logged(() => IXTENORConfig.ProcessString(text), LogType.Error);
			// The line numbers in the messages count from 0: index 3 is "=7" and index 4 is
			// "TestFloat=". The comment, the blank line, the line with no equals sign and the
			// unknown name log nothing.
			Assert.Equal(new[] {
				"empty config variable name on line 3",
				"missing config data on line 4",
				"Could not parse 'abc' as System.Int32",
				"Could not parse '2' as System.Boolean" }, errors);
			// The last line sets 12 over the bad int. The empty TestFloat and the bad bool keep
			// their reset values, and the unclosed quote is dropped from the start of the string.
			Assert.Equal(12, IXTENORConfig.TestInt);
			Assert.Equal(1f, IXTENORConfig.TestFloat);
			Assert.False(IXTENORConfig.TestBool);
			Assert.Equal("open quote", IXTENORConfig.TestString);

			// Set<T>: an int is taken for a float; another wrong type is logged; an unknown name is refused.
			Assert.True(IXTENORConfig.Set("TestFloat", 3));
			Assert.Equal(3f, IXTENORConfig.Get("TestFloat"));
			// Set still returns true for a known name given a wrong type, and only the logged
			// error shows the failure.
			Assert.Equal(new[] { "Config for 'TestInt' is the wrong type." }, Logged(() => Assert.True(IXTENORConfig.Set("TestInt", "x")), LogType.Error));
			// An unknown name makes Set return false and Get return null.
			Assert.False(IXTENORConfig.Set("Missing", 1));
			Assert.Null(IXTENORConfig.Get("Missing"));

			// A missing file is created empty and changes nothing; a missing asset changes nothing.
			string path = w.File("user.cfg");
			IXTENORConfig.ProcessFile(path);
			Assert.True(File.Exists(path));
			IXTENORConfig.ProcessAsset("NoSuchAsset");
			// Neither the new empty file nor the missing asset changed the 12 set above.
			Assert.Equal(12, IXTENORConfig.TestInt);
		}
		ResetConfig();
	}

	[Fact]
	public void VersionComparison_WithAndWithoutLastPart()
	{
		Assert.True(PRIRITIX_Utilities.CheckIfUpToDate("1.241.31.5", "1.241.31.5"));
		Assert.False(PRIRITIX_Utilities.CheckIfUpToDate("1.241.31.5", "1.241.31.6"));
		// A current version newer than the latest still gives false, so the check is for equality,
		// not for being at least as new.
		Assert.False(PRIRITIX_Utilities.CheckIfUpToDate("1.241.32.0", "1.241.31.0"));
		// With false as the third argument the last part is ignored, so 1.241.31 matches, while 31
		// against 32 does not.
		Assert.True(PRIRITIX_Utilities.CheckIfUpToDate("1.241.31.5", "1.241.31.6", false));
		Assert.False(PRIRITIX_Utilities.CheckIfUpToDate("1.241.31.5", "1.241.32.6", false));
		Assert.True(PRIRITIX_Utilities.CheckIfUpToDate("1.2.0.4", "1.2.0.9", false));
		// The default build version "1.0.0.0" keeps its major part (it threw before).
		Assert.True(PRIRITIX_Utilities.CheckIfUpToDate("1.0.0.0", "1.0.0.3", false));
		Assert.False(PRIRITIX_Utilities.CheckIfUpToDate("1.0.0.0", "2.0.0.0", false));
		Assert.Equal("1.0", PRIRITIX_Utilities.GetVersionWithoutLast(new Version("1.0.0.7")).ToString());
		Assert.Equal("3.4.5", PRIRITIX_Utilities.GetVersionWithoutLast(new Version("3.4.5.6")).ToString());
		// Each part after the first takes three decimal places: 1 + 2 / 1000 + 34 / 1000000 =
		// 1.002034.
		Assert.Equal(1.002034f, PRIRITIX_Utilities.GetVersionNumberFloat("1.2.34"));
	}

	[Fact]
	public void TimerStringsAndCurves()
	{
		// 125.7 s is 2 minutes and 5 s, and the fraction is dropped, not rounded up to 06.
		Assert.Equal("02:05", PRIRITIX_Utilities.FormatTimerToSeconds(125.7f));
		// A negative time gives the dashed form, and so does 9999 s in the millisecond format
		// below.
		Assert.Equal("--:--", PRIRITIX_Utilities.FormatTimerToSeconds(-1f));
		// 65.25 s is 1 minute, 5 s and 250 ms.
		Assert.Equal("01:05:250", PRIRITIX_Utilities.FormatTimerToMilliSeconds(65.25f));
		Assert.Equal("--:--:---", PRIRITIX_Utilities.FormatTimerToMilliSeconds(9999f));
		// Without minutes, all 65 s go into a three-digit seconds field.
		Assert.Equal("065:250", PRIRITIX_Utilities.FormatTimerToMilliSecondsWithoutMinutes(65.25f));
		// The percentage rounds: 0.256 is 25.6%, shown as 26%.
		Assert.Equal("26%", PRIRITIX_Utilities.ConvertFloatToPercent(0.256f));

		Vector3 s = Vector3.zero, c1 = new Vector3(0, 8, 0), c2 = new Vector3(8, 8, 0), e = new Vector3(8, 0, 0);
		// The points go in as start, first control, end, second control.
		Assert.Equal(s, PRIRITIX_Utilities.CalculateBezierPoint(0f, s, c1, e, c2));
		Assert.Equal(e, PRIRITIX_Utilities.CalculateBezierPoint(1f, s, c1, e, c2));
		// At t 0.5 the cubic weights are 1/8, 3/8, 3/8 and 1/8 for start, first control, second
		// control and end. That gives x = 3/8 × 8 + 1/8 × 8 = 4 and y = 3/8 × 8 + 3/8 × 8 = 6.
		Assert.Equal(new Vector3(4, 6, 0), PRIRITIX_Utilities.CalculateBezierPoint(0.5f, s, c1, e, c2));
		// The step is (10 − 0) / 4 = 2.5, and the list starts at 0 and stops before 10.
		Assert.Equal(new[] { 0f, 2.5f, 5f, 7.5f }, PRIRITIX_Utilities.CalculateFloatsBetweenTwo(0, 10, 4));
		// 5 is halfway from 0 to 10, so it maps halfway from 100 to 200.
		Assert.Equal(150f, PRIRITIX_Utilities.ShiftRange(0, 10, 5, 100, 200));
		// The expected point is the foot of the perpendicular from (3, 5, 0) to the line along x.
		Assert.Equal(new Vector3(3, 0, 0), PRIRITIX_Utilities.GetClosestPointOnLine(Vector3.zero, new Vector3(10, 0, 0), new Vector3(3, 5, 0)));
	}

	[Fact]
	public void SpriteSheetAndCasts()
	{
		using (GameWorld w = new GameWorld())
		{
			MeshRenderer r = GameWorld.Add<MeshRenderer>("sheet");
			w.Frames(1);
			// 4 x 4 cells at 10 fps: cells run left to right along the top row first (UV origin bottom left).
			int cell = (int)(Time.time * 10) % 16;
			PRIRITIX_Utilities.SetSpriteAnimation(r, "_MainTex", 4, 4, 0, 0, 16, 10);
			// The cell comes from the same frame's Time.time as the call. For cell 5, for example,
			// column 5 % 4 = 1 gives x 0.25, and row 5 / 4 = 1 gives y 0.75 − 0.25 = 0.5.
			Assert.Equal(new Vector2(cell % 4 * 0.25f, 0.75f - cell / 4 * 0.25f), r.material.GetTextureOffset("_MainTex"));
			Assert.Equal(new Vector2(0.25f, 0.25f), r.material.GetTextureScale("_MainTex"));

			BoxCollider near = GameWorld.Add<BoxCollider>("near");
			near.transform.position = new Vector3(0, 0, 3);
			BoxCollider far = GameWorld.Add<BoxCollider>("far");
			far.transform.position = new Vector3(0, 0, 8);
			Vector3 from = Vector3.zero, to = new Vector3(0, 0, 20);
			// Both boxes lie on the 20-unit line, while the line to z 5 ends before far's face at
			// z 7.5.
			Assert.Equal(2, PRIRITIX_Utilities.LinecastAll(from, to, LayerManager.zero).Length);
			Assert.Single(PRIRITIX_Utilities.LinecastAll(from, new Vector3(0, 0, 5), LayerManager.zero));
			// Boxes are 1 unit wide. At x 0.8 the 0.5 sphere reaches x 0.3, inside near's half
			// width of 0.5, so near is hit first. At x 3 it reaches only 2.5 and hits nothing.
			Assert.Equal(near, PRIRITIX_Utilities.SphereLineCast(new Vector3(0.8f, 0, 0), new Vector3(0.8f, 0, 20), 0.5f, LayerManager.zero).collider);
			Assert.Null(PRIRITIX_Utilities.SphereLineCast(new Vector3(3, 0, 0), new Vector3(3, 0, 20), 0.5f, LayerManager.zero).collider);
			// A sphere of 3 at z 7 reaches from z 4 to 10, so far (z 7.5 to 8.5) overlaps and near
			// (z 2.5 to 3.5) does not.
			Assert.Equal(far, PRIRITIX_Utilities.GetClosestHitInSphere(new Vector3(0, 0, 7), 3f, LayerManager.zero).collider);
			Assert.Null(PRIRITIX_Utilities.GetClosestHitInSphere(new Vector3(0, 20, 0), 3f, LayerManager.zero).collider);
		}
	}

	// Records the impulses TelosUtilities.AreaImpulse sends (what PlayerManager receives in the game).
	class ImpulseReceiver : MonoBehaviour
	{
		public Vector3 total;
		void AddExternalAreaImpulseForce(Vector3 force) { total += force; }
	}

	/// <summary>
	/// Each target has a 0.5 sphere, team 2, and the layer chosen by the caller.
	/// </summary>
	static Damageable Target(string name, Vector3 position, int layer)
	{
		Damageable d = GameWorld.Add<Damageable>(name);
		d.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
		d.gameObject.AddComponent<ImpulseReceiver>();
		d.gameObject.layer = layer;
		d.transform.position = position;
		d.team = 2;
		return d;
	}

	[Fact]
	public void AreaDamageAndImpulse_ReachTheDamageablesInRangeAndInSight()
	{
		using (new GameWorld())
		{
			GameObject local = new GameObject("_LocalPilot");
			local.SetActive(false); // a stand-in pilot: never woken
			PlayerManager pm = local.AddComponent<PlayerManager>();
			pm.netSyncer = local.AddComponent<NetSyncer>();
			pm.netSyncer.id = 1;
			pm.playerTeam = 1;
			// The pilot is team 1 with id 1 and the shooter's owner is 3. The finally block below
			// clears the static local player.
			CombatManager._localPlayerMgr = pm;
			new GameObject("_HUD");
			try
			{
				Damageable near = Target("near", new Vector3(2, 0, 0), LayerManager.playerInt);
				Damageable hitbox = Target("equipment", new Vector3(0, 0, -5), LayerManager.equipmentHitboxInt);
				Damageable behindWall = Target("behindWall", new Vector3(0, 0, 5), LayerManager.playerInt);
				Damageable outOfRange = Target("outOfRange", new Vector3(30, 0, 0), LayerManager.playerInt);
				GameObject wall = new GameObject("wall");
				wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.2f);
				// A 4 × 4 panel at z 2.5 stands between the origin and behindWall at z 5.
				wall.transform.position = new Vector3(0, 0, 2.5f);

				NetSyncer shooter = GameWorld.Add<NetSyncer>("shooter");
				shooter.owner = 3;
				Equippable.SplashDamagePackage splash = MakeSplash();
				TelosUtilities.AreaDamage(shooter, Vector3.zero, splash);
				// Radius 10; at 2 units strength is lerp(0.5, 1, 0.8) = 0.9, so damage lerp(20, 40, 0.9) = 38.
				Assert.Equal(62f, near.currentHP, 3);
				// The equipment hitbox is 5 of 10 units away: lerp(0.5, 1, 0.5) = 0.75, damage
				// lerp(20, 40, 0.75) = 35, leaving 65.
				Assert.Equal(65f, hitbox.currentHP, 3);
				// The wall blocks behindWall, and outOfRange is 30 units away, beyond the radius
				// of 10.
				Assert.Equal(100f, behindWall.currentHP);
				Assert.Equal(100f, outOfRange.currentHP);
				// The package's strength is the same after the call.
				Assert.Equal(1f, splash.damagePackage.strength);

				TelosUtilities.AreaImpulse(shooter, Vector3.zero, splash);
				// Player layer only: 100 × lerp(0.5, 1, 0.8) = 90 away from the origin.
				Assert.Equal(new Vector3(90, 0, 0), near.GetComponent<ImpulseReceiver>().total);
				// The equipment layer receives no impulse, and the wall shields behindWall.
				Assert.Equal(Vector3.zero, hitbox.GetComponent<ImpulseReceiver>().total);
				Assert.Equal(Vector3.zero, behindWall.GetComponent<ImpulseReceiver>().total);

				Assert.True(TelosUtilities.CheckLineOfSight(Vector3.zero, near.transform));
				Assert.False(TelosUtilities.CheckLineOfSight(Vector3.zero, behindWall.transform));
			}
			finally { CombatManager._localPlayerMgr = null; }
		}
	}

	// The packages have only copy constructors (the inspector makes them in the game).
	static Equippable.SplashDamagePackage MakeSplash()
	{
		// GetUninitializedObject skips every constructor, so fields not set below keep their zero
		// or null defaults.
		Equippable.SplashDamagePackage splash = (Equippable.SplashDamagePackage)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Equippable.SplashDamagePackage));
		splash.splashRadius = 10f;
		splash.minSplashFactor = 0.5f;
		splash.maxImpulse = 100f;
		splash.damagePackage = (Equippable.DamagePackage)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Equippable.DamagePackage));
		splash.damagePackage.playerDamage = 40f;
		splash.damagePackage.minDamageFactor = 0.5f;
		splash.damagePackage.strength = 1f;
		return splash;
	}

	[Fact]
	public void ScreenMaths_CrosshairDistanceAndFieldIcons()
	{
		using (new GameWorld())
		{
			Camera cam = GameWorld.Add<Camera>("cam");
			CanvasScaler scaler = GameWorld.Add<CanvasScaler>("canvas");
			scaler.referenceResolution = new Vector2(1920, 1080);
			Vector2 size = TelosUtilities.GetScaledScreenDimensions(scaler);
			Assert.Equal(new Vector2(1920, 1080), size); // the default 1920x1080 screen
			// The default camera sits at the origin facing +z, so a point 10 units ahead lies on
			// the crosshair, and one behind it gives infinity.
			Assert.Equal(0f, TelosUtilities.GetDistanceFromCrosshair(cam, new Vector3(0, 0, 10), scaler), 2);
			Assert.Equal(float.PositiveInfinity, TelosUtilities.GetDistanceFromCrosshair(cam, new Vector3(0, 0, -10), scaler));
			// The icon is expected at the horizontal centre of the scaled screen, with z holding
			// the point's depth of 10.
			Vector3 icon = TelosUtilities.GetFieldIconPosition(cam, new Vector3(0, 0, 10), scaler);
			Assert.Equal(size.x / 2f, icon.x, 2);
			Assert.Equal(10f, icon.z, 3);
		}
	}

	[Fact]
	public void MemoryManager_LogsTwoCollectionsWithinASecond()
	{
		using (GameWorld w = new GameWorld())
		{
			// Two frames let the component start before the first collection, and the two
			// GC.Collect calls are then one frame apart.
			GameWorld.Add<MemoryManager>();
			List<string> logs = Logged(() =>
			{
				w.Frames(2);
				GC.Collect();
				w.Frames(1);
				GC.Collect();
				w.Frames(1);
			}, LogType.Log);
			Assert.Contains(logs, l => l.StartsWith("GCed 0.0"));
		}
	}
}
