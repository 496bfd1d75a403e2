/*
 * A component whose Start and Update bodies are empty, so it does nothing.
 */
using UnityEngine;

public class GrenadeLauncher : MonoBehaviour {
    
	void Start () {
    }
	
	void Update () {
	
	}
}
