/*
 * Builds a mesh from the active terrain's heightmap at start and adds its own MeshFilter and
 * MeshRenderer. Vertices sit on a grid two units apart with heights taken from the terrain, and
 * each grid cell becomes two triangles.
 */
using UnityEngine;

public class DrawPlane : MonoBehaviour
{

    internal Mesh mesh;
    public Material mat;

    // Use this for initialization
    void Start ()
    {
        gameObject.AddComponent<MeshFilter>();
        gameObject.AddComponent<MeshRenderer>();

        mesh = GetComponent<MeshFilter>().mesh;
        mesh.Clear();      

        var terrainData = Terrain.activeTerrain.terrainData;
        var hR = terrainData.heightmapResolution;
        var vertices = new Vector3[hR * hR];
        var uv = new Vector2[hR * hR];
        var triangles = new int[(hR - 1) * (hR - 1) * 6];

        for (var z = 0; z < hR; z++)
        {
            for (var x = 0; x < hR; x++)
            {
                // The vertex index is z + x*hR, so z runs fastest; the triangle loops below must
                // use the same layout.
                vertices[z + x * hR] = new Vector3(x * 2, 0, z * 2);
                vertices[z + x * hR].y = terrainData.GetHeight(x, z);
                uv[z + x * hR] = new Vector2(x / (float)hR, z / (float)hR);
            }
        }

        for (var x = 0; x < hR - 1; x++)
        {
            for(var z = 0; z < hR - 1; z++)
            {
                // Each cell writes six indices: two triangles sharing the diagonal from (x, z) to
                // (x+1, z+1).
                triangles[(x + z * (hR - 1)) * 6 + 0] = (z + 1) + (x + 1) * hR;
                triangles[(x + z * (hR - 1)) * 6 + 1] = (z + 0) + (x + 0) * hR;
                triangles[(x + z * (hR - 1)) * 6 + 2] = (z + 1) + (x + 0) * hR;
                triangles[(x + z * (hR - 1)) * 6 + 3] = (z + 1) + (x + 1) * hR;
                triangles[(x + z * (hR - 1)) * 6 + 4] = (z + 0) + (x + 1) * hR;
                triangles[(x + z * (hR - 1)) * 6 + 5] = (z + 0) + (x + 0) * hR;
            }
        }

        // 16-bit indices reach only 65535, so larger meshes switch to 32-bit; a resolution of 257
        // gives 66049 vertices and switches.
        if (vertices.Length > 65535)
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();

        this.GetComponent<Renderer>().material = mat;
    }
}
