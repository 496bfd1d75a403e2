/*
 * Simple projectile weapon. Primary fire start or continue spawns a prefab from the barrel with
 * random spread, plays the muzzle flash and sound, then blocks further shots for fireRate seconds
 * through canFireProjectile. Secondary fire does nothing.
 */
using UnityEngine;
using System.Collections;

public class PlaceholderWeapon : MonoBehaviour {

    public Transform barrel;
    public GameObject projectilePrefab;
    public ParticleSystem muzzleFlash;
    private NetSyncer netSyncer;

    public float fireRate = .1f;
    public float sprayRadius = 5;

    bool canFireProjectile = true;

    public void SetSyncerId() {
        netSyncer = gameObject.GetComponent<NetSyncer>();
    }

    public void PrimaryFireStart() {
        StartCoroutine(FireProjectile());
    }

    public void PrimaryFireContinue() {
        StartCoroutine(FireProjectile());
    }

    /// <summary>
    /// Releasing the trigger re-enables firing at once, so a fresh press can fire before the
    /// fireRate wait ends.
    /// </summary>
    public void PrimaryFireEnd() {
        canFireProjectile = true;
    }

    IEnumerator FireProjectile() {
        // A call made during the cooldown ends immediately, so repeated continue calls fire at
        // most once per fireRate seconds.
        if (!canFireProjectile) yield break;
        barrel.localEulerAngles = Vector3.zero;
        barrel.Rotate(Random.insideUnitSphere * sprayRadius);

        Instantiate(projectilePrefab, barrel.position, barrel.rotation);
        muzzleFlash.Stop();
        muzzleFlash.Play();

        GetComponent<AudioSource>().Play();
        canFireProjectile = false;
        yield return new WaitForSeconds(fireRate);
        canFireProjectile = true;

    }

    public void SecondaryFireStart() {
    }
    public void SecondaryFireContinue() {
    }
    public void SecondaryFireEnd() {
    }

}
