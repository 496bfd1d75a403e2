// The launcher, downloader and in-game updater scenes in-process, against the stand-in servers
// serving the patch and news hosts' files that each test writes.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LauncherTests : IDisposable
{
	readonly string files = TempFolder.Create("launcher-files");
	readonly List<string> log = new List<string>();
	readonly List<string> loaded = new List<string>();
	ChildProcess servers;
	GameWorld world;

	void Start(string scene)
	{
		servers = ChildProcess.StartServers(files, files);
		world = new GameWorld();
		Environment.SetEnvironmentVariable("GAME_WWW_REDIRECT", servers.BaseUrl);
		Application.logMessageReceivedThreaded += OnLog;
		// The game scene is only recorded: these tests end where the launcher hands over to it.
		EngineLoop.SceneBuilder = name => { loaded.Add(name); if (name != Scenes.Game) Scenes.Build(name); };
		if (scene != null) EngineLoop.LoadScene(scene);
	}

	void OnLog(string text, string stack, LogType type) { lock (log) log.Add(text); }

	string Logged(string start)
	{
		lock (log) return log.Find(l => l.StartsWith(start));
	}

	bool RunUntil(Func<bool> condition, double seconds = 20)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > seconds || EngineLoop.QuitRequested) return condition();
			world.Frames(1);
			Thread.Sleep(2);
		}
		return true;
	}

	void Put(string path, string text) { Put(path, System.Text.Encoding.UTF8.GetBytes(text)); }

	void Put(string path, byte[] data)
	{
		string full = Path.Combine(files, path);
		Directory.CreateDirectory(Path.GetDirectoryName(full));
		File.WriteAllBytes(full, data);
	}

	// A zip archive of name, content pairs.
	static byte[] Zip(params string[] entries)
	{
		MemoryStream ms = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
			for (int i = 0; i < entries.Length; i += 2)
				using (StreamWriter w = new StreamWriter(zip.CreateEntry(entries[i]).Open())) w.Write(entries[i + 1]);
		return ms.ToArray();
	}

	// A PNG header of the given size: all the engine stand-in reads of an image.
	static byte[] Png(int w, int h)
	{
		byte[] d = new byte[33];
		new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(d, 0);
		d[19] = (byte)w;
		d[23] = (byte)h;
		return d;
	}

	static string Console(Action action)
	{
		TextWriter old = System.Console.Out;
		StringWriter capture = new StringWriter();
		System.Console.SetOut(capture);
		try { action(); }
		finally { System.Console.SetOut(old); }
		return capture.ToString();
	}

	T Find<T>(string name) where T : Component { return HostProgram.Find(name).GetComponent<T>(); }

	// The launcher's patch host: the root, the version list and the patches by name.
	void PatchHost(string versions, string launcherVersion = Scenes.LauncherVersion)
	{
		Put("patch.game.example/LauncherVer.txt", launcherVersion + "\nhttp://patch.game.example/setup.exe\n");
		Put("patch.example/patchroot.txt", "http://patch.example");
		Put("patch.example/Win/x64/version.txt", versions);
	}

	// The client's data folder named by the patcher (as it logs where it looks for Ver.txt).
	string ClientDataFolder()
	{
		Assert.True(RunUntil(() => Logged("verTxtPath: ") != null));
		return Path.GetFileName(Path.GetDirectoryName(Logged("verTxtPath: ").Substring(12)));
	}

	string VerTxt(string dataFolder) { return File.ReadAllText(world.File(Path.Combine("Client", dataFolder, "Ver.txt"))); }

	[Fact]
	public void NewLauncherVersion_ShowsTheUpdatePrompt()
	{
		PatchHost("1.0.0.0\n", "1.0.1");
		Start(Scenes.Launcher);
		world.Frames(1);
		UpdaterManager updater = Find<UpdaterManager>("_Manager");
		Assert.True(RunUntil(() => updater.updatePrompt.activeSelf));
		Assert.Equal("Launcher v" + Scenes.LauncherVersion, updater.launcherVersionLabel.text);
		world.Frames(60);
		Assert.Null(Logged("patchUrlRoot"));
		Assert.Contains("OpenURL: http://patch.game.example/setup.exe", Console(updater.OnUpdateButtonClicked));
		Assert.True(EngineLoop.QuitRequested);
	}

	[Fact]
	public void SameLauncherVersion_PatchesTheClientInTurn_ThenContinueStartsIt()
	{
		PatchHost("1.0.0.0\n1.0.0.1\n1.0.0.2\n");
		Start(Scenes.Launcher);
		string data = ClientDataFolder();
		Put("patch.example/Win/x64/1_0_0_0_1_0_0_1.patch", Zip(data + "/Ver.txt", "1.0.0.1", data + "/a.bin", "a"));
		Put("patch.example/Win/x64/1_0_0_1_1_0_0_2.patch", Zip(data + "/Ver.txt", "1.0.0.2", data + "/b.bin", "b"));
		UpdaterManager updater = Find<UpdaterManager>("_Manager");
		Assert.True(RunUntil(() => updater.continueButton.activeSelf));
		Assert.Equal("1.0.0.2", VerTxt(data));
		Assert.True(File.Exists(world.File(Path.Combine("Client", data, "a.bin"))));
		Assert.Equal("Patch applied", Find<Text>("StatusText").text);
		Assert.Equal("", Find<Text>("ErrorText").text);
		Assert.Equal("1.0.0.2 / 1.0.0.2", Find<Text>("VersionText").text);
		Assert.False(updater.updatePrompt.activeSelf);
		// No client executable here: starting it fails, as the engine would log.
		Assert.ThrowsAny<Exception>(() => updater.OnContinueButton());
		Assert.NotNull(Logged("launching " + world.File("Client")));
		Assert.False(EngineLoop.QuitRequested);
	}

	[Fact]
	public void ChainStartsAtTheClientsVersion()
	{
		PatchHost("1.0.0.0\n1.0.0.1\n");
		Start(Scenes.Launcher);
		string data = ClientDataFolder();
		Put("patch.example/Win/x64/1_0_0_0_1_0_0_1.patch", Zip(data + "/Ver.txt", "1.0.0.1"));
		UpdaterManager updater = Find<UpdaterManager>("_Manager");
		Assert.True(RunUntil(() => updater.continueButton.activeSelf));
		Assert.Equal("1.0.0.1", VerTxt(data));

		// A new version: only the patch from the client's version on is fetched.
		Put("patch.example/Win/x64/version.txt", "1.0.0.0\n1.0.0.1\n1.0.0.2\n1.0.0.3\n");
		File.Delete(Path.Combine(files, "patch.example/Win/x64/1_0_0_0_1_0_0_1.patch"));
		Put("patch.example/Win/x64/1_0_0_1_1_0_0_2.patch", Zip(data + "/Ver.txt", "1.0.0.2"));
		Put("patch.example/Win/x64/1_0_0_2_1_0_0_3.patch", Zip(data + "/Ver.txt", "1.0.0.3"));
		lock (log) log.Clear();
		EngineLoop.LoadScene(Scenes.Launcher);
		world.Frames(1);
		updater = Find<UpdaterManager>("_Manager");
		Assert.True(RunUntil(() => updater.continueButton.activeSelf));
		Assert.Equal("1.0.0.3", VerTxt(data));
		Assert.Equal("current_version_string: 1.0.0.1", Logged("current_version_string"));
		Assert.Null(Logged("patch_uri: http://patch.example/Win/x64/1_0_0_0"));
		Assert.NotNull(Logged("patch_uri: http://patch.example/Win/x64/1_0_0_2_1_0_0_3.patch"));
	}

	[Fact]
	public void FailedPatch_IsReported()
	{
		PatchHost("1.0.0.0\n1.0.0.1\n1.0.0.2\n");
		Start(Scenes.Launcher);
		string data = ClientDataFolder();
		Put("patch.example/Win/x64/1_0_0_0_1_0_0_1.patch", "not a zip");
		// The chain stops at the failed patch: the next one is not applied over the old version.
		Put("patch.example/Win/x64/1_0_0_1_1_0_0_2.patch", Zip(data + "/Ver.txt", "1.0.0.2"));
		UpdaterManager updater = Find<UpdaterManager>("_Manager");
		Assert.True(RunUntil(() => updater.continueButton.activeSelf));
		Assert.NotNull(Logged("ProgressPatch: The patch could not be applied"));
		Assert.StartsWith("Failed to update ", Find<Text>("ErrorText").text);
		Assert.False(File.Exists(world.File(Path.Combine("Client", data, "Ver.txt"))));
	}

	[Fact]
	public void LauncherVersionComparison()
	{
		Assert.True(PRIRITIX_Utilities.CheckIfUpToDate("1.0.0", "1.0.0\r"));
		Assert.False(PRIRITIX_Utilities.CheckIfUpToDate("1.0.0", "1.0.1"));
		// A launcher newer than the list also counts as different.
		Assert.False(PRIRITIX_Utilities.CheckIfUpToDate("1.0.1", "1.0.0"));
		// "X.0.0.Y" without its last part.
		Assert.True(PRIRITIX_Utilities.CheckIfUpToDate("1.0.0.5", "1.0.0.7", false));
		Assert.False(PRIRITIX_Utilities.CheckIfUpToDate("1.0.0.5", "2.0.0.5", false));
	}

	[Fact]
	public void Downloader_InstallsTheStartPatchIntoTheChosenFolder()
	{
		Put("patch.example/Win/x64/start_version_1_0_0_0.patch", Zip("Game_Data/Ver.txt", "1.0.0.0"));
		Start(Scenes.Downloader);
		world.Frames(2);
		Assert.Equal(world.File("Client") + "/", Find<ProgressPatch>("Downloader").path);
		MGDownloader downloader = Find<MGDownloader>("Downloader");
		string chosen = world.File("Chosen") + "/";
		downloader.SetPath(chosen);
		downloader.StartPatch();
		Assert.True(RunUntil(() => Find<Text>("StatusText").text == "Installation complete"));
		Assert.Equal("1.0.0.0", File.ReadAllText(chosen + "Game_Data/Ver.txt"));
		Assert.False(File.Exists(chosen + "start_version_1_0_0_0.patch"));
		Assert.Equal("", Find<Text>("ErrorText").text);
	}

	void UpdaterHost(string buildVersion, string versions)
	{
		File.WriteAllText(Path.Combine(Application.dataPath, "BuildVersion.txt"), buildVersion);
		Put("patch.example/updater/versions.txt", versions);
		Put("patch.example/updater/1.0.0.1.zip", Zip("Data/BuildVersion.txt", "1.0.0.1", "Data/new.bin", "new"));
		Put("patch.example/updater/1.0.0.1_notes.txt", "Faster flags.");
	}

	[Fact]
	public void Updater_ShowsNotes_DownloadsAndExtracts_SetsTheVersion()
	{
		Start(null);
		UpdaterHost("1.0.0.0", "1.0.0.0\n1.0.0.1\n");
		EngineLoop.LoadScene(Scenes.Updater);
		Launcher launcher = Find<Launcher>("Launcher");
		Assert.True(RunUntil(() => launcher.textStatus.text.EndsWith("Faster flags.")));
		Assert.StartsWith("Update available: 1.0.0.1", launcher.textStatus.text);
		Assert.Equal("1.0.0.0", launcher.textVersion.text);
		Assert.True(launcher.buttonUpdate.interactable);
		ThreadText status = new GameObject("StatusProbe").AddComponent<ThreadText>();
		launcher.textStatus = status;
		launcher.buttonUpdate.Press();
		Assert.True(RunUntil(() => EngineLoop.QuitRequested));
		EngineLoop.Frame(); // the frame the quit is asked in runs to its end
		Assert.Equal(Launcher.Status.rebooting, launcher.currentStatus);
		// The worker thread's status is shown from the main thread, the only one where Unity's UI takes it.
		Assert.StartsWith("Unpacking 1.0.0.1", status.text);
		Assert.Equal(Thread.CurrentThread.ManagedThreadId, status.setOn);
		Assert.Equal("1.0.0.1", File.ReadAllText(Path.Combine(Application.dataPath, "BuildVersion.txt")));
		Assert.True(File.Exists(Path.Combine(Application.dataPath, "new.bin")));
		Assert.NotNull(Logged("Launchie: update finished at version 1.0.0.1"));
	}

	[Fact]
	public void UpToDate_LaunchLoadsTheGame()
	{
		Start(null);
		UpdaterHost("1.0.0.1", "1.0.0.0\n1.0.0.1\n");
		EngineLoop.LoadScene(Scenes.Updater);
		Launcher launcher = Find<Launcher>("Launcher");
		Assert.True(RunUntil(() => launcher.currentStatus == Launcher.Status.ready));
		Assert.Equal("Game is up to date!", launcher.textStatus.text);
		world.Frames(5);
		Assert.DoesNotContain(Scenes.Game, loaded);
		launcher.buttonLaunch.Press();
		world.Frames(1);
		Assert.Equal(Scenes.Game, loaded[loaded.Count - 1]);
	}

	[Fact]
	public void ServerBuild_LaunchesByItself_OnTheMainThread()
	{
		Start(null);
		UpdaterHost("1.0.0.1", "1.0.0.1\n");
		File.WriteAllText(Path.Combine(Application.dataPath, "BuildType.txt"), "Server");
		EngineLoop.LoadScene(Scenes.Updater);
		ThreadProbe probe = HostProgram.Find("LauncherPanel").AddComponent<ThreadProbe>();
		Assert.True(RunUntil(() => loaded.Contains(Scenes.Game)));
		Assert.Equal(Thread.CurrentThread.ManagedThreadId, probe.disabledOn);
	}

	// Notes the thread of the first OnDisable (the launch hides the panel; Unity allows that only on the main thread).
	class ThreadProbe : MonoBehaviour
	{
		public int disabledOn;
		void OnDisable() { if (disabledOn == 0) disabledOn = Thread.CurrentThread.ManagedThreadId; }
	}

	// Notes the thread its text was last set on.
	class ThreadText : Text
	{
		public int setOn;
		public override string text { get { return base.text; } set { setOn = Thread.CurrentThread.ManagedThreadId; base.text = value; } }
	}

	[Fact]
	public void News_FetchedCycledAndLinked()
	{
		PatchHost("1.0.0.0\n", "9.9.9");
		Put("patch.news-host.example/LauncherNews.txt",
			"http://patch.news-host.example/one.png[]http://news.example/first[]First news\n\n" +
			"http://patch.news-host.example/two.png[]not a link[]Second news\n");
		Put("patch.news-host.example/one.png", Png(4, 2));
		Put("patch.news-host.example/two.png", Png(3, 3));
		Start(Scenes.Launcher);
		NewsImagesManager news = Find<NewsImagesManager>("NewsPanel");
		Assert.True(RunUntil(() => news.activeNewsText.text == "First news"));
		Assert.Equal(2, news.newsEntries.Count);
		Assert.Equal(4, news.activeNewsImage.sprite.texture.width);
		Assert.Contains("OpenURL: http://news.example/first", Console(news.OnNewsButton));
		news.SelectNextNewsItem();
		Assert.Equal("Second news", news.activeNewsText.text);
		Assert.Equal(3, news.activeNewsImage.sprite.texture.width);
		news.OnNewsButton();
		Assert.NotNull(Logged("News entry link is not a web address"));
		news.SelectNextNewsItem();
		Assert.Equal("First news", news.activeNewsText.text);
		news.SelectPreviousNewsItem();
		Assert.Equal("Second news", news.activeNewsText.text);
		// The timer moves on after autoResumeTime (7 s) of game time.
		world.Frames(340);
		Assert.Equal("Second news", news.activeNewsText.text);
		world.Frames(20);
		Assert.Equal("First news", news.activeNewsText.text);
	}

	public void Dispose()
	{
		Application.logMessageReceivedThreaded -= OnLog;
		if (world != null) world.Dispose();
		if (servers != null) servers.Dispose();
		TempFolder.Delete(files);
	}
}
