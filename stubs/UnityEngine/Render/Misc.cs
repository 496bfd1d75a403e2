// Stand-in for UnityEngine's Terrain, TerrainData, TextMesh, Font and StackTraceUtility (plain; a terrain is flat unless heights are set).
using System;

namespace UnityEngine
{
	public sealed class TerrainData : Object
	{
		float[,] heights = new float[33, 33];
		public Vector3 size = new Vector3(2000f, 600f, 2000f);

		public int heightmapResolution
		{
			get { return heights.GetLength(0); }
			// Any value of 1 or more is taken as it is, and the heights are all reset to zero;
			// Unity rounds the resolution to a power of two plus one.
			set { int n = Math.Max(1, value); heights = new float[n, n]; }
		}

		public int heightmapWidth { get { return heightmapResolution; } }
		public int heightmapHeight { get { return heightmapResolution; } }

		public void SetHeights(int xBase, int yBase, float[,] values)
		{
			for (int y = 0; y < values.GetLength(0); y++)
				for (int x = 0; x < values.GetLength(1); x++)
					heights[yBase + y, xBase + x] = values[y, x];
		}

		// World height (size.y scale) at sample (x, y).
		public float GetHeight(int x, int y)
		{
			int n = heightmapResolution;
			return heights[Mathf.Clamp(y, 0, n - 1), Mathf.Clamp(x, 0, n - 1)] * size.y;
		}
	}

	public sealed class Terrain : Behaviour
	{
		public TerrainData terrainData = new TerrainData();

		public static Terrain activeTerrain
		{
			get { return (Terrain)Object.FindObjectOfType(typeof(Terrain)); }
		}
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
		public Material material;
		public bool dynamic { get { return true; } }
		public int fontSize { get { return 0; } }
	}

	public sealed class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public int fontSize;
		public float characterSize = 1f;
		public float lineSpacing = 1f;
		public float offsetZ;
		public float tabSize = 4f;
		public bool richText = true;
		public Color color = Color.white;
	}

	public sealed class StackTraceUtility
	{
		public static string ExtractStackTrace()
		{
			return new System.Diagnostics.StackTrace(1, true).ToString();
		}
	}
}
