/*
 * Holds static, stateless helpers used across the game: range remapping and lerps, random
 * rotations, geometry such as closest points, Bezier curves and points on a sphere, version string
 * comparison, timer and percent formatting, physics casts between two points, and hierarchy work
 * such as recursive layer changes. No method keeps state between calls, so each can be used on its
 * own. The only calls between them are LerpWithDelay using ShiftRange and the version helpers
 * using each other.
 */
using System;
using UnityEngine;
using System.Globalization;
using System.Linq;

public class PRIRITIX_Utilities : MonoBehaviour
{

	public static Quaternion GetRandomQuaternionRotation()
	{
		return UnityEngine.Random.rotation;
	}

	public static Vector3 GetRandomEulerRotation()
	{
		return new Vector3(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f));
	}
	public static float ShiftRange (float nativeMin, float nativeMax, float nativeValue, float newMin, float newMax)
	{
		// Remaps a value into a new range, clamped to it. For example, ShiftRange(0, 10, 5, 100,
		// 200) gives 150, and a value of 15 gives 200.
		return Mathf.Lerp(newMin, newMax, Mathf.Clamp01(Mathf.InverseLerp(nativeMin, nativeMax, nativeValue)));
	}

	public static float LerpWithDelay(float lerper, float lerpDelay)
	{
		// Stays at 0 until lerper passes lerpDelay, then stretches the rest to 0..1. With a delay
		// of 0.5, a lerper of 0.75 gives 0.5.
		if (lerper < lerpDelay)
		{
			return 0;
		}
		return ShiftRange(lerpDelay, 1, lerper, 0, 1);
	}

	public static string ConvertFloatToPercent (float input)
	{
		// The format rounds to whole percent, so 0.256 gives "26%".
		return (input*100).ToString("0") + "%";
	}

	public static Transform[] ReorderClosestTransform(Transform[] transforms, Vector3 basePos)
	{
		// Squared distance gives the same order as distance without a square root.
		return transforms.OrderBy( transf => (transf.position - basePos).sqrMagnitude ).ToArray();
	}

	public static Color ClearWhite()
	{
		return new Color(1, 1, 1, 0);
	}

	public static void DestroyAllChildren (Transform targetTransform)
	{
		// Destroy takes effect at the end of the frame, so the children are still listed while
		// this loop runs.
		foreach (Transform t in targetTransform)
		{
			GameObject.Destroy (t.gameObject);
		}
	}

    public static Vector3 GetClosestPointOnLine(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
    {
        Vector3 lineDirection = point - lineStart;
        Vector3 lineVec = (lineEnd - lineStart).normalized;
        float lineLength = Vector3.Distance(lineStart, lineEnd);
        // Projects the point onto the segment direction. Start (0,0,0), end (10,0,0) and point
        // (4,3,0) give a dot of 4, so (4,0,0) is returned. Results before the start or past the
        // end clamp to those endpoints, and a zero-length segment returns lineStart.
        float dotP = Vector3.Dot(lineVec, lineDirection);

        if (dotP <= 0)
        { return lineStart; }
        else if (dotP >= lineLength)
        { return lineEnd; }
        else
        {
            Vector3 linePoint = lineVec * dotP;
            Vector3 closestPoint = lineStart + linePoint;
            return closestPoint;
        }
    }

	public static bool CheckIfUpToDate(string currentVersion, string versionToCheck, bool careAboutLast = true)
	{
		return CheckIfUpToDate(new Version(currentVersion), new Version (versionToCheck), careAboutLast);
	}

	public static bool CheckIfUpToDate (Version currentVersion, Version versionToCheck, bool careAboutLast = true)
	{
		// Lets builds that differ only in the fourth version component count as equal.
		if (!careAboutLast)
		{
			currentVersion = GetVersionWithoutLast(currentVersion);
			versionToCheck = GetVersionWithoutLast(versionToCheck);
		}

		// Returns true only when the versions are equal; a newer current version also gives false.
		int versioncheck = currentVersion.CompareTo(versionToCheck);
		if (versioncheck < 0)
		{
			return false;
		}
		else if (versioncheck > 0)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

	public static Renderer[] GetChildRenderers(GameObject parentGO)
	{
		return parentGO.GetComponentsInChildren<Renderer>();
	}

	public static Version GetVersionWithoutLast (Version sourceVersion)
	{
		string sourceString = sourceVersion.ToString();
		string[] versionParts = sourceString.Split('.');
		
		if (versionParts.Length == 4)
		{
			string verString = string.Empty;
			
			if (versionParts[2] == "0" && versionParts[1] == "0")
			{
				verString = versionParts[0] + ".0";		
			}
			else if  (versionParts[2] == "0")
			{
				verString = versionParts[0] + "." + versionParts[1];
			}
			else
			{
				verString = versionParts[0] + "." + versionParts[1] + "." + versionParts[2];		
			}
			
			return new Version (verString);
		}
		
		return sourceVersion;
	}
	
	public static float GetVersionNumberFloat (string versionNumberString)
	{
		string newString = string.Empty;
		
		float newFloat = 0f;
		
		string[] cleanNumber = versionNumberString.Split('.');
		
		// Pads every part after the first to three digits, so "1.2.3" builds "1.002003" and parses
		// to about 1.002003. Parts longer than three digits are dropped.
		for (int x=0; x<cleanNumber.Length; x++)
		{
			if (x == 0)
			{
				newString += cleanNumber[x] + ".";
			}
			else if (cleanNumber[x].Length == 3)
            {
                newString += cleanNumber[x];
			}
			else if (cleanNumber[x].Length == 2)
            {
                newString += ("0" + cleanNumber[x]);
            }
			else if (cleanNumber[x].Length == 1)
			{
				newString += ("00" + cleanNumber[x]);
			}
			else if (cleanNumber[x].Length == 0)
			{
				newString += ("000" + cleanNumber[x]);
			}
		}
		
		newFloat = float.Parse(newString, CultureInfo.InvariantCulture);
		return newFloat;
	}

    public static float[] CalculateFloatsBetweenTwo(float startFloat, float endFloat, int steps)
    {
        float[] floatArray = new float[steps];

        for (int i=0; i<floatArray.Length; i++)
        {
            // Dividing by the length means endFloat is never reached. With 4 steps from 0 to 1 the
            // result is 0, 0.25, 0.5, 0.75; zero steps give an empty array.
            floatArray[i] = Mathf.Lerp(startFloat, endFloat, (float)i / (float)floatArray.Length);
        }

        return floatArray;
    }

	public static float GetVariableDamage (PlayerManager.DamageData damageData, Damageable.DamageableType typeBeingDamaged)
	{
		if (typeBeingDamaged == Damageable.DamageableType.player)
		{
			// Mathf.Lerp clamps strength to 0..1. With damage 40, a factor of 0.5 and strength
			// 0.5, the result is Lerp(20, 40, 0.5) = 30.
			return Mathf.Lerp (damageData.damagePackage.minDamageFactor*damageData.damagePackage.playerDamage, damageData.damagePackage.playerDamage, damageData.damagePackage.strength);
		}
		else
		{
			return Mathf.Lerp (damageData.damagePackage.minDamageFactor*damageData.damagePackage.equipmentDamage, damageData.damagePackage.equipmentDamage, damageData.damagePackage.strength);
		}
	}
	
	public static Color ColorWithAlpha (Color inputColor, float alpha = 0f)
	{
		return new Color (inputColor.r, inputColor.g, inputColor.b, alpha);
	}
	
	public static float FindTotalDistanceOfPositions (Vector3[] input)
	{
		float distance = 0f;
		// Sums the gaps between neighbouring positions, so empty or single-point input gives 0.
		for (int i=0; i<input.Length; i++)
		{
			if (i>0)
			{
				distance += Vector3.Distance(input[i], input[i-1]);
			}
		}
		
		return distance;
	}
	
	public static void SetLayerRecursively(GameObject obj, int newLayer)
    {
		if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }
			// Walks the hierarchy depth first, so every descendant gets the new layer.
			SetLayerRecursively(child.gameObject, newLayer);
        }
    }
	
	public static Vector3 CalculateBezierPoint(float t, Vector3 startPoint, Vector3 startControl, Vector3 endPoint, Vector3 endControl)
	{
		float u = 1-t;
		float tt = t * t;
		float uu = u * u;
		float uuu = uu * u;
		float ttt = tt * t;
		
		// Cubic Bernstein form. The argument order puts startControl before endPoint, but
		// endControl is weighted as the third control point.
		Vector3 finalPoint = uuu * startPoint;
		finalPoint += 3 * uu * t * startControl;
		finalPoint += 3 * u * tt * endControl;
		finalPoint += ttt * endPoint;
		
		return finalPoint;
	}
	
	public static float UnclampedLerp(float min, float max, float t)
	{
		// t outside 0..1 extrapolates, so (0, 10, 1.5) gives 15.
		return min + (max - min) * t;
	}

	public static string FormatTimerToSeconds (float floatTimer)
	{
		if (floatTimer < 0)
		{
			return "--:--";
		}
		
		// Truncates to whole seconds, so 125.7 gives "02:05".
		int intTimer = (int)floatTimer;
		int secondsLeft = intTimer%60;
		return (intTimer/60).ToString("00") + ":" + secondsLeft.ToString("00");
	}

	public static string FormatTimerToMilliSeconds (float floatTimer)
	{
		// Exactly 9999 is shown as the same placeholder as a negative time.
		if (floatTimer < 0 || floatTimer == 9999f)
		{
			return "--:--:---";
		}

		int intTimer = (int)floatTimer;
		int secondsLeft = intTimer%60;
		int minutesLeft = intTimer/60;
		int milliSecondsLeft = (int)((floatTimer * 1000) % 1000);
		// 65.5 gives "01:05:500".
		return minutesLeft.ToString("00") + ":" + secondsLeft.ToString("00") + ":" + milliSecondsLeft.ToString("000");
	}

	public static string FormatTimerToMilliSecondsWithoutMinutes (float floatTimer)
	{
		if (floatTimer < 0 || floatTimer == 9999f)
		{
			return "--:--:---";
		}

		int intTimer = (int)floatTimer;
		int secondsLeft = intTimer%60;
		int milliSecondsLeft = (int)((floatTimer * 1000) % 1000);
		// Seconds are not wrapped at 60 here, so 65.5 gives "065:500".
		return intTimer.ToString("000") + ":" + milliSecondsLeft.ToString("000");
	}
	
	public static RaycastHit[] LinecastAll (Vector3 startPos, Vector3 endPos, LayerMask layerMask)
	{
		return Physics.RaycastAll(startPos, (endPos-startPos).normalized, Vector3.Distance(startPos,endPos), layerMask);
	}
	
	public static RaycastHit SphereLineCast (Vector3 startPos, Vector3 endPos, float width, LayerMask layerMask)
	{
		RaycastHit hit;
		// On a miss the returned hit is left at its default, with no collider.
		Physics.SphereCast(startPos, width, (endPos-startPos).normalized, out hit, Vector3.Distance(startPos,endPos), layerMask);		
		return hit;
	}

	public static RaycastHit GetClosestHitInSphere (Vector3 position, float width, LayerMask layerMask)
	{
		RaycastHit hit = new RaycastHit();
		Collider[] overlappedSpheres = Physics.OverlapSphere(position, width, layerMask);
		if (overlappedSpheres.Length > 0)
		{
			float closestDist = float.PositiveInfinity;
			// Picks the collider whose transform is nearest, not the nearest surface point. It
			// then raycasts toward that centre to get a surface hit. With no overlap, or a ray
			// that misses within width, the default hit is returned.
			Collider closestCollider = overlappedSpheres[0];
			for (int cycle = 0; cycle < overlappedSpheres.Length; cycle++)
			{
				float dist = Vector3.Distance(position, overlappedSpheres[cycle].transform.position);
				if (closestDist > dist)
				{
					closestDist = dist;
					closestCollider = overlappedSpheres[cycle]; 
				}
			}
			Ray ray = new Ray(position, closestCollider.transform.position - position);
			closestCollider.Raycast(ray, out hit, width);
		}
		return hit;
	}
	
    public static Vector3[] GetPointsOnSphere(int nPoints)
    {
		float nFloat = (float)nPoints;
        Vector3[] output = new Vector3[nPoints];
        // Spreads points by the golden angle around the y axis while y steps evenly from near -1
        // to near 1. This gives a roughly even cover of the unit sphere.
        float inc = Mathf.PI * (3 - Mathf.Sqrt(5));
        float off = 2.0f/nFloat;
        for (int i=0; i<nPoints; i++)
        {
            float y = i * off - 1 + (off/2);
            float r = Mathf.Sqrt(1 - y*y);
            float phi = i*inc;
            output[i] = new Vector3( Mathf.Cos(phi)*r, y, Mathf.Sin(phi)*r );    
        }
        return output;
    }
	
	public delegate void VoidDelegte ();

    public static void SetSpriteAnimation(Renderer targetRenderer, string texString, int colCount, int rowCount, int rowNumber, int colNumber, int totalCells, int fps)
    {
        //https://docs.unity3d.com/ScriptReference/Material.SetTextureOffset.html

        var fpsFrame = (int)(Time.time * fps);
        // Calculate index
        fpsFrame = fpsFrame % totalCells;

        // calculate offset and tiling
        float tileSizeX = 1.0f / colCount;
        // Tiles are counted left to right from the top row, shifted by colNumber and rowNumber.
        // The flip of offsetY is needed because texture V runs upward.
        float tileSizeY = 1.0f / rowCount;
        var size = new Vector2(tileSizeX, tileSizeY);

        var column = fpsFrame % colCount;
        var row = fpsFrame / colCount;
        float offsetX = (column + colNumber) * size.x;
        float offsetY = 1.0f - size.y - (row + rowNumber) * size.y;
        Vector2 offset = new Vector2(offsetX, offsetY);

        // set new texture offset and scale
        targetRenderer.material.SetTextureOffset(texString, offset);
        targetRenderer.material.SetTextureScale(texString, size);
    }


}
