/*
 * Spawns effectPrefab at this object's position on the frame triggerKey is pressed, and only in
 * the editor; in builds the object destroys itself at start.
 */
using UnityEngine;

public class EffectTester : MonoBehaviour 
{
	public GameObject effectPrefab;
	public string triggerKey;

	// Use this for initialization
	void Start () 
	{
		if (!Application.isEditor)
			Destroy(this.gameObject);
	}

	// Update is called once per frame
	void Update () 
	{

		if (Input.GetKeyDown(triggerKey))
		{
			Instantiate(effectPrefab, this.transform.position, Quaternion.identity);
		}
	
	}

}
