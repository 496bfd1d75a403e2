/*
 * Downloads one starting patch for the configured version and applies it into a per-game folder
 * beside the data folder. Awake copies the settings it needs from the MGPatcher resource and
 * attaches an MGUpdater. Start builds the install path and passes it to ProgressPatch. StartPatch,
 * called after Start, runs the download coroutine, which reports progress through ProgressPatch,
 * hands the saved file to MGUpdater and then posts the end_installation notifications.
 */
using System.Collections;
using UnityEngine;
using System.IO;
public class MGDownloader : MonoBehaviour
{
    public string DownloaderApplicationName = "Downloader";

    MGPatcherDatabase mgpd;
    private MGUpdater _MGU;
    private ProgressPatch _PP;
    private string _PATH;

    string patches_url;
    string game_name;
    int game_scene;
    string start_patch_filename;
    string current_version_string;

    [HideInInspector]
    public MonoBehaviour[] end_installation;
    [HideInInspector]
    public string[] end_installation_fn;
    [HideInInspector]
    public bool action_post_installation;
    [HideInInspector]
    public int count_scripts = 0;
    [HideInInspector]
    public int[] index_func;

    void Awake()
    {
	    // The settings are copied into fields before the asset is unloaded, so later code never
	    // reads the database object itself.
	    mgpd = (MGPatcherDatabase)Resources.Load("MGPatcher");
	    patches_url = mgpd.patches_url;
	    game_name = mgpd.game_name;
	    start_patch_filename = mgpd.start_patch_filename;
	    current_version_string = mgpd.current_version_string;
	    Resources.UnloadAsset(mgpd);
	    mgpd = null;
	    Resources.UnloadUnusedAssets();

        _MGU = gameObject.AddComponent<MGUpdater>();
        _PP = GetComponent<ProgressPatch>();
    }

    // Use this for initialization
    void Start()
    {
        // The folder holding the data folder (<DownloaderApplicationName>_Data in a build).
        _PATH = Directory.GetParent(Application.dataPath).FullName + "/";
        // For example, a data folder /a/Downloader_Data with game_name g gives /a/g/.
        _PATH = (_PATH + game_name + "/");
        _PP.SetPath(_PATH);
    }

    public void StartPatch()
    {
        StartCoroutine(StartDownload());
    }
    /// <summary>
    /// Start assigns _PATH unconditionally, so a value set here before Start runs is replaced.
    /// </summary>
    public void SetPath(string s)
    {
        _PATH = s;
    }

    public void App_Quit()
    {
        Application.Quit();
    }
    private IEnumerator StartDownload()
    {
        Directory.CreateDirectory(_PATH);

        string patch_filename = start_patch_filename + string.Format("{0}_{1}.patch", "start_version", current_version_string.Replace('.', '_'));
        string patch_uri = Path.Combine(patches_url, patch_filename);
        _PP.StatusUpdate(7, patch_filename);
        WWW downloadFile = new WWW(patch_uri);
        while (!downloadFile.isDone)
        {
            _PP.ProgressBar(downloadFile.progress * 100);
            yield return null;
        }
        // A failed request ends the coroutine here, before anything is written or applied.
        if (!string.IsNullOrEmpty(downloadFile.error))
        {
            _PP.errorText(2, downloadFile.error);
            yield break;
        }
        if (downloadFile.isDone)
        {
            _PP.StatusUpdate(2, string.Empty);
            yield return new WaitForSeconds(1);
            File.WriteAllBytes(Path.Combine(_PATH, patch_filename), downloadFile.bytes);
            _PP.StatusUpdate(3, string.Empty);
            yield return new WaitForSeconds(1);
            _PP.StatusUpdate(16, string.Empty);
            yield return new WaitForSeconds(1);
            _PP.StatusUpdate(17, string.Empty);
            yield return new WaitForSeconds(1);
            // If applying throws, the delete below is skipped and the patch file stays in _PATH.
            try
            {
                _MGU.StartPatch(_PATH, Path.Combine(_PATH, patch_filename));
                _PP.StatusUpdate(18, string.Empty);
                _PP.ProgressBar(100f);
                File.Delete(Path.Combine(_PATH, patch_filename));
            }
            catch (System.Exception exc)
            {
                _PP.errorText(2, exc);
                yield break;
            }

            // Each end_installation entry is paired by index with a name in end_installation_fn.
            // Entries with no behaviour or an empty name are skipped.
            for (int i = 0; i < end_installation.Length; i++)
            {
                if (end_installation[i] && end_installation_fn[i] != string.Empty)
                {
                    NotificationCenter.DefaultCenter().AddObserver(end_installation[i], end_installation_fn[i]);
                    NotificationCenter.DefaultCenter().PostNotification(end_installation[i], end_installation_fn[i]);
                }
            }
        }
    }
}
