/*
 * Serializable data holding one element's position, angle, scale, start and final colours and
 * offset, along with several random seed values that default to 0.5; it has no behaviour of its
 * own.
 */
using UnityEngine;
using UnityEditor;

[System.Serializable]
public class SubElement
{
    public float position = 0f;
    public float angle = 0f;
    public float scale = 0f;

    public Color color = Color.white;
    public Color colorFinal = Color.white;
    
    public Vector3 offset = Vector3.zero;

    //Curves
    public float random = 0.5f;
    public float random2 = 0.5f;
    
    //ExtraCurves
    public float RandomScaleSeed = 0.5f;
    public float RandomColorSeedR = 0.5f;
    public float RandomColorSeedG = 0.5f;
    public float RandomColorSeedB = 0.5f;
    public float RandomColorSeedA = 0.5f;
}
