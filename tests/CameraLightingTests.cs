// Cameras and lighting: CameraComposer's states on play and respawn with the respawn view, CinemaCam's
// free camera key, and the console's fov, shadows, showfps, hdr and niceshaders reaching their targets.
using UnityEngine;
using Xunit;

public class CameraLightingTests
{
	/// <summary>
	/// The key is down for exactly one frame and up again before two more frames run, so the
	/// caller's next checks see the state after the press was handled, with the key already
	/// released.
	/// </summary>
	static void Press(GameWorld world, KeyCode key)
	{
		Input.HostSetKey(key, true);
		world.Frames(1);
		Input.HostSetKey(key, false);
		world.Frames(2);
	}

	// Tilde opens the console; the line is typed and Return submits it. Returns what the console printed.
	static string Console(GameWorld world, MenuManager menu, string line)
	{
		// BackQuote is pressed only while the panel is inactive, so a run of calls keeps using the
		// console the first call opened instead of pressing the key again.
		if (!menu.UIConsolePanel.activeInHierarchy) Press(world, KeyCode.BackQuote);
		menu.ConsoleInputField.text = line;
		Press(world, KeyCode.Return);
		// The whole display text comes back, earlier replies included, which is why callers look
		// for their reply with Contains and why the last test can join three replies into one
		// string.
		return menu.consoleDisplayText.text;
	}

	[Fact]
	public void PlayAndRespawn_SwitchCameraStates_RespawnView_FreeCamKey()
	{
		using (GameWorld world = new GameWorld("_MultiplayerMap"))
		{
			// Set before the first frames run, so the scene starts up as a client build.
			Sys.buildType = Sys.BuildType.client;
			world.Frames(3);
			MenuManager menu = GameObject.Find("_Manager").GetComponent<MenuManager>();
			CameraComposer composer = GameObject.Find("_Manager").GetComponent<CameraComposer>();
			PlayerManager p = CombatManager._localPlayerMgr;
			// Before the offline game starts the composer sits in the dead state, and the culling
			// mask read next is the one that must come back later.
			Assert.Equal(CameraComposer.CameraState.dead, composer.currentState);
			int mask = p.normCam.cullingMask;

			menu.OnPlayOfflineButton();
			world.Frames(3);
			Press(world, KeyCode.Escape);
			Assert.Equal(CameraComposer.CameraState.playing, composer.currentState);
			// While playing and before the pilot reaches ZeroGrav, the camera draws only layer 18
			// (1 << 18 = 262144). RunUntil then gives that state up to 400 frames, after which the
			// saved mask must be back.
			Assert.Equal(1 << 18, p.normCam.cullingMask);
			Assert.True(world.RunUntil(() => p.currentPlayerState == PlayerManager.PlayerState.ZeroGrav, 400));
			Assert.Equal(mask, p.normCam.cullingMask);

			CinemaCam cinema = GameObject.Find("CinemaCamRig").GetComponent<CinemaCam>();
			// Mouse2 toggles the free camera. The first press turns it on, turns the HUD camera
			// off and places the rig at the player's camera, and the second press switches both
			// cameras back.
			Press(world, KeyCode.Mouse2);
			Assert.True(CinemaCam.isEnabled);
			Assert.True(cinema.cinemaCam.enabled);
			Assert.False(p.hudCam.enabled);
			Assert.Equal(p.normCam.transform.position, cinema.transform.position);
			Press(world, KeyCode.Mouse2);
			Assert.False(CinemaCam.isEnabled);
			Assert.False(cinema.cinemaCam.enabled);
			Assert.True(p.hudCam.enabled);

			// The position is taken before the kill so the last assert can show that dying moved
			// the pilot.
			Vector3 at = p.transform.position;
			Assert.Contains("Killed yourself", Console(world, menu, "kill"));
			Assert.Equal(CameraComposer.CameraState.dead, composer.currentState);
			// After death the dead audio listener takes over from the pilot's own listener.
			Assert.True(p.deadAudioListener.enabled);
			Assert.False(p.playerAudiolistener.enabled);
			Assert.NotEqual(at, p.transform.position);
		}
	}

	[Fact]
	public void ConsoleGraphicsCommands_ReachLightingStatsMonitorAndMenu()
	{
		using (GameWorld world = new GameWorld("_MultiplayerMap"))
		{
			Sys.buildType = Sys.BuildType.client;
			world.Frames(3);
			MenuManager menu = GameObject.Find("_Manager").GetComponent<MenuManager>();
			PlayerManager p = CombatManager._localPlayerMgr;
			LightingDirector lighting = GameObject.Find("_0GlobalLighting").GetComponent<LightingDirector>();
			GameObject stats = GameObject.Find("StatsMonitor");
			StatsMonitor.StatsMonitor monitor = stats.GetComponent<StatsMonitor.StatsMonitor>();
			// Quality 3 turns on only the third of the three shadow lights.
			Assert.Contains("Shadow quality set to 3", Console(world, menu, "shadows 3"));
			Assert.Equal(new[] { false, false, true }, System.Array.ConvertAll(lighting.shadowLights, l => l.enabled));
			// Quality 0 turns every shadow light off and is saved as ShadowQuality in the Graphics
			// section.
			Console(world, menu, "shadows 0");
			Assert.Equal(new[] { false, false, false }, System.Array.ConvertAll(lighting.shadowLights, l => l.enabled));
			Assert.Equal(0, ConfigManager.ReadInt("Graphics", "ShadowQuality"));

			// Turning the display off sets the monitor inactive and clears its fps text, and
			// turning it back on gives the passive mode with the minimal style.
			Assert.Contains("FPS display disabled", Console(world, menu, "showfps 0"));
			Assert.Equal(StatsMonitor.Mode.Inactive, monitor.Mode);
			Assert.Equal("", stats.GetComponent<StatsMonitor.StatsMonitorHelper>().fpsText.text);
			Console(world, menu, "showfps 1");
			Assert.Equal(StatsMonitor.Mode.Passive, monitor.Mode);
			Assert.Equal(StatsMonitor.Style.Minimal, monitor.Style);

			// The console change reaches the bloom script and the saved HDR setting alike.
			Assert.Contains("HDR disabled", Console(world, menu, "hdr 0"));
			Assert.False(menu.bloomScript.enabled);
			Assert.False(ConfigManager.ReadBool("Graphics", "HDR"));
			Assert.Contains("Nice shaders enabled", Console(world, menu, "niceshaders 1"));
			Assert.False(lighting.useSimpleShaders);

			// One fov command sets both the normal and the fov camera and saves the value.
			Assert.Contains("Field of view set to 100", Console(world, menu, "fov 100"));
			Assert.Equal(100f, p.normCam.fieldOfView);
			Assert.Equal(100f, p.fovCam.fieldOfView);
			Assert.Equal(100f, ConfigManager.ReadFloat("Graphics", "FieldOfView"));

			// These are three bad commands: quality 4, hdr with no value, and fov 130. Their
			// replies are joined, and none of them may change state, so the third shadow light
			// stays off from quality 0 and the field of view stays 100.
			string shown = Console(world, menu, "shadows 4") + Console(world, menu, "hdr") + Console(world, menu, "fov 130");
			Assert.Contains("Invalid argument", shown);
			Assert.Contains("invalid field of view value", shown);
			Assert.False(lighting.shadowLights[2].enabled);
			Assert.Equal(100f, p.normCam.fieldOfView);
		}
	}
}
