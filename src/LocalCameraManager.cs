/*
 * Publishes up to three scene cameras through static fields, with each instance's role picked by
 * two flags, so any code can reach them. Field-of-view changes go to the main and skybox cameras
 * together, either at once or eased over time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LocalCameraManager : MonoBehaviour {
	public static Camera localCam;
	public static Camera localFovViewCam;
	public static Camera skyboxCam;

	public bool isLocalFovViewCam,
	isSkyboxCam;

	/// <summary>
	/// In the editor the camera registers itself; elsewhere the static fields stay unset until
	/// Initialize is called.
	/// </summary>
	void Start () {
		if (Application.isEditor) Initialize();
	}

	public void Initialize () {
		if (isLocalFovViewCam) {
			localFovViewCam = this.gameObject.GetComponent<Camera>();
		} else if (isSkyboxCam) {
			skyboxCam = this.gameObject.GetComponent<Camera>();
		} else {
			localCam = this.gameObject.GetComponent<Camera>();
		}
	}

	public static void SetFOV (float newFOV) {
		if (localCam != null) {
			localCam.fieldOfView = newFOV;
		}
		
		if (skyboxCam != null) {
			skyboxCam.fieldOfView = newFOV;
		}
	}

	/// <summary>
	/// Eases only localCam, with lerper growing by deltaTime/duration, so 0.5 seconds at 60 frames
	/// per second takes about 30 frames. The last lerp stays below the target, so the final
	/// assignment lands on it exactly.
	/// </summary>
	IEnumerator DoSetFOV (float newFOV, float duration) {
		if (duration > 0.0f) {
			float startFov = localCam.fieldOfView;
			float lerper = 0.0f;
			
			while (lerper < 1.0f) {
				localCam.fieldOfView = Mathf.Lerp (startFov, newFOV, lerper);
				
				lerper += Time.deltaTime / duration;
				
				yield return null;
			}
		}
		
		localCam.fieldOfView = newFOV;
		yield return null;
	}

	/// <summary>
	/// Puts the chassis on layer 0 and moves the pivot 20 up and 80 back.
	/// </summary>
	public static void EnableDebugThirdPersonCamera () {
		PRIRITIX_Utilities.SetLayerRecursively(GameObject.Find("_Chasis"), 0);
		GameObject.Find ("PlayerPivot").transform.localPosition = new Vector3(0, 20, -80);
	}
}
