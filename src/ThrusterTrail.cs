/*
 * Keeps up to maxPoints recent positions, dropping the oldest first, and sets widths on a
 * Vectrosity line that taper from startWidth to endWidth; Start destroys this component.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class ThrusterTrail : MonoBehaviour
{
    VectorLine myTrail;
    List<Vector3> trailPoints;
    public int maxPoints = 50;

    public Material trailMat;
    public float[] trailWidths;
    public float startWidth = 10;
    public float endWidth = 1;

    void Start()
    {
        Destroy(this);
    }

    // Update is called once per frame
    void Update()
    {
        trailPoints.Add(transform.position);
        if (trailPoints.Count > maxPoints)
        {
            trailPoints.RemoveAt(0);
        }

        myTrail.SetWidths(PRIRITIX_Utilities.CalculateFloatsBetweenTwo(startWidth, endWidth, trailPoints.Count - 1));
    }
}
