// Replaces the Easer asset's runtime (Easer, EaserEase): standard easing curves, real maths.
using UnityEngine;

public enum EaserEase
{
	Linear,
	InQuad,
	OutQuad,
	InOutQuad,
	InCubic,
	OutCubic,
	InOutCubic,
	InSine,
	OutSine,
	InOutSine
}

public static class Easer
{
	// The eased share (0..1) for t in 0..1.
	public static float Evaluate(EaserEase ease, float t)
	{
		t = Mathf.Clamp01(t);
		switch (ease)
		{
			case EaserEase.InQuad: return t * t;
			case EaserEase.OutQuad: return t * (2f - t);
			case EaserEase.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case EaserEase.InCubic: return t * t * t;
			case EaserEase.OutCubic: { float u = 1f - t; return 1f - u * u * u; }
			case EaserEase.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
			case EaserEase.InSine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
			case EaserEase.OutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
			case EaserEase.InOutSine: return 0.5f * (1f - Mathf.Cos(t * Mathf.PI));
			default: return t;
		}
	}

	// From 'from' to 'to' as t goes 0..1.
	public static float Ease(EaserEase ease, float from, float to, float t)
	{
		return from + (to - from) * Evaluate(ease, t);
	}

	// Goes from 'from' to 'to' and back, one way per unit of time.
	public static float PingPong(EaserEase ease, float from, float to, float time)
	{
		return Ease(ease, from, to, Mathf.PingPong(time, 1f));
	}
}
