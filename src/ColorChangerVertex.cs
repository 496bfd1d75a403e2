/*
 * Colours each vertex separately every frame with the same three sine waves as the whole-mesh
 * tint. The phase comes from each vertex's distance to the mesh's local origin, so colour bands
 * ripple outward.
 */
using UnityEngine;

public class ColorChangerVertex : MonoBehaviour {

	Mesh mesh;
	Color[] meshColors;

	void Start() {
		mesh = GetComponent<MeshFilter>().mesh;
		meshColors = new Color[mesh.vertices.Length];
	}

	void Update() {
		for (int i = 0; i < meshColors.Length; i++) {
			float offset = mesh.vertices[i].magnitude;
			float r = Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad + offset));
			float g = Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad * 0.45f + offset));
			float b = Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad * 1.2f + offset));
			Color col = new Color(r, g, b);

			meshColors[i] = col;
		}
		mesh.colors = meshColors;
	}
}
