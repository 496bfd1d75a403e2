/*
 * Switches between the player's camera set and a free cinema camera when the middle mouse button
 * is pressed, and mirrors the choice in the static isEnabled flag. While the cinema camera is on,
 * Update reads zoom, lock and orbit input, and LateUpdate moves this rig. The rig follows the
 * player camera when locked and rotates with the mouse while the right button is held.
 */
using UnityEngine;
using System.Collections;

public class CinemaCam : MonoBehaviour 
{
	public Camera playerCam, hudCam, cinemaCam, playerViewCam;
	bool hasMouseControl = false;
	bool lockedToPlayer = true;
	public float zoomDuration = 3f;
	public float orbitSensitivity = 1f;
	Transform playerT;

	public static bool isEnabled = false;
	
	public Vector2 autoZoomRange;
	
	/// <summary>
	/// Holds the cinema camera's pose at Start, which InitializeServerCam restores before removing
	/// this component.
	/// </summary>
	Vector3 serverPos;
	Quaternion serverRot;
	
	void Start()
	{
		serverPos = cinemaCam.transform.position;
		serverRot = cinemaCam.transform.rotation;
		
		playerT = playerCam.transform;
		cinemaCam.enabled = false;
        playerCam.enabled = true;
		hudCam.enabled = true;
		playerViewCam.enabled = true;
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Mouse2))
		{
			ToggleCam();
		}
		
		if (cinemaCam.enabled == false)	return;
		
		hasMouseControl = Input.GetKey(KeyCode.Mouse1);
		
		if (Input.GetAxis("Mouse ScrollWheel") < 0) // backwards
		{
			StartCoroutine(ZoomRoutine(true));
		}
		
		if (Input.GetAxis("Mouse ScrollWheel") > 0) // forwards
		{
			StartCoroutine(ZoomRoutine(false));
		}
		
		if (Input.GetKeyDown(KeyCode.Mouse4))
		{
			lockedToPlayer = !lockedToPlayer;
		}
	}

	public void InitializeServerCam()
	{
		cinemaCam.transform.position = serverPos;
		cinemaCam.transform.rotation = serverRot;
		
		cinemaCam.enabled = true;
		cinemaCam.gameObject.AddComponent<AudioListener>();
		Destroy(this);
	}
	
	bool isZooming = false;
	/// <summary>
	/// Only one zoom runs at a time; scroll input during a zoom is dropped. The camera's local z
	/// moves between the two autoZoomRange values over zoomDuration seconds. For example, with a
	/// range of (-5, -20) and 3 s, zooming out reaches -12.5 after 1.5 s.
	/// </summary>
	IEnumerator ZoomRoutine(bool zoomOut)
	{
		if (isZooming == true) yield break;
		
		isZooming = true;
		float lerper = 0f;
		while (lerper < 1f)
		{
			float zValue = 0f;
			if (zoomOut == true)
			{
				zValue = Mathf.Lerp(autoZoomRange.x, autoZoomRange.y, lerper);
			}
			else
			{
				zValue = Mathf.Lerp(autoZoomRange.y, autoZoomRange.x, lerper);
			}
			cinemaCam.transform.localPosition = new Vector3(0, 0, zValue);
			lerper += Time.deltaTime / zoomDuration;
			yield return null;
		}

		isZooming = false;
	}
	
	void LateUpdate()
	{
		if (cinemaCam.enabled == true)
		{
			CinemaCamUpdate();	
		}
	}
	
	void CinemaCamUpdate()
	{
		if (lockedToPlayer == true)
		{
			transform.position = playerT.position;
		}
		
		if (hasMouseControl == true)
		{
			MouseOrbit();
		}
	}
	
	void MouseOrbit()
	{
		Vector3 lookDelta = new Vector3(-Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X"), 0f) * orbitSensitivity;
		
		// Mouse Y tilts around x and mouse X turns around y, scaled by orbitSensitivity.
		transform.eulerAngles += lookDelta;
	}
	
	void ToggleCam()
	{
		if (cinemaCam.enabled == true)
		{
			cinemaCam.enabled = false;
			playerCam.enabled = true;
			hudCam.enabled = true;
			playerViewCam.enabled = true;
			isEnabled = false;
		}
		else
		{
			cinemaCam.enabled = true;
			playerCam.enabled = false;
			hudCam.enabled = false;
			playerViewCam.enabled = false;
			isEnabled = true;
		}
	}
}
