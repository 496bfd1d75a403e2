// The launcher, downloader and in-game updater scenes (their own Unity scenes), as the saved scenes would hold them.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	public const string Launcher = "Launcher";
	public const string Downloader = "Downloader";
	public const string Updater = "Updater";

	/// <summary>The launcher's own version (UpdaterManager's inspector value), compared with LauncherVer.txt.</summary>
	public const string LauncherVersion = "1.0.0";
	/// <summary>Where the in-game updater (Launchie) finds versions.txt, &lt;version&gt;.zip and &lt;version&gt;_notes.txt.</summary>
	public const string UpdaterUrl = "http://patch.example/updater";

	// The launcher build: UpdaterManager, the patcher and its progress display on _Manager; the news panel.
	static void BuildLauncher()
	{
		RegisterPatcherDatabase();
		Transform canvas = SceneTools.Obj("Canvas", null, typeof(Canvas)).transform;
		GameObject manager = SceneTools.Obj("_Manager", null, typeof(UpdaterManager), typeof(MGPatcherScript), typeof(ProgressPatch));
		UpdaterManager updater = manager.GetComponent<UpdaterManager>();
		updater.currentVersion = LauncherVersion;
		updater.patcher = manager.GetComponent<MGPatcherScript>();
		updater.patcher.autostart_update = true;
		updater.continueButton = UI("ContinueButton", canvas, typeof(Button)).gameObject;
		updater.launcherVersionLabel = (Text)UI("LauncherVersionLabel", canvas, typeof(Text));
		updater.updatePrompt = SceneTools.Obj("UpdatePrompt", canvas);
		UI("UpdateButton", updater.updatePrompt.transform, typeof(Button));
		UI("CancelButton", updater.updatePrompt.transform, typeof(Button));

		ProgressPatch progress = manager.GetComponent<ProgressPatch>();
		progress.progressSlider = (Slider)UI("ProgressBar", canvas, typeof(Slider));
		progress.statusUpdateText = (Text)UI("StatusText", canvas, typeof(Text));
		progress.ErrorText = (Text)UI("ErrorText", canvas, typeof(Text));
		progress.versionText = (Text)UI("VersionText", canvas, typeof(Text));

		NewsImagesManager news = SceneTools.Obj("NewsPanel", canvas, typeof(RectTransform), typeof(NewsImagesManager)).GetComponent<NewsImagesManager>();
		news.activeNewsImage = (Image)UI("NewsImage", news.transform, typeof(Image));
		news.activeNewsText = (Text)UI("NewsText", news.transform, typeof(Text));
	}

	// The downloader build: MGDownloader and its progress display.
	static void BuildDownloader()
	{
		RegisterPatcherDatabase();
		Transform canvas = SceneTools.Obj("Canvas", null, typeof(Canvas)).transform;
		GameObject downloader = SceneTools.Obj("Downloader", null, typeof(MGDownloader), typeof(ProgressPatch));
		ProgressPatch progress = downloader.GetComponent<ProgressPatch>();
		progress.progressSlider = (Slider)UI("ProgressBar", canvas, typeof(Slider));
		progress.statusUpdateText = (Text)UI("StatusText", canvas, typeof(Text));
		progress.ErrorText = (Text)UI("ErrorText", canvas, typeof(Text));
		progress.pathText = (Text)UI("PathText", canvas, typeof(Text));
	}

	// The in-game updater: Launcher with LaunchieLogicAoT and a LaunchieGUI window.
	static void BuildUpdater()
	{
		// The build's own assets; an update extracts new ones into the data folder.
		RegisterBuildText("BuildVersion");
		RegisterBuildText("BuildType");
		Transform canvas = SceneTools.Obj("Canvas", null, typeof(Canvas)).transform;
		GameObject go = SceneTools.Obj("Launcher", null, typeof(LaunchieLogicAoT), typeof(Launcher), typeof(LaunchieGUI1));
		Launcher launcher = go.GetComponent<Launcher>();
		LaunchieLogicAoT logic = go.GetComponent<LaunchieLogicAoT>();
		logic.url = UpdaterUrl;
		logic.game_name = "Client";
		logic.launcherGUI = launcher;
		launcher.llogic = logic;
		go.GetComponent<LaunchieGUI1>().llogic = logic;

		launcher.launcherPanel = SceneTools.Obj("LauncherPanel", canvas, typeof(RectTransform));
		launcher.loadingPanel = SceneTools.Obj("LoadingPanel", canvas, typeof(RectTransform));
		Transform panel = launcher.launcherPanel.transform;
		launcher.buttonLaunch = (Button)UI("ButtonLaunch", panel, typeof(Button));
		launcher.buttonUpdate = (Button)UI("ButtonUpdate", panel, typeof(Button));
		launcher.progressSlider = (Slider)UI("ProgressSlider", panel, typeof(Slider));
		launcher.textStatus = (Text)UI("TextStatus", panel, typeof(Text));
		launcher.textProgress = (Text)UI("TextProgress", panel, typeof(Text));
		launcher.textVersion = (Text)UI("TextVersion", panel, typeof(Text));
		launcher.buttonLaunch.onClick.AddListener(launcher.OnButtonLaunch);
		launcher.buttonUpdate.onClick.AddListener(launcher.OnButtonUpdate);
	}

	static Component UI(string name, Transform parent, Type type)
	{
		return SceneTools.Obj(name, parent, typeof(RectTransform), type).GetComponent(type);
	}

	// The launcher and downloader builds' patcher settings; the patch host's root replaces "http://patch.example".
	static void RegisterPatcherDatabase()
	{
		if (Resources.Load("MGPatcher") != null) return;
		MGPatcherDatabase db = ScriptableObject.CreateInstance<MGPatcherDatabase>();
		db.patches_url = db.version_url = "http://patch.example/Win/x64/";
		db.game_name = "Client";
		db.start_patch_filename = string.Empty;
		Resources.Register("MGPatcher", db);
	}

	// A TextAsset of the build read from <dataPath>/<name>.txt when that file is there.
	static void RegisterBuildText(string name)
	{
		string file = Path.Combine(Application.dataPath, name + ".txt");
		if (Resources.Load(name) == null && File.Exists(file)) Resources.Register(name, new TextAsset(File.ReadAllText(file).Trim()));
	}
}
