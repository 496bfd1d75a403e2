/*
 * Shows either gameplay or dead-camera views. In render-texture mode, LateUpdate starts a
 * coroutine each frame that renders the chosen camera set and then the UI camera into one shared
 * RenderTexture, then blits it to the screen at end of frame. Otherwise ChangeState enables the
 * chosen camera set directly and aims the skybox camera at element 1 of that set. Server builds
 * skip rendering.
 */
using UnityEngine;
using System.Collections;

public class CameraComposer : MonoBehaviour {

	public enum CameraState {playing, dead, spectating};
	
	public Camera[] deadCameras;
	public Camera[] gameplayCameras;
	public Camera uiCamera;

	public RenderTexture gameplayRenderTexture;
	
	public SkyboxCam skyboxCam;
	public CameraState currentState;

	public bool isUsingRenderTexture = true;
 	/// <summary>
 	/// Saved in Awake from gameplayCameras[1] so ToggleRespawnCam can restore it.
 	/// </summary>
 	int defaultCullingMask = 1;

	/// <summary>
	/// Both arrays need an element 1. In render-texture mode the gameplay cameras are disabled so
	/// Unity does not draw them automatically, leaving only the manual Render calls.
	/// </summary>
	void Awake() {
		defaultCullingMask = gameplayCameras[1].cullingMask;
		if(isUsingRenderTexture) {
			for(int i=0; i<gameplayCameras.Length; i++) {
				gameplayCameras[i].enabled = false;
			}
			ChangeState(CameraState.dead);
		}
		else {
			ChangeState(CameraState.dead);
		}
	}
	
	public void ToggleRespawnCam(bool respawnView) {
		if(respawnView) {
			gameplayCameras[1].cullingMask = 262144;	//LAYER_18_FX
		}
		else {
			gameplayCameras[1].cullingMask = defaultCullingMask;
		}
	}

	/// <summary>
	/// Sized to the screen with a 24-bit depth buffer. Anti-aliasing comes from the config file,
	/// with 0 changed to 1, the value Unity uses for no multisampling; without a loaded config it
	/// is set to 0.
	/// </summary>
	public void ReinitializeRenderTexture() {
		gameplayRenderTexture = new RenderTexture(
			Screen.width, 
			Screen.height, 
			24
		);
		gameplayRenderTexture.anisoLevel = 0;
		
		if(ConfigManager.ini == null) {
			gameplayRenderTexture.antiAliasing = 0;
		}
		else {
			int antiAliasing = ConfigManager.ReadInt("Graphics", "AntiAliasing");
			if(antiAliasing == 0) {
				antiAliasing = 1;
			}
			gameplayRenderTexture.antiAliasing = antiAliasing;
		}
		gameplayRenderTexture.wrapMode = TextureWrapMode.Clamp;
		gameplayRenderTexture.filterMode = FilterMode.Point;
	}

	/// <summary>
	/// A new coroutine starts every frame, and each one renders immediately and blits after that
	/// frame ends.
	/// </summary>
	void LateUpdate() {
		
		if(Sys.buildType == Sys.BuildType.server || Sys.buildType == Sys.BuildType.testServer) {
			return;
		}
		
		if(isUsingRenderTexture) {

		StartCoroutine(RenderRoutine());
		}
	}
	
	public void ChangeState(CameraState newState) {
		currentState = newState;
		
		if(!isUsingRenderTexture) {
		
			//DISABLE ALL CAMS
			if(currentState == CameraState.playing) {
				SwitchCameras(gameplayCameras);
				skyboxCam.target = gameplayCameras[1].transform;
			}
			else if(currentState == CameraState.dead) {
				SwitchCameras(deadCameras);
				skyboxCam.target = deadCameras[1].transform;
			}
		}
		
	}
	
	/// <summary>
	/// Disables every camera, clears their target textures so they draw to the screen, then enables
	/// only the requested set.
	/// </summary>
	void SwitchCameras(Camera[] camerasToActivate) {
		ToggleCameras(gameplayCameras, false);
		ToggleCameras(deadCameras, false);
		ToggleCameras(camerasToActivate, true);
	}
	
	void ToggleCameras(Camera[] cameras, bool newState) {
		for(int i=0; i<cameras.Length; i++) {
			cameras[i].enabled = newState;
			cameras[i].targetTexture = null;
		}
	}
	
	/// <summary>
	/// Cameras stay disabled and are rendered manually in array order into the shared texture. The
	/// UI camera renders last into the same texture so it lies over the world view. In the
	/// spectating state, only the UI is drawn.
	/// </summary>
	IEnumerator RenderRoutine() {
		
		//RENDER WORLD ONTO RenderTexture
		if (currentState == CameraState.playing) {
			for(int i=0; i<gameplayCameras.Length; i++) {
				gameplayCameras[i].enabled = false;
				gameplayCameras[i].targetTexture = gameplayRenderTexture;
				gameplayCameras[i].Render();
			}
		}
		else if (currentState == CameraState.dead) {
			for(int i=0; i<deadCameras.Length; i++) {
				deadCameras[i].enabled = false;
				deadCameras[i].targetTexture = gameplayRenderTexture;
				deadCameras[i].Render();
			}
		}
		else if (currentState == CameraState.spectating) {
			Debug.Log("Spectating not implemented yet");
		}
		//RENDER UI ONTO THE SAME RenderTexture
		uiCamera.targetTexture = gameplayRenderTexture;
		uiCamera.Render();

		yield return new WaitForEndOfFrame();
		Graphics.Blit(gameplayRenderTexture, null);
	}
}
