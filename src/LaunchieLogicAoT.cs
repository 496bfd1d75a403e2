/*
 * Drives the launcher's update cycle through the Launchie updater and reports each stage to the
 * Launcher GUI. Asyncwork creates the updater and checks for a newer version. DownloadPatch, run
 * on a thread by Launcher.StartUpdate, downloads the patch. DownloadPatchDone then extracts it,
 * and ExtractDone records the new version. After that it either goes back to waiting, if yet
 * another update exists, or finishes and quits. Each stage re-registers the shared _l's done and
 * progress callbacks before starting its operation, so callbacks always route to the current
 * stage.
 */
using UnityEngine;
using Launchie;
using System;

public class LaunchieLogicAoT : LaunchieLogic {

	public Launcher launcherGUI;
	
	// Use this for initialization
	
	protected override void Asyncwork(){
	
		//LAUNCHING TIME!
		_l = new Launchie.Launchie (url, version, true, forceAdmin,game_name);
		_l.setOnError(OnError);

		// 1 means an update is available and 0 means up to date. Any other value changes nothing
		// here, so the GUI stays in checking with both buttons disabled.
		int status = _l.Check ();

		if (status == 1) {
		
			string versionstring = _l.getAvailableVersion();
			double size = _l.getSize();
			
			launcherGUI.SetStatusText("Update available: "+versionstring+" ("+FormatSize(size)+")");
			
			launcherGUI.SetStatus(Launcher.Status.waitingToUpdate);
			
			//get release notes
			_l.setOnDone(DownloadReleaseNotesDone);
			
			_l.DownloadReleaseNotes();
			
		}else if(status == 0){
		
			launcherGUI.SetStatusText("Game is up to date!");
			launcherGUI.SetStatus(Launcher.Status.ready);

		}
		
		
	}
	
	
	
	void DownloadReleaseNotesDone(){
		
		string releasenotes = _l.getReleaseNotes();
		string versionstring = _l.getAvailableVersion();
		double size = _l.getSize();
		
		// Rebuilds the same status line with the release notes added on a new line.
		launcherGUI.SetStatusText("Update available: "+versionstring+" ("+FormatSize(size)+")\n"+releasenotes);
		
	}
	
	public override void DownloadPatch(){
		
		Debug.Log("Download patch");
		
		// Calls made in any other status are ignored, so a second click or a server auto-start
		// cannot begin a second download.
		if(launcherGUI.currentStatus == Launcher.Status.waitingToUpdate){
		
			_l.setOnProgress(DownloadPatchProgress);
			_l.setOnDone(DownloadPatchDone);
			
			string releasenotes = _l.getReleaseNotes();
			string versionstring = _l.getAvailableVersion();
			double size = _l.getSize();
			
			launcherGUI.SetStatusText("Downloading "+versionstring+" ("+FormatSize(size)+")");
			launcherGUI.SetStatus(Launcher.Status.downloading);
			
			_l.Download();
			
		}
		
	}
	
	void DownloadPatchDone(){
		
		Debug.Log("Download patch done");
		
		// Resets the inherited _progress before extraction starts reporting through
		// ExtractProgress.
		_progress = 0.0f;
		_l.setOnProgress(ExtractProgress);
		_l.setOnDone(ExtractDone);
		
		string releasenotes = _l.getReleaseNotes();
		string versionstring = _l.getAvailableVersion();
		double size = _l.getSize();
		
		launcherGUI.SetStatus(Launcher.Status.unpacking);
		launcherGUI.SetStatusText("Unpacking "+versionstring+" ("+FormatSize(size)+")");
		
		_l.Extract();		
		
	}
	
	
	/// <summary>
	/// Speed sampling state: the progress percentage and the time of the last sample, plus the last
	/// formatted speed string, which is reused between samples.
	/// </summary>
	private double last_time_progress = 0;
	DateTime last_time_speed_check = DateTime.Now;
	private string speed = "";
	
	void DownloadPatchProgress(double progress){
		
		Debug.Log("download progress: "+progress);
		launcherGUI.SetUpdateProgress(progress);
		
		
		// Speed is recomputed at most every 100 ms. Example: progress goes from 40 to 50 in 200 ms
		// with a size of 10,000,000. That is 1,000,000 units over 200 ms, times 1000/200, or
		// 5,000,000 per second before FormatSize.
		var msecs = (DateTime.Now-last_time_speed_check).TotalMilliseconds;
		if(msecs > 100){
			last_time_speed_check = DateTime.Now;
			speed = FormatSize((progress-last_time_progress)/100.0*_l.getSize()*1000/msecs)+"/s";
			last_time_progress = progress;
		}
			
		string releasenotes = _l.getReleaseNotes();
		string versionstring = _l.getAvailableVersion();
		double size = _l.getSize();
		
		// Shows "speed - done/total", where done is the size scaled by progress/100.
		launcherGUI.SetProgressText( speed+" - "+(FormatSize(size*(progress/100f))+"/"+FormatSize(size)) );
	}
	
	void ExtractProgress(double progress){
		
		Debug.Log("unpack progress: "+progress);
		launcherGUI.SetUpdateProgress(progress);
		
	}
	
	void ExtractDone(){
		
		// The just-installed version is recorded before ForceCheck, so the check compares against
		// it and finds any further chained update.
		_l.setCurrentVersion(_l.getAvailableVersion());
		
		if(_l.ForceCheck() == 1){//update available
			
			launcherGUI.SetStatus(Launcher.Status.waitingToUpdate);
			
			//get release notes
			_l.setOnDone(DownloadReleaseNotesDone);
			// Progress callbacks are cleared because fetching release notes should not drive the
			// extraction slider.
			_l.setOnProgress(null);
			
			_l.DownloadReleaseNotes();
			
		}else{
			
			launcherGUI.SetStatus(Launcher.Status.rebooting);

			// Only runs when no further update is found: the updater finishes and the application
			// exits.
			_l.Finish();
			
			Application.Quit();
			
		}
		
	}
	
}
