/*
 * Holds a brush preset's settings as public, inspector-editable fields with defaults; the
 * component has no behavior of its own.
 */
using ParticlePlayground;
using UnityEngine;
using Object = UnityEngine.Object;

public class PlaygroundBrushPresetC : MonoBehaviour 
{
	public string presetName = "Brush";
	public Texture2D texture;
	public float scale = 1f;
	public float distance = 10000f;
	public float spacing = 0.1f;
	public BRUSHDETAILC detail;
	public bool exceedMaxStopsPaint = false;
}
