/*
 * Each frame logs the object's x scale beside its distance to target.
 */
using UnityEngine;

public class RadiusChecker: MonoBehaviour {

	public Transform target;
	
	void Start() {
		
	}

	void Update() {
		Debug.Log("Radius " + transform.localScale.x + " distance: " + Vector3.Distance(transform.position, target.position));
	}
}
