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
            float num = 1f;
            lastHitPositions = new List<Vector3>();
            Vector3 vector = Vector3.one * 10000f;
            Vector3 vector2 = vector;
            Vector3 normalized = (pointToCheck - vector).normalized;
            Vector3 vector3 = Vector3.zero;
            int num2 = 0;
            while (vector2 != pointToCheck)
            {
                RaycastHit hit;
                if (Physics.Linecast(vector2, pointToCheck, out hit, LayerManager.normGravZoneVolume))
                {
                    lastHitPositions.Add(hit.point);
                    UnityEngine.Debug.Log(hit.point + " Hit on the way IN: " + hit.collider.gameObject.name);
                    if (vector3 == hit.point)
                    {
                        UnityEngine.Debug.Log("Hit same point");
                    }
                    else
                    {
                        num2++;
                    }
                    // Steps 1 unit past each hit so the next linecast does not hit the same
                    // surface again.
                    vector2 = hit.point + normalized * num;
                    vector3 = hit.point;
                }
                else
                {
                    vector2 = pointToCheck;
                }
            }
            vector3 = Vector3.zero;
            // The return pass counts exit faces that a linecast starting outside the collider does
            // not report.
            while (vector2 != vector)
            {
                RaycastHit hit2;
                if (Physics.Linecast(vector2, vector, out hit2, LayerManager.normGravZoneVolume))
                {
                    UnityEngine.Debug.Log(hit2.point + " Hit on the way OUT: " + hit2.collider.gameObject.name);
                    lastHitPositions.Add(hit2.point);
                    if (vector3 == hit2.point)
                    {
                        UnityEngine.Debug.Log("Hit same point");
                    }
                    else
                    {
                        num2++;
                    }
                    vector2 = hit2.point + -normalized * num;
                    vector3 = hit2.point;
                }
                else
                {
                    vector2 = vector;
                }
            }
            // Crossings come in pairs when the point is outside: 2 gives false, 3 gives true.
            if (num2 % 2 == 0)
            {
                return false;
            }

            if (num2 % 2 == 1)
            {
                return true;
            }

            UnityEngine.Debug.LogError("ZoneTester done fucked up!");
        return false;
    }
}
