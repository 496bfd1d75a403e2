// Stands in for the camera image effects the project names (Bloom, BlurUI, BlurEffectCustom, CameraMotionBlur): components holding values, drawing nothing.
using UnityEngine;

public class Bloom : MonoBehaviour
{
	public float bloomIntensity = 0.5f;
	public float bloomThreshold = 0.5f;
}

public class BlurUI : MonoBehaviour
{
	public int iterations = 3;
	public float blurSpread = 0.6f;
}

public class BlurEffectCustom : MonoBehaviour
{
	public int iterations = 3;
	public float blurSpread = 0.6f;
	// The blurred screen copy; never filled here.
	public RenderTexture blurRenderTexture;
}

// The view camera's motion blur; MenuManager switches it by message.
public class CameraMotionBlur : MonoBehaviour
{
	public void TurnOnMotionBlur() { enabled = true; }
	public void TurnOffMotionBlur() { enabled = false; }
}
