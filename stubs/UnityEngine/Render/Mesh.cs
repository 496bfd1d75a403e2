// Stand-in for UnityEngine's Mesh (plain arrays; RecalculateNormals and RecalculateBounds are real).
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_Uv = new Vector2[0];
		Vector2[] m_Uv2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[] m_Triangles = new int[0];
		public Bounds bounds;
		public Rendering.IndexFormat indexFormat;

		public Mesh() { }

		internal static Mesh Copy(Mesh m)
		{
			Mesh c = new Mesh();
			c.name = m.name + " Instance";
			c.m_Vertices = (Vector3[])m.m_Vertices.Clone();
			c.m_Normals = (Vector3[])m.m_Normals.Clone();
			c.m_Tangents = (Vector4[])m.m_Tangents.Clone();
			c.m_Uv = (Vector2[])m.m_Uv.Clone();
			c.m_Uv2 = (Vector2[])m.m_Uv2.Clone();
			c.m_Colors = (Color[])m.m_Colors.Clone();
			c.m_Triangles = (int[])m.m_Triangles.Clone();
			c.bounds = m.bounds;
			return c;
		}

		static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

		public int vertexCount { get { return m_Vertices.Length; } }
		/// <summary>
		/// Always 1, and the setter ignores its value, unlike Unity, where several submeshes can be
		/// set and reported.
		/// </summary>
		public int subMeshCount { get { return 1; } set { } }

		// As in Unity, the getters return copies and the setters copy the given array.
		public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
		public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
		public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_Uv); } set { m_Uv = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(m_Uv2); } set { m_Uv2 = Copy(value); } }
		public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }

		public Color32[] colors32
		{
			get { Color32[] r = new Color32[m_Colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Colors[i]; return r; }
			set { m_Colors = new Color[value == null ? 0 : value.Length]; for (int i = 0; i < m_Colors.Length; i++) m_Colors[i] = value[i]; }
		}

		public int[] triangles
		{
			get { return Copy(m_Triangles); }
			set
			{
				int[] t = Copy(value);
				for (int i = 0; i < t.Length; i++)
				{
					if (t[i] < 0 || t[i] >= m_Vertices.Length)
					{
						Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
						return;
					}
				}
				m_Triangles = t;
				RecalculateBounds();
			}
		}

		public void Clear() { Clear(true); }

		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_Uv = new Vector2[0];
			m_Uv2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
			bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				min = Vector3.Min(min, m_Vertices[i]);
				max = Vector3.Max(max, m_Vertices[i]);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Area-weighted face normals summed at each vertex, then normalized.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
				Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				n[a] += face;
				n[b] += face;
				n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}
	}
}
