/*
 * Copies the target camera's field of view on Initialize and Start, then after each frame's
 * updates copies the target's rotation so both cameras face the same way.
 */
using UnityEngine;

public class SkyboxCam : MonoBehaviour {
    
    public Transform target;

    public void Initialize(Transform newTarget) {
        target = newTarget;
        GetComponent<Camera>().fieldOfView = target.GetComponent<Camera>().fieldOfView;
    }
    // Use this for initialization
    void Start () {
        GetComponent<Camera>().fieldOfView = target.GetComponent<Camera>().fieldOfView;
    }
	
	// Update is called once per frame
	void LateUpdate () {
        if(target != null)
            transform.rotation = target.rotation;
	}
}
