/*
 * Supplies rope anchors. A sphere anchors at its centre; any other shape draws a line along its
 * local Y axis and anchors on that axis at the hit's height.
 */
using UnityEngine;

public class GrappleSphere : MonoBehaviour {

	LineRenderer myLineRenderer;

	public bool isSphere = false;

	// Use this for initialization
	void Start () {
		if (isSphere) {
		} else {
			myLineRenderer = gameObject.GetComponentInChildren<LineRenderer>();
			myLineRenderer.SetPosition(0, transform.TransformPoint(Vector3.up));
			myLineRenderer.SetPosition(1, transform.TransformPoint(-Vector3.up));
		}
	}

	// Update is called once per frame
	void Update () {
	}



	public Vector3 GetLinePosition(Vector3 worldHitPos) {
		if (isSphere) {
			return transform.position;
		}

		// For a local hit of (0.3, 0.7, -0.2), the anchor is local (0, 0.7, 0).
		Vector3 localHitPos = transform.InverseTransformPoint(worldHitPos);
		Vector3 localTranslatedAnchorPos = new Vector3(0, localHitPos.y, 0);
		Vector3 worldAnchorPos = transform.TransformPoint(localTranslatedAnchorPos);

		return worldAnchorPos;
	}
}
