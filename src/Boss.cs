/*
 * Moves this enemy forward at 5 units per second. While its renderer is on screen and a player
 * target is set, it fires a fan of three enemy-tagged projectiles every 1.5 seconds. It destroys
 * itself once no renderer is referenced.
 */
using UnityEngine;

public class Boss : MonoBehaviour {
	
	public GameObject	bulletPrefab;
	
	public Renderer		renderedMesh;
	public Transform	playerTransform;
	
	private float		bulletTimer;
	
	// Use this for initialization
	void Start () {
		if (GetComponent<Renderer>())
			renderedMesh = GetComponent<Renderer>();
	}
	
	// Update is called once per frame
	void Update () {
		
		if (!renderedMesh)
		{
			Destroy(gameObject);
			return;
		}
		
		transform.Translate(Vector3.forward * 5 * Time.deltaTime);
		
		// bulletTimer starts at 0, so the first volley can come 1.5 s into play, and each volley
		// then waits another 1.5 s.
		if (playerTransform && renderedMesh.isVisible && Time.time > bulletTimer + 1.50f) {
			
			GameObject projectile = (GameObject)Instantiate(bulletPrefab, transform.position, Quaternion.identity);
			projectile.transform.LookAt(playerTransform);
			projectile.tag = "Enemy";
			
			projectile = (GameObject)Instantiate(bulletPrefab, transform.position, Quaternion.identity);
			// The side shots aim 10 units left and right of the player along world x.
			Vector3 playerTransform2 =  new Vector3(playerTransform.position.x - 10.0f, playerTransform.position.y, playerTransform.position.z);
			projectile.transform.LookAt(playerTransform2);
			projectile.tag = "Enemy";
			
			projectile = (GameObject)Instantiate(bulletPrefab, transform.position, Quaternion.identity);
			playerTransform2 =  new Vector3(playerTransform.position.x + 10.0f, playerTransform.position.y, playerTransform.position.z);
			projectile.transform.LookAt(playerTransform2);
			projectile.tag = "Enemy";
			
			bulletTimer = Time.time;
		}
		
	}
	
}
