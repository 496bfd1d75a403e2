// Stand-in for UnityEngine's AnimationCurve, Keyframe and WrapMode (engine not rebuilt; keyframes evaluated by Hermite interpolation as Unity does).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1
	}

	/// <summary>
	/// Only time, value and the two tangents are stored. Unity's Keyframe also carries in and out
	/// weights and a weighted mode, and its Evaluate honours them.
	/// </summary>
	[Serializable]
	public struct Keyframe
	{
		[SerializeField] float m_Time;
		[SerializeField] float m_Value;
		[SerializeField] float m_InTangent;
		[SerializeField] float m_OutTangent;

		public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		// The key array is never changed in place (a copy that shares it stays intact).
		[SerializeField] Keyframe[] m_Keys = new Keyframe[0];
		[SerializeField] WrapMode m_PreWrap = WrapMode.ClampForever;
		[SerializeField] WrapMode m_PostWrap = WrapMode.ClampForever;

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set { SetSorted(new List<Keyframe>(value ?? new Keyframe[0])); }
		}
		public int length { get { return m_Keys.Length; } }
		public Keyframe this[int index] { get { return m_Keys[index]; } }
		public WrapMode preWrapMode { get { return m_PreWrap; } set { m_PreWrap = value; } }
		public WrapMode postWrapMode { get { return m_PostWrap; } set { m_PostWrap = value; } }

		void SetSorted(List<Keyframe> list)
		{
			list.Sort((a, b) => a.time.CompareTo(b.time));
			m_Keys = list.ToArray();
		}

		public float Evaluate(float time)
		{
			Keyframe[] keys = m_Keys;
			int n = keys.Length;
			if (n == 0) return 0f;
			if (n == 1) return keys[0].value;
			Keyframe first = keys[0], last = keys[n - 1];
			float span = last.time - first.time;
			if (time < first.time || time > last.time)
			{
				WrapMode mode = time < first.time ? m_PreWrap : m_PostWrap;
				if (mode == WrapMode.Loop && span > 0f) time = first.time + Mathf.Repeat(time - first.time, span);
				else if (mode == WrapMode.PingPong && span > 0f) time = first.time + Mathf.PingPong(time - first.time, span);
				else return time < first.time ? first.value : last.value;
			}
			// last key with key.time <= time
			int lo = 0, hi = n - 1;
			while (hi - lo > 1)
			{
				int mid = (lo + hi) / 2;
				if (keys[mid].time <= time) lo = mid;
				else hi = mid;
			}
			return Interpolate(keys[lo], keys[hi], time);
		}

		static float Interpolate(Keyframe k0, Keyframe k1, float time)
		{
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float t = (time - k0.time) / dt;
			float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
			float t2 = t * t, t3 = t2 * t;
			float a = 2f * t3 - 3f * t2 + 1f;
			float b = t3 - 2f * t2 + t;
			float c = t3 - t2;
			float d = -2f * t3 + 3f * t2;
			return a * k0.value + b * m0 + c * m1 + d * k1.value;
		}

		// Returns the new key's index, or -1 when a key already sits at that time.
		public int AddKey(Keyframe key)
		{
			for (int i = 0; i < m_Keys.Length; i++) if (m_Keys[i].time == key.time) return -1;
			List<Keyframe> list = new List<Keyframe>(m_Keys);
			list.Add(key);
			SetSorted(list);
			return Array.IndexOf(m_Keys, key);
		}
		public int AddKey(float time, float value)
		{
			int index = AddKey(new Keyframe(time, value));
			if (index >= 0) SmoothTangents(index, 0f);
			return index;
		}

		// Sets the key's in and out tangents to the slope between its neighbours (flat at the ends).
		public void SmoothTangents(int index, float weight)
		{
			// The weight argument is ignored here, while Unity's SmoothTangents uses it to shape
			// the smoothed tangents.
			Keyframe k = m_Keys[index];
			float slope = 0f;
			if (index > 0 && index < m_Keys.Length - 1)
			{
				Keyframe p = m_Keys[index - 1], nx = m_Keys[index + 1];
				if (nx.time != p.time) slope = (nx.value - p.value) / (nx.time - p.time);
			}
			k.inTangent = slope;
			k.outTangent = slope;
			Keyframe[] copy = (Keyframe[])m_Keys.Clone();
			copy[index] = k;
			m_Keys = copy;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
		{
			return new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
		}
	}
}
