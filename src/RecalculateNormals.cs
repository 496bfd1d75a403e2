using UnityEngine;

public class RecalculateNormals : MonoBehaviour {
	
	private Mesh mesh;
	
	//our peak heights
	private float[] peakHeights;
	private Vector3[] myVerts;
	
	public float strength = 1f;
	void Start ()
	{
		mesh = GetComponent<MeshFilter>().mesh;
		GenerateRandomSeedValues();
	}
	
	void Update ()
	{
		MoveVerts();
	}
	
	//Create some arrays we'll use for each vertice
	//peak heights.
	void GenerateRandomSeedValues()
	{
		peakHeights  = new float[mesh.vertexCount];
		myVerts = new Vector3[mesh.vertexCount];
		for (int i = 0; i < myVerts.Length; i++)
		{
			peakHeights[i] = Random.Range(-1.0f, 1.0f); 
			myVerts[i] = mesh.vertices[i];
		}
	}
	
	//Move individual
	void MoveVerts()
	{
		for (int i = 0; i < myVerts.Length; i++)
		{
			// Adds to last frame's z, so each vertex's offset is a running sum of sin(2t) × peak ×
			// strength.
			myVerts[i] = new Vector3(myVerts[i].x, myVerts[i].y,myVerts[i].z + 
			                         //adjusts the Sine curve using the random peak height
			                         Mathf.Sin(Time.time * 2) * peakHeights[i] * strength);
		}
		//Then assign it
		mesh.vertices = myVerts;
		// Runs after the vertices are assigned, so the lighting follows the moved surface.
		mesh.RecalculateNormals();
	}
}
