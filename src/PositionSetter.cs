using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes enabling snap to posToSet in the editor too.
/// </summary>
[ExecuteInEditMode]
public class PositionSetter : MonoBehaviour {

    public Vector3 posToSet;

	// Use this for initialization
	void OnEnable () {
        transform.position = posToSet;
	}
}
