/*
 * Tints the whole mesh one colour each frame. Three sine waves at different speeds give red, green
 * and blue, and each is phase-shifted by the object's distance from the world origin divided by
 * three.
 */
using UnityEngine;

public class ColorChanger : MonoBehaviour {

	Mesh mesh;
	Color[] meshColors;

	void Start() {
		mesh = GetComponent<MeshFilter>().mesh;
		meshColors = new Color[mesh.vertices.Length];
	}

	void Update() {
		float offset = transform.position.magnitude / 3;
		float r = Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad + offset));
		float g = Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad*0.45f + offset));
		float b = Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad*1.2f + offset));
		Color col = new Color(r, g, b);

		for (int i = 0; i < meshColors.Length; i++) {
			meshColors[i] = col;
		}
		mesh.colors = meshColors;

	}
}
