// Stand-in for UnityEngine's LineRenderer and TrailRenderer (plain: they keep positions, widths and colours, draw nothing).
using System;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[2];
		public bool useWorldSpace = true;
		public bool loop;
		public float startWidth = 1f;
		public float endWidth = 1f;
		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public float widthMultiplier = 1f;

		public int positionCount
		{
			get { return m_Positions.Length; }
			set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
		}

		public int numPositions { get { return positionCount; } set { positionCount = value; } }

		public void SetVertexCount(int count) { positionCount = count; }

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_Positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			m_Positions[index] = position;
		}

		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
		public float startWidth = 1f;
		public float endWidth = 1f;
		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public float minVertexDistance = 0.1f;
		public bool autodestruct;
		public bool emitting = true;
		/// <summary>
		/// Always 0 here; Unity reports how many points the trail holds.
		/// </summary>
		public int positionCount { get { return 0; } }
		public void Clear() { }
	}
}
