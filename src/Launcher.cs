using UnityEngine;
using UnityEngine.UI;
using System.Threading;
using System;
using System.Collections.Generic;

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
	
	public Status currentStatus;
	
	bool isServer = false;
	
	// The updater calls the setters below on its worker threads; Unity takes UI changes on the main thread only, so
	// those calls wait there for Update.
	Thread mainThread;
	readonly Queue<Action> mainThreadCalls = new Queue<Action>();
	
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
	
		mainThread = Thread.CurrentThread;
		launcherPanel.SetActive(true);
		loadingPanel.SetActive(false);
		
		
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
	
		lock(mainThreadCalls){
			while(mainThreadCalls.Count > 0) mainThreadCalls.Dequeue()();
		}
	}
	
	
	bool OffMainThread(Action call){
		
		if(Thread.CurrentThread == mainThread) return false;
		lock(mainThreadCalls){ mainThreadCalls.Enqueue(call); }
		return true;
		
	}
	
	public void SetStatusText(string newText){
		
		if(OffMainThread(() => SetStatusText(newText))) return;
		textStatus.text = newText;
		
	}
	
	public void SetProgressText(string newText){
		
		if(OffMainThread(() => SetProgressText(newText))) return;
		textProgress.text = newText;
		
	}
	
	public void OnButtonLaunch(){
	
		launcherPanel.SetActive(false);
		loadingPanel.SetActive(true);
		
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
			
		if(OffMainThread(() => SetUpdateProgress(newProgress))) return;
		progressSlider.value = (float)newProgress / 100f;
		
	}
	
	public void SetStatus(Status newStatus){
		
		if(OffMainThread(() => SetStatus(newStatus))) return;
		if(newStatus == Status.checking){
				
			buttonUpdate.interactable = false;
			buttonLaunch.interactable = false;
			
		}else if(newStatus == Status.waitingToUpdate){
				
			buttonUpdate.interactable = true;
			buttonLaunch.interactable = false;
			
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
			
			if(isServer){ OnButtonLaunch(); }
			
		}else if(newStatus == Status.error){
				
			buttonUpdate.interactable = true;
			buttonLaunch.interactable = false;
			
		}
		
		currentStatus = newStatus;
		
	}
	
}
