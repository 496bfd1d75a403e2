// Stands in for Vectrosity's VectorLine (a line-drawing kit): holds the values, draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public class VectorLine
	{
		public string name = string.Empty;
		public List<Vector3> points3 = new List<Vector3>();
		public float[] widths = new float[0];

		public VectorLine()
		{
		}

		public VectorLine(string name, List<Vector3> points, float width)
		{
			this.name = name;
			points3 = points ?? new List<Vector3>();
			widths = new float[] { width };
		}

		public void SetWidths(float[] lineWidths)
		{
			widths = lineWidths != null ? (float[])lineWidths.Clone() : new float[0];
		}

		public void SetWidths(List<float> lineWidths)
		{
			widths = lineWidths != null ? lineWidths.ToArray() : new float[0];
		}
	}
}
