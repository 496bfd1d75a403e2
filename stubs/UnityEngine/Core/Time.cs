// Stand-in for UnityEngine's Time (engine not rebuilt; advanced by EngineLoop in real time, values as Unity defines them).
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime, s_SmoothDeltaTime;
		internal static float s_LevelLoadTime;
		internal static bool s_InFixed;
		static float s_FixedDeltaTime = 0.02f, s_TimeScale = 1f;

		public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
		public static float deltaTime { get { return s_InFixed ? s_FixedDeltaTime : s_DeltaTime; } }
		public static float unscaledTime { get { return s_UnscaledTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float fixedTime { get { return s_FixedTime; } }
		public static float fixedDeltaTime { get { return s_FixedDeltaTime; } set { s_FixedDeltaTime = Math.Max(0.0001f, value); } }
		public static float fixedUnscaledDeltaTime { get { return s_FixedDeltaTime; } }
		public static float smoothDeltaTime { get { return s_SmoothDeltaTime; } }
		public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = Math.Max(0f, value); } }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
		public static int frameCount { get; internal set; }
		/// <summary>
		/// This value is stored but never read by Advance, so time still follows the real clock,
		/// unlike Unity, where a nonzero captureFramerate makes each frame advance time by exactly
		/// 1/captureFramerate seconds.
		/// </summary>
		public static int captureFramerate { get; set; }
		public static bool inFixedTimeStep { get { return s_InFixed; } }

		// Start of a frame: realDt seconds have passed.
		internal static void Advance(float realDt)
		{
			frameCount++;
			s_UnscaledDeltaTime = realDt;
			s_UnscaledTime += realDt;
			s_DeltaTime = Math.Min(realDt, maximumDeltaTime) * s_TimeScale;
			s_Time += s_DeltaTime;
			s_SmoothDeltaTime = frameCount == 1 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
		}
	}
}
