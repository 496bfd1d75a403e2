// Stand-in for UnityEngine's ParticleSystem (plain: play state and settings kept, emitted particles listed, nothing simulated).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
	public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
	public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position;
			public Vector3 velocity;
			public float lifetime;
			public float remainingLifetime { get { return lifetime; } set { lifetime = value; } }
			public float startLifetime;
			public float startSize;
			public float rotation;
			public Color32 startColor;
			public Color32 color { get { return startColor; } set { startColor = value; } }
			public float size { get { return startSize; } set { startSize = value; } }
		}

		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin;
			public float constantMax;
			public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
			public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
			public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
			/// <summary>
			/// time is ignored and the result is the midpoint of constantMin and constantMax, so 2
			/// and 4 give 3, whatever the mode; Unity evaluates Curve modes at the given time.
			/// </summary>
			public float Evaluate(float time) { return Mathf.Lerp(constantMin, constantMax, 0.5f); }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			public ParticleSystemGradientMode mode;
			public Color colorMin;
			public Color colorMax;
			public Color color { get { return colorMax; } set { colorMin = colorMax = value; } }
			public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; }
			public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		// Modules are views on their system, as in Unity: setting a member of a copy changes the system.
		public struct MainModule
		{
			readonly ParticleSystem ps;
			internal MainModule(ParticleSystem ps) { this.ps = ps; }
			public float duration { get { return ps.duration; } set { ps.duration = value; } }
			public bool loop { get { return ps.loop; } set { ps.loop = value; } }
			public bool playOnAwake { get { return ps.playOnAwake; } set { ps.playOnAwake = value; } }
			public int maxParticles { get { return ps.maxParticles; } set { ps.maxParticles = value; } }
			public MinMaxGradient startColor { get { return ps.m_StartColor; } set { ps.m_StartColor = value; } }
			/// <summary>
			/// Only value.constant, the max, is stored, so a two-constant size of 1 to 3 becomes a
			/// fixed 3; Unity keeps the whole curve.
			/// </summary>
			public MinMaxCurve startSize { get { return ps.startSize; } set { ps.startSize = value.constant; } }
			public MinMaxCurve startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value.constant; } }
			public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value.constant; } }
			public MinMaxCurve startDelay { get { return ps.startDelay; } set { ps.startDelay = value.constant; } }
			public MinMaxCurve gravityModifier { get { return ps.gravityModifier; } set { ps.gravityModifier = value.constant; } }
			public float simulationSpeed { get { return ps.playbackSpeed; } set { ps.playbackSpeed = value; } }
			public ParticleSystemSimulationSpace simulationSpace { get { return ps.simulationSpace; } set { ps.simulationSpace = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem ps;
			internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
			public bool enabled { get { return ps.enableEmission; } set { ps.enableEmission = value; } }
			public MinMaxCurve rateOverTime { get { return ps.emissionRate; } set { ps.emissionRate = value.constant; } }
			public MinMaxCurve rate { get { return ps.emissionRate; } set { ps.emissionRate = value.constant; } }
		}

		readonly List<Particle> particles = new List<Particle>();
		// Play state is not copied by Instantiate.
		[System.NonSerialized] bool playing, paused;
		[System.NonSerialized] float playStart;
		MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);

		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		public int maxParticles = 1000;
		public float startSize = 1f;
		public float startSpeed = 5f;
		public float startLifetime = 5f;
		public float startDelay;
		public float startRotation;
		public float gravityModifier;
		public float playbackSpeed = 1f;
		public float emissionRate = 10f;
		public bool enableEmission = true;
		/// <summary>
		/// Only Simulate changes this field; Unity advances the playback time while the system
		/// plays.
		/// </summary>
		public float time;
		public uint randomSeed;
		public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;

		public Color startColor { get { return m_StartColor.color; } set { m_StartColor = new MinMaxGradient(value); } }
		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }

		// A looping system plays until stopped; a one-shot plays for its duration plus a particle's lifetime.
		public bool isPlaying
		{
			get { return playing && !paused && (loop || Time.time - playStart < duration + startLifetime); }
		}
		public bool isPaused { get { return playing && paused; } }
		public bool isStopped { get { return !isPlaying && !paused; } }
		public bool isEmitting { get { return isPlaying; } }
		public int particleCount { get { return particles.Count; } }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			// A pause does not stop this clock: resuming keeps playStart, so the paused time still
			// counts against duration + startLifetime, unlike Unity, where a pause halts the
			// system's time.
			if (!playing || !isPlaying) playStart = Time.time;
			playing = true;
			paused = false;
			if (withChildren) ForChildren(c => c.Play(false));
		}

		public void Stop() { Stop(true); }
		public void Stop(bool withChildren)
		{
			playing = false;
			paused = false;
			if (withChildren) ForChildren(c => c.Stop(false));
		}

		public void Pause() { Pause(true); }
		public void Pause(bool withChildren)
		{
			if (playing) paused = true;
			if (withChildren) ForChildren(c => c.Pause(false));
		}

		public void Clear() { Clear(true); }
		public void Clear(bool withChildren)
		{
			particles.Clear();
			if (withChildren) ForChildren(c => c.Clear(false));
		}

		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren) { return isPlaying || particles.Count > 0 && playing; }

		public void Simulate(float t) { Simulate(t, true, true); }
		public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
		public void Simulate(float t, bool withChildren, bool restart)
		{
			// Only time changes; no particles are made, moved or aged, unlike Unity, which runs
			// the system for t seconds. As in Unity, the system is left paused.
			if (restart) time = 0f;
			time += t;
			paused = true;
			playing = true;
		}

		public void Emit(int count)
		{
			// Particles are never aged or removed, so the list only grows until maxParticles and
			// empties only through Clear; in Unity they die when their lifetime ends.
			for (int i = 0; i < count && particles.Count < maxParticles; i++)
			{
				Particle p = new Particle();
				p.position = simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
				p.velocity = transform.forward * startSpeed;
				p.startLifetime = p.lifetime = startLifetime;
				p.startSize = startSize;
				p.startColor = startColor;
				particles.Add(p);
			}
		}

		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
			if (particles.Count >= maxParticles) return;
			Particle p = new Particle();
			p.position = position;
			p.velocity = velocity;
			p.startSize = size;
			p.startLifetime = p.lifetime = lifetime;
			p.startColor = color;
			particles.Add(p);
		}

		void ForChildren(System.Action<ParticleSystem> act)
		{
			ParticleSystem[] all = GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < all.Length; i++)
			{
				if (all[i] != this) act(all[i]);
			}
		}
	}
}
