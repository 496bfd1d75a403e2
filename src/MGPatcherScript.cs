/*
 * Checks a patch server for newer client versions, applies each patch in turn and then hands
 * control to a scene manager. StartPatcher fetches the server root first. Only after that do
 * PatcherAwake and PatcherStart fill in the URLs, client paths and components, and clearing wait
 * lets Update run a short progress animation and start DownloadVersion once. DownloadVersion reads
 * the server's version list, keeps the versions from the installed one onward and, if
 * autostart_update is set, calls StartPatch. StartPatch either finishes at once or runs
 * DownloadPatch over each consecutive version pair. Outcomes reach other scripts through
 * NotificationCenter and SendMessage calls to the object named _Manager.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Launchie;

public class MGPatcherScript : MonoBehaviour
{
    public bool autostart_update;

    [HideInInspector]
    private string _PATH;
    private float Timer;
    private bool versionDownloadPending;
    private bool StartUpdate;
    private ProgressPatch _PP;
    private MGUpdater _MGU;

    MGPatcherDatabase mgpd;

    /// <summary>
    /// DownloadVersion replaces this with the last line of the server's version list, and
    /// StartPatch and DownloadPatch compare the installed version against it.
    /// </summary>
    private string last_version_string = "0.0.0b";
    private string current_version_string = "1.0.0.0";

    private string patches_url = "http://host/Win/x64/";
    private string version_url = "http://host/Win/x64/";
    private string game_name;
    private int game_scene;
    private string start_patch_filename;
    private bool direct_update;
    /// <summary>
    /// Holds the versions from the installed one up to the newest, in server order. DownloadPatch
    /// applies one patch for each adjacent pair.
    /// </summary>
    private string[] versions;

    /// <summary>
    /// Each event group pairs a behaviour array with a name array indexed the same way, so the name
    /// array must be at least as long. Entries with no behaviour or an empty name are skipped when
    /// the event fires.
    /// </summary>
    [HideInInspector]
    public MonoBehaviour[] like_server_available;
    [HideInInspector]
    public string[] like_server_available_fn;
    [HideInInspector]
    public bool action_like_server_available;
    [HideInInspector]
    public int count_scripts = 0;
    [HideInInspector]
    public int[] index_func;

    [HideInInspector]
    public MonoBehaviour[] like_server_not_available;
    [HideInInspector]
    public string[] like_server_not_available_fn;
    [HideInInspector]
    public bool action_like_server_not_available;
    [HideInInspector]
    public int count_scripts1 = 0;
    [HideInInspector]
    public int[] index_func1;

    [HideInInspector]
    public MonoBehaviour[] error;
    [HideInInspector]
    public string[] error_fn;
    [HideInInspector]
    public bool action_error;
    [HideInInspector]
    public int count_scripts2 = 0;
    [HideInInspector]
    public int[] index_func2;

    [HideInInspector]
    public MonoBehaviour[] update_done;
    [HideInInspector]
    public string[] update_done_fn;
    [HideInInspector]
    public bool action_update_done;
    [HideInInspector]
    public int count_scripts3 = 0;
    [HideInInspector]
    public int[] index_func3;

    [HideInInspector]
    public MonoBehaviour[] download_process;
    [HideInInspector]
    public string[] download_process_fn;
    [HideInInspector]
    public bool action_download_process;
    [HideInInspector]
    public int count_scripts4 = 0;
    [HideInInspector]
    public int[] index_func4;

    [HideInInspector]
    public MonoBehaviour[] patch_available;
    [HideInInspector]
    public string[] patch_available_fn;
    [HideInInspector]
    public bool action_patch_available;
    [HideInInspector]
    public int count_scripts5 = 0;
    [HideInInspector]
    public int[] index_func5;

    [HideInInspector]
    public MonoBehaviour[] patch_not_available;
    [HideInInspector]
    public string[] patch_not_available_fn;
    [HideInInspector]
    public bool action_patch_not_available;
    [HideInInspector]
    public int count_scripts6 = 0;
    [HideInInspector]
    public int[] index_func6;

    /// <summary>
    /// Server root read at startup. PatcherAwake uses it to build the download URLs.
    /// </summary>
    string patchUrlRoot = string.Empty;
    /// <summary>
    /// Keeps Update idle until InitializePatcherRoutine has set up the URLs, paths and components.
    /// </summary>
    bool wait = true;

    /// <summary>
    /// Set by GetCurrentVersion. DownloadPatch applies patches into this folder and removes
    /// conf.txt from it.
    /// </summary>
    string clientBaseDir = string.Empty;
    /// <summary>
    /// Set by DownloadVersion. LoadGameScene deletes the file at this path.
    /// </summary>
    string versionLocalPath = string.Empty;

    public void StartPatcher(){
        StartCoroutine(InitializePatcherRoutine());
    }

    /// <summary>
    /// Waits for the root file text and then initializes in order: PatcherAwake needs patchUrlRoot
    /// for the URLs, and PatcherStart creates the components Update uses, so wait is cleared last.
    /// </summary>
    IEnumerator InitializePatcherRoutine(){

        WWW patchRootWWW = new WWW("http://patch.example/patchroot.txt");
        if(patchRootWWW == null) yield break;
        yield return patchRootWWW;

        patchUrlRoot = patchRootWWW.text;    

        Debug.Log("patchUrlRoot: " + patchUrlRoot);

        PatcherAwake();
        PatcherStart();

        wait = false;
    }

    /// <summary>
    /// Reads the installed client's version from Ver.txt in its data folder, inside a Client folder
    /// beside this application, and stores that Client folder in clientBaseDir along the way. It
    /// returns a fixed start-version marker when the folder or file is missing. If that marker is
    /// not a line of version.txt, DownloadVersion starts the version list at its first line.
    /// </summary>
    string GetCurrentVersion(){
        string verTxtPath = string.Empty;
        
        clientBaseDir = Directory.GetParent(Application.dataPath).ToString() + "/Client/";
        // Forward slashes become the platform separator, so on Windows the appended /Client/
        // becomes \Client\.
        clientBaseDir = clientBaseDir.Replace('/', Path.DirectorySeparatorChar);
        if(clientBaseDir.Contains("psf")){
            clientBaseDir = Path.DirectorySeparatorChar + clientBaseDir;
        }

        verTxtPath = clientBaseDir + "Arms of Telos_Data" + Path.DirectorySeparatorChar + "Ver.txt";
        Debug.Log("verTxtPath: " + verTxtPath);

        string curVersion = "Arms_of_Telos_start_version";

        if (Directory.Exists(clientBaseDir))
        {
            if(File.Exists(verTxtPath)){
                // The file's entire text becomes the version string, which is later compared
                // exactly against lines of version.txt.
                curVersion = File.ReadAllText(verTxtPath);
            } else {
                Debug.Log("ver file doesn't exit but client directory exists");
            }
        } else {
            Debug.Log("No client, just launcher");
        }

        return curVersion;
    }

    /// <summary>
    /// Reads the installed version, copies the database settings into fields and unloads the asset.
    /// It relies on patchUrlRoot already being set.
    /// </summary>
    private void PatcherAwake()
    {
        mgpd = (MGPatcherDatabase)Resources.Load("MGPatcher");

        current_version_string = GetCurrentVersion();

        Debug.Log("current_version_string: " + current_version_string);

        Debug.Log("Default Patch URL: " + mgpd.patches_url);
        Debug.Log("Default Ver URL: " + mgpd.version_url);
        

        // A configured URL that does not already contain the fetched root gets its default host
        // prefix replaced by the root.
        if(!mgpd.patches_url.Contains(patchUrlRoot))
            patches_url = mgpd.patches_url.Replace("http://patch.example", patchUrlRoot.ToString());
        else
            patches_url = mgpd.patches_url;

        if(!mgpd.version_url.Contains(patchUrlRoot))
            version_url = mgpd.version_url.Replace("http://patch.example", patchUrlRoot);
        else 
            version_url = mgpd.version_url;

        Debug.Log("Patch URL: " + patches_url);
        Debug.Log("Ver URL: " + version_url);

        // Both URLs are then set to the root followed by /Win/x64, so a root R gives R/Win/x64.
        // DownloadVersion appends /version.txt to it and DownloadPatch appends a patch file name.
        patches_url = version_url = patchUrlRoot.ToString() + "/Win/x64";

        Debug.Log("Hardcoded Patch URL: " + patches_url);
        Debug.Log("Hardcoded Ver URL: " + version_url);

        game_name = mgpd.game_name;
        game_scene = mgpd.game_scene;
        start_patch_filename = mgpd.start_patch_filename;
        direct_update = mgpd.direct_update;
        Resources.UnloadAsset(mgpd);
        mgpd = null;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Takes the ProgressPatch already on this object, adds an MGUpdater, and sets _PATH, where
    /// version.txt and patch files are saved, to the folder above the data folder.
    /// </summary>
    void PatcherStart()
    {
        Debug.Log("Application.dataPath: " + Application.dataPath);
        _PP = gameObject.GetComponent<ProgressPatch>();
        _MGU = gameObject.AddComponent<MGUpdater>();
        // A data path that starts with / gets one more separator in front of its parent folder.
        if(Application.dataPath.StartsWith("/")){
            Debug.Log("Application.dataPath returning relative filepath");
            _PATH = Path.DirectorySeparatorChar + Directory.GetParent(Application.dataPath).ToString();
        } else {
             Debug.Log("Application.dataPath returning absolute filepath");
             _PATH = Directory.GetParent(Application.dataPath).ToString();
        }
        Debug.Log("Root dir: " + _PATH);
    }

    // Update is called once per frame
    void Update()
    {
        if (wait) return;

        // For the first second after initialization, the bar fills with elapsed time and
        // versionDownloadPending is set every frame. The first frame after Timer reaches 1 starts
        // DownloadVersion.
        if (Timer < 1f)
        {
            Timer += Time.deltaTime;

            // The last step can overshoot: Timer 0.98 plus a 0.05 s frame gives 103, which is
            // shown as 100.
            if (Timer * 100f <= 100)
            {
                _PP.ProgressBar(Timer * 100f);
                _PP.StatusUpdate(0, string.Empty);
            }
            else
            {
                _PP.ProgressBar(100f);
            }
            versionDownloadPending = true;
        }
        else if (versionDownloadPending)
        {
            try
            {
                try
                {
                    // StartCoroutine runs DownloadVersion up to its first yield straight away, and
                    // its first step clears versionDownloadPending, so only one download starts.
                    StartCoroutine(DownloadVersion());
                }
                catch { }
            }
            catch
            {
                _PP.errorText(1, string.Empty);
            }
        }
    }
    /// <summary>
    /// Downloads version.txt into _PATH, trims the list to the versions from the installed one
    /// onward and records the newest. A readable list fires the server-available event and may
    /// start patching. Any exception while reading or trimming fires the server-not-available
    /// event, shows error 5 and sends OnFailedUpdate to _Manager.
    /// </summary>
    private IEnumerator DownloadVersion()
    {
        versionDownloadPending = false;
        // An empty installed version only shows an error, and the check goes on.
        if (current_version_string == string.Empty)
        {
            _PP.errorText(0, string.Empty);
        }

        _PP.StatusUpdate(1, string.Empty);

        string versionUrl = version_url + "/version.txt";

        versionLocalPath = Path.Combine(_PATH, "version.txt").Replace("\\", "/");

        Debug.Log("Downloading version.txt: " + versionUrl);
        WWW downloadFile = new WWW(versionUrl);
        while (!downloadFile.isDone)
        {
            _PP.ProgressBar(downloadFile.progress * 100);

            yield return null;
        }

        if (downloadFile.isDone)
        {
            _PP.StatusUpdate(2, string.Empty);
            yield return new WaitForSeconds(1);
            Debug.Log("Writing version.txt to: " + versionLocalPath);
            // This local copy is what gets parsed below, and LoadGameScene deletes it later.
            File.WriteAllBytes(versionLocalPath, downloadFile.bytes);
        }
        try
        {
            // If the local file is missing, this throws and control goes to the catch below.
            string[] versions_cache = System.IO.File.ReadAllLines(versionLocalPath);

            int cur_pos_vers = 0;
            // The loop keeps the last matching line. If no line matches, cur_pos_vers stays 0 and
            // the whole list is kept.
            for (int i = 0; i < versions_cache.Length; i++)
            {
                if (versions_cache[i].Equals(current_version_string))
                {
                    cur_pos_vers = i;
                }
            }

            if (versions_cache.Length > 0)
            {
                versions = new string[versions_cache.Length - cur_pos_vers];
            }

            for (int j = 0, i = cur_pos_vers; i < versions_cache.Length; j++, i++)
            {
                versions[j] = versions_cache[i];
            }
            if (versions.Length > 0)
            {
                last_version_string = versions[versions.Length - 1];
            }
            _PP.GetVersion(current_version_string, last_version_string);
            _PP.StatusUpdate(15, string.Empty);

            for (int i = 0; i < like_server_available.Length; i++)
            {
                if (like_server_available[i] && like_server_available_fn[i] != string.Empty)
                {
                    NotificationCenter.DefaultCenter().AddObserver(like_server_available[i], like_server_available_fn[i]);
                    NotificationCenter.DefaultCenter().PostNotification(like_server_available[i], like_server_available_fn[i]);
                }
            }

            // When autostart_update is off, StartPatch must be called from elsewhere, and only
            // after this point, because it reads versions and last_version_string.
            if(autostart_update)
                StartPatch();
        }
        catch (Exception exc)
        {
            for (int i = 0; i < like_server_not_available.Length; i++)
            {
                if (like_server_not_available[i] && like_server_not_available_fn[i] != string.Empty)
                {
                    NotificationCenter.DefaultCenter().AddObserver(like_server_not_available[i], like_server_not_available_fn[i]);
                    NotificationCenter.DefaultCenter().PostNotification(like_server_not_available[i], like_server_not_available_fn[i]);
                }
            }

            _PP.errorText(5, exc);

            // An object named _Manager must exist, because GameObject.Find returns null otherwise
            // and the SendMessage call then throws.
            GameObject.Find("_Manager").SendMessage("OnFailedUpdate");
        }

        versionDownloadPending = false;
    }

    /// <summary>
    /// Applies patches one version step at a time, then decides the outcome by rereading the
    /// installed version. Each step downloads, saves, applies and deletes one patch and refreshes
    /// the shown version. A download error or a failed apply stops the loop. The final comparison
    /// of the reread version with last_version_string chooses between LoadGameScene and the failure
    /// message.
    /// </summary>
    private IEnumerator DownloadPatch()
    {
        if (direct_update == true)
        {
        }
        else
        {
            for (int i = 0; i < versions.Length - 1; i++)
            {
                // With prefix p and the pair 1.0 then 1.1, this gives p1_0_1_1.patch.
                string patch_filename =
                    start_patch_filename +
                    string.Format("{0}_{1}.patch", versions[i].Replace('.', '_'), versions[i + 1].Replace('.', '_'));

                // Backslashes from Path.Combine are turned into slashes so the result works as a
                // URI.
                string patch_uri = Path.Combine(patches_url, patch_filename).Replace("\\", "/");

                string patchLocalPath = Path.Combine(_PATH, patch_filename);
                patchLocalPath = patchLocalPath.Replace('/', Path.DirectorySeparatorChar);

                Debug.Log("patchLocalPath: " + patchLocalPath);
                Debug.Log("patch_uri: " + patch_uri);

                _PP.StatusUpdate(7, patch_filename);
                WWW downloadFile = new WWW(patch_uri);
                // Observers are added once per patch and then notified every frame while the
                // download runs.
                for (int j = 0; j < download_process.Length; j++){
                    if(download_process[j] && download_process_fn[j] != string.Empty){
                        NotificationCenter.DefaultCenter().AddObserver(download_process[j], download_process_fn[j]);
                    }
                }
                while (!downloadFile.isDone)
                {
                    _PP.ProgressBar(downloadFile.progress * 100);

                    for (int j = 0; j < download_process.Length; j++)
                    {
                        if (download_process[j] && download_process_fn[j] != string.Empty)
                        {
                            NotificationCenter.DefaultCenter().PostNotification(download_process[j], download_process_fn[j]);
                        }
                    }
                    yield return null;
                }
                if (!string.IsNullOrEmpty(downloadFile.error))
                {
                    _PP.errorText(2, downloadFile.error);
                    // A download error leaves the loop, and the version check after it decides the
                    // outcome.
                    break;
                }
                if (downloadFile.isDone)
                {
                    for (int j = 0; j < patch_available.Length; j++)
                    {
                        if (patch_available[j] && patch_available_fn[j] != string.Empty)
                        {
                            NotificationCenter.DefaultCenter().AddObserver(patch_available[j], patch_available_fn[j]);
                            NotificationCenter.DefaultCenter().PostNotification(patch_available[j], patch_available_fn[j]);
                        }
                    }
                    _PP.StatusUpdate(2, string.Empty);
                    yield return new WaitForSeconds(1);

                    File.WriteAllBytes(patchLocalPath, downloadFile.bytes);
                    _PP.StatusUpdate(3, string.Empty);
                    yield return new WaitForSeconds(1);
                    _PP.StatusUpdate(4, string.Empty);
                    yield return new WaitForSeconds(1);
                    _PP.StatusUpdate(5, string.Empty);
                    yield return new WaitForSeconds(1);
                    try
                    {
                        // In the editor the patch is not applied, but the steps after it still
                        // run.
                        if (!Application.isEditor)
                        {
                            _MGU.StartPatch(clientBaseDir, patchLocalPath);                            
                        }
                        _PP.StatusUpdate(6, string.Empty);
                        _PP.ProgressBar(100f);
                        _PP.GetVersion(versions[i + 1].ToString(), last_version_string);
                        File.Delete(patchLocalPath);
                        if(File.Exists(clientBaseDir + "/conf.txt")){
                            File.Delete(clientBaseDir + "/conf.txt");
                        }
                        Debug.Log("Updated version " + i + "/" + (versions.Length - 1) + ": " + versions[i]);
                    }
                    catch (Exception exc)
                    {
                        _PP.errorText(2, exc);
                        for (int j = 0; j < error.Length; j++)
                        {
                            if (error[j] && error_fn[j] != string.Empty)
                            {
                                NotificationCenter.DefaultCenter().AddObserver(error[j], error_fn[j]);
                                NotificationCenter.DefaultCenter().PostNotification(error[j], error_fn[j]);
                            }
                        }

                        // After a failed apply the installed version is reread. If it already
                        // equals the newest, the update counts as done and the scene handoff
                        // happens at once.
                        mgpd = (MGPatcherDatabase)Resources.Load("MGPatcher");
                        current_version_string = GetCurrentVersion();
                        if (current_version_string == last_version_string)
                        {
                            LoadGameScene();
                            yield break;
                        }
                        break;
                    }
                }
            }
			Debug.Log("Done with update routine");
            Debug.Log("last_version_string: " + last_version_string);

            mgpd = (MGPatcherDatabase)Resources.Load("MGPatcher");
            Debug.Log("GetCurrentVersion(): " + GetCurrentVersion());
            // Each GetCurrentVersion call rereads Ver.txt, so this compares what the client folder
            // holds now with the newest version.
            if (GetCurrentVersion() == last_version_string)
            {
                LoadGameScene();
			} else {
				_PP.ErrorText.text = "Failed to update " + GetCurrentVersion() + "/" + last_version_string;
                GameObject.Find("_Manager").SendMessage("OnFailedUpdate");
			}
        }
    }

    /// <summary>
    /// Needs DownloadVersion to have run first, because it relies on last_version_string and
    /// versions. If the installed version equals the newest, it fires update_done, shows the
    /// up-to-date text and hands off through LoadGameScene. Otherwise DownloadPatch runs, and the
    /// catch here fires patch_not_available.
    /// </summary>
    public void StartPatch()
    {
        if (current_version_string == last_version_string)
        {
            _PP.ProgressBar(100f);
            for (int i = 0; i < update_done.Length; i++)
            {
                if (update_done[i] && update_done_fn[i] != string.Empty)
                {
                    NotificationCenter.DefaultCenter().AddObserver(update_done[i], update_done_fn[i]);
                    NotificationCenter.DefaultCenter().PostNotification(update_done[i], update_done_fn[i]);
                }
            }

            _PP.statusUpdateText.text = "Game is up to date!";

            LoadGameScene();
        }
        else
        {
            try
            {
                StartCoroutine(DownloadPatch());
            }
            catch
            {
                for (int i = 0; i < patch_not_available.Length; i++)
                {
                    if (patch_not_available[i] && patch_not_available_fn[i] != string.Empty)
                    {
                        NotificationCenter.DefaultCenter().AddObserver(patch_not_available[i], patch_not_available_fn[i]);
                        NotificationCenter.DefaultCenter().PostNotification(patch_not_available[i], patch_not_available_fn[i]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tells _Manager the update succeeded, then removes the version.txt copy that DownloadVersion
    /// saved.
    /// </summary>
    public void LoadGameScene()
    {
        GameObject.Find("_Manager").SendMessage("OnSuccessfulUpdate");

        // clean up the local file cache
        File.Delete(versionLocalPath);
    }
}
