/*
 * Copies the camera's rendered image straight to the screen.
 */
using UnityEngine;

public class CameraBlitter : MonoBehaviour {

	void OnRenderImage(RenderTexture src, RenderTexture dest) {
		Graphics.Blit(src, null);
	}
}
