using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

public class ZoneTester : MonoBehaviour
{
    public static List<Vector3> lastHitPositions;

    /// <summary>
    /// Counts boundary crossings along a line from a far point (10000 on each axis) to the point
    /// and back; an odd count means the point is inside a zone.
    /// </summary>
    public static bool CheckNormGravZone(Vector3 pointToCheck)
    {
            float stepPastHit = 0.01f;
            lastHitPositions = new List<Vector3>();
            Vector3 farPoint = Vector3.one * 10000f;
            Vector3 currentPoint = farPoint;
            Vector3 direction = (pointToCheck - farPoint).normalized;
            Vector3 lastHitPoint = Vector3.zero;
            int crossings = 0;
            while (currentPoint != pointToCheck)
            {
                RaycastHit hit;
                if (Physics.Linecast(currentPoint, pointToCheck, out hit, LayerManager.normGravZoneVolume))
                {
                    lastHitPositions.Add(hit.point);
                    UnityEngine.Debug.Log(hit.point + " Hit on the way IN: " + hit.collider.gameObject.name);
                    if (lastHitPoint == hit.point)
                    {
                        UnityEngine.Debug.Log("Hit same point");
                    }
                    else
                    {
                        crossings++;
                    }
                    // Steps just past each hit so the next linecast does not hit the same
                    // surface again, and misses no face close behind it.
                    currentPoint = hit.point + direction * stepPastHit;
                    lastHitPoint = hit.point;
                }
                else
                {
                    currentPoint = pointToCheck;
                }
            }
            lastHitPoint = Vector3.zero;
            // The return pass counts exit faces that a linecast starting outside the collider does
            // not report.
            while (currentPoint != farPoint)
            {
                RaycastHit hit2;
                if (Physics.Linecast(currentPoint, farPoint, out hit2, LayerManager.normGravZoneVolume))
                {
                    UnityEngine.Debug.Log(hit2.point + " Hit on the way OUT: " + hit2.collider.gameObject.name);
                    lastHitPositions.Add(hit2.point);
                    if (lastHitPoint == hit2.point)
                    {
                        UnityEngine.Debug.Log("Hit same point");
                    }
                    else
                    {
                        crossings++;
                    }
                    currentPoint = hit2.point + -direction * stepPastHit;
                    lastHitPoint = hit2.point;
                }
                else
                {
                    currentPoint = farPoint;
                }
            }
            // Crossings come in pairs when the point is outside: 2 gives false, 3 gives true.
            if (crossings % 2 == 0)
            {
                return false;
            }

            if (crossings % 2 == 1)
            {
                return true;
            }

            UnityEngine.Debug.LogError("ZoneTester done fucked up!");
        return false;
    }
}
