using UnityEngine;
using System.Collections;

public class PlayerExplosion : MonoBehaviour {

	public Transform		shockwaveSphere;						// expanding shockwave sphere
	public Rigidbody[]		gibs;									// list of gibs

	public float			shockwaveDuration	= 0.25f;			// shockwave exlosion duration
	public float			shockwaveEndSize	= 30f;				// shockwave end scale

	public float 			gibRotationMax		= 100f;				// max rotation
	public float			gibForceMin			= 100f;				// random gib force minimal value
	public float			gibForceMax			= 200f;				// random gib force maximal value

	private Vector3			inheretedVelocity	= Vector3.zero;		// velocity from moving player

	
	void Start ()
	{
	
	}
	
	void Update ()
	{
		// test stuff
		if (Application.isEditor && Input.GetKeyDown(KeyCode.M))
		{
			// Editor-only test: identity has w 1 and zero x, y, z, so this explodes with gravity
			// and no inherited velocity.
			Explode(Quaternion.identity);
		}
	}


	/// <summary>
	/// Explode the player into gibs.
	/// </summary>
	public void Explode(Quaternion newQuat)
	{
		// The quaternion carries packed data: x, y, z hold the inherited velocity, and w exactly 1
		// turns gib gravity on.
		var newVelocity = new Vector3(newQuat.x, newQuat.y, newQuat.z);
		inheretedVelocity = newVelocity;

		// explode gibs
		if (newQuat.w == 1f)
		{
			ExplodeGibs(true);	
		}
		else
		{
			ExplodeGibs(false);	
		}

		// launch a shockwave expanding sphere
		StartCoroutine(ShockwaveRoutine());
		
		// destroy explosion
		Destroy(this.gameObject, 10f);
	}


	/// <summary>
	/// Explode the player into gibs in straight burst direction for grenade launcher.
	/// </summary>
	public void ExplodeBurst(Quaternion newQuat)
	{
		var newVelocity = new Vector3(newQuat.x, newQuat.y, newQuat.z);
		inheretedVelocity = newVelocity;

		// explode gibs
		if (newQuat.w == 1f)
		{
			ExplodeGibs(true);	
		}
		else
		{
			ExplodeGibs(false);	
		}

		// launch a shockwave expanding sphere
		StartCoroutine(BurstShockwaveRoutine());


		// destroy explosion
		Destroy(this.gameObject, 10f);
	}
	
	
	/// <summary>
	/// Burst expanding red sphere.
	/// </summary>
	IEnumerator BurstShockwaveRoutine()
	{
		float lerper = 0f;

		while (lerper < 1)
		{
			// scale
			shockwaveSphere.localScale = Vector3.one * Mathf.Lerp(0.0001f, shockwaveEndSize * 3f, lerper);
			
			// color
			shockwaveSphere.GetComponent<Renderer>().material.color = Color.Lerp(Color.red, Color.clear, lerper);

			// A quarter of the normal rate, so the burst lasts four times shockwaveDuration (0.25
			// s becomes 1 s) while growing to three times shockwaveEndSize.
			lerper += Time.deltaTime / shockwaveDuration * 0.25f;

			yield return null;
		}

		shockwaveSphere.GetComponent<Renderer>().material.color = Color.clear;
	}
	
	
	/// <summary>
	/// Main expanding sphere.
	/// </summary>
	IEnumerator ShockwaveRoutine()
	{
		float lerper = 0f;
		while (lerper < 1)
		{
			// scale
			shockwaveSphere.localScale = Vector3.one * Mathf.Lerp(0.0001f, shockwaveEndSize, lerper);
			
			// color
			shockwaveSphere.GetComponent<Renderer>().material.color = Color.Lerp(Color.white, Color.clear, lerper);
			
			// lerper reaches 1 after shockwaveDuration seconds whatever the frame rate; e.g. 0.25
			// s is about 15 frames at 60 fps.
			lerper += Time.deltaTime / shockwaveDuration;
			
			yield return null;
		}
		
		// The loop exits before a frame with lerper 1 is drawn, so full transparency is set here.
		shockwaveSphere.GetComponent<Renderer>().material.color = Color.clear;

	}


	/// <summary>
	/// Explode all gibs.
	/// </summary>
	private void ExplodeGibs(bool useGravity)
	{
		// Inherited velocity is divided by fixedDeltaTime, so the stored vector reads as distance
		// per physics step: 0.1 at 0.02 s gives 5 units/s.
		for (int i = 0; i < gibs.Length; i++)
		{
			// set gravity
			gibs[i].useGravity = useGravity; 
			
			// give inhered moving velocity
			gibs[i].velocity = inheretedVelocity / Time.fixedDeltaTime;
			
			// Gravity gibs get a doubled impulse, so the 100 to 200 range scales up to 200 to 400.
			if (useGravity == true)
			{
				// explode into the random directions
				gibs[i].AddForce(Random.insideUnitSphere * Random.Range(gibForceMin, gibForceMax) * 2f, ForceMode.Impulse);
				
			}
			else
			{
				// explode into the random directions
				gibs[i].AddForce(Random.insideUnitSphere * Random.Range(gibForceMin, gibForceMax), ForceMode.Impulse);
				
			}
			
			// push in random rotation
			gibs[i].AddTorque(Random.insideUnitSphere * gibRotationMax, ForceMode.Impulse);
		}
	}
	
}
