/*
 * Holds six AudioClip fields assigned in the inspector for other code to use; Start and Update do
 * nothing.
 */
using UnityEngine;

public class PlayerAudio : MonoBehaviour {

	public AudioClip        spiderAbort;
	public AudioClip        toZeroG;
	public AudioClip        spiderJump;
	public AudioClip        spiderInitiateLand;
	public AudioClip        movementZeroG;
	public AudioClip        movementGround;

	void Start () {
	}
	
	void Update () {
	
	}
}
