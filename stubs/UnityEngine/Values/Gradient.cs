// Stand-in for UnityEngine's Gradient, GradientColorKey, GradientAlphaKey and GradientMode (engine not rebuilt; Evaluate is real).
using System;

namespace UnityEngine
{
	public enum GradientMode
	{
		Blend = 0,
		Fixed = 1
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	// A new Gradient is opaque white, as in Unity.
	[Serializable]
	public class Gradient
	{
		// Key arrays are never changed in place (a copy that shares them stays intact).
		[SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientMode mode = GradientMode.Blend;

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set
			{
				m_ColorKeys = (GradientColorKey[])(value ?? new GradientColorKey[0]).Clone();
				Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}
		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set
			{
				m_AlphaKeys = (GradientAlphaKey[])(value ?? new GradientAlphaKey[0]).Clone();
				Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public Color Evaluate(float time)
		{
			time = Mathf.Clamp01(time);
			Color c = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && m_ColorKeys[i].time < time) i++;
				if (i == 0) c = m_ColorKeys[0].color;
				else if (i == n) c = m_ColorKeys[n - 1].color;
				else if (mode == GradientMode.Fixed) c = m_ColorKeys[i].color;
				else
				{
					GradientColorKey a = m_ColorKeys[i - 1], b = m_ColorKeys[i];
					float span = b.time - a.time;
					c = Color.LerpUnclamped(a.color, b.color, span > 0f ? (time - a.time) / span : 1f);
				}
			}
			float alpha = 1f;
			n = m_AlphaKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && m_AlphaKeys[i].time < time) i++;
				if (i == 0) alpha = m_AlphaKeys[0].alpha;
				else if (i == n) alpha = m_AlphaKeys[n - 1].alpha;
				else if (mode == GradientMode.Fixed) alpha = m_AlphaKeys[i].alpha;
				else
				{
					GradientAlphaKey a = m_AlphaKeys[i - 1], b = m_AlphaKeys[i];
					float span = b.time - a.time;
					alpha = Mathf.LerpUnclamped(a.alpha, b.alpha, span > 0f ? (time - a.time) / span : 1f);
				}
			}
			c.a = alpha;
			return c;
		}
	}
}
