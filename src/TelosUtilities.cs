/*
 * Static helpers for area damage and knockback, for placing world points in canvas-scaled screen
 * space, and for line-of-sight checks. AreaDamage and AreaImpulse follow one pattern: a radius
 * that grows with damage strength, an overlap-sphere query, a linecast per target that skips
 * targets behind non-player geometry, and an effect that shrinks linearly with distance. The
 * screen helpers turn Unity pixel coordinates into CanvasScaler reference units, stretching width
 * by the screen's aspect ratio over 16:9, so points can be measured against the scaled screen
 * centre.
 */
using UnityEngine;

using UnityEngine.UI;

public class TelosUtilities : MonoBehaviour
{
	public TelosUtilities ()
	{
	}

	//These should be server only calls

	public static void AreaDamage(NetSyncer shooter, Vector3 origin, Equippable.SplashDamagePackage splashPackageSource, PlayerManager victim = null)
	{
		Equippable.SplashDamagePackage splashPackage = new Equippable.SplashDamagePackage(splashPackageSource);

		// Each target's strength is written into splashPackage below, so every target scales from
		// this starting value rather than from the previous target's result.
		var originalStrength = splashPackage.damagePackage.strength;

		// Mathf.Lerp clamps strength to 0..1; with splashRadius 10, minSplashFactor 0.25 and
		// strength 0.5, radius = lerp(2.5, 10, 0.5) = 6.25.
		var radius = Mathf.Lerp(splashPackage.minSplashFactor * splashPackage.splashRadius, splashPackage.splashRadius, splashPackage.damagePackage.strength);
		Collider[] targets = Physics.OverlapSphere(origin, radius, LayerManager.player);
		Collider[] bulletBlockers = Physics.OverlapSphere(origin, radius, LayerManager.bulletBlocker);
		Collider[] equipment = Physics.OverlapSphere(origin, radius, LayerManager.equipmentHitbox);
		// Merging the lists gives players, bullet blockers and equipment hitboxes the same cover
		// test and falloff.
		targets = pbUtil.Concat<Collider>(targets, bulletBlockers);
		targets = pbUtil.Concat<Collider>(targets, equipment);
		for (int j = 0; j < targets.Length; j++)
		{
			bool blocked = false;
			RaycastHit raycastHit;
			// Only a first hit on a non-player layer counts as cover, so hitting a player or
			// hitting nothing lets the target through.
			if (Physics.Linecast(origin, targets[j].transform.position, out raycastHit, LayerManager.bulletCollisionsWithoutDynamics)
				&& raycastHit.transform.gameObject.layer != LayerManager.playerInt)
			{
				blocked = true;
			}

			if (!blocked)
			{
				// distanceStrength runs from 1 at the origin to 0 at the edge; a target 3 units
				// away in a 6-unit radius gets 0.5, and with minSplashFactor 0.25 and strength 80
				// it takes 80 × lerp(0.25, 1, 0.5) = 50.
				var distanceStrength = 1 - (Vector3.Distance(origin, targets[j].transform.position) / radius);
				splashPackage.damagePackage.strength = originalStrength * Mathf.Lerp(splashPackage.minSplashFactor, 1, distanceStrength);
				var splashData = new PlayerManager.DamageData(splashPackage.damagePackage, shooter.owner);

				// With no victim, every target is messaged and receivers without OnLocalDamage are
				// ignored; with a victim, only colliders carrying a PlayerManager are damaged, and
				// they are called directly.
				if(victim == null)
				{
					targets[j].SendMessage("OnLocalDamage", splashData, SendMessageOptions.DontRequireReceiver);
				}
				else
				{
                    PlayerManager hitPlayer = targets[j].gameObject.GetComponent<PlayerManager>();

					if (hitPlayer != null)
					{
						//Server checks if the original victim was the splashDamageVictim. If so then do not damage twice
						if (hitPlayer == victim)
						{
							continue;
						}

						hitPlayer.OnLocalDamage(splashData);
					}
				}

			}
		}
	}

	public static void AreaImpulse(NetSyncer shooter, Vector3 origin, Equippable.SplashDamagePackage splashPackage)
	{
		//Hmm, radius lerp needs to match the damage lerp
		var radius = Mathf.Lerp(splashPackage.minSplashFactor * splashPackage.splashRadius, splashPackage.splashRadius, splashPackage.damagePackage.strength);
		Collider[] players = Physics.OverlapSphere(origin, radius, LayerManager.player);
		for (int j = 0; j < players.Length; j++)
		{
			bool blocked = false;
			RaycastHit raycastHit;
			if (Physics.Linecast(origin, players[j].transform.position, out raycastHit, LayerManager.bulletCollisionsWithoutDynamics)
				&& raycastHit.transform.gameObject.layer != LayerManager.playerInt)
			{
				blocked = true;
			}

			if (!blocked)
			{
				var distanceStrength = 1-(Vector3.Distance(origin, players[j].transform.position) / radius);
				// Force falls from maxImpulse at the origin to maxImpulse × minSplashFactor at the
				// edge, and unlike AreaDamage it is not scaled by damage strength.
				var forceStrength = Mathf.Lerp(splashPackage.maxImpulse * splashPackage.minSplashFactor, splashPackage.maxImpulse, distanceStrength);

				// Pushes outward along the line from origin to target, and a target exactly at the
				// origin gets a zero vector.
				Vector3 normalized = (players[j].transform.position - origin).normalized;
				Vector3 direction = normalized * forceStrength;

				players[j].SendMessage("AddExternalAreaImpulseForce", direction, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public static float GetDistanceFromCrosshair(Camera sourceCamera, Vector3 worldPosition, CanvasScaler canvasScaler)
	{
		Vector3 screenPosition = GetFieldIconPosition(sourceCamera, worldPosition, canvasScaler);

		// A negative z means the point is behind the camera, so it is treated as infinitely far
		// from the crosshair.
		if (screenPosition.z < 0)
		{
			return Mathf.Infinity;
		}

		Vector2 shotPos = screenPosition;

		Vector2 scaledScreenDimensions = GetScaledScreenDimensions(canvasScaler);

		Vector2 screenCenter = new Vector2(scaledScreenDimensions.x / 2f, scaledScreenDimensions.y / 2f);
		return Vector2.Distance(shotPos, screenCenter);
	}

	public static Vector2 GetScaledScreenDimensions(CanvasScaler canvasScaler)
	{
		//What is the device's screen size in pixels?
		float currentWidth = Screen.width;
		float currentHeight = Screen.height;

		//What distance do we have to scale from the reference resolution?
		float scaleWidth = canvasScaler.referenceResolution.x / currentWidth;
		float scaleHeight = canvasScaler.referenceResolution.y / currentHeight;

		float referenceAspectRatio = 16.0f / 9.0f;
		float currentAspectRatio = currentWidth / currentHeight;

		// On a 2560×1080 screen with a 1920×1080 reference, scaleWidth = 0.75 × (2.370 / 1.778) =
		// 1.0, so the result is 2560 × 1080.
		scaleWidth *= (currentAspectRatio / referenceAspectRatio);

		//Apply that same scale to the width and height of the current screen's pixel resolution
		float currentScaledWidth = currentWidth * scaleWidth;
		float currentScaledHeight = currentHeight * scaleHeight;

		return new Vector2(currentScaledWidth, currentScaledHeight);
	}

	public static Vector3 GetFieldIconPosition(Camera sourceCamera, Vector3 worldPosition, CanvasScaler canvasScaler)
	{
		Vector3 result = sourceCamera.WorldToScreenPoint(worldPosition);

		//To convert the actual screen position, we take the current screen size in pixels, divided by the referenceResolution as defined by the CanvasScaler

		//What is the device's screen size in pixels?
		float currentWidth = Screen.width;
		float currentHeight = Screen.height;

		//What distance do we have to scale from the reference resolution?
		float scaleWidth = canvasScaler.referenceResolution.x / currentWidth;
		float scaleHeight = canvasScaler.referenceResolution.y / currentHeight;

		float referenceAspectRatio = 16.0f/9.0f;
		float currentAspectRatio = currentWidth / currentHeight;

		// Uses the same scaling as GetScaledScreenDimensions, so the projected point and the
		// screen centre share units in GetDistanceFromCrosshair.
		scaleWidth *= (currentAspectRatio / referenceAspectRatio);

		//Multiply resulting values
		Vector3 finalResult = new Vector3(result.x * scaleWidth, result.y * scaleHeight, result.z);

		return finalResult;
	}

	public static bool CheckLineOfSight(Vector3 startPos, Transform target)
	{
		RaycastHit raycastHit;

		// This mask leaves out blockers; a clear line, or a first hit anywhere under the target's
		// root object, counts as visible.
		if (Physics.Linecast(startPos, target.position, out raycastHit, LayerManager.bulletCollisionsWithoutBlockers))
		{
			if (raycastHit.transform.root == target.root)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return true;
		}
	}

	public static void CalculateDamage(float distance)
	{

	}
}
