/*
 * Replaces each listed object with a fresh clone at the same position, rotation, parent and scale,
 * destroys the originals and keeps the array pointing at the clones.
 */
using UnityEngine;

public class EnvironmentStabalizer : MonoBehaviour 
{
	public GameObject[] piecesToStabilize;

	public void RecreateEnvironmentPieces()
    {
		GameObject[] newEnvironmentArray = new GameObject[piecesToStabilize.Length];
		for (int i = 0; i < piecesToStabilize.Length; i++)
		{
			GameObject sourceTerrain = piecesToStabilize[i];
			GameObject newTerrainRef = Instantiate(piecesToStabilize[i], piecesToStabilize[i].transform.position, piecesToStabilize[i].transform.rotation) as GameObject;
			newTerrainRef.transform.parent = sourceTerrain.transform.parent;
			// Assigning the parent keeps the world transform and so can change the local scale;
			// copying the source's localScale afterwards restores it.
			newTerrainRef.transform.localScale = piecesToStabilize[i].transform.localScale;

			newEnvironmentArray[i] = newTerrainRef;
			Destroy(piecesToStabilize[i]);
		}
		piecesToStabilize = newEnvironmentArray;
    }
}
