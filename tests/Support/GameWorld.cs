// In-process engine for a test: a fresh temp folder for dataPath/persistentDataPath (and the working folder),
// the engine reset before and after, simulated frame time so frames never wait, and frame-stepping helpers.
using System;
using System.IO;
using UnityEngine;

public sealed class GameWorld : IDisposable
{
	/// <summary>The test's own folder: Data/ (Application.dataPath), Persistent/ and the working folder.</summary>
	public readonly string Folder;
	readonly string oldDirectory;
	/// <summary>A loopback address where nothing listens (the discard port).</summary>
	public const string NoServer = "http://127.0.0.1:9";

	/// <summary>Resets the engine; builds the host's scene when one is named (as Application.LoadLevel would).</summary>
	public GameWorld(string scene = null, float frameSeconds = 0.02f)
	{
		Folder = TempFolder.Create("world");
		oldDirectory = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(Folder);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Folder, "Data"));
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_PATH", Path.Combine(Folder, "Persistent"));
		// No test reaches past this machine: web requests go to a closed loopback port unless a test sets a server.
		Environment.SetEnvironmentVariable("GAME_WWW_REDIRECT", NoServer);
		EngineLoop.Reset();
		ResetGameStatics();
		Screen.SetResolution(1920, 1080, false);
		EngineLoop.SimulatedDeltaTime = frameSeconds;
		EngineLoop.SceneBuilder = Scenes.Build;
		if (scene != null) EngineLoop.LoadScene(scene);
		// The test runner's own command line holds "client", which Sys reads as a test client (one that
		// joins 127.0.0.1:65432 by itself): an in-process world plays as an ordinary client.
		Sys.buildType = Sys.BuildType.client;
	}

	/// <summary>Static state of the game's own classes that would leak from one test to the next.</summary>
	public static void ResetGameStatics()
	{
		typeof(ConsoleCommandsRepository).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
		StaticCoroutine.instance = null;
		UDPManager.isServer = null;
		MenuManager.isServer_S = false;
		NetworkTrafficManager.connectedClients = null;
		NetworkTrafficManager.netSyncers = null;
		NetworkTrafficManager.rpcBuffer = null;
		NetworkTrafficManager.nextSnapshotToSendToClients = null;
		ConfigManager.ini = null;
		AccountManager.activeAccountInfo = null;
		PlayerManager.localPlayerTeam = 0;
		Sys.buildType = Sys.BuildType.client;
	}

	/// <summary>A new active GameObject with a component added (Awake/OnEnable run at once, Start on the next frame).</summary>
	public static T Add<T>(string name = null) where T : Component
	{
		return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
	}

	public void Frames(int count)
	{
		for (int i = 0; i < count && !EngineLoop.QuitRequested; i++) EngineLoop.Frame();
	}

	/// <summary>Runs frames until the condition holds (checked before each frame); false if maxFrames pass first.</summary>
	public bool RunUntil(Func<bool> condition, int maxFrames = 500)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (condition()) return true;
			EngineLoop.Frame();
		}
		return condition();
	}

	public string File(string relative) { return Path.Combine(Folder, relative); }

	public void Dispose()
	{
		EngineLoop.Reset();
		EngineLoop.SimulatedDeltaTime = 0f;
		EngineLoop.SceneBuilder = null;
		ResetGameStatics();
		Directory.SetCurrentDirectory(oldDirectory);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_PATH", null);
		Environment.SetEnvironmentVariable("GAME_WWW_REDIRECT", null);
		TempFolder.Delete(Folder);
	}
}

public static class TempFolder
{
	public static string Create(string tag)
	{
		string path = Path.Combine(Path.GetTempPath(), "gametests", tag + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		Directory.CreateDirectory(path);
		return path;
	}

	public static void Delete(string path)
	{
		try { Directory.Delete(path, true); }
		catch (IOException) { }
		catch (UnauthorizedAccessException) { }
	}
}
