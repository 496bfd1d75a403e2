// Stand-in for UnityEngine's Renderer family and MeshFilter (engine not rebuilt; plain: they hold what the code sets, draw nothing).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];
		// True once this renderer owns copies of its materials (after .material / .materials was read or set).
		[System.NonSerialized] bool instanced;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		public bool receiveShadows = true;
		public int sortingOrder;
		public int sortingLayerID;
		public string sortingLayerName = "Default";
		public int lightmapIndex = -1;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// Unity hands out a copy of the shared material the first time .material is read.
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				MakeInstances();
				if (m_Materials[0] == null) m_Materials[0] = new Material((Shader)null);
				return m_Materials[0];
			}
			set { sharedMaterial = value; instanced = true; }
		}

		public Material[] materials
		{
			get { MakeInstances(); return (Material[])m_Materials.Clone(); }
			set { sharedMaterials = value; instanced = true; }
		}

		void MakeInstances()
		{
			if (instanced) return;
			for (int i = 0; i < m_Materials.Length; i++)
			{
				if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]);
			}
			instanced = true;
		}

		// A unit box at the transform, scaled by its world scale.
		public Bounds bounds
		{
			get { return new Bounds(transform.position, transform.lossyScale); }
		}

		public bool isVisible
		{
			get { return enabled && gameObject.activeInHierarchy; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;
		[System.NonSerialized] bool instanced;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; instanced = false; }
		}

		// Unity hands out a per-object copy of the shared mesh the first time .mesh is read.
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null) { m_Mesh = new Mesh(); instanced = true; }
				else if (!instanced) { m_Mesh = Mesh.Copy(m_Mesh); instanced = true; }
				return m_Mesh;
			}
			set { m_Mesh = value; instanced = true; }
		}
	}
}
