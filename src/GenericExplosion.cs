/*
 * On Start, scales every puff from zero up to expansionSize over expansionDuration seconds, then
 * back to zero over dissipationDuration, and then destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GenericExplosion : MonoBehaviour {

	public Transform[] puffs;
	public ParticleSystem emberParticles;

	public float expansionSize = 4;
	public float expansionDuration = 0.15f;
	public float dissipationDuration = 3;

	void Start() {
		StartCoroutine(ExplosionRoutine());
	}


	IEnumerator ExplosionRoutine() {
		float lerper = 0;

		while (lerper < 1) {
			Vector3 newScale = Vector3.one * Mathf.Lerp(0, expansionSize, lerper);
			foreach (Transform puff in puffs) puff.localScale = newScale;
			// Progress is added after scaling, so the last frame of each phase stays just short of
			// its end value. At 60 fps, 0.15 s takes about nine frames.
			lerper += Time.deltaTime / (expansionDuration);
			yield return null;
		}

		lerper = 0;

		while (lerper < 1) {
			Vector3 newScale = Vector3.one * Mathf.Lerp(expansionSize, 0, lerper);
			foreach (Transform puff in puffs) puff.localScale = newScale;
			lerper += Time.deltaTime / (dissipationDuration);
			yield return null;
		}
		yield return null;
		Destroy(this.gameObject);
	}
}
