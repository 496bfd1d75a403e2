/*
 * Runs the launcher screen. Start reads the build version and build type text resources, disables
 * both buttons and shows a checking message. The LaunchieLogic component then reports back through
 * SetStatus, SetStatusText, SetProgressText and SetUpdateProgress. SetStatus is the one place that
 * sets which of Launch and Update is clickable for each stage. On a server build it also starts
 * the update itself and later asks for a launch, which Update carries out on the main thread.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System;

public class Launcher : MonoBehaviour {

	public LaunchieLogic llogic;

	public Button buttonLaunch;
	public Button buttonUpdate;
	public Slider progressSlider;
	public Text textStatus;
	public Text textProgress;
	public Text textVersion;
	
	public GameObject launcherPanel;
	public GameObject loadingPanel;
	
	/// <summary>
	/// LaunchieLogicAoT.DownloadPatch reads this and refuses to download unless it is
	/// waitingToUpdate.
	/// </summary>
	public Status currentStatus;
	
	/// <summary>
	/// Set only when the BuildType resource reads exactly "Server". It makes SetStatus start the
	/// update and the launch without any button clicks.
	/// </summary>
	bool isServer = false;
	/// <summary>
	/// Written by SetStatus on the updater's worker thread and read by Update on the main thread,
	/// so it is volatile.
	/// </summary>
	volatile bool launchRequested = false;
	
	public enum Status{
		checking,
		waitingToUpdate,
		downloading,
		unpacking,
		rebooting,
		ready,
		error
	}


	// Use this for initialization
	void Start () {
	
		launcherPanel.SetActive(true);
		loadingPanel.SetActive(false);
		
		
		// If the BuildVersion resource is missing, llogic.version keeps its prior value. It must
		// be set before textVersion is filled further down.
		TextAsset buildVersionAsset = (TextAsset)Resources.Load("BuildVersion", typeof(TextAsset));
        if (buildVersionAsset != null) {
        	llogic.version = buildVersionAsset.text;
        }
        
        
        buttonLaunch.interactable = false;
        buttonUpdate.interactable = false;
        
        SetStatusText("Checking for updates...");
        
        progressSlider.value = 0;
        SetProgressText(String.Empty);
        
        currentStatus = Status.checking;
        
        textVersion.text = llogic.version;
		
		
		//text to load initial options
		TextAsset launchData = (TextAsset)Resources.Load("BuildType", typeof(TextAsset));
        if (launchData != null) {
        	
        	string buildString = launchData.text;
        	
        	if(buildString == "Server"){
        		//host game
	        	isServer = true;
	        }else if(buildString == "TestClient"){
	        	//run player client
	        	
	        	OnButtonLaunch();
	        	
	        }else if(buildString == "Client"){
	        	//run regular client
	        }
        }
	}
	
	// Update is called once per frame
	void Update () {
	
		// The flag is cleared before launching, so one request loads the scene only once.
		if(launchRequested){
			launchRequested = false;
			OnButtonLaunch();
		}
	}
	
	
	public void SetStatusText(string newText){
		
		textStatus.text = newText;
		
	}
	
	public void SetProgressText(string newText){
		
		textProgress.text = newText;
		
	}
	
	public void OnButtonLaunch(){
	
		launcherPanel.SetActive(false);
		loadingPanel.SetActive(true);
		
		// The panels are swapped before the load so the loading panel shows while the scene loads.
		Application.LoadLevel("_MultiplayerMap");
	
	}
	
	public void OnButtonUpdate(){
	
		StartUpdate();
	
	}
	
	public void OnButtonQuit(){
		Application.Quit();
	}
	
	
	public void StartUpdate(){
		
		//use threading to stop launcher from locking up while updating
		Thread downloadThread = new Thread(new ThreadStart( llogic.DownloadPatch ) );
		
		downloadThread.Start();
		
		
	}
	
	public void SetUpdateProgress(double newProgress){
			
		// Turns a 0–100 percentage into the slider's 0–1 value; for example, 45 gives 0.45.
		progressSlider.value = (float)newProgress / 100f;
		
	}
	
	public void SetStatus(Status newStatus){
		
		if(newStatus == Status.checking){
				
			buttonUpdate.interactable = false;
			buttonLaunch.interactable = false;
			
		}else if(newStatus == Status.waitingToUpdate){
				
			buttonUpdate.interactable = true;
			buttonLaunch.interactable = false;
			
			// A server build starts the update as soon as one is found, with no click.
			if(isServer){ OnButtonUpdate(); }
			
		}else if(newStatus == Status.downloading){
				
			buttonUpdate.interactable = false;
			buttonLaunch.interactable = false;
			
		}else if(newStatus == Status.unpacking){
				
			buttonUpdate.interactable = false;
			buttonLaunch.interactable = false;
			
		}else if(newStatus == Status.rebooting){
				
			buttonUpdate.interactable = false;
			buttonLaunch.interactable = false;
			
		}else if(newStatus == Status.ready){
				
			buttonUpdate.interactable = false;
			buttonLaunch.interactable = true;
			
			// SetStatus runs on the updater's worker thread: the launch waits for the next Update on the main thread.
			if(isServer){ launchRequested = true; }
			
		}else if(newStatus == Status.error){
				
			buttonUpdate.interactable = true;
			buttonLaunch.interactable = false;
			
		}
		
		currentStatus = newStatus;
		
	}
	
}
